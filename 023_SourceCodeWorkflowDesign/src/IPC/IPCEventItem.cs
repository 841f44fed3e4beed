/*
 * Holds the design-time settings of an event item that reaches another process: target server and
 * process, folio, credentials, sync mode and a collection of input/output field mappings. The
 * designer edits the settings through the properties. OnSave and OnLoad persist them, and Clone
 * copies them into a new item. At build time, PrepareConfigurationForBuild turns them into K2Field
 * entries in Extender.Configuration, and PrepareCodeFiles seeds the extender's code files from
 * disk. RemoveDeletedDataFieldMappings drops mappings whose fields have vanished and remembers
 * their names in _recentlyDeletedFields. Dispose releases every K2Field, mapping and IPCInternal
 * the item holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.IPC;

namespace SourceCode.Workflow.Design.IPC
{
    public class IPCEventItem : Design.IPCEventItem
    {
        /// <summary>
        /// Exposed through the IPCInternal property and disposed with this item when Dispose runs
        /// with disposing set.
        /// </summary>
        private IPCInternal _IPCInternal;
        private Process[] _processes;
        private K2Field _server;
        private bool _bCallSingleProcess;
        private string _process;
        private Process _processObject;
        /// <summary>
        /// Run-time expression for the target process; the Process getter prefers it over
        /// _processDesignTime whenever it is non-null.
        /// </summary>
        private K2Field _processRunTime;
        private string _processDesignTime;
        private K2Field _multiProcessRepeatingNode;
        private K2Field _folio;
        private string _folioFieldName;
        private bool _bSynchronous;
        private IPCFieldMappingCollection _fieldMappings;
        private bool _bUseIntegrated;
        private bool _bUseClearText;
        private K2Field _securityLabel;
        private K2Field _userName;
        private K2Field _password;
        private K2Field _domain;
        private SecurityPackages _securityPackage;
        private bool _bAnonymous;
        private bool _bOriginator;
        /// <summary>
        /// Assembly paths reported through References; filled once in the constructor and set to
        /// null by Dispose.
        /// </summary>
        private List<string> MyReferences = null;
        /// <summary>
        /// Keys of mappings removed by RemoveDeletedDataFieldMappings, written as "IN_" or "OUT_"
        /// plus the field name. The list is kept in memory only and is not written by OnSave.
        /// </summary>
        private List<string> _recentlyDeletedFields = new List<string>();

        /// <summary>
        /// Defaults are set up before the reference list is built, so the extender and every
        /// K2Field exist as soon as construction returns.
        /// </summary>
        public IPCEventItem()
        {
            InitializeProperties();
            this.MyReferences = new List<string>();
            // Adds exactly one reference entry: an assembly path inside the configuration folder.
            this.MyReferences.Add(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll"));
        }

        public IPCInternal IPCInternal
        {
            get { return _IPCInternal; }
            set { _IPCInternal = value; }
        }

        #region Public Properties
        public K2Field Server
        {
            get
            {
                // Created on first read from this item and passed through the setter, so callers
                // never see null and the change notification fires.
                if (_server == null) { Server = new K2Field(this); }
                return _server;
            }
            set { OnNotifyPropertyChanged("Server", ref _server, value); }
        }

        public bool CallSingleProcess
        {
            get { return _bCallSingleProcess; }
            set { OnNotifyPropertyChanged("CallSingleProcess", ref _bCallSingleProcess, value); }
        }

        /// <summary>
        /// Read-only. A non-null ProcessRunTime always wins, even when its design-time value is
        /// empty. The constructor assigns a new ProcessRunTime, so ProcessDesignTime is returned
        /// only after ProcessRunTime has been set to null. With both absent the result is an empty
        /// string, never null.
        /// </summary>
        public string Process
        {
            get
            {
                if (_processRunTime != null)
                {
                    return _processRunTime.DesignTimeValue;
                }
                else if (!string.IsNullOrEmpty(_processDesignTime))
                {
                    return _processDesignTime;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public K2Field ProcessRunTime
        {
            get
            {
                // Lazily created like Server. Because it is non-null afterwards, even a plain read
                // of this property hides ProcessDesignTime from the Process getter.
                if (_processRunTime == null) { ProcessRunTime = new K2Field(this); }
                return _processRunTime;
            }
            set { OnNotifyPropertyChanged("ProcessRunTime", ref _processRunTime, value); }
        }

        public string ProcessDesignTime
        {
            get { return _processDesignTime; }
            set { OnNotifyPropertyChanged("ProcessDesignTime", ref _processDesignTime, value); }
        }

        public K2Field MultiProcessRepeatingNode
        {
            get
            {
                if (_multiProcessRepeatingNode == null) { MultiProcessRepeatingNode = new K2Field(this); }
                return _multiProcessRepeatingNode;
            }
            set { OnNotifyPropertyChanged("MultiProcessRepeatingNode", ref _multiProcessRepeatingNode, value); }
        }

        public K2Field Folio
        {
            get
            {
                if (_folio == null) { Folio = new K2Field(this); }
                return _folio;
            }
            set { OnNotifyPropertyChanged("Folio", ref _folio, value); }
        }

        public string FolioFieldName
        {
            get { return _folioFieldName; }
            set { OnNotifyPropertyChanged("FolioFieldName", ref _folioFieldName, value); }
        }

        public bool Synchronous
        {
            get { return _bSynchronous; }
            set { OnNotifyPropertyChanged("Synchronous", ref _bSynchronous, value); }
        }

        public IPCFieldMappingCollection FieldMappings
        {
            get
            {
                // Created with this item as the collection's owner; OnLoad relies on this getter
                // so it can fill an existing collection in place.
                if (_fieldMappings == null) { FieldMappings = new IPCFieldMappingCollection(this); }
                return _fieldMappings;
            }
            set { OnNotifyPropertyChanged("FieldMappings", ref _fieldMappings, value); }
        }

        public bool UseIntegrated
        {
            get { return _bUseIntegrated; }
            set { OnNotifyPropertyChanged("UseIntegrated", ref _bUseIntegrated, value); }
        }

        public bool UseClearText
        {
            get { return _bUseClearText; }
            set { OnNotifyPropertyChanged("UseClearText", ref _bUseClearText, value); }
        }

        public K2Field SecurityLabel
        {
            get
            {
                if (_securityLabel == null) { SecurityLabel = new K2Field(this); }
                return _securityLabel;
            }
            set { OnNotifyPropertyChanged("SecurityLabel", ref _securityLabel, value); }
        }

        public K2Field UserName
        {
            get
            {
                if (_userName == null) { UserName = new K2Field(this); }
                return _userName;
            }
            set { OnNotifyPropertyChanged("UserName", ref _userName, value); }
        }

        public K2Field Password
        {
            get
            {
                if (_password == null) { Password = new K2Field(this); }
                return _password;
            }
            set { OnNotifyPropertyChanged("Password", ref _password, value); }
        }

        public K2Field Domain
        {
            get
            {
                if (_domain == null) { Domain = new K2Field(this); }
                return _domain;
            }
            set { OnNotifyPropertyChanged("Domain", ref _domain, value); }
        }

        public SecurityPackages SecurityPackage
        {
            get { return _securityPackage; }
            set { OnNotifyPropertyChanged("SecurityPackage", ref _securityPackage, value); }
        }

        public bool Anonymous
        {
            get { return _bAnonymous; }
            set { OnNotifyPropertyChanged("Anonymous", ref _bAnonymous, value); }
        }

        public bool Originator
        {
            get { return _bOriginator; }
            set { OnNotifyPropertyChanged("Originator", ref _bOriginator, value); }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Each key is read only if present, so an older or partial document leaves the constructor
        /// defaults in place (for example CallSingleProcess true, SecurityPackage Kerberos). Values
        /// go through the setters, so change notifications fire during load.
        /// </summary>
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Server"))
            {
                this.Server = (K2Field)content.GetPropertyAsPersistableObject("Server");
            }
            if (content.HasProperty("CallSingleProcess"))
            {
                this.CallSingleProcess = content.GetPropertyAsBoolean("CallSingleProcess");
            }
            if (content.HasProperty("ProcessRunTime"))
            {
                this.ProcessRunTime = (K2Field)content.GetPropertyAsPersistableObject("ProcessRunTime");
            }
            if (content.HasProperty("ProcessDesignTime"))
            {
                this.ProcessDesignTime = content.GetPropertyAsString("ProcessDesignTime");
            }
            if (content.HasProperty("MultiProcessRepeatingNode"))
            {
                this.MultiProcessRepeatingNode = (K2Field)content.GetPropertyAsPersistableObject("MultiProcessRepeatingNode");
            }
            if (content.HasProperty("Folio"))
            {
                this.Folio = (K2Field)content.GetPropertyAsPersistableObject("Folio");
            }
            if (content.HasProperty("FolioFieldName"))
            {
                this.FolioFieldName = content.GetPropertyAsString("FolioFieldName");
            }
            if (content.HasProperty("Synchronous"))
            {
                this.Synchronous = content.GetPropertyAsBoolean("Synchronous");
            }
            if (content.HasProperty("FieldMappings"))
            {
                // Mappings are appended into the existing collection rather than replacing it, so
                // the collection keeps this item as its owner.
                content.GetListProperty("FieldMappings", this.FieldMappings);
            }
            if (content.HasProperty("UseIntegrated"))
            {
                this.UseIntegrated = content.GetPropertyAsBoolean("UseIntegrated");
            }
            if (content.HasProperty("UseClearText"))
            {
                this.UseClearText = content.GetPropertyAsBoolean("UseClearText");
            }
            if (content.HasProperty("SecurityLabel"))
            {
                this.SecurityLabel = (K2Field)content.GetPropertyAsPersistableObject("SecurityLabel");
            }
            if (content.HasProperty("UserName"))
            {
                this.UserName = (K2Field)content.GetPropertyAsPersistableObject("UserName");
            }
            if (content.HasProperty("Password"))
            {
                this.Password = (K2Field)content.GetPropertyAsPersistableObject("Password");
            }
            if (content.HasProperty("Domain"))
            {
                this.Domain = (K2Field)content.GetPropertyAsPersistableObject("Domain");
            }
            if (content.HasProperty("SecurityPackage"))
            {
                // Read as an enum of SecurityPackages; the value is cast back because the reader
                // returns a general object.
                this.SecurityPackage = (SecurityPackages)content.GetPropertyAsEnum("SecurityPackage", typeof(SecurityPackages));
            }
            if (content.HasProperty("Anonymous"))
            {
                this.Anonymous = content.GetPropertyAsBoolean("Anonymous");
            }
            if (content.HasProperty("Originator"))
            {
                this.Originator = content.GetPropertyAsBoolean("Originator");
            }
        }

        /// <summary>
        /// K2Field and string values are written only when non-empty, so an empty value comes back
        /// on load as the constructor's fresh empty field. Booleans and the security package are
        /// always written, so their loaded values never fall back to defaults.
        /// </summary>
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(_server))
            {
                content.SetProperty("Server", _server);
            }
            if (!K2Field.IsNullOrEmpty(_processRunTime))
            {
                content.SetProperty("ProcessRunTime", _processRunTime);
            }
            if (!string.IsNullOrEmpty(_processDesignTime))
            {
                content.SetProperty("ProcessDesignTime", _processDesignTime);
            }
            if (!K2Field.IsNullOrEmpty(_multiProcessRepeatingNode))
            {
                content.SetProperty("MultiProcessRepeatingNode", _multiProcessRepeatingNode);
            }
            if (!K2Field.IsNullOrEmpty(_folio))
            {
                content.SetProperty("Folio", _folio);
            }
            if (!string.IsNullOrEmpty(_folioFieldName))
            {
                content.SetProperty("FolioFieldName", _folioFieldName);
            }
            content.SetProperty("CallSingleProcess", _bCallSingleProcess);
            content.SetProperty("Synchronous", _bSynchronous);
            // Written whenever the collection exists, even with zero mappings.
            if (_fieldMappings != null)
            {
                content.SetListProperty("FieldMappings", _fieldMappings);
            }
            content.SetProperty("UseIntegrated", _bUseIntegrated);
            content.SetProperty("UseClearText", _bUseClearText);
            if (!K2Field.IsNullOrEmpty(_securityLabel))
            {
                content.SetProperty("SecurityLabel", _securityLabel);
            }
            if (!K2Field.IsNullOrEmpty(_userName))
            {
                content.SetProperty("UserName", _userName);
            }
            if (!K2Field.IsNullOrEmpty(_password))
            {
                content.SetProperty("Password", _password);
            }
            if (!K2Field.IsNullOrEmpty(_domain))
            {
                content.SetProperty("Domain", _domain);
            }
            // Boxed as Enum so the enum overload of SetProperty is used, matching
            // GetPropertyAsEnum in OnLoad.
            content.SetProperty("SecurityPackage", (Enum)_securityPackage);
            content.SetProperty("Anonymous", _bAnonymous);
            content.SetProperty("Originator", _bOriginator);
        }

        /// <summary>
        /// Starts from the base copy and then replaces each setting with a separate copy, so
        /// editing the clone's fields leaves this item unchanged. Fields that are empty here are
        /// not cloned, so the clone keeps whatever base.Clone gave it for them. ProcessRunTime is
        /// cloned whenever it is non-null.
        /// </summary>
        public override T Clone<T>()
        {
            IPCEventItem clone = base.Clone<IPCEventItem>();

            if (!K2Field.IsNullOrEmpty(_server))
            {
                clone.Server = _server.Clone<K2Field>();
            }
            clone.CallSingleProcess = _bCallSingleProcess;
            clone.ProcessRunTime = (_processRunTime == null) ? null : ProcessRunTime.Clone<K2Field>();
            clone.ProcessDesignTime = _processDesignTime;
            if (!K2Field.IsNullOrEmpty(_multiProcessRepeatingNode))
            {
                clone.MultiProcessRepeatingNode = (MultiProcessRepeatingNode == null) ? null : _multiProcessRepeatingNode.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_folio))
            {
                clone.Folio = (Folio == null) ? null : _folio.Clone<K2Field>();
            }
            clone.FolioFieldName = _folioFieldName;
            clone.Synchronous = _bSynchronous;
            // The mapping collection is cloned with the new item as owner, so its mappings belong
            // to the clone, not to this item.
            clone.FieldMappings = (_fieldMappings == null) ? null : _fieldMappings.Clone(clone);
            clone.UseIntegrated = _bUseIntegrated;
            clone.UseClearText = _bUseClearText;
            if (!K2Field.IsNullOrEmpty(_securityLabel))
            {
                clone.SecurityLabel = (SecurityLabel == null) ? null : _securityLabel.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_userName))
            {
                clone.UserName = (UserName == null) ? null : _userName.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_password))
            {
                clone.Password = (Password == null) ? null : _password.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_domain))
            {
                clone.Domain = (Domain == null) ? null : _domain.Clone<K2Field>();
            }
            clone.SecurityPackage = _securityPackage;
            clone.Anonymous = _bAnonymous;
            clone.Originator = _bOriginator;

            // The cast goes through object so the generic T can be returned. If T is not
            // compatible with this type, the result is null.
            return (object)clone as T;
        }

        /// <summary>
        /// Does nothing, not even the base preparation, until an extender with a process is
        /// attached.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            if ((this.Extender == null) || (this.Extender.Process == null))
            {
                return;
            }

            base.PrepareCodeFiles();

            // Disk files are added only when the extender has none yet, so code files already
            // present are neither duplicated nor overwritten on later builds.
            if (this.Extender.CodeFiles.Count == 0)
            {
                // Add the files from disk
                foreach (CodeFile codeFile in new CodeFileResolver(this.Extender, @"IPC.IPCEventItem\EventItem").GetCodeFilesFromDisk())
                {
                    this.Extender.CodeFiles.Add(codeFile);
                }
            }
        }

        /// <summary>
        /// Copies every setting into Extender.Configuration under fixed keys. The order matters:
        /// the folio field and mapping source fields are created first, so the names and mapping
        /// data written below refer to fields that exist.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            if (this.Extender == null)
            {
                return;
            }

            base.PrepareConfigurationForBuild();

            // Must run before FolioFieldName is read below, because it may generate the name.
            CreateFolioField();

            foreach (IPCFieldMapping fieldMapping in FieldMappings)
            {
                fieldMapping.CreateSourceField();
            }

            Extender.Configuration["Server"] = Server;
            // bool.ToString gives "True" or "False" here; the later flags are lower-cased to
            // "true" or "false".
            Extender.Configuration["CallSingleProcess"] = new K2Field(new ValueTypePart(CallSingleProcess.ToString()));
            Extender.Configuration["Process"] = ProcessRunTime;
            // The repeating node is split into two entries, the XML field name and its XPath. Both
            // are empty strings when the node's first part is not an XML field.
            Extender.Configuration["MultiProcessXmlField"] = new K2Field(new ValueTypePart(GetFieldName(MultiProcessRepeatingNode)));
            Extender.Configuration["MultiProcessRepeatingNode"] = new K2Field(new ValueTypePart(GetXPath(MultiProcessRepeatingNode)));
            Extender.Configuration["Folio"] = Folio;
            Extender.Configuration["FolioFieldName"] = new K2Field(new ValueTypePart(FolioFieldName));
            Extender.Configuration["Synchronous"] = new K2Field(new ValueTypePart(Synchronous.ToString().ToLower()));
            Extender.Configuration["UseIntegrated"] = new K2Field(new ValueTypePart(UseIntegrated.ToString().ToLower()));
            Extender.Configuration["UseClearText"] = new K2Field(new ValueTypePart(UseClearText.ToString().ToLower()));
            Extender.Configuration["SecurityLabel"] = this.SecurityLabel;
            Extender.Configuration["UserName"] = this.UserName;
            Extender.Configuration["Password"] = this.Password;
            Extender.Configuration["Domain"] = this.Domain;
            // Stored by enum member name, e.g. the default becomes "Kerberos".
            Extender.Configuration["SecurityPackage"] = new K2Field(new ValueTypePart(Enum.GetName(typeof(SecurityPackages), SecurityPackage)));
            Extender.Configuration["Anonymous"] = new K2Field(new ValueTypePart(Anonymous.ToString().ToLower()));
            Extender.Configuration["Originator"] = new K2Field(new ValueTypePart(Originator.ToString().ToLower()));
            // Serialised last, after CreateSourceField has run on each mapping above.
            Extender.Configuration["FieldMappings"] = FieldMappings.GetAsK2Field();
        }

        /// <summary>
        /// Only a true disposing call releases the fields and mappings. Either way, the references
        /// are dropped and the recently-deleted list is emptied, and the base class is disposed
        /// last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose field mappings
                if (_fieldMappings != null)
                {
                    // Each mapping is disposed before the collection is cleared, so no disposed
                    // mapping stays reachable through it.
                    foreach (IPCFieldMapping fieldMapping in _fieldMappings)
                    {
                        fieldMapping.Dispose();
                    }
                    _fieldMappings.Clear();
                }

                // Dispose fields
                if (_server != null)
                {
                    _server.Dispose();
                }
                if (_processRunTime != null)
                {
                    _processRunTime.Dispose();
                }
                if (_multiProcessRepeatingNode != null)
                {
                    _multiProcessRepeatingNode.Dispose();
                }
                if (_folio != null)
                {
                    _folio.Dispose();
                }
                if (_securityLabel != null)
                {
                    _securityLabel.Dispose();
                }
                if (_userName != null)
                {
                    _userName.Dispose();
                }
                if (_password != null)
                {
                    _password.Dispose();
                }
                if (_domain != null)
                {
                    _domain.Dispose();
                }

                if (_IPCInternal != null)
                {
                    _IPCInternal.Dispose();
                }
            }

            if (_recentlyDeletedFields != null)
            {
                _recentlyDeletedFields.Clear();
            }
            _recentlyDeletedFields = null;

            // Setting these to null means the lazily creating getters would build new empty fields
            // if the item were used after disposal.
            _processes = null;
            _processObject = null;
            _server = null;
            _processRunTime = null;
            _multiProcessRepeatingNode = null;
            _folio = null;
            _securityLabel = null;
            _userName = null;
            _password = null;
            _domain = null;
            _fieldMappings = null;
            _process = null;
            _processDesignTime = null;
            _folioFieldName = null;
            MyReferences = null;
            _IPCInternal = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Works in two passes: first it collects mappings whose referenced field no longer exists,
        /// then it records and removes them. Removing in a separate pass keeps the collection
        /// unchanged while it is being enumerated. Nothing happens, and false is returned, if any
        /// argument is null. The mappings are this item's own, but the activity fields checked come
        /// from eventItem.
        /// </summary>
        public bool RemoveDeletedDataFieldMappings(Process parentProcess, Process childProcess, IPCEventItem eventItem)
        {
            bool removedFields = false;
            bool removedSomeFields = false;
            if (parentProcess != null && childProcess != null && eventItem != null)
            {
                List<IPCFieldMapping> removableMappings = new List<IPCFieldMapping>();
                foreach (IPCFieldMapping fieldMapping in FieldMappings)
                {
                    bool existing = true;
                    // Input mappings are checked by their destination against the child process.
                    // Every other direction is checked by its source against the parent process
                    // and the event's activity.
                    if (fieldMapping.DataDirection == DataDirections.Input)
                    {
                        // Mappings whose field part is neither a data field nor an XML field keep
                        // existing as true and are never removed.
                        if (fieldMapping.DestinationFieldName is DataFieldPart)
                        {
                            existing = false;
                            foreach (DataField dataField in childProcess.DataFields)
                            {
                                if (dataField.Name == (fieldMapping.DestinationFieldName as DataFieldPart).DataFieldName)
                                {
                                    existing = true;
                                    break;
                                }
                            }
                        }
                        else if (fieldMapping.DestinationFieldName is XmlFieldPart)
                        {
                            existing = false;
                            foreach (XmlField xmlField in childProcess.XmlFields)
                            {
                                if (xmlField.Name == (fieldMapping.DestinationFieldName as XmlFieldPart).XmlFieldName)
                                {
                                    existing = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (fieldMapping.SourceFieldName is DataFieldPart)
                        {
                            existing = false;
                            foreach (DataField dataField in parentProcess.DataFields)
                            {
                                if (dataField.Name == (fieldMapping.SourceFieldName as DataFieldPart).DataFieldName)
                                {
                                    existing = true;
                                    break;
                                }
                            }
                            // Runs even when the parent already matched; either match keeps the
                            // mapping, so a field defined only on the activity still counts.
                            foreach (DataField dataField in eventItem.Event.Activity.DataFields)
                            {
                                if (dataField.Name == (fieldMapping.SourceFieldName as DataFieldPart).DataFieldName)
                                {
                                    existing = true;
                                    break;
                                }
                            }
                        }
                        else if (fieldMapping.SourceFieldName is XmlFieldPart)
                        {
                            existing = false;
                            foreach (XmlField xmlField in parentProcess.XmlFields)
                            {
                                if (xmlField.Name == (fieldMapping.SourceFieldName as XmlFieldPart).XmlFieldName)
                                {
                                    existing = true;
                                    break;
                                }
                            }
                            foreach (XmlField xmlField in eventItem.Event.Activity.XmlFields)
                            {
                                if (xmlField.Name == (fieldMapping.SourceFieldName as XmlFieldPart).XmlFieldName)
                                {
                                    existing = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (existing == false)
                    {
                        removedFields = true;
                        removableMappings.Add(fieldMapping);
                    }
                }
                // Only Input and Output mappings are recorded; a mapping of any other direction is
                // removed without a key.
                foreach (IPCFieldMapping fieldMapping in removableMappings)
                {
                    if (fieldMapping.DataDirection == DataDirections.Input)
                    {
                        if (fieldMapping.DestinationFieldName is DataFieldPart)
                        {
                            // Names are recorded once. Example: an input mapping to child data
                            // field "Amount" that no longer exists adds "IN_Amount" and makes the
                            // method return true. If the same name is removed again later, the
                            // mapping is still removed but nothing new is recorded, so the call
                            // returns false.
                            if (!_recentlyDeletedFields.Contains("IN_" + (fieldMapping.DestinationFieldName as DataFieldPart).DataFieldName))
                            {
                                _recentlyDeletedFields.Add("IN_" + (fieldMapping.DestinationFieldName as DataFieldPart).DataFieldName);
                                removedSomeFields = true;
                            }
                        }
                        else if (fieldMapping.DestinationFieldName is XmlFieldPart)
                        {
                            if (!_recentlyDeletedFields.Contains("IN_" + (fieldMapping.DestinationFieldName as XmlFieldPart).XmlFieldName))
                            {
                                _recentlyDeletedFields.Add("IN_" + (fieldMapping.DestinationFieldName as XmlFieldPart).XmlFieldName);
                                removedSomeFields = true;
                            }
                        }
                    }
                    else if (fieldMapping.DataDirection == DataDirections.Output)
                    {
                        if (fieldMapping.SourceFieldName is DataFieldPart)
                        {
                            if (!_recentlyDeletedFields.Contains("OUT_" + (fieldMapping.SourceFieldName as DataFieldPart).DataFieldName))
                            {
                                _recentlyDeletedFields.Add("OUT_" + (fieldMapping.SourceFieldName as DataFieldPart).DataFieldName);
                                removedSomeFields = true;
                            }
                        }
                        else if (fieldMapping.SourceFieldName is XmlFieldPart)
                        {
                            if (!_recentlyDeletedFields.Contains("OUT_" + (fieldMapping.SourceFieldName as XmlFieldPart).XmlFieldName))
                            {
                                _recentlyDeletedFields.Add("OUT_" + (fieldMapping.SourceFieldName as XmlFieldPart).XmlFieldName);
                                removedSomeFields = true;
                            }
                        }
                    }
                    FieldMappings.Remove(fieldMapping);
                }
            }

            // True only when at least one mapping was removed and at least one new key was
            // recorded.
            return removedFields && removedSomeFields;
        }
        /// <summary>
        /// Some defaults go through the setters and others straight into the backing fields, so
        /// only the former raise change notifications during construction.
        /// </summary>
        private void InitializeProperties()
        {
            // A new extender is attached, which PrepareCodeFiles and PrepareConfigurationForBuild
            // depend on.
            Extender = new WindowsWorkflowExtender();
            _processes = null;
            this.Server = new K2Field(this);
            _bCallSingleProcess = true;
            this.ProcessRunTime = new K2Field(this);
            _processDesignTime = string.Empty;
            this.MultiProcessRepeatingNode = new K2Field(this);
            this.Folio = new K2Field(this);
            this.FolioFieldName = string.Empty;
            _bSynchronous = true;
            this.FieldMappings = new IPCFieldMappingCollection(this);
            _bUseIntegrated = true;
            _bUseClearText = false;
            this.SecurityLabel = new K2Field(this);
            this.UserName = new K2Field(this);
            this.Password = new K2Field(this);
            this.Domain = new K2Field(this);
            _securityPackage = SecurityPackages.Kerberos;
            _bAnonymous = false;
            _bOriginator = false;

        }

        /// <summary>
        /// Looks only at the first part. Example: a field whose first part is an XML field part
        /// named "Orders" gives "Orders". A null field, a field with no parts or any other first
        /// part gives an empty string.
        /// </summary>
        private string GetFieldName(K2Field field)
        {
            if (field == null)
            {
                return string.Empty;
            }
            if ((field.Parts.Count > 0) && (field.Parts[0] is XmlFieldPart))
            {
                return ((XmlFieldPart)field.Parts[0]).XmlFieldName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same rule as GetFieldName, but returns the first XML part's extended XPath.
        /// </summary>
        private string GetXPath(K2Field field)
        {
            if (field == null)
            {
                return string.Empty;
            }
            if ((field.Parts.Count > 0) && (field.Parts[0] is XmlFieldPart))
            {
                return ((XmlFieldPart)field.Parts[0]).ExtendedXPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// Makes sure the event's activity has a hidden data field to hold the folio. It returns
        /// early if there is no event or activity, or if the name is set and the activity already
        /// has a field by that name.
        /// </summary>
        public void CreateFolioField()
        {
            if (Event == null || Event.Activity == null || ((!string.IsNullOrEmpty(FolioFieldName)) && (Event.Activity.DataFields.Contains(FolioFieldName))))
            {
                return;
            }

            // With no name yet, a name unique among the activity's data fields is generated from
            // the base "IPCFolioFieldName" and stored through the setter, so later saves keep it.
            if (string.IsNullOrEmpty(FolioFieldName))
            {
                FolioFieldName = Authoring.Design.NameGenerationService.GenerateUniqueName(Event.Activity.DataFields, "IPCFolioFieldName");
            }

            // When a name was already set but its field is missing, this recreates the field under
            // that same name.
            DataField val = new DataField(FolioFieldName, string.Empty);
            val.Audit = false;
            val.Category = "Configuration";
            val.Hidden = true;
            val.Log = false;
            val.Scope = FieldScope.Internal;
            val.Type = DataTypes.String;
            Event.Activity.DataFields.Add(val);
        }

        /// <summary>
        /// Returns a new array on each read, built from the list filled in the constructor.
        /// </summary>
        protected override string[] References
        {
            get { return this.MyReferences.ToArray(); }
        }
        #endregion
    }
}
