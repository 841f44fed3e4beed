/*
 * Implements a PowerShell cmdlet that uploads a deployment package to a server, applies an
 * optional XML configuration to it, compares its items with the target environment, resolves
 * conflicts and then deploys, reporting each result. ProcessRecord drives the sequence: create a
 * log file, open a connection, read the configuration into dictionaries, create a session that
 * loads the package, set variables, run a compare pass (analysed or not) and queue the deployment.
 * The configuration dictionaries and the flags _canDeploy and _targetNotFound are shared state
 * written by the load and compare steps and read before deploying. Deployment results arrive
 * through the IObserver callbacks, which print per-item lines, add up durations and collect errors
 * for writing afterwards.
 */
using SourceCode.Deployment.Management;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Hosting.Client.BaseAPI;
using Variable = SourceCode.ComponentModel.Variable;

namespace SourceCode.Deployment.PowerShell
{
	/// <summary>
	/// The cmdlet also observes DeploymentResult values: BeginDeploy subscribes this instance to
	/// the session, so OnNext, OnError and OnCompleted run while the session deploys. When no
	/// parameter set can be chosen from the arguments, SingleConnString is used, so a bare FileName
	/// call takes the connection-string path.
	/// </summary>
	[Cmdlet(VerbsCommunications.Send, "Deploy-Package", SupportsShouldProcess = true), CmdletBinding(DefaultParameterSetName = "SingleConnString")]
	public class DeployPackage : PSCmdlet, IObserver<DeploymentResult>
	{
		#region "Fields"

		/// <summary>
		/// Variable values read from the configuration file, keyed by (name, namespace) and holding
		/// the raw value attribute text. ApplyVariables later converts each value to the model
		/// variable's data type.
		/// </summary>
		private Dictionary<Tuple<string, string>, string> _localVariables = new Dictionary<Tuple<string, string>, string>(StringTupleComparer.CurrentCultureIgnoreCase);
		/// <summary>
		/// Resolve actions from the defaultOptions section, keyed by (name, namespace) and passed
		/// to DeployPacakgeLogic.ResolveConflict during the compare passes.
		/// </summary>
		private Dictionary<Tuple<string, string>, ResolveAction> _defaultResolveActions = new Dictionary<Tuple<string, string>, ResolveAction>(StringTupleComparer.CurrentCultureIgnoreCase);
		/// <summary>
		/// Resolve actions from the specificOptions section, keyed by (name, namespace). The
		/// compare passes remove each entry once it has been applied, so the entries still left
		/// afterwards are the items that the per-item loop did not reach.
		/// </summary>
		private Dictionary<Tuple<string, string>, ResolveAction> _specificResolveActions = new Dictionary<Tuple<string, string>, ResolveAction>(StringTupleComparer.CurrentCultureIgnoreCase);
		/// <summary>
		/// Maps a source item's (name, namespace) to the (targetName, targetNamespace) pair to bind
		/// to. It is filled only when both target attributes are present on a specificOptions
		/// entry.
		/// </summary>
		private Dictionary<Tuple<string, string>, Tuple<string, string>> _targetItems = new Dictionary<Tuple<string, string>, Tuple<string, string>>(StringTupleComparer.CurrentCultureIgnoreCase);
		/// <summary>
		/// Reference rebinding actions keyed by (numeric id, name). LoadReferenceResolveActions
		/// stores only UseExisting entries here.
		/// </summary>
		private Dictionary<Tuple<uint, string>, ResolveAction> _referenceResolveActions = new Dictionary<Tuple<uint, string>, ResolveAction>();
		/// <summary>
		/// Target names for the reference rebinding entries, keyed the same way as
		/// _referenceResolveActions. A key is present only when its entry had a targetName
		/// attribute.
		/// </summary>
		private Dictionary<Tuple<uint, string>, string> _referenceTargetItems = new Dictionary<Tuple<uint, string>, string>();
		/// <summary>
		/// Errors reported through OnError while deployment runs, held back so they can be written
		/// as error records once Deploy has returned.
		/// </summary>
		private List<ErrorRecord> _asyncDeploymentErrors = new List<ErrorRecord>();

		/// <summary>
		/// XML namespace that every configuration element must carry. Elements in another namespace
		/// are not matched by the Elements queries in the Load methods.
		/// </summary>
		private XNamespace _ns = "http://schemas.k2.com/Deployment";
		/// <summary>
		/// Column widths used with PadRight so that the item type and item name line up in the
		/// verbose resolve messages.
		/// </summary>
		private const int TypePadding = 30;
		private const int NamePadding = 73;

		/// <summary>
		/// Set only after a configuration file has been read completely. It is passed to
		/// ResolveConflict so that the default resolution can tell whether any configuration
		/// applied.
		/// </summary>
		private bool _configFileLoaded = false;
		/// <summary>
		/// Set by UseExisting when no target can be found. In the analysed path it stops the
		/// deployment, and the finally block of ProcessRecord resets it.
		/// </summary>
		private bool _targetNotFound = false;
		/// <summary>
		/// Set by BeginDeploy after it has written the collected async errors, so that
		/// ProcessRecord does not write them a second time.
		/// </summary>
		private bool _deploymentErrorsLogged = false;
		/// <summary>
		/// Cleared by BeginCompare when any unresolved error or user-defined conflict remains. A
		/// false value blocks deployment in the analysed path.
		/// </summary>
		private bool _canDeploy = true;
		/// <summary>
		/// Subscription returned by _session.Subscribe. It is disposed either by the using block in
		/// BeginDeploy or in OnCompleted, and OnCompleted sets it to null.
		/// </summary>
		private IDisposable _observerSession = null;
		/// <summary>
		/// Sum of the Duration of every DeploymentResult received by OnNext. OnCompleted reports it
		/// as the total deployment time.
		/// </summary>
		private TimeSpan _totalDuration = new TimeSpan();

		private ClientSession _session = null;
		private PackageDeploymentManager _manager = null;

		/// <summary>
		/// A single progress record, reused by every SetProgressState overload. Overloads that omit
		/// a value keep whatever the previous call stored in it.
		/// </summary>
		private ProgressRecord _progress = new ProgressRecord(1, "activity", "status description");
		/// <summary>
		/// True while the package upload is running. PackageUploadProgress writes percentage
		/// updates only while it is set.
		/// </summary>
		private bool _uploadInProgress = false;
		/// <summary>
		/// Number of items expected to deploy. The compare passes set it to the count of included
		/// complex types, and DeployPacakgeLogic may change it through ref parameters. It is the
		/// denominator of the deploy progress shown by OnNext.
		/// </summary>
		private int _totalDeploymentCounter = 0;
		private int _currentDeploymentCounter = 0;
		/// <summary>
		/// Path of the per-run log file chosen by CreateLogFile. Every WriteLogInformation call
		/// appends to this path.
		/// </summary>
		private string _logFileName = null;

		private string _connectionString = string.Empty;
		private SwitchParameter _noAnalyze = false;
		/// <summary>
		/// When the split parameter set is used without naming a host, the connection goes to the
		/// local machine's DNS host name.
		/// </summary>
		private string _host = Dns.GetHostName(); // Default to the current machine name
		private uint _port = 5555;
		private bool _integrated = true;
		private bool _isPrimaryLogin = true;
		#endregion

		#region "Constructor"

		public DeployPackage()
		{
		}
		#endregion


		#region "Properties"

		/// <summary>
		/// Mandatory package path. PowerShell paths such as relative or provider paths are turned
		/// into file-system paths through GetUnresolvedProviderPathFromPSPath before the file is
		/// opened.
		/// </summary>
		[Parameter(Mandatory = true, Position = 0, HelpMessage = "Specify the full path and name of file to deploy to this environment."), ValidateNotNullOrEmpty]
		public string FileName
		{
			get { return this._fileName; }
			set { this._fileName = value; }
		}
		private string _fileName = null;

		/// <summary>
		/// Optional configuration path. When it is omitted, LoadConfigurationFile looks for an .xml
		/// file with the package's base name in the same folder.
		/// </summary>
		[Parameter(Mandatory = false, Position = 1, HelpMessage = "Specify the full path and name of configuration file to be applied to this deployment package."), ValidateNotNullOrEmpty]
		public string ConfigFile
		{
			get { return this._configFileName; }
			set { this._configFileName = value; }
		}
		private string _configFileName = null;

		/// <summary>
		/// A full connection string. When it is given, BuildConnectionString uses it instead of the
		/// separate host, port and credential parameters.
		/// </summary>
		[Parameter(Mandatory = false, Position = 2, ParameterSetName = "SingleConnString", HelpMessage = "Specify Host name to connect to"), ValidateNotNullOrEmpty]
		public string ConnectionString
		{
			get { return this._connectionString; }
			set { this._connectionString = value; }
		}

