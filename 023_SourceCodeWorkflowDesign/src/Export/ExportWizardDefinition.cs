/*
 * Holds the export wizard's settings (server name, port, connection string, advanced-mode flag and
 * the list of processes) and persists them. OnSave writes only values that differ from their
 * defaults, and OnLoad reads back only what is present, so an absent property leaves the current
 * value. The process collection is created on load when needed and is owned by this object:
 * Dispose disposes each process and drops all references.
 */
using System.Security.Cryptography;

using Framework = SourceCode.Framework;

namespace SourceCode.Workflow.Design.Export
{
	public class ExportWizardDefinition : Framework.WizardDefinition
	{
		#region Constructior

		public ExportWizardDefinition()
		{
			InitializeFields();
		}

		#endregion Constructior

		#region Private Fields

		private string _serverName;
		private int _serverPort;
		private bool _advancedMode;
		private string _serverConnectionString;
		private ExportProcessCollection _processes;


		#endregion Private Fields

		#region Public Properties

		public string ServerName
		{
			get
			{
				return _serverName;
			}
			set
			{
				OnNotifyPropertyChanged("ServerName", ref _serverName, value);
			}
		}

		public int ServerPort
		{
			get
			{
				return _serverPort;
			}
			set
			{
				OnNotifyPropertyChanged("ServerPort", ref _serverPort, value);
			}
		}

		public bool AdvancedMode
		{
			get
			{
				return _advancedMode;
			}
			set
			{
				OnNotifyPropertyChanged("AdvancedMode", ref _advancedMode, value);
			}
		}

		public string ServerConnectionString
		{
			get
			{
				return _serverConnectionString;
			}
			set
			{
				OnNotifyPropertyChanged("ServerConnectionString", ref _serverConnectionString, value);
			}
		}

		public ExportProcessCollection Process
		{
			get
			{
				return _processes;
			}
			set
			{
				OnNotifyPropertyChanged("Process", ref _processes, value);
			}
		}

		#endregion Public Properties

		#region Protected/Internal Methods

		protected override void OnSave(Framework.ISerializationInfo content)
		{
			base.OnSave(content);

			if (AdvancedMode)
				content.SetProperty("AdvancedMode", AdvancedMode);
			if (!string.IsNullOrEmpty(_serverName))
				content.SetProperty("ServerName", ServerName);
			// A port of 0 is treated as unset and is not stored, so loading such content leaves
			// ServerPort at whatever value it already had.
			if (_serverPort != 0)
				content.SetProperty("ServerPort", ServerPort);

			if (!string.IsNullOrEmpty(_serverConnectionString))
				content.SetProperty("ServerConnectionString", ServerConnectionString);

			if (_processes != null)
				content.SetListProperty("Process", Process);
		}

		protected override void OnLoad(Framework.ISerializationInfo content)
		{
			base.OnLoad(content);

			// Unlike the save side, values here are assigned through the property setters, so each
			// one passes through OnNotifyPropertyChanged.
			if (content.HasProperty("AdvancedMode"))
				AdvancedMode = content.GetPropertyAsBoolean("AdvancedMode");

			if (content.HasProperty("ServerName"))
				ServerName = content.GetPropertyAsString("ServerName");
			if (content.HasProperty("ServerPort"))
				ServerPort = content.GetPropertyAsInteger("ServerPort");

			if (content.HasProperty("ServerConnectionString"))
				ServerConnectionString = content.GetPropertyAsString("ServerConnectionString");

			// Fills the Process list, creating it first if none was set before loading.
			if (content.HasProperty("Process"))
			{
				// An existing collection is reused rather than replaced. A new one takes this
				// object as its parent.
				if (_processes == null)
					Process = new ExportProcessCollection(this);
				content.GetListProperty("Process", Process);
			}
		}

		protected override void Dispose(bool disposing)
		{
			//Dispose propert all child items
			if (disposing && _processes != null)
			{
				// Children are disposed only when disposing is true. On the finalizer path the
				// reference is dropped without touching them.
				foreach (ExportProcess item in _processes)
				{
					item.Dispose();
				}
				_processes.Clear();
			}

			// References are cleared on both paths, so the object holds nothing after disposal.
			_serverName = null;
			_serverConnectionString = null;
			_processes = null;

			base.Dispose(disposing);
		}

		#endregion Private Methods

		#region Helper Private Methods

		private void InitializeFields()
		{
		}

		#endregion Private Methods
	}
}
