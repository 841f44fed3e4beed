using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Net;
using System.Collections.Generic;
using System.Management.Automation;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Deployment.Management;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.ComponentModel.Design;


namespace SourceCode.Deployment.PowerShell
{
    /// <summary>
    /// A command to deploy from a source to target environment
    /// </summary>
    [CmdletBinding(DefaultParameterSetName = "SingleConnString")]
    [Cmdlet(VerbsCommunications.Send, "Refresh-Package", SupportsShouldProcess = true)]
    public class RefreshPackage : PSCmdlet, IObserver<DeploymentResult>
    {
        private Dictionary<Tuple<string, string>, ResolveAction> _defaultResolveActions = new Dictionary<Tuple<string, string>, ResolveAction>(StringTupleComparer.CurrentCultureIgnoreCase);
        private Dictionary<Tuple<string, string>, ResolveAction> _specificResolveActions = new Dictionary<Tuple<string, string>, ResolveAction>(StringTupleComparer.CurrentCultureIgnoreCase);
        private Dictionary<Tuple<string, string>, Tuple<string, string>> _targetItems = new Dictionary<Tuple<string, string>, Tuple<string, string>>(StringTupleComparer.CurrentCultureIgnoreCase);
        private bool _configFileLoaded = false;
        private bool _deploymentErrorsLogged = false;
        private IDisposable _observerSession;
        private TimeSpan _totalDuration;
        private ProgressRecord _progress = new ProgressRecord(1, "activity", "status description");
        string _connectionString = string.Empty; 
        private ClientSession _session;
        private PackageDeploymentManager _manager;
        private bool _uploadInProgress;
        private int _totalDeploymentCounter;
        private int _currentDeploymentCounter;
        private string _logFileName;
        private List<ErrorRecord> _asyncDeploymentErrors = new List<ErrorRecord>();
        private HashSet<Tuple<string, string, TypeRef>> _complexTypeList = new HashSet<Tuple<string, string, TypeRef>>();
        private const int TypePadding = 30;
        private const int NamePadding = 73;

        /// <summary>
        /// Required. Gets and sets the full path and name of file to deploy to this environment
        /// </summary>
        [Parameter(Mandatory = true, HelpMessage = "Specify the full path and name of file to deploy to this environment.", Position = 0)]
        [ValidateNotNullOrEmpty]
        public string SourceFileName
        {
            get
            {
                return _SourceFileName;
            }

            set
            {
                _SourceFileName = value;
            }
        }
        private string _SourceFileName;

        /// <summary>
        /// Required. Gets and sets the full path and name of file to deploy to this environment
        /// </summary>
        [Parameter(Mandatory = true, HelpMessage = "Specify the full path and name of file to deploy to this environment.", Position = 1)]
        [ValidateNotNullOrEmpty]
        public string TargetFileName
        {
            get
            {
                return _TargetFileName;
            }

            set
            {
                _TargetFileName = value;
            }
        }
        private string _TargetFileName;
        /// <summary>
        /// Gets and sets the host name of the host server to connect to.
        /// </summary>
        [Parameter(Mandatory = false, HelpMessage = "Specify Host name to connect to", Position = 2, ParameterSetName = "SingleConnString")]
        [ValidateNotNullOrEmpty]
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }

