/*
 * Holds the authoring model for service objects: the source-and-joins link of a method, the
 * required-property validation of a service object method, the service object itself with its
 * metadata, properties, methods and associations, and a collection of service objects that outside
 * callers can only read. Each type persists in two ways: through OnSave and OnLoad with an
 * ISerializationInfo, and through ReadXml and WriteXml over an XmlTextReader and XmlTextWriter.
 * Child collections are created on first access. On load, method validation keeps only property
 * names, and ServiceObject.OnLoad then resolves those names, along with each method's input and
 * return names, against its own properties once they are loaded. Objects reached through the
 * collection's indexers raise ServiceObjectNotPopulated while they are not populated, so
 * subscribers can fill them in before use.
 */
namespace SourceCode.SmartObjects.Authoring
{
    using SourceCode.Framework;
    using System;
    using System.Xml;
    using SourceCode.Xml;
    using System.Xml.XPath;
    using System.Collections;


    /// <summary>
    /// Ties a set of service joins to a source service object. The source is stored only as the
    /// name of an execution block in the parent method, and the parent method is the container, so
    /// the block name is resolved again each time From is read.
    /// </summary>
    public class ServiceJoinDetails : PersistableContainerObjectXmlTextSerializable
    {
        #region class declarations
        /// <summary>
        /// Created on first access through ServiceJoins. OnSave reads the field directly, so a
        /// collection that was never touched is not saved.
        /// </summary>
        private ServiceJoinCollection _serviceJoins;
        /// <summary>
        /// Name of the execution block in the parent method whose service instance supplies From.
        /// It is empty until From is assigned or a value is loaded.
        /// </summary>
        private string _fromExecutionBlockNo;
        #endregion class declarations

        #region constructor declarations

        /// <summary>
        /// Initializes a new instance of the ServiceJoinDetails class.
        /// </summary>
        public ServiceJoinDetails(SmartMethodDefinition parentMethod)
        {
            // The parent method is kept as the base container rather than in a field.
            // ParentMethodDefinition therefore returns null if the container is later replaced by
            // something that is not a SmartMethodDefinition.
            this.ParentMethodDefinition = parentMethod;
            this._fromExecutionBlockNo = string.Empty;
        }

        #endregion constructor declarations

        #region method declarations

