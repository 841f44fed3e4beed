namespace SourceCode.SmartObjects.Authoring
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Xml;
    using SourceCode.Framework;
    using SourceCode.SmartObjects.Authoring.Properties;

    /// <summary>
    /// This class is used to extend a service (the MethodDefinition class is used to extend an an SmartObject).
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "OK")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", Justification = "OK")]
    public class ExtendObject : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        #region Fields

        /// <summary>
        /// The version of the extended object.
        /// </summary>
        private string _version;

        /// <summary>
        /// The type of object being extended.
        /// </summary>
        private string _type;
        
        /// <summary>
        /// The name of the service being extended.
        /// </summary>
        private string _serviceInstanceName;
        /// <summary>
        /// Type of the service being extended; copied to the preview service instance and persisted
        /// as "ServiceInstanceType".
        /// </summary>
        private string _serviceInstanceType;
        
        /// <summary>
        /// The type of extending request.
        /// </summary>
        private ServiceExtendRequest _extendRequest;

        /// <summary>
        /// Used to hold the meta data for the object being extended.
        /// </summary>
        private MetaDataDefinition _metadata = null;
        
        /// <summary>
        /// The guid of the service being extended.
        /// </summary>
        private Guid _serviceInstanceGuid;
        /// <summary>
        /// Metadata of the owning service, kept apart from the object's own metadata; created
        /// lazily by its property.
        /// </summary>
        private MetaDataDefinition _serviceInstanceMetaData = null;
        private ExtendObjectMethodCollection _methods = null;
        private ExtendObjectPropertyCollection _properties = null;
        /// <summary>
        /// Holds methods that are extended rather than defined (IsDefined false); ReadXml moves
        /// such methods here out of the Methods collection.
        /// </summary>
        private ExtendObjectMethodCollection _extendibleMethods = null;

        #endregion

        /// <summary>
        /// Sets the container before Construct, so the ServiceExtender and SmartObjectDefinition
        /// casts work from the start.
        /// </summary>
        internal ExtendObject(PersistableContainerObjectXmlTextSerializable container)
        {
            this.Container = container;
            Construct();
        }

        internal ExtendObject()
        {
            Construct();
        }

        /// <summary>
        /// Initializes the default values of this instance.
        /// </summary>
        private void Construct()
        {
            // Instances are made only through internal constructors or CreateNonPublicInstance,
            // never by the public factory path.
            IsPublicCreatable = false;
            _name = string.Empty;
            _version = string.Empty;
            _type = string.Empty;
            _serviceInstanceName = string.Empty;
            _serviceInstanceType = string.Empty;
        }

        /// <summary>
        /// Releases the resources held by this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Guards against a second Dispose call; the fields below are already null after the
            // first one.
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

                if (_serviceInstanceMetaData != null)
                {
                    _serviceInstanceMetaData.Dispose();
                }

                if (_methods != null)
                {
                    _methods.Dispose();
                }

                if (_properties != null)
                {
                    _properties.Dispose();
                }

                if (_extendibleMethods != null)
                {
                    _extendibleMethods.Dispose();
                }
            }

            // Fields are cleared even when disposing is false, so later access to a lazy property
            // builds a new empty collection rather than reusing a disposed one.
            _metadata = null;
            _serviceInstanceMetaData = null;
            _methods = null;
            _properties = null;
            _extendibleMethods = null;
            _name = null;
            _version = null;
            _type = null;
            _serviceInstanceName = null;
            _serviceInstanceType = null;

            base.Dispose(disposing);
        }

        #region Public Properties
        /// <summary>
        /// Extended object meta data.
        /// </summary>
        public MetaDataDefinition Metadata
        { 
            get
            {
                if (_metadata == null)
                {
                    _metadata = new MetaDataDefinition(this);
                }
                
                return _metadata;
            }

            internal set
            {
                OnNotifyPropertyChanged<MetaDataDefinition>("Metadata", ref _metadata, value);
            }
        }

        /// <summary>
        /// Version of extended object.
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }

            set
            {
                OnNotifyPropertyChanged<string>("Version", ref _version, value);
            }
        }

        /// <summary>
        /// The type of service object being extended.
        /// </summary>
        public string Type
        {
            get
            {
                return _type;
            }

            internal set
            {
                OnNotifyPropertyChanged<string>("Type", ref _type, value);
            }
        }

        /// <summary>
        /// Each extended object will have associated extended object methods.
        /// </summary>
        public ExtendObjectMethodCollection Methods
        {
            get
            {
                if (_methods == null)
                {
                    _methods = new ExtendObjectMethodCollection(this);
                }

                return _methods;
            }
        }

        /// <summary>
        /// An object could have extended properties, i.e. a service object being extended with an smartobject.
        /// </summary>
        public ExtendObjectPropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new ExtendObjectPropertyCollection(this);
                }

                return _properties;
            }
        }

        /// <summary>
        /// A reference to the service extender container
        /// </summary>
        public ServiceExtender ServiceExtender
        {
            get
            {
                return this.Container as ServiceExtender;
            }

            internal set
            {
                this.Container = value;
            }
        }

        /// <summary>
        /// Extend request type - either extend or define.
        /// </summary>
        public ServiceExtendRequest ExtendRequest
        {
            get
            {
                return this._extendRequest;
            }

            internal set
            {
                this._extendRequest = value;
            }
        }

        /// <summary>
        /// A reference to the smartobject definition container
        /// </summary>
        public SmartObjectDefinition SmartObjectDefinition
        {
            get
            {
                return this.Container as SmartObjectDefinition;
            }

            internal set
            {
                this.Container = value;
            }
        }

        /// <summary>
        /// Returns the ownfer of this object, will be null, SmartObjectDefinition, or ServiceExtender.
        /// </summary>
        internal PersistableObject ParentContainer
        {
            get
            {
                return Container;
            }

            // The incoming value becomes the container, which ServiceExtender and
            // SmartObjectDefinition then return through their casts.
            set
            {
                Container = (PersistableContainerObject)value;
            }
        }

        /// <summary>
        /// The guid of the service being extended.
        /// </summary>
        internal Guid ServiceInstanceGuid
        {
            get
            {
                return this._serviceInstanceGuid;
            }

            set
            {
                OnNotifyPropertyChanged<Guid>("ServiceInstanceGuid", ref _serviceInstanceGuid, value);
            }
        }

        /// <summary>
        /// The name of the service being extended.
        /// </summary>
        internal string ServiceInstanceName
        {
            get
            {
                return this._serviceInstanceName;
            }

            set
            {
                OnNotifyPropertyChanged<string>("ServiceInstanceName", ref _serviceInstanceName, value);
            }
        }

        /// <summary>
        /// The meta data for the service being extended.
        /// </summary>
        internal MetaDataDefinition ServiceInstanceMetaData
        {
            get
            {
                if (_serviceInstanceMetaData == null)
                {
                    _serviceInstanceMetaData = new MetaDataDefinition(this);
                }

                return _serviceInstanceMetaData;
            }

            set
            {
                OnNotifyPropertyChanged<MetaDataDefinition>("ServiceInstanceMetaData", ref _serviceInstanceMetaData, value);
            }
        }

        /// <summary>
        /// The type of service being extended.
        /// </summary>
        internal string ServiceInstanceType
        {
            get
            {
                return this._serviceInstanceType;
            }

            set
            {
                OnNotifyPropertyChanged<string>("ServiceInstanceType", ref _serviceInstanceType, value);
            }
        }

        internal ExtendObjectMethodCollection ExtendibleMethods
        {
            get
            {
                if (_extendibleMethods == null)
                {
                    _extendibleMethods = new ExtendObjectMethodCollection(this);
                }
                
                return _extendibleMethods;
            }
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Returns the collection of objects that owns the instance.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            // Only a ServiceExtender owner exposes a sibling list; under a SmartObjectDefinition
            // or with no owner this returns null.
            get
            {
                if (ServiceExtender != null)
                {
                    return ServiceExtender.ExtendObjects;
                }

                return null;
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Get the method extension settings for a method being extended.
        /// </summary>
        public ExtendObjectMethod GetExtendibleMethod(MethodDefinitionType methodDefinitionType)
        {
            // Return a read-only copy of the method extend settings
            ExtendObjectMethod method = this.ExtendibleMethods.GetMethodByType(methodDefinitionType);
            if (method != null)
            {
                // The clone is returned so callers cannot change the stored extendible settings.
                // Indicator references are rebound here because cloning does not carry the object
                // references to Properties.
                ExtendObjectMethod clone = method.Clone<ExtendObjectMethod>();

                foreach (MethodIndicator indicator in clone.Indicators)
                {
                    // Binds each indicator's PropNames to this object's live Properties. Names
                    // with no matching property are skipped.
                    SetPropertyReferences(indicator);
                }
                
                return clone;
            }

            return null;
        }

        /// <summary>
        /// Add a new extend method.
        /// </summary>
        public int AddExtendMethod(ExtendObjectMethod extendObjectMethod)
        {
            return this.Methods.Add(extendObjectMethod);
        }

        /// <summary>
        /// Clone this instance using the serializer.
        /// </summary>
        public override T Clone<T>()
        {
            // Cloning does a full save and load round trip through the serializer. The copy has no
            // container, so service details that ReadXml takes from a ServiceExtender come only
            // from saved values.
            ExtendObject clonedExtend = new ExtendObject();
            using (MemoryStream stream = new MemoryStream())
            {
                using (SerializationInfoProvider serializer = new SerializationInfoProvider())
                {
                    serializer.Save(this, stream);
                    // Rewinds the stream so Load reads from the start of what Save just wrote.
                    stream.Seek(0, SeekOrigin.Begin);
                    serializer.Load(clonedExtend, stream);
                    return clonedExtend as T;
                }
            }
        }

        /// <summary>
        /// Underlying smartobjects must be exposed as datasources internally if extending a service.
        /// Use this method to expose an SmartObject as a datasource used for the extension to.
        /// </summary>
        /// <param name="soType">The smartobject to expose as a datasource.</param>
        public void ExtendServiceWithSmartObject(SmartObjectDefinitionType soType)
        {
            // Execute
            ExtendServiceWithSmartObject(new SmartObjectDefinitionType[] { soType });
        }

        /// <summary>
        /// Underlying smartobjects must be exposed as datasources internally if extending a service.
        /// Use this method to expose an SmartObject as a datasource used for the extension to.
        /// </summary>
        /// <param name="soTypes">The smartobjects to expose as datasource.</param>
        public void ExtendServiceWithSmartObject(SmartObjectDefinitionType[] soTypes)
        {
            // A null array and an empty array raise the same error. No further action follows a
            // passing check.
            if (soTypes == null)
            {
                throw new Exception(Resources.ErrorSmartObjectTypeNotDefined);
            }

            if (soTypes.Length < 1)
            {
                throw new Exception(Resources.ErrorSmartObjectTypeNotDefined);
            }
        }

        /// <summary>
        /// Builds an extend package for executing purposes.
        /// </summary>
        public string BuildExecutePackage()
        {
            // Produces <serviceinstance><serviceextend><objects><objectdata> with metadata,
            // properties and methods nested inside. The five WriteEndElement calls below close
            // these elements from the inside out.
            using (StringWriter sw = new StringWriter())
            {
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    writer.WriteStartElement("serviceinstance");
                    writer.WriteAttributeString("name", this.ServiceInstanceName);
                    writer.WriteAttributeString("guid", this.ServiceInstanceGuid.ToString());
                    writer.WriteStartElement("serviceextend");
                    writer.WriteAttributeString("extendrequest", this.ExtendRequest.ToString().ToLowerInvariant());
                    writer.WriteStartElement("objects");
                    writer.WriteStartElement("objectdata");
                    writer.WriteAttributeString("name", this.Name);
                    writer.WriteAttributeString("type", this.Type);
                    writer.WriteAttributeString("guid", this.Guid.ToString());

                    // Write meta data
                    this.Metadata.WriteXml(writer);

                    // Write properties
                    this.Properties.WriteXml(writer);

                    // Write methods
                    writer.WriteStartElement("methods");
                    // Only extended methods (IsDefined false) are sent in the package. Methods
                    // this object already defines are left out.
                    foreach (ExtendObjectMethod method in this.Methods)
                    {
                        if (!method.IsDefined)
                        {
                            method.WriteXml(writer);
                        }
                    }

                    // Closes methods, objectdata, objects, serviceextend and serviceinstance, in
                    // that order.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                return sw.ToString();
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Construct the preview service object.
        /// </summary>
        internal ServiceObject GetPreviewServiceObject()
        {
            // The service instance is built only so the preview object is attached to a parent;
            // only the object itself is returned.
            var serviceInstance = new ServiceInstance();
            var pObject = new ServiceObject();

            serviceInstance.Name = this.ServiceInstanceName;
            serviceInstance.SetGuid(this.ServiceInstanceGuid);
            serviceInstance.ServiceType = this.ServiceInstanceType;
            // Metadata is cloned so edits made to the preview never reach this object's own
            // definitions.
            serviceInstance.Metadata = ServiceInstanceMetaData.Clone<MetaDataDefinition>();

            pObject.Name = this.Name;
            pObject.ServiceObjectType = this.Type;
            pObject.SetGuid(this.Guid);
            pObject.Metadata = this.Metadata.Clone<MetaDataDefinition>();

            // Execute
            foreach (ExtendObjectProperty objProp in this.Properties)
            {
                ServiceObjectProperty sprop = new ServiceObjectProperty();
                // The property is added before it is filled in. AddPropertyReference later looks
                // it up by name through pObject.Properties.
                pObject.Properties.Add(sprop);
                sprop.Name = objProp.Name;
                sprop.ServicePropertyType = objProp.ServicePropertyType;
                sprop.Type = objProp.Type;
                sprop.ExtendType = objProp.ExtendType;
                sprop.Metadata = objProp.Metadata.Clone<MetaDataDefinition>();
            }

            foreach (ExtendObjectMethod objMet in this.Methods)
            {
                ServiceObjectMethod meth = new ServiceObjectMethod();
                // Each method is added to the preview and named before its indicators are resolved
                // against the preview's properties.
                pObject.Methods.Add(meth);
                meth.Name = objMet.Name;
                meth.Type = objMet.Type;
                
                meth.Metadata = objMet.Metadata.Clone<MetaDataDefinition>();
                    
                foreach (MethodIndicator indicator in objMet.Indicators)
                {
                    switch (indicator.IndicatorType)
                    {
                        case MethodIndicatorType.Requireds:
                            AddPropertyReference(pObject, meth.Validation.RequiredProperties, indicator);
                            break;
                        case MethodIndicatorType.Inputs:
                            AddPropertyReference(pObject, meth.InputProperties, indicator);
                            break;
                        case MethodIndicatorType.Returns:
                            AddPropertyReference(pObject, meth.ReturnProperties, indicator);
                            break;
                        // Parameter indicators add no property references to the preview.
                        case MethodIndicatorType.Parameters:
                            break;
                    }
                }
            }

            // Attaching the object last ensures the instance only ever holds a fully built
            // preview.
            serviceInstance.ServiceObjects.Add(pObject);
            
            return pObject;
        }

        private void AddPropertyReference(ServiceObject previewObject, ServiceObjectPropertyReferenceCollection collection, MethodIndicator indicator)
        {
            // Named properties come first. Then every property whose ExtendType matches an
            // indicator type is added, so the same property can be added twice if it matches both
            // ways.
            foreach (ExtendObjectProperty prop in indicator.Properties)
            {
                collection.Add(previewObject.Properties[prop.Name]);
            }

            foreach (ExtendPropertyType extendType in indicator.ExtendTypes)
            {
                foreach (ExtendObjectProperty prop in Properties)
                {
                    // ExtendType and the indicator value are compared by their lowercase text, not
                    // by enum value.
                    if (prop.ExtendType.ToString().ToLowerInvariant() == extendType.ToString().ToLowerInvariant())
                    {
                        collection.Add(previewObject.Properties[prop.Name]);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the object properties into this instance.
        /// </summary>
        internal void LoadObject(ServiceObject updateObject)
        {
            // Copy meta data
            Name = updateObject.Name;
            // The guid is taken from the service object so that the preview and the package refer
            // to the same object.
            Guid = updateObject.Guid;

            // The metadata instance is assigned directly rather than cloned, unlike the property
            // metadata below.
            Metadata = updateObject.Metadata;

            // Copy properties
            this.Properties.Clear();
            foreach (ServiceObjectProperty prop in updateObject.Properties)
            {
                // Properties are rebuilt from scratch after the Clear above, so any earlier
                // indicator references to old property instances become stale.
                ExtendObjectProperty extendProp = new ExtendObjectProperty();
                extendProp.Name = prop.Name;
                extendProp.Type = prop.Type;
                extendProp.Metadata = prop.Metadata.Clone<MetaDataDefinition>();
                extendProp.ExtendType = prop.ExtendType;
                extendProp.ServicePropertyType = prop.ServicePropertyType;

                Properties.Add(extendProp);
            }
        }

        /// <summary>
        /// Returns the serviceinstance that the object being extended belongs to.
        /// </summary>
        internal ServiceInstance GetServiceInstance()
        {
            // The name and display name depend on the owner. Under a SmartObject the instance is
            // named by its guid text, and the display name carries the SmartObject's display name.
            ServiceInstance service = new ServiceInstance();
            if (SmartObjectDefinition != null)
            {
                service.Guid = ServiceInstanceGuid;
                service.Name = ServiceInstanceGuid.ToString();
                service.Metadata.DisplayName = "Extend ServiceInstance : " + SmartObjectDefinition.DisplayName;
            }
            else if (Container is ServiceExtender)
            {
                service.Guid = ServiceInstanceGuid;
                service.Name = ServiceInstanceName;
                service.Metadata.DisplayName = ServiceInstanceName;
            }
            else
            {
                service.Guid = ServiceInstanceGuid;
                service.Name = ServiceInstanceGuid.ToString();
                service.Metadata.DisplayName = service.Name;
            }

            return service;
        }

        /// <summary>
        /// Updates the serviceinstance that the object being extended belongs to.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        internal void UpdateServiceInstance(ServiceInstance serviceInstance)
        {
            // Set service instance meta data
            this.ServiceInstanceGuid = serviceInstance.Guid;
            this.ServiceInstanceName = serviceInstance.Name;
            // The metadata is copied through XML into the existing instance, so this object never
            // shares the caller's metadata instance.
            ServiceInstanceMetaData.FromXml(serviceInstance.Metadata.ToXml());

            // If this exists in the SmartObject, update the serviceinstance in the service element also
            if (Container is SmartObjectDefinition && 
                SmartObjectDefinition != null && 
                SmartObjectDefinition.Metadata.ServiceElements.ContainsName("serviceinstance"))
            {
                // Keeps the SmartObject's "serviceinstance" service element in step with the new
                // guid, but only when that element is already present.
                SmartObjectDefinition.Metadata.ServiceElements["serviceinstance"].Value = serviceInstance.Guid.ToString();
            }
        }

        #endregion

        #region Protected/Private Member Functions

        /// <summary>
        /// Load Extend Object properties.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            // The load order matters. Methods, extendible methods and Properties load before
            // SetReferences runs, so indicators bind to the loaded properties.
            base.OnLoad(content);

            // Metadata
            if (content.HasProperty("Metadata"))
            {
                content.GetPropertyAsPersistableObject("Metadata", Metadata);
            }

            // Object Type
            if (content.HasProperty("Type"))
            {
                Type = content.GetPropertyAsString("Type");
            }

            // Object Version
            if (content.HasProperty("Version"))
            {
                Version = content.GetPropertyAsString("Version");
            }

            // Methods
            if (content.HasProperty("Methods"))
            {
                content.GetListProperty("Methods", Methods);
            }

            // Extendible methods
            if (content.HasProperty("ExtendibleMethods"))
            {
                content.GetListProperty("ExtendibleMethods", ExtendibleMethods);
            }

            // Properties
            if (content.HasProperty("Properties"))
            {
                content.GetListProperty("Properties", Properties);
            }

            // Set references to the object properties for each method
            SetReferences();

            // Service instance guid
            if (content.HasProperty("ServiceInstanceGuid"))
            {
                // Parsing throws if the stored guid text is not in a valid format.
                ServiceInstanceGuid = new Guid(content.GetPropertyAsString("ServiceInstanceGuid"));
            }

            // Service instance name
            if (content.HasProperty("ServiceInstanceName"))
            {
                ServiceInstanceName = content.GetPropertyAsString("ServiceInstanceName");
            }

            // Service instance Type
            if (content.HasProperty("ServiceInstanceType"))
            {
                ServiceInstanceType = content.GetPropertyAsString("ServiceInstanceType");
            }

            // Service instance metadata
            if (content.HasProperty("ServiceInstanceMetaData"))
            {
                content.GetPropertyAsPersistableObject("ServiceInstanceMetaData", ServiceInstanceMetaData);
            }

            // Force object to be unmodified after a load has taken place
            SetModified(false);
        }

        /// <summary>
        /// Set references of extend properties.
        /// </summary>
        private void SetReferences()
        {
            // Only Requireds, Inputs and Returns indicators are bound to properties. Parameters
            // indicators are left as they are.
            foreach (ExtendObjectMethod method in this.Methods)
            {
                foreach (MethodIndicator indicator in method.Indicators)
                {
                    switch (indicator.IndicatorType)
                    {
                        case MethodIndicatorType.Requireds:
                            SetPropertyReferences(indicator);
                            break;
                        case MethodIndicatorType.Inputs:
                            SetPropertyReferences(indicator);
                            break;
                        case MethodIndicatorType.Returns:
                            SetPropertyReferences(indicator);
                            break;
                    }
                }
            }

            // Extendible methods
            foreach (ExtendObjectMethod method in this.ExtendibleMethods)
            {
                foreach (MethodIndicator indicator in method.Indicators)
                {
                    switch (indicator.IndicatorType)
                    {
                        case MethodIndicatorType.Requireds:
                            SetPropertyReferences(indicator);
                            break;
                        case MethodIndicatorType.Inputs:
                            SetPropertyReferences(indicator);
                            break;
                        case MethodIndicatorType.Returns:
                            SetPropertyReferences(indicator);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the property references for an indicator.
        /// </summary>
        /// <param name="indicator">The indicator.</param>
        private void SetPropertyReferences(MethodIndicator indicator)
        {
            for (int i = 0; i < indicator.PropNames.Count; i++)
            {
                // GetIndexByName returns -1 when a name has no match, and such names are skipped.
                // The Contains check keeps repeated calls from adding the same property twice.
                int propIndex = Properties.GetIndexByName(indicator.PropNames[i]);
                if (propIndex != -1 && !indicator.Properties.Contains(Properties[propIndex]))
                {
                    indicator.Properties.Add(Properties[propIndex]);
                }
            }
        }

        /// <summary>
        /// Save extend object.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            // Empty strings, a Guid.Empty, and empty or never-created collections are not written.
            // OnLoad then leaves the matching fields at their defaults.
            base.OnSave(content);

            // Metadata
            if (_metadata != null)
            {
                content.SetProperty("Metadata", _metadata);
            }

            // Object Type
            if (!string.IsNullOrEmpty(_type))
            {
                content.SetProperty("Type", _type);
            }

            // Object Version
            if (!string.IsNullOrEmpty(_version))
            {
                content.SetProperty("Version", _version);
            }

            // Properties
            if (_properties != null  && _properties.Count > 0)
            {
                content.SetListProperty("Properties", _properties);
            }

            // Methods
            if (_methods != null && _methods.Count > 0)
            {
                content.SetListProperty("Methods", _methods);
            }

            // Extendible methods
            if (_extendibleMethods != null && _extendibleMethods.Count > 0)
            {
                content.SetListProperty("ExtendibleMethods", _extendibleMethods);
            }

            // Service instance guid
            if (_serviceInstanceGuid != Guid.Empty)
            {
                content.SetProperty("ServiceInstanceGuid", _serviceInstanceGuid.ToString());
            }

            // Service instance name
            if (!string.IsNullOrEmpty(_serviceInstanceName))
            {
                content.SetProperty("ServiceInstanceName", _serviceInstanceName);
            }

            // Service instance type
            if (!string.IsNullOrEmpty(_serviceInstanceType))
            {
                content.SetProperty("ServiceInstanceType", _serviceInstanceType);
            }

            // Service instance metadata
            if (_serviceInstanceMetaData != null)
            {
                content.SetProperty("ServiceInstanceMetaData", _serviceInstanceMetaData);
            }

            // Force object to be unmodified after a save has taken place
            SetModified(false);
        }

        /// <summary>
        /// Create non public instance.
        /// </summary>
        /// <param name="name">The name.</param>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            // Maps the stored type names back to the internal types during load. Any other name
            // falls through to the base class.
            if (name == "PropertyExtendType")
            {
                return new PropertyExtendType();
            }
            else if (name == "ExtendObjectProperty")
            {
                return new ExtendObjectProperty();
            }
            else if (name == "ExtendObjectMethod")
            {
                return new ExtendObjectMethod();
            }
            
            return base.CreateNonPublicInstance(name);
        }

        /// <summary>
        /// Read xml.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Anything other than an objectdata start element is ignored without moving the
            // reader.
            if (reader.IsStartElement("objectdata"))
            {
                if (!reader.IsEmptyElement)
                {
                    // Get service id and name.
                    if (Container is ServiceExtender)
                    {
                        ServiceExtender extender = Container as ServiceExtender;
                        ServiceInstanceGuid = extender.ServiceGuid;
                        ServiceInstanceName = extender.ServiceName;
                        ServiceInstanceType = extender.ServiceInstanceType;
                        ServiceInstanceMetaData = extender.ServiceMetaData.Clone<MetaDataDefinition>();
                    }
                    else if (reader.GetAttribute("serviceinstanceguid") != null)
                    {
                        ServiceInstanceGuid = new Guid(reader.GetAttribute("serviceinstanceguid"));
                    }

                    // A missing name or type attribute sets the value to null. Version and guid
                    // keep their current values when their attributes are absent or empty.
                    Name = reader.GetAttribute("name");
                    Type = reader.GetAttribute("type");

                    if (!string.IsNullOrEmpty(reader.GetAttribute("version")))
                    {
                        Version = reader.GetAttribute("version");
                    }

                    if (!string.IsNullOrEmpty(reader.GetAttribute("guid")))
                    {
                        Guid = new Guid(reader.GetAttribute("guid"));
                    }

                    reader.ReadStartElement("objectdata");

                    // Each pass reads metadata, properties and methods in document order. If the
                    // reader has not moved after a pass, the loop throws instead of spinning
                    // forever.
                    while (reader.Name != ("objectdata"))
                    {
                        int linePosition = reader.LinePosition;
                        int lineNumber = reader.LineNumber;

                        Metadata.ReadXml(reader);
                        Properties.ReadXml(reader);
                        Methods.ReadXml(reader);

                        // Move from methods to extendibles
                        foreach (ExtendObjectMethod method in Methods)
                        {
                            // Methods that are not defined are moved into ExtendibleMethods. The
                            // loop below then takes out of Methods every method that shares a type
                            // with an extendible one, including a defined method of that type.
                            if (!method.IsDefined)
                            {
                                ExtendibleMethods.Add(method);
                            }
                        }

                        // Remove extendibles from methods
                        foreach (ExtendObjectMethod method in ExtendibleMethods)
                        {
                            ExtendObjectMethod removeMethod = null;
                            removeMethod = Methods.GetMethodByType(method.Type);

                            if (removeMethod != null)
                            {
                                Methods.Remove(removeMethod);
                            }
                        }

                        if (linePosition == reader.LinePosition && lineNumber == reader.LineNumber)
                        {
                            throw new Exception(string.Format("Error intenal loop: {0}", "ExtendObject"));
                        }
                    }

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
            // Start the object element
            writer.WriteStartElement("objectdata");

            // These values come from the owning container (ServiceExtender or SmartObjectDefinition)
            writer.WriteAttributeString("name", Name);
            // The type is written in lowercase.
            writer.WriteAttributeString("type", Type.ToString().ToLowerInvariant());
            writer.WriteAttributeString("guid", Guid.ToString());
            writer.WriteAttributeString("version", Version);
            // serviceinstanceguid is always written, even when empty. ReadXml reads it back only
            // when the owner is not a ServiceExtender.
            writer.WriteAttributeString("serviceinstanceguid", ServiceInstanceGuid.ToString());
            Metadata.WriteXml(writer);

            // Write properties
            Properties.WriteXml(writer);
            
            // Write methods
            writer.WriteStartElement("methods");
            // Defined and extendible methods go into the same methods element, and ReadXml splits
            // them apart again by IsDefined.
            foreach (ExtendObjectMethod method in Methods)
            {
                method.WriteXml(writer);
            }

            // Write extendible methods
            foreach (ExtendObjectMethod method in ExtendibleMethods)
            {
                method.WriteXml(writer);
            }

            // Closes the methods element. The next WriteEndElement closes objectdata.
            writer.WriteEndElement();

            // End the object element
            writer.WriteEndElement();
        }
        #endregion
    }
}