		/// <summary>
		/// Declared in both parameter sets so the switch is accepted with either way of connecting.
		/// Setting it changes the session option in CreateSession and selects BeginCompareNoAnalyse
		/// in ProcessRecord.
		/// </summary>
		[Parameter(Mandatory = false, Position = 3, ParameterSetName = "SingleConnString", HelpMessage = "Determines if this solution file should be deployed using the No Analyze equivalent of the User Interface."), Parameter(Mandatory = false, Position = 10, ParameterSetName = "SplitConnString", HelpMessage = "Determines if this solution file should be deployed using the No Analyze equivalent of the User Interface."), ValidateNotNullOrEmpty]
		public SwitchParameter NoAnalyze
		{
			get { return this._noAnalyze; }
			set { this._noAnalyze = value; }
		}

		[Parameter(Mandatory = true, Position = 2, ParameterSetName = "SplitConnString", HelpMessage = "Specify Host name to connect to"), ValidateNotNullOrEmpty]
		public string K2Host
		{
			get { return this._host; }
			set { this._host = value; }
		}

		[Parameter(Mandatory = true, Position = 3, ParameterSetName = "SplitConnString", HelpMessage = "Specify Port on which the CALRELIO Server is running."), ValidateNotNullOrEmpty]
		public uint Port
		{
			get { return this._port; }
			set { this._port = value; }
		}

		/// <summary>
		/// Used by BuildConnectionString only when no ConnectionString is supplied. A false value
		/// requires Username and Password and makes the builder carry the explicit credentials.
		/// </summary>
		[DefaultValue(true), Parameter(Mandatory = true, Position = 4, ParameterSetName = "SplitConnString", HelpMessage = "Specify if connection should be made Integrated"), ValidateNotNullOrEmpty]
		public bool Integrated
		{
			get { return this._integrated; }
			set { this._integrated = value; }
		}

		[DefaultValue(true), Parameter(Mandatory = true, Position = 5, ParameterSetName = "SplitConnString", HelpMessage = "Specify if this is the Primary Login credentials"), ValidateNotNullOrEmpty]
		public bool IsPrimaryLogin
		{
			get { return this._isPrimaryLogin; }
			set { this._isPrimaryLogin = value; }
		}

		[DefaultValue(true), Parameter(Mandatory = false, Position = 6, ParameterSetName = "SplitConnString", HelpMessage = "Specify the Security Label to use for the connection credentials"), ValidateNotNullOrEmpty]
		public string SecurityLabel
		{
			get { return this._securityLabel; }
			set { this._securityLabel = value; }
		}

		[Parameter(Mandatory = false, Position = 7, ParameterSetName = "SplitConnString", HelpMessage = "Specify Username"), ValidateNotNullOrEmpty]
		public string Username
		{
			get { return this._userName; }
			set { this._userName = value; }
		}


		/// <summary>
		/// Copied into the connection string as given. MaskPassword replaces it with asterisks
		/// before the connection string is logged.
		/// </summary>
		[PasswordPropertyText(true), Parameter(Mandatory = false, Position = 8, ParameterSetName = "SplitConnString", HelpMessage = "Specify Password"), ValidateNotNullOrEmpty]
		public string Password
		{
			get { return this._password; }
			set { this._password = value; }
		}

		[Parameter(Mandatory = false, Position = 9, ParameterSetName = "SplitConnString", HelpMessage = "Specify Windows Domain"), ValidateNotNullOrEmpty]
		public string WindowsDomain
		{
			get { return this._windowsDomain; }
			set { this._windowsDomain = value; }
		}

		private string _securityLabel = null;
		private string _userName = null;
		private string _password = null;
		private string _windowsDomain = null;
		#endregion

		#region "PSCmdlet Implementation"

		protected override void BeginProcessing()
		{
			base.BeginProcessing();
		}

		/// <summary>
		/// Runs the whole deployment for one pipeline record. The nested try/finally blocks dispose
		/// the session before the manager. Any exception other than a pipeline stop becomes an
		/// error record; when its inner exception is an InvalidPackageException, that inner
		/// exception is reported instead. The outer finally clears _canDeploy and _targetNotFound
		/// so that a later record starts without the previous verdict.
		/// </summary>
		protected override void ProcessRecord()
		{
			try
			{
				// Create the log file before doing anything else, we want to log everything to file if it's possible.
				CreateLogFile(GetUnresolvedProviderPathFromPSPath(FileName));

				// The logger gives the shared DeployPacakgeLogic helpers a way to write to this
				// cmdlet's output streams and log file through callbacks, without holding a
				// reference to the cmdlet.
				_logger = new Logger(
					(type, message) => LogMessage(type, message), 
					(error) => WriteError(error),
					(exception) => WriteLogInformation(exception));


				// BuildConnectionString has already written an error record when it returns null,
				// so the method just stops.
				string connString = BuildConnectionString();
				if (connString == null) return;

				_manager = CreateConnection(connString);

				try
				{
					if (_manager == null)
					{
						LogMessage(MessageType.Error, Resources.ErrorConnectionFailed);
						throw new Exception(Resources.ErrorConnectionFailed);
					}

					this.LogMessage(MessageType.Information, string.Format(Resources.InfoConnectionString, MaskPassword(connString)));

					// The configuration is read before the session exists. The dictionaries it
					// fills are what CheckVariables, ApplyVariables and the compare passes
					// consult.
					LoadConfigurationFile(FileName);

					_manager.ValidateUserRights();
					_manager.GetCategoriesAndDataWithoutRights(true);



					// CreateSession uploads and loads the package. Upload progress events stop
					// being handled once it returns, because the handler is unsubscribed just
					// below.
					_session = CreateSession();

					try
					{

						DeployPacakgeLogic.CheckSpPackage(_session.Model);

						_manager.UploadProgress -= PackageUploadProgress;
						SetProgressState(ProgressRecordType.Completed, Resources.ProgressCompleted);

						_uploadInProgress = false;
						CheckVariables();
						ApplyVariables();

						// With NoAnalyze the deployment is queued whatever the compare found. The
						// analysed path deploys only if BeginCompare left _canDeploy set and no
						// UseExisting target was missing.
						if (NoAnalyze)
						{
							BeginCompareNoAnalyse();
							QueueDeployment();
						}
						else
						{
							BeginCompare();
							if (_canDeploy && !_targetNotFound)
								QueueDeployment();
						}

						// This branch runs only when BeginDeploy did not run to its end, for
						// example when deployment was skipped, so any async errors that were
						// collected still reach the error stream.
						if (!_deploymentErrorsLogged)
						{
							try
							{
								SetProgressState(ProgressRecordType.Completed, _progress.Activity, Resources.ProgressCompleted, 100, true);
								foreach (var error in _asyncDeploymentErrors)
									WriteError(error);
							}
							catch (Exception ex)
							{
								LogMessage(MessageType.Error, ex, ErrorCategory.NotSpecified);
							}
						}
					}
					finally
					{
						if (_session != null)
							_session.Dispose();
					}
				}
				finally
				{
					if (_manager != null)
						_manager.Dispose();
				}
			}
			catch (PipelineStoppedException ex)
			{      // PipelineStoppedException is thrown when Control-C is pressed
				WriteLogInformation(ex.Message);
				WriteError(new ErrorRecord(ex, "0", ErrorCategory.OperationStopped, null));
			}
			catch (Exception ex)
			{
				WriteLogInformation(ex.Message);
				WriteError(new ErrorRecord(ex.InnerException is InvalidPackageException ? ex.InnerException : ex, "0", ErrorCategory.NotSpecified, null));
			}
			finally
			{
				_canDeploy = true;
				_targetNotFound = false;
				SetProgressState(ProgressRecordType.Completed, 100);
				base.ProcessRecord();
			}
		}

		/// <summary>
		/// Warns about each model variable that has no matching (name, namespace) entry in the
		/// configuration. The variable keeps its packaged value in that case.
		/// </summary>
		private void CheckVariables()
		{
			var variables = _session.Model.OfType<SourceCode.ComponentModel.Variable>();

			foreach (var variable in variables)
			{
				if (!_localVariables.ContainsKey(Tuple.Create(variable.Name, variable.Namespace)))
				{
					LogMessage(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Resources.ErrorVariableNotFoundInConfig, variable.Name, _configFileName));
				}
			}
		}

