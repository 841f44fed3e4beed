using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Represents a data type
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "tref", Namespace = TypeRef._namespace)]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class TypeRef : MemberRefBase, IItemFlags
    {
        private const string _namespace = "urn:SourceCode/ComponentModel";

        DataType _dataType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        TypeRef _baseType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Version _version;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ComplexTypeFlags _flags;

        /// <summary>
        /// Gets the text shown in the debugger
        /// </summary>
        internal override string DebuggerDisplay
        {
            get
            {
                // Unlike ToString, the namespace is not checked: Namespace "urn:a", Name "Int32",
                // version 1.0 shows "{urn:a}Int32 version 1.0", and an empty namespace shows
                // "{}Int32".
                var version = _version == null ? "" : " version " + _version;
                return string.Format("{{{0}}}{1}{2}", Namespace, Name, version);
            }
        }

        /// <summary>
        /// Parameterless path used by XML serialization; DataType starts as Object until a value is
        /// read.
        /// </summary>
        public TypeRef() { _dataType = DataType.Object; }

        /// <summary>
        /// Creates a <see cref="TypeRef"/> object based on an Item
        /// </summary>
        /// <param name="item">Item Defintion</param>
        public TypeRef(ComplexType item) :
            this(item.Name, item.Namespace, item.BaseType)
        {
            // The chained constructor has already resolved DataType; these copy only descriptive
            // state from the item.
            Flags = item.Flags;
            Scope = item.Scope;
            Version = item.Version;
            DisplayName = item.DisplayName;
        }
        /// <summary>
        /// Creates a <see cref="TypeRef"/> object based on the <see cref="DataType"/>
        /// </summary>
        /// <param name="type">Simple Type</param>
        public TypeRef(DataType type)
            : base(Enum.GetName(typeof(DataType), type), _namespace)
        {
            DataType = type;
        }
        /// <summary>
        /// Creates a <see cref="TypeRef"/> object based on a Name and Namespace
        /// </summary>
        public TypeRef(string name, string ns) : this(name, ns, null) { }
        /// <summary>
        /// Creates a <see cref="TypeRef"/> object based on a Name, Namespace and other Type
        /// </summary>
        public TypeRef(string name, string ns, TypeRef baseType)
            : base(name, ns)
        {
            BaseType = baseType;
            // DataType is looked up from the model once, here, after BaseType is assigned.
            DataType = GetDataType(this);
        }
        /// <summary>
        /// Creates a <see cref="TypeRef"/> object based on a Name, Namespace and other Type with display name
        /// </summary>
        /// <remarks>
        /// Used for cross-scope references
        /// </remarks>
        public TypeRef(string name, string ns, string displayName, TypeRef baseType)
            : this(name, ns, baseType)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// Gets or sets the base type.
        /// </summary>
        /// <value>A <see cref="TypeRef"/>.</value>
        /// <seealso cref="TypeRef"/>
        public TypeRef BaseType
        {
            get { return _baseType; }
            set { ChangeProperty("BaseType", ref _baseType, value, AssociationType.BaseType); }
        }
        /// <summary>
        /// Gets or sets the simple type.
        /// </summary>
        public DataType DataType
        {
            get { return _dataType; }
            internal set { ChangeProperty("DataType", ref _dataType, value, AssociationType.None); }
        }
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public Version Version
        {
            get { return _version; }
            set { ChangeProperty("Version", ref _version, value, AssociationType.None); }
        }
        /// <summary>
        /// Gets or sets the flags.
        /// </summary>
        public ComplexTypeFlags Flags
        {
            get { return _flags; }
            set { ChangeProperty("Flags", ref _flags, value, AssociationType.None); }
        }

        /// <summary>
        ///	Convert a <see cref="DataType"/> to a <see cref="System.Type"/>
        /// </summary>
        public Type GetTypeFromDataType(DataType type)
        {
            // Several kinds share a runtime type (Date and DateTime, XML and String), so
            // converting back with GetDataType(Type) cannot recover Date or XML.
            switch (type)
            {
                case DataType.Boolean: return typeof(bool);
                case DataType.DateTime:
                case DataType.Date:
                    return typeof(DateTime);
                case DataType.Time: return typeof(TimeSpan);
                case DataType.Decimal: return typeof(decimal);
                case DataType.Double: return typeof(double);
                case DataType.SByte: return typeof(sbyte);
                case DataType.Url: return typeof(Uri);
                case DataType.Object: return typeof(object);
                case DataType.Byte: return typeof(byte);
                case DataType.Char: return typeof(char);
                case DataType.Single: return typeof(float);
                case DataType.UInt16: return typeof(ushort);
                case DataType.UInt32: return typeof(uint);
                case DataType.UInt64: return typeof(ulong);
                case DataType.Int16: return typeof(short);
                case DataType.Int32: return typeof(int);
                case DataType.Int64: return typeof(long);
                case DataType.XML:
                case DataType.Xml:
                case DataType.Html: return typeof(string);
                case DataType.String:
                case DataType.Text: return typeof(string);
                case DataType.Binary:
                case DataType.BinaryData: return typeof(byte[]);
                case DataType.GUID:
                case DataType.Guid: return typeof(Guid);
                default:
                    return typeof(object);
            }
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        protected TypeRef(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Entries are matched by name, so order does not matter and names written by the base
            // class are skipped. Each value goes through its property setter, so ChangeProperty
            // runs during deserialization too.
            foreach (SerializationEntry entry in info)
                switch (entry.Name)
                {
                    case "BaseType": BaseType = (TypeRef)entry.Value; break;
                    case "Version": Version = (Version)entry.Value; break;
                    case "DataType": DataType = (DataType)entry.Value; break;
                    case "Flags": Flags = (ComplexTypeFlags)Convert.ToInt64(entry.Value); break;
                }
        }

        /// <summary>
        /// Base navigation of a visitor
        /// </summary>
        /// <param name="visitor">Visitor object</param>
        protected override void OnAccept(IVisitor visitor)
        {
            // Only the base type is visited; a type with no base visits nothing.
            if (BaseType != null)
                visitor.Visit(BaseType);
        }

        /// <summary>
        /// Serialization support
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("BaseType", _baseType, typeof(TypeRef));
            info.AddValue("Version", _version);
            // DataType and Flags are written as int; the constructor above casts them back, which
            // relies on each enum's underlying type being int.
            info.AddValue("DataType", (int)_dataType);
            info.AddValue("Flags", (long)_flags);
        }

        /// <summary>
        /// Overridden by subclasses to supply clone logic
        /// </summary>
        protected override object OnClone()
        {
            var clone = (TypeRef)base.OnClone();
            clone.BaseType = BaseType.CreateClone();
            clone.DataType = DataType;
            clone.Flags = Flags;
            return clone;
        }

        /// <summary>
        /// Returns the <see cref="DataType"/> of a <see cref="TypeRef"/> from the object model
        /// </summary>
        /// <param name="typeRef">Type to check</param>
        /// <returns>Data Type</returns>
        public static DataType GetDataType(TypeRef typeRef)
        {
            // Resolves the reference through the default query context; a name it cannot resolve
            // gives Object.
            var item = StandardQueryContext.Default.GetItem(GetItemOptions.Create(typeRef));
            if (item.Result != null)
            {
                if (item.Result.Name.Equals("Guid", StringComparison.OrdinalIgnoreCase)) return DataType.GUID;
                if (item.Result.Name == "Url") return DataType.Url;
                if (item.Result.Name == "XML") return DataType.XML;
                // Must run before the switch: a list of Byte is Binary, while a plain Byte
                // reference falls to the "Byte" case below.
                if (item.Result.Name == "Binary" || (item.Result.Name == "Byte" && typeRef is ListOfTypeRef)) return DataType.Binary;
                switch (item.Result.Name)
                {
                    case "Boolean":
                        return DataType.Boolean;
                    case "String":
                        return DataType.String;
                    case "Char":
                        return DataType.Char;
                    case "Byte":
                        return DataType.Byte;
                    case "SByte":
                        return DataType.SByte;
                    case "Int16":
                        return DataType.Int16;
                    case "Int32":
                        return DataType.Int32;
                    case "UInt16":
                        return DataType.UInt16;
                    case "UInt32":
                        return DataType.UInt32;
                    case "Int64":
                        return DataType.Int64;
                    case "UInt64":
                        return DataType.UInt64;
                    case "DateTime":
                        return DataType.DateTime;
                    case "Decimal":
                        return DataType.Decimal;
                    case "Single":
                        return DataType.Single;
                    case "Double":
                        return DataType.Double;
                    case "Date":
                        return DataType.Date;
                    case "Time":
                        return DataType.Time;
                }
            }
            return DataType.Object;
        }
        /// <summary>
        /// Returns the <see cref="DataType"/> from a <see cref="Type"/>, or for simple types
        /// </summary>
        /// <param name="type">Type to check</param>
        public static DataType GetDataType(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            // Guid has no TypeCode of its own, so it is matched by name before the switch,
            // ignoring case.
            if (type.Name.Equals("Guid", StringComparison.OrdinalIgnoreCase)) return DataType.GUID;
            if (type.Name == "Url") return DataType.Url;
            if (type.Name == "XML") return DataType.XML;
            // Arrays report TypeCode.Object, so byte[] must be caught here or it would map to
            // Object; other arrays still fall through to Object.
            if (type.IsArray && type.GetElementType().Name == "Byte") return DataType.Binary;

            // Enums report the TypeCode of their underlying integer, so an enum maps to the
            // matching integer DataType. TimeSpan and Uri report Object, and Uri's name is "Uri",
            // so the Time and Url kinds map back to Object.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return DataType.Boolean;
                case TypeCode.String: return DataType.String;
                case TypeCode.Char: return DataType.Char;
                case TypeCode.Byte: return DataType.Byte;
                case TypeCode.SByte: return DataType.SByte;
                case TypeCode.Int16: return DataType.Int16;
                case TypeCode.Int32: return DataType.Int32;
                case TypeCode.UInt16: return DataType.UInt16;
                case TypeCode.UInt32: return DataType.UInt32;
                case TypeCode.Int64: return DataType.Int64;
                case TypeCode.UInt64: return DataType.UInt64;
                case TypeCode.DateTime: return DataType.DateTime;
                case TypeCode.Decimal: return DataType.Decimal;
                case TypeCode.Single: return DataType.Single;
                case TypeCode.Double: return DataType.Double;
                case TypeCode.Object: return DataType.Object;
                // null is rejected above, so in practice only TypeCode.DBNull reaches this throw.
                default:
                    throw new ArgumentException(Resources.ErrorTypeNotSimpleType);
            }
        }

        /// <summary>
        /// Gets the item type of this member reference
        /// </summary>
        public override ItemTypes ItemType
        {
            get { return ItemTypes.TypeReference; }
        }
        /// <summary>
        /// Gets the hash code for this object
        /// </summary>
        public override int GetHashCode()
        {
            // Flags are left out of both the hash and Equals, so references differing only in
            // flags compare equal.
            return AdvancedMath.CalculateHashCode(base.GetHashCode(), BaseType, Version, DataType);
        }
        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as TypeRef;
            return other != null &&
                base.Equals(other) &&
                BaseType.IsEqual(other.BaseType) &&
                _version.IsEqual(other._version) &&
                _dataType.IsEqual(other._dataType);
        }
        /// <summary>
        /// Gets the <see cref="ComplexType"/> that this member reference refers to, from the object model
        /// </summary>
        public ComplexType GetItem()
        {
            // A null result gives null; a result that is not a ComplexType throws
            // InvalidCastException.
            return (ComplexType)Model.GetItem(GetItemOptions.Create(this)).Result;
        }
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            // Recurses down the base chain, e.g. "{urn:a}Order: {urn:a}Base"; the braces are
            // omitted when the namespace is null or empty.
            var str = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(Namespace))
                str.AppendFormat("{{{0}}}", Namespace);
            str.Append(Name);
            if (BaseType != null)
            {
                str.Append(": ");
                str.Append(BaseType.ToString());
            }
            return str.ToString();
        }
    }
}