        /// <summary>
        /// Returns early when the base already reports disposal. The join collection is disposed
        /// only on an explicit dispose, while both fields are cleared on either path before the
        /// base runs its own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (base.IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                if (this._serviceJoins != null)
                {
                    this._serviceJoins.Dispose();
                }
            }
            // Cleared whether or not disposing is true, so the instance no longer holds the
            // collection or the block name.
            this._serviceJoins = null;
            this._fromExecutionBlockNo = null;
            base.Dispose(disposing);
        }

        #endregion method declarations

        #region property declarations

        /// <summary>
        /// Gets or sets the ServiceObject field.
        /// </summary>
        /// <value>The ServiceObject field.</value>
        public ServiceObject From
        {
            get
            {
                // Both a parent method and a non-empty block name are needed. If either is
                // missing, From is null rather than a failed lookup.
                if (this.ParentMethodDefinition != null && !string.IsNullOrEmpty(this.FromExecutionBlockNo))
                {
                    // Looks the block up by its stored name among the parent method's execution
                    // blocks and returns the first service object of that block's service
                    // instance.
                    return this.ParentMethodDefinition.ExecutionBlocks[this.FromExecutionBlockNo].ServiceInstance.ServiceObjects[0];
                }

                return null;
            }

            set
            {
                // Only the execution block name of the value is kept. A value that is null, or has
                // no service instance or execution block, is ignored and leaves the current block
                // unchanged.
                if (value != null && value.ServiceInstance != null && value.ServiceInstance.ExecutionBlock != null)
                {
                    this.FromExecutionBlockNo = value.ServiceInstance.ExecutionBlock.Name;
                }
            }
        }

        /// <summary>
        /// Gets access to the ServiceJoins element.
        /// </summary>
        /// <value>The ServiceJoins element.</value>
        public ServiceJoinCollection ServiceJoins
        {
            get
            {
                if (this._serviceJoins == null)
                {
                    // Created with this object as its parent on first read. Even a Count check, as
                    // in WriteXml, allocates it.
                    this._serviceJoins = new ServiceJoinCollection(this);
                }

                return this._serviceJoins;
            }
        }

        /// <summary>
        /// Gets or sets the FromExecutionBlockNo element.
        /// </summary>
        /// <value>The FromExecutionBlockNo element.</value>
        internal string FromExecutionBlockNo
        {
            get { return this._fromExecutionBlockNo; }
            // Passes the field by reference to the base change-notification helper under the name
            // FromExecutionBlockNo, so setting this property during load also goes through
            // notification.
            set { base.OnNotifyPropertyChanged("FromExecutionBlockNo", ref this._fromExecutionBlockNo, value); }
        }

        /// <summary>
        /// Backed by the base container. Returns null when there is no container or when the
        /// container is not a SmartMethodDefinition.
        /// </summary>
        internal SmartMethodDefinition ParentMethodDefinition
        {
            get
            {
                if (base.Container != null)
                {
                    return base.Container as SmartMethodDefinition;
                }

                return null;
            }

            set
            {
                base.Container = value;
            }
        }

        #endregion property declarations

        #region serializing

        /// <summary>
        /// Writes only values that are present: an empty block name or an empty join list adds no
        /// property, and OnLoad then keeps the defaults. The modified flag is cleared after saving.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Persisted under the shorter key FromExecBlockNo, and OnLoad reads it back with the
            // same key.
            if (!string.IsNullOrEmpty(this._fromExecutionBlockNo))
            {
                content.SetProperty("FromExecBlockNo", this._fromExecutionBlockNo);
            }

            if (this._serviceJoins != null && this._serviceJoins.Count > 0)
            {
                content.SetListProperty("ServiceJoins", this._serviceJoins);
            }

            base.SetModified(false);
        }

        /// <summary>
        /// Restores the block name through the notifying setter, then fills the join collection,
        /// creating it if needed. The modified flag is cleared last, so those setter changes do not
        /// leave the object marked as modified.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("FromExecBlockNo"))
            {
                this.FromExecutionBlockNo = content.GetPropertyAsString("FromExecBlockNo");
            }

            if (content.HasProperty("ServiceJoins"))
            {
                content.GetListProperty("ServiceJoins", this.ServiceJoins);
            }

            base.SetModified(false);
        }

        /// <summary>
        /// Reads a servicejoindetails element. Its from child carries the name, the source service
        /// object and the source execution block, and the joins are nested inside from. If the
        /// current element is not servicejoindetails, nothing is consumed.
        /// </summary>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("servicejoindetails"))
            {
                // Captured before ReadStartElement. After that call the reader is on the next
                // node, and IsEmptyElement no longer describes this element.
                bool isEmptyDetails = reader.IsEmptyElement;
                reader.ReadStartElement("servicejoindetails");
                // An empty wrapper has no children, so from is looked for only when the wrapper
                // has content.
                if (!isEmptyDetails && reader.IsStartElement("from"))
                {
                    if (!reader.IsEmptyElement)
                    {
                        // Set Name
                        if (string.IsNullOrEmpty(reader.GetAttribute("name")))
                        {
                            // When name is missing or empty, resultname becomes the fallback name.
                            // If both are absent, Name keeps its current value.
                            if (reader.GetAttribute("resultname") != null)
                            {
                                this.Name = reader.GetAttribute("resultname");
                            }
                        }
                        else
                        {
                            this.Name = reader.GetAttribute("name");
                        }

                        reader.GetAttribute("servicename");
                        // Constructing a Guid from serviceguid throws when the attribute is
                        // missing or is not a valid GUID, so such input makes the whole read fail
                        // here.
                        new Guid(reader.GetAttribute("serviceguid"));
                        string serviceObjectName = reader.GetAttribute("serviceobject");
                        string execBlockName = reader.GetAttribute("execblock");
                        // Resolving the source depends on the parent method being set and on its
                        // execution blocks already holding the block named by execblock.
                        ServiceInstance serviceInstance = this.ParentMethodDefinition.ExecutionBlocks[execBlockName].ServiceInstance;
                        if (serviceInstance != null)
                        {
                            // GetItemIndex gives -1 for an unknown object name. In that case From
                            // keeps its current value, but the joins are still read.
                            int serviceObjectIndex = serviceInstance.ServiceObjects.GetItemIndex(serviceObjectName);
                            if (serviceObjectIndex != -1)
                            {
                                // Assigning From stores only the execution block name of the found
                                // object's service instance and raises a change for
                                // FromExecutionBlockNo.
                                this.From = serviceInstance.ServiceObjects[serviceObjectIndex];
                            }

                            // The joins sit inside from, so the join collection reads them between
                            // the start and end tags of from.
                            reader.ReadStartElement("from");
                            this.ServiceJoins.ReadXml(reader);
                            reader.ReadEndElement();
                        }
                        else
                        {
                            // With no service instance on the block, the whole from element is
                            // skipped, joins included.
                            reader.Skip();
                        }
                    }
                    else
                    {
                        // empty element!
                        reader.Skip();
                    }
                }

                // Closes "servicejoindetails", passing over any content other than "from".
                if (!isEmptyDetails)
                {
                    // Skips sibling nodes after from until the wrapper's end tag, stopping at end
                    // of input. MoveToContent first passes over whitespace, comments and
                    // processing instructions, so only content nodes reach Skip.
                    while (!reader.EOF && reader.MoveToContent() != XmlNodeType.EndElement)
                    {
                        reader.Skip();
                    }
                    // Consumes the closing servicejoindetails tag and leaves the reader on the
                    // node that follows it.
                    reader.ReadEndElement();
                }
            }
        }

        /// <summary>
        /// Writes nothing when there are no joins, which matches ReadXml consuming nothing when the
        /// element is absent. When joins exist, one from element carries the source's identifying
        /// attributes and holds the joins.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            if (this.ServiceJoins == null)
                return;

            if (this.ServiceJoins.Count == 0)
                return;

            writer.WriteStartElement("servicejoindetails");

            writer.WriteStartElement("from");
            writer.WriteAttributeString("name", this.Name);
            // Count is known to be positive at this point, so resultname comes from the
            // FromResultName of the first join.
            if (this.ServiceJoins.Count > 0)
            {
                writer.WriteAttributeString("resultname", this.ServiceJoins[0].FromResultName);
            }
            else
            {
                writer.WriteAttributeString("resultname", string.Empty);
            }

            // Requires a source block to be set. With an empty FromExecutionBlockNo, From returns
            // null and dereferencing it here throws.
            writer.WriteAttributeString("servicename", this.From.ServiceInstance.Name);
            writer.WriteAttributeString("serviceguid", this.From.ServiceInstance.Guid.ToString());
            writer.WriteAttributeString("serviceobject", this.From.Name);
            writer.WriteAttributeString("execblock", this.From.ServiceInstance.ExecutionBlock.Name);

            this.ServiceJoins.WriteXml(writer);

            // Closes from first; the next call then closes servicejoindetails.
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        #endregion serializing
    }



    /// <summary>
    /// Service Object Method Validation element.
    /// This element defines the validation logic fo a a service object method.
    /// </summary>
    public class ServiceMethodValidation : PersistableContainerObjectXmlTextSerializable
    {
        #region class declarations
        /// <summary>
        /// The property objects a method requires. They are filled either from XML by ReadXml or,
        /// after OnLoad, by the owning service object resolving PropNames.
        /// </summary>
        private ServiceObjectPropertyReferenceCollection _requiredProperties;

        /// <summary>
        /// Names of required properties in their persisted form. OnLoad fills it from the stored
        /// XML fragment because the property objects belong to the service object and can only be
        /// looked up after it loads them.
        /// </summary>
        private System.Collections.Generic.List<string> _propNames;
        #endregion class declarations

        #region constructor declarations
        /// <summary>
        /// The owning method becomes the container, and ParentServiceObject reaches the service
        /// object through it.
        /// </summary>
        internal ServiceMethodValidation(ServiceObjectMethod serviceObjectMethod)
        {
            base.Container = serviceObjectMethod;
        }
        #endregion constructor declarations

        #region method declarations

        /// <summary>
        /// Returns early once the base reports disposal. The property collection is disposed and
        /// the name list cleared only on an explicit dispose, and both fields are set to null on
        /// either path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (base.IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                if (this._requiredProperties != null)
                {
                    this._requiredProperties.Dispose();
                }

                if (this._propNames != null)
                {
                    this._propNames.Clear();
                }
            }
            this._requiredProperties = null;
            this._propNames = null;
            base.Dispose(disposing);
        }

        #endregion method declarations

        #region property declarations

        /// <summary>
        /// Gets or Sets the Required Properties.
        /// </summary>
        /// <value>The Required Properties element collection.</value>
        public ServiceObjectPropertyReferenceCollection RequiredProperties
        {
            get
            {
                if (this._requiredProperties == null)
                {
                    this._requiredProperties = new ServiceObjectPropertyReferenceCollection(this);
                }

                return this._requiredProperties;
            }

            // Replaces the whole collection through change notification. If null is assigned, the
            // getter creates a fresh empty collection on the next read.
            internal set { base.OnNotifyPropertyChanged("RequiredProperties", ref this._requiredProperties, value); }
        }

        /// <summary>
        /// Created on first read, so callers can add to it without a null check.
        /// </summary>
        internal System.Collections.Generic.List<string> PropNames
        {
            get
            {
                if (this._propNames == null)
                {
                    this._propNames = new System.Collections.Generic.List<string>();
                }
                return this._propNames;
            }
        }

        /// <summary>
        /// Null when the container is not a ServiceObjectMethod. ReadXml dereferences it without a
        /// check, so reading requires a method container that belongs to a service object.
        /// </summary>
        private ServiceObject ParentServiceObject
        {
            get
            {
                if (base.Container is ServiceObjectMethod)
                {
                    return (base.Container as ServiceObjectMethod).ServiceObject;
                }
                return null;
            }
        }

        #endregion property declarations

        #region serializing
        /// <summary>
        /// Only names are restored here. ServiceObject.ResetMethodReferences later turns them into
        /// property objects, once the service object's own properties are loaded.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("RequiredProperties"))
            {
                // The stored value is the XML fragment that GetForPersistedProperties builds on
                // save.
                this.SetForPersistedProperties(content.GetPropertyAsString("RequiredProperties"), "RequiredProperties");
            }

            base.SetModified(false);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Saved only when required property objects exist. The fragment is built from
            // RequiredProperties, not from PropNames.
            if (this._requiredProperties != null && this._requiredProperties.Count > 0)
            {
                content.SetProperty("RequiredProperties", this.GetForPersistedProperties("RequiredProperties"), true);
            }

            base.SetModified(false);
        }

        /// <summary>
        /// Parses the fragment and appends the name attribute of each property element to PropNames
        /// in document order. An empty value, or any name other than RequiredProperties, adds
        /// nothing. For example, &lt;requiredproperties&gt;&lt;property name="A"/&gt;&lt;property
        /// name="B"/&gt;&lt;/requiredproperties&gt; appends A and then B.
        /// </summary>
        private void SetForPersistedProperties(string value, string name)
        {
            if (name == "RequiredProperties")
            {
                if (!string.IsNullOrEmpty(value))
                {

                    using (System.Xml.XmlReader xml = Xml.XmlExtensions.CreateXmlReader(value, true))
                    {
                        System.Xml.XPath.XPathDocument document = new System.Xml.XPath.XPathDocument(xml);
                        foreach (System.Xml.XPath.XPathNavigator navigator in document.CreateNavigator().Select("requiredproperties/property"))
                        {
                            // XPathNavigator.GetAttribute returns an empty string when the
                            // attribute is missing, so a property element without a name appends
                            // an empty entry. Duplicates are appended as they appear.
                            this.PropNames.Add(navigator.GetAttribute("name", string.Empty));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the fragment by string concatenation, with one self-closing property element per
        /// required property in collection order. For properties A and B it yields
        /// &lt;requiredproperties&gt;&lt;property name="A"/&gt;&lt;property
        /// name="B"/&gt;&lt;/requiredproperties&gt;. An empty collection, or a name other than
        /// RequiredProperties, gives an empty string.
        /// </summary>
        private string GetForPersistedProperties(string name)
        {
            System.Text.StringBuilder persistedPropertyBuilder = new System.Text.StringBuilder();

            if (name == "RequiredProperties")
            {
                // Reading RequiredProperties creates the collection if it does not exist yet.
                if (this.RequiredProperties.Count > 0)
                {
                    persistedPropertyBuilder.Append("<requiredproperties>");
                    foreach (ServiceObjectProperty property in this.RequiredProperties)
                    {
                        persistedPropertyBuilder.Append("<property name=\"");
                        persistedPropertyBuilder.Append(property.Name);
                        persistedPropertyBuilder.Append("\"/>");
                    }
                    persistedPropertyBuilder.Append("</requiredproperties>");
                }
                else
                {
                    return string.Empty;
                }
            }

            return persistedPropertyBuilder.ToString();
        }

        /// <summary>
        /// Reads validation, then requiredproperties, then each property element, and resolves
        /// every name against the parent service object's properties. At the end it makes sure
        /// every resolved property's name is also in PropNames.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("validation"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("validation");
                    if (!reader.IsEmptyElement)
                    {
                        if (reader.IsStartElement("requiredproperties"))
                        {
                            if (!reader.IsEmptyElement)
                            {
                                reader.ReadStartElement("requiredproperties");
                                while (reader.IsStartElement("property"))
                                {
                                    string name = reader.GetAttribute("name");

                                    // Names are looked up among the parent service object's
                                    // properties, so those properties must be read before the
                                    // methods. GetIndexByName gives -1 for an unknown name, and
                                    // that entry is dropped.
                                    int index = this.ParentServiceObject.Properties.GetIndexByName(name);
                                    if (index != -1)
                                    {
                                        ServiceObjectProperty property = this.ParentServiceObject.Properties[index];
                                        this.RequiredProperties.Add(property);
                                    }
                                    // Skip moves past the property element whether or not its name
                                    // matched, so the loop advances to the next sibling.
                                    reader.Skip();
                                }

                                reader.ReadEndElement();
                            }
                            else
                            {
                                reader.Skip();
                            }
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }

            // Runs even when no validation element was present, and syncs names from whatever
            // RequiredProperties already holds. The Contains check keeps each name only once.
            foreach (ServiceObjectProperty property in this.RequiredProperties)
            {
                if (!this.PropNames.Contains(property.Name))
                    this.PropNames.Add(property.Name);
            }
        }

        /// <summary>
        /// Writes a validation element even when there are no required properties, leaving it
        /// empty. Each required property is listed by name only, and ReadXml looks that name up
        /// again.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("validation");
            if (this.RequiredProperties.Count > 0)
            {
                writer.WriteStartElement("requiredproperties");
                foreach (ServiceObjectProperty property in this.RequiredProperties)
                {
                    writer.WriteStartElement("property");
                    writer.WriteAttributeString("name", property.Name);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion
    }


    /// <summary>
    /// Service Object Element
    /// This element defines a service object. This element is the building block of what a service object defines.
    /// This element is usually reference from a ServiceInstance element.
    /// </summary>
    public class ServiceObject : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        #region class declarations
        private string _version;
        private string _serviceObjectType;
        /// <summary>
        /// Becomes true once the object has any methods or properties, or when a loaded or updated
        /// value sets it. While it is false, the collection's indexers raise
        /// ServiceObjectNotPopulated.
        /// </summary>
        private bool _isPopulated;
        /// <summary>
        /// Stored by the Inconsistent setter and written by OnSave. The Inconsistent getter
        /// computes its result and does not read this field.
        /// </summary>
        private bool _inConsistent;
        private MetaDataDefinition _metadata;
        private ServiceObjectPropertyCollection _properties;
        private ServiceObjectMethodCollection _methods;
        private AssociationDefinitionCollection _associations;
        #endregion class declarations

        #region constructor declarations
        /// <summary>
        /// Initializes a new instance of the ServiceObject class.
        /// </summary>
        internal ServiceObject()
        {
            // The constructor is internal; in this code, instances are created by Create, Clone,
            // CreateNonPublicInstance and the collection's ReadCollection.
            base.IsPublicCreatable = false;
            this._version = string.Empty;
            this._serviceObjectType = string.Empty;
        }
        #endregion constructor declarations

        #region method declarations

        /// <summary>
        ///	Clean up any resources being used
        ///	Overridden from base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Returns early once the base reports disposal. Metadata, properties, methods and
            // associations are disposed only on an explicit dispose. Fields and event subscribers
            // are cleared on either path, so the object no longer references its handlers.
            if (base.IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (this._metadata != null)
                {
                    this._metadata.Dispose();
                }

                if (this._properties != null)
                {
                    this._properties.Dispose();
                }

                if (this._methods != null)
                {
                    this._methods.Dispose();
                }

                if (this._associations != null)
                {
                    this._associations.Dispose();
                }
            }

            // Clean up managed resources
            this._metadata = null;
            this._properties = null;
            this._methods = null;
            this._associations = null;
            this._version = null;
            this._serviceObjectType = null;
            this.ServiceObjectNotPopulated = null;
            base.Dispose(disposing);
        }

        #region not populated

        /// <summary>
        /// Called by ServiceObjectCollection.Populate when an object that is not populated is read
        /// through an indexer. Subscribers receive the object to fill in; with no subscribers
        /// nothing happens.
        /// </summary>
        internal void RaiseServiceObjectNotPopulated()
        {
            if (this.ServiceObjectNotPopulated != null)
            {
                this.ServiceObjectNotPopulated(this);
            }
        }

        public event onServiceObjectNotPopulated ServiceObjectNotPopulated;
        public delegate void onServiceObjectNotPopulated(ServiceObject serviceObject);

        #endregion not populated
        #endregion method declarations


        #region property declarations

        /// <summary>
        /// Gets or sets the service version.
        /// </summary>
        /// <value>The version element string.</value>
        public string Version
        {
            get { return this._version; }

            internal set { base.OnNotifyPropertyChanged("Version", ref this._version, value); }
        }

        /// <summary>
        /// The getter derives its result instead of reading the stored flag. It is true when
        /// DisplayName is null or empty, or when any property or method reports itself
        /// inconsistent, and false otherwise. The setter only changes the stored field that OnSave
        /// persists.
        /// </summary>
        public bool Inconsistent
        {
            get
            {
                if (string.IsNullOrEmpty(this.DisplayName))
                {
                    return true;
                }
                else
                {
                    foreach (ServiceObjectProperty property in this.Properties)
                    {
                        if (property.Inconsistent)
                            return true;
                    }

                    foreach (ServiceObjectMethod method in this.Methods)
                    {
                        if (method.Inconsistent)
                            return true;
                    }
                }

                return false;
            }

            set { base.OnNotifyPropertyChanged("Inconsistent", ref this._inConsistent, value); }
        }

        /// <summary>
        /// Gets or sets the Meta element.
        /// </summary>
        /// <value>The Meta element.</value>
        public MetaDataDefinition Metadata
        {
            get
            {
                if (this._metadata == null)
                {
                    this._metadata = new MetaDataDefinition(this);
                }

                return this._metadata;
            }

            internal set { base.OnNotifyPropertyChanged("Metadata", ref this._metadata, value); }
        }

        /// <summary>
        /// Gets or sets the Properties element.
        /// </summary>
        /// <value>The Properties element.</value>
        public ServiceObjectPropertyCollection Properties
        {
            get
            {
                if (this._properties == null)
                {
                    // Created on first read. Inconsistent, CheckIsPopulated and WriteXml all read
                    // this property, so any of them allocates the collection.
                    this._properties = new ServiceObjectPropertyCollection(this);
                }

                return this._properties;
            }
        }

        /// <summary>
        /// Gets or sets the Methods of the service object.
        /// </summary>
        /// <value>The Methods element.</value>
        public ServiceObjectMethodCollection Methods
        {
            get
            {
                if (this._methods == null)
                {
                    this._methods = new ServiceObjectMethodCollection(this);
                }

                return this._methods;
            }
        }

        public AssociationDefinitionCollection Associations
        {
            get
            {
                if (this._associations == null)
                {
                    this._associations = new AssociationDefinitionCollection(this);
                }
                return this._associations;
            }
        }

        /// <summary>
        /// Gets or sets the ServiceObjectType of the service object.
        /// </summary>
        /// <value>The Type attribute.</value>
        public string ServiceObjectType
        {
            get { return this._serviceObjectType; }

            internal set { base.OnNotifyPropertyChanged("ServiceObjectType", ref this._serviceObjectType, value); }
        }

        /// <summary>
        /// Gets access to the service instance that this service object belongs to.
        /// </summary>
        /// <value>The Service Instance.</value>
        public ServiceInstance ServiceInstance
        {
            // The container is either a service instance or a folder. This getter and Folder each
            // return null when the container is the other kind.
            get { return this.Container as ServiceInstance; }
        }

        /// <summary>
        /// Gets access to the folder that this service object belongs to.
        /// </summary>
        /// <value>The Folder.</value>
        public Folder Folder
        {
            get { return this.Container as Folder; }
        }

        /// <summary>
        /// Returns true if this service object is populated.
        /// </summary>
        /// <value>boolean flag.</value>
        internal bool IsPopulated
        {
            get { return this._isPopulated; }

            set { base.OnNotifyPropertyChanged("IsPopulated", ref this._isPopulated, value); }
        }
        #endregion property declarations

        /// <summary>
        /// Hands the base the list that holds this object: its service instance's ServiceObjects,
        /// or its folder's Folders list. Returns null when the container is neither.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (this.ServiceInstance != null)
                {
                    return this.ServiceInstance.ServiceObjects;
                }
                else if (this.Folder != null)
                {
                    return this.Folder.Folders;
                }
                return null;
            }
        }

        /// <summary>
        /// Method returns the XML string of the service object.
        /// </summary>
        public string GetServiceObjectXMLforRefresh()
        {
            // Produces a small objects/object document with no XML declaration, holding only the
            // name, type, display name, description and service metadata keys. Properties, methods
            // and associations are left out.
            System.Xml.XmlWriterSettings serviceObjectSettings = new System.Xml.XmlWriterSettings();
            serviceObjectSettings.OmitXmlDeclaration = true;
            System.Text.StringBuilder serviceObjectStringBuilder = new System.Text.StringBuilder();

            System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(serviceObjectStringBuilder, serviceObjectSettings);

            try
            {
                writer.WriteStartElement("objects");
                writer.WriteStartElement("object");    // start service object
                writer.WriteAttributeString("name", this.Name);
                writer.WriteAttributeString("type", this.ServiceObjectType);
                writer.WriteStartElement("metadata");
                writer.WriteStartElement("display");
                writer.WriteStartElement("displayname");
                writer.WriteString(this.Metadata.DisplayName);
                writer.WriteEndElement();
                writer.WriteStartElement("description");
                writer.WriteString(this.Metadata.Description);
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteStartElement("service");

                foreach (ServiceElementDefinition element in this.Metadata.ServiceElements)
                {
                    writer.WriteStartElement("key");
                    writer.WriteAttributeString("name", element.Name);
                    writer.WriteString(element.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();    // end Meta

                writer.WriteEndElement();    // end service object
                writer.WriteEndElement();    // end ServiceObject list
                // Flush pushes buffered output into the StringBuilder before it is read. Close in
                // the finally block runs after the return value has been taken, and also when
                // writing throws.
                writer.Flush();
                return serviceObjectStringBuilder.ToString();
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Copies the object by saving it to an in-memory stream and loading that stream into a
        /// fresh instance, so the copy holds whatever the save and load round trip carries. A type
        /// argument that ServiceObject cannot be cast to yields null from the as cast.
        /// </summary>
        public override T Clone<T>()
        {
            ServiceObject serviceObject = new ServiceObject();

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                SerializationInfoProvider serializationProvider = new SerializationInfoProvider();
                serializationProvider.Save(this, stream);
                // Rewinds the stream so that Load reads from the start of what Save just wrote.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                serializationProvider.Load(serviceObject, stream);
            }

            return serviceObject as T;
        }

        #region static methods
        /// <summary>
        /// Creates and instance of the Service Object based on the xml string passed
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static ServiceObject Create(string xmlString)
        {
            // Parses the XML into a new instance. IsPopulated is set only when the XML produced at
            // least one method or property.
            ServiceObject serviceObject = new ServiceObject();
            serviceObject.FromXml(xmlString);

            if (serviceObject.Methods.Count > 0 || serviceObject.Properties.Count > 0)
            {
                serviceObject.IsPopulated = true;
            }

            return serviceObject;
        }
        #endregion static methods

        /// <summary>
        /// Reloads the service object from the xml string passed.
        /// </summary>
        /// <param name="serviceObjectXml"></param>
        public void Update(string serviceObjectXml)
        {
            // Marks the object populated before reloading it. If parsing throws, the flag is set
            // back to false and the exception is rethrown.
            this.IsPopulated = true;

            try
            {
                this.FromXml(serviceObjectXml);
            }
            catch (Exception ex)
            {
                this.IsPopulated = false;
                throw ex;
            }
        }

        #region internal methods

        /// <summary>
        /// Method used by the IDE
        /// The service object method is defined in the IDE.
        /// These values are then set through this method.
        /// </summary>
        /// <param name="serviceObjectMethod">Service Object Method</param>
        internal void AddServiceObjectMethod(ServiceObjectMethod serviceObjectMethod)
        {
            // Builds a new method from the given one: its name, its type, a clone of its metadata,
            // its required properties and clones of its parameters. Each required property is
            // added to the new method as the same object, while a separate clone is added to this
            // object's Properties.
            ServiceObjectMethod newSOMethod = new ServiceObjectMethod();
            newSOMethod.Name = serviceObjectMethod.Name;
            newSOMethod.Type = serviceObjectMethod.Type;
            newSOMethod.Metadata = serviceObjectMethod.Metadata.Clone<MetaDataDefinition>();

            foreach (ServiceObjectProperty property in serviceObjectMethod.Validation.RequiredProperties)
            {
                newSOMethod.Validation.RequiredProperties.Add(property);
                // The clone, not the original, is what joins this object's Properties, so the two
                // collections hold different instances for the same property.
                ServiceObjectProperty property2 = (ServiceObjectProperty)property.Clone();
                this.Properties.Add(property2);
            }

            foreach (ServiceObjectMethodParameter parameter in serviceObjectMethod.Parameters)
            {
                ServiceObjectMethodParameter param = parameter.Clone<ServiceObjectMethodParameter>();
                newSOMethod.Parameters.Add(param);
            }

            this.Methods.Add(newSOMethod);
        }
        #endregion internal methods


        /// <summary>
        /// Fails if the names differ; each property of this object must match some server property
        /// on both name and type, and this object's first method must match a server method by name
        /// and pass its own least-fit check.
        /// </summary>
        internal bool CompareLeastFit(ServiceObject serviceObject, ImportExceptionData exceptionData)
        {
            if (this.Name != serviceObject.Name)
            {
                exceptionData.Item = global::SourceCode.SmartObjects.Authoring.Properties.Resources.InfoServiceObject;
                exceptionData.Description = global::SourceCode.SmartObjects.Authoring.Properties.Resources.descMatchNotFound;
                exceptionData.Reason = global::SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSvcObjectNamesNoMatch;

                return false;
            }

            bool isValid = true;

            #region check Service Object properties
            // For example, local properties A:text and B:number against a server with only A:text:
            // A matches, B finds no server property with that name and type, and the method
            // returns false with B named in the reason.
            foreach (ServiceObjectProperty xmlProperty in this.Properties)
            {
                // A property with no matching server property ends the check with false.
                if (!isValid)	// if valid is not true. return false..
                {
                    return false;
                }

                // Reset for each local property. The inner loop sets it to true at the first
                // server property whose name and type are both equal, then stops.
                isValid = false;
                foreach (ServiceObjectProperty serverProperty in serviceObject.Properties)
                {
                    if (xmlProperty.Name == serverProperty.Name && xmlProperty.Type == serverProperty.Type)
                    {
                        isValid = true;
                        break;
                    }
                    else
                    {
                        exceptionData.Item = global::SourceCode.SmartObjects.Authoring.Properties.Resources.InfoServiceObjectProperty;
                        exceptionData.Description = global::SourceCode.SmartObjects.Authoring.Properties.Resources.descMatchNotFound;
                        exceptionData.Reason = string.Format(global::SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSvcObjPropNameNoMatch, xmlProperty.Name);

                        isValid = false;
                    }
                }

                // Records the reason for the local property that found no match before returning
                // false.
                if (!isValid)
                {
                    exceptionData.Item = global::SourceCode.SmartObjects.Authoring.Properties.Resources.InfoServiceObjectProperty;
                    exceptionData.Description = global::SourceCode.SmartObjects.Authoring.Properties.Resources.descMatchNotFound;
                    exceptionData.Reason = string.Format(global::SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSvcObjPropNameNoMatch, xmlProperty.Name);

                    return false;
                }
            }
            #endregion
            // Compares the first method of this object; with no methods there is nothing to check.
            ServiceObjectMethod xmlMethod = this.Methods.Count > 0 ? this.Methods[0] : null;
            // Starts as true only when xmlMethod is null. Otherwise it becomes true only through a
            // server method with the same name that passes the method's own check.
            bool methodFound = (xmlMethod == null);
            //check methods
            foreach (ServiceObjectMethod serverMethod in serviceObject.Methods)
            {
                // Only the first local method is compared. A server method with the same name must
                // pass that method's CompareLeastFit, and if it fails, false is returned with the
                // details that check wrote.
                if (xmlMethod != null && xmlMethod.Name == serverMethod.Name)
                {
                    if (!xmlMethod.CompareLeastFit(serverMethod, exceptionData))
                    {
                        return false;
                    }
                    else
                    {
                        methodFound = true;
                        break;
                    }
                }
                else
                {
                    // Server methods with other names are passed over while searching for a match.
                    continue;
                }
            }
            // False when the name of the first local method matches no server method.
            return methodFound;
        }

        /// <summary>
        /// Returns a new child object for each of the four type names this object owns:
        /// ServiceObjectProperty, ServiceObjectMethod, XmlServiceObjectProperty and
        /// AssociationDefinition. Any other name goes to the base.
        /// </summary>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            if (name == "ServiceObjectProperty")
            {
                return new ServiceObjectProperty();
            }
            else if (name == "ServiceObjectMethod")
            {
                return new ServiceObjectMethod();
            }
            else if (name == "XmlServiceObjectProperty")
            {
                return new XmlServiceObjectProperty();
            }
            else if (name == "AssociationDefinition")
            {
                return new AssociationDefinition();
            }

            return base.CreateNonPublicInstance(name);
        }

        #region XML Serialization

        /// <summary>
        /// Loads Properties before Methods, and ResetMethodReferences runs last. That order lets
        /// each method's stored property names be matched against properties that are already
        /// present.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("ServiceObjectType"))
                this.ServiceObjectType = content.GetPropertyAsString("ServiceObjectType");

            if (content.HasProperty("Inconsistent"))
                this.Inconsistent = content.GetPropertyAsBoolean("Inconsistent");

            if (content.HasProperty("Metadata"))
                content.GetPropertyAsPersistableObject("Metadata", this.Metadata);

            if (content.HasProperty("Version"))
                this.Version = content.GetPropertyAsString("Version");

            if (content.HasProperty("Properties"))
                content.GetListProperty("Properties", this.Properties);

            if (content.HasProperty("Methods"))
                content.GetListProperty("Methods", this.Methods);

            if (content.HasProperty("Associations"))
            {
                content.GetListProperty("Associations", this.Associations);
                // Each loaded association is recorded in AllAssociations, and those marked Delete
                // are then removed from the visible list. The loop runs over a ToArray copy so
                // that removing items does not disturb it. For example, three loaded associations
                // with one marked Delete leave three in AllAssociations and two in Associations.
                foreach (AssociationDefinition definition in this.Associations.ToArray())
                {
                    this.Associations.AllAssociations.Add(definition);
                    if (definition.Delete)
                        this.Associations.Remove(definition);
                }
            }


            if (content.HasProperty("IsPopulated"))
            {
                this.IsPopulated = content.GetPropertyAsBoolean("IsPopulated");
            }

            // A stored false is overridden to true when any method or property was loaded, because
            // CheckIsPopulated only ever sets the flag.
            this.CheckIsPopulated();

            // Runs after Properties and Methods are both loaded. Before this point, each method
            // holds only property names.
            this.ResetMethodReferences();

            base.SetModified(false);
        }

        /// <summary>
        /// Sets the field directly, with no change notification, and never clears it.
        /// </summary>
        private void CheckIsPopulated()
        {
            if (this.Methods.Count > 0 || this.Properties.Count > 0)
            {
                this._isPopulated = true;
            }
        }

        /// <summary>
        /// ServiceObjectType is written even when it is empty; the other values are written only
        /// when present. The modified flag is cleared after saving.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("ServiceObjectType", this.ServiceObjectType);

            if (this._metadata != null)
                content.SetProperty("Metadata", this._metadata);

            // Writes the stored field, not the value the Inconsistent getter computes.
            if (this._inConsistent)
                content.SetProperty("Inconsistent", this._inConsistent);

            if (this._properties != null && this._properties.Count > 0)
                content.SetListProperty("Properties", this._properties);

            if (this._methods != null && this._methods.Count > 0)
                content.SetListProperty("Methods", this._methods);

            // Saved from AllAssociations, so associations marked Delete are written too, and
            // OnLoad can rebuild both the full list and the visible list.
            if (this._associations != null && this._associations.AllAssociations.Count > 0)
                content.SetListProperty("Associations", this._associations.AllAssociations);

            if (!string.IsNullOrEmpty(this._version))
                content.SetProperty("Version", this._version);


            // The flag is recomputed before saving and written only when true. A missing
            // IsPopulated on load therefore leaves it false unless properties or methods exist.
            this.CheckIsPopulated();
            if (_isPopulated)
            {
                content.SetProperty("IsPopulated", this._isPopulated);
            }

            base.SetModified(false);
        }


        /// <summary>
        /// For each method, resolves the persisted names of its required, input and return
        /// properties by name against this object's Properties. Names with no match are dropped.
        /// </summary>
        private void ResetMethodReferences()
        {
            foreach (ServiceObjectMethod method in this.Methods)
            {
                foreach (string property in method.Validation.PropNames)
                {
                    int i = this.Properties.GetIndexByName(property);
                    if (i != -1)
                        method.Validation.RequiredProperties.Add(this.Properties[i]);
                }
                foreach (string property in method.InPropNames)
                {
                    int i = this.Properties.GetIndexByName(property);
                    if (i != -1)
                        method.InputProperties.Add(this.Properties[i]);
                }
                foreach (string property in method.RetPropNames)
                {
                    int i = this.Properties.GetIndexByName(property);
                    if (i != -1)
                        method.ReturnProperties.Add(this.Properties[i]);
                }
            }
        }

        /// <summary>
        /// Reads the attributes first, then the children in a fixed order: metadata, properties,
        /// methods, and associations only when an associations element follows.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("object"))
            {
                this.Name = reader.GetAttribute("name");
                // XmlReader.GetAttribute returns null for a missing attribute, so Version becomes
                // null rather than empty when the attribute is absent.
                this.Version = reader.GetAttribute("version");
                this.ServiceObjectType = reader.GetAttribute("type");
                if (reader.GetAttribute("inconsistent") != null)
                    this.Inconsistent = System.Convert.ToBoolean(reader.GetAttribute("inconsistent"));

                base.ReadXmlAttributes(reader);

                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("object");

                    this.Metadata.ReadXml(reader);

                    this.Properties.ReadXml(reader);
                    this.Methods.ReadXml(reader);
                    if (reader.IsStartElement("associations"))
                        this.Associations.ReadXml(reader);

                    // Marks the object populated when the children just read produced any property
                    // or method.
                    this.CheckIsPopulated();

                    reader.ReadEndElement();
                }
                else
                {
                    // empty element
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// The name, type, version and inconsistent attributes match what ReadXml reads, and active
        /// comes from IsEventsEnabled. Inconsistent is written only when the computed value is
        /// true. Metadata and properties are written even when empty; methods and associations only
        /// when they have items.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("object");
            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString("type", this.ServiceObjectType);
            writer.WriteAttributeString("active", this.IsEventsEnabled.ToString().ToLowerInvariant());
            writer.WriteAttributeString("version", this.Version);
            if (this.Inconsistent)
                writer.WriteAttributeString("inconsistent", this.Inconsistent.ToString().ToLowerInvariant());
            base.WriteXmlAttributes(writer);

            this.Metadata.WriteXml(writer);

            this.Properties.WriteXml(writer);
            if (this.Methods.Count > 0)
                this.Methods.WriteXml(writer);
            if (this._associations != null && this._associations.Count > 0)
                this.Associations.WriteXml(writer);
            writer.WriteEndElement();
        }
        #endregion XML Serialization
    }

    /// <summary>
    /// Read-only to outside callers, with internal Add, Remove and index lookup. Both indexers
    /// raise ServiceObjectNotPopulated for an item that is not populated before returning it.
    /// </summary>
    public class ServiceObjectCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<PersistableContainerObjectXmlTextSerializable, ServiceObject>
    {
        #region constructor declarations
        internal ServiceObjectCollection(PersistableContainerObjectXmlTextSerializable parentObject)
            : base(parentObject)
        {
        }

        ServiceObjectCollection() : base(null) { }

        #endregion constructor declarations

        #region property indexer declarations
        public override ServiceObject this[int index]
        {
            get
            {
                // A handler attached to the item can fill it during Populate, so the caller
                // receives the object after that chance.
                ServiceObject so = base[index];
                this.Populate(so);
                return so;
            }
        }

        public override ServiceObject this[string systemName]
        {
            get
            {
                ServiceObject so = base[systemName];
                this.Populate(so);
                return (base[systemName]);
            }
        }
        #endregion property indexer declarations

        #region methodology

        internal int Add(ServiceObject serviceObject)
        {
            return base.Add(serviceObject);
        }

        internal void Remove(ServiceObject serviceObject)
        {
            base.Remove(serviceObject);
        }

        internal int GetItemIndex(string systemName)
        {
            return base.GetItemIndexByName(systemName);
        }

        /// <summary>
        /// Raises the event only when IsPopulated is false. With no subscribers, the object is
        /// returned unchanged.
        /// </summary>
        private void Populate(ServiceObject serviceObject)
        {
            if (!serviceObject.IsPopulated)
            {
                serviceObject.RaiseServiceObjectNotPopulated();
            }
        }
        #endregion methodology

        #region serialization

        public override void ReadXml(XmlTextReader reader)
        {
            this.ReadCollection("objects", "object", reader);
        }

        /// <summary>
        /// Reads a collection from xml
        /// </summary>
        /// <param name="colName"></param>
        /// <param name="itemName"></param>
        /// <param name="reader"></param>
        private void ReadCollection(string colName, string itemName, XmlTextReader reader)
        {
            // Reads a wrapper element of items. Each new ServiceObject is added to the collection
            // before its XML is read. An empty wrapper is skipped whole.
            if (reader.IsStartElement(colName))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();
                    if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                    {
                        while (reader.IsStartElement(itemName))
                        {
                            // Records the reader's position before each item is read. An item read
                            // that consumes nothing is detected and turned into an exception
                            // instead of an endless loop on the same element.
                            int oldLinePosIndex = reader.LinePosition;
                            int oldLineNumber = reader.LineNumber;

                            ServiceObject so = new ServiceObject();
                            this.Add(so);
                            so.ReadXml(reader);

                            if (oldLinePosIndex == reader.LinePosition && oldLineNumber == reader.LineNumber)
                            {
                                throw new Exception(string.Format("Error intenal loop: {0}", this.GetItemType().ToString()));
                            }
                        }
                    }
                    else
                    {
                        // skip empty element on purpose!
                        reader.Skip();
                    }

                    // read </collection>
                    reader.ReadEndElement();
                }
                else
                {
                    // empty element
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Iterates InnerList directly rather than through the indexers, so writing raises no
        /// ServiceObjectNotPopulated events.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("objects");
            foreach (ServiceObject item in this.InnerList)
            {
                item.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion serialization
    }
}
