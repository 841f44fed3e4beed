using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    /// <summary>
    /// Basic property class containing properties about smartobject properties...acts as the base type
    /// for all properties in a smartobject
    /// </summary>
    [Serializable, XmlRoot("property")]
    public class Property : MarshalByRefObject, IXmlSerializable
    {
        #region Fields

        private Properties _parent;
        private string _name;
        private string _type;
        private string _extendtype;
        private object _value;
        private bool _isClear;
        private SoType _sotype;
        private MetaData _metadata;
        private Mapping _mapping;
        private ValueBehaviour _valueBehaviour;       

        #endregion Fields

        #region Events

        internal event EventHandler<NameKeyChangedEventArgs> OnNameChanged;

        #region Support Types

        internal sealed class NameKeyChangedEventArgs : EventArgs
        {
            public readonly string OldName;
            public readonly string NewName;
            public NameKeyChangedEventArgs(string oldName, string newName) { OldName = oldName; NewName = newName; }
        }

        private sealed class ValueTypeBinder : SerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                var type = System.Type.GetType(typeName + ", " + assemblyName, false);
                // Only primitives, string, decimal, Guid, DateTime, TimeSpan, DateTimeOffset,
                // DBNull and byte[] are bound. Any other type named in the stream throws before it
                // is built, so a value of any other type written by WriteData cannot be read back.
                if (type != null && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) ||
                    type == typeof(Guid) || type == typeof(DateTime) || type == typeof(TimeSpan) ||
                    type == typeof(DateTimeOffset) || type == typeof(DBNull) || type == typeof(byte[])))
                    return type;

                throw new SerializationException("Type is not allowed in the value stream: " + typeName);
            }
        }

        #endregion Support Types

        #endregion Events

        #region Constructors

        /// <summary>
        /// Creates a Property without a name
        /// </summary>
        public Property() : this(string.Empty) { }

        /// <summary>
        /// Creates a Property
        /// </summary>
        public Property(string name) : this(name, string.Empty, SoType.Text, new MetaData()) { }

        /// <summary>
        /// Creates a Property
        /// </summary>
        public Property(string name, string type, SoType sotype, MetaData metadata)
        {
            Name = name;
            Type = type;
            Value = null;
            SoType = sotype;
            MetaData = metadata ?? new MetaData();
        }

        /// <summary>
        /// Creates a Property from a PropertyInfo object
        /// </summary>
        public Property(PropertyInfo property) : this(property, false)
        {
        }

        /// <summary>
        /// Creates a Property from a PropertyInfo object
        /// </summary>
        public Property(PropertyInfo property, bool inhert)
        {
            // Extract the custom attribute for the property
            var customs = property.GetCustomAttributes(typeof(PropertyAttribute), false);

            // Only the first PropertyAttribute is used. Without one the property stays unnamed,
            // with a null Type and MetaData.
            var customProperties = customs;
            if (customProperties != null && customProperties.Length > 0)
            {
                // Override with custom property configurations
                var attr = customProperties[0] as PropertyAttribute;
                Name = attr.Name;
                Type = property.PropertyType.AssemblyQualifiedName;
                Value = null;
                SoType = attr.SoType;
                MetaData = new MetaData(attr.DisplayName, attr.Description);
                // System.Reflection type, propName, returnType, index params can be retrieved from the meta data
                MetaData.ServiceProperties.Add("proptype", property.PropertyType.AssemblyQualifiedName);
                MetaData.ServiceProperties.Add("propname", property.Name);
                object[] indexParams = property.GetIndexParameters();
                                        
                if (indexParams != null && indexParams.Length > 0)
                {
                    foreach (var i in indexParams)
                    {
                        // The entry records the type of the parameter object itself, not its
                        // declared parameter type. Adding the same key twice can throw, depending
                        // on how ServiceProperties handles duplicates.
                        MetaData.ServiceProperties.Add("indexparamtype", i.GetType().AssemblyQualifiedName);
                    }
                }

                //constructor dictates required value setting behaviour for values which were identified as scnull
                Value = null;
            }
            else
            {
                // Use default configurations...
                Name = null;
                Type = null;
                MetaData = null;
                Value = null;
            }
        }

        /// <summary>
        /// This constructor is provided to facilitate the DeepClone functionality
        /// It doesn't deep clone any events handlers.
        /// </summary>
        /// <param name="progenitor"></param>
        protected Property(Property progenitor, Properties parent)
        {
            if (progenitor == null) throw new ArgumentNullException("progenitor");
            _parent = parent;
            _name = progenitor._name;
            _type = progenitor._type;
            _extendtype = progenitor._extendtype;
            // The value is copied by reference; only MetaData and Mapping are cloned. Event
            // handlers are not copied.
            _value = progenitor.Value;
            _isClear = progenitor._isClear;
            _sotype = progenitor._sotype;
            _valueBehaviour = progenitor._valueBehaviour;

            if (progenitor._metadata != null)
                _metadata = progenitor._metadata.DeepClone();

            if (progenitor._mapping != null)
                _mapping = progenitor._mapping.DeepClone();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the Property's parent properties object
        /// </summary>
        public Properties Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// Gets or the name of Property.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // Ordinal compare, so a change of case alone still raises OnNameChanged. The event
                // carries the old name and is raised before the field changes, letting a keyed
                // owner re-key the entry.
                if (string.Compare(value, _name, StringComparison.Ordinal) != 0)
                    OnNameChanged?.Invoke(this, new NameKeyChangedEventArgs(_name, value));

                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the Property data type. This will default to 'System.String'
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Gets or sets the ExtendType for this property
        /// </summary>
        public string ExtendType
        {
            get { return _extendtype; }
            set { _extendtype = value; }
        }


        /// <summary>
        /// Gets or sets the mapping object
        /// </summary>
        protected Mapping Mapping
        {
            get { return _mapping; }
            set { _mapping = value; }
        }

        /// <summary>
        /// Gets or sets the Property's object value
        /// </summary>
        public virtual object Value
        {
            get { return _value; }
            set
            {
                // Any value whose text is "scnull" in any casing clears the property instead of
                // being stored. It sets IsClear and leaves the value null. A later non-null value
                // resets the clear flag.
                if (value != null && value.ToString().ToLowerInvariant() == "scnull")
                {
                    _value = null; _isClear = true;
                    return;
                }
                if (value != null) _isClear = false;
                _value = value;
            }
        }
            

        /// <summary>
        /// Gets or sets the IsClear property on the property, used when wanting
        /// to clear a property on an existing smart object.
        /// </summary>
        public bool IsClear
        {
            get { return _isClear; }
        }

        /// <summary>
        /// Gets or sets the value behaviour for the property!
        /// </summary>
        public ValueBehaviour ValueBehaviour
        {
            get { return _valueBehaviour; }
            set { _valueBehaviour = value; }
        }

        /// <summary>
        /// Gets or sets the SoType of the property
        /// </summary>
        public SoType SoType
        {
            get { return _sotype; }
            set { _sotype = value; }
        }

        /// <summary>
        /// Gets or sets the MetaData for this property
        /// </summary>
        public MetaData MetaData
        {
            get { return _metadata; }
            set { _metadata = value; }
        }

        internal virtual string Class
        {
            get
            {
                Type t = GetType();
                if (t == typeof(Property))
                    return null;

                // Class is null for Property and for the subclass that matches its SoType. Any
                // other type or pairing writes its assembly-qualified name as the class attribute.
                if (SoType == SoType.File)
                {
                    if (t == typeof(FileProperty))
                        return null;
                }
                else if (SoType == SoType.Image)
                {
                    if (t == typeof(ImageProperty))
                        return null;
                }
                else if (SoType == SoType.HyperLink)
                {
                    if (t == typeof(HyperlinkProperty))
                        return null;
                }

                return t.AssemblyQualifiedName;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Performs merge between two properties
        /// </summary>
        /// <param name="source"></param>
        public void Merge(Property source)
        {
            if (source == null)
                return;

            // Merge overwrites only where the source field is non-null, so a null in the source
            // never erases a value here. IsClear, SoType and ValueBehaviour are always taken from
            // the source.
            if (source._name != null)
                _name = source._name;

            if (source._type != null)
                _type = source._type;

            if (source._extendtype != null)
                _extendtype = source._extendtype;

            if (source._value != null)
                _value = source._value;

            _isClear = source._isClear;
            _sotype = source._sotype;

            if (source._metadata != null)
            {
                if (_metadata == null)
                    _metadata = new MetaData();
                MetaData.Merge(source._metadata);
            }

            if (source._mapping != null)
            {
                if (_mapping == null)
                    _mapping = new Mapping();
                Mapping.Merge(source._mapping);
            }
       
            _valueBehaviour = source._valueBehaviour;
        }

        public override int GetHashCode()
        {
            // Hash and equality use Name only, so a null Name throws here. Equals also matches a
            // plain string equal to the name. That asymmetry lets a collection search by name, but
            // the string side will not match back.
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is Property) ? Name.Equals(((Property)obj).Name) : Name.Equals(obj);
        }

        internal void BindProperty(DataTable sourceTbl)
        {
        }

        /// <summary>
        /// Gets the value of the property with reflection
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public virtual object GetProperty(object target)
        {
            // This relies on the "proptype" and "propname" entries added by the PropertyInfo
            // constructor. A property built any other way has no such keys.
            var propTypeAsString = (string)MetaData.ServiceProperties["proptype"];
            var propName = (string)MetaData.ServiceProperties["propname"];
            var propRealType = System.Type.GetType(propTypeAsString);
            var p = target.GetType().GetProperty(propName, propRealType);
            if (p == null)
                return null;
            // When the member exists but cannot be read, an empty string is returned instead of
            // null, so the caller can tell the two cases apart.
            return p.CanRead ? p.GetValue(target, null) : string.Empty;
        }

        /// <summary>
        /// Sets the value of the property with reflection
        /// </summary>
        /// <param name="target"></param>
        public virtual void SetProperty(object target)
        {
            var propTypeAsString = (string)MetaData.ServiceProperties["proptype"];
            var propName = (string)MetaData.ServiceProperties["propname"];
            var p = target.GetType().GetProperty(propName, System.Type.GetType(propTypeAsString));
            if (p.CanWrite)
                p.SetValue(target, GetValueAsObject(p.PropertyType, Value as string), null);
        }

        /// <summary>
        /// Helper method to get the value of a object, it handles nullable types.
        /// </summary>
        /// <param name="objType">Type of the object to return.</param>
        /// <param name="value">The object value as a string.</param>
        /// <returns></returns>
        public static object GetValueAsObject(Type objType, string value)
        {
            //If the value is null or empty we ignore it...
            if(string.IsNullOrEmpty(value))
                return value;

            var type = objType;
            var objIsNullable = false;

            // Handle the Nullable<T>, get the generic type.
            if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                type = Nullable.GetUnderlyingType(type);
                objIsNullable = true;
            }

            if (type.Equals(typeof (Guid)))
            {
                return new Guid(value);
            }
            if (type.Equals(typeof (bool)))
            {
                switch (value.ToLowerInvariant())
                {
                    case "0":
                    case "no":
                    case "false":
                        return false;
                    case "1":
                    case "yes":
                    case "true":
                        return true;
                    default:
                        // Unrecognised text gives null for bool? but false for bool. For example
                        // "maybe" becomes null or false.
                        return objIsNullable ? null : (object) false;
                }
            }

            // Convert.ChangeType uses the current culture and throws on text it cannot parse, such
            // as "abc" for int.
            return Convert.ChangeType(value, type);
        }

        /// <summary>
        /// Formats the value of the property based on the SoType
        /// </summary>
        public void FormatValue()
        {
            SoType sotype = SoType;
            // && binds tighter than ||, so SoType.Default enters this block even with a null or
            // empty value. The later branches only run for other SoTypes.
            if (Value != null && Value.ToString() != string.Empty || sotype == SoType.Default)
            {

                // =====================
                // BOOLEAN YESNO
                // =====================
                // Stop user if custom property defined
                if (sotype == SoType.YesNo)
                {
                    switch (Value.ToString().ToLowerInvariant())
                    {
                        case "0": Value = false; break;
                        case "1": Value = true; break;
                        case "no": Value = false; break;
                        case "yes": Value = true; break;
                        case "false": Value = false; break;
                        case "true": Value = true; break;
                        default: Value = false; break;
                    }
                }

                // ========================
                // CONVERT STRING TO GUID
                // ========================
                if (sotype == SoType.AutoGuid || SoType == SoType.Guid)
                {
                    try
                    {
                        Value = new Guid(Value.ToString());
                    }
                    catch (Exception ex)
                    {
                        // Only the Guid text is kept in the message; the original exception is
                        // kept as the inner exception.
                        throw new Exception(string.Format("Not a valid GUID : [{0}]", Value), ex);
                    }
                }

                // ============================
                // CONVERT STRING TO TIMESPAN
                // ============================
                if (sotype == SoType.Time && DateTime.TryParse(Value.ToString(), out var dateTime))
                {
                    // Only the time of day is kept. The whole days are subtracted from the parsed
                    // ticks, so "2020-01-01 13:45" gives 13:45:00.
                    var t = new TimeSpan(dateTime.Ticks);
                    Value = t.Subtract(new TimeSpan(t.Days, 0, 0, 0));
                }
            }            
        }

        /// <summary>
        /// Returns the property as a DataColumn object
        /// </summary>
        public virtual DataColumn ToColumn
        {
            get
            {
                Type type = null;

                if (!String.IsNullOrEmpty(Type))
                    type = System.Type.GetType(Type, false, true);

                if (type != null)
                {
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        // this is a nullable type we need to return the real type like int32 not Nullable<int32>                        
                        var nProp = type.GetProperty("Value");
                        // For a Nullable type the column uses the underlying type, for example int
                        // for int?, with nulls allowed.
                        return new DataColumn(Name, System.Type.GetType(nProp.PropertyType.ToString())) { AllowDBNull = true };
                    }

                    // The column type is resolved again here without ignoring case, whereas the
                    // check above ignored it.
                    return new DataColumn(Name, System.Type.GetType(Type));
                }
                
                return new DataColumn(Name);
            }
        }

        internal virtual Property DeepClone(Properties parent)
        {
            return new Property(this, parent);
        }

        #endregion Methods

        #region IXmlSerializable Members

        /// <summary>
        /// Not supported
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reads the service Property from an XmlReader
        /// </summary>
        /// <param name="reader"></param>
        public virtual void ReadXml(XmlReader reader)
        {
            // Only a start element named property is read, and anything else is left untouched. An
            // empty element is skipped, leaving the previous name, type and value in place.
            if (!reader.IsStartElement(ServiceLookupResource.Property)) return;

            if (reader.IsEmptyElement) { reader.Skip(); return; }

            Name = reader.GetAttribute(ServiceLookupResource.Name);
            Type = reader.GetAttribute(ServiceLookupResource.Type);
            ExtendType = reader.GetAttribute(ServiceLookupResource.ExtendType);
            var _soType = reader.GetAttribute(ServiceLookupResource.SOType);
            // SOType is parsed ignoring case, which matches WriteXml writing the lower-case name.
            SoType = (!string.IsNullOrEmpty(_soType)) ? (SoType)Enum.Parse(typeof(SoType), _soType, true) : SoType.Default; //Optional
           
            reader.ReadStartElement(ServiceLookupResource.Property);

            // MetaData and Mapping must come before Value in the element order; a missing element
            // sets the field to null.
            MetaData = reader.IsStartElement(ServiceLookupResource.MetaData) ? (MetaData)SerializerCache.Instance.GetSerializer<MetaData>().Deserialize(reader) : null; //Optional

            _mapping = reader.IsStartElement(ServiceLookupResource.Mapping) ? (Mapping) SerializerCache.Instance.GetSerializer<Mapping>().Deserialize(reader) : null; //Optional
 
            if (reader.IsStartElement(ServiceLookupResource.Value))
            {
                if (!reader.IsEmptyElement)
                {
                    Type type = null;
                    if (!String.IsNullOrEmpty(Type))
                        type = System.Type.GetType(Type, false);
                    // An unknown or unresolvable Type reads the value as a string.
                    type = type ?? typeof(string);

                    reader.ReadStartElement(ServiceLookupResource.Value);
                    // Child markup is kept as raw XML text. This is the form WriteXml writes for
                    // image, file and hyperlink values.
                    var value = !reader.IsStartElement() ? reader.ReadString() : (string)reader.ReadOuterXml();
                    Value = GetValueAsObject(type, value);
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip(); //Skip this 
                }
            }
            else
            {
                Value = null;
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes an Property to as XML within the parent XmlWriter
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteXml(XmlWriter writer)
        {
            var objClass = Class;
            if (objClass != null)
                writer.WriteAttributeString(ServiceLookupResource.Class, objClass);

            writer.WriteAttributeString(ServiceLookupResource.Name, Name);
            writer.WriteAttributeString(ServiceLookupResource.Type, Type);

            if (ExtendType != null)
                writer.WriteAttributeString(ServiceLookupResource.ExtendType, ExtendType);

            writer.WriteAttributeString(ServiceLookupResource.SOType, Enum.GetName(typeof(SoType), SoType).ToLowerInvariant());

            if (this.MetaData != null)
                SerializerCache.Instance.GetSerializer<MetaData>().Serialize(writer, this.MetaData);

            if (_mapping != null)
                SerializerCache.Instance.GetSerializer<Mapping>().Serialize(writer, _mapping);

            if (Value != null)
            {
                // These property types store their value as an XML document, so it is written as
                // markup rather than escaped text.
                if (this.GetType() == typeof(ImageProperty) || this.GetType() == typeof(FileProperty) || this.GetType() == typeof(HyperlinkProperty))
                {
                    writer.WriteStartElement(ServiceLookupResource.Value);
                    Value.ToString().CreateXmlDocument(false).WriteTo(writer);
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteElementString(ServiceLookupResource.Value, Value.ToString());
                }
            }
        }

        internal void WriteData(BinaryWriter writer)
        {
            writer.Write(_name);
            writer.Write(ValueBehaviour.ToString());
            writer.Write(_isClear);

            // A cleared property writes no value flag at all. ReadData must read _isClear first to
            // know whether that flag follows.
            if (!_isClear)
            {
                // Despite its name, valueIsNull is true when a value is present. The flag written
                // is therefore "has value", which is what ReadData expects after _isClear.
                bool valueIsNull = true;
                //First check if null    
                if (_value == null) valueIsNull = false;
                writer.Write(valueIsNull); //convert to bool to signal null

                // The bool flag is tested rather than the value itself, so a value of 0 or false
                // is still written.
                if (valueIsNull) //bool test for null - dont comp as int value may be 0
                    FormatObject(writer);
            }
        }

        internal void ReadData(BinaryReader reader)
        {
            // The binary layout is name, ValueBehaviour name, IsClear, then an optional has-value
            // flag and length-prefixed bytes. Properties must be read in the same order they were
            // written, and a name mismatch stops the read.
            if (string.CompareOrdinal(reader.ReadString(), _name) != 0)
                throw new Exception("Stream was not built up correctly");

            ValueBehaviour = (ValueBehaviour)Enum.Parse(typeof(ValueBehaviour), reader.ReadString());
            _isClear = reader.ReadBoolean();
            
            //If this is not set to is clear and it has a value - read in the obj type and cast to obj
            if (!IsClear && reader.ReadBoolean())
            {
                //Not Null
                var iLen = reader.ReadInt32();
                // Assigning through Value means a stored string "scnull" clears the property again
                // on read.
                Value = GetObjectValue(reader.ReadBytes(iLen));
            }
        }

        private void FormatObject(BinaryWriter writer)
        {
            //Serialize the obj and convert to bytes and write to stream
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, _value); //write obj to stream
                // GetBuffer returns the whole internal buffer, which can be longer than the bytes
                // serialized. The length written is the buffer length, so the reader takes the
                // padding too. BinaryFormatter stops at its own end marker and ignores the rest.
                byte[] aBytes = ms.GetBuffer();
                writer.Write(aBytes.Length);
                writer.Write(aBytes);
            }
        }

        private object GetObjectValue(byte[] binArray)
        {
            using (MemoryStream ms = new MemoryStream(binArray))
            {
                var formatter = new BinaryFormatter { Binder = new ValueTypeBinder() };
                return formatter.Deserialize(ms);
            }
        }

        #endregion IXmlSerializable Member
    }
}
