using System;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Identity.Sync.Enums;
using SourceCode.Identity.Sync.Interfaces;
using SourceCode.Sync.Enums;

namespace SourceCode.Identity.Sync
{
    /// <summary>
    /// Defines an identity property as a name-value pair; the underlying value can be multi-valued (an array/list) or single-valued.
    /// </summary>
    [DebuggerDisplay("IdentityProperty: {PropertyType}={Name}")]
    [DebuggerTypeProxy(typeof(IdentityPropertyDebugView))]
    public partial class IdentityProperty : IIdentityProperty
    {
        /// <summary>
        /// Maps the exact runtime type of a value to the PropertyType stored with it, so that
        /// Create can classify an untyped object. The lookup is by exact type only: a subclass, an
        /// enum or a boxed nullable wrapper of some other type will not match.
        /// </summary>
        private static readonly Dictionary<RuntimeTypeHandle, PropertyType> _typeToKind = new Dictionary<RuntimeTypeHandle, PropertyType>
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
            [typeof(Guid).TypeHandle] = PropertyType.Guid
        };

        /// <summary>
        /// Holds the value as it was passed in, boxed. A non-null nullable argument is boxed as its
        /// underlying type, so the typed accessors can unbox it again. A null argument is stored as
        /// null.
        /// </summary>
        private readonly object _box;

        /// <summary>
        /// Gets the property name.
        /// </summary>
        public string Name
        {
            get;
        }

        /// <summary>
        /// Gets a value which determines whether this is not the default (empty) instance.
        /// </summary>
        public bool HasValue => Name != null || PropertyType != PropertyType.Object;

        /// <summary>
        /// Gets the type of the underlying value.
        /// </summary>
        public PropertyType PropertyType
        {
            get;
        }

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        public object Value => GetValue();

        /// <summary>
        /// Gets the core property this property represents.
        /// </summary>
        public CoreProperty CoreProperty
        {
            get;
        }

        /// <summary>
        /// All public constructors and Create funnel through here. PropertyType is taken on trust
        /// from the caller and is never checked against the runtime type of value; a mismatch only
        /// shows up when a typed accessor throws an InvalidCastException.
        /// </summary>
        internal IdentityProperty(CoreProperty coreProperty, string name, PropertyType kind, object value)
        {
            // Both null and "" are rejected, so a constructed property always has a non-empty Name
            // and HasValue is always true.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));

            Name = name;
            PropertyType = kind;
            _box = value;
            CoreProperty = coreProperty;
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, bool? value) : this(coreProperty: CoreProperty.None, name, PropertyType.Boolean, value)
        {
            // This repeats the check made by the chained constructor, which has already thrown by
            // the time this runs.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, char? value) : this(coreProperty: CoreProperty.None, name, PropertyType.Char, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, sbyte? value) : this(coreProperty: CoreProperty.None, name, PropertyType.SByte, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, byte? value) : this(coreProperty: CoreProperty.None, name, PropertyType.Byte, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, short? value) : this(coreProperty: CoreProperty.None, name, PropertyType.Int16, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, ushort? value) : this(coreProperty: CoreProperty.None, name, PropertyType.UInt16, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, int? value) : this(coreProperty: CoreProperty.None, name, PropertyType.Int32, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, uint? value) : this(coreProperty: CoreProperty.None, name, PropertyType.UInt32, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, long? value) : this(coreProperty: CoreProperty.None, name, PropertyType.Int64, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, ulong? value) : this(coreProperty: CoreProperty.None, name, PropertyType.UInt64, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, float? value) : this(coreProperty: CoreProperty.None, name, PropertyType.Single, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, double? value) : this(coreProperty: CoreProperty.None, name, PropertyType.Double, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, decimal? value) : this(coreProperty: CoreProperty.None, name, PropertyType.Decimal, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, DateTime? value) : this(coreProperty: CoreProperty.None, name, PropertyType.DateTime, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, DateTimeOffset? value) : this(coreProperty: CoreProperty.None, name, PropertyType.DateTimeOffset, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, Guid? value) : this(coreProperty: CoreProperty.None, name, PropertyType.Guid, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, TimeSpan? value) : this(coreProperty: CoreProperty.None, name, PropertyType.TimeSpan, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(string name, string value) : this(coreProperty: CoreProperty.None, name, PropertyType.String, value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));

            _box = value;
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, bool? value) : this(coreProperty, name, PropertyType.Boolean, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, char? value) : this(coreProperty, name, PropertyType.Char, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, sbyte? value) : this(coreProperty, name, PropertyType.SByte, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, byte? value) : this(coreProperty, name, PropertyType.Byte, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, short? value) : this(coreProperty, name, PropertyType.Int16, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, ushort? value) : this(coreProperty, name, PropertyType.UInt16, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, int? value) : this(coreProperty, name, PropertyType.Int32, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, uint? value) : this(coreProperty, name, PropertyType.UInt32, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, long? value) : this(coreProperty, name, PropertyType.Int64, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, ulong? value) : this(coreProperty, name, PropertyType.UInt64, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, float? value) : this(coreProperty, name, PropertyType.Single, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, double? value) : this(coreProperty, name, PropertyType.Double, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, decimal? value) : this(coreProperty, name, PropertyType.Decimal, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, DateTime? value) : this(coreProperty, name, PropertyType.DateTime, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, DateTimeOffset? value) : this(coreProperty, name, PropertyType.DateTimeOffset, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, Guid? value) : this(coreProperty, name, PropertyType.Guid, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, TimeSpan? value) : this(coreProperty, name, PropertyType.TimeSpan, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of type <see cref="IdentityProperty"/>
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the associated property.</param>
        /// <param name="value">The value to be associated with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        public IdentityProperty(CoreProperty coreProperty, string name, string value) : this(coreProperty, name, PropertyType.String, value)
        {
            _box = value;
        }

        /// <summary>
        /// Creates a new <see cref="IdentityProperty"/> based on a provided value.
        /// Use this method if you do not know the type of value you are passing.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value, of a supported system type, to set.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        /// <returns>The <see cref="IdentityProperty"/> instance.</returns>
        public static IdentityProperty Create(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));

            return Create(CoreProperty.None, name, value);
        }

        /// <summary>
        /// Creates a new <see cref="IdentityProperty"/> based on a provided value.
        /// Use this method if you do not know the type of value you are passing.
        /// </summary>
        /// <param name="coreProperty">The <see cref="CoreProperty"/> this property represents.</param>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value, of a supported system type, to set.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        /// <returns>The <see cref="IdentityProperty"/> instance.</returns>
        public static IdentityProperty Create(CoreProperty coreProperty, string name, object value)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));

            // A null value cannot be classified by its type, so it is recorded as a String
            // property holding null. GetValue then returns null, and GetString does too.
            if (value == null)
                return new IdentityProperty(coreProperty, name, PropertyType.String, null);

            // GetType on a nullable that holds a value returns the underlying type, so an int?
            // holding 5 is classified here as Int32.
            if (!_typeToKind.TryGetValue(value.GetType().TypeHandle, out PropertyType kind))
            {
                // Any type not in the map is rejected outright rather than converted. For example,
                // a byte[] or a float[] throws here, even though the class summary speaks of
                // multi-valued properties.
                throw new ArgumentOutOfRangeException(nameof(value), $"{value.GetType()} is not supported in this version");
            }

            // The value is stored exactly as given, with no conversion, so PropertyType and the
            // boxed runtime type always agree on this path.
            return new IdentityProperty(coreProperty, name, kind, value);
        }
    }
}
