/*
 * Builds a deployment configuration XML file from a package file. The cmdlet connects to the
 * deployment server and uploads the input package into a session. It then walks the session's
 * model to write variables, default resolve actions, per-item resolve actions and rebind entries
 * for unresolved references. ProcessRecord drives WriteDeploymentConfigFile and, whatever the
 * outcome, disposes the session and manager held in fields. Those fields, the progress record and
 * the upload flag are shared state read by the upload handler and the Create* helpers, so
 * CreateVariables and CreateReferenceOptions depend on the session already existing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Security.Principal;
using System.Xml;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Deployment.PowerShell
{
    [Cmdlet(VerbsCommon.Write, "DeploymentConfig", SupportsShouldProcess = true)]
    public class WriteDeploymentConfig : PSCmdlet
    {
        /// <summary>
        /// Set in WriteDeploymentConfigFile and read by CreateVariables and CreateReferenceOptions;
        /// disposed and cleared in ProcessRecord's finally block.
        /// </summary>
        ClientSession? _session;
        PackageDeploymentManager? _manager;
        /// <summary>
        /// True while CreateSession uploads the package; mng_UploadProgress reports upload
        /// percentages only while it is set, and clears it when progress reaches 100.
        /// </summary>
        bool _uploadInProgress;
        /// <summary>
        /// Every element written to the output document is qualified by this namespace, matching
        /// the default xmlns attribute placed on the root element.
        /// </summary>
        XNamespace _ns = XNamespace.Get("http://schemas.k2.com/Deployment");
        /// <summary>
        /// One progress record reused for the upload stage and both scripting stages; ProcessRecord
        /// sets it to null in its finally block.
        /// </summary>
        ProgressRecord _progress = new(1, "activity", "status description");

        [Parameter(Mandatory = true, HelpMessage = "Specify the full path and name of the CALRELIO Package and Deployment Solution file. This will script an automated deployment configuration file.", Position = 0)]
        [ValidateNotNullOrEmpty]
        public string InputFile
        {
            get => _inputFile;
            set => _inputFile = value;
        }
        string _inputFile;

        [Parameter(Mandatory = true, HelpMessage = "Specify the full output path and name of the configuration file that will be used for deployment.", Position = 1)]
        [ValidateNotNullOrEmpty]
        public string OutputFile
        {
            get => _outputFile;
            set => _outputFile = value;
        }
        string _outputFile;

        /// <summary>
        /// Optional; when omitted, WriteDeploymentConfigFile builds an integrated-login connection
        /// to the local host on port 5555.
        /// </summary>
        [Parameter(Mandatory = false, HelpMessage = "Specify a connection string to connect to the CALRELIO belbera Server.", Position = 2)]
        [ValidateNotNullOrEmpty]
        public string ConnectionString
        {
            get => _connectionString;
            set => _connectionString = value;
        }
        string _connectionString;

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            try
            {
                WriteDeploymentConfigFile();
            }
            catch (Exception ex)
            {
                // An InvalidPackageException wrapped as the inner exception is reported itself, so
                // the package error rather than its wrapper reaches the user; any other failure is
                // reported as is with error id 30000. The error is written, not rethrown, and the
                // finally block still runs.
                WriteError(new ErrorRecord((ex.InnerException is InvalidPackageException) ? ex.InnerException : ex, "30000", ErrorCategory.NotSpecified, null));
            }
            finally
            {
                // Runs on success and failure alike: the session is disposed first, then the
                // manager's connection is closed and disposed if still open, then the manager
                // itself.
                if (_session is not null)
                    _session.Dispose();

                if (_manager is not null)
                {
                    if (_manager.Connection is not null && _manager.Connection.IsConnected)
                    {
                        _manager.Connection.Close();
                        _manager.Connection.Dispose();
                    }

                    // DeleteConnection and Dispose run whether or not the connection was open.
                    _manager.DeleteConnection();
                    _manager.Dispose();
                }
                _progress = null;
                _session = null;
                _manager = null;
            }
        }

        protected override void StopProcessing()
        {
            base.StopProcessing();
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        void WriteDeploymentConfigFile()
        {
            SCConnectionStringBuilder csb = null;
            // A supplied string is used as given, except that Authenticate is switched on unless
            // the string already mentions that key; e.g. "Host=srv;Port=5555" gains
            // Authenticate=true, while a string containing "Authenticate=false" keeps false.
            if (!string.IsNullOrEmpty(_connectionString))
            {
                csb = new SCConnectionStringBuilder(_connectionString);
                if (!_connectionString.Contains("Authenticate"))
                    csb.Authenticate = true;
            }
            else
            {
                // Default connection: this machine's host name on port 5555, using primary login
                // with integrated Windows credentials.
                csb = new SCConnectionStringBuilder();
                csb.Host = Dns.GetHostName();
                csb.Port = 5555;
                csb.IsPrimaryLogin = true;
                csb.Integrated = true;
            }

            // CreateConnection reports its own failure through WriteError and returns null, so
            // this check turns that into an exception that ProcessRecord catches. The using
            // declaration disposes the manager when this method returns.
            using var mng = _manager = CreateConnection(csb.ConnectionString);
            if (_manager is null)
                throw new Exception(Resources.ErrorConnectionFailed);

            // The rights check runs before categories and data are loaded.
            _manager.ValidateUserRights();
            _manager.GetCategoriesAndDataWithoutRights(true);

            using var wi = WindowsIdentity.GetCurrent();

            // The path is resolved against PowerShell's current location, so relative paths and
            // PowerShell drives work; the stream is held until this method returns.
            using var fs = new FileStream(GetUnresolvedProviderPathFromPSPath(InputFile), FileMode.Open, FileAccess.Read);

            var user = new FQName("CALRELIO", wi.Name);
            // The session key joins the qualified Windows user name with the current UTC time, so
            // runs by the same user at different times get different keys.
            var key = $"{user.FullName}_{DateTime.UtcNow.ToString()}";
            // The handler and flag are set before CreateSession starts the upload so its progress
            // events are shown; the flag is cleared afterwards even when no event reported 100.
            _manager.UploadProgress += mng_UploadProgress;
            _uploadInProgress = true;
            _progress.Activity = Resources.ProgressUploadActivity;
            // Any session still open under this key is closed before a new one is created from the
            // package stream.
            _manager.CloseSession(key);
            using ClientSession session = _session = _manager.CreateSession(key, fs);
            _uploadInProgress = false;

            WriteVerbose("test");

            // Keeps category items that do not inherit from the workflow Assembly type, plus
            // SmartForms Theme items, sorted by namespace then name. Their count is the total
            // shown in both scripting progress stages.
            var filteredModel = session.Model.OfType<ComplexType>()
                .Where(x => (x.Flags.Contains(ComplexTypeFlags.Category) && !x.IsInheritedFrom("Assembly", "urn:SourceCode/Files/Workflow")) ||
                    x.IsInheritedFrom("Theme", "urn:SourceCode/SmartForms/Theme"))
                .OrderBy(x => x.Namespace).ThenBy(x => x.Name).ToList();
            var deployableItemsCounter = filteredModel.Count;

            // Progress restarts at 0 for the scripting stage, e.g. "0 of 12" through the resource
            // format.
            _progress.PercentComplete = 0;
            _progress.Activity = Resources.ProgressCreateScriptFile;
            _progress.StatusDescription = string.Format(Resources.ProgressScriptingStatus, 0, deployableItemsCounter);
            _progress.RecordType = ProgressRecordType.Processing;
            WriteProgress(_progress);

            // Output layout: configuration, then package holding variables followed by
            // resolveOptions, which holds defaultOptions, specificOptions and referenceOptions in
            // that order.
            var xdoc = new XDocument();
            var rootElement = new XElement(
                _ns + "configuration",
                new XAttribute("xmlns", "http://schemas.k2.com/Deployment")
            );
            xdoc.Add(rootElement);
            var packageElement = new XElement(_ns + "package");
            rootElement.Add(packageElement);
            var resolveOptionsElement = new XElement(_ns + "resolveOptions");

            // Variables
            var variablesElement = new XElement(_ns + "variables");
            packageElement.Add(variablesElement);
            CreateVariables(variablesElement);

            packageElement.Add(resolveOptionsElement);
            var defaultOptionsElement = new XElement(_ns + "defaultOptions");
            var specificOptionsElement = new XElement(_ns + "specificOptions");
            var referenceOptionsElement = new XElement(_ns + "referenceOptions");
            resolveOptionsElement.Add(defaultOptionsElement);
            resolveOptionsElement.Add(specificOptionsElement);
            resolveOptionsElement.Add(referenceOptionsElement);

            CreateDefaultOptions(defaultOptionsElement);
            CreateSpecificOptions(specificOptionsElement, filteredModel, deployableItemsCounter);
            // The cast throws InvalidCastException if the session model is not a Model;
            // ReferenceVisitor and GetModelItemsByName take that type.
            CreateReferenceOptions(referenceOptionsElement, (Model)session.Model, deployableItemsCounter);

            // The output path is resolved the same way as the input; XDocument.Save overwrites an
            // existing file.
            xdoc.Save(GetUnresolvedProviderPathFromPSPath(_outputFile));

            _progress.PercentComplete = 100;
            _progress.StatusDescription = Resources.ProgressCompleted;
            _progress.RecordType = ProgressRecordType.Completed;
            WriteProgress(_progress);
        }

        /// <summary>
        /// Returns an opened manager, or null after writing a non-terminating InvalidArgument error
        /// whose target object is the manager, so callers must check for null.
        /// </summary>
        PackageDeploymentManager CreateConnection(string connectionString)
        {
            var mng = new PackageDeploymentManager();
            try
            {
                mng.CreateConnection();
                mng.Connection.Open(connectionString);
                return mng;
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "0", ErrorCategory.InvalidArgument, mng));
            }
            return null;
        }

        /// <summary>
        /// Upload event handler; e.Progress is used as a 0–100 percentage, e.g. 40 is shown as 40
        /// of 100 through the upload status format.
        /// </summary>
        void mng_UploadProgress(object sender, UploadEventArgs e)
        {
            // A PipelineStoppedException from WriteProgress when the pipeline is stopped is
            // swallowed, so it does not propagate into the code raising the upload event.
            try
            {
                if (_uploadInProgress)
                {
                    _progress.PercentComplete = e.Progress;
                    _progress.StatusDescription = string.Format(Resources.ProgressUploadStatus, e.Progress, 100);
                    WriteProgress(_progress);
                }

                // At 100 the flag is cleared so later events are not shown as upload progress, and
                // the status switches to the package-preparation message, which takes no format
                // arguments.
                if (e.Progress == 100)
                {
                    _uploadInProgress = false;
                    _progress.StatusDescription = string.Format(Resources.ProgressPreparingPackage, new object[0]);
                }
            }
            catch (PipelineStoppedException) { }
        }

        /// <summary>
        /// Writes one variable element per Variable in the session model with its name, namespace
        /// and referenced value as text; a null or DBNull value becomes an empty value attribute.
        /// Requires _session to be set.
        /// </summary>
        void CreateVariables(XElement variables)
        {
            foreach (var v in _session.Model.OfType<Variable>())
            {
                variables.Add(
                    new XElement(
                        _ns + "variable",
                        new XAttribute("name", v.Name),
                        new XAttribute("namespace", v.Namespace),
                        new XAttribute("value", GetValueForXml(v.Value.GetValueRefFromReference().Value) ?? "")
                    )
                );
            }
        }

        /// <summary>
        /// Writes a fixed set of twelve resolve entries, all with the Default action. Several share
        /// a namespace: SmartObject and SmartObjectData, Form, View and Image, and Process and
        /// Workflow. Name and namespace together therefore identify each entry.
        /// </summary>
        void CreateDefaultOptions(XElement defaultOptions)
        {
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "Category"),
                    new XAttribute("namespace", "urn:SourceCode/Category"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "SmartObject"),
                    new XAttribute("namespace", "urn:SourceCode/SmartObjects"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "SmartObjectData"),
                    new XAttribute("namespace", "urn:SourceCode/SmartObjects"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "Service Instance"),
                    new XAttribute("namespace", "urn:SourceCode/SmartObjects/ServiceInstance"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "Form"),
                    new XAttribute("namespace", "urn:SourceCode/SmartForms"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "View"),
                    new XAttribute("namespace", "urn:SourceCode/SmartForms"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "Image"),
                    new XAttribute("namespace", "urn:SourceCode/SmartForms"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "Process"),
                    new XAttribute("namespace", "urn:SourceCode/Workflow"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "Workflow"),
                    new XAttribute("namespace", "urn:SourceCode/Workflow"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "Event"),
                    new XAttribute("namespace", "urn:SourceCode/EventBus"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "Role"),
                    new XAttribute("namespace", "urn:SourceCode/Identities"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
            defaultOptions.Add(
                new XElement(
                    _ns + "resolve",
                    new XAttribute("name", "Field"),
                    new XAttribute("namespace", "urn:SourceCode/EnvironmentSettings"),
                    new XAttribute("action", ResolveAction.Default.ToString())
                )
            );
        }

        /// <summary>
        /// Writes one resolve entry per category item in the filtered list; nulls and non-category
        /// items such as Theme entries are skipped and do not advance the counter.
        /// </summary>
        void CreateSpecificOptions(XElement specificOptions, List<ComplexType> model, int deployableItemsCounter)
        {
            var currentIterator = 1;
            // Padding widths align the type and name columns of the verbose message for each item.
            int typePadding = 30;
            int fieldPadding = 73;
            string message = string.Empty;
            foreach (ComplexType ct in model)
            {
                if (ct != null && ct.Flags.Contains(ComplexTypeFlags.Category))
                {
                    // Percentage of items scripted so far, e.g. item 3 of 12 gives 25.
                    _progress.PercentComplete = Utilities.CalculatePercentage(currentIterator, deployableItemsCounter);
                    _progress.StatusDescription = string.Format(Resources.ProgressScriptingStatus, currentIterator.ToString(), deployableItemsCounter.ToString());
                    WriteProgress(_progress);

                    var complexType = ct;
                    string action = ResolveAction.Default.ToString();
                    // Environment fields, events and service instances are set to UseExisting and
                    // logged with the use-target message. Every other category item keeps Default
                    // and is logged with the use-source message.
                    if (complexType.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings") ||
                        complexType.IsInheritedFrom("Event", "urn:SourceCode/EventBus") ||
                        complexType.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects/ServiceInstance"))
                    {
                        action = ResolveAction.UseExisting.ToString();
                        message = string.Format(Resources.WarnConfigUseTarget, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(typePadding), ct.Name.PadRight(fieldPadding), ct.Name);
                    }
                    else if (complexType.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
                    {
                        action = ResolveAction.UseExisting.ToString();
                        message = string.Format(Resources.WarnConfigUseTarget, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(typePadding), ct.Name.PadRight(fieldPadding), ct.Name);
                    }
                    else
                    {
                        message = string.Format(Resources.WarnConfigUseSource, Utilities.GetTypeFromNamespace(ct.Namespace).PadRight(typePadding), ct.Name.PadRight(fieldPadding));
                    }

                    var specificOption = new XElement(
                        _ns + "resolve",
                        new XAttribute("name", complexType.Name),
                        new XAttribute("namespace", complexType.Namespace),
                        new XAttribute("action", action)
                    );
                    specificOptions.Add(specificOption);
                    WriteVerbose(message);
                    currentIterator++;
                }
            }
        }

        /// <summary>
        /// Writes a rebind entry for each distinct required type reference the package leaves
        /// unresolved. Base types of the session, ComponentModel types, the SmartForms Action and
        /// Handler types and types defined in the package model are excluded. References without a
        /// base type are counted but produce no entry.
        /// </summary>
        void CreateReferenceOptions(XElement referenceOptions, Model model, int deployableItemsCounter)
        {
            var currentIterator = 1;
            // Distinct removes repeated references by TypeRef equality before filtering.
            var references = ReferenceVisitor.GetReferences(model, -1).OfType<TypeRef>().Distinct();
            var baseTypes = _session.GetBaseTypes();
            foreach (TypeRef reference in references)
            {
                _progress.PercentComplete = Utilities.CalculatePercentage(currentIterator, deployableItemsCounter);
                _progress.StatusDescription = string.Format(Resources.ProgressScriptingStatus, currentIterator.ToString(), deployableItemsCounter.ToString());
                if (reference.Required &&
                    !baseTypes.Where(x => x.GetReference().Equals(reference)).Any() &&
                    !reference.Namespace.Equals("urn:SourceCode/ComponentModel", StringComparison.OrdinalIgnoreCase))
                {
                    if (reference.Name.Equals("Action", StringComparison.OrdinalIgnoreCase) && reference.Namespace.Equals("urn:SourceCode/SmartForms", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (reference.Name.Equals("Handler", StringComparison.OrdinalIgnoreCase) && reference.Namespace.Equals("urn:SourceCode/SmartForms", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // A reference satisfied by a type carried in the package itself needs no
                    // rebind entry.
                    if (model.GetModelItemsByName<ComplexType>(reference.Name, reference.Namespace).Any())
                        continue;

                    if (reference.BaseType is not null)
                    {
                        // Each entry carries the reference id, name and base type name, the
                        // Default action and an empty targetName.
                        var referenceOption = new XElement(
                            _ns + "rebind",
                            new XAttribute("id", reference.Id),
                            new XAttribute("name", reference.Name),
                            new XAttribute("baseType", reference.BaseType.Name),
                            new XAttribute("action", ResolveAction.Default.ToString()),
                            new XAttribute("targetName", string.Empty)
                        );

                        referenceOptions.Add(referenceOption);
                    }
                    // Progress is written only for references that pass the filters; since the
                    // total is the deployable item count, CalculatePercentage caps the result at
                    // 100.
                    WriteProgress(_progress);
                    currentIterator++;
                }
            }
        }

        /// <summary>
        /// Converts a variable value to XML text. Primitives go through XmlConvert for
        /// culture-independent forms, e.g. true gives "true" and 1.5 gives "1.5". Strings pass
        /// through unchanged, and null, DBNull and Empty give null.
        /// </summary>
        string GetValueForXml(object value)
        {
            if (value == null)
                return null;

            var code = Type.GetTypeCode(value.GetType());
            switch (code)
            {
                case TypeCode.Boolean: return XmlConvert.ToString((bool)value);
                case TypeCode.Byte: return XmlConvert.ToString((byte)value);
                case TypeCode.Char: return XmlConvert.ToString((char)value);
                case TypeCode.DBNull: return null;
                // RoundtripKind keeps the value's Kind, so a UTC time ends in "Z" and a local time
                // carries its offset.
                case TypeCode.DateTime: return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
                case TypeCode.Decimal: return XmlConvert.ToString((decimal)value);
                case TypeCode.Double: return XmlConvert.ToString((double)value);
                case TypeCode.Empty:
                    return null;
                case TypeCode.Int16: return XmlConvert.ToString((short)value);
                case TypeCode.Int32: return XmlConvert.ToString((int)value);
                case TypeCode.Int64: return XmlConvert.ToString((long)value);
                case TypeCode.SByte: return XmlConvert.ToString((sbyte)value);
                case TypeCode.Single: return XmlConvert.ToString((float)value);
                case TypeCode.String: return (string)value;
                case TypeCode.UInt16: return XmlConvert.ToString((ushort)value);
                case TypeCode.UInt32: return XmlConvert.ToString((uint)value);
                case TypeCode.UInt64: return XmlConvert.ToString((ulong)value);
            }

            // Non-primitive values try DateTimeOffset, then IConvertible and IFormattable with the
            // invariant culture, and only then plain ToString.
            if (value is DateTimeOffset offset)
                return XmlConvert.ToString(offset);

            if (value is IConvertible convertible1)
                return convertible1.ToString(CultureInfo.InvariantCulture);

            if (value is IFormattable formattable)
                return formattable.ToString(null, CultureInfo.InvariantCulture);

            return value.ToString();
        }
    }
}
