/*
 * Builds a deployment package file from a cmdlet call. ProcessRecord builds a connection string,
 * opens a PackageDeploymentManager connection, checks user rights and opens a named session. It
 * then hands these to a PackageManager, which reads options from the input file, packages the
 * items and saves the file only if packaging succeeds. Packager errors and validation messages go
 * to the pipeline, and validation messages can also go to a timestamped log file. The session and
 * manager are kept in fields so StopProcessing can cancel work and EndProcessing can release both.
 */
namespace SourceCode.Deployment.PowerShell
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Management.Automation;
	using System.Xml.Linq;
	using SourceCode.Deployment.Management;
	using SourceCode.Deployment.PowerShell;
	using SourceCode.Hosting.Client.BaseAPI;
	using SourceCode.ComponentModel;

	/// <summary>
	///Creates a new package
	///</summary>
	[Cmdlet(VerbsCommon.New, "Package", SupportsShouldProcess = true)]
	public class CreatePackage : PSCmdlet
	{
		XNamespace _ns = XNamespace.Get("http://schemas.k2.com/Package");
		/// <summary>
		/// One progress record is reused by SetProgressState; its activity id of 1 matches the
		/// source id passed to Host.UI.WriteProgress.
		/// </summary>
		ProgressRecord _progress = new ProgressRecord(1, "activity", "status description");
		private ClientSession _session;
		private PackageDeploymentManager _manager;
		private string _description = string.Empty;
		private string _fileName;
		private string _validationLogFile;
		private SwitchParameter _excludeDependencies = false;
		private string _inputFileName;
		private string _connectionString = string.Empty;
		private SwitchParameter _logValidationMessages = false;

		[AliasAttribute("FN")]
		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = true, HelpMessage = "Specify the full path and name of file to package.", Position = 0)]
		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		[AliasAttribute("IFN")]
		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = false, HelpMessage = "Specify the full path and name of configuration file to be used in this package creation.", Position = 1)]
		public string InputFileName
		{
			get { return _inputFileName; }
			set { _inputFileName = value; }
		}

		[AliasAttribute("DESC")]
		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = false, HelpMessage = "description", Position = 2)]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		[AliasAttribute("EXD")]
		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = false, HelpMessage = "Determines if this package should be create using the 'Exclude Dependencies' equivalent of the User Interface.", Position = 3)]
		public SwitchParameter ExcludeDependencies
		{
			get { return _excludeDependencies; }
			set { _excludeDependencies = value; }
		}

		[AliasAttribute("CN")]
		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = false, HelpMessage = "Specify a connectionstring to CALRELIO server", Position = 4)]
		public string ConnectionString
		{
			get { return _connectionString; }
			set { _connectionString = value; }
		}

		[AliasAttribute("LOG")]
		[ValidateNotNullOrEmpty]
		[Parameter(Mandatory = false, HelpMessage = "Determines if validation errors should be output to file", Position = 5)]
		public SwitchParameter OutputLog
		{
			get { return _logValidationMessages; }
			set { _logValidationMessages = value; }
		}

		protected override void BeginProcessing()
		{
			base.BeginProcessing();
		}

		protected override void ProcessRecord()
		{
			try
			{
				// BuildConnectionString has already written an error record when it returns null,
				// so the record ends quietly here.
				var cs = BuildConnectionString();
				if (cs == null)
					return;

				_manager = CreateConnection(cs);
				// CreateConnection has already written an OpenError record; this throw then turns
				// the failure into a terminating error for the record.
				if (_manager == null)
					throw new Exception(Resources.ErrorConnectionFailed);

				_manager.ValidateUserRights();

				_session = CreateSession();

				//create the logic that actually creates and packages the solution
				_fileName = GetUnresolvedProviderPathFromPSPath(_fileName);
				// _fileName now holds a file-system path resolved against the current PowerShell
				// location, even if the file does not exist yet, so the packager and the log path
				// below both use it.
				var packager = new PackageManager(this, _session, _manager, _excludeDependencies, _fileName, _description);

				if (_logValidationMessages)
				{
					//log file named after package file name: mypackage.kpx => mypackage_<timestamp>_ValidationErrors.log
					var fullPath = Path.GetDirectoryName(_fileName);
					var pkgFileName = Path.GetFileNameWithoutExtension(_fileName);
					// The second-resolution timestamp keeps log files from separate runs apart;
					// messages from one run all append to the same file.
					var now = DateTime.Now.ToString("yyyyMMddHHmmss");
					_validationLogFile = Path.Combine(fullPath, string.Format("{0}_{1}_ValidationErrors.log", pkgFileName, now));
				}

				// Packager errors become non-terminating error records, so the cmdlet keeps
				// running after each one.
				packager.ErrorLog += (Exception e) => WriteError(new ErrorRecord(e, "0", ErrorCategory.NotSpecified, null));

				packager.ValidationLog += (string validationMessage) =>
				{
					// Each message is appended as one UTF-8 line ending in CRLF when logging is
					// on, and it is always written to the pipeline as well.
					if (_logValidationMessages)
						File.AppendAllText(_validationLogFile, validationMessage + "\r\n", System.Text.Encoding.UTF8);
					WriteObject(validationMessage);
				};

				var pkgOptions = packager.CreatePackageItemOptions(GetUnresolvedProviderPathFromPSPath(_inputFileName));

				// The package is saved only when PackageItems reports success, but the session is
				// closed in both cases unless an exception escapes first.
				bool success = packager.PackageItems(pkgOptions);
				if (success)
				{
					packager.SavePackage();
				}
				packager.CloseSession();
			}
			finally
			{
				base.ProcessRecord();
			}
		}



		protected override void StopProcessing()
		{
			try
			{
				// Runs when the user interrupts the cmdlet: it clears the progress bar, then asks
				// the session to cancel validation and packaging.
				this.SetProgressState(ProgressRecordType.Completed, "Complete", "Done!", 100);
				_session.CancelValidate();
				_session.CancelPackageItems();
			}
			finally
			{
				base.StopProcessing();
			}
		}

		protected override void EndProcessing()
		{
			// Disposes the session and deletes the connection, then nulls both fields so nothing
			// refers to the released objects.
			this.SetProgressState(ProgressRecordType.Completed, "Complete", "Done!", 100);
			if (_session != null)
				_session.Dispose();

			if (_manager != null && _manager.Connection != null)
			{
				_manager.DeleteConnection();
				_manager.Connection = null;
			}

			_session = null;
			_manager = null;

			base.EndProcessing();
		}

		/// <summary>
		/// With writeUI false the record goes through the cmdlet's WriteProgress; with true it is
		/// written straight to the host UI under source id 1.
		/// </summary>
		private void SetProgressState(System.Management.Automation.ProgressRecordType type, string activity, string statusDescription, int percentComplete, bool writeUI = false)
		{
			_progress.Activity = activity;
			_progress.PercentComplete = percentComplete;
			_progress.StatusDescription = statusDescription;
			_progress.RecordType = type;
			if (writeUI == false)
				WriteProgress(_progress);
			else
				Host.UI.WriteProgress(1, _progress);
		}

		private string BuildConnectionString()
		{
			try
			{
				SCConnectionStringBuilder connectionBldr = null;
				// A supplied string is used as given, and Authenticate is set to true only when
				// the text "Authenticate" does not appear anywhere in it.
				if (!string.IsNullOrEmpty(ConnectionString))
				{
					connectionBldr = new SCConnectionStringBuilder(ConnectionString);
					if (!ConnectionString.Contains("Authenticate"))
						connectionBldr.Authenticate = true;
				}
				else
				{
					// Default
					connectionBldr = new SCConnectionStringBuilder();
					// The default connects to the local machine's host name on port 5555, using
					// integrated authentication as the primary login.
					connectionBldr.Host = System.Net.Dns.GetHostName();
					connectionBldr.Port = 5555;
					connectionBldr.IsPrimaryLogin = true;
					connectionBldr.Integrated = true;
				}
				return connectionBldr.ConnectionString;
			}
			catch (Exception ex)
			{
				WriteError(new ErrorRecord(ex, "0", ErrorCategory.NotSpecified, null));
				return null;
			}
		}

		private PackageDeploymentManager CreateConnection(string connectionString)
		{
			// The manager is built with a null argument, and its connection is created and then
			// opened; any failure there writes an OpenError record that targets the manager and
			// returns null.
			PackageDeploymentManager manager = new PackageDeploymentManager(null);
			try
			{
				manager.CreateConnection();
				manager.Connection.Open(connectionString);
				return manager;
			}
			catch (Exception ex)
			{
				WriteError(new ErrorRecord(ex, "0", ErrorCategory.OpenError, manager));
				return null;
			}
		}

		private ClientSession CreateSession()
		{
			try
			{
				// The session name is the package file name without its extension, a dash and the
				// current UTC time, for example "mypackage-<UTC time>" for mypackage.kpx.
				var sessionName = string.Format("{0}-{1}", Path.GetFileNameWithoutExtension(FileName), DateTime.UtcNow.ToString());
				// Any session already open under the same name is closed before the new one is
				// created.
				_manager.CloseSession(sessionName);
				return _manager.CreateSession(sessionName);
			}
			catch (Exception ex)
			{
				WriteError(new ErrorRecord(ex, "0", ErrorCategory.OpenError, null));
				return null;
			}
		}
	}
}
