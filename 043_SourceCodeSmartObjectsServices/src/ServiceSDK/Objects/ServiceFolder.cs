using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    /// <summary>
    /// Folder within a service used for grouping objects
    /// </summary>
    [XmlRoot("folder")]
    public sealed class ServiceFolder : MarshalByRefObject, IXmlSerializable
    {
        #region Fields

        private ServiceFolders _parent;
        
        private string _name;
        
        //Metadata belonging to this folder
        private MetaData _metadata;
        
        //child subfolders
        private ServiceFolders _folders;
        
        //Collection of Service Objects assigned to this folder
        private List<string> _objects;
        /// <summary>
        /// The lock covers Add and Merge only. The other members touch the list without it.
        /// </summary>
        private readonly object _createLock = new object();
        
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates a Service Folder object
        /// </summary>
        public ServiceFolder() : this(string.Empty) { }

        /// <summary>
        /// Creates a Service Folder with a name
        /// </summary>
        /// <param name="name"></param>
        public ServiceFolder(string name) : this(name, null) { }

        /// <summary>
        /// Creates a Service Folder with a name and MetaData
        /// </summary>
        /// <param name="name"></param>
        /// <param name="metadata"></param>
        public ServiceFolder(string name, MetaData metadata) : this(name, metadata, null) { }

        /// <summary>
        /// Creates a Service Folder with a name, MetaData and Subfolders
        /// </summary>
        /// <param name="name"></param>
        /// <param name="metadata"></param>
        /// <param name="folders"></param>
        public ServiceFolder(string name, MetaData metadata, ServiceFolders folders)
        {
            _name = name;
            _metadata = metadata ?? new MetaData();
            _folders = folders ?? new ServiceFolders();
            _objects = new List<string>();
        }

        /// <summary>
        /// Objects and subfolders stay null when the source had none, unlike the public
        /// constructors, which always create them.
        /// </summary>
        internal ServiceFolder(ServiceFolder progenitor, ServiceFolders parent)
        {
            if (progenitor == null) throw new ArgumentNullException("progenitor");
            _parent = parent;
            _name = progenitor._name;

            if(progenitor._metadata != null)
                _metadata = progenitor._metadata.DeepClone();
                        
            if (progenitor._objects != null)
                _objects = new List<string>(progenitor._objects);

            if (progenitor._folders != null)
                _folders = progenitor._folders.DeepClone(null);
        }

        #endregion Constructors

        /// <summary>
        /// Gets or sets the parent of the ServiceFolder
        /// </summary>
        public ServiceFolders Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        #region Members

        /// <summary>
        /// Gets or sets the Capacity
        /// </summary>
        public int Capacity
        {
            get { return _objects.Capacity; }
        }

        /// <summary>
        /// Gets the Count
        /// </summary>
        public int Count
        {
            get { return _objects.Count; }
        }

        /// <summary>
        /// Indexor for a service object
        /// </summary>
        /// <param name="index"></param>
        public string this[int index]
        {
            get { return _objects[index]; }
            set { _objects[index] = value; }
        }

        /// <summary>
        /// Indexor for a service object
        /// </summary>
        /// <param name="name"></param>
        public string this[string name]
        {
            // IndexOf gives -1 for a missing name, so this indexer throws
            // ArgumentOutOfRangeException instead of returning null.
            get { return this[IndexOf(name)]; }
            set { this[IndexOf(name)] = value; }
        }

        /// <summary>
        /// Gets or sets the folders beneath this one. 
        /// </summary>
        /// <remarks>Will always initialize.</remarks>
        public ServiceFolders ServiceFolders
        {
            get { return _folders; }
            set{ _folders = value; }
        }

        /// <summary>
        /// Gets or sets the metadata for this service folder
        /// </summary>
        public MetaData MetaData
        {
            get { return _metadata; }
            set { _metadata = value; }
        }

        /// <summary>
        /// Gets or sets the name of the service folder
        /// </summary>
        public string Name
        {
            get { return _name; }
            set{ _name = value;}
        }

        /// <summary>
        /// Adds a service object name to the folder
        /// </summary>
        /// <param name="name"></param>
        public void Add(string name)
        {
            lock (_createLock)
            {
                if (_objects == null)
                    _objects = new List<string>();

                // Null, empty and duplicate names are dropped silently, so the list stays unique
                // when filled through Add.
                if (!string.IsNullOrEmpty(name) && !Contains(name))
                    _objects.Add(name);
            }
        }

        /// <summary>
        /// Adds a service object to the folder
        /// </summary>
        /// <param name="obj"></param>
        public void Add(ServiceObject obj)
        {
            if (obj != null)
                Add(obj.Name);
        }

        /// <summary>
        /// Performs merge with another ServiceFolder, the destination object
        /// </summary>
        /// <param name="source"></param>
        public void Merge(ServiceFolder source)
        {
            if (source == null)
                return;

            lock (_createLock)
            {
                // An empty source name keeps the current one.
                if (!string.IsNullOrEmpty(source._name))
                    _name = source._name;

                if (source._metadata != null)
                {
                    if (_metadata == null)
                        _metadata = new MetaData();
                    _metadata.Merge(source._metadata);
                }

                if (source._folders != null)
                {
                    if (_folders == null)
                        _folders = new ServiceFolders();
                    _folders.Merge(source._folders);
                }
                // This merge fails when the source has no object list.
                _objects.Merge(source._objects);
            }
        }

        /// <summary>
        /// Determines whether the list contains the service object name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Contains(string name)
        {
            return _objects.Contains(name);
        }

        /// <summary>
        /// Determines whether the list contains the service
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Contains(ServiceObject obj)
        {
            return _objects.Contains(obj.Name);
        }

        /// <summary>
        /// Clears all service objects from this instance
        /// </summary>
        public void Clear()
        {
            _objects.Clear();
        }

        /// <summary>
        /// Gets the index of whe the specified service object was matched in the folder
        /// </summary>
        /// <param name="name"></param>
        public int IndexOf(string name)
        {
            return _objects.IndexOf(name);    
        }

        /// <summary>
        /// Gets the index of whe the specified service object was matched in the folder. Use a specified start index
        /// </summary>
        /// <param name="name"></param>
        /// <param name="startindex"></param>
        public int IndexOf(string name, int startindex)
        {
            return _objects.IndexOf(name, startindex);    
        }

        /// <summary>
        /// Gets the index of whe the specified service object was matched in the folder. Used a specified start index and end index
        /// </summary>
        /// <param name="name"></param>
        /// <param name="startindex"></param>
        /// <param name="endindex"></param>
        public int IndexOf(string name, int startindex, int endindex)
        {
            return _objects.IndexOf(name, startindex, endindex - startindex + 1);
        }

        /// <summary>
        /// Gets the index of whe the specified service object was matched in the folder
        /// </summary>
        /// <param name="obj"></param>
        public int IndexOf(ServiceObject obj)
        {
            return _objects.IndexOf(obj.Name);
        }

        /// <summary>
        /// Gets the index of whe the specified service object was matched in the folder. Use a specified start index
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="startindex"></param>
        public int IndexOf(ServiceObject obj, int startindex)
        {
            return _objects.IndexOf(obj.Name, startindex);
        }

        /// <summary>
        /// Gets the index of whe the specified service object was matched in the folder. Used a specified start index and end index
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="startindex"></param>
        /// <param name="endindex"></param>
        public int IndexOf(ServiceObject obj, int startindex, int endindex)
        {
            return _objects.IndexOf(obj.Name, startindex, endindex - startindex + 1);
        }

        /// <summary>
        /// Inserts the service object name into an index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="name"></param>
        public void Insert(int index, string name)
        {
            _objects.Insert(index, name);
        }

        /// <summary>
        /// Inserts the ServiceObject into an index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="obj"></param>
        public void Insert(int index, ServiceObject obj)
        {
            _objects.Insert(index, obj.Name);
        }

        /// <summary>
        /// Removes the service object with the specified name
        /// </summary>
        /// <param name="name"></param>
        public void Remove(string name)
        {
            _objects.Remove(name);
        }

        /// <summary>
        /// Removes the specified service object
        /// </summary>
        /// <param name="obj"></param>
        public void Remove(ServiceObject obj)
        {
            _objects.Remove(obj.Name);
        }

        internal ServiceFolder DeepClone(ServiceFolders parent)
        {
            return new ServiceFolder(this, parent);
        }

        public override int GetHashCode()
        {
            // Name is the identity, so a null name throws here. Equals also accepts a plain name
            // string.
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is ServiceFolder ? Name.Equals(((ServiceFolder)obj).Name) : Name.Equals(obj);
        }

        #endregion Members

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            throw new Exception("The ServiceObject or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            // Unlike Property, a non-folder element is skipped here so the reader moves on.
            if (!reader.IsStartElement(ServiceLookupResource.Folder)) { reader.Skip(); return; }
            if (reader.IsEmptyElement) { reader.Skip(); return; }

            Name = reader.GetAttribute(ServiceLookupResource.Name);
            reader.ReadStartElement();
            var serializer = SerializerCache.Instance.GetSerializer<MetaData>();
            // The folder expects MetaData as its first child, then an optional objects list, then
            // the subfolders. This matches the order WriteXml uses.
            MetaData = (MetaData)serializer.Deserialize(reader);
            if (reader.IsStartElement(ServiceLookupResource.Objects))
            {
                if (reader.IsEmptyElement)
                {
                    reader.Skip();
                }
                else
                {
                    reader.ReadStartElement(ServiceLookupResource.Objects);
                    while (reader.IsStartElement(ServiceLookupResource.Object))
                    {
                        // Reading only the name of the service object then the SO (if needed) is read on demand 
                        // so we don't have to care about where it is located in the package
                        Add(reader.GetAttribute(ServiceLookupResource.Name));
                        // Any content inside an object element is skipped; only the name is kept.
                        if (reader.IsEmptyElement)
                            reader.Skip();
                        else
                        {
                            reader.ReadStartElement(ServiceLookupResource.Object);
                            reader.ReadEndElement();
                        }
                    }
                    reader.ReadEndElement();
                }
            }
            // Read sub-folders
            serializer = SerializerCache.Instance.GetSerializer<ServiceFolders>();
            ServiceFolders = (ServiceFolders)serializer.Deserialize(reader);
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString(ServiceLookupResource.Name, Name);
            SerializerCache.Instance.GetSerializer<MetaData>().Serialize(writer, MetaData);
            //Write the objects
            writer.WriteStartElement(ServiceLookupResource.Objects);
            // The objects element is always written, even with no names, and is read back as
            // empty.
            foreach (var obj in _objects)
            {
                writer.WriteStartElement(ServiceLookupResource.Object);
                writer.WriteAttributeString(ServiceLookupResource.Name, obj);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Write the service folders
            SerializerCache.Instance.GetSerializer<ServiceFolders>().Serialize(writer, ServiceFolders);
        }

        #endregion
    }
}
