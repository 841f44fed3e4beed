using System;
using System.Collections.Generic;



namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
	/// <summary>
	/// Represents a single ASP.NET page layout option.
	/// </summary>
	public class ASPNETLayout : IDisposable
	{
		#region Private Members

		/// <summary>
		/// Every member is a plain string or list reference with no checks. Null is allowed until a
		/// value is set, and all of them are set back to null on Dispose.
		/// </summary>
		private string _name;
		private string _description;
		private string _associationPage;
		private string _instantiationPage;
		private string _taskPage;
		private string _associationCodeBehind;
		private string _instantiationCodeBehind;
		private string _taskCodeBehind;
		private string _webConfig;
		private string _saveDataFieldRepeater;
		private string _saveXmlFieldRepeater;
		private string _loadDataFieldRepeater;
		private string _loadXmlFieldRepeater;
		private List<string> _moreFiles;

		private bool _isDisposed = false;

		#endregion

		#region Constructor

		/// <summary>
		/// Initialize a new instance of the ASPNETLayout class.
		/// </summary>
		public ASPNETLayout()
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Specifies the name of the ASP.NET layout.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Specifies the description for the ASP.NET layout.
		/// </summary>
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Specifies the association page for the ASP.NET layout.
		/// </summary>
		public string AssociationPage
		{
			get { return _associationPage; }
			set { _associationPage = value; }
		}

		/// <summary>
		/// Specifies the instantiation page for the ASP.NET layout.
		/// </summary>
		public string InstantiationPage
		{
			get { return _instantiationPage; }
			set { _instantiationPage = value; }
		}

		/// <summary>
		/// Specifies the task page for the ASP.NET layout.
		/// </summary>
		public string TaskPage
		{
			get { return _taskPage; }
			set { _taskPage = value; }
		}


		/// <summary>
		/// Specifies the association code behind file for the ASP.NET layout.
		/// </summary>
		public string AssociationCodeBehind
		{
			get { return _associationCodeBehind; }
			set { _associationCodeBehind = value; }
		}

		/// <summary>
		/// Specifies the instantiation code behind file for the ASP.NET layout.
		/// </summary>
		public string InstantiationCodeBehind
		{
			get { return _instantiationCodeBehind; }
			set { _instantiationCodeBehind = value; }
		}

		/// <summary>
		/// Specifies the task code behind file for the ASP.NET layout.
		/// </summary>
		public string TaskCodeBehind
		{
			get { return _taskCodeBehind; }
			set { _taskCodeBehind = value; }
		}

		/// <summary>
		/// Specifies the web config file for the ASP.NET layout.
		/// </summary>
		public string WebConfig
		{
			get { return _webConfig; }
			set { _webConfig = value; }
		}

		/// <summary>
		/// Specifies the save data field repeater control for the ASP.NET layout.
		/// </summary>
		public string SaveDataFieldRepeater
		{
			get { return _saveDataFieldRepeater; }
			set { _saveDataFieldRepeater = value; }
		}

		/// <summary>
		/// Specifies the save Xml field repeater control for the ASP.NET layout.
		/// </summary>
		public string SaveXmlFieldRepeater
		{
			get { return _saveXmlFieldRepeater; }
			set { _saveXmlFieldRepeater = value; }
		}

		/// <summary>
		/// Specifies the load data field repeater control for the ASP.NET layout.
		/// </summary>
		public string LoadDataFieldRepeater
		{
			get { return _loadDataFieldRepeater; }
			set { _loadDataFieldRepeater = value; }
		}

		/// <summary>
		/// Specifies the load Xml field repeater control for the ASP.NET layout.
		/// </summary>
		public string LoadXmlFieldRepeater
		{
			get { return _loadXmlFieldRepeater; }
			set { _loadXmlFieldRepeater = value; }
		}

		/// <summary>
		/// Specifies a list of other files associated with the ASP.NET layout.
		/// </summary>
		public List<string> MoreFiles
		{
			get { return _moreFiles; }
			set { _moreFiles = value; }
		}

		#endregion

		#region Finalize/Dispose Members

		/// <summary>
		/// The finalizer runs only if Dispose was never called, because Dispose suppresses
		/// finalization.
		/// </summary>
		~ASPNETLayout()
		{
			this.Dispose(false);
			_isDisposed = true;
		}

		/// <summary>
		/// Dispose of the object.
		/// </summary>
		public void Dispose()
		{
			// Repeated Dispose calls do nothing after the first.
			if (_isDisposed == true)
				return;

			this.Dispose(true);
			// Suppressing finalization means the object is cleaned up only once, through this
			// path.
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Implements the disposed design pattern.
		/// </summary>
		/// <param name="disposing">Are we disposing or finalizing.</param>
		/// <remarks>If we are disposing then call Dispose on all internal disposable members.  If we are
		/// //finalizing the dispose all unmanaged resources (i.e. handles owned by this class only).</remarks>
		protected virtual void Dispose(bool disposing)
		{
			// The members are cleared on both the dispose and finalize paths. None of them is
			// disposable, so no branch on the flag is needed.
			_name = null;
			_description = null;
			_associationPage = null;
			_associationPage = null;
			_instantiationPage = null;
			_taskPage = null;
			_associationCodeBehind = null;
			_instantiationCodeBehind = null;
			_taskCodeBehind = null;
			_webConfig = null;
			_saveDataFieldRepeater = null;
			_saveXmlFieldRepeater = null;
			_loadDataFieldRepeater = null;
			_loadXmlFieldRepeater = null;
			_moreFiles = null;
		}

		/// <summary>
		/// Is the object disposed.  This member is thread safe.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if disposed; otherwise, <c>false</c>.
		/// </value>
		public bool IsDisposed
		{
			// Becomes true after Dispose or finalization and stays true from then on.
			get { return _isDisposed; }
		}

		#endregion
	}
}
