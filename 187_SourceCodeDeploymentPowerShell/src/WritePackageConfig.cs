/*
 * Implements a cmdlet that connects to a deployment server, uploads a package and deployment
 * solution file into a server session, and writes an XML package configuration listing the
 * session's deployable types and referenced variables. ProcessRecord calls WritePackageConfigFile,
 * which builds a connection string, opens a PackageDeploymentManager through CreateConnection, and
 * uploads the input file by creating a session. It then fills the include and variable sections
 * through CreateInclude and CreateVariables and saves the document. The manager, session and
 * progress record are kept in fields so the upload progress handler can report through the shared
 * progress record, and so ProcessRecord's finally block can close and release them after success
 * or failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Security.Principal;
using System.Xml.Linq;

using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.Deployment.PowerShell.Properties;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Deployment.PowerShell
{
    /// <summary>
    /// Writes a package configuration file for the given package and deployment
    /// solution file to the given output path.
    /// </summary>
    [Cmdlet(VerbsCommunications.Write, "PackageConfig", SupportsShouldProcess = true)]
    public class WritePackageConfig : PSCmdlet
    {
        /// <summary>
        /// Namespace applied to every element name written into the configuration document; the
        /// root element also carries a matching xmlns attribute.
        /// </summary>
        private XNamespace _ns = XNamespace.Get("http://schemas.k2.com/Package");

        /// <summary>
        /// A single progress record is reused for both the upload phase and the scripting phase;
        /// its placeholder activity and status are overwritten before each WriteProgress call.
        /// </summary>
        private ProgressRecord _progress = new ProgressRecord(1, "activity", "status description");
        /// <summary>
        /// Set when the session is created, so CreateVariables can query the same model; released
        /// in ProcessRecord's finally block.
        /// </summary>
        private ClientSession _session;
        /// <summary>
        /// Assigned from CreateConnection, which returns null when the connection could not be
        /// opened.
        /// </summary>
        private PackageDeploymentManager _manager = null;
        /// <summary>
        /// Gates progress reporting in mng_UploadProgress: set just before the session upload
        /// starts, and cleared once the session exists or the handler sees 100 percent.
        /// </summary>
        private bool _uploadInProgress;
        private string _inputFile;
        private string _outputFile;
        private string _connectionString;

        /// <summary>
        /// Gets or sets the package and deployment solution file.
        /// </summary>
        /// <value>The input file</value>
        [Parameter(Mandatory = true, HelpMessage = "Specify the full path and name of the K2 Package and Deployment Solution file. This will script an automated package configuration file.", Position = 0)]
        [ValidateNotNullOrEmpty]
        public string InputFile
        {
            get { return _inputFile; }
            set { _inputFile = value; }
        }

        /// <summary>
        /// Gets or sets the configuration file to write.
        /// </summary>
        /// <value>The output file</value>
        [Parameter(Mandatory = true, HelpMessage = "Specify the full output path and name of the configuration file that will be used for packaging.", Position = 1)]
        [ValidateNotNullOrEmpty]
        public string OutputFile
        {
            get { return _outputFile; }
            set { _outputFile = value; }
        }

        /// <summary>
        /// Gets or sets the server connection string.
        /// </summary>
        /// <value>The connection string</value>
        [Parameter(Mandatory = false, HelpMessage = "Specify a connection string to connect to the K2 belbera Server.", Position = 2)]
        [ValidateNotNullOrEmpty]
        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Performs pre-cmdlet execution tasks
        /// </summary>
        protected override void BeginProcessing()
        {            
            base.BeginProcessing();
        }

        /// <summary>
        /// Perform cmdlet execution tasks.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Any failure is reported as a non-terminating error with id 30000; when the inner
            // exception is an InvalidPackageException, that inner exception is reported instead of
            // its wrapper.
            try
            {
                WritePackageConfigFile();
            }
            catch (Exception ex)
            {
                WriteError(
                    new ErrorRecord(
                        (ex.InnerException is InvalidPackageException) ? ex.InnerException : ex,
                        "30000",
                        ErrorCategory.NotSpecified,
                        null));
            }
            finally
            {
                // Cleanup runs on success or failure; the session is disposed before the manager
                // that created it.
                if (_session != null)
                    _session.Dispose();

                if (_manager != null)
                {
                    // The connection is closed only while it is still connected, but the manager's
                    // connection is deleted and the manager disposed in either case.
                    if (_manager.Connection != null && _manager.Connection.IsConnected)
                    {
                        _manager.Connection.Close();
                        _manager.Connection.Dispose();
                    }

                    _manager.DeleteConnection();
                    _manager.Dispose();
                }

                // Clearing the fields leaves no reference to the disposed session and manager.
                _progress = null;
                _session = null;
                _manager = null;
            }
        }

        /// <summary>
        /// Perform cmdlet pre-ctrl-c handling.
        /// </summary>
        protected override void StopProcessing()
        {          
            base.StopProcessing();
        }

        /// <summary>
        /// Performs post-cmdlet execution tasks
        /// </summary>
        protected override void EndProcessing()
        {            
            base.EndProcessing();
        }

        private void WritePackageConfigFile()
        {
            // A given connection string is used as supplied, except that Authenticate is switched
            // on when the string does not mention it; without one, an integrated-security primary
            // login to this machine's host name on port 5555 is built.
            SCConnectionStringBuilder connectionString = null;

            if (!string.IsNullOrEmpty(_connectionString))
            {
                connectionString = new SCConnectionStringBuilder(_connectionString);
                // This is a case-sensitive substring test, so any string containing Authenticate
                // keeps its own setting.
                if (!_connectionString.Contains("Authenticate"))
                    connectionString.Authenticate = true;
            }
            else
            {
                connectionString = new SCConnectionStringBuilder();
                connectionString.Host = System.Net.Dns.GetHostName();
                connectionString.Port = 5555;
                connectionString.IsPrimaryLogin = true;
                connectionString.Integrated = true;
            }

            // The manager is stored both in the using variable and in the field, so that the
            // upload handler and the finally block can reach it.
            using (PackageDeploymentManager mng = _manager = CreateConnection(connectionString.ConnectionString))
            {
                // CreateConnection has already written its own connection error before returning
                // null; this exception then ends the run through ProcessRecord's catch.
                if (_manager == null)
                    throw new Exception(Resources.ErrorConnectionFailed);

                // Rights are validated and category data is loaded before the upload; if either
                // call throws, ProcessRecord's catch reports it.
                _manager.ValidateUserRights();
                _manager.GetCategoriesAndDataWithoutRights(true);

                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    // The input path is resolved against the current PowerShell location, so
                    // relative paths work; the file must already exist because it is opened with
                    // FileMode.Open.
                    using (FileStream uploadStream = new FileStream(GetUnresolvedProviderPathFromPSPath(this.InputFile), FileMode.Open, FileAccess.Read))
                    {
                        SourceCode.Hosting.Server.Interfaces.FQName fqName = new SourceCode.Hosting.Server.Interfaces.FQName("K2", identity.Name);

                        // The session key is the fully qualified user name, an underscore, and the
                        // current UTC time as text; any existing session with this key is closed
                        // before a new one is created.
                        string secureSessionKey = string.Format("{0}_{1}", fqName.FullName, DateTime.UtcNow.ToString());
                        _manager.UploadProgress += new EventHandler<UploadEventArgs>(mng_UploadProgress);
                        _uploadInProgress = true;

                        _progress.Activity = Resources.ProgressUploadActivity;
                        _manager.CloseSession(secureSessionKey);

                        // The upload stream is handed to CreateSession, and the upload flag is
                        // cleared as soon as that call returns, so later progress events are no
                        // longer reported.
                        using (ClientSession session = _session = _manager.CreateSession(secureSessionKey, uploadStream))
                        {
                            _uploadInProgress = false;
                            WriteVerbose("test");
                            // Only complex types flagged for server deployment are candidates for
                            // inclusion; both lists are sorted by namespace and then name, so the
                            // written file has a stable order.
                            List<ComplexType> includeableTypes =
                                _session.Model.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.DeployServer)).OrderBy(x => x.Namespace).ThenBy(x => x.Name).ToList();

                            List<Variable> variableItems = _session.Model.OfType<Variable>().OrderBy(x => x.Namespace).ThenBy(x => x.Name).ToList();

                            // The count appears in the scripting status as 0 of N; the percentage
                            // is not advanced per item but goes from 0 to 100 when the file is
                            // saved.
                            int includablesCount = includeableTypes.Count;
                            _progress.PercentComplete = 0;
                            _progress.Activity = Resources.ProgressCreateScriptPackageFile;
                            _progress.StatusDescription = string.Format(Resources.ProgressScriptingStatus, 0, includablesCount);
                            _progress.RecordType = ProgressRecordType.Processing;
                            WriteProgress(_progress);

                            // The document has a root element c that holds one p section; its four
                            // child sections are added in a fixed order (excludes, includes,
                            // remove, variables), and exs and rem are left empty.
                            XDocument xml = new XDocument();
                            XElement packageElement = new XElement(_ns + "c", new XAttribute("xmlns", "http://schemas.k2.com/Package"));
                            xml.Add(packageElement);

                            XElement section = CreatePackageSection();
                            packageElement.Add(section);

                            // ex - Excludes
                            XElement excludes = new XElement(_ns + "exs");
                            section.Add(excludes);

                            // i - Includes
                            XElement includes = new XElement(_ns + "incs");
                            section.Add(includes);

                            // r - Remove
                            XElement remove = new XElement(_ns + "rem");
                            section.Add(remove);

                            // vars - Variables
                            XElement variables = new XElement(_ns + "vars");
                            section.Add(variables);

                            // Both calls write into elements that are already attached to the
                            // section, so the save below captures their content.
                            CreateInclude(includes, includeableTypes);
                            CreateVariables(variables, variableItems);

                            // The output path is resolved the same way as the input path;
                            // XDocument.Save overwrites any existing file at that path.
                            xml.Save(GetUnresolvedProviderPathFromPSPath(_outputFile));

                            // A Completed record with 100 percent closes the progress display.
                            _progress.PercentComplete = 100;
                            _progress.StatusDescription = Resources.ProgressCompleted;
                            _progress.RecordType = ProgressRecordType.Completed;
                            WriteProgress(_progress);

                        }

                    }
                }
            }
        }


        /// <summary>
        /// Writes one v element for each variable that at least one property in the session model
        /// references; each such reference becomes a vr child naming that property, and
        /// unreferenced variables are left out.
        /// </summary>
        private void CreateVariables(XElement variables, List<Variable> variableItems)
        {
            foreach (var variable in variableItems)
            {
                bool hasVariableReference = false;

                // Each variable's value must be a ValueRef; its inner value is written out as
                // text.
                string variableVal = ((ValueRef)variable.Value).Value.ToString();
                // A null or empty description is written as an empty desc attribute.
                XElement xVariable = new XElement(_ns + "v",
                    new XAttribute("n", variable.Name),
                    new XAttribute("ns", variable.Namespace),
                    new XAttribute("desc", String.IsNullOrEmpty(variable.Description) ? string.Empty : variable.Description),
                    new XAttribute("type", variable.ReturnType.Name),
                    new XAttribute("value", variableVal));

                // References are looked up by the variable's name and namespace; any reference
                // whose parent item is not a Property is skipped.
                var variableReferences = _session.Model.GetModelItemsByName<VariableRef>(variable.Name, variable.Namespace);

                foreach (var variableRef in variableReferences)
                {
                    Property ParentProperty = variableRef.ParentItem as Property;
                    if (ParentProperty != null)
                    {
                        XElement xVariableReference = new XElement(_ns + "vr",
                            new XAttribute("n", ParentProperty.Name),
                            new XAttribute("ns", ParentProperty.Namespace));

                        xVariable.Add(xVariableReference);
                        hasVariableReference = true;
                    }

                }

                if (hasVariableReference)
                    variables.Add(xVariable);

            }

        }

        /// <summary>
        /// Writes one i element for each complex type except those inheriting from the Category
        /// type; every include requests that its dependencies be included as well.
        /// </summary>
        private void CreateInclude(XElement includes, List<ComplexType> complexTypes)
        {
            foreach (var complexType in complexTypes.Where(x => !(x.IsInheritedFrom("Category", "urn:SourceCode/Category"))))
            {
                XElement include = new XElement(_ns + "i",
                    new XAttribute("n", complexType.Name),
                    new XAttribute("ns", complexType.Namespace),
                    new XAttribute("includeDependencies", true));

                includes.Add(include);
            }

        }

        /// <summary>
        /// Builds the p section element with validate set to true; it is internal, so other code in
        /// the assembly can build the same section.
        /// </summary>
        internal XElement CreatePackageSection()
        {
            return new XElement(_ns + "p", new XAttribute("validate", true));
        }

        /// <summary>
        /// Creates a manager and opens its connection; on failure, the exception is written as a
        /// connection error with the manager as its target, and null is returned for the caller to
        /// handle.
        /// </summary>
        private PackageDeploymentManager CreateConnection(string connectionString)
        {
            PackageDeploymentManager mng = new PackageDeploymentManager();
            try
            {
                mng.CreateConnection();
                mng.Connection.Open(connectionString);
                return mng;
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "0", ErrorCategory.ConnectionError, mng));
            }

            return null;
        }

        /// <summary>
        /// Handles upload progress events from the manager; at 100 percent the flag is cleared and
        /// the status switches to the preparing-package text without writing another progress
        /// record.
        /// </summary>
        void mng_UploadProgress(object sender, UploadEventArgs e)
        {
            try
            {
                if (_uploadInProgress)
                {
                    _progress.PercentComplete = e.Progress;
                    _progress.StatusDescription = string.Format(Resources.ProgressUploadStatus, e.Progress, 100);
                    this.WriteProgress(_progress);
                }

                if (e.Progress == 100)
                {
                    _uploadInProgress = false;
                    _progress.StatusDescription = string.Format(Resources.ProgressPreparingPackage);
                }
            }
            catch (PipelineStoppedException)
            {
                // If the pipeline has been stopped, WriteProgress throws PipelineStoppedException;
                // it is swallowed here rather than escaping from the event handler.
                return;
            }
        }

    }
}
