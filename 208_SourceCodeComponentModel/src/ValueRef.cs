using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Defines a reference to a typed value
    /// </summary>
#if (!SILVERLIGHT)
    [Serializable]
#endif
    [XmlRoot("valueref", Namespace = "urn:SourceCode/ComponentModel")]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class ValueRef : RefBase
    {
        #region Static Members
        /// <summary>
        /// Gets an empty value reference
        /// </summary>
        [NonSerialized]
        public static readonly ValueRef Empty = new ValueRef("*");
        #endregion

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        object _value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DataType _dataType;

        #endregion

        #region DebuggerDisplay

        internal override string DebuggerDisplay
        {
            get { return String.Format("{0}({1})", _dataType, _value); }
        }

        #endregion

        #region Constructors

        internal ValueRef()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="ValueRef"/>
        /// </summary>
        /// <param name="type">Indicates the type of the data.</param>
        /// <param name="value">Specifies the value to attach to this reference</param>
        /// <remarks>The value is automatically cast to data type specified</remarks>
        public ValueRef(DataType type, object value)
        {
            Name = "Value";
            _dataType = type;
            Value = value;
        }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.String"/> type
        /// </summary>
        /// <param name="value">The value of the string being created</param> 
        public ValueRef(string value) :
            this(DataType.String, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Boolean"/> type
        /// </summary>
        /// <param name="value">The value of the boolean being created</param> 
        public ValueRef(bool value) :
        this(DataType.Boolean, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.DateTime"/> type
        /// </summary>
        /// <param name="value">The value of the datetime being created</param> 
        public ValueRef(DateTime value) :
            this(DataType.DateTime, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Int16"/> type
        /// </summary>
        /// <param name="value">The value of the short being created</param> 
        public ValueRef(Int16 value) :
            this(DataType.Int16, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Int32"/> type
        /// </summary>
        /// <param name="value">The value of the int being created</param> 
        public ValueRef(Int32 value) :
            this(DataType.Int32, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Int64"/> type
        /// </summary>
        /// <param name="value">The value of the long being created</param> 
        public ValueRef(Int64 value) :
            this(DataType.Int64, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Decimal"/> type
        /// </summary>
        /// <param name="value">The value of the decimal being created</param> 
        public ValueRef(Decimal value) :
            this(DataType.Decimal, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.UInt16"/> type
        /// </summary>
        /// <param name="value">The value of the ushort being created</param> 
        public ValueRef(UInt16 value) :
            this(DataType.UInt16, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.UInt32"/> type
        /// </summary>
        /// <param name="value">The value of the uint being created</param> 
        public ValueRef(UInt32 value) :
            this(DataType.UInt32, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.UInt64"/> type
        /// </summary>
        /// <param name="value">The value of the ulong being created</param> 
        public ValueRef(UInt64 value) :
            this(DataType.UInt64, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Char"/> type
        /// </summary>
        /// <param name="value">The value of the char being created</param> 
        public ValueRef(Char value) :
            this(DataType.Char, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Byte"/> type
        /// </summary>
        /// <param name="value">The value of the byte being created</param> 
        public ValueRef(Byte value) :
            this(DataType.Byte, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.SByte"/> type
        /// </summary>
        /// <param name="value">The value of the sbyte being created</param> 
        public ValueRef(SByte value) :
            this(DataType.SByte, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Single"/> type
        /// </summary>
        /// <param name="value">The value of the float being created</param> 
        public ValueRef(Single value) :
            this(DataType.Single, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Double"/> type
        /// </summary>
        /// <param name="value">The value of the double being created</param> 
        public ValueRef(Double value) :
            this(DataType.Double, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Binary"/> type
        /// </summary>
        /// <param name="value">The value of the binary data being created</param> 
        public ValueRef(Byte[] value) :
            this(DataType.Binary, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.GUID"/> type
        /// </summary>
        /// <param name="value">The value of the guid being created</param> 
        public ValueRef(Guid value) :
            this(DataType.GUID, value)
        { }

        /// <summary>
        /// Creates a new instance of ValueRef with a <see cref="DataType.Url"/> type
        /// </summary>
        /// <param name="value">The value of the url being created</param> 
        public ValueRef(Uri value) :
            this(DataType.Url, value)
        { }

        #endregion

        #region ISerializable

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueRef"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:SerializationInfo"/></param>
        /// <param name="context">The <see cref="StreamingContext"/></param>
        /// <exception cref="ArgumentNullException">
        ///     The <paramref name="info"/> parameter is null.
        /// </exception>
        /// <exception cref="SerializationException">
        ///     The class name is null or <see cref="P:Exception.HResult"/> is zero (0).
        /// </exception>
#if (!SILVERLIGHT)
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
#endif
        protected ValueRef(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _dataType = (DataType)info.GetValue("DataType", typeof(DataType));
            Value = info.GetValue("Value", typeof(object));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the type of the current data type
        /// </summary>
        public DataType DataType
        {
            get { return _dataType; }
            internal set { _dataType = value; }
        }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public Object Value
        {
            get { return _value; }
            internal set
            {
                object val = ValidateCast(value);
                ChangeProperty("Value", ref _value, val, AssociationType.None);
            }
        }

        #endregion

        #region Methods

        private object ValidateCast(object value)
        {
            switch (DataType)
            {
                case DataType.Byte:
                    return value == null ? (byte)0 : Convert.ToByte(value);

                case DataType.Char:
                    return value == null ? (char)0 : Convert.ToChar(value);

                case DataType.SByte:
                    return value == null ? (sbyte)0 : Convert.ToSByte(value);

                case DataType.Object:
                case DataType.Any:
                    return value == null ? null : value;

                case DataType.Boolean:
                case DataType.YesNo:
                    return value == null ? false : Convert.ToBoolean(value);

                case DataType.DateTime:
                case DataType.Date:
                    return value == null ? new DateTime() : Convert.ToDateTime(value);

                case DataType.Time:
                    return value == null ? new DateTime().TimeOfDay : value is TimeSpan ? value : Convert.ToDateTime(value).TimeOfDay;

                case DataType.Decimal:
                case DataType.Number:
                    return value == null ? 0M : Convert.ToDecimal(value);

                case DataType.Single:
                    return value == null ? 0.0F : Convert.ToSingle(value);

                case DataType.Double:
                    return value == null ? 0.0 : Convert.ToDouble(value);

                case DataType.Int16:
                    return value == null ? (Int16)0 : Convert.ToInt16(value);

                case DataType.Int32:
                case DataType.Int:
                    return value == null ? (Int32)0 : Convert.ToInt32(value);

                case DataType.Int64:
                    return value == null ? (Int64)0 : Convert.ToInt64(value);

                case DataType.UInt16:
                    return value == null ? (UInt16)0 : Convert.ToUInt16(value);

                case DataType.UInt32:
                    return value == null ? (UInt32)0 : Convert.ToUInt32(value);

                case DataType.UInt64:
                    return value == null ? (UInt64)0 : Convert.ToUInt64(value);

                case DataType.XML:
                case DataType.Xml:
                case DataType.Html:
                    return value is string || value == null ? value : Convert.ToString(value);

                case DataType.String:
                case DataType.Text:
                case DataType.Memo:
                    return value is string || value == null ? value : Convert.ToString(value);

                case DataType.Binary:
                case DataType.BinaryData:
                    return value is Byte[] || value == null ? value : Convert.FromBase64String(value.ToString());

                case DataType.GUID:
                case DataType.Guid:
                    {
                        if (value is Guid)
                            return value;
                        else if (value is string)
                            return new Guid(value.ToString());

                        return Guid.Empty;
                    }

                case DataType.Url:
                    {
                        if (value is Uri)
                            return value;
                        else if (value is string)
                            return new Uri(value.ToString());

                        return null;
                    }

                default:
                    throw new InvalidCastException(string.Format(Resources.ErrorValueCannotBeCasted, Enum.GetName(typeof(DataType), this.DataType), (value == null ? "{null}" : value.GetType().FullName)));
            }
        }

        #endregion

        #region OnAccept

        /// <summary>
        /// Called when the current object accepts a visitor
        /// </summary>
        /// <param name="visitor">A reference to a <see cref="IVisitor"/> object</param>
        protected override void OnAccept(IVisitor visitor)
        {
        }

        #endregion

        #region ModelItemType

        /// <summary>
        /// <value name="ModelItemType"/>
        /// </summary>
        public override ItemTypes ItemType
        {
            get { return ItemTypes.ValueReference; }
        }

        #endregion

        #region GetObjectData
        /// <summary>
        /// Sets the <see cref="T:SerializationInfo"/> with information about the current instance
        /// </summary>
        /// <param name="info">The <see cref="T:SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The <see cref="T:StreamingContext"/> for this serialization.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is null.
        /// </exception>
        /// <exception cref="SecurityException">The caller does not have the required permission.
        /// </exception>
#if (!SILVERLIGHT)
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
#endif
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Value", _value);
            info.AddValue("DataType", _dataType);
        }

        /// <summary>
        /// Clones this instance and returns a new copy
        /// </summary>
        protected override object OnClone()
        {
            var clone = (ValueRef)base.OnClone();
            clone._dataType = this.DataType;
            clone.Value = Value;

            return clone;
        }

        #endregion

        #region HashCode and Equals

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(
                base.GetHashCode(),
                _dataType,
                _value
              );
        }

        /// <summary>
        /// Checks for equality between this and another object
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as ValueRef;

            if (item == null) return false;

            return (base.Equals(item)
                && _dataType.IsEqual(item._dataType)
                && Value.IsEqual(item.Value)
                );
        }

        #endregion

        #region IsEmpty
        /// <summary>
        /// Returns a boolean indicating if the value represent is in a "un-initialized" state
        /// </summary>
        /// <value>Returns a boolean indicating if the value represent is in a "un-initialized" state</value>
        /// <remarks>For example, string.Empty and Guid.Empty results in IsEmpty returning true</remarks>
        public bool IsEmpty
        {
            get
            {
                switch (DataType)
                {
                    case DataType.GUID:
                    case DataType.Guid:
                        if (Value == null || new Guid(Value.ToString()) == Guid.Empty)
                            return true;
                        return false;
                    case DataType.String:
                    case DataType.XML:
                    case DataType.Text:
                    case DataType.Html:
                    case DataType.Xml:
                        return (Value != null && !String.IsNullOrEmpty(Value.ToString())) ? false : true;
                    case DataType.Binary:
                    case DataType.BinaryData:
                        return (Value != null && Value is byte[]) ? false : true;
                    default:
                        return Value != null ? false : true;
                }
            }
        }
        #endregion
   }
}
