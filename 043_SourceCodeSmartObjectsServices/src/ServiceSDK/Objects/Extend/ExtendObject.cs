/*
 * Holds the extended description of one SmartObject: a name, a type string, metadata, a property
 * collection and a method collection, plus a back-reference to the owning object collection. The
 * two collections point back to their owner: their setters and getters keep that link, and the
 * protected copy constructor behind DeepClone clones each part against the new object. Custom XML
 * reading and writing handle the three parts in one fixed order, metadata, properties, methods. An
 * absent part is left out on write and read back as null, and a child collection may name a
 * derived class, which is resolved and checked on read.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
    /// <summary>
    /// The Extended SmartObject structure for a SmartObject
    /// </summary>
    [XmlRoot("objectdata")]
    public class ExtendObject : IXmlSerializable{
        /// <summary>
        /// Owning collection, set only by the copy constructor or the Parent setter, so an object
        /// built through a public constructor has none until Parent is assigned.
        /// </summary>
        private ExtendObjects  _parent;
        private string _name;
        private string _type;
        private MetaData _metadata;
        private ExtendProperties _properties;
        private ExtendMethods _methods;

        public ExtendObject()
            : this(String.Empty){ }

        public ExtendObject(string name)
            :this(name , String.Empty){}

        public ExtendObject(string name, string type) 
            :this(name, type,new MetaData(), new ExtendProperties(), new ExtendMethods()){}

        public ExtendObject(string name, string type, MetaData metadata, ExtendProperties properties, ExtendMethods methods)
            : this(name, type, metadata, properties, new ExtendTypes(), methods) { }

        /// <summary>
        /// Null metadata, properties or methods are replaced by new empty ones, so a freshly built
        /// object has all three. Name and type are kept as given, even null. The collections go
        /// through their setters, which point them back at this object.
        /// </summary>
        public ExtendObject(string name, string type, MetaData metadata, ExtendProperties properties, ExtendTypes extendtypes, ExtendMethods methods){
            this.Name = name;
            this.Type = type;
            this.MetaData = metadata == null ? new MetaData():metadata;
            this.ExtendProperties = properties == null ? new ExtendProperties() : properties;
            this.ExtendMethods = methods == null ? new ExtendMethods() : methods;
        }

        /// <summary>
        /// Builds a clone under a new parent. Strings are shared, metadata and both collections are
        /// deep-cloned, and any null part stays null. Each collection's DeepClone is handed this
        /// object, and fields are assigned directly, bypassing the setters.
        /// </summary>
        protected ExtendObject(ExtendObject progenitor, ExtendObjects parent)
        {
            if (progenitor == null)
            {
                throw new ArgumentNullException("progenitor");
            }

            _parent = parent;
            _name = progenitor._name;
            _type = progenitor._type;

            if (progenitor._metadata != null)
                _metadata = progenitor._metadata.DeepClone();

            if (progenitor._properties != null)
                _properties = progenitor._properties.DeepClone(this);

            if (progenitor._methods != null)
                _methods = progenitor._methods.DeepClone(this);
        }

        public ExtendObjects Parent
        {
            get
            {
                return _parent;
            }

            set
            {
                _parent = value;
            }
        }

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public MetaData MetaData
        {
            get
            {
                return _metadata;
            }
            set
            {
                _metadata = value;
            }
        }

        public ExtendProperties ExtendProperties
        {
            get
            {
                // Restores the back-reference only when it is missing. A collection that already
                // names another owner is returned unchanged.
                if (_properties != null && _properties.Parent == null)
                    _properties.Parent = this;

                return _properties;
            }
            set
            {
                // Claims the incoming collection even if another object owned it. Null clears the
                // part.
                if (value != null)
                    value.Parent = this;

                _properties = value;
            }
        }

        public ExtendMethods ExtendMethods
        {
            get
            {
                if (_methods != null && _methods.Parent == null)
                    _methods.Parent = this;

                return _methods;
            }
            set
            {
                if (value != null)
                    value.Parent = this;

                _methods = value;
            }
        }

        /// <summary>
        /// Hashing and Equals use only Name, so two objects with the same name but different
        /// contents count as equal. Name must be non-null when either is called.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Any other argument is compared with Name directly, so an object named "Customer"
            // also equals the string "Customer".
            if (obj is ExtendObject)
                return Name.Equals(((ExtendObject)obj).Name);
            else
                return Name.Equals(obj);
        }

        /// <summary>
        /// Virtual, so a subclass can return a clone of its own type. The base builds a plain
        /// ExtendObject through the copy constructor.
        /// </summary>
        internal virtual ExtendObject DeepClone(ExtendObjects parent)
        {
            return new ExtendObject(this, parent);
        }

        #region IXmlSerializable implementation

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Acts only when the reader is on the expected element. On anything else it returns
            // without consuming that element.
            if (reader.IsStartElement(ServiceLookupResource.ExtendObject))
            {
                // An empty element is skipped whole, leaving name, type and all three parts as
                // they were.
                if (!reader.IsEmptyElement)
                {
                    // Attributes must be read here, before ReadStartElement moves past the start
                    // tag.
                    Name = reader.GetAttribute(ServiceLookupResource.Name);
                    Type = reader.GetAttribute(ServiceLookupResource.Type);

                    reader.ReadStartElement();
                    if (reader.IsStartElement(ServiceLookupResource.MetaData))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetaData>();
                        MetaData = (MetaData)serializer.Deserialize(reader);
                    }
                    else
                    {
                        // A missing part becomes null, replacing the constructor's empty default.
                        // Parts must come in this order, metadata, properties, methods. One out of
                        // order is left unread, so ReadEndElement meets it instead of the end tag
                        // and throws.
                        MetaData = null;
                    }
                    if (reader.IsStartElement(ServiceLookupResource.ExtendProperties))
                    {
                        Type type = null;
                        // An optional Class attribute names a derived collection type. If the name
                        // resolves, that type's serializer is used. Otherwise the base type's
                        // serializer is used.
                        string className = reader.GetAttribute(ServiceLookupResource.Class);
                        if (className != null)
                        {
                            type = ResolveDerivedType(className, typeof(ExtendProperties));
                        }
                        System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer(type == null ? typeof(ExtendProperties).TypeHandle : type.TypeHandle);
                        ExtendProperties = (ExtendProperties)serializer.Deserialize(reader);
                    }
                    else
                    {
                        ExtendProperties = null;
                    }

                    if (reader.IsStartElement(ServiceLookupResource.ExtendMethods))
                    {
                        Type type = null;
                        string className = reader.GetAttribute(ServiceLookupResource.Class);
                        if (className != null)
                        {
                            type = ResolveDerivedType(className, typeof(ExtendMethods));
                        }
                        System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer(type == null ? typeof(ExtendMethods).TypeHandle : type.TypeHandle);
                        ExtendMethods = (ExtendMethods)serializer.Deserialize(reader);
                    }
                    else
                    {
                        ExtendMethods = null;
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        private static Type ResolveDerivedType(string className, Type baseType)
        {
            // With false, an unknown name yields null instead of an exception, and the caller
            // falls back to the base type. A known type not derived from the base throws
            // InvalidCastException.
            Type type = System.Type.GetType(className, false);
            if (type != null && !baseType.IsAssignableFrom(type))
            {
                throw new InvalidCastException("The type '" + className + "' is not derived from '" + baseType.FullName + "'.");
            }
            return type;
        }

        public void WriteXml(XmlWriter writer)
        {
            Type type = this.GetType();
            // Only a subclass writes its assembly-qualified class name. The element itself is
            // written by the caller, as IXmlSerializable requires, so only attributes and children
            // are written here.
            if (type != typeof(ExtendObject))
            {
                writer.WriteAttributeString(ServiceLookupResource.Class, type.AssemblyQualifiedName);
            }

            writer.WriteAttributeString(ServiceLookupResource.Name, Name);
            writer.WriteAttributeString(ServiceLookupResource.Type, Type);
            // Parts are written in the order ReadXml expects, and a null part is left out, which
            // ReadXml reads back as null.
            if (MetaData != null)
            {
                System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetaData>();
                serializer.Serialize(writer, MetaData);
            }
            if (ExtendProperties != null)
            {
                System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ExtendProperties>();
                serializer.Serialize(writer, ExtendProperties);
            }
            if (ExtendMethods != null)
            {
                System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ExtendMethods>();
                serializer.Serialize(writer, ExtendMethods);
            }
        }

        #endregion
    }
}
