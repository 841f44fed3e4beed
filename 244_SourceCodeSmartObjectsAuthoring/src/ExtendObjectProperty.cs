namespace SourceCode.SmartObjects.Authoring
{
    using System;
    using System.Collections;
    using SourceCode.Framework;
    using System.Xml;

    /// <summary>
    /// Define a SmartObjectProperty.
    /// <seealso cref="SourceCode.SmartObjects.Authoring.ExtendObject"/>
    /// </summary>
    public class ExtendObjectProperty : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        #region Fileds

        /// <summary>
        /// Holds the raw service-side type name, written as the "type" attribute; it starts empty,
        /// so a new property writes type="".
        /// </summary>
        private string _servicePropertyType;
        private PropertyDefinitionType _type;
        private MetaDataDefinition _metadata;
        private ExtendPropertyType _extendType;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendObjectProperty"/> class.
        /// </summary>
        public ExtendObjectProperty()
        {
            this._servicePropertyType = string.Empty;
            this._type = PropertyDefinitionType.Text;
            // New properties start as Text with Default extension until
            // UpdatePropertyWithSmartProperty or a load sets them.
            this._extendType = ExtendPropertyType.Default;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the Property type.
        /// <seealso cref="PropertyDefinitionType"/> for more detail.
        /// </summary>
        public PropertyDefinitionType Type
        {
            get { return this._type; }
            set { this.OnNotifyPropertyChanged<PropertyDefinitionType>("Type", ref this._type, value); }
        }

        /// <summary>
        /// Gets the parent property type for working with xsd:union and xsd:extension.
        /// </summary>
        /// <value>The parent property type.</value>
        public string ServicePropertyType
        {
            get { return this._servicePropertyType; }
            internal set { this.OnNotifyPropertyChanged<string>("ServicePropertyType", ref this._servicePropertyType, value); }
        }

        /// <summary>
        /// Gets the <see cref="MetaDataDefinition"/> of the property.
        /// Contains the Display, Description and Image properties.
        /// <seealso cref="SourceCode.SmartObjects.Authoring.MetaDataDefinition"/>.
        /// </summary>
        /// <value>The meta data.</value>
        public MetaDataDefinition Metadata
        {
            // Metadata is created lazily on first read, so reading it always gives a non-null
            // instance owned by this property.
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
        /// Gets or sets the <see cref="ExtendPropertyType"/> for the property to be extended.
        /// </summary>
        /// <value>The extend type.</value>
        public ExtendPropertyType ExtendType
        {
            get { return this._extendType; }
            set { this.OnNotifyPropertyChanged<ExtendPropertyType>("ExtendType", ref this._extendType, value); }
        }

        /// <summary>
        /// Gets the owning <see cref="ExtendObject"/> Definition specified in Container
        /// </summary>
        /// <value>The smart object.</value>
        public ExtendObject ExtendObject
        {
            get { return this.Container as ExtendObject; }
        }

        #endregion Properties

        #region Protected Members

        /// <summary>
        /// Gets the contained list.
        /// <seealso cref="PersistableContainerObjectXmlTextSerializable.ContainedList"/>
        /// </summary>
        /// <value>The contained list.</value>
        protected override IEnumerable ContainedList
        {
            // Returns null when the property has no ExtendObject container, so sibling lookups
            // through ContainedList find nothing.
            get
            {
                if(this.ExtendObject != null)
                    return this.ExtendObject.Properties;
                else
                    return null;
            }
        }

        #endregion Protected Members)

        #region Public Members

        /// <summary>
        /// Returns a deep copy of this instance.
        /// </summary>
        /// <returns></returns>
        public virtual PersistableObject Clone()
        {
            // The deep copy goes through a full save and load into a memory stream, so only state
            // written by OnSave reaches the copy and Container is not set on it.
            ExtendObjectProperty o = new ExtendObjectProperty();
            using(System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                SerializationInfoProvider sip = new SerializationInfoProvider();
                sip.Save(this, ms);
                // The stream must be rewound after Save, or Load would start reading at its end.
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                sip.Load(o, ms);
            }
            return o;
        }

        /// <summary>
        /// Updates the name, display name and categories from the SmartProperty
        /// </summary>
        /// <param name="smartProp">SmartProperty</param>
        internal void UpdatePropertyWithSmartProperty(SmartPropertyDefinition smartProp)
        {
            // Drops any "unique" service element left by an earlier update first, so repeated
            // updates never add it twice and only the AutoGuid non-unique branch restores it.
            if(this.Metadata.ServiceElements.ContainsName("unique"))
                this.Metadata.RemoveServiceElement(this.Metadata.ServiceElements["unique"]);
            this.Name = smartProp.Name;
            this.Metadata.DisplayName = smartProp.Metadata.DisplayName;
            this.Metadata.Description = smartProp.Metadata.Description;
            this.Type = smartProp.Type;
            // Mapping, all on the smart property: unique Autonumber or AutoGuid gives
            // UniqueIdAuto, other unique types give UniqueID, non-unique AutoGuid gives UniqueAuto
            // plus the "unique" element, and the rest give Default.
            if((smartProp.Type == PropertyDefinitionType.Autonumber && smartProp.IsUnique) || 
                (smartProp.Type == PropertyDefinitionType.AutoGuid && smartProp.IsUnique)
            )
            {
                this.ExtendType = ExtendPropertyType.UniqueIdAuto;
            }
            else if(smartProp.IsUnique && smartProp.Type != PropertyDefinitionType.Autonumber && smartProp.Type != PropertyDefinitionType.AutoGuid)
            {
                this.ExtendType = ExtendPropertyType.UniqueID;
            }
            else if(smartProp.Type == PropertyDefinitionType.AutoGuid && !smartProp.IsUnique)
            {
                this.ExtendType = ExtendPropertyType.UniqueAuto;
                this.Metadata.AddServiceElement("unique", "true");
            }
            else
                this.ExtendType = ExtendPropertyType.Default;
        }

        #endregion Public Members

        #region Persistable Object Members

        /// <summary>
        /// Loads the property values from the serialization content.
        /// <see cref="PersistableObjectXmlTextSerializable.OnLoad(ISerializationInfo)"/>
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Each value is read only when present, so a partial store keeps the constructor
            // defaults, such as Text and Default.
            if(content.HasProperty("Type"))
                this.Type = (PropertyDefinitionType)content.GetPropertyAsEnum("Type", typeof(PropertyDefinitionType));
            if(content.HasProperty("ServicePropertyType"))
                this.ServicePropertyType = content.GetPropertyAsString("ServicePropertyType");
            if(content.HasProperty("Metadata"))
                content.GetPropertyAsPersistableObject("Metadata", this.Metadata);
            if(content.HasProperty("ExtendType"))
                this.ExtendType = (ExtendPropertyType)content.GetPropertyAsEnum("ExtendType", typeof(ExtendPropertyType));
            // Setters above raise change notifications; clearing the flag afterwards means a fresh
            // load does not count as an unsaved edit.
            this.SetModified(false);
        }

        /// <summary>
        /// Saves the property values into the serialization content.
        /// <seealso cref="PersistableObjectXmlTextSerializable.OnSave(ISerializationInfo)"/>
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("Type", this._type);
            content.SetProperty("ServicePropertyType", this._servicePropertyType);
            content.SetProperty("ExtendType", this.ExtendType);
            // Metadata is saved only once it has been created, so reading it never adds a Metadata
            // entry to the store by itself.
            if(this._metadata != null)
            {
                content.SetProperty("Metadata", this._metadata);
            }
            this.SetModified(false);
        }
        #endregion Persistable Object Members

        #region PersistableObjectXmlTextSerializable members

        public override void ReadXml(XmlTextReader reader)
        {
            // Attributes must be read before ReadStartElement moves the reader off the element. An
            // empty element is skipped and leaves every value unchanged.
            if(reader.IsStartElement("propertydata"))
            {
                if(!reader.IsEmptyElement)
                {
                    this.Name = reader.GetAttribute("name");
                    // A missing sotype or extendtype attribute makes Enum.Parse throw; matching
                    // ignores case because WriteXml writes the names in lower case.
                    this.Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true);
                    this.ServicePropertyType = reader.GetAttribute("type");
                    this.ExtendType = (ExtendPropertyType)Enum.Parse(typeof(ExtendPropertyType), reader.GetAttribute("extendtype"), true);
                    reader.ReadStartElement("propertydata");
                    this.Metadata.ReadXml(reader);
                    // Any schema and xpaths children are consumed without being stored, so they
                    // are lost when this property is written back.
                    if(reader.IsStartElement("schema"))
                        reader.Skip();
                    if(reader.IsStartElement("xpaths"))
                        reader.Skip();
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("propertydata");
            writer.WriteAttributeString("name", this.Name);
            // Enum names are written in lower case; ReadXml parses them without regard to case.
            writer.WriteAttributeString("sotype", this.Type.ToString().ToLowerInvariant());
            writer.WriteAttributeString("type", this.ServicePropertyType);
            writer.WriteAttributeString("extendtype", this.ExtendType.ToString().ToLowerInvariant());
            this.Metadata.WriteXml(writer);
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
            // A second Dispose call returns here, so the metadata is released only once.
            if(this.IsDisposed)
                return;
            //if disposing true release both managed and unmanaged resources
            if(disposing)
            {
                if(this._metadata != null)
                    this._metadata.Dispose();
            }
            this._metadata = null;
            this._servicePropertyType = null;
            base.Dispose(disposing);
        }

        #endregion Protected Methods
    }
}
