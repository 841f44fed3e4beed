/*
 * Models one property of a service object: its definition type, the underlying service type
 * string, an extend type, display metadata and an optional mapping. The property lives in a
 * container whose parent is expected to be a ServiceObject. State is stored in two formats. OnSave
 * and OnLoad write and read named keys through an ISerializationInfo. WriteXml and ReadXml produce
 * and consume a property element with lowercase attributes, followed by metadata and an optional
 * mappings child. Clone copies an instance by saving it to a memory stream and loading that into a
 * new object, and the reference collection keeps properties unique by case-insensitive name.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;
using SourceCode.Framework;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// ServiceObjectProperty
    /// </summary>
    public class ServiceObjectProperty : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        #region Attributes

        /// <summary>
        /// Tracks whether a mapping is assigned; it is set by the Map setter, ClearMapping, OnLoad
        /// and ReadXml, and OnSave writes it only when true.
        /// </summary>
        private bool _hasMapping = false;
        /// <summary>
        /// Stored by the Inconsistent setter and saved by OnSave; the Inconsistent getter does not
        /// read it and derives its answer from DisplayName instead.
        /// </summary>
        private bool _inConsistent = false;
        private PropertyDefinitionType _type = PropertyDefinitionType.Text;
        private MetaDataDefinition _metadata = null;
        private Mapping _map = null;
        private ExtendPropertyType _extendType = ExtendPropertyType.Default;
        private string _servicePropertyType = String.Empty;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// Only code in this assembly, such as the Clone methods, can create instances; the name
        /// starts empty and both type fields start at their defaults.
        /// </summary>
        internal ServiceObjectProperty()
        {
            this.IsPublicCreatable = false;
            _name = String.Empty;
            _type = PropertyDefinitionType.Text;
            _extendType = ExtendPropertyType.Default;
        }

        #endregion Constructors

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // Returns early once disposed, so the children are not disposed twice.
            if (this.IsDisposed) return;

            // Metadata and mapping are disposed only on an explicit Dispose call, not on the
            // finalizer path, but the references are dropped in both cases.
            if (disposing)
            {
                if (_metadata != null) _metadata.Dispose();
                if (_map != null) _map.Dispose();
            }

            _metadata = null;
            _map = null;
            _servicePropertyType = null;

            base.Dispose(disposing);
        }

        #endregion Dispose

        #region Properties

        /// <summary>
        /// Returns the underlying service property type.
        /// </summary>
        public string ServicePropertyType
        {
            get { return _servicePropertyType; }
            internal set { base.OnNotifyPropertyChanged<string>("ServicePropertyType", ref _servicePropertyType, value); }
        }

        public PropertyDefinitionType Type
        {
            get { return _type; }
            internal set { base.OnNotifyPropertyChanged<PropertyDefinitionType>("Type", ref _type, value); }
        }

        public bool Inconsistent
        {
            get
            {
                // True when DisplayName is null or empty, regardless of what the setter stored.
                if (String.IsNullOrEmpty(this.DisplayName)) return true;
                return false;
            }
            set { base.OnNotifyPropertyChanged<bool>("Inconsistent", ref _inConsistent, value); }
        }

        public MetaDataDefinition Metadata
        {
            get
            {
                // Created on first read, so this getter never returns null; ToString, OnLoad,
                // ReadXml and WriteXml all rely on that.
                if (_metadata == null) _metadata = new MetaDataDefinition(this);
                return _metadata;
            }
            internal set { base.OnNotifyPropertyChanged<MetaDataDefinition>("MetaDataDefinition", ref _metadata, value); }
        }

        public Mapping Map
        {
            get
            {
                // Also created lazily, so reading Map after ClearMapping has set it to null yields
                // a fresh empty Mapping rather than null.
                if (_map == null) _map = new Mapping(this);
                return _map;
            }
            set
            {
                base.OnNotifyPropertyChanged<Mapping>("Map", ref _map, value);
                // Assigning any non-null Mapping marks the property as mapped; null clears the
                // flag.
                if (value == null) _hasMapping = false;
                else _hasMapping = true;
            }
        }

        public ExtendPropertyType ExtendType
        {
            get { return _extendType; }
            internal set { base.OnNotifyPropertyChanged<ExtendPropertyType>("ExtendType", ref _extendType, value); }
        }

        /// <summary>
        /// Returns the the parent serviceObject
        /// </summary>
        public ServiceObject ServiceObject
        {
            get { return this.Container as ServiceObject; }
        }

        internal bool HasMapping
        {
            get { return _hasMapping; }
            set { base.OnNotifyPropertyChanged<bool>("HasMapping", ref _hasMapping, value); }
        }

        /// <summary>
        /// Represents the list that holds the class. Used for implementing collection base specific functionality in the base.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Only a container that is a ServiceObject supplies a list; otherwise the base
                // receives null.
                if (this.ServiceObject != null)
                    return this.ServiceObject.Properties;
                return null;
            }
        }

        #endregion Properties

        #region Methods

        public override string ToString()
        {
            // Reading Metadata creates it if needed, so this never dereferences a null metadata
            // object.
            return this.Metadata.DisplayName;
        }

        public virtual void ClearMapping()
        {
            // Drops the mapping through the setter, which also clears _hasMapping.
            this.Map = null;

            // Only the first method of the parent is cleaned, and only when the property has a
            // ServiceObject parent with at least one method.
            if (this.ServiceObject != null && this.ServiceObject.Methods.Count > 0)
            {
                ServiceObjectMethod method = this.ServiceObject.Methods[0];

                // The loop variable is unused: the first pass searches by this property's name,
                // removes the match if one exists and leaves, so enumeration stops right after the
                // list changes. The same pattern repeats for the input and return properties.
                foreach (ServiceObjectProperty p in method.Validation.RequiredProperties)
                {
                    int index = method.Validation.RequiredProperties.GetItemIndexByName(this.Name);
                    if (index != -1)
                    {
                        method.Validation.RequiredProperties.RemoveAt(index);
                        break;
                    }
                }
                foreach (ServiceObjectProperty p in method.InputProperties)
                {
                    int index = method.InputProperties.GetItemIndexByName(this.Name);
                    if (index != -1)
                    {
                        method.InputProperties.RemoveAt(index);
                        break;
                    }
                }
                foreach (ServiceObjectProperty p in method.ReturnProperties)
                {
                    int index = method.ReturnProperties.GetItemIndexByName(this.Name);
                    if (index != -1)
                    {
                        method.ReturnProperties.RemoveAt(index);
                        break;
                    }
                }
            }
            this.HasMapping = false;
        }

        public virtual PersistableObject Clone()
        {
            using (MemoryStream stream = new MemoryStream())
            using (SerializationInfoProvider provider = new SerializationInfoProvider())
            {
                // The current state is saved, the stream is rewound and then loaded into a new
                // instance; without the Seek, the load would start at the end of the written data.
                provider.Save(this, stream);
                ServiceObjectProperty newProperty = new ServiceObjectProperty();
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                provider.Load(newProperty, stream);
                // Unlike Clone<T>, this assigns no new Guid, so the copy keeps whatever Guid the
                // load leaves on it.
                return newProperty;
            }
        }

        override public T Clone<T>()
        {
            ServiceObjectProperty newProperty = new ServiceObjectProperty();
            using (MemoryStream stream = new MemoryStream())
            {
                SerializationInfoProvider provider = new SerializationInfoProvider();
                provider.Save(this, stream);
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                provider.Load(newProperty, stream);
                // The copy gets a fresh Guid so it can be told apart from the source.
                newProperty.Guid = System.Guid.NewGuid();
                // The as cast yields null when T is not a type that a ServiceObjectProperty
                // converts to by reference.
                return newProperty as T;
            }
        }

        #region Framework Serialization

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Each key is optional and a missing one leaves the constructor default, which matches
            // OnSave omitting false flags and absent children.
            if (content.HasProperty("Type")) this.Type = (PropertyDefinitionType)content.GetPropertyAsEnum("Type", typeof(PropertyDefinitionType));
            if (content.HasProperty("ServicePropertyType")) this.ServicePropertyType = content.GetPropertyAsString("ServicePropertyType");
            if (content.HasProperty("ExtendType")) this.ExtendType = (ExtendPropertyType)content.GetPropertyAsEnum("ExtendType", typeof(ExtendPropertyType));
            if (content.HasProperty("Inconsistent")) this.Inconsistent = content.GetPropertyAsBoolean("Inconsistent");
            // Metadata and Map are filled into the lazily created instances rather than replaced.
            if (content.HasProperty("Metadata")) content.GetPropertyAsPersistableObject("Metadata", this.Metadata);
            if (content.HasProperty("Map")) content.GetPropertyAsPersistableObject("Map", this.Map);
            if (content.HasProperty("HasMapping")) this.HasMapping = content.GetPropertyAsBoolean("HasMapping");

            // Loading assigns through notifying setters, so the modified state is cleared last,
            // leaving a freshly loaded object unmodified.
            this.SetModified(false);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // The casts to Enum select the enum overload of SetProperty, which OnLoad reads back
            // with GetPropertyAsEnum.
            content.SetProperty("Type", (Enum)this.Type);
            content.SetProperty("ServicePropertyType", this.ServicePropertyType);
            content.SetProperty("ExtendType", (Enum)this._extendType);

            // Fields are read directly so that saving does not create empty Metadata or Map
            // objects through the lazy getters; false flags and null children are left out.
            if (_inConsistent) content.SetProperty("Inconsistent", _inConsistent);
            if (_metadata != null) content.SetProperty("Metadata", _metadata);
            if (_map != null) content.SetProperty("Map", _map);
            if (_hasMapping) content.SetProperty("HasMapping", _hasMapping);

            this.SetModified(false);
        }

        #endregion Framework Serialization

        #endregion Methods

        #region Xml Serialization

        public override void ReadXml(XmlTextReader reader)
        {
            // Does nothing, and does not advance the reader, when the current element is not a
            // property element.
            if (reader.IsStartElement("property"))
            {
                this.Name = reader.GetAttribute("name").ToString();
                if (reader.GetAttribute("type") != null) this.ServicePropertyType = reader.GetAttribute("type");
                // Enum names are parsed case-insensitively to match the lowercase text WriteXml
                // emits; for example, extendtype="default" parses to ExtendPropertyType.Default.
                if (reader.GetAttribute("extendtype") != null) this.ExtendType = (ExtendPropertyType)Enum.Parse(typeof(ExtendPropertyType), reader.GetAttribute("extendtype"), true);
                if (reader.GetAttribute("sotype") != null) this.Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true);
                if (reader.GetAttribute("inconsistent") != null) this.Inconsistent = Convert.ToBoolean(reader.GetAttribute("inconsistent"));

                this.ReadXmlAttributes(reader);

                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("property");

                    // Children are read in a fixed order: metadata, then an optional value element
                    // that is skipped in both branches, then an optional mappings wrapper.
                    this.Metadata.ReadXml(reader);

                    if (reader.IsStartElement("value"))
                    {
                        if (!reader.IsEmptyElement) reader.Skip();
                        else reader.Skip();
                    }
                    if (reader.IsStartElement("mappings"))
                    {
                        reader.ReadStartElement("mappings");
                        this.Map.ReadXml(reader);
                        // A mapping counts only when its name is non-empty, which is the same test
                        // WriteXml uses before writing mappings.
                        if (!String.IsNullOrEmpty(this.Map.Name)) HasMapping = true;
                        reader.ReadEndElement();
                    }
                    reader.ReadEndElement();
                }
                else reader.Skip();
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString("type", this.ServicePropertyType);
            writer.WriteAttributeString("extendtype", this.ExtendType.ToString().ToLowerInvariant());
            writer.WriteAttributeString("sotype", this.Type.ToString().ToLowerInvariant());

            // Written only when the derived getter is true, that is, when DisplayName is empty.
            if (this.Inconsistent) writer.WriteAttributeString("inconsistent", this.Inconsistent.ToString().ToLowerInvariant());

            this.WriteXmlAttributes(writer);

            // Metadata is always written; the lazy getter creates an empty one if needed.
            this.Metadata.WriteXml(writer);

            // Map is never null here because of the lazy getter, so the name check alone decides
            // whether a mappings element appears.
            if (this.Map != null && !String.IsNullOrEmpty(this.Map.Name))
            {
                writer.WriteStartElement("mappings");
                this.Map.WriteXml(writer);
                writer.WriteEndElement();
            }
            // No value element is written, although ReadXml accepts and skips one.
            writer.WriteEndElement();
        }

        #endregion Xml Serialization
    }

    /// <summary>
    /// Holds property references in which each name appears at most once, compared without regard
    /// to case.
    /// </summary>
    public class ServiceObjectPropertyReferenceCollection : PersistableObjectCollectionBaseXmlTextSerializable<PersistableContainerObjectXmlTextSerializable, ServiceObjectProperty>
    {
        internal ServiceObjectPropertyReferenceCollection(PersistableContainerObjectXmlTextSerializable container)
            : base(container)
        {
        }

        internal int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                // Scans linearly, comparing names case-insensitively under the current culture,
                // and returns the first match or -1.
                if (String.Compare(((ServiceObjectProperty)this.InnerList[i]).Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        public override int Add(ServiceObjectProperty item)
        {
            // An item whose name already exists replaces the old one in place: with items A and b,
            // adding one named B overwrites position 1 and returns 1.
            int index = GetItemIndexByName(item.Name);
            if (index == -1)
            {
                index = this.InnerList.Add(item);
            }
            else
            {
                this.InnerList[index] = item;
            }
            return index;
        }

        /// <summary>
        /// Reads nothing and leaves the reader where it is.
        /// </summary>
        public override void ReadXml(XmlTextReader reader) { }

        public override void WriteXml(XmlTextWriter writer)
        {
            // Each property writes its own property element, one after another, with no wrapping
            // element.
            foreach (ServiceObjectProperty p in this.InnerList)
            {
                p.WriteXml(writer);
            }
        }
    }
}
