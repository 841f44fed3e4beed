/*
 * Holds one deployable state: a name, a parent Guid, a localized description, and property,
 * design-property and event collections that are created on first use. It can be saved as a
 * project file, validated, cloned and deployed. Serialization runs two ways. OnLoad and OnSave go
 * through ISerializationInfo for project files, and ReadXml and WriteXml handle a State element,
 * which FromXml and ToXml wrap in a SourceCode.Forms/States/State envelope. Deployment puts that
 * ToXml output into a package and runs it with the logger passed to SetOutputLogger. Services are
 * looked up from the Site first, then from the containing project.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Configuration;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Deployment;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Most interface members are explicit, so they are reached only through casts such as
    /// ((IProjectFileContent)this). The same pattern is used inside the class to read the project
    /// file.
    /// </summary>
    public sealed class DeployableState : BaseObject, IProjectFileContent, IServiceProvider, IValidationContainer, IDeploymentContainer, IDeployable, IRepairValidationError, ICloneable
    {
        #region IProjectFileContent Implementation

        ///<summary>Compile method for all project files</summary>
        ///<returns></returns>
        DeploymentResults IProjectFileContent.Compile()
        {
            // Returns a new, empty result set, because compiling a state adds no results of its
            // own.
            return new DeploymentResults();
        }

        ///<summary>Allows code to check to see if the content is contained by a project file or not</summary>
        bool IProjectFileContent.ContainedByProjectFile
        {
            get { return (((IProjectFileContent)this).ProjectFile == null); }
        }

        void IProjectFileContent.Delete()
        {
        }

        ///<summary>Called when project file is excluded from a project</summary>
        void IProjectFileContent.ExcludedChanged(bool excluded) { }

        /// <summary>Returns the path of the containing project file, if it exists, otherwise empty string</summary>
        string IProjectFileContent.FileName
        {
            // Prefers the attached project file's name. Otherwise it builds a name from Name plus
            // the .ssdx extension, so a state named Approve gives Approve.ssdx. An unnamed state
            // with no project file gives an empty string.
            get
            {
                IProjectFile projectFile = ((IProjectFileContent)this).ProjectFile;
                if (projectFile != null)
                {
                    return projectFile.FileName;
                }
                else if (!string.IsNullOrEmpty(Name))
                {
                    return Name + FILE_EXTENSION;
                }
                return string.Empty;
            }
        }

        /// <summary>Returns the containing project folder, if it exists, otherwise null</summary>
        IProjectFolder IProjectFileContent.Folder
        {
            get
            {
                IProjectFile projectFile = ((IProjectFileContent)this).ProjectFile;
                if (projectFile != null)
                {
                    return projectFile.ParentFolder;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty string when the state is not attached to a project
        /// file.
        /// </summary>
        string IProjectFileContent.FolderPath
        {
            get
            {
                IProjectFile projectFile = ((IProjectFileContent)this).ProjectFile;
                if (projectFile != null)
                {
                    return projectFile.FolderPath;
                }
                return null;
            }
        }

        /// <summary>
        /// Like FolderPath, this is null when there is no project file, and the path comes from the
        /// project file rather than from Name.
        /// </summary>
        string IProjectFileContent.FullFileName
        {
            get
            {
                IProjectFile projectFile = ((IProjectFileContent)this).ProjectFile;
                if (projectFile != null)
                {
                    return projectFile.FullFileName;
                }
                return null;
            }
        }

        ///<summary>Name of this project file object</summary>
        string IProjectFileContent.Name
        {
            // When attached, the name comes from the project file's name with its extension
            // stripped, so it follows the file rather than the Name field.
            get
            {
                if (((IProjectFileContent)this).ProjectFile != null)
                {
                    return Path.GetFileNameWithoutExtension(((IProjectFileContent)this).ProjectFile.FileName);
                }
                return Name;
            }
            // Keeps both names in step when attached: setting X sets Name to X and the project
            // file name to X.ssdx. Unattached, only Name changes.
            set
            {
                if (((IProjectFileContent)this).ProjectFile != null)
                {
                    // Update our name too
                    Name = value;
                    ((IProjectFileContent)this).ProjectFile.FileName = value + FILE_EXTENSION;
                }
                else
                {
                    Name = value;
                }
            }
        }

        ///<summary>Returns the containing IProject, if it exists, otherwise null</summary>
        IBuildProject IProjectFileContent.Project
        {
            get
            {
                IProjectFile projectFile = ((IProjectFileContent)this).ProjectFile;
                if (projectFile != null)
                {
                    return projectFile.Project;
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>Containing project file</summary>
        IProjectFile IProjectFileContent.ProjectFile
        {
            // The project file is just the Container cast. A container that is not an IProjectFile
            // reads as null, and assigning a value that is not a PersistableContainerObject sets
            // Container to null.
            get { return (Container as IProjectFile); }
            set { Container = (value as PersistableContainerObject); }
        }

        /// <summary>Saves this object to the file managed by the containing project file object</summary>
        void IProjectFileContent.Save()
        {
            ((IProjectFileContent)this).SaveAs(Path.Combine(((IProjectFileContent)this).FolderPath, ((IProjectFileContent)this).FileName));
        }

        /// <summary>Serializes the values of this object to the text writer</summary>
        /// <param name="writer">System.IO.TextWriter instance</param>
        void IProjectFileContent.Save(TextWriter writer)
        {
            // Writes with a version stamp, then clears the modified flag. The flag is cleared only
            // after provider.Save returns, so a write that throws leaves the object still marked
            // modified.
            using (SerializationInfoProvider provider = new SerializationInfoProvider())
            {
                provider.IncludeVersion = true;
                provider.Save(this, writer, false);
                base.SetModified(false);
            }
        }

        /// <summary>Serializes the values of this object to the specified file.</summary>
        /// <param name="fileName">System.String instance</param>
        void IProjectFileContent.SaveAs(string fileName)
        {
            // Null and empty file names are both rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            // If the document service reports an open window for this file, saving is handed to
            // that window. Otherwise the object is serialized straight to the file. Without a Site
            // or project, no service is found and the direct path is taken.
            IDocumentService documentService = ((IServiceProvider)this).GetService(typeof(IDocumentService)) as IDocumentService;
            if ((documentService != null) && (documentService.IsWindowOpen(fileName)))
            {
                documentService.SaveWindow(fileName);
            }
            else
            {
                // The false argument truncates any existing file instead of appending, and the
                // text is written as UTF-8.
                using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
                {
                    ((IProjectFileContent)this).Save(writer);
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Used by DeployableStateCollection.ReadXml, which fills the empty state from XML right
        /// after creating it.
        /// </summary>
        public DeployableState() : base() { }

        /// <summary>
        /// Expects text in the form ToXml produces. Parsing is done by FromXml.
        /// </summary>
        public DeployableState(string definition) : base()
        {
            FromXml(definition);
        }

        /// <summary>
        /// Rejects a null name with ArgumentNullException and an empty one with ArgumentException.
        /// It then assigns the values and clears the modified flag, so these initial assignments do
        /// not leave a new state marked as changed.
        /// </summary>
        public DeployableState(String name, String description, Guid parentStateGuid) : base()
        {
            // Ensure the name is not null, and not empty
            if (name == null)
                throw new ArgumentNullException("name", String.Format(Resources.ErrorArgumentNull, "name"));
            else if (name.Length == 0)
                throw new ArgumentException(String.Format(Resources.ErrorArgumentEmpty, "name"));

            Name = name;
            Description = description;
            ParentGuid = parentStateGuid;

            // Force the state to clean
            SetModified(false);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Routed through OnNotifyPropertyChanged, which receives the property name and the backing
        /// field by reference.
        /// </summary>
        public Guid ParentGuid
        {
            get { return _parentGuid; }
            set
            {
                this.OnNotifyPropertyChanged("ParentGuid", ref _parentGuid, value);
            }
        }

        /// <summary>
        /// Set through OnNotifyPropertyChanged like ParentGuid. Clone and Dispose write _name
        /// directly and bypass this path.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                this.OnNotifyPropertyChanged("Name", ref _name, value);
            }
        }

        public string Description
        {
            // Description has no field of its own. It is stored in ResourceStrings under the
            // current UI culture name, so the same state can return different text under different
            // cultures, and setting it changes only the current culture's entry.
            get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "Description"]; }
            set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "Description"] = value; }
        }

        /// <summary>
        /// Created on first access, so even reading Count creates an empty collection. OnSave,
        /// WriteXml and Clone check _properties first so they do not create one needlessly. Any
        /// access after disposal throws.
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
                // Lazy initialize the object
                if (_properties == null)
                    _properties = new PropertyCollection(this);

                return _properties;
            }
        }

        /// <summary>
        /// Created on first access, like Properties, and kept separate from it, with its own XML
        /// element and serialization property.
        /// </summary>
        public PropertyCollection DesignProperties
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
                // Lazy initialize the object
                if (_designProperties == null)
                    _designProperties = new PropertyCollection(this);

                return _designProperties;
            }
        }

        /// <summary>
        /// Created on first access. Events are serialized under their own Events element.
        /// </summary>
        public EventCollection Events
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
                // Lazy initialize the object
                if (_events == null)
                    _events = new EventCollection(this);

                return _events;
            }
        }

        /// <summary>
        /// Internal backing store for localized text, used by Description and copied entry by entry
        /// in Clone.
        /// </summary>
        internal ResourceStringsCollection ResourceStrings
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
                // Lazy initialize the object
                if (_resourceStrings == null)
                    _resourceStrings = new ResourceStringsCollection(this);

                return _resourceStrings;
            }
        }
        #endregion

        /// <summary>
        /// Returns the States collection of the containing Form or View. It returns null when there
        /// is no container or the container is neither type.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (Container != null)
                {
                    Form form = Container as Form;
                    if (form != null)
                    {
                        return form.States;
                    }
                    else
                    {
                        View view = Container as View;
                        if (view != null)
                        {
                            return view.States;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Reads only the properties that are present, so missing ones keep their current values.
        /// Description lands in the current culture's resource string, and list properties are
        /// loaded into the collections, which are created if needed.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("ParentID"))
            {
                ParentGuid = content.GetPropertyAsGuid("ParentID");
            }
            if (content.HasProperty("Name"))
            {
                Name = content.GetPropertyAsString("Name");
            }
            if (content.HasProperty("Description"))
            {
                Description = content.GetPropertyAsString("Description");
            }
            if (content.HasProperty("Properties"))
            {
                content.GetListProperty("Properties", Properties);
            }
            if (content.HasProperty("DesignProperties"))
            {
                content.GetListProperty("DesignProperties", this.DesignProperties);
            }
            if (content.HasProperty("Events"))
            {
                content.GetListProperty("Events", this.Events);
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Omits default values: an empty ParentGuid, a null or empty Name or Description, and
            // collections that are empty or never created are not written. OnLoad's HasProperty
            // checks handle their absence.
            if (!Guid.Empty.Equals(ParentGuid))
            {
                content.SetProperty("ParentID", ParentGuid);
            }
            if (!string.IsNullOrEmpty(this.Name))
            {
                content.SetProperty("Name", this.Name);
            }
            if (!string.IsNullOrEmpty(this.Description))
            {
                content.SetProperty("Description", this.Description);
            }
            if (_properties != null && this.Properties.Count > 0)
            {
                content.SetListProperty("Properties", this.Properties);
            }
            if (_designProperties != null && this.DesignProperties.Count > 0)
            {
                content.SetListProperty("DesignProperties", this.DesignProperties);
            }
            if (_events != null && this.Events.Count > 0)
            {
                content.SetListProperty("Events", this.Events);
            }
        }

        #region Public Methods

        /// <summary>
        /// Reads forward to the first State element, past the envelope ToXml writes. If no State
        /// element exists, the object is left unchanged.
        /// </summary>
        public void FromXml(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlHelper.CreateXmlReader(stringReader))
                {
                    // Skip the SourceCode.Forms node and Collection node.
                    if (xmlReader.ReadToFollowing(DeployableState.ITEM_NODE_NAME))
                    {
                        ReadXml(xmlReader);
                    }
                }
            }
        }

        /// <summary>
        /// Produces a SourceCode.Forms root with a Version attribute, containing States and then
        /// one State element. The version uses the 0.# format, so 4.0 is written as 4 and 4.5 as
        /// 4.5.
        /// </summary>
        public string ToXml()
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(stringBuilder))
            {
                xmlWriter.WriteStartElement("SourceCode.Forms");
                xmlWriter.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));
                xmlWriter.WriteStartElement(DeployableState.COLLECTION_NODE_NAME);
                xmlWriter.WriteStartElement(DeployableState.ITEM_NODE_NAME);
                this.WriteXml(xmlWriter);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }
        #endregion
        #region Internal Methods

        /// <summary>
        /// Expects the reader on a State start element and leaves it just after the matching end
        /// tag. ID and ParentID attributes are parsed as Guids, and other attributes go to
        /// ReadXmlAttribute. MoveToElement returns the reader from the attributes to the element so
        /// ReadStartElement can consume it.
        /// </summary>
        internal void ReadXml(System.Xml.XmlReader reader)
        {
            // Ensure this object has not been disposed
            if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);

            if (reader == null) throw new ArgumentNullException("reader");

            // Read the attributes
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            Guid = new Guid(reader.Value);
                            break;
                        case "ParentID":
                            this.ParentGuid = new Guid(reader.Value);
                            break;
                        default:
                            this.ReadXmlAttribute(reader);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            // Name and emptiness are captured before ReadStartElement advances the reader. An
            // empty State element has no children and no end tag, so the method returns at once.
            string currentNodeName = reader.Name;
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement) return;

            // Stops only at this element's own end tag. Each case must move the reader past its
            // child element, or the loop would not advance, and unknown elements are skipped
            // whole.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != currentNodeName)
            {
                #region Read Nodes
                switch (reader.Name)
                {
                    case "Name":
                        // Goes through the Name setter, so change notification applies as for any
                        // other assignment.
                        this.Name = reader.ReadElementString();
                        break;
                    case "Description":
                        // Writes into the current UI culture's resource string, so text read under
                        // one culture is stored only for that culture.
                        this.Description = reader.ReadElementString();
                        break;
                    case "Properties":
                        // A fresh collection replaces any existing one, so reading into a reused
                        // state discards earlier properties instead of merging.
                        this._properties = new PropertyCollection(this);
                        _properties.ReadXml(reader);
                        break;
                    case "DesignProperties":
                        this._designProperties = new PropertyCollection(this);
                        _designProperties.ReadXml(reader);
                        break;
                    case "Events":
                        this._events = new SourceCode.Forms.Authoring.Eventing.EventCollection(this);
                        _events.ReadXml(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
                #endregion
            }

            // Consumes the State end tag, leaving the reader positioned where the collection's
            // read loop expects the next sibling.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Fills an element the caller has already started and will close, as ToXml and
        /// DeployableStateCollection.WriteXml do. Attributes must come first, because XmlWriter
        /// cannot add attributes after child content.
        /// </summary>
        internal void WriteXml(System.Xml.XmlWriter writer)
        {
            // Ensure this object has not been disposed
            if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);

            if (writer == null) throw new ArgumentNullException("writer");

            // Write attributes
            writer.WriteAttributeString("ID", Guid.ToString());
            // ParentID is written even when it is Guid.Empty, unlike OnSave, which omits it.
            writer.WriteAttributeString("ParentID", this.ParentGuid.ToString());
            // Extra attributes come from the base class and are read back by ReadXmlAttribute in
            // the default case of ReadXml.
            this.WriteXmlAttributes(writer);

            // Name and Description are written whenever they are non-null, so an empty string
            // still produces an empty element, which reads back as an empty string.
            if (this.Name != null)
            {
                writer.WriteElementString("Name", this.Name);
            }
            if (this.Description != null)
            {
                writer.WriteElementString("Description", this.Description);
            }
            // Empty or never-created collections produce no element, and ReadXml then leaves its
            // own collections untouched for that name.
            if (_properties != null && this.Properties.Count > 0)
            {
                writer.WriteStartElement("Properties");
                _properties.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (_designProperties != null && this.DesignProperties.Count > 0)
            {
                writer.WriteStartElement("DesignProperties");
                _designProperties.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (_events != null && this.Events.Count > 0)
            {
                writer.WriteStartElement("Events");
                _events.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion
        #region Protected Method

        /// <summary>
        /// Child collections are disposed only on an explicit dispose, but their references are
        /// dropped on both paths. The IsDisposed check keeps a repeated call from disposing them
        /// twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _name = null;
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_properties != null) _properties.Dispose();
                    if (_designProperties != null) _designProperties.Dispose();
                    if (_events != null) _events.Dispose();
                    if (_resourceStrings != null) _resourceStrings.Dispose();
                }
                _properties = null;
                _designProperties = null;
                _events = null;
                _resourceStrings = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Element names shared by ToXml, FromXml and the collection class. COLLECTION_NODE_NAME
        /// also keys this state's resource in a deployment package.
        /// </summary>
        internal const string COLLECTION_NODE_NAME = "States";
        internal const string ITEM_NODE_NAME = "State";
        private string _name;
        private Guid _parentGuid;
        private PropertyCollection _properties;
        private PropertyCollection _designProperties;
        private EventCollection _events;
        private ResourceStringsCollection _resourceStrings;

        /// <summary>
        /// Appended to Name to form a file name, and stripped by the Name getter when the state is
        /// attached.
        /// </summary>
        private const string FILE_EXTENSION = ".ssdx";
        #endregion

        #region IProjectFileContent

        /// <summary>Set the output pane to the specified logger</summary>
        void IProjectFileContent.SetOutputLogger(IEngineProxy logger)
        {
            // Kept so Deploy can hand it to DeploymentPackage.Execute. Until this is called,
            // Execute receives null.
            BuildLogger = logger;
        }

        private IEngineProxy _buildLogger;
        private IEngineProxy BuildLogger
        {
            get { return _buildLogger; }
            set { _buildLogger = value; }
        }
        #endregion

        #region IDeployable implementation

        /// <summary>See interface method.</summary>
        /// <param name="package">See interface method.</param>
        void IDeploymentContainer.CreateDeploymentPackage(DeploymentPackage package)
        {
            ((IDeployable)this).PrepareForDeployment(package);
        }

        /// <summary>
        /// Creates an empty package and fills it through PrepareForDeployment.
        /// </summary>
        DeploymentPackage IDeploymentContainer.CreateDeploymentPackage()
        {
            DeploymentPackage package = new DeploymentPackage();
            ((IDeploymentContainer)this).CreateDeploymentPackage(package);
            return package;
        }


        /// <summary>
        /// A package with no environments gets one named Default, which is also selected, before
        /// executing. The caller's package is changed in place.
        /// </summary>
        DeploymentResults IDeploymentContainer.Deploy(DeploymentPackage package)
        {
            // Ensure there is at least one environment to deploy to.
            if (package.Environments.Count == 0)
            {
                DeploymentEnvironment defaultEnvironment = package.AddEnvironment("Default");
                package.SelectedEnvironment = defaultEnvironment.Name;
            }

            return package.Execute(BuildLogger);
        }

        DeploymentResults IDeploymentContainer.Deploy()
        {
            // Builds a new package on every call, so each deploy serializes the state's current
            // contents.
            DeploymentPackage package = ((IDeploymentContainer)this).CreateDeploymentPackage();
            return ((IDeploymentContainer)this).Deploy(package);
        }


        /// <summary>See interface method.</summary>
        /// <param name="package">See interface method.</param>
        void IDeployable.PrepareForDeployment(DeploymentPackage package)
        {
            // Use the specific target
            DeploymentTarget target = null;
            // The target and task are created only when missing, so several states prepared into
            // one package share them, while each state adds its own resource and dependencies. The
            // resource is keyed by COLLECTION_NODE_NAME and Name and holds the ToXml output.
            string targetName = Resources.DeploymentFormsTargetName;
            if (!package.Targets.Contains(targetName))
            {
                target = new DeploymentTarget(this);
                target.Text = targetName;
                target.Description = Resources.DeploymentStatesTargetDescription;
                target.ExecutionOrder = 15;
                package.Targets.Add(target);
            }
            else
            {
                target = package.Targets[Resources.DeploymentStatesTargetName];
            }
            // Check for the proper task.
            DeploymentTask task = null;
            // The task is looked up by name on the chosen target, so it is added at most once per
            // target.
            string taskName = Resources.DeploymentStatesTaskName; ;
            if (!target.Tasks.Contains(taskName))
            {
                task = new DeploymentTask();
                task.Text = taskName;
                task.Description = Resources.DeploymentStatesTaskDescription;
                // The task implementation is identified by an assembly path under the
                // configuration folder and a fully qualified type name.
                task.AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.DeploymentTasks.dll");
                task.Type = "SourceCode.Forms.DeploymentTasks.DeployStatesTask";
                task.ExecutionOrder = 15;
                target.Tasks.Add(task);
            }
            else
            {
                task = target.Tasks[taskName];
            }
            package.Resources.Add(new DeploymentPackageResource(COLLECTION_NODE_NAME, this.Name, this.ToXml()));
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.Management.dll")));
        }
        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Looks in the Site first, then in the containing project. It returns null when the state
        /// is neither sited nor in a project, which sends SaveAs down the direct-write path.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (Site != null)
                return Site.GetService(serviceType);

            IBuildProject project = ((IProjectFileContent)this).Project;
            if (project != null)
                return ((IServiceProvider)project).GetService(serviceType);

            return null;
        }
        #endregion

        #region IValidationContainer Members

        /// <summary>
        /// Starts from the base result and adds one error for an empty Guid and one for a null or
        /// empty Name. A new state with neither set reports both.
        /// </summary>
        protected override ValidationErrorCollection Validate()
        {
            // Ensure this object has not been disposed
            if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);

            // Call the base to initialize the collection
            ValidationErrorCollection errors = base.Validate();

            // Ensure the guid is not null or empty
            if (Guid.Equals(Guid.Empty))
            {
                errors.Add(new ValidationError(Resources.ValidationDeployableStateGuidNullOrEmpty, false, this, "ValidationDeployableStateGuidNullOrEmpty"));
            }
            // Ensure the name is not null or empty
            if (string.IsNullOrEmpty(Name))
            {
                errors.Add(new ValidationError(Resources.ValidationDeployableStateNameNullOrEmpty, false, this, "ValidationDeployableStateNameNullOrEmpty"));
            }
            return errors;
        }
        #endregion

        #region IRepairValidationError Members

        /// <summary>
        /// The public interface event forwards to a private event, so handlers are attached and
        /// raised only through the interface.
        /// </summary>
        event EventHandler<RepairValidationErrorEventArgs> IRepairValidationError.RepairError
        {
            add { RepairError += value; }
            remove { RepairError -= value; }
        }

        private event EventHandler<RepairValidationErrorEventArgs> RepairError;

        /// <summary>
        /// When sited, the designer selection is moved to the error's owner before handlers run.
        /// The result is args.Handled as the handlers left it, so with no subscribers it keeps the
        /// value the args start with.
        /// </summary>
        bool IRepairValidationError.RepairValidationError(ValidationError error)
        {
            if (Site != null)
            {
                // Attempt to have the item selected before firing the repair event
                ISelectionService selectionService = Site.GetService(typeof(ISelectionService)) as ISelectionService;
                if (selectionService != null)
                {
                    selectionService.SetSelectedComponents(new object[] { error.Owner });
                }
            }
            RepairValidationErrorEventArgs args = new RepairValidationErrorEventArgs(error);
            if (RepairError != null)
            {
                RepairError(this, args);
            }
            return args.Handled;
        }
        #endregion

        /// <summary>
        /// Builds on the base clone, copies name and parent Guid straight into the fields,
        /// bypassing the notifying setters, and deep-copies each collection. Each target collection
        /// is cleared first so only the copies remain. Resource strings are re-added under each
        /// entry's Culture, so localized descriptions carry over. Collections never created on the
        /// source are left to the clone's own lazy creation.
        /// </summary>
        public override T Clone<T>()
        {
            DeployableState clone = base.Clone<DeployableState>();
            clone._name = this._name;
            clone._parentGuid = this._parentGuid;

            if (_properties != null)
            {
                clone.Properties.Clear();
                foreach (Property item in _properties)
                {
                    clone.Properties.Add(item.Clone<Property>());
                }
            }
            if (_designProperties != null)
            {
                clone.DesignProperties.Clear();
                foreach (Property item in this.DesignProperties)
                {
                    clone.DesignProperties.Add(item.Clone<Property>());
                }
            }
            if (_events != null)
            {
                clone.Events.Clear();
                foreach (Event item in _events)
                {
                    clone.Events.Add(item.Clone<Event>());
                }
            }
            if (_resourceStrings != null)
            {
                clone.ResourceStrings.Clear();
                foreach (PersistableObjectDictionaryEntry entry in _resourceStrings)
                {
                    ResourceStrings rs = (ResourceStrings)entry.Value;
                    clone.ResourceStrings.Add(rs.Culture, rs.Clone<ResourceStrings>());
                }
            }

            return clone as T;
        }
    }
}
