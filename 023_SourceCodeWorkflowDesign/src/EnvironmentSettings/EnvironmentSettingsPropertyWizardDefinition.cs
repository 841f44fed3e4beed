/*
 * Holds the server, port, credential, security label and environment id settings behind a property
 * wizard. Every setter goes through OnNotifyPropertyChanged, so changes made after construction
 * raise change notifications. OnLoad reads each setting only when the content has it, so missing
 * entries keep their defaults. OnSave writes nothing beyond what the base writes. IsIntegrated
 * starts as true in both constructors, and Dispose drops the string references before the base
 * disposes.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
	public class EnvironmentSettingsPropertyWizardDefinition : PropertyWizardDefinition
	{
		private string _serverName;
		private string _serverPort;
		private string _password;
		private string _userId;
		private string _securityLabel;
		private string _environmentId;
		private bool _isIntegrated;

		public EnvironmentSettingsPropertyWizardDefinition()
		{
			// IsIntegrated is true unless loaded content carries an IsIntegrated entry that says
			// otherwise.
			_isIntegrated = true; 
		}

		public EnvironmentSettingsPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard) : base(registeredPropertyWizard)
		{
			_isIntegrated = true;
		}

		public string ServerName
		{
			get { return _serverName; }
			// OnNotifyPropertyChanged receives the field by reference together with the property
			// name, so it can update the field and raise a notification for that name.
			set { OnNotifyPropertyChanged("ServerName", ref _serverName, value); }
		}

		public string ServerPort
		{
			get { return _serverPort; }
			set { OnNotifyPropertyChanged("ServerPort", ref _serverPort, value); }
		}

		public bool IsIntegrated
		{
			get { return _isIntegrated; }
			set { OnNotifyPropertyChanged("IsIntegrated", ref _isIntegrated, value); }
		}

		public string UserId
		{
			get { return _userId; }
			set { OnNotifyPropertyChanged("UserId", ref _userId, value); }
		}

		public string Password
		{
			get { return _password; }
			set { OnNotifyPropertyChanged("Password", ref _password, value); }
		}

		public string SecurityLabel
		{
			get { return _securityLabel; }
			set { OnNotifyPropertyChanged("SecurityLabel", ref _securityLabel, value); }
		}

		public string EnvironmentId
		{
			get { return _environmentId; }
			set { OnNotifyPropertyChanged("EnvironmentId", ref _environmentId, value); }
		}

		#region Serialization

		protected override void OnSave(ISerializationInfo content)
		{
			// Only base content is written here; none of this class's settings are added to
			// content.
			base.OnSave(content);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Fields are assigned directly rather than through the setters, so loading raises no
			// change notifications, and an absent key leaves the current value in place.
			if (content.HasProperty("ServerName"))
			{
				_serverName = content.GetPropertyAsString("ServerName");
			}
			if (content.HasProperty("ServerPort"))
			{
				_serverPort = content.GetPropertyAsString("ServerPort");
			}
			if (content.HasProperty("EnvironmentId"))
			{
				_environmentId = content.GetPropertyAsString("EnvironmentId");
			}
			if (content.HasProperty("IsIntegrated"))
			{
				_isIntegrated = content.GetPropertyAsBoolean("IsIntegrated");
			}
			if (content.HasProperty("UserId"))
			{
				_userId  = content.GetPropertyAsString("UserId");
			}
			if (content.HasProperty("Password"))
			{
				_password  = content.GetPropertyAsString("Password");
			}
			if (content.HasProperty("SecurityLabel"))
			{
				_securityLabel = content.GetPropertyAsString("SecurityLabel");
			}
		}

		#endregion


		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// String references are cleared before base disposal; the bool field needs no
			// clearing.
			_serverName = null;
			_serverPort = null;
			_password = null;
			_userId = null;
			_securityLabel = null;
			_environmentId = null;

			base.Dispose(disposing);
		}

		#endregion
	}
}