		/// <summary>
		/// Writes each configured value into the matching model variable inside one changeset,
		/// committed after the loop. An entry whose variable is not in the model logs a warning and
		/// is skipped. A value that cannot be converted to the variable's type throws from
		/// GetValueFromXml before Commit.
		/// </summary>
		private void ApplyVariables()
		{
			using (var cs = _session.Model.CreateChangeset("Applying variable changes to model"))
			{
				foreach (var var in _localVariables)
				{
					var variable = _session.Model.GetModelItemsByName<Variable>(var.Key.Item1, var.Key.Item2).FirstOrDefault();
					if (variable == null)
					{
						LogMessage(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Resources.ErrorVariableNotFound, var.Key.Item1, _configFileName, _fileName));
						continue;
					}

					// The variable's declared data type picks the conversion. For example, a value
					// of "42" for an Int32 variable is stored as the integer 42.
					DataType type = variable.ReturnType.DataType;
					var value = GetValueFromXml(type, var.Value);
					variable.Value = new SourceCode.ComponentModel.ValueRef(type, value);
				}

				cs.Commit();
			}
		}

		/// <summary>
		/// Called by PowerShell when the user stops the pipeline. It asks the session to cancel any
		/// compare, deploy or validate work in progress so the polling and compare loops can end.
		/// </summary>
		protected override void StopProcessing()
		{
			try
			{
				_session.CancelCompare();
				_session.CancelDeploy();
				_session.CancelValidate();
			}
			finally
			{
				base.StopProcessing();
			}
		}

		/// <summary>
		/// Releases everything after all records: it clears and drops the resolve dictionaries,
		/// disposes the session and deletes the manager's connection if one is still set. A final
		/// Completed progress record removes the progress bar.
		/// </summary>
		protected override void EndProcessing()
		{
			SetProgressState(ProgressRecordType.Completed, "Complete", "Done!", 100, false);

			if (_specificResolveActions != null)
				_specificResolveActions.Clear();
			_specificResolveActions = null;

			if (_defaultResolveActions != null)
				_defaultResolveActions.Clear();
			_defaultResolveActions = null;

			if (_targetItems != null)
				_targetItems.Clear();
			_targetItems = null;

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

		private void SetProgressState(ProgressRecordType type, string activity, int percentComplete, bool writeUI)
		{
			SetProgressState(type, activity, _progress.StatusDescription, percentComplete, writeUI);
		}

		/// <summary>
		/// Every other SetProgressState overload calls this one. It stores all four values on the
		/// shared _progress record before writing it, so later overloads that leave out a value
		/// reuse the stored one.
		/// </summary>
		private void SetProgressState(ProgressRecordType type, string activity, string statusDescription, int percentComplete, bool writeUI = false)
		{
			_progress.Activity = activity;
			_progress.PercentComplete = percentComplete;
			_progress.StatusDescription = statusDescription;
			_progress.RecordType = type;

			if (!writeUI)
			{
				WriteProgress(_progress);
			}
			else
			{
				// we need to write to the host synchronously (WriteProgress queues and eventually causes back pressure)
				Host.UI.WriteProgress(1, _progress);
			}
		}

		private void SetProgressState(string statusDescription)
		{
			SetProgressState(_progress.RecordType, _progress.Activity, statusDescription, _progress.PercentComplete, false);
		}

		private void SetProgressState(ProgressRecordType type, string statusDescription)
		{
			SetProgressState(type, _progress.Activity, statusDescription, _progress.PercentComplete, false);
		}

		private void SetProgressState(ProgressRecordType type, int percentComplete)
		{
			SetProgressState(type, _progress.Activity, _progress.StatusDescription, percentComplete, false);
		}

		private void SetProgressState(ProgressRecordType type)
		{
			SetProgressState(type, _progress.Activity, _progress.StatusDescription, _progress.PercentComplete, false);
		}

		private void SetProgressState(string statusDescription, int percentComplete)
		{
			SetProgressState(_progress.RecordType, _progress.Activity, statusDescription, percentComplete, false);
		}
		/// <summary>
		/// This overload always passes true for synchronous host output, whatever the writeUI
		/// argument says.
		/// </summary>
		private void SetProgressState(string statusDescription, int percentComplete, bool writeUI)
		{
			SetProgressState(_progress.RecordType, _progress.Activity, statusDescription, percentComplete, true);
		}
		private void SetProgressState(int percentComplete)
		{
			SetProgressState(_progress.RecordType, _progress.Activity, _progress.StatusDescription, percentComplete, false);
		}


		/// <summary>
		/// Returns the connection string to open, or null after writing an error record. Without a
		/// ConnectionString and without integrated security, both Username and Password must be
		/// non-null. A supplied string that lacks the text "Authenticate" has Authenticate set to
		/// true. Otherwise the string is built from the host, port and credential parameters. Any
		/// exception from the builder is reported and turns into null.
		/// </summary>
		private string BuildConnectionString()
		{
			try
			{
				if (string.IsNullOrEmpty(ConnectionString) && !Integrated)
				{
					if (Username == null || Password == null)
					{
						WriteError(new ErrorRecord(new Exception(string.Format(Resources.ErrorInvalidConnectionString)), "0", ErrorCategory.InvalidArgument, Username));
						return null;
					}
				}

				SCConnectionStringBuilder csb = null;
				//  Was the ConnectionString supplied?
				if (!string.IsNullOrEmpty(ConnectionString))
				{
					csb = new SCConnectionStringBuilder(ConnectionString);
					if (ConnectionString.Contains("Authenticate") == false)
					{
						csb.Authenticate = true;
					}
				}
				else
				{
					// assigning the connection string by supplying host, 
					csb = new SCConnectionStringBuilder();
					csb.Host = K2Host;
					csb.Port = Port;
					// IsPrimaryLogin is set to true here; the IsPrimaryLogin parameter's value is
					// not read.
					csb.IsPrimaryLogin = true;
					csb.Integrated = Integrated;
					// Explicit credentials and the security label are set only for non-integrated
					// connections; integrated connections use the current Windows identity.
					if (!Integrated)
					{
						csb.SecurityLabelName = SecurityLabel;
						csb.UserID = Username;
						csb.Password = Password;
						csb.WindowsDomain = WindowsDomain;
						csb.EncryptedPassword = true;
					}
				}

				return csb.ConnectionString;
			}
			catch (Exception ex)
			{
				WriteError(new ErrorRecord(ex, "0", ErrorCategory.NotSpecified, null));
				return null;
			}
		}


		/// <summary>
		/// Creates a manager and opens its connection with the given string. On any failure it
		/// writes an error record and returns null, and ProcessRecord then logs a connection
		/// failure and throws.
		/// </summary>
		private PackageDeploymentManager CreateConnection(string connectionString)
		{
			PackageDeploymentManager connection = new PackageDeploymentManager();

			try
			{
				connection.CreateConnection();
				connection.Connection.Open(connectionString);
				return connection;
			}
			catch (Exception ex)
			{
				WriteError(new ErrorRecord(ex, "0", ErrorCategory.InvalidArgument, connection));
				return null;
			}
		}

		/// <summary>
		/// Finds and parses the configuration file, then fills the four configuration dictionaries
		/// in order. For a package at C:\pkgs\Orders.pkg with no ConfigFile, it looks for
		/// C:\pkgs\Orders.xml. A missing file only produces a warning, and _configFileLoaded stays
		/// false. A configuration error thrown by any Load method propagates, so the flag is not
		/// set.
		/// </summary>
		private void LoadConfigurationFile(string sourceFile)
		{
			string configFile = _configFileName;
			if (string.IsNullOrEmpty(configFile))
				configFile = Path.ChangeExtension(sourceFile, ".xml");
			configFile = GetUnresolvedProviderPathFromPSPath(configFile);

			if (!File.Exists(configFile))
			{
				WriteWarning(Resources.WarnConfigFileMissing);
				return;
			}

			WriteVerbose(Resources.VerbConfigFileFound);

			XDocument document;
			// DTDs are prohibited and no XmlResolver is set, so the reader neither processes
			// document type definitions nor fetches external resources.
			var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
			using (var reader = XmlReader.Create(configFile, readerSettings))
			{
				document = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
			}

			LoadVariables(document);
			LoadDefaultResolveActions(document);
			LoadSpecificResolveActions(document);
			LoadReferenceResolveActions(document);

			_configFileLoaded = true;
		}

		/// <summary>
		/// Reads configuration/package/variables/variable elements. A namespace attribute that is
		/// missing falls back to the model-variables URN, and elements with an empty name are
		/// skipped. A repeated (name, namespace) pair makes Dictionary.Add throw. A missing value
		/// attribute stores null, which GetValueFromXml turns into the type's default value.
		/// </summary>
		private void LoadVariables(XDocument configDocument)
		{
			var varsNode =
					configDocument.Elements(_ns + "configuration").Elements(_ns + "package")
							.Elements(_ns + "variables")
					;
			var vars = varsNode.Elements();
			foreach (var element in vars)
			{
				// The local name is compared without regard to case, so both "variable" and
				// "Variable" are accepted, but the element must still be in _ns.
				if (element.Name.LocalName.Equals("variable", StringComparison.OrdinalIgnoreCase))
				{
					string name = (string)element.Attribute("name");
					string ns = (string)element.Attribute("namespace");
					if (!string.IsNullOrEmpty(name))
					{
						_localVariables.Add(Tuple.Create(name, ns ?? "urn:SourceCode/ModelVariables"), (string)element.Attribute("value"));
					}
				}
			}
		}

		/// <summary>
		/// Reads defaultOptions/resolve entries into _defaultResolveActions. Name and namespace are
		/// required, and a repeated pair throws ConfigurationErrorsException. A missing action
		/// attribute means ResolveAction.Default. The action text must match an enum name exactly,
		/// including case: "Deploy" is accepted while "deploy" throws.
		/// </summary>
		private void LoadDefaultResolveActions(XDocument document)
		{
			var validValues = Enum.GetNames(typeof(ResolveAction)).ToList();

			XPathNavigator nav = document.CreateNavigator();
			nav.MoveToFollowing(XPathNodeType.Element);
			nav.GetNamespacesInScope(XmlNamespaceScope.All);

			var configurationList = document.Elements(_ns + "configuration").Elements(_ns + "package").Elements(_ns + "resolveOptions").Elements(_ns + "defaultOptions");
			var defaultOptionsElements = configurationList.Elements();

			foreach (var element in defaultOptionsElements)
			{
				if (element.Name.LocalName.Equals("resolve", StringComparison.OrdinalIgnoreCase))
				{
					string name = (string)element.Attribute("name");
					string ns = (string)element.Attribute("namespace");

					if (string.IsNullOrEmpty(name))
						throw new ConfigurationErrorsException(Resources.ErrorItemNameIsRequired, _fileName, ((IXmlLineInfo)element).LinePosition);
					if (string.IsNullOrEmpty(ns))
						throw new ConfigurationErrorsException(Resources.ErrorItemNamespaceIsRequired, _fileName, ((IXmlLineInfo)element).LinePosition);

					var key = Tuple.Create(name, ns);
					if (_defaultResolveActions.ContainsKey(key))
						throw new ConfigurationErrorsException(Resources.ErrorDuplicateEntryException, _fileName, ((IXmlLineInfo)element).LinePosition);

					var action = ResolveAction.Default;
					string actionString = (string)element.Attribute("action");
					if (!string.IsNullOrEmpty(actionString))
					{
						int idx = validValues.IndexOf(actionString);
						if (idx == -1)
							throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorActionNotFound, actionString), _fileName, ((IXmlLineInfo)element).LinePosition);

						action = (ResolveAction)Enum.Parse(typeof(ResolveAction), validValues[idx]);
					}

					_defaultResolveActions.Add(key, action);
				}
			}
		}

		/// <summary>
		/// Reads specificOptions/resolve entries with the same validation as the default options.
		/// It also records an explicit target only when both targetName and targetNamespace are
		/// present; an entry with only one of them gets no target mapping.
		/// </summary>
		private void LoadSpecificResolveActions(XDocument document)
		{
			var validValues = Enum.GetNames(typeof(ResolveAction)).ToList();

			var configurationList = document.Elements(_ns + "configuration").Elements(_ns + "package").Elements(_ns + "resolveOptions").Elements(_ns + "specificOptions");
			var specificOptionsElements = configurationList.Elements();

			foreach (var element in specificOptionsElements)
			{
				if (element.Name.LocalName.Equals("resolve", StringComparison.OrdinalIgnoreCase))
				{
					string name = (string)element.Attribute("name");
					string ns = (string)element.Attribute("namespace");

					if (string.IsNullOrEmpty(name))
						throw new ConfigurationErrorsException(Resources.ErrorItemNameIsRequired, _fileName, ((IXmlLineInfo)element).LinePosition);
					if (string.IsNullOrEmpty(ns))
						throw new ConfigurationErrorsException(Resources.ErrorItemNamespaceIsRequired, _fileName, ((IXmlLineInfo)element).LinePosition);

					var key = Tuple.Create(name, ns);
					if (_specificResolveActions.ContainsKey(key))
						throw new ConfigurationErrorsException(Resources.ErrorDuplicateEntryException, _fileName, ((IXmlLineInfo)element).LinePosition);

					var action = ResolveAction.Default;
					string actionString = (string)element.Attribute("action");
					if (!string.IsNullOrEmpty(actionString))
					{
						int idx = validValues.IndexOf(actionString);
						if (idx == -1)
							throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorActionNotFound, actionString), _fileName, ((IXmlLineInfo)element).LinePosition);

						action = (ResolveAction)Enum.Parse(typeof(ResolveAction), validValues[idx]);
					}

					_specificResolveActions.Add(key, action);

					if (element.Attribute("targetName") != null && element.Attribute("targetNamespace") != null)
						_targetItems.Add(key, Tuple.Create((string)element.Attribute("targetName"), (string)element.Attribute("targetNamespace")));

					// Only a UseExisting entry that also has child elements gets a log-file note,
					// saying that its property configuration is ignored.
					if (action != ResolveAction.Deploy || element.Attribute("targetName") != null || element.Attribute("targetNamespace") != null)
					{
						if (action == ResolveAction.UseExisting && element.HasElements)
							WriteLogInformation(string.Format(CultureInfo.CurrentCulture, Resources.WarnPropertyConfigIgnored, key.Item1));
					}
				}
			}
		}


		/// <summary>
		/// Reads referenceOptions/rebind entries keyed by (id, name). The id must parse as an
		/// unsigned integer, otherwise uint.Parse throws. An entry with a missing id throws with
		/// the namespace-required message. Only UseExisting entries are stored; other valid actions
		/// are checked and then dropped.
		/// </summary>
		private void LoadReferenceResolveActions(XDocument document)
		{
			var validValues = Enum.GetNames(typeof(ResolveAction)).ToList();

			var configurationList = document.Elements(_ns + "configuration").Elements(_ns + "package").Elements(_ns + "resolveOptions").Elements(_ns + "referenceOptions");
			var specificOptionsElements = configurationList.Elements();

			foreach (var element in specificOptionsElements)
			{
				if (element.Name.LocalName.Equals("rebind", StringComparison.OrdinalIgnoreCase))
				{
					string id = (string)element.Attribute("id");
					string name = (string)element.Attribute("name");

					if (string.IsNullOrEmpty(name))
						throw new ConfigurationErrorsException(Resources.ErrorItemNameIsRequired, _fileName, ((IXmlLineInfo)element).LinePosition);
					if (string.IsNullOrEmpty(id))
						throw new ConfigurationErrorsException(Resources.ErrorItemNamespaceIsRequired, _fileName, ((IXmlLineInfo)element).LinePosition);

					var key = Tuple.Create(uint.Parse(id), name);
					if (_referenceResolveActions.ContainsKey(key))
						throw new ConfigurationErrorsException(Resources.ErrorDuplicateEntryException, _fileName, ((IXmlLineInfo)element).LinePosition);

					var action = ResolveAction.Default;
					string actionString = (string)element.Attribute("action");
					if (!string.IsNullOrEmpty(actionString))
					{
						int idx = validValues.IndexOf(actionString);
						if (idx == -1)
							throw new ConfigurationErrorsException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorActionNotFound, actionString), _fileName, ((IXmlLineInfo)element).LinePosition);

						action = (ResolveAction)Enum.Parse(typeof(ResolveAction), validValues[idx]);
					}

					if (action == ResolveAction.UseExisting)
					{
						_referenceResolveActions.Add(key, action);

						if (element.Attribute("targetName") != null)
							_referenceTargetItems.Add(key, (string)element.Attribute("targetName"));
					}

					if (action != ResolveAction.Deploy || element.Attribute("targetName") != null)
					{
						if (action == ResolveAction.UseExisting && element.HasElements)
							WriteLogInformation(string.Format(CultureInfo.CurrentCulture, Resources.WarnPropertyConfigIgnored, key.Item2));
					}
				}
			}
		}

		/// <summary>
		/// Starts the upload progress display, then creates a session named after the package file
		/// plus the current UTC time. Any session with that name is closed first. Progress events
		/// fire through PackageUploadProgress while the package stream is loaded. The opened file
		/// stream is handed to session.Load.
		/// </summary>
		private ClientSession CreateSession()
		{

			SetProgressState(ProgressRecordType.Processing, Resources.ProgressUploadActivity, 0, false);
			_manager.UploadProgress += PackageUploadProgress;
			_uploadInProgress = true;

			string profileName = string.Format(@"{0}-{1}", Path.GetFileNameWithoutExtension(FileName), DateTime.UtcNow.ToString());
			_manager.CloseSession(profileName);

			ClientSession session = _manager.CreateSession(profileName);


			//  "No Analyze" or Fast deploy; defaults to FALSE always
			if (NoAnalyze)
			{
				// The NoAnalyze option is set before Load, so it is already in place when the
				// package is processed.
				session.SetOption("NoAnalyze", true);
				this.LogMessage(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Resources.WarnNoAnalyzeSwitchValue, NoAnalyze.ToBool().ToString()));
			}

			session.Load(File.Open(GetUnresolvedProviderPathFromPSPath(FileName), FileMode.Open, FileAccess.Read, FileShare.Read));

			return session;
		}

		/// <summary>
		/// Mirrors upload percentage into the progress status while the upload flag is set. At 100
		/// it clears the flag and switches the status to the preparing message, so later events do
		/// not overwrite it.
		/// </summary>
		private void PackageUploadProgress(object sender, UploadEventArgs e)
		{
			if (_uploadInProgress)
			{
				SetProgressState(String.Format(Resources.ProgressUploadStatus, e.Progress, 100), e.Progress);
			}

			if (e.Progress == 100)
			{
				_uploadInProgress = false;
				SetProgressState(Resources.ProgressPreparingPackage);
			}
		}


		/// <summary>
		/// Compare pass used with NoAnalyze. It compares every complex type flagged Include one at
		/// a time and resolves each result immediately, then applies the specific actions left over
		/// and synchronizes. Exceptions other than a pipeline stop are written as errors and not
		/// rethrown, so ProcessRecord still queues the deployment.
		/// </summary>
		private void BeginCompareNoAnalyse()
		{
			int counter = 0;
			int total = 0;

			SetProgressState(ProgressRecordType.Processing, Resources.ProgressCompareActivity, 0, false);
			try
			{
				var elements = _session.Model.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Include)).ToList();
				_totalDeploymentCounter = total = elements.Count();

				var ds = _session.GetService<IDeployOptions>();
				foreach (var item in elements)
				{

					// When the deploy options ask to deploy as system, an included service
					// instance has its ExecuteAsSystem flag cleared in its own changeset, and the
					// session is synchronized before that item is compared.
					if (ds != null && ds.DeployAsSystem == true && item.Flags.Contains(ComplexTypeFlags.ServiceInstance) && item.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
					{
						using (var cs = _session.Model.CreateChangeset("Undo System ByRef SIs"))
						{
							item.Flags = item.Flags & ~ComplexTypeFlags.ExecuteAsSystem;
							cs.Commit();
						}

						_session.Synchronize();
					}

					counter++;
					// counter runs from 1 to total, so for 4 items CalculatePercentage is called
					// with 1, 2, 3 and 4 out of 4.
					SetProgressState(counter.CalculatePercentage(total));
					var result = _session.Compare(item);

					this.SetProgressState(string.Format(CultureInfo.CurrentCulture, Resources.ProgressCompareStatus, (string.IsNullOrEmpty(item.DisplayName)) ? item.Name : item.DisplayName));
					ApplyDefaultConfiguration(item, result);
				}

				ApplySpecificConfiguration();

				_session.Synchronize();
				SetProgressState(ProgressRecordType.Completed, _progress.Activity, Resources.ProgressCompleted, 100, false);
			}
			catch (PipelineStoppedException) { throw; }
			catch (Exception ex) { WriteError(new ErrorRecord(ex, "30000", ErrorCategory.NotSpecified, _session)); }
		}

		/// <summary>
		/// Resolves one compared item. A specific action takes precedence and is removed from
		/// _specificResolveActions so that ApplySpecificConfiguration does not apply it again;
		/// otherwise the shared default logic decides. The chosen resolution is then committed
		/// through ResolveConflict when there is a result.
		/// </summary>
		private void ApplyDefaultConfiguration(ComplexType item, ComparisonResult result)
		{
			ResolveAction action;
			var key = Tuple.Create(item.Name, item.Namespace);

			if (_specificResolveActions.TryGetValue(key, out action))
			{// Apply specific resolve action
				ResolveSpecificConflict(item, result, action);
				_specificResolveActions.Remove(key);
			}
			else
			{// Apply default resolve action
				DeployPacakgeLogic.ResolveConflict(item, result, _configFileLoaded, _defaultResolveActions, _specificResolveActions, _session, ref _totalDeploymentCounter, ref _targetNotFound, _logger);
			}

			using (var changeset = _session.Model.CreateChangeset(Resources.ChangesetResolve))
			{
				if (result != null)
					_session.ResolveConflict(result);

				changeset.Commit();
			}
		}

		/// <summary>
		/// Handles specific actions whose item the per-item loop did not consume, looking each one
		/// up by name and namespace among all model members. UseExisting with an explicit target
		/// rebinds to the found target, Exclude excludes, and Deploy keeps the source. UseExisting
		/// without a target and Default entries are not acted on here.
		/// </summary>
		private void ApplySpecificConfiguration()
		{
			foreach (var remainingItems in _specificResolveActions)
			{
				var item = _session.Model.GetModelItemsByName<MemberItemBase>(remainingItems.Key.Item1, remainingItems.Key.Item2).FirstOrDefault();

				if (item != null)
				{
					var result = _session.Compare(item);
					if (result != null)
					{
						if (remainingItems.Value == ResolveAction.UseExisting && _targetItems.ContainsKey(remainingItems.Key))
						{
							DeployPacakgeLogic.ResolveResultToUseTarget(result, FindTargetItemFromNameAndNamespace(item, _targetItems[remainingItems.Key]), _session, ref _totalDeploymentCounter, _logger);
						}
						else if (remainingItems.Value == ResolveAction.Exclude)
						{
							DeployPacakgeLogic.ResolveExcludeResult(result, _session);
						}
						else if (remainingItems.Value == ResolveAction.Deploy)
						{
							DeployPacakgeLogic.ResolveResultUseSource(result, result.Source, _session);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a query for the target by copying the source item's reference and replacing its
		/// name and namespace. For properties and methods the owning type becomes a wildcard that
		/// keeps the base type, and a property's value is a wildcard too, so the member can be
		/// found on any type. It returns the first match, or null for other item types or no match.
		/// </summary>
		private ITypedItem FindTargetItemFromNameAndNamespace(MemberItemBase memberItem, Tuple<string, string> targetKey)
		{
			switch (memberItem.ItemType)
			{
				case ItemTypes.ComplexType:
					var typeRef = ((ComplexType)memberItem).GetReference();
					typeRef.Name = targetKey.Item1;
					typeRef.Namespace = targetKey.Item2;
					return _session.FindItems(SourceCode.ComponentModel.QueryItemOptions.Create(typeRef)).Result.FirstOrDefault();
				case ItemTypes.Property:
					var propRef = ((SourceCode.ComponentModel.Property)memberItem).GetReference();
					propRef.Target = new TypeRef("*", "*", ((TypeRef)propRef.Target).BaseType);
					propRef.Name = targetKey.Item1;
					propRef.Namespace = targetKey.Item2;
					propRef.Value = new ValueRef("*");
					return _session.FindItems(SourceCode.ComponentModel.QueryItemOptions.Create(propRef)).Result.FirstOrDefault();
				case ItemTypes.Method:
					var methRef = ((SourceCode.ComponentModel.Method)memberItem).GetReference();
					methRef.Target = new TypeRef("*", "*", ((TypeRef)methRef.Target).BaseType);
					methRef.Name = targetKey.Item1;
					methRef.Namespace = targetKey.Item2;
					return _session.FindItems(SourceCode.ComponentModel.QueryItemOptions.Create(methRef)).Result.FirstOrDefault();
				default:
					return null;
			}
		}

		/// <summary>
		/// Compare pass used with analysis. It compares every model member and applies specific or
		/// default resolution. It then rebinds leftover specific items and reference errors to
		/// configured targets, synchronizes, and logs every blocking error, clearing _canDeploy for
		/// each one. Exceptions are written and rethrown, so ProcessRecord skips deployment.
		/// </summary>
		private void BeginCompare()
		{
			try
			{
				int counter = 0;
				int total = 0;

				SetProgressState(ProgressRecordType.Processing, Resources.ProgressCompareActivity, Resources.ProgressCompareStatus, 0, false);
				try
				{
					total = _session.Model.Members.Count;
					var elements = _session.Model.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Include)).ToList();
					// total ends up as the count of included complex types, which is also the
					// expected deployment count, while the loop below walks all members.
					_totalDeploymentCounter = total = elements.Count();

					foreach (ITypedItem item in _session.Model.Members)
					{
						bool performedSpecificActions = false;
						counter++;
						_progress.PercentComplete = counter.CalculatePercentage(total);
						var result = _session.Compare(item);

						if (result == null)
							continue;

						// Ignore results where the Result returns a status code for Data Types exist error message; in this case no resolution is required
						if (new[] { ValidationResultCode.ArrayDataTypesDoNotMatchErrorCode, ValidationResultCode.DataTypeDoesNotMatchErrorCode, ValidationResultCode.DataTypesDoNotMatchErrorCode }
									.Contains((ValidationResultCode)result.Code))
							continue;
						// Complex Type specific resolve
						var ct = item as ComplexType;
						if (ct != null)
						{
							SetProgressState(string.Format(CultureInfo.CurrentCulture, Resources.ProgressCompareStatus, ct.Name));
							var ctKey = Tuple.Create(ct.Name, ct.Namespace);
							if (_specificResolveActions.ContainsKey(ctKey))
							{
								ResolveSpecificConflict(ct, result, _specificResolveActions[ctKey]);
								_specificResolveActions.Remove(ctKey);
								performedSpecificActions = true;
							}
						}

						if (!performedSpecificActions)
							DeployPacakgeLogic.ResolveConflict(item, result, _configFileLoaded, _defaultResolveActions, _specificResolveActions, _session, ref _totalDeploymentCounter, ref _targetNotFound, _logger);

						// An Unchanged item is excluded from deployment; any result that is not
						// already excluded has its resolution committed.
						if (result.Status == ComparisonResultStatus.Unchanged)
							_session.ExcludeConflict(result);
						else if (result.Status != ComparisonResultStatus.Excluded)
							_session.ResolveConflict(result);
					}

					foreach (var remainingItems in _specificResolveActions)
					{

						// Leftover specific entries are matched to a TypeRef inheriting from the
						// configured name and namespace. Only an existing comparison error for
						// that source is rebound, to the target named in _targetItems.
						var item = _session.Model.OfType<TypeRef>().Where(x => x.IsInheritedFrom(remainingItems.Key.Item1, remainingItems.Key.Item2)).FirstOrDefault();
						if (item != null)
						{
							var result = _session.ComparisonResults.Errors.Where(x => x.Source == item).FirstOrDefault();
							if (result != null)
							{
								var newTarg = _session.FindItems(SourceCode.ComponentModel.QueryItemOptions.Create(new TypeRef(_targetItems[remainingItems.Key].Item1, _targetItems[remainingItems.Key].Item2))).Result.FirstOrDefault();

								if (newTarg != null)
								{
									DeployPacakgeLogic.ResolveResultToUseTarget(result, newTarg, _session, ref _totalDeploymentCounter, _logger);
								}
							}
						}
					}

					// Rebinds every comparison error whose SourceId equals a rebind entry's id,
					// looking up the configured target name in the source's own namespace.
					foreach (var rebindingItem in _referenceResolveActions)
					{
						foreach (var result in _session.ComparisonResults.Errors.Where(x => x.SourceId == rebindingItem.Key.Item1))
						{

							var newTarg = _session.FindItems(SourceCode.ComponentModel.QueryItemOptions.Create(new TypeRef(_referenceTargetItems[rebindingItem.Key], result.Source.Namespace))).Result.FirstOrDefault();

							if (newTarg != null)
								DeployPacakgeLogic.ResolveResultToUseTarget(result, newTarg, _session, ref _totalDeploymentCounter, _logger);
						}
					}

					_session.Synchronize();
					SetProgressState(ProgressRecordType.Completed);
					_progress.PercentComplete = 100;
					_progress.StatusDescription = Resources.ProgressCompleted;

					// Blocking errors are errors still Unresolved and not excluded. Each one
					// clears _canDeploy and logs a message built from the owner and member names
					// for the known missing-item codes, or the result's own message for any other
					// code.
					foreach (var comparisonResult in _session.ComparisonResults.Errors.Where(x => x.Type == ValidationResultType.Error && x.Resolution == ConflictResolution.Unresolved && x.Status != ComparisonResultStatus.Excluded))
					{
						_canDeploy = false;

						string msg = string.Empty;
						switch (comparisonResult.Code)
						{
							case (int)ValidationResultCode.FileDoesNotExistsErrorCode:
								msg = string.Format(CultureInfo.CurrentCulture, Resources.ErrorFileNotFound,
									Utilities.GetTypeFromNamespace(comparisonResult.SourceOwner.Namespace),
									comparisonResult.SourceOwner.Name,
									comparisonResult.Source.Name,
									((MemberRefBase)comparisonResult.Source).Target.Name,
									Utilities.GetTypeFromNamespace(((MemberRefBase)comparisonResult.Source).Namespace)
									);
								break;
							case (int)ValidationResultCode.PropertyDoesNotExistsErrorCode:
								msg = string.Format(CultureInfo.CurrentCulture, Resources.ErrorPropertyNotFound,
									Utilities.GetTypeFromNamespace(comparisonResult.SourceOwner.Namespace),
									comparisonResult.SourceOwner.Name,
									comparisonResult.Source.Name,
									((MemberRefBase)comparisonResult.Source).Target.Name,
									Utilities.GetTypeFromNamespace(((MemberRefBase)comparisonResult.Source).Namespace)
									);
								break;
							case (int)ValidationResultCode.MethodDoesNotExistsErrorCode:
								msg = string.Format(CultureInfo.CurrentCulture, Resources.ErrorMethodNotFound,
									Utilities.GetTypeFromNamespace(comparisonResult.SourceOwner.Namespace),
									comparisonResult.SourceOwner.Name,
									comparisonResult.Source.Name,
									((MemberRefBase)comparisonResult.Source).Target.Name,
									Utilities.GetTypeFromNamespace(((MemberRefBase)comparisonResult.Source).Namespace));
								break;
							case (int)ValidationResultCode.ArgumentDoesNotExistsErrorCode:
								msg = string.Format(CultureInfo.CurrentCulture, Resources.ErrorParameterNotFound,
									Utilities.GetTypeFromNamespace(comparisonResult.SourceOwner.Namespace),
									comparisonResult.SourceOwner.Name,
									comparisonResult.Source.Name,
									((MemberRefBase)comparisonResult.Source).Target.Name,
									Utilities.GetTypeFromNamespace(((MemberRefBase)comparisonResult.Source).Namespace)
									);
								break;
							case (int)ValidationResultCode.TypeDoesNotExistsErrorCode:
								msg = string.Format(CultureInfo.CurrentCulture, Resources.ErrorTypeNotFound,
									Utilities.GetTypeFromNamespace(comparisonResult.SourceOwner.Namespace),
									comparisonResult.SourceOwner.Name,
									comparisonResult.Source.Name,
									Utilities.GetTypeFromNamespace(comparisonResult.Source.Namespace));
								break;
							case (int)ValidationResultCode.ValidationFailedMessageErrorCode:
								msg = comparisonResult.Message;
								break;
							default:
								msg = comparisonResult.Message;
								break;
						}

						if (!string.IsNullOrEmpty(msg))
							LogMessage(MessageType.ErrorLine, msg);
					}

					// User-defined conflicts still in Conflict status also block deployment, and
					// each one is reported as an error record.
					foreach (var comparisonResult in _session.ComparisonResults.Errors.Where(x => x.ConflictType == ConflictType.UserDefinedConflict && x.Status == ComparisonResultStatus.Conflict))
					{
						_canDeploy = false;
						LogMessage(MessageType.Error, comparisonResult.Message);
					}
				}
				catch (PipelineStoppedException) { throw; }
				catch (Exception ex)
				{
					WriteError(new ErrorRecord(ex, "30000", ErrorCategory.NotSpecified, _session));
					throw;
				}
				finally
				{
					SetProgressState(ProgressRecordType.Completed);
				}
			}
			catch (PipelineStoppedException) { throw; }
		}

		/// <summary>
		/// Applies one configured action to a complex type's comparison result. Default defers to
		/// the shared conflict logic, Deploy keeps the source, UseExisting binds to a target
		/// through UseExisting, and Exclude excludes it. Deploy and Exclude log a padded verbose
		/// line.
		/// </summary>
		private void ResolveSpecificConflict(ComplexType ct, ComparisonResult result, ResolveAction action)
		{
			try
			{
				string msg = string.Empty;
				switch (action)
				{
					case ResolveAction.Default:
						DeployPacakgeLogic.ResolveConflict(ct, result, _configFileLoaded, _defaultResolveActions, _specificResolveActions, _session, ref _totalDeploymentCounter, ref _targetNotFound, _logger);
						break;
					case ResolveAction.Deploy:
						DeployPacakgeLogic.ResolveResultUseSource(result, result.Source, _session);
						msg = string.Format(CultureInfo.CurrentCulture, Resources.WarnConfigUseSource, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), ct.Name.PadRight(NamePadding));
						LogMessage(MessageType.Verbose, msg);
						break;
					case ResolveAction.UseExisting:
						UseExisting(ct, result, action);
						break;
					case ResolveAction.Exclude:
						_session.ExcludeConflict(result);
						msg = string.Format(CultureInfo.CurrentCulture, Resources.WarnConfigExclude, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), ct.Name.PadRight(NamePadding));
						LogMessage(MessageType.Verbose, msg);
						break;
				}
			}
			catch { throw; }
		}

		/// <summary>
		/// Binds a result to an existing item. The order is: an explicit target from the
		/// configuration; then the comparison's own target; then, only with NoAnalyze and only for
		/// environment fields, events and service instances, the source itself. When none applies,
		/// or the explicit target is not found, _targetNotFound is set and a
		/// TargetNotFoundException is reported.
		/// </summary>
		private void UseExisting(ComplexType ct, ComparisonResult result, ResolveAction action)
		{
			try
			{
				string msg = string.Empty;
				var ctKey = Tuple.Create(ct.Name, ct.Namespace);
				if (_targetItems.Any() && _targetItems.ContainsKey(ctKey))
				{	// Use explicit Target specified via Config file
					var targetName = _targetItems[ctKey].Item1;
					var targetNamespace = _targetItems[ctKey].Item2;

					var newTarget = _session.FindItems(SourceCode.ComponentModel.QueryItemOptions.Create(new TypeRef(targetName, targetNamespace)))
						.Result
						.FirstOrDefault();

					if (newTarget != null)
					{
						DeployPacakgeLogic.ResolveResultToUseTarget(result, newTarget, _session, ref _totalDeploymentCounter, _logger);
						msg = string.Format(CultureInfo.CurrentCulture, Resources.WarnConfigUseTarget, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), ct.Name.PadRight(NamePadding), targetName);
						LogMessage(MessageType.Verbose, msg);
					}
					else
					{
						this._targetNotFound = true;

						var ex = new TargetNotFoundException(targetName, targetNamespace);
						WriteError(new ErrorRecord(ex, "0", ErrorCategory.InvalidResult, null));
						WriteLogInformation(ex);
					}
				}
				else
				{
					if (result != null && result.Target != null)
					{	// Use implicit Target from ComparisonResult (i.e. connect the dots if they are unique)
						DeployPacakgeLogic.ResolveResultToUseTarget(result, result.Target, _session, ref _totalDeploymentCounter, _logger);
						msg = string.Format(CultureInfo.CurrentCulture, Resources.WarnConfigUseTarget, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), ct.Name.PadRight(NamePadding), result.Target.Name);
						LogMessage(MessageType.Verbose, msg);
					}
					else
					{
						// Use the source if in No Analyse Mode for ...
						if (NoAnalyze)
						{
							if (ct.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings")
								|| ct.IsInheritedFrom("Event", "urn:SourceCode/EventBus")
								|| ct.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects/ServiceInstance"))
							{
								DeployPacakgeLogic.ResolveResultUseSource(result, result.Source, _session);
								msg = string.Format(CultureInfo.CurrentCulture, Resources.WarnConfigUseSource, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), ct.Name.PadRight(NamePadding));
								LogMessage(MessageType.Verbose, msg);
								return;
							}
						}

						// Error - unable to determine Target
						this._targetNotFound = true;

						var ex = new TargetNotFoundException(result.Source.Name, result.Source.Namespace);
						WriteError(new ErrorRecord(ex, "0", ErrorCategory.InvalidResult, null));
						WriteLogInformation(ex);
					}
				}
			}
			catch { throw; }
		}

		/// <summary>
		/// Starts the deployment and then blocks, checking every 200 milliseconds until the session
		/// reports that deployment has finished, so the cmdlet does not return while OnNext calls
		/// are still arriving.
		/// </summary>
		private void QueueDeployment()
		{
			try
			{
				BeginDeploy();

				while (_session.DeploymentInProgress)
					Thread.Sleep(200);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Shows deploy progress as 0 of the expected count, subscribes this observer and runs
		/// Deploy. Disposing the subscription at the end of the using block ends notifications.
		/// Collected async errors are then written, and _deploymentErrorsLogged stops ProcessRecord
		/// from writing them again. Failures are logged and written, not rethrown.
		/// </summary>
		private void BeginDeploy()
		{
			try
			{
				SetProgressState(ProgressRecordType.Processing, Resources.ProgressDeployActivity, String.Format(Resources.ProgressDeployStatus, 0, _totalDeploymentCounter), 0, true);
				_observerSession = _session.Subscribe(this);

				using (_observerSession) _session.Deploy();
				SetProgressState(ProgressRecordType.Completed, _progress.Activity, Resources.ProgressCompleted, 100, true);

				foreach (var error in _asyncDeploymentErrors)
					WriteError(error);
				_deploymentErrorsLogged = true;
			}
			catch (Exception ex)
			{
				LogMessage(MessageType.Error, ex, ErrorCategory.NotSpecified);
				WriteError(new ErrorRecord(ex, "30000", ErrorCategory.NotSpecified, _session));
			}
		}

		private void EndDeployment()
		{
		}

		/// <summary>
		/// Marks progress complete and queues the deployment only if compare left deployment
		/// allowed and every target was found. Exceptions are logged, not rethrown.
		/// </summary>
		private void EndCompare(IAsyncResult result)
		{
			try
			{
				SetProgressState(ProgressRecordType.Completed, 100);

				if (_canDeploy && !_targetNotFound)
					QueueDeployment();
			}
			catch (Exception ex)
			{
				LogMessage(MessageType.Error, ex, ErrorCategory.NotSpecified);
			}
		}

		#endregion

		#region "IObserver<DeploymentResult>"

		public string GetData()
		{
			return null;
		}

		/// <summary>
		/// Builds the final result from the first failed item's message, or success if none failed,
		/// and writes the failure message to the host. It then logs the summed duration as
		/// hh:mm:ss.fff: 1 minute, 5 seconds and 42 ms becomes "00:01:05.042". Finally it disposes
		/// the subscription and completes the progress bar.
		/// </summary>
		public void OnCompleted()
		{
			DeploymentResult result = null;
			if (_session.DeploymentResults.Any(x => x.Result == DeploymentResultStatus.Fail))
			{
				result = new DeploymentResult(DeploymentResultStatus.Fail, _session.DeploymentResults.Where(x => x.Result == DeploymentResultStatus.Fail).First().Message);
				Host.UI.WriteErrorLine(result.Message);
			}
			else
				result = new DeploymentResult(DeploymentResultStatus.Success);

			// Final duration info
			result.Duration = _totalDuration;

			// Display final duration
			string strTime = string.Format("{0}:{1}:{2}.{3}",
				_totalDuration.Hours.ToString("00"),
				_totalDuration.Minutes.ToString("00"),
				_totalDuration.Seconds.ToString("00"),
				_totalDuration.Milliseconds.ToString("000"));
			LogMessage(MessageType.VerboseLine, string.Format(Resources.VerbTotalDeploymentTime, strTime));

			result.SourceId = 0;

			if (_observerSession != null)
			{
				_observerSession.Dispose();
				_observerSession = null;
			}

			//  Write the "completed progress recognized" to 100% so that the bar disappears when deploy is complete
			SetProgressState(ProgressRecordType.Completed, Resources.ProgressCompleted, 100, true);
		}

		/// <summary>
		/// Logs the exception to the file and keeps an error record for BeginDeploy or
		/// ProcessRecord to write once deployment has returned. Contains compares ErrorRecord
		/// instances, and each call here creates a new one.
		/// </summary>
		public void OnError(Exception error)
		{
			WriteLogInformation(error);
			var er = new ErrorRecord(error, "0", ErrorCategory.WriteError, null);
			if (!_asyncDeploymentErrors.Contains(er))
				_asyncDeploymentErrors.Add(er);
		}

		/// <summary>
		/// Called once per deployed item. It adds the item's duration to the total, counts the
		/// item, and prints a line padded into columns for status, type, name and duration. A
		/// failure also prints the server message indented by nine spaces on a second line. Both
		/// lines go to the log file as well.
		/// </summary>
		public void OnNext(DeploymentResult value)
		{
			//  Update the total duration
			_totalDuration = _totalDuration.Add(value.Duration);
			//  Increment the current activity counter
			_currentDeploymentCounter++;

			ITypedItem ti = (ITypedItem)value.Source;
			int typePadding = TypePadding; // The amount of padding needed after the item Type
			int sourcePadding = 64; // The amount of padding needed after the item name
			int successPadding = 8; // The default success\failed message padding (Success)

			// Write the status
			if (value.Result == DeploymentResultStatus.Fail)
			{
				//  ErrorRecord
				string requestMessageText = string.Format("{0} {1} {2} {3} {4}", Resources.ErrorFailedDeployment.PadRight(successPadding),
					Utilities.GetTypeFromNamespace(ti.Namespace).PadRight(typePadding), ti.Name.PadRight(sourcePadding), "|".PadRight(8), value.Duration);
				string responseMessageText = value.Message.Insert(0, "         ");
				Host.UI.WriteErrorLine(requestMessageText);
				Host.UI.WriteErrorLine(responseMessageText);
				WriteLogInformation(requestMessageText);
				WriteLogInformation(responseMessageText);
			}
			else
			{
				string messageText = string.Format("{0} {1} {2} {3} {4}", Resources.VerbSuccessDeployment.PadRight(successPadding),
					Utilities.GetTypeFromNamespace(ti.Namespace).PadRight(typePadding), ti.Name.PadRight(sourcePadding), "|".PadRight(8), value.Duration);
				Host.UI.WriteLine(messageText);
				WriteLogInformation(messageText);
			}

			// Write the per-item deploy progress bar
			this.SetProgressState(string.Format(Resources.ProgressDeployStatus, _currentDeploymentCounter, _totalDeploymentCounter), _currentDeploymentCounter.CalculatePercentage(_totalDeploymentCounter), true);
		}


		#endregion

		#region "Logging & Errored"

		/// <summary>
		/// Sends a message to the output channel for its type and then always appends it to the log
		/// file. Error types become an error record or a host error line, and Information types
		/// become plain host output. A null or empty message is dropped entirely, without reaching
		/// the log.
		/// </summary>
		private void LogMessage(MessageType type, string message)
		{
			if (!string.IsNullOrEmpty(message))
			{
				switch (type)
				{
					case MessageType.Information:
					case MessageType.InformationLine:
						this.Host.UI.WriteLine(message);
						break;
					case MessageType.Verbose:
						this.WriteVerbose(message);
						break;
					case MessageType.VerboseLine:
						this.Host.UI.WriteVerboseLine(message);
						break;
					case MessageType.Warning:
						this.WriteWarning(message);
						break;
					case MessageType.WarningLine:
						this.Host.UI.WriteWarningLine(message);
						break;
					case MessageType.Error:
						this.WriteError(new ErrorRecord(new Exception(message), "0", ErrorCategory.NotSpecified, null));
						break;
					case MessageType.ErrorLine:
						this.Host.UI.WriteErrorLine(message);
						break;
				}

				WriteLogInformation(message);
			}
		}

		/// <summary>
		/// Writes an error record or an error line for the two error types only; any other type
		/// just reaches the log file, with stack trace, through WriteLogInformation.
		/// </summary>
		private void LogMessage(MessageType type, Exception e, ErrorCategory category)
		{
			switch (type)
			{
				case MessageType.Error:
					this.WriteError(new ErrorRecord(e, "0", category, null));
					break;
				case MessageType.ErrorLine:
					this.Host.UI.WriteErrorLine(e.Message);
					break;
			}

			WriteLogInformation(e);
		}

		/// <summary>
		/// Picks a new log file next to the package, named
		/// &lt;package&gt;_&lt;yyyyMMdd&gt;_&lt;n&gt;.log with n starting at 1. While a file with
		/// that name exists, n increases: if Orders_&lt;date&gt;_1.log exists,
		/// Orders_&lt;date&gt;_2.log is created. The new file is created empty. Any exception
		/// returns false and leaves _logFileName as last assigned.
		/// </summary>
		private bool CreateLogFile(string sourceFile)
		{
			try
			{
				string targetDir = Path.GetDirectoryName(sourceFile);
				string fileName = Path.GetFileNameWithoutExtension(sourceFile);
				var d = DateTime.Now.Date;
				string strDate = d.ToString("yyyyMMdd");
				
				string logFileName = fileName + "_" + strDate + "_{0}.log";
				int suffixCounter = 1;
				_logFileName = Path.Combine(targetDir, string.Format(logFileName, suffixCounter));
				while (File.Exists(_logFileName))
				{
					suffixCounter++;
					_logFileName = Path.Combine(targetDir, string.Format(logFileName, suffixCounter));
				}

				//  create the file
				using (Stream s = new FileStream(_logFileName, FileMode.Create))
				{
					s.Close();
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Appends one line, ending in CRLF, encoded as UTF-8. It relies on CreateLogFile having
		/// already set _logFileName.
		/// </summary>
		private void WriteLogInformation(string message)
		{
			File.AppendAllText(_logFileName, message + "\r\n", Encoding.UTF8);
		}

		/// <summary>
		/// Appends the exception message followed by its stack trace, or a fixed no-stack-trace
		/// line when the trace is null.
		/// </summary>
		private void WriteLogInformation(Exception error)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(error.Message);
			if (error.StackTrace != null)
				sb.AppendLine(error.StackTrace);
			else
				sb.AppendLine(Resources.ErrorNoStackTraceInformation);

			File.AppendAllText(_logFileName, sb.ToString(), Encoding.UTF8);
		}

		#endregion

		#region "Private Methods"
		/// <summary>
		/// Created in ProcessRecord and passed to the DeployPacakgeLogic helpers so that they
		/// report through this cmdlet's LogMessage, WriteError and log file.
		/// </summary>
		private Logger _logger;
		/// <summary>
		/// Converts configuration text to the CLR value for a model data type using XmlConvert's
		/// culture-independent formats. A null value gives the type's default value: 0, false,
		/// Guid.Empty, or null for string, URL and binary types. Malformed text throws the parser's
		/// exception, and an unlisted DataType throws InvalidCastException.
		/// </summary>
		private object GetValueFromXml(DataType expectedDataType, string value)
		{
			switch (expectedDataType)
			{
				case DataType.Byte: return value == null ? default(byte) : XmlConvert.ToByte(value);
				case DataType.Char: return value == null ? default(char) : XmlConvert.ToChar(value);
				case DataType.DateTime: return value == null ? default(DateTime) : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
				case DataType.Date: return value == null ? default(DateTime) : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
				case DataType.Decimal: return value == null ? default(Decimal) : XmlConvert.ToDecimal(value);
				case DataType.Double: return value == null ? default(Double) : XmlConvert.ToDouble(value);
				case DataType.Guid: return value == null ? Guid.Empty : new Guid(value);
				case DataType.Int16: return value == null ? default(Int16) : XmlConvert.ToInt16(value);
				case DataType.Int32: return value == null ? default(Int32) : XmlConvert.ToInt32(value);
				case DataType.Int64: return value == null ? default(Int64) : XmlConvert.ToInt64(value);
				case DataType.Object: return value;
				case DataType.SByte: return value == null ? default(SByte) : XmlConvert.ToSByte(value);
				case DataType.Single: return value == null ? default(Single) : XmlConvert.ToSingle(value);
				case DataType.String: return value;
				case DataType.Text: return value;
				case DataType.Time: return value == null ? default(TimeSpan) : XmlConvert.ToTimeSpan(value);
				case DataType.UInt16: return value == null ? default(UInt16) : XmlConvert.ToUInt16(value);
				case DataType.UInt32: return value == null ? default(UInt32) : XmlConvert.ToUInt32(value);
				case DataType.UInt64: return value == null ? default(UInt64) : XmlConvert.ToUInt64(value);
				case DataType.Url: return value == null ? null : new Uri(value.ToString());

				case DataType.Binary:
					if (value == null)
						return value;
					return Convert.FromBase64String(value.ToString());
				case DataType.Boolean:
					if (value == null)
						return false;

					// The exact strings "True" and "False" go through bool.Parse. Other text uses
					// XML boolean rules, so "true" and "1" give true, "0" gives false, and
					// anything else throws.
					if (bool.TrueString.Equals(value) || bool.FalseString.Equals(value))
						return bool.Parse(value);
					else
						return XmlConvert.ToBoolean(value);
				default:
					{
						throw new InvalidCastException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorInvalidCast, Enum.GetName(typeof(DataType), expectedDataType), value != null ? value.GetType().FullName : "{null}"));
					}
			}
		}

		/// <summary>
		/// Rebuilds the connection string with any password replaced by asterisks, so the string
		/// can be written to the console and log. A string without a password comes back as the
		/// builder re-serializes it.
		/// </summary>
		private static string MaskPassword(string connectionString)
		{
			var csb = new SCConnectionStringBuilder(connectionString);
			if (!string.IsNullOrEmpty(csb.Password))
				csb.Password = "********";
			return csb.ConnectionString;
		}
		#endregion
	}
}
