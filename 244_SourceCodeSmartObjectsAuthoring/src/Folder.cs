namespace SourceCode.SmartObjects.Authoring
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using SourceCode.Framework;
    using System.Xml;
    using System.Xml.XPath;
    using SourceCode.Xml;
    using System.Text;

    /// <summary>
    /// Authoring Object for SmartObject UI Category Folder
    /// </summary>
    public partial class Folder : PersistableContainerObjectXmlTextSerializable, IMetadata, IComparable
    {
        #region Constructors

        /// <summary>
        /// Internal, and not publicly creatable, so folders are built only by this library, for
        /// example through CreateNonPublicInstance.
        /// </summary>
        internal Folder()
        {
            this.IsPublicCreatable = false;
        }

        #endregion Constructors

        #region Fileds
        private MetaDataDefinition _metadata;
        /// <summary>
        /// Holds shared references to ServiceObjects that belong to the ServiceInstance, not copies
        /// of them.
        /// </summary>
        private List<ServiceObject> _serviceObjects;
        /// <summary>
        /// Names read during a load, kept so references can be resolved later by ResetObjRefs once
        /// the service objects exist.
        /// </summary>
        private List<string> _objectNames;
        private FolderCollection _folders;
        #endregion  Fileds

        #region Properties

        /// <summary>
        /// Gets the <see cref="MetaDataDefinition"/> of the property.
        /// Contains the Display, Description and Image properties.
        /// <seealso cref="SourceCode.SmartObjects.Authoring.MetaDataDefinition"/>.
        /// </summary>
        /// <value>The meta data.</value>
        public MetaDataDefinition Metadata
        {
            get
            {
                if(this._metadata == null)
                    this._metadata = new MetaDataDefinition(this);

                return this._metadata;
            }
            internal set
            {
                this.OnNotifyPropertyChanged<MetaDataDefinition>("Metadata", ref this._metadata, value);
            }
        }


        /// <summary>
        /// Gets the Reference Smart Objects used by ReadSO/ListSO to populate data
        /// <seealso cref="SourceCode.SmartObjects.Authoring.ServiceObject"/>
        /// </summary>
        /// <value>The reference service objects.</value>
        public List<ServiceObject> ServiceObjects
        {
            get
            {
                if(this._serviceObjects == null)
                    this._serviceObjects = new List<ServiceObject>();
                return this._serviceObjects;
            }
            internal set
            {
                this.OnNotifyPropertyChanged<List<ServiceObject>>("ServiceObjects", ref this._serviceObjects, value);
            }
        }

        /// <summary>
        /// Gets the sub folders <see cref="FolderCollection"/>
        /// </summary>
        /// <value>The folders.</value>
        public FolderCollection Folders
        {
            get
            {
                if(this._folders == null) this._folders = new FolderCollection(this);
                return this._folders;
            }
            internal set
            {
                this.OnNotifyPropertyChanged<FolderCollection>("Folders", ref this._folders, value);
            }
        }

        /// <summary>
        /// Gets the parent ServiceInstance from Container
        /// <seealso cref="SourceCode.SmartObjects.Authoring.ServiceInstance"/>
        /// </summary>
        /// <value>The service instance.</value>
        public ServiceInstance ServiceInstance
        {
            get
            {
                // Walks up nested folders until it reaches a ServiceInstance container. It gives
                // null when the chain ends at anything else.
                Folder serviceFolder = this.Container as Folder;

                if(serviceFolder == null)
                    return this.Container as ServiceInstance;

                while(serviceFolder != null)
                {
                    if(serviceFolder.Container is Folder)
                        serviceFolder = (Folder)serviceFolder.Container;
                    else if(serviceFolder.Container is ServiceInstance)
                        return serviceFolder.Container as ServiceInstance;
                    else
                        break;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the parent folder from container
        /// <seealso cref="SourceCode.SmartObjects.Authoring.Folder"/>
        /// </summary>
        /// <value>The parent folder.</value>
        public Folder ParentFolder
        {
            get { return this.Container as Folder; }
        }
        #endregion

        #region Internal Properties
        /// <summary>
        /// Gets the <see cref="List&lt;string&gt;"/> of SO Names which were persisted.
        /// </summary>
        /// <value>The names of the object.</value> 
        internal List<string> ObjectNames
        {
            get
            {
                if(this._objectNames == null)
                    this._objectNames = new List<string>();
                return this._objectNames;
            }
            set
            {
                this.OnNotifyPropertyChanged<List<string>>("ObjectNames", ref this._objectNames, value);
            }
        }
        #endregion Internal Proeprties

        #region Protected Members

        /// <summary>
        /// Gets the contained list.
        /// <seealso cref="PersistableContainerObjectXmlTextSerializable.ContainedList"/>
        /// </summary>
        /// <value>The contained list.</value>
        protected override IEnumerable ContainedList
        {
            get
            {
                // A folder that reaches a ServiceInstance reports the instance's top-level
                // Folders, even when it is nested, and falls back to its parent's Folders only
                // when no instance is found.
                if(this.ServiceInstance != null)
                    return this.ServiceInstance.Folders;
                else
                    if(this.ParentFolder != null)
                        return this.ParentFolder.Folders;
                    else
                        return null;
            }
        }


        /// <summary>
        /// Called after all folders are loaded to resolve Smart Object references.
        /// </summary>
        internal void ResetObjRefs(ServiceInstance serviceInstance)
        {
            // Names with no matching service object are skipped silently. Calling this again
            // appends the same references again, because ServiceObjects is not cleared first.
            foreach(string item in this.ObjectNames)
            {
                int index = serviceInstance.ServiceObjects.GetItemIndex(item);
                if(index != -1)
                    ServiceObjects.Add(serviceInstance.ServiceObjects[index]);
            }
            // Recursion resolves the whole subtree with the same instance.
            foreach(Folder folder in this.Folders)
                folder.ResetObjRefs(serviceInstance);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if(content.HasProperty("Metadata"))
                content.GetPropertyAsPersistableObject("Metadata", Metadata);
            // ObjectNames is stored as a small XML string, not as a list, and is parsed back into
            // names only here.
            if(content.HasProperty("ObjectNames"))
                this.SetReferenceNames(content.GetPropertyAsString("ObjectNames"), "ObjectNames");
            if(content.HasProperty("Folders"))
                content.GetListProperty("Folders", this.Folders);
            this.SetModified(false);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if(this._metadata != null)
            {
                content.SetProperty("Metadata", this._metadata);
            }
            // The XML is built from ServiceObjects; recorded ObjectNames alone also cause the
            // property to be written.
            if((this._objectNames != null && this._objectNames.Count > 0) || (this._serviceObjects != null && this._serviceObjects.Count > 0))
                content.SetProperty("ObjectNames", this.GetReferencetNames("ObjectNames"));
            if(this._folders != null && this._folders.Count > 0)
                content.SetListProperty("Folders", this._folders);
            this.SetModified(false);
        }

        /// <summary>
        /// <seealso cref="PersistableObject.CreateNonPublicInstance(string)"/>
        /// </summary>
        /// <param name="name">The name of the property to be created.</param>
        /// <returns>A <see cref="PersistableObject"/> instance.</returns>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            // The store asks for nested types by name; both types have internal constructors, so
            // the base class cannot create them.
            if(name == "ServiceObject")
                return new ServiceObject();
            else
                if(name == "Folder")
                    return new Folder();
            return base.CreateNonPublicInstance(name);
        }
        #endregion Public

        #region Folder Members

        /// <summary>
        /// Sets the reference names into List<string> names (read during Load)
        /// </summary>
        /// <param name="xml">Location Xml String</param>
        /// <param name="name">Key Name: ObjectNames</param>
        private void SetReferenceNames(string xml, string name)
        {
            // Any name other than "ObjectNames", or empty XML, adds nothing. A well-formed
            // fragment looks like <objectnames><object name="A"/></objectnames> and gives the name
            // "A".
            if(name == "ObjectNames" && !string.IsNullOrEmpty(xml))
            {
                using(XmlReader xmlReader = XmlExtensions.CreateXmlReader(xml, true))
                {
                    XPathDocument doc = new XPathDocument(xmlReader);
                    foreach(XPathNavigator node in doc.CreateNavigator().Select("objectnames/object"))
                    {
                        this.ObjectNames.Add(node.GetAttribute("name", string.Empty));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the reference names in form of Xml string for persisting (Read during Save)
        /// </summary>
        /// <param name="name">Key Name: ObjectNames</param>
        /// <returns>string</returns>
        private string GetReferencetNames(string name)
        {
            StringBuilder sb = new StringBuilder();
            if(name == "ObjectNames")
            {
                // An empty result string, rather than an empty element, stands for no references.
                // Names are appended without XML escaping.
                if(this.ServiceObjects.Count > 0)
                {
                    sb.Append("<objectnames>");
                    foreach(ServiceObject item in this.ServiceObjects)
                    {
                        sb.Append("<object name=\"");
                        sb.Append(item.Name);
                        sb.Append("\"/>");
                    }
                    sb.Append("</objectnames>");
                }
                else
                    return string.Empty;
            }
            return sb.ToString();
        }

        #endregion Folder Members

        #region PersistableObjectXmlTextSerializable members

        public override void ReadXml(XmlTextReader reader)
        {
            if(reader.IsStartElement("folder"))
            {
                if(!reader.IsEmptyElement)
                {
                    this.Name = reader.GetAttribute("name");
                    // The name attribute must be read before ReadStartElement moves past the
                    // element.
                    reader.ReadStartElement("folder");
                    // This just read into Metadata Instance
                    this.Metadata.ReadXml(reader);

                    if(reader.IsStartElement("objects"))
                    {
                        if(!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("objects");
                            while(reader.IsStartElement("object"))
                            {
                                ServiceObject so = new ServiceObject();
                                string soName = reader.GetAttribute("name");
                                // Lookup needs a non-null ServiceInstance, so the folder must
                                // already be attached to its container when this runs.
                                int itemIndex = this.ServiceInstance.ServiceObjects.GetItemIndex(soName);
                                if(itemIndex != -1)
                                {
                                    ServiceObjects.Add(this.ServiceInstance.ServiceObjects[itemIndex]);
                                    // A matched name is added here and again just below, so every
                                    // resolved object appears twice in ObjectNames.
                                    this.ObjectNames.Add(soName);
                                }
                                this.ObjectNames.Add(soName);
                                // Skip moves past the whole object element, including any child
                                // content written by ServiceObject.WriteXml.
                                reader.Skip();
                            }
                            reader.ReadEndElement();
                        }
                        else
                            reader.Skip();
                    }
                    // Objects are expected before folders here, matching the order WriteXml uses,
                    // so the order of the two blocks matters on read.
                    if(reader.IsStartElement("folders"))
                    {
                        if(!reader.IsEmptyElement)
                            this.Folders.ReadXml(reader);
                        else
                            reader.Skip();
                    }
                    reader.ReadEndElement();

                }
                else
                    reader.Skip();
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("folder");
            writer.WriteAttributeString("name", this.Name);
            this.Metadata.WriteXml(writer);

            // Empty collections are left out entirely; ReadXml also accepts them as missing or
            // empty elements.
            if(ServiceObjects.Count > 0)
            {
                writer.WriteStartElement("objects");
                foreach(ServiceObject item in this.ServiceObjects)
                {
                    item.WriteXml(writer);
                }
                writer.WriteEndElement();
            }
            if(this.Folders.Count > 0)
                this.Folders.WriteXml(writer);

            writer.WriteEndElement();
        }
        #endregion PersistableObjectXmlTextSerializable members

        #region Protected Methods (Dispose)
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if(this.IsDisposed)
                return;
            //if disposing true release both managed and unmanaged resources
            if(disposing)
            {
                if(this._metadata != null)
                    this._metadata.Dispose();
                if(this._folders != null)
                    this._folders.Dispose();
                if(this._serviceObjects != null)
                {
                    // Only the references are released; the service objects stay owned by
                    // ServiceInstance.ServiceObjects, which disposes them.
                    this._serviceObjects.Clear();
                }
                if(this._objectNames != null)
                    this._objectNames.Clear();
            }
            this._metadata = null;
            this._folders = null;
            this._serviceObjects = null;
            this._objectNames = null;

            base.Dispose(disposing);
        }
        #endregion  Protected Methods
    }
}
