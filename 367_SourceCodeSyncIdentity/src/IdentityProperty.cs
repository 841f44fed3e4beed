using System;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Identity.Enums;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.Sync.Identity
{
    /// <summary>
    /// A named, typed value for an identity. The value is kept boxed in a single field, and
    /// PropertyType records how to read it back.
    /// </summary>
    [DebuggerDisplay("IdentityProperty: {PropertyType}={Name}")]
    [DebuggerTypeProxy(typeof(IdentityPropertyDebugView))]
    public class IdentityProperty : IIdentityProperty
    {
        /// <summary>
        /// Maps the exact runtime type of a boxed value to its PropertyType for Create(object).
        /// Only these eighteen types are accepted; subclasses, enums and Nullable wrappers are not
        /// looked up.
        /// </summary>
        private static readonly Dictionary<RuntimeTypeHandle, PropertyType> s_typeToKind = new Dictionary<RuntimeTypeHandle, PropertyType>
        {
            [typeof(bool).TypeHandle] = PropertyType.Boolean,
            [typeof(char).TypeHandle] = PropertyType.Char,
            [typeof(sbyte).TypeHandle] = PropertyType.SByte,
            [typeof(byte).TypeHandle] = PropertyType.Byte,
            [typeof(short).TypeHandle] = PropertyType.Int16,
            [typeof(ushort).TypeHandle] = PropertyType.UInt16,
            [typeof(int).TypeHandle] = PropertyType.Int32,
            [typeof(uint).TypeHandle] = PropertyType.UInt32,
            [typeof(long).TypeHandle] = PropertyType.Int64,
            [typeof(ulong).TypeHandle] = PropertyType.UInt64,
            [typeof(float).TypeHandle] = PropertyType.Single,
            [typeof(double).TypeHandle] = PropertyType.Double,
            [typeof(decimal).TypeHandle] = PropertyType.Decimal,
            [typeof(DateTime).TypeHandle] = PropertyType.DateTime,
            [typeof(DateTimeOffset).TypeHandle] = PropertyType.DateTimeOffset,
            [typeof(TimeSpan).TypeHandle] = PropertyType.TimeSpan,
            [typeof(string).TypeHandle] = PropertyType.String,
            [typeof(Guid).TypeHandle] = PropertyType.Guid,
        };

        /// <summary>
        /// Holds the value as boxed. A Nullable with no value boxes to null, so a null value and an
        /// absent value look the same here.
        /// </summary>
        private readonly object _box;

        /// <summary>
        /// Gets the <see cref="Name"/> of this property.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets a value indicating whether this property has a
        /// <see cref="Value"/>.
        /// </summary>
        public bool HasValue => Name != null || PropertyType != PropertyType.Object;

        /// <summary>
        /// Gets the <see cref="PropertyType"/> of this property.
        /// </summary>
        public PropertyType PropertyType { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public object Value => GetValue();

        /// <summary>
        /// Gets the <see cref="CoreProperty"/>. For "Non Core" this returns Empty.
        /// </summary>
        public CoreProperty CoreProperty { get; }

        /// <summary>
        /// Every public constructor funnels through here, so this check already covers the name
        /// rule for all of them. Null and empty names are rejected; a whitespace-only name is
        /// allowed.
        /// </summary>
        internal IdentityProperty(CoreProperty coreProperty, string name, PropertyType kind, object value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }

            // No check ties kind to the runtime type of value. A mismatch only shows up when the
            // matching Get method is called.
            Name = name;
            PropertyType = kind;
            _box = value;
            CoreProperty = coreProperty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, bool? value)
            : this(CoreProperty.Empty, name, PropertyType.Boolean, value) 
        {
            // Repeats the check already made by the chained constructor, so a bad name throws
            // before this line is reached.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, char? value)
             : this(CoreProperty.Empty, name, PropertyType.Char, value)
         {
            // Same repeated name check as above; it never fires after the chained constructor.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, sbyte? value)
             : this(CoreProperty.Empty, name, PropertyType.SByte, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, byte? value)
             : this(CoreProperty.Empty, name, PropertyType.Byte, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, short? value)
             : this(CoreProperty.Empty, name, PropertyType.Int16, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, ushort? value)
             : this(CoreProperty.Empty, name, PropertyType.UInt16, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, int? value)
             : this(CoreProperty.Empty, name, PropertyType.Int32, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, uint? value)
             : this(CoreProperty.Empty, name, PropertyType.UInt32, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, long? value)
             : this(CoreProperty.Empty, name, PropertyType.Int64, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, ulong? value)
             : this(CoreProperty.Empty, name, PropertyType.UInt64, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, float? value)
             : this(CoreProperty.Empty, name, PropertyType.Single, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, double? value)
             : this(CoreProperty.Empty, name, PropertyType.Double, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, decimal? value)
            : this(CoreProperty.Empty, name, PropertyType.Decimal, value) 
        {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, DateTime? value)
             : this(CoreProperty.Empty, name, PropertyType.DateTime, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        public IdentityProperty(string name, DateTimeOffset? value)
             : this(CoreProperty.Empty, name, PropertyType.DateTimeOffset, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, Guid? value)
             : this(CoreProperty.Empty, name, PropertyType.Guid, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        public IdentityProperty(string name, TimeSpan? value)
             : this(CoreProperty.Empty, name, PropertyType.TimeSpan, value)
         {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name. Or if one of the core property, one of <see cref="DefaultIdentityPropertyNames"/> values should be used.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(string name, string value)
            : this(CoreProperty.Empty, name, PropertyType.String, value) 
        {
            // Same repeated name check as above.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }

            // Writes back the same value the chained constructor already stored. A readonly field
            // may be assigned in any constructor.
            _box = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, bool? value)
            : this(coreProperty, name, PropertyType.Boolean, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, char? value)
            : this(coreProperty, name, PropertyType.Char, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, sbyte? value)
            : this(coreProperty, name, PropertyType.SByte, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, byte? value)
            : this(coreProperty, name, PropertyType.Byte, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, short? value)
            : this(coreProperty, name, PropertyType.Int16, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, ushort? value)
            : this(coreProperty, name, PropertyType.UInt16, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, int? value)
            : this(coreProperty, name, PropertyType.Int32, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, uint? value)
            : this(coreProperty, name, PropertyType.UInt32, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, long? value)
            : this(coreProperty, name, PropertyType.Int64, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, ulong? value)
            : this(coreProperty, name, PropertyType.UInt64, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, float? value)
            : this(coreProperty, name, PropertyType.Single, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, double? value)
            : this(coreProperty, name, PropertyType.Double, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, decimal? value)
            : this(coreProperty, name, PropertyType.Decimal, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, DateTime? value)
            : this(coreProperty, name, PropertyType.DateTime, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, DateTimeOffset? value)
            : this(coreProperty, name, PropertyType.DateTimeOffset, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, Guid? value)
            : this(coreProperty, name, PropertyType.Guid, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, TimeSpan? value)
            : this(coreProperty, name, PropertyType.TimeSpan, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="coreProperty">The <see cref="Identity.IdentityProperty"/>'s core value</param>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public IdentityProperty(CoreProperty coreProperty, string name, string value)
            : this(coreProperty, name, PropertyType.String, value)
        {
            // Writes back the same value that this(...) already stored.
            _box = value;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public static IdentityProperty Create(string name, object value)
        {
            // Checked again by the overload it calls, so the result is the same.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }

            // A property created this way is not a core property.
            return Create(CoreProperty.Empty, name, value);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityProperty"/> class.
        /// </summary>
        /// <param name="name">The identity property's name.</param>
        /// <param name="value">The identity property's value.</param>
        public static IdentityProperty Create(CoreProperty coreProperty, string name, object value)
        {
            // This check runs before the type lookup, so a bad name is reported ahead of an
            // unsupported value type.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }

            // A null value has no runtime type to look up, so it is stored as a String. GetValue
            // then returns null.
            if (value == null)
            {
                // Chosen as the kind for null, so GetString works on it while any typed getter's
                // cast yields null.
                return new IdentityProperty(coreProperty, name, PropertyType.String, value);
            }

            // Type.GetTypeHandle needs a non-null object, which the check above ensures. A boxed
            // Nullable<T> arrives as boxed T, so the lookup finds T.
            if (!s_typeToKind.TryGetValue(Type.GetTypeHandle(value), out var kind))
            {
                // Unsupported types such as arrays, enums or custom classes fail at creation
                // instead of when the value is read.
                throw new ArgumentOutOfRangeException(nameof(value), string.Format("{0} is not supported in this version", value.GetType()));
            }

            // The kind comes from the table, so it always matches the runtime type of value on
            // this path.
            return new IdentityProperty(coreProperty, name, kind, value);
        }

        // NOTE: Properties aren't used because the debugger needs to know which
        // type is being used. If it were a property, it would need to safely evaluate and would
        // introduce potential side effects. Not a huge deal, but debuggers are hard enough.

        /// <summary>
        /// Gets the value of this property as a `<see cref="bool"/>?`.
        /// </summary>
        public bool? GetBoolean()
            => (bool?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="char"/>?`.
        /// </summary>
        public char? GetChar()
            => (char?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="sbyte"/>?`.
        /// </summary>
        public sbyte? GetSByte()
            => (sbyte?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="byte"/>?`.
        /// </summary>
        public byte? GetByte()
            => (byte?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="short"/>?`.
        /// </summary>
        public short? GetInt16()
            => (short?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="ushort"/>?`.
        /// </summary>
        public ushort? GetUInt16()
            => (ushort?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="int"/>?`.
        /// </summary>
        public int? GetInt32()
            => (int?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="uint"/>?`.
        /// </summary>
        public uint? GetUInt32()
            => (uint?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="long"/>?`.
        /// </summary>
        public long? GetInt64()
            => (long?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="ulong"/>?`.
        /// </summary>
        public ulong? GetUInt64()
            => (ulong?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="float"/>?`.
        /// </summary>
        public float? GetSingle()
            => (float?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="double"/>?`.
        /// </summary>
        public double? GetDouble()
            => (double?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="decimal"/>?`.
        /// </summary>
        public decimal? GetDecimal()
            => (decimal?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="DateTime"/>?.`
        /// </summary>
        public DateTime? GetDateTime()
            => (DateTime?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="DateTimeOffset"/>?`.
        /// </summary>
        public DateTimeOffset? GetDateTimeOffset()
            => (DateTimeOffset?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="TimeSpan"/>?`.
        /// </summary>
        public TimeSpan? GetTimeSpan()
            => (TimeSpan?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="Guid"/>?`.
        /// </summary>
        public Guid? GetGuid()
            => (Guid?)_box;

        /// <summary>
        /// Gets the value of this property as a `<see cref="string"/>`
        /// </summary>
        public string GetString()
            => (string)_box;

        /// <summary>
        /// Gets (and boxes) the value of this property.
        /// </summary>
        public object GetValue()
            => PropertyType switch {
                PropertyType.Boolean => GetBoolean(),
                PropertyType.Char => GetChar(),
                PropertyType.SByte => GetSByte(),
                PropertyType.Byte => GetByte(),
                PropertyType.Int16 => GetInt16(),
                PropertyType.UInt16 => GetUInt16(),
                PropertyType.Int32 => GetInt32(),
                PropertyType.UInt32 => GetUInt32(),
                PropertyType.Int64 => GetInt64(),
                PropertyType.UInt64 => GetUInt64(),
                PropertyType.Single => GetSingle(),
                PropertyType.Double => GetDouble(),
                PropertyType.Decimal => GetDecimal(),
                PropertyType.DateTime => GetDateTime(),
                PropertyType.DateTimeOffset => GetDateTimeOffset(),
                PropertyType.TimeSpan => GetTimeSpan(),
                PropertyType.String => GetString(),
                PropertyType.Guid => GetGuid(),
                _ => null
            };

        /// <summary>
        /// Debugger type proxy: shows Name, the base type, a list marker and the value instead of
        /// the private box.
        /// </summary>
        internal sealed class IdentityPropertyDebugView
        {
            private readonly IdentityProperty _property;

            public string Name => _property.Name;

            /// <summary>
            /// Clears the List bit so the element type is shown by itself; IsList reports that bit.
            /// </summary>
            public PropertyType Type => _property.PropertyType & ~PropertyType.List;

            public bool IsList => _property.PropertyType.HasFlag(PropertyType.List);

            /// <summary>
            /// Goes through GetValue, so any PropertyType not handled there shows as null.
            /// </summary>
            public object Value => _property.Value;

            public IdentityPropertyDebugView(IdentityProperty property)
            {
                _property = property;
            }
        }
    }
}