            set
            {
                _connectionString = value;
            }
        }

        /// <summary>
        /// Processes on every object in the pipeline.
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        //Main Processing
        protected override void ProcessRecord()
        {
            try
            {
                CreateLogFile(GetUnresolvedProviderPathFromPSPath(SourceFileName));
                string connectionString = BuildConnectionString();

                if (connectionString == null)
                {
                    return;
                }

                // CreateConnection returns null on failure after it has written the error. A using
                // block accepts null, so the null check just below still runs and throws to the
                // outer catch.
                using (PackageDeploymentManager manager = CreateConnection(connectionString))
                {
                    _manager = manager;
                    if (_manager == null)
                    {
                        LogMessage(MessageType.Error, Resources.ErrorConnectionFailed);
                        throw new Exception(Resources.ErrorConnectionFailed);
                    }

                    // The password is masked before the connection string goes to the console and
                    // the log file.
                    LogMessage(MessageType.Information, string.Format(Resources.InfoConnectionString, MaskPassword(connectionString)));

                    //Check the credentials provided by the user.
                    _manager.ValidateUserRights();

                    //This step is important because it helps fix a known environment issue when a defined category is not installed on the target environment. The Mobility Configuration explorer crashes when this is the case.
                    //reinstall de categories to the target
                    _manager.GetCategoriesAndDataWithoutRights(true);

                    using (ClientSession session = CreateSession())
                    {
                        _session = session;
                        // Analysis is turned off for this session before any compare runs.
                        _session.SetOption("NoAnalyze", true);
                        // Name, namespace and base type of every routing-token type are recorded
                        // before compare and deploy change the model. The HashSet collapses
                        // duplicate triples, so each type is packaged once.
                        List<ComplexType> routingList = _session.Model.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.RoutingToken)).ToList();
                        foreach (ComplexType ct in routingList)
                        {
                            Tuple<string, string, TypeRef> typeRef = new Tuple<string, string, TypeRef>(ct.Name, ct.Namespace, ct.BaseType);
                            _complexTypeList.Add(typeRef);
                        }

                        //Do a pre-deployment
                        //so that all settings and conflict resolutions can be implemented as in the configuration file
                        BeginCompareNoAnalyse();

                        QueueDeployment();
                        // This branch runs only when BeginDeploy threw before it could flush the
                        // queued async errors, so they are written here instead of twice.
                        if (!_deploymentErrorsLogged)
                        {
                            try
                            {
                                //Now set the progress bar to 100 and output any sending errors to PowerShell
                                SetProgressState(ProgressRecordType.Completed, _progress.Activity, Resources.ProgressCompleted, 100, true);
                                foreach (ErrorRecord er in _asyncDeploymentErrors)
                                {
                                    WriteError(er);
                                }
                            }
                            catch(Exception e)
                            {
                                LogMessage(MessageType.Error, e, ErrorCategory.NotSpecified);
                            }
                        }
                    }

                    // The refreshed package file is only written when BeginDeploy ran to the end.
                    // A deploy that threw leaves the flag false and no target file is written.
                    if (_deploymentErrorsLogged)
                    {
                        // The name has the target file name plus the current UTC time, and the
                        // same name is closed first. A session left open under that name would
                        // otherwise clash with the new one.
                        string sessionName = string.Format("{0}-{1}", System.IO.Path.GetFileNameWithoutExtension(this.TargetFileName), DateTime.UtcNow.ToString());
                        this._manager.CloseSession(sessionName);

                        using (Session packageSession = this._manager.CreateSession(sessionName))
                        {
                            string text = string.Format("{0} {1} {2}", "Busy Creating New", System.IO.Path.GetFileNameWithoutExtension(_SourceFileName), "Package");
                            this.LogMessage(MessageType.VerboseLine, string.Format(text));
                            PackageItemOptions packageItemOptions = PackageItemOptions.Create();
                            packageItemOptions.PackageItemMode = PackageItemMode.IncludeDependencies;
                            foreach (Tuple<string, string, TypeRef> term in _complexTypeList)
                            {
                                // Each routing-token type captured from the uploaded package is
                                // loaded again by name, namespace and base type from the new
                                // session. A type the new session cannot find makes the cast or
                                // Include fail, and the outer catch reports it.
                                ComplexType ct = (ComplexType)packageSession.GetItem(GetItemOptions.Create(new TypeRef(term.Item1, term.Item2, term.Item3))).Result;
                                packageItemOptions.Include(ct, PackageItemMode.IncludeDependencies);
                            }
                            packageSession.PackageItems(packageItemOptions);
                            // FileMode.Create overwrites an existing target file, so a rerun with
                            // the same TargetFileName replaces the earlier refreshed package.
                            using (FileStream stream = new FileStream(GetUnresolvedProviderPathFromPSPath(this._TargetFileName), FileMode.Create))
                            {
                                packageSession.Model.Save(stream);
                            }
                            text = string.Format("{0} {1} {2}", "Finish Creating", System.IO.Path.GetFileNameWithoutExtension(_SourceFileName), "Package");
                            this.LogMessage(MessageType.VerboseLine, string.Format(text));
                        }
                    }
                }
            }
            catch (PipelineStoppedException e)
            {
                // A stopped pipeline is reported as a CloseError. Other exceptions from
                // connection, compare, deploy or packaging become NotSpecified errors, so the
                // cmdlet does not end by throwing.
                this.WriteError(new ErrorRecord(e, "0", ErrorCategory.CloseError, null));
            }
            catch (Exception e)
            {
                this.WriteError(new ErrorRecord(e, "0", ErrorCategory.NotSpecified, null));
            }
            finally
            {
                // The progress bar is always closed at 100%, even when connection or deployment
                // fails.
                this.SetProgressState(ProgressRecordType.Completed, 100);
                base.ProcessRecord();
            }
        }

        /// <summary>
        /// Processes when the pipeline gets ctrl+C or interrupt signal.
        /// Release session and deployment resouces.
        /// </summary>
        protected override void StopProcessing()
        {
            try
            {
                // Stop can arrive while ProcessRecord is still polling for deployment. Cancelling
                // compare, deploy and validate lets DeploymentInProgress clear so that the wait
                // loop can end.
                //Cancel all remaining async operations
                if (_session != null)
                {
                    _session.CancelCompare();
                    _session.CancelDeploy();
                    _session.CancelValidate();
                }
            }
            finally
            {
                base.StopProcessing();
            }
        }

        /// <summary>
        /// Processes after all the objects have been completed.
        /// Cleanup, summarize and disposal.
        /// </summary>
        protected override void EndProcessing()
        {
            // Runs once after all pipeline input. The session and manager fields still point at
            // instances from the last ProcessRecord. Those using blocks have already disposed
            // them, so the calls below act on disposed objects.
            SetProgressState(ProgressRecordType.Completed, "Complete", "Done!", 100, false);

            //Cleanup Action list
            if (_specificResolveActions != null)
                _specificResolveActions.Clear();
            // The dictionaries are set to null after clearing. Any use of them after EndProcessing
            // would throw NullReferenceException.
            _specificResolveActions = null;
            if (_defaultResolveActions != null)
                _defaultResolveActions.Clear();
            _defaultResolveActions = null;
            if (_targetItems != null)
                _targetItems.Clear();
            _targetItems = null;

            //Dispose all instances and free resources
            if (_session != null)
            {
                _session.Dispose();
            }
            if (_manager != null)
            {
                if (_manager.Connection != null)
                {
                    // The connection is deleted and then nulled, so a second cleanup pass skips
                    // it.
                    _manager.DeleteConnection();
                    _manager.Connection = null;
                }
            }
            _session = null;
            _manager = null;

            base.EndProcessing();
        }


        #region Console Write Functions
        /// <summary>
        /// Sets the Progress bar state for writing to the UI.
        /// </summary>
        /// <param name="type">The <see cref="System.Management.Automation.ProgressRecordType" to set as.></param>
        /// <param name="activity">The activity to display.</param>
        /// <param name="percentComplete">The percentage complete to display.</param>
        /// <param name="writeUI">Indicates if this call writes to the host UI or just to the progress bar.</param>
        private void SetProgressState(ProgressRecordType type, string activity, int percentComplete, bool writeUI)
        {
            SetProgressState(type, activity, _progress.StatusDescription, percentComplete, writeUI);
        }
        /// <summary>
        /// Sets the Progress bar state for writing to the UI.
        /// </summary>
        /// <param name="type">The <see cref="System.Management.Automation.ProgressRecordType" to set as.></param>
        /// <param name="activity">The activity to display.</param>
        /// <param name="statusDescription">The status description to display.</param>
        /// <param name="percentComplete">The percentage complete to display.</param>
        /// <param name="writeUI">Indicates if this call writes to the host UI or just to the progress bar.</param>
        private void SetProgressState(ProgressRecordType type, string activity, string statusDescription, int percentComplete, bool writeUI = false)
        {
            _progress.Activity = activity;
            _progress.PercentComplete = percentComplete;
            _progress.StatusDescription = statusDescription;
            _progress.RecordType = type;

            // When writeUI is false the record goes through the cmdlet's WriteProgress. When it is
            // true the record is written straight to the host UI with source id 1.
            if (!writeUI)
            {
                this.WriteProgress(_progress);
                return;
            }
            
            this.Host.UI.WriteProgress(1, _progress);            
        }
        /// <summary>
        /// Sets the Progress bar state for writing to the UI.
        /// </summary>
        /// <param name="statusDescription">The status description to display.</param>
        private void SetProgressState(string statusDescription)
        {
            SetProgressState(_progress.RecordType, _progress.Activity, statusDescription, _progress.PercentComplete);
        }
        /// <summary>
        /// Sets the Progress bar state for writing to the UI.
        /// </summary>
        /// <param name="type">The <see cref="System.Management.Automation.ProgressRecordType" to set as.></param>
        /// <param name="statusDescription">The status description to display.</param>
        private void SetProgressState(ProgressRecordType type, string statusDescription)
        {
            SetProgressState(type, _progress.Activity, statusDescription, _progress.PercentComplete);
        }
        /// <summary>
        /// Sets the Progress bar state for writing to the UI.
        /// </summary>
        /// <param name="type">The <see cref="System.Management.Automation.ProgressRecordType" to set as.></param>
        /// <param name="percentComplete">The percentage complete to display.</param>
        private void SetProgressState(ProgressRecordType type, int percentComplete)
        {
            SetProgressState(type, _progress.Activity, _progress.StatusDescription, percentComplete);
        }
        /// <summary>
        /// Sets the Progress bar state for writing to the UI.
        /// </summary>
        /// <param name="type">The <see cref="System.Management.Automation.ProgressRecordType" to set as.></param>
        private void SetProgressState(ProgressRecordType type)
        {
            SetProgressState(type, _progress.Activity, _progress.StatusDescription, _progress.PercentComplete);
        }
        /// <summary>
        /// Sets the Progress bar state for writing to the UI.
        /// </summary>
        /// <param name="statusDescription">The status description to display.</param>
        /// <param name="percentComplete">The percentage complete to display.</param>
        private void SetProgressState(string statusDescription, int percentComplete)
        {
            SetProgressState(_progress.RecordType, _progress.Activity, statusDescription, percentComplete);
        }
        /// <summary>
        /// Sets the Progress bar state for writing to the UI.
        /// </summary>
        /// <param name="statusDescription">The status description to display.</param>
        /// <param name="percentComplete">The percentage complete to display.</param>
        /// <param name="writeUI">Indicates if this call writes to the host UI or just to the progress bar.</param>
        private void SetProgressState(string statusDescription, int percentComplete, bool writeUI)
        {
            // The writeUI argument is ignored and this overload always writes to the host UI.
            SetProgressState(_progress.RecordType, _progress.Activity, statusDescription, percentComplete, true);
        }
        /// <summary>
        /// Sets the Progress bar state for writing to the UI.
        /// </summary>
        /// <param name="percentComplete">The percentage complete to display.</param>
        private void SetProgressState(int percentComplete)
        {
            SetProgressState(_progress.RecordType, _progress.Activity, _progress.StatusDescription, percentComplete);
        }
        /// <summary>
        /// Builds the connection string to a host server.
        /// </summary>
        /// <returns>The connection string.</returns>
        private string BuildConnectionString()
        {
            try
            {
                SCConnectionStringBuilder builder = null;

                if (!string.IsNullOrEmpty(this.ConnectionString))
                {
                    builder = new SCConnectionStringBuilder(this.ConnectionString);
                    // This is a plain substring test on the raw string. Any occurrence of
                    // "Authenticate", including one inside another value, keeps authentication
                    // from being forced on.
                    if (!ConnectionString.Contains("Authenticate"))
                        builder.Authenticate = true;
                }
                else
                {
                    // With no connection string, the cmdlet connects to the local machine on port
                    // 5555 using integrated Windows login as the primary login.
                    builder = new SCConnectionStringBuilder();
                    builder.Host = Dns.GetHostName();
                    builder.Port = 5555;
                    builder.IsPrimaryLogin = true;
                    builder.Integrated = true;
                }

                return builder.ConnectionString;
            }
            catch (Exception ex)
            {
                // Returns null on a malformed connection string. ProcessRecord then returns
                // without connecting, and the error has already been written.
                this.WriteError(new ErrorRecord(ex, "0", ErrorCategory.NotSpecified, null));
                return null;
            }
        }

        /// <summary>
        /// Returns the connection string with any password hidden, for display and logging.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>The connection string without the password.</returns>
        private static string MaskPassword(string connectionString)
        {
            SCConnectionStringBuilder builder = new SCConnectionStringBuilder(connectionString);
            if (!string.IsNullOrEmpty(builder.Password))
            {
                // Only a non-empty password is replaced, so the masked string never shows the
                // password's length.
                builder.Password = "********";
            }

            return builder.ConnectionString;
        }

        /// <summary>
        /// Creates a new connection to an environment.
        /// </summary>
        /// <param name="connectionString">The connection string to the environment.</param>
        /// <returns>A new <see cref="SourceCode.Deployment.Management.PackageDeploymentManager"/> object connected to a host server.</returns>
        private PackageDeploymentManager CreateConnection(string connectionString)
        {
            PackageDeploymentManager manager = new PackageDeploymentManager();
            try
            {
                //Open connection
                manager.CreateConnection();
                manager.Connection.Open(connectionString);
                return manager;
            }
            catch (Exception ex)
            {
                // The unopened manager goes into the error record as its target object. It is not
                // disposed here.
                this.WriteError(new ErrorRecord(ex, "0", ErrorCategory.InvalidArgument, manager));
                return null;
            }
        }
        /// <summary>
        /// Creates a new session for deployment.
        /// </summary>
        /// <returns>A new <see cref="SourceCode.Deployment.Management.ClientSession" instance.</returns>
        private ClientSession CreateSession()
        {
            try
            {
                SetProgressState(ProgressRecordType.Processing, Resources.ProgressUploadActivity, 0, false);

                //Prepare session
                _manager.UploadProgress += PackageUploadProgress;
                // Set before the upload starts so that PackageUploadProgress shows percentages. It
                // is cleared when the upload reaches 100.
                _uploadInProgress = true;

                //The next line creats a temporary session
                //It uploads the file to the host server, so that the deployment manager can create its own server session
                //for Comparing and deploying.
                string sessionName = string.Format("{0}-{1}", System.IO.Path.GetFileNameWithoutExtension(_SourceFileName), DateTime.UtcNow.ToString());
                _manager.CloseSession(sessionName);
                // Opening the file with FileShare.Read lets other readers open the package during
                // the upload. The stream is handed to CreateSession and is not closed here.
                return _manager.CreateSession(sessionName, File.Open(GetUnresolvedProviderPathFromPSPath(_SourceFileName), FileMode.Open, FileAccess.Read, FileShare.Read));
            }
            catch (Exception ex)
            {
                this.WriteError(new ErrorRecord(ex, "0", ErrorCategory.InvalidArgument, null));
                // A null session here makes the compare step throw on _session.Model.
                // BeginCompareNoAnalyse catches that and reports it as error 30000.
                return null;
            }
        }            
        
        /// <summary>
        /// Handles the upload progress event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="SourceCode.Deployment.Management.UploadEventArgs"/> instance containing the event data.</param>
        private void PackageUploadProgress(object sender, UploadEventArgs e)
        {
            // Progress events arriving after 100% would overwrite the preparing-package status, so
            // percentages are shown only while the upload flag is set.
            if (_uploadInProgress)
            {
                //write in the progress bar the percentage of the upload
                SetProgressState(string.Format(Resources.ProgressUploadStatus, e.Progress, 100), e.Progress);
            }

            //If the upload is at 100%, then reset the progress bar to indicate postcpessing
            if (e.Progress == 100)
            {
                _uploadInProgress = false;
                SetProgressState(Resources.ProgressPreparingPackage);
            }
        }

        #endregion

        #region RefreshPackage Functions

        /// <summary>
        /// Begins the compare between the source and target environments.
        /// </summary>
        private void BeginCompareNoAnalyse()
        {
            int counter = 0;
            int total = 0;

            SetProgressState(ProgressRecordType.Processing, Resources.ProgressCompareActivity, 0, false);

            //_session Queries packages stored in the session store
            //In this case it only has one package which is the selected package file.
            //You can then enumerate compare each item with its counterpart on the target environment 
            //and specify the delpoyment option on the item.
            try
            {
                // The deployment total starts at the number of routing-token types. Each
                // UseTarget, Exclude or target-fallback resolution later takes one off, so the
                // deploy progress counts only items actually sent.
                List<ComplexType> routingList = _session.Model.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.RoutingToken)).ToList();
                _totalDeploymentCounter = total = routingList.Count;

                //Call Compare for each ComplexType in the Model.
                foreach (ComplexType ct in routingList)
                {
                    counter++;
                    // Percent is based on the item position before it is compared. For 4 items the
                    // bar shows 25, 50, 75 and 100.
                    SetProgressState(Utilities.CalculatePercentage(counter, total));

                    //Compare the ComplexType with the item in the target database
                    ComparisonResult result = _session.Compare(ct);

                    //Write the progress bar with the status as item being compared
                    SetProgressState(string.Format(Resources.ProgressCompareStatus, string.IsNullOrEmpty(ct.DisplayName) ? ct.Name : ct.DisplayName));

                    //Resolve conflict based on the 'comparisonResult'
                    //Deploy new packages.
                    //If Target has conflicting item, resolve the conflict by using the Target item.
                    ApplyDefaultConfiguration(ct, result);
                }

                //Apply the specific settings
                ApplySpecificConfiguration();

                // Synchronize runs only after every default and specific resolution is applied, so
                // the session state reflects all of them.
                _session.Synchronize();

                //Complete
                SetProgressState(ProgressRecordType.Completed, _progress.Activity, Resources.ProgressCompleted, 100, false);
            }
            catch (PipelineStoppedException)
            {
                // A pipeline stop is rethrown so that ProcessRecord reports it as CloseError.
                // Other failures are reported as error 30000 and deployment still goes ahead on
                // whatever was resolved.
                throw;
            }
            catch (Exception e)
            {
                this.WriteError(new ErrorRecord(e, "30000", ErrorCategory.NotSpecified, _session));
            }
        }

        /// <summary>
        /// Applies the configured or default resolve action to the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="result">The result.</param>
        private void ApplyDefaultConfiguration(ComplexType item, ComparisonResult result)
        {
            //Resolve conflicts
            ResolveAction resolveAction;
            var itemName = new Tuple<string, string>(item.Name, item.Namespace);
            // A specific action for this exact name and namespace takes priority over the
            // base-type rules. It is removed once used, so ApplySpecificConfiguration only handles
            // entries that matched no routing-token type.
            if (_specificResolveActions.TryGetValue(itemName, out resolveAction))
            {
                //use the defined specific configuration values for the ComplexType that was not found
                ResolveSpecificConflict(item, result, resolveAction);

                //Since this item has already been completed, remove from the action list
                _specificResolveActions.Remove(itemName);
            }
            else
            {
                //Resolve all other conflicts based on some rules
                ResolveConflict(item, result);
            }

            // Every compared item is resolved again inside its own committed changeset, even when
            // a resolver above has already called ResolveConflict.
            using (IModelChangeset changeSet = _session.Model.CreateChangeset(Resources.ChangesetResolve))
            {
                if (result != null)
                {
                    _session.ResolveConflict(result);
                }

                changeSet.Commit();
            }
        }

        /// <summary>
        /// Applies the specific configuration.
        /// </summary>
        private void ApplySpecificConfiguration()
        {
            // These are entries from the specific-action list whose name matched no routing-token
            // type, such as properties or methods. A name with no model item is skipped silently.
            foreach (var resolveAction in _specificResolveActions)
            {
                var memberItem = _session.Model.GetModelItemsByName<MemberItemBase>(resolveAction.Key.Item1, resolveAction.Key.Item2).FirstOrDefault();
                if (memberItem != null)
                {
                    var result = _session.Compare(memberItem);
                    if (result != null)
                    {
                        //Resolve Specified Member Conflict
                        if (resolveAction.Value == ResolveAction.UseExisting && _targetItems.ContainsKey(resolveAction.Key))
                        {
                            //find the update the target ref
                            ResolveResultToUseTarget(result, FindTargetItemFromNameAndNamespace(memberItem, _targetItems[resolveAction.Key]));
                        }
                        else if (resolveAction.Value == ResolveAction.Exclude)
                        {
                            ResolveExcludeResult(result);
                        }
                        else if (resolveAction.Value == ResolveAction.Deploy)
                        {
                            // For Deploy the compared source item is passed to UseSource.
                            ResolveResultUseSource(result, result.Source);
                        }
                    }
                }
            }
        }
        private ITypedItem FindTargetItemFromNameAndNamespace(MemberItemBase memberItem, Tuple<string, string> targetKey)
        {
            switch (memberItem.ItemType)
            {
                case ItemTypes.ComplexType:
                    var complexRef = ((ComplexType)memberItem).GetReference();
                    complexRef.Name = targetKey.Item1;
                    complexRef.Namespace = targetKey.Item2;
                    return _session.FindItems(QueryItemOptions.Create(complexRef)).Result.FirstOrDefault();
                case ItemTypes.Property:
                    var propertyRef = ((Property)memberItem).GetReference();
                    // Wildcard name and namespace on the owning type let the lookup match the
                    // member under any concrete type that has the same base type. A property value
                    // wildcard matches any value.
                    propertyRef.Target = new TypeRef("*", "*", ((TypeRef)propertyRef.Target).BaseType);
                    propertyRef.Name = targetKey.Item1;
                    propertyRef.Namespace = targetKey.Item2;
                    propertyRef.Value = new ValueRef("*");
                    return _session.FindItems(QueryItemOptions.Create(propertyRef)).Result.FirstOrDefault();
                case ItemTypes.Method:
                    var methodRef = ((Method)memberItem).GetReference();
                    methodRef.Target = new TypeRef("*", "*", ((TypeRef)methodRef.Target).BaseType);
                    methodRef.Name = targetKey.Item1;
                    methodRef.Namespace = targetKey.Item2;
                    return _session.FindItems(QueryItemOptions.Create(methodRef)).Result.FirstOrDefault();
            }

            // Items that are not complex types, properties or methods return null.
            // ResolveResultToUseTarget then falls back to using the source.
            return null;
        }
        private void ResolveExcludeResult(ComparisonResult result)
        {
            _session.ExcludeConflict(result);
        }
        /// <summary>
        /// Resolves the conflict.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="result">The result.</param>
        private void ResolveConflict(ITypedItem item, ComparisonResult result)
        {
            try
            {
                var message = string.Empty;
                switch (item.ItemType)
                {
                    case ItemTypes.ComplexType:
                        var ct = (ComplexType)item;
                        if (ct.Flags.Contains(ComplexTypeFlags.RoutingToken))
                        {
                            //Check the configuration file for 'Default' resolve actions and apply it
                            bool resolveCompleted = false;
                            // Base-type rules from the configuration are tried first. Only when
                            // none applies do the built-in rules by inheritance below run.
                            if (_configFileLoaded)
                            {
                                resolveCompleted = ResolveDefaultConflict(ct, result, item);
                            }

                            if (!resolveCompleted)
                            {
                                //Categories will always be used from the source
                                if (ct.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                                {
                                    if (result != null)
                                    {
                                        // Equals on the tuple is case-sensitive, unlike the
                                        // dictionary comparer, so only an exact "Category" key
                                        // matches. When no key matches, FirstOrDefault yields a
                                        // default pair whose Key is null.
                                        var defaultResolveActionKey = _defaultResolveActions.Where(x => x.Key.Equals(Tuple.Create("Category", "urn:SourceCode/Category"))).FirstOrDefault().Key;
                                        if (defaultResolveActionKey != null && _defaultResolveActions[defaultResolveActionKey] != ResolveAction.Deploy)
                                        {
                                            switch (_defaultResolveActions[defaultResolveActionKey])
                                            {
                                                case ResolveAction.Default:
                                                    ResolveResultUseSource(result, result.Source);
                                                    message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace("urn:SourceCode/Categories").PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                                    break;
                                                case ResolveAction.UseExisting:
                                                    if (result != null && result.Target != null)
                                                    {
                                                        ResolveResultToUseTarget(result, result.Target);
                                                        message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace("urn:SourceCode/Categories").PadRight(TypePadding), item.Name.PadRight(NamePadding), result.Target);
                                                    }
                                                    break;
                                                case ResolveAction.Exclude:
                                                    _totalDeploymentCounter -= 1;
                                                    _session.ExcludeConflict(result);
                                                    message = string.Format(Resources.WarnExclude, Utilities.GetTypeFromNamespace("urn:SourceCode/Categories").PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // With no Category entry, or one set to Deploy, the
                                            // source category is used.
                                            result.UseSource();
                                            message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace("urn:SourceCode/Categories").PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                        }
                                    }
                                    LogMessage(MessageType.Verbose, message);
                                }
                                else if (ct.IsInheritedFrom("Event", "urn:SourceCode/EventBus"))
                                {
                                    if (result != null && result.Target != null)
                                    {
                                        ResolveResultToUseTarget(result, result.Target);
                                        message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding), result.Target.Name);
                                    }
                                    else
                                    {
                                        result.UseSource(result.Source as ITypedItem);
                                        message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(item.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                    }
                                    LogMessage(MessageType.Verbose, message);
                                }
                                else if (ct.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings"))
                                {
                                    if (item.IsInheritedFrom("Miscellaneous Field", "urn:SourceCode/EnvironmentSettings"))
                                    {
                                        if (result != null && result.Target != null)
                                        {
                                            ResolveResultToUseTarget(result, result.Target);
                                            message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding), result.Target.Name);
                                        }
                                        else
                                        {
                                            result.UseSource(result.Source as ITypedItem);
                                            message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(item.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                        }
                                    }
                                    else
                                    {
                                        //UseExisting and then the next UseDefaultIfSourceIsMissing
                                        if (result.Target == null)
                                        {
                                            //Set the result to target with the configured defaultType
                                            UseDefaultEnvironmentField(result, item as ComplexType);
                                        }
                                        ResolveResultToUseTarget(result, result.Target);

                                        message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding), result.Target.Name);
                                    }

                                    LogMessage(MessageType.Verbose, message);
                                }
                                else if (ct.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
                                {
                                    if (result != null && result.Target != null)
                                    {
                                        ResolveResultToUseTarget(result, result.Target);
                                        message = string.Format(Resources.WarnUseTarget, Utilities.GetTypeFromNamespace("urn:SourceCode/SmartObjects/ServiceInstance").PadRight(TypePadding), item.Name.PadRight(NamePadding), result.Target.Name);
                                    }
                                    else
                                    {
                                        result.UseSource(result.Source as ITypedItem);
                                        message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                    }

                                    LogMessage(MessageType.Verbose, message);
                                }
                                else if (ct.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
                                {
                                    // For processes and other types, the target is kept only when
                                    // the comparison is Inconsistent. Any other status, or a
                                    // missing target, deploys the source.
                                    if (result != null && result.Target != null && result.ComparisonStatus == ComparisonStatus.Incompatible)
                                    {
                                        ResolveResultToUseTarget(result, result.Target);
                                        message = string.Format(Resources.WarnUseTargetIdentical, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                    }
                                    else
                                    {
                                        result.UseSource(result.Source as ITypedItem);
                                        message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                    }
                                    LogMessage(MessageType.Verbose, message);
                                }
                                else
                                {
                                    if (result != null && result.Target != null && result.ComparisonStatus == ComparisonStatus.Incompatible)
                                    {
                                        ResolveResultToUseTarget(result, result.Target);
                                        message = string.Format(Resources.WarnUseTargetIdentical, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                    }
                                    else
                                    {
                                        result.UseSource(result.Source as ITypedItem);
                                        message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                                    }
                                    LogMessage(MessageType.Verbose, message);
                                }
                            }
                        }
                        break;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Resolves the default conflict.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="result">The result.</param>
        private bool ResolveDefaultConflict(ComplexType complexType, ComparisonResult result, ITypedItem item)
        {
            try
            {
                var message = string.Empty;
                var basetypeTuple = Tuple.Create(complexType.BaseType.Name, complexType.BaseType.Namespace);

                //Special Case for getting hte correct namespace for Service Instance under the service base type
                if (complexType.BaseType.Namespace.Equals("urn:SourceCode/SmartObjects/Service") && complexType.Namespace.Equals("urn:SourceCode/SmartObjects/ServiceInstance"))
                {
                    basetypeTuple = Tuple.Create("Service Instance", "urn:SourceCode/SmartObjects/ServiceInstance");
                }                

                //Is there a config defined for this basetype
                ResolveAction resolveAction = ResolveAction.Default;

                //the next looks for matching basetype without the specific ct item
                resolveAction = _defaultResolveActions.Where(x => x.Key.Equals(basetypeTuple) && !_specificResolveActions.ContainsKey(new Tuple<string, string>(complexType.Name, complexType.Namespace))).FirstOrDefault().Value;

                if (resolveAction == ResolveAction.Default)
                {
                    return false;
                }

                //else a resolve action was found for this base type, lets setup the available actions.
                bool returnStatus = true;
                if (resolveAction == ResolveAction.Deploy)
                {
                    if (result != null)
                    {
                        result.UseSource();
                    }
                    message = string.Format(Resources.WarnConfigUseSource, Utilities.GetTypeFromNamespace(result.Source.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));                    
                }
                else if (resolveAction == ResolveAction.UseExisting)
                {
                    if (result != null && result.Target != null)
                    {
                        ResolveResultToUseTarget(result, result.Target);
                        message = string.Format(Resources.WarnConfigUseTarget, Utilities.GetTypeFromNamespace(result.Source.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding), result.Target.Name);
                    }
                    else
                    {
                        // UseExisting with nothing on the target is reported as error 30002, and
                        // the item is then excluded from deployment.
                        TargetNotFoundException e = new TargetNotFoundException(result.Source.Name, result.Source.Namespace);
                        this.WriteError(new ErrorRecord(e, "30002", ErrorCategory.InvalidResult, null));
                        WriteLogInformation(e);
                        if (result != null)
                        {
                            ResolveExcludeResult(result);
                        }
                    }
                }                
                else if (resolveAction == ResolveAction.Exclude)
                {
                    // An exclusion takes one off the expected deployment count so that deploy
                    // progress can still reach 100%.
                    _totalDeploymentCounter -= 1;
                    _session.ExcludeConflict(result);                    
                    message = string.Format(Resources.WarnConfigExclude, Utilities.GetTypeFromNamespace(result.Source.Namespace).PadRight(TypePadding), item.Name.PadRight(NamePadding));
                }

                LogMessage(MessageType.Verbose, message);

                return returnStatus;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Resolves the default conflict with specific conflicts provided.
        /// </summary>
        /// <param name="ct">The <see cref="SourceCode.ComponentModel.ComplexType"/> object representing the named type.</param>
        /// <param name="result">The result.</param>
        /// <param name="action">The resolve action <see cref="ResolveAction"/> to perform for this item.</param>
        private void ResolveSpecificConflict(ComplexType ct, ComparisonResult result, ResolveAction action)
        {
            try
            {
                var message = string.Empty;
                switch (action)
                {
                    // Default defers to the built-in rules as if no specific action had been
                    // given.
                    case ResolveAction.Default:
                        ResolveConflict(ct, result);
                        break;
                    case ResolveAction.Deploy:
                        ResolveResultUseSource(result, result.Source);
                        message = string.Format(Resources.WarnConfigUseSource, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), ct.Name.PadRight(NamePadding));
                        LogMessage(MessageType.Verbose, message);
                        break;
                    case ResolveAction.UseExisting:
                        UseExisting(ct, result, action);
                        break;
                    case ResolveAction.Exclude:
                        // This exclusion does not lower _totalDeploymentCounter, unlike the
                        // base-type Exclude path.
                        _session.ExcludeConflict(result);
                        message = string.Format(Resources.WarnConfigExclude, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), ct.Name.PadRight(NamePadding));
                        LogMessage(MessageType.Verbose, message);
                        break;
                }
            }
            catch
            {
                throw;
            }
        }
        private void ResolveResultUseSource(ComparisonResult result, ITypedItem item)
        {
            result.UseSource(item);
            _session.ResolveConflict(result);
        }
        private void UseExisting(ComplexType ct, ComparisonResult result, ResolveAction action)
        {
            try
            {
                var message = string.Empty;
                var itemName = new Tuple<string, string>(ct.Name, ct.Namespace);
                // An explicit name mapping from the configuration wins over the compared target.
                // The mapped name and namespace must resolve in the session, or an error is
                // reported and the item stays unresolved.
                if (_targetItems.Any() && _targetItems.ContainsKey(itemName))
                {
                    //Use the resolved target item details
                    string itemToUseName = _targetItems[itemName].Item1;
                    string itemToUseNamespace = _targetItems[itemName].Item2;
                    var ctUseItem = _session.FindItems(QueryItemOptions.Create(new TypeRef(itemToUseName, itemToUseNamespace))).Result.FirstOrDefault();
                    if (ctUseItem != null)
                    {
                        //Use the 'useExisting' item
                        ResolveResultToUseTarget(result, ctUseItem);
                        message = string.Format(Resources.WarnConfigUseTarget, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), ct.Name.PadRight(NamePadding), itemToUseName);
                        LogMessage(MessageType.Verbose, message);
                    }
                    else
                    {
                        var e = new TargetNotFoundException(itemToUseName, itemToUseNamespace);
                        this.WriteError(new ErrorRecord(e, "0", ErrorCategory.InvalidResult, null));
                        WriteLogInformation(e);
                    }
                }
                else
                {
                    if (result != null && result.Target != null)
                    {
                        //Use the target item                        
                        ResolveResultToUseTarget(result, result.Target);
                        message = string.Format(Resources.WarnConfigUseTarget, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), ct.Name.PadRight(NamePadding), result.Target.Name);
                        LogMessage(MessageType.Verbose, message);
                    }
                    else
                    {                        
                        //USE SOURCE - cause an 'add-new-item' on the target
                        //New Joiners
                        if (ct.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings") || ct.IsInheritedFrom("Event", "urn:SourceCode/EventBus") || ct.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects/ServiceInstance"))
                        {
                            ResolveResultUseSource(result, result.Source);
                            message = string.Format(Resources.WarnConfigUseSource, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(TypePadding), ct.Name.PadRight(NamePadding));
                            LogMessage(MessageType.Verbose, message);
                        }
                        else
                        {
                            var e = new TargetNotFoundException(result.Source.Name, result.Source.Namespace);
                            this.WriteError(new ErrorRecord(e, "0", ErrorCategory.InvalidResult, null));
                            WriteLogInformation(e);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        private void ResolveResultToUseTarget(ComparisonResult result, ITypedItem target)
        {
            // A null target falls back to deploying the source. One is still taken off the
            // deployment count, same as on the target path.
            if (target == null)
            {
                var message = string.Format(Resources.WarnUseSource, Utilities.GetTypeFromNamespace(result.Source.Namespace).PadRight(TypePadding), result.Source.Name.PadRight(NamePadding));
                LogMessage(MessageType.Verbose, message);
                ResolveResultUseSource(result, result.Source);
                _totalDeploymentCounter -= 1;
                return;
            }

            using (IModelChangeset changeSetResolve = this._session.Model.CreateChangeset(Resources.ChangesetUseTarget))
            {
                result.UseTarget(target);

                // To handle resolving conflicts of Properties where Default Values are used.
                if (result.Source is MemberRefBase)
                {
                    var itemRef = result.Source;
                    if (itemRef.ParentItem is PropertyRef && ((PropertyRef)itemRef.ParentItem).Target.Equals(itemRef))
                    {
                        PropertyRef propRef = (PropertyRef)itemRef.ParentItem;
                        var p = this._session.GetItem(GetItemOptions.CreateInclude(propRef, GetOptionFlags.ResolveConflicting));
                        Property prop = p.Result as Property;
                        if (prop != null)
                        {
                            if (prop.Value != null)
                            {
                                if (prop.Value is ValueRef)
                                {
                                    propRef.Value = prop.Value;
                                }
                            }
                        }
                    }
                }
                else if (result.Source is ComplexType)
                {
                    foreach (var itemRef in ((SourceCode.ComponentModel.Model)this._session.Model).GetItemReferences(result.Source as ComplexType))
                    {
                        if (itemRef.ParentItem is PropertyRef && ((PropertyRef)itemRef.ParentItem).Target.Equals(itemRef))
                        {
                            PropertyRef propRef = (PropertyRef)itemRef.ParentItem;
                            var p = this._session.GetItem(GetItemOptions.CreateInclude(propRef, GetOptionFlags.ResolveConflicting));
                            Property prop = p.Result as Property;
                            if (prop != null)
                            {
                                if (prop.Value != null)
                                {
                                    if (prop.Value is ValueRef)
                                    {
                                        propRef.Value = prop.Value;
                                    }
                                }
                            }
                        }
                    }
                }

                changeSetResolve.Commit();
                _totalDeploymentCounter -= 1;
            }
        }
        private void UseDefaultEnvironmentField(ComparisonResult comparisonResult, ComplexType item)
        {
            bool found = false;
            // Searches every field in the Fields namespace derived from the item's base type. The
            // first one with IsDefault "true" and a non-empty FieldValue is used. bool.Parse
            // throws on any value that is not a boolean.
            TypeRef com1 = new TypeRef("*", "urn:SourceCode/EnvironmentSettings/Fields", new TypeRef(item.BaseType.Name, "urn:SourceCode/EnvironmentSettings"));
            var mdles = _session.FindItems(QueryItemOptions.CreateInclude(com1, QueryItemOptionFlags.ResolveConflicting)).Result;
            if (mdles != null)
            {
                foreach (TypedItemRefBase mdleRef in mdles)
                {
                    ComplexType mdle = (ComplexType)_session.GetItem(GetItemOptions.CreateInclude(mdleRef, GetOptionFlags.ResolveConflicting)).Result;
                    if (mdle != null)
                    {
                        string isDefaultValue = mdle.GetMember<Property>("IsDefault").GetValue();                        
                        string defaultValue = mdle.GetMember<Property>("FieldValue").GetValue();
                        if (bool.Parse(isDefaultValue) && !string.IsNullOrEmpty(defaultValue))
                        {
                            //found the default item to use
                            comparisonResult.UseTarget(mdle.GetReference());
                            found = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // A null query result means no fields exist for this base type. An empty result is
                // reported as no default found instead.
                throw new EnvironmentFieldsNotFoundException(item.BaseType.Name);
            }

            if (!found)
            {
                throw new DefaultEnvironmentFieldNotFoundException(item.BaseType.Name);
            }
        }

        /// <summary>
        /// Handles queueing up the deployment event of all the comparison conflict resolution.
        /// </summary>
        private void QueueDeployment()
        {
            try
            {
                BeginDeploy();
                // Blocks the pipeline thread until the session reports no deployment in progress,
                // polling every 200 ms. OnNext and OnCompleted update progress while this loop
                // waits, so PowerShell output stays on the thread that owns the cmdlet.
                while (_session.DeploymentInProgress)
                {
                    Thread.Sleep(200);
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Begins the deployment on the target environment.
        /// </summary>
        private void BeginDeploy()
        {
            try
            {
                SetProgressState(ProgressRecordType.Processing, Resources.ProgressDeployActivity, string.Format(Resources.ProgressDeployStatus, 0, _totalDeploymentCounter), 0, true);


                //Subscribe to the deployment events
                _observerSession = _session.Subscribe(this);

                // Disposing the subscription right after Deploy returns ends observation. Any
                // deployment events raised after this point are not seen by OnNext, OnError or
                // OnCompleted.
                using (_observerSession)
                {
                    _session.Deploy();
                }

                //Done deploying. Since this is an async opertion, we will set the progress bar from the subscribe events.
                //Once everything is done we will clear the UI and write the async errors out.                
                SetProgressState(ProgressRecordType.Completed, _progress.Activity, Resources.ProgressCompleted, 100, true);
                foreach (ErrorRecord er in _asyncDeploymentErrors)
                {
                    this.WriteError(er);
                }

                // This flag is set after every deployment that reaches this line, with or without
                // item failures. ProcessRecord keys the refreshed package save on it, and the
                // catch below leaves it false, so a thrown deployment skips both the save and the
                // later error flush.
                _deploymentErrorsLogged = true;                
            }
            catch (Exception e)
            {
                LogMessage(MessageType.Error, e, ErrorCategory.NotSpecified);
                this.WriteError(new ErrorRecord(e, "30000", ErrorCategory.NotSpecified, _session));
            }
        }

       #endregion

        #region IObserver<DeploymentResult> Members
        /// <summary>
        /// Called when the queued deployment has completed
        /// </summary>
        public void OnCompleted()
        {
            DeploymentResult deploymentResult = null;
            //If there was a queued deployment error
            if (_session.DeploymentResults.Where(x => x.Result == DeploymentResultStatus.Fail).Any())
            {
                // Only the first failed result's message is shown here. Each failure was already
                // printed per item by OnNext.
                deploymentResult = new DeploymentResult(DeploymentResultStatus.Fail, _session.DeploymentResults.Where(x => x.Result == DeploymentResultStatus.Fail).First().Message);

                //Print out the failed items
                Host.UI.WriteErrorLine(deploymentResult.Message);
            }
            else
            {
                deploymentResult = new DeploymentResult(DeploymentResultStatus.Success);
            }

            deploymentResult.Duration = _totalDuration;
            // Formats the summed item durations as hh:mm:ss.fff. For 1 min 5.2 s the text is
            // 00:01:05.200. Hours roll over past 23 because Days is not printed.
            string duration = string.Format("{0}:{1}:{2}.{3}", _totalDuration.Hours.ToString("00"), _totalDuration.Minutes.ToString("00"), _totalDuration.Seconds.ToString("00"), _totalDuration.Milliseconds.ToString("000"));
            LogMessage(MessageType.VerboseLine, string.Format(Resources.VerbTotalDeploymentTime, duration));

            //Reset the source id so that the UI will not break in an event handler
            //to know what file was deployed.
            deploymentResult.SourceId = 0;

            //Cleanup
            if (_observerSession != null)
            {
                _observerSession.Dispose();
                _observerSession = null;
            }

            SetProgressState(ProgressRecordType.Completed, Resources.ProgressCompleted, 100, true);
        }
        public void OnError(Exception error)
        {
            WriteLogInformation(error);
            ErrorRecord er = new ErrorRecord(error, "0", ErrorCategory.WriteError, null);
            // ErrorRecord uses reference equality, so every new record passes this check and
            // repeated errors are all kept.
            if (!_asyncDeploymentErrors.Contains(er))
            {
                _asyncDeploymentErrors.Add(er);
            }
        }

        public void OnNext(DeploymentResult value)
        {
            // Durations are summed across items rather than measured by wall clock, so parallel
            // deployments would add up to more than the elapsed time.
            _totalDuration = _totalDuration.Add(value.Duration);
            _currentDeploymentCounter += 1;

            var model = (ITypedItem)value.Source;
            int padding = 30;
            int namePadding = 64;
            int messagePadding = 8;
            if (value.Result == DeploymentResultStatus.Fail)
            {
                //Write the Message to the Host_UI so that the user knows exactly what item failed deploying
                //There are also try-catch loops set up to break the comparison and queued deployment in case failed item                
                string message1 = string.Format("{0} {1} {2} {3} {4}", Resources.ErrorFailedDeployment.PadRight(messagePadding), Utilities.GetTypeFromNamespace(model.Namespace).PadRight(padding), model.Name.PadRight(namePadding), "|".PadRight(messagePadding), value.Duration);
                string message2 = value.Message.Insert(0, "         "); //Formatting
                Host.UI.WriteErrorLine(message1);
                Host.UI.WriteErrorLine(message2);
                WriteLogInformation(message1);
                WriteLogInformation(message2);
            }
            else
            {
                string writeMessage = string.Format("{0} {1} {2} {3} {4}", Resources.VerbSuccessDeployment.PadRight(messagePadding), Utilities.GetTypeFromNamespace(model.Namespace).PadRight(padding), model.Name.PadRight(namePadding), "|".PadRight(messagePadding), value.Duration);
                Host.UI.WriteLine(writeMessage);
                WriteLogInformation(writeMessage);
            }

            // CalculatePercentage uses the reduced total. For 10 items with 3 excluded or kept
            // from the target, the 7th result shows 7 of 7.
            SetProgressState(string.Format(Resources.ProgressDeployStatus, _currentDeploymentCounter, _totalDeploymentCounter), Utilities.CalculatePercentage(_currentDeploymentCounter, _totalDeploymentCounter), true);
        }
        #endregion

        #region Log Information Functions
        private void LogMessage(MessageType type, string message)
        {
            // Empty messages are neither shown nor logged, so a resolver branch that set no
            // message writes nothing.
            if (!string.IsNullOrEmpty(message))
            {
                switch (type)
                {
                    case MessageType.Information:
                    case MessageType.InformationLine:
                        Host.UI.WriteLine(message);
                        break;
                    case MessageType.Verbose:
                        this.WriteVerbose(message);
                        break;
                    case MessageType.VerboseLine:
                        Host.UI.WriteVerboseLine(message);
                        break;
                    case MessageType.Warning:
                        this.WriteWarning(message);
                        break;
                    case MessageType.WarningLine:
                        Host.UI.WriteWarningLine(message);
                        break;
                    case MessageType.Error:
                        this.WriteError(new ErrorRecord(new Exception(message), "0", ErrorCategory.NotSpecified, null));
                        break;
                    case MessageType.ErrorLine:
                        Host.UI.WriteErrorLine(message);
                        break;
                }

                WriteLogInformation(message);
            }
        }
        private void LogMessage(MessageType type, Exception e, ErrorCategory category)
        {
            switch (type)
            {
                case MessageType.Error:
                    {
                        this.WriteError(new ErrorRecord(e, "0", category, null));
                        break;
                    }
                case MessageType.ErrorLine:
                    {
                        Host.UI.WriteErrorLine(e.Message);
                        break;
                    }
            }

            WriteLogInformation(e);
        }

        /// <summary>
        /// Creates the log file.
        /// </summary>
        private bool CreateLogFile(string sourceFile)
        {
            try
            {
                string directory = Path.GetDirectoryName(sourceFile);
                string filename = Path.GetFileNameWithoutExtension(sourceFile);
                // The log file sits beside the source package and is named by local date plus a
                // counter. The first free name, such as pkg_20240101_1.log and then _2, is taken
                // so that earlier runs are never overwritten.
                string fileNameFormat = filename + "_" + DateTime.Now.Date.ToString("yyyyMMdd") + "_{0}.log";

                int i = 1;
                _logFileName = Path.Combine(directory, string.Format(fileNameFormat, i));
                while (File.Exists(_logFileName))
                {
                    i++;
                    _logFileName = Path.Combine(directory, string.Format(fileNameFormat, i));
                }

                // Creates the empty file so that later appends have a fixed target. A failure here
                // is swallowed and the method returns false, which ProcessRecord ignores.
                using (Stream f = new FileStream(_logFileName, FileMode.Create))
                {
                    f.Close();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        private void WriteLogInformation(string message)
        {
            // Each message is appended as UTF-8 with a CRLF ending, opening the file per call. A
            // null _logFileName makes this throw.
            File.AppendAllText(_logFileName, message + "\r\n", System.Text.Encoding.UTF8);
        }
        private void WriteLogInformation(Exception error)
        {
            var newLog = new StringBuilder();
            newLog.AppendLine(error.Message);
            if (error.StackTrace != null)
            {
                newLog.AppendLine(error.StackTrace);
            }
            else
            {
                newLog.AppendLine(Resources.ErrorNoStackTraceInformation);
            }

            File.AppendAllText(_logFileName, newLog.ToString(), System.Text.Encoding.UTF8);
        }
        #endregion
    }
}
