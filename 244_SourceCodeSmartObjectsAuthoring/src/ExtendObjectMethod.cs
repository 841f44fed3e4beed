namespace SourceCode.SmartObjects.Authoring
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;
    using SourceCode.Framework;

    /// <summary>
    /// Defines a method being extended.
    /// </summary>
    [SuppressMessage("Microsoft.Names", "CA1716:IdentifiersShouldNotMatchKeywords", Justification = "OK")]
    [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "OK")]
    [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", Justification = "OK")]
    public class ExtendObjectMethod : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        #region Fields
        
        /// <summary>
        /// Flag whether method being extended has already been defined or not.
        /// </summary>
        private bool _isDefined = false;
        private MetaDataDefinition _metadata = null;
        /// <summary>
        /// A new method defaults to the create type until Type is set.
        /// </summary>
        private MethodDefinitionType _type = MethodDefinitionType.create;
        private MethodIndicatorCollection _indicators = null;

        #endregion

        internal ExtendObjectMethod()
        {
            // Created only by the owning ExtendObject or by CreateNonPublicInstance during load.
            IsPublicCreatable = false;
        }

        /// <summary>
        /// Releases the resources held by this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (_metadata != null)
                {
                    _metadata.Dispose();
                }

                if (_indicators != null)
                {
                    _indicators.Dispose();
                }
            }

            _metadata = null;
            _indicators = null;

            base.Dispose(disposing);
        }

        #region Public Properties

        /// <summary>
        /// Extend object method meta data.
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get
            {
                // The metadata is created on first access, so a MetaDataDefinition exists even for
                // methods that were never given one.
                return _metadata ?? (_metadata = new MetaDataDefinition(this));
            }

            internal set
            {
                OnNotifyPropertyChanged<MetaDataDefinition>("Metadata", ref _metadata, value);
            }
        }

        /// <summary>
        /// Defines the method type, i.e. a create method.
        /// </summary>
        public MethodDefinitionType Type
        {
            get
            {
                return _type;
            }

            internal set
            {
                OnNotifyPropertyChanged<MethodDefinitionType>("Type", ref _type, value);
            }
        }

        /// <summary>
        /// Indicates whether method is defined or being extended. Method cannot be both, between a single object.
        /// </summary>
        public bool IsDefined
        {
            get
            {
                return this._isDefined;
            }

            set
            {
                // Decides where ReadXml puts the method. False moves it into ExtendibleMethods,
                // and only methods with a false value go into BuildExecutePackage.
                OnNotifyPropertyChanged<bool>("IsDefined", ref _isDefined, value);
            }
        }

        /// <summary>
        /// Indicators can be extended on methods.
        /// </summary>
        public MethodIndicatorCollection Indicators
        {
            get
            {
                if (_indicators == null)
                {
                    _indicators = new MethodIndicatorCollection(this);
                }

                return _indicators;
            }
        }

        /// <summary>
        /// A reference to an extendobject container
        /// </summary>
        public ExtendObject ExtendObject
        {
            get
            {
                return this.Container as ExtendObject;
            }
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Returns the collection of objects that owns the instance.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Returns the owner's Methods even for an entry held in ExtendibleMethods.
                if (ExtendObject != null)
                {
                    return ExtendObject.Methods;
                }

                return null;
            }
        }

        /// <summary>
        /// Save extend object method.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Type
            content.SetProperty("Type", _type);

            // Meta data
            if (_metadata != null)
            {
                content.SetProperty("Metadata", _metadata);
            }

            // Is defined
            if (_isDefined)
            {
                // IsDefined is saved only when true. On load a missing value leaves the false
                // default.
                content.SetProperty("IsDefined", _isDefined);
            }

            // Indicators
            if (_indicators != null && _indicators.Count > 0)
            {
                content.SetListProperty("Indicators", Indicators);
            }

            // Force object to be unmodified after a save has taken place
            SetModified(false);
        }

        /// <summary>
        /// Load extend object method.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Type
            if (content.HasProperty("Type"))
            {
                // The type is always saved, so this is only absent in content written by some
                // other path.
                Type = (MethodDefinitionType)content.GetPropertyAsEnum("Type", typeof(MethodDefinitionType));
            }

            // Metadata
            if (content.HasProperty("Metadata"))
            {
                content.GetPropertyAsPersistableObject("Metadata", Metadata);
            }

            // Is defined
            if (content.HasProperty("IsDefined"))
            {
                IsDefined = content.GetPropertyAsBoolean("IsDefined");
            }

            // Indicators
            if (content.HasProperty("Indicators"))
            {
                content.GetListProperty("Indicators", Indicators);
            }

            // Force object to be unmodified after a load has taken place
            SetModified(false);
        }

        /// <summary>
        /// Create non public instance.
        /// </summary>
        /// <param name="name">The name.</param>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            if (name == "MethodIndicator")
            {
                return new MethodIndicator();
            }

            return base.CreateNonPublicInstance(name);
        }

        /// <summary>
        /// Read xml.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("methoddata"))
            {
                if (!reader.IsEmptyElement)
                {
                    // Name
                    Name = reader.GetAttribute("name");

                    // Method type
                    Type = (MethodDefinitionType)Enum.Parse(typeof(MethodDefinitionType), reader.GetAttribute("type"), true);

                    // Is defined
                    IsDefined = bool.Parse(reader.GetAttribute("isdefined"));

                    reader.ReadStartElement("methoddata");
                    // Metadata must come before indicators, in the same order WriteXml writes
                    // them.
                    Metadata.ReadXml(reader);
                    Indicators.ReadXml(reader);
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Write xml.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            // Start the method element
            writer.WriteStartElement("methoddata");

            // Method info
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("type", Type.ToString().ToLowerInvariant());
            // Lowercase text that bool.Parse in ReadXml accepts.
            writer.WriteAttributeString("isdefined", IsDefined.ToString().ToLowerInvariant());

            // Metadata
            Metadata.WriteXml(writer);

            // Indicators
            Indicators.WriteXml(writer);

            // End the method element
            writer.WriteEndElement();
        }
        #endregion
    }
}
