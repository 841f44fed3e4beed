namespace SourceCode.SmartObjects.Authoring
{
    #region Namespaces

    using System;
    using System.Xml;
    using SourceCode.Framework;

    #endregion

    /// <summary>
    /// Service object method parameter class derived from the 
    /// <cref see="PersistableContainerObjectXmlTextSerializable"/> class. This class defines the service object method 
    /// parameter structure.
    /// </summary>  
    public class ServiceObjectMethodParameter : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        #region Private Variables

        private string _servicePropertyType;
        private bool _hasMapping;
        private bool _inConsistent;
        private Mapping _map;
        private PropertyDefinitionType _type;
        private MetaDataDefinition _metadata;
        /// <summary>
        /// Parameters default to required; only false is saved, and on load a missing or unparsable
        /// value keeps the default.
        /// </summary>
        private bool _isRequired = true;
        #endregion

        #region Internal Constructor

        /// <summary>
        /// Initializes a new default instance of the <see cref="ServiceObjectMethodParameter"/> class using reference to the
        /// creator method implementation.
        /// </summary> 
        internal ServiceObjectMethodParameter()
        {
            IsPublicCreatable = false;
            _servicePropertyType = string.Empty;
            // Text is the default type, matching the default the parameter collection uses when
            // sotype is missing.
            _type = PropertyDefinitionType.Text;
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Releases the unmanaged resources used by the <cref see="SourceCode.Framework.PersistableObject"/> and optionally releases the managed resources
        /// </summary>        
        /// <param name="disposing">The disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                if (_metadata != null)
                    _metadata.Dispose();

                if (_map != null)
                    _map.Dispose();
            }

            _metadata = null;
            _map = null;
            _servicePropertyType = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the type of the service property.
        /// </summary>
        /// <value>The PropertyDefinitionType type of the service property.</value>
        public PropertyDefinitionType Type
        {
            get { return _type; }
            internal set { OnNotifyPropertyChanged("Type", ref _type, value); }
        }

        /// <summary>
        /// Gets the Service Property Type.
        /// </summary>
        /// <value>The type of the service  property as <see cref="string"/>.</value>
        public string ServicePropertyType
        {
            get { return _servicePropertyType; }
            internal set { OnNotifyPropertyChanged("ServicePropertyType", ref _servicePropertyType, value); }
        }

        /// <summary>
        /// Gets a value whether the service object method parameter is inconsistent.
        /// </summary>
        /// <value>
        /// <see cref="System.Boolean"/>.True if the parameter has no display name else returns false.
        /// </value>
        public bool Inconsistent
        {
            get
            {
                // Only DisplayName is checked; a value set through the setter is saved but does
                // not affect this result.
                if (string.IsNullOrEmpty(DisplayName))
                    return true;

                return false;
            }

            set { OnNotifyPropertyChanged("Inconsistent", ref _inConsistent, value); }
        }

        /// <summary>
        /// Gets Meta Data Properties.
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get { return _metadata ?? (_metadata = new MetaDataDefinition(this)); }
            internal set { OnNotifyPropertyChanged("Metadata", ref _metadata, value); }
        }

        /// <summary>
        /// Get and sets the mapping for this parameter on the service object.
        /// </summary>
        public Mapping Map
        {
            get
            {
                // The getter always creates a Mapping, so Map is never null when read, even right
                // after ClearMapping sets it to null.
                if (_map == null)
                    _map = new Mapping(this);
                return _map;
            }
            set
            {
                // HasMapping follows whether the value set is null, not whether the mapping has a
                // name.
                OnNotifyPropertyChanged("Map", ref _map, value);
                if (value == null)
                {
                    HasMapping = false;
                    return;
                }
                HasMapping = true;
            }
        }

        /// <summary>
        /// Gets the service object which the property belongs to.
        /// </summary>
        /// <value>Type<see cref="ServiceObjectMethod"/>.</value>
        public ServiceObjectMethod ServiceObjectMethod
        {
            get { return Container as ServiceObjectMethod; }
        }

        /// <summary>
        /// Gets whether the parameter is required or not
        /// </summary>
        /// <value>Boolean</value>
        public bool IsRequired
        {
            get { return _isRequired; }
            internal set { OnNotifyPropertyChanged("IsRequired", ref _isRequired, value); }
        }

        /// <summary>
        /// Gets whether the service object method parameter has a mapping.
        /// </summary>
        /// <value><see cref="System.Boolean"/>.</value>
        internal bool HasMapping
        {
            get { return _hasMapping; }
            set { OnNotifyPropertyChanged("HasMapping", ref _hasMapping, value); }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets a list of contained sibling class.
        /// </summary>
        /// <value>
        /// <cref see="ServiceObjectMethodParameterCollection"/>.
        /// </value>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                if (ServiceObjectMethod != null)
                    return ServiceObjectMethod.Parameters;

                return null;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clears the mapping for this parameter.
        /// </summary>
        public virtual void ClearMapping()
        {
            Map = null;
            HasMapping = false;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Used to load the object from the binder.
        /// </summary>
        /// <param name="content">The container with the properties that should be loaded.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Type"))
                Type = (PropertyDefinitionType)content.GetPropertyAsEnum("Type", typeof(PropertyDefinitionType));

            if (content.HasProperty("ServicePropertyType"))
                ServicePropertyType = content.GetPropertyAsString("ServicePropertyType");

            if (content.HasProperty("Inconsistent"))
                Inconsistent = content.GetPropertyAsBoolean("Inconsistent");

            if (content.HasProperty("IsRequired"))
                IsRequired = content.GetPropertyAsBoolean("IsRequired");

            if (content.HasProperty("Metadata"))
                content.GetPropertyAsPersistableObject("Metadata", Metadata);

            // HasMapping is loaded before Map; GetPropertyAsPersistableObject fills the Mapping
            // object in place and does not go through the Map setter, so the saved flag is kept.
            if (content.HasProperty("HasMapping"))
                HasMapping = content.GetPropertyAsBoolean("HasMapping");

            if (content.HasProperty("Map"))
                content.GetPropertyAsPersistableObject("Map", Map);

            base.SetModified(false);
        }

        /// <summary>
        /// Saves the content  to the binder specified.
        /// </summary>
        /// <param name="content">The container with the properties to be saved.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("Type", _type);
            if (!string.IsNullOrEmpty(_servicePropertyType))
                content.SetProperty("ServicePropertyType", _servicePropertyType);

            if (_inConsistent)
                content.SetProperty("Inconsistent", _inConsistent);

            if (!_isRequired)
                content.SetProperty("IsRequired", _isRequired);

            if (_metadata != null)
                content.SetProperty("Metadata", _metadata);

            if (_hasMapping)
                content.SetProperty("HasMapping", _hasMapping);

            if (_map != null)
                content.SetProperty("Map", _map);

            base.SetModified(false);
        }

        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            if (name == "Mapping")
                return new Mapping();

            return base.CreateNonPublicInstance(name);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Used to load the object from an XmlReader.
        /// </summary>
        /// <param name="reader">The XmlTextReader with correct element position to load the data from.</param>
        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("parameter"))
            {
                Name = reader.GetAttribute("name");
                // A missing sotype keeps the Text default set in the constructor.
                if (reader.GetAttribute("sotype") != null)
                    Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true);

                ServicePropertyType = reader.GetAttribute("type");

                if (reader.GetAttribute("inconsistent") != null)
                    Inconsistent = Convert.ToBoolean(reader.GetAttribute("inconsistent"));

                bool isRequired;
                // TryParse leaves the default of true when the attribute is missing or not a
                // boolean.
                if (Boolean.TryParse(reader.GetAttribute("isrequired"), out isRequired))
                    IsRequired = isRequired;

                base.ReadXmlAttributes(reader);
                reader.ReadStartElement("parameter");
                Metadata.ReadXml(reader);

                // The wrapped <mappings> form sets HasMapping only when the loaded mapping has a
                // name; the bare <mapping> form below loads the map but leaves HasMapping as it
                // is.
                if (reader.IsStartElement("mappings"))
                {
                    reader.ReadStartElement("mappings");

                    Map.ReadXml(reader);
                    if (!string.IsNullOrEmpty(Map.Name))
                        HasMapping = true;

                    reader.ReadEndElement();
                }

                if (reader.IsStartElement("mapping"))
                {
                    Map.ReadXml(reader);
                }

                reader.ReadEndElement();

            }
        }

        /// <summary>
        /// Used to save the object as an xml.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("parameter");
            writer.WriteAttributeString("name", Name);

            writer.WriteAttributeString("type", ServicePropertyType);

            writer.WriteAttributeString("sotype", Type.ToString().ToLowerInvariant());

            if (Inconsistent)
                writer.WriteAttributeString("inconsistent", Inconsistent.ToString().ToLowerInvariant());

            if (!IsRequired)
                writer.WriteAttributeString("isrequired", "false");

            base.WriteXmlAttributes(writer);

            Metadata.WriteXml(writer);

            // Map is never null here because the getter creates it; the name check is what leaves
            // an unnamed mapping out of the output.
            if (Map != null && !string.IsNullOrEmpty(Map.Name))
            {
                writer.WriteStartElement("mappings");
                Map.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
