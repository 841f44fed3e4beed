/*
 * Holds one loaded service instance: its type, metadata, service objects, folders and extender,
 * each collection created on first access. The owner decides the XML layout. A Service owner or no
 * owner gives the explorer layout, which wraps objects and folders in serviceobject and
 * servicefolder elements and includes the extender. An ExecutionBlock owner gives the smart-object
 * layout, which writes either folders or objects directly. OnLoad and OnSave persist the same
 * state through ISerializationInfo, and IsPopulated is recomputed from the object count. Reading
 * ServiceObjects while unpopulated and owned by a Service raises
 * ServiceObjectCollectionNotPopulated, so a handler can fill the list through
 * UpdateServiceObjects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Framework;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Globalization;

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// The service instance represents a particular instance of a loaded LOB Service. This object is contained in the
    /// ServiceInstanceCollection.
    /// </summary>
    /// <seealso cref="SourceCode.SmartObjects.Authoring.ServiceInstanceCollection"/>
    [Serializable]
    public class ServiceInstance : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        #region Internal Instance Fields

        private string _serviceType;
        private bool _isExendible;
        private bool _isPopulated;
        /// <summary>
        /// Written by the Inconsistent setter and read back only by OnSave; the Inconsistent getter
        /// computes its value and does not read this field.
        /// </summary>
        private bool _inConsistent;
        private ServiceObjectCollection _serviceObjects;
        private MetaDataDefinition _metadata;
        private FolderCollection _folders;
        private ServiceExtender _extender;

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Used by the static Create methods and by ServiceInstanceCollection.ReadCollection;
        /// Container is not set here, so ReadXml and WriteXml use the explorer layout until an
        /// owner is assigned.
        /// </summary>
        internal ServiceInstance()
        {
            Construct();
        }

        #endregion

        #region Private Methods

        private void Construct()
        {
            // ServiceType starts as an empty string rather than null, so OnSave's IsNullOrEmpty
            // check leaves it out until a real type is set.
            IsPublicCreatable = false;
            _serviceType = string.Empty;
        }

        #endregion

        #region Public Constructors

        internal ServiceInstance(ExecutionBlock container)
        {
            // The owner is assigned before Construct runs; Construct does not touch Container.
            Container = container;
            Construct();
        }

        #endregion

        #region Dispose Implementation

        /// <summary>
        /// Returns at once on a second call. Child objects are disposed only when disposing is
        /// true, but all references and every event subscriber are cleared in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (_serviceObjects != null)
                {
                    _serviceObjects.Dispose();
                }
                if (_metadata != null)
                {
                    _metadata.Dispose();
                }
                if (_folders != null)
                {
                    _folders.Dispose();
                }
                if (_extender != null)
                {
                    _extender.Dispose();
                }
            }

            _serviceObjects = null;
            _metadata = null;
            _folders = null;
            _extender = null;
            _serviceType = null;
            ServiceObjectCollectionNotPopulated = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the type of the service.
        /// </summary>
        /// <value>The type of the service.</value>
        public string ServiceType
        {
            get { return _serviceType; }
            internal set { OnNotifyPropertyChanged("ServiceType", ref _serviceType, value); }
        }

        /// <summary>
        /// Indicates if the parent Service, or any of its nested Service Objects, are inconsistent
        /// </summary>
        public bool Inconsistent
        {
            get
            {
                // An empty DisplayName alone marks the instance inconsistent. Otherwise the first
                // inconsistent service object decides: with two objects where only the second is
                // inconsistent, the result is true. Reading ServiceObjects here can raise the
                // not-populated event.
                if (string.IsNullOrEmpty(DisplayName))
                {
                    return true;
                }

                foreach (ServiceObject serviceObject in ServiceObjects)
                {
                    if (serviceObject.Inconsistent)
                    {
                        return true;
                    }
                }

                return false;
            }
            set { OnNotifyPropertyChanged<bool>("Inconsistent", ref _inConsistent, value); }
        }

        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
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
            internal set { OnNotifyPropertyChanged("Metadata", ref _metadata, value); }
        }

        /// <summary>
        /// Gets the service objects.
        /// </summary>
        /// <value>The service objects.</value>
        public ServiceObjectCollection ServiceObjects
        {
            get
            {
                // Only an unpopulated instance owned by a Service raises the event, and it does so
                // on every read until IsPopulated becomes true. Instances owned by an
                // ExecutionBlock, or with no owner, never raise it. The event fires before the
                // collection is created, so a handler may fill it.
                if (!IsPopulated && Service != null)
                {
                    RaiseServiceObjectCollectionNotPopulated();
                }

                if (_serviceObjects == null)
                {
                    _serviceObjects = new ServiceObjectCollection(this);
                }
                return _serviceObjects;
            }
        }

        /// <summary>
        /// Gets or sets the service folders (if this service instance supports folders).
        /// </summary>
        /// <value>The service folders.</value>
        public FolderCollection Folders
        {
            get
            {
                // Creates the folder collection on first read and returns the same instance
                // afterwards.
                return _folders ?? (_folders = new FolderCollection(this));
            }
            internal set { OnNotifyPropertyChanged("Folders", ref _folders, value); }
        }

        /// <summary>
        /// Returns the Service object that contains this particular instance.  Returns null if this instance belongs to a different container object type.
        /// </summary>
        /// <value>The service.</value>
        public Service Service
        {
            // Returns null when the owner is an ExecutionBlock or there is no owner.
            get { return Container as Service; }
            internal set { Container = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is exendible.
        /// </summary>
        /// <value><c>true</c> if this instance is exendible; otherwise, <c>false</c>.</value>
        public bool IsExendible
        {
            get { return _isExendible; }
            internal set { OnNotifyPropertyChanged("IsExendible", ref _isExendible, value); }
        }

        /// <summary>
        /// Gets the extender (if this instance is IsExendible or contains a valid extender)
        /// </summary>
        /// <value>The extender.</value>
        public ServiceExtender Extender
        {
            get
            {
                if (_extender == null)
                {
                    _extender = new ServiceExtender(this);
                }
                return _extender;
            }
        }

        internal ExecutionBlock ExecutionBlock
        {
            get { return Container is ExecutionBlock ? Container as ExecutionBlock : null; }
            set { Container = value; }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gives the parent Service's instance list when the owner is a Service, and null for any
        /// other owner.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (Service != null)
                {
                    return Service.ServiceInstances;
                }
                return null;
            }
        }

        private string ExecutionBlockName
        {
            // Gives null unless the owner is an ExecutionBlock; WriteSmartObjectServiceInstance
            // then writes no execblock attribute.
            get { return Container is ExecutionBlock ? ((ExecutionBlock)Container).Name : null; }
        }
        internal bool IsPopulated
        {
            get { return _isPopulated; }
            set { OnNotifyPropertyChanged("IsPopulated", ref _isPopulated, value); }
        }
        #endregion

        #region Public Methods

        public override string ToString()
        {
            // Reading Metadata creates an empty definition if none exists yet, so this does not
            // fail on a fresh instance.
            return Metadata.DisplayName;
        }

        /// <summary>
        /// Gets the create extender.
        /// </summary>
        /// <returns></returns>
        public ExtendObject GetCreateExtender()
        {
            return GetCreateExtender("default");
        }

        /// <summary>
        /// Gets the create extender.
        /// </summary>
        /// <returns></returns>
        public ExtendObject GetCreateExtender(string objectType)
        {
            // Gives null unless IsExendible is set. Otherwise the first extend object whose Type
            // equals objectType, ignoring case, is cloned and marked Create. For example,
            // "Default" matches a Type of "default". If nothing matches, the result is null. The
            // extender's own objects are never changed.
            if (IsExendible)
            {
                ExtendObject extendObject = null;

                if (Extender.ExtendObjects.Count > 0)
                {
                    foreach (ExtendObject eObj in Extender.ExtendObjects)
                    {
                        if (string.Compare(eObj.Type, objectType, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            extendObject = eObj;
                            break;
                        }
                    }
                }

                if (extendObject != null)
                {
                    ExtendObject extendObj = extendObject.Clone<ExtendObject>();
                    extendObj.ExtendRequest = ServiceExtendRequest.Create;
                    return extendObj;
                }

                return null;
            }
            return null;
        }

        /// <summary>
        /// Gives null unless IsExendible is set. Otherwise it gives a clone of the extend object
        /// whose type matches the named service object, loaded from that object and marked Update.
        /// </summary>
        public ExtendObject GetUpdateExtender(string serviceObjectName)
        {
            if (IsExendible)
            {
                int serviceObjectIndex = ServiceObjects.GetItemIndex(serviceObjectName);
                // GetItemIndex signals a missing name with -1, which is turned into an exception
                // naming the service object.
                if (serviceObjectIndex == -1)
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorSvcObjectNotFoundInCollection, serviceObjectName));
                }
                ServiceObject serviceObject = ServiceObjects[serviceObjectIndex];

                // A clone is used so that trimming the list below leaves Extender.ExtendObjects
                // untouched.
                ServiceExtender serviceExtender = Extender.Clone<ServiceExtender>();

                // ensure there is only one extender with necessary service object type
                for (int i = serviceExtender.ExtendObjects.Count - 1; i >= 0; i--)
                {
                    // Walks backwards so RemoveAt does not shift items that have not been checked
                    // yet. Only extend objects whose type matches the service object's
                    // ServiceObjectType, ignoring case, are kept.
                    if (string.Compare(serviceExtender.ExtendObjects[i].Type, serviceObject.ServiceObjectType, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        serviceExtender.ExtendObjects.RemoveAt(i);
                    }
                }

                // Requires at least one matching extend object to remain; the first one kept is
                // cloned again, so the trimmed extender is not shared.
                ExtendObject extendObj = serviceExtender.ExtendObjects[0].Clone<ExtendObject>();

                extendObj.LoadObject(serviceObject);
                extendObj.ExtendRequest = ServiceExtendRequest.Update;
                return extendObj;
            }
            return null;
        }

        public static ServiceInstance Create(Stream persistedStream)
        {
            // The instance has no owner, so the ServiceObjects getter will not raise the
            // not-populated event during load.
            ServiceInstance serviceInstance = new ServiceInstance();
            SerializationInfoProvider sip = new SerializationInfoProvider();
            sip.Load(serviceInstance, persistedStream);
            return serviceInstance;
        }

        public static ServiceInstance Create(string XmlString)
        {
            ServiceInstance serviceInstance = new ServiceInstance();
            serviceInstance.FromXml(XmlString);
            //
            // Determine if service objects were populated
            //
            if (serviceInstance.ServiceObjects.Count > 0)
            {
                serviceInstance.IsPopulated = true;
            }
            return serviceInstance;
        }

        public void UpdateServiceObjects(string serviceObjectsXml)
        {
            // The flag is set before ServiceObjects is read, so that getter does not raise the
            // not-populated event again. This lets a ServiceObjectCollectionNotPopulated handler
            // call this method. If clearing or parsing fails, the flag is reset and the exception
            // is passed on.
            IsPopulated = true;

            try
            {
                ServiceObjects.Clear();
                ServiceObjects.FromXml(serviceObjectsXml);
            }
            catch (Exception ex)
            {
                IsPopulated = false;
                throw ex;
            }
        }

        public void UpdateServiceFolders(string serviceFoldersXml)
        {
            // Replaces the whole folder list. IsPopulated is not changed.
            Folders.Clear();
            Folders.FromXml(serviceFoldersXml);
        }

        internal void AddNewServiceObject(ServiceObjectMethod serviceObjectMethod)
        {
            ServiceObject serviceObject = serviceObjectMethod.ServiceObject;

            // Copies name, version, type and a cloned metadata definition from the method's
            // service object, so the new object does not share metadata with it. The new object
            // then holds only the given method.
            ServiceObject newServiceObject = new ServiceObject
                {
                    Name = serviceObject.Name,
                    Version = serviceObject.Version,
                    Metadata = serviceObject.Metadata.Clone<MetaDataDefinition>(),
                    ServiceObjectType = serviceObject.ServiceObjectType
                };

            newServiceObject.AddServiceObjectMethod(serviceObjectMethod);

            ServiceObjects.Add(newServiceObject);
        }

        #endregion

        #region Serialization methods

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Metadata"))
            {
                content.GetPropertyAsPersistableObject("Metadata", Metadata);
            }
            if (content.HasProperty("IsExendible"))
            {
                // IsExendible, IsPopulated and ServiceType go through their internal setters,
                // which raise property-change notifications.
                IsExendible = content.GetPropertyAsBoolean("IsExendible");
            }
            if (content.HasProperty("IsPopulated"))
            {
                // Setting this before the ServiceObjects list is read below keeps that getter from
                // raising the not-populated event when the saved data says populated.
                IsPopulated = content.GetPropertyAsBoolean("IsPopulated");
            }
            if (content.HasProperty("Inconsistent"))
            {
                Inconsistent = content.GetPropertyAsBoolean("Inconsistent");
            }
            if (content.HasProperty("ServiceType"))
            {
                ServiceType = content.GetPropertyAsString("ServiceType");
            }
            if (content.HasProperty("ServiceExtender"))
            {
                content.GetPropertyAsPersistableObject("ServiceExtender", Extender);
            }
            if (content.HasProperty("ServiceObjects"))
            {
                content.GetListProperty("ServiceObjects", ServiceObjects);
            }

            // Replaces any IsPopulated value loaded above with one based on the loaded object
            // count: zero objects gives false.
            CheckIsPopulated();

            if (content.HasProperty("Folders"))
            {
                content.GetListProperty("Folders", Folders);
            }

            // Runs after both service objects and folders are loaded, passing this instance to
            // each folder's ResetObjRefs.
            ResetSvcObjReferencesForFolders();

            SetModified(false);
        }

        private void CheckIsPopulated()
        {
            if (ServiceObjects.Count > 0)
            {
                IsPopulated = true;
            }
            else
            {
                IsPopulated = false;
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Only values that differ from their defaults are written, so OnLoad's HasProperty
            // checks fall back to defaults for anything left out.
            if (_metadata != null)
            {
                content.SetProperty("Metadata", _metadata);
            }
            if (_isExendible)
            {
                content.SetProperty("IsExendible", _isExendible);
            }
            if (_inConsistent)
            {
                // Writes the stored field, not the computed Inconsistent getter.
                content.SetProperty("Inconsistent", _inConsistent);
            }
            if (_serviceObjects != null && _serviceObjects.Count > 0)
            {
                // IsPopulated is written whenever objects exist, and also whenever the flag is
                // true.
                content.SetProperty("IsPopulated", _isPopulated);
                content.SetListProperty("ServiceObjects", ServiceObjects);
            }
            if (_isPopulated)
            {
                content.SetProperty("IsPopulated", _isPopulated);
            }
            if (_extender != null)
            {
                content.SetProperty("ServiceExtender", _extender);
            }
            if (!string.IsNullOrEmpty(_serviceType))
            {
                content.SetProperty("ServiceType", _serviceType);
            }
            if (_folders != null && _folders.Count > 0)
            {
                content.SetListProperty("Folders", _folders);
            }

            SetModified(false);
        }

        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            switch (name)
            {
                // Maps the element names met while loading the ServiceObjects and Folders lists to
                // new, unowned instances; any other name goes to the base class.
                case "ServiceObject":
                    return new ServiceObject();
                case "Folder":
                    return new Folder();
                default:
                    return base.CreateNonPublicInstance(name);
            }
        }

        private void ResetSvcObjReferencesForFolders()
        {
            foreach (Folder folder in Folders)
            {
                folder.ResetObjRefs(this);
            }
        }

        #endregion

        #region Events

        public delegate void onServiceObjectCollectionNotPopulated(ServiceInstance serviceInstance);

        /// <summary>
        /// Occurs when on service object collection is not populated.
        /// </summary>
        public event onServiceObjectCollectionNotPopulated ServiceObjectCollectionNotPopulated;

        internal void RaiseServiceObjectCollectionNotPopulated()
        {
            // Does nothing when no handler is attached. Each handler receives this instance.
            if (ServiceObjectCollectionNotPopulated != null)
            {
                ServiceObjectCollectionNotPopulated(this);
            }
        }

        #endregion

        #region XML Serialization methods

        public override void ReadXml(XmlTextReader reader)
        {
            // An instance with no owner is read in the explorer layout. An owner that is neither a
            // Service nor an ExecutionBlock reads nothing and leaves the reader where it was.
            if (Container is Service || Container == null)
            {
                ReadServiceExplorerServiceInstance(reader);
            }

            else if (Container is ExecutionBlock)
            {
                ReadSmartObjectServiceInstance(reader);
            }
        }

        private void ReadServiceExplorerServiceInstance(XmlTextReader reader)
        {
            if (reader.IsStartElement("serviceinstance"))
            {
                if (!reader.IsEmptyElement)
                {
                    // The guid attribute must be present and in a form Guid accepts, or the Guid
                    // constructor throws before anything else is read.
                    Name = reader.GetAttribute("name");
                    Guid = new Guid(reader.GetAttribute("guid"));
                    ServiceType = reader.GetAttribute("type");

                    ReadXmlAttributes(reader);

                    reader.ReadStartElement("serviceinstance");  // The element "serviceinstance"

                    // Set before any child is read, so the ServiceObjects getter cannot raise the
                    // not-populated event during the read. CheckIsPopulated corrects the flag
                    // afterwards.
                    IsPopulated = true;

                    // Each pass tries every known child element in a fixed order, so children in a
                    // different order are picked up on later passes. The loop ends when the reader
                    // reaches the serviceinstance end tag.
                    while (reader.Name != "serviceinstance")
                    {
                        int linePos = reader.LinePosition;
                        int lineNum = reader.LineNumber;

                        Metadata.ReadXml(reader);

                        if (reader.IsStartElement("serviceobject"))
                        {
                            if (!reader.IsEmptyElement)
                            {
                                reader.ReadStartElement("serviceobject");  // The element "serviceobject"

                                ServiceObjects.ReadXml(reader);

                                // Sometimes after the "serviceobjects" element we get the "objects" element, sometimes we don't ...
                                // if so, we have to Skip it
                                if (reader.IsStartElement("objects"))
                                {
                                    reader.Skip();	// Skip to next XML element
                                }

                                reader.ReadEndElement();   // "serviceobject" endelement
                            }
                            else
                                reader.Skip();
                        }
                        if (reader.IsStartElement("servicefolder"))
                        {
                            if (!reader.IsEmptyElement)
                            {
                                reader.ReadStartElement("servicefolder");  // The element "servicefolder"

                                if (!reader.IsEmptyElement)
                                {
                                    Folders.ReadXml(reader);
                                }
                                else
                                    reader.Skip();

                                reader.ReadEndElement();   // "servicefolder" endelement
                            }
                            else
                                reader.Skip();
                        }
                        if (reader.IsStartElement("serviceextend"))
                        {
                            if (!reader.IsEmptyElement)
                            {
                                // The extender gets this instance's name, guid, type and a
                                // metadata clone before it reads its element. If it ends up with
                                // no extend objects, these fields are cleared again and
                                // IsExendible is set to false.
                                Extender.ServiceName = Name;
                                Extender.ServiceGuid = Guid;
                                Extender.ServiceInstanceType = ServiceType;
                                Extender.ServiceMetaData = Metadata.Clone<MetaDataDefinition>();
                                Extender.CanExtend = false;

                                Extender.ReadXml(reader);

                                if (Extender.ExtendObjects.Count > 0)
                                {
                                    IsExendible = true;
                                }
                                else
                                {
                                    IsExendible = false;
                                    Extender.ServiceName = "";
                                    Extender.ServiceGuid = Guid.Empty;
                                    Extender.ServiceInstanceType = "";
                                    Extender.ServiceMetaData = new MetaDataDefinition(Extender);
                                    Extender.CanExtend = false;
                                }
                            }
                            else
                            {
                                IsExendible = false;
                                reader.Skip();
                            }
                        }
                        if (reader.IsStartElement("serviceconfig"))
                            reader.Skip();

                        if (reader.IsStartElement("serviceMetadataXML"))
                            reader.Skip();

                        if (reader.IsStartElement("webSeriveMetadataStream"))
                            reader.Skip();

                        // If a pass leaves the reader at the same line and column, no known
                        // element was consumed, for example an unrecognised child. The method
                        // throws instead of looping forever.
                        if (linePos == reader.LinePosition && lineNum == reader.LineNumber)
                            throw new Exception(string.Format("Error intenal loop: {0}", "ServiceInstance"));
                    }

                    CheckIsPopulated();

                    reader.ReadEndElement();   // The element "serviceinstance"
                }
                else
                    reader.Skip();
            }

        }

        private void ReadSmartObjectServiceInstance(XmlTextReader reader)
        {
            if (reader.IsStartElement("serviceinstance"))
            {
                if (!reader.IsEmptyElement)
                {
                    Name = reader.GetAttribute("name");
                    // Same attribute rules as the explorer layout. In addition, an inconsistent
                    // attribute, if present, must be "true" or "false" in any case, or
                    // Convert.ToBoolean throws.
                    Guid = new Guid(reader.GetAttribute("guid"));
                    ServiceType = reader.GetAttribute("type");
                    if (reader.GetAttribute("inconsistent") != null)
                        Inconsistent = Convert.ToBoolean(reader.GetAttribute("inconsistent"));

                    ReadXmlAttributes(reader);

                    reader.ReadStartElement("serviceinstance");  // The element "serviceinstance"

                    Metadata.ReadXml(reader);

                    // Only one of these is read. With folders, the objects inside all folders and
                    // subfolders are also added to ServiceObjects, so both views are filled.
                    if (reader.IsStartElement("folders"))
                    {
                        Folders.ReadXml(reader);

                        foreach (Folder serviceFolder in Folders)
                        {
                            AddServiceObjects(serviceFolder, ServiceObjects);
                        }
                    }
                    else if (reader.IsStartElement("objects"))
                    {
                        ServiceObjects.ReadXml(reader);
                    }

                    reader.ReadEndElement();   // The element "serviceinstance"
                }
                else
                    reader.Skip();
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            // Matches ReadXml: no owner gives the explorer layout, and an owner that is neither a
            // Service nor an ExecutionBlock writes nothing.
            if (Container != null)
            {
                if (Container is Service)
                {
                    WriteServiceExplorerServiceInstance(writer);
                }
                else if (Container is ExecutionBlock)
                {
                    WriteSmartObjectServiceInstance(writer);
                }
            }
            else // default
            {
                WriteServiceExplorerServiceInstance(writer);
            }
        }

        private void WriteServiceExplorerServiceInstance(XmlTextWriter writer)
        {
            // The wrapper elements and the extender are always written, even when the collections
            // are empty. Reading Extender creates one if none exists yet.
            writer.WriteStartElement("serviceinstance");

            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("guid", Guid.ToString());
            writer.WriteAttributeString("type", ServiceType);

            WriteXmlAttributes(writer);

            //
            // Write out the Service Instance Meta Data
            //

            Metadata.WriteXml(writer);

            //
            // Write out the Service Objects
            //

            writer.WriteStartElement("serviceobject");  // Write "serviceobject" start element
            ServiceObjects.WriteXml(writer);
            writer.WriteEndElement();                   // Write "serviceobject" end element

            //
            // Write out the Service Folders
            //

            writer.WriteStartElement("servicefolder");  // Write "servicefolder" start element
            Folders.WriteXml(writer);
            writer.WriteEndElement();                   // Write "servicefolder" end element

            //
            // Write out the Service Extender
            //

            Extender.WriteXml(writer);

            writer.WriteEndElement();                   // Write "serviceinstance" end element
        }

        internal string ToServiceExplorerServiceInstanceXml()
        {
            StringBuilder sb = new StringBuilder();
            // The StringBuilder is read only after the using blocks have disposed the writers, so
            // the buffered XML has been flushed into it.
            using (StringWriter sw = new StringWriter(sb))
            using (XmlTextWriter writer = new XmlTextWriter(sw))
            {
                WriteServiceExplorerServiceInstance(writer);
            }
            return sb.ToString();
        }

        private void WriteSmartObjectServiceInstance(XmlTextWriter writer)
        {
            writer.WriteStartElement("serviceinstance");

            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("guid", Guid.ToString());
            writer.WriteAttributeString("type", ServiceType);
            if (ExecutionBlockName != null)
            {
                writer.WriteAttributeString("execblock", ExecutionBlockName);
            }
            // Uses the computed getter, so the attribute appears whenever the display name is
            // empty or any service object is inconsistent, and is written as "true".
            if (Inconsistent)
                writer.WriteAttributeString("inconsistent", Inconsistent.ToString().ToLowerInvariant());

            WriteXmlAttributes(writer);

            //
            // Write out the Service Instance Meta Data
            //

            Metadata.WriteXml(writer);

            //
            // Write out the Service Objects
            //
            if (Container is Service)
            {
                // WriteXml calls this method only for an ExecutionBlock owner, so on that path the
                // serviceobject wrapper is not written.
                writer.WriteStartElement("serviceobject");  // Write "serviceobject" start element
            }
            // When folders exist, only the folders are written; the reader rebuilds ServiceObjects
            // from them.
            if (Folders.Count > 0)
            {
                Folders.WriteXml(writer);
            }
            else
            {
                ServiceObjects.WriteXml(writer);
            }
            if (Container is Service)
            {
                writer.WriteEndElement();                   // Write "serviceobject" end element
            }

            writer.WriteEndElement();                   // Write "serviceinstance" end element
        }

        private void AddServiceObjects(Folder serviceFolder, ServiceObjectCollection serviceObjectCollection)
        {
            // Depth first, subfolders before the folder's own objects: a folder A holding a1, with
            // subfolder B holding b1, adds b1 and then a1.
            foreach (Folder subFolder in serviceFolder.Folders)
            {
                AddServiceObjects(subFolder, serviceObjectCollection);
            }

            foreach (ServiceObject serviceObject in serviceFolder.ServiceObjects)
            {
                serviceObjectCollection.Add(serviceObject);
            }
        }

        #endregion
    }
}
