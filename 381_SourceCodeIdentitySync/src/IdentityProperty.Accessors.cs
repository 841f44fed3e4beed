using System;
using SourceCode.Identity.Sync.Interfaces;
using SourceCode.Sync.Enums;

namespace SourceCode.Identity.Sync
{
    partial class IdentityProperty : IIdentityProperty
    {
        /// <summary>
        /// Gets a nullable <see cref="Boolean"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="Boolean"/>.</returns>
        public bool? GetBoolean() => (bool?)_box;

        /// <summary>
        /// Gets a nullable <see cref="Char"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="Char"/>.</returns>
        public char? GetChar() => (char?)_box;

        /// <summary>
        /// Gets a nullable <see cref="SByte"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="SByte"/>.</returns>
        public sbyte? GetSByte() => (sbyte?)_box;

        /// <summary>
        /// Gets a nullable <see cref="Byte"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="Byte"/>.</returns>
        public byte? GetByte() => (byte?)_box;

        /// <summary>
        /// Gets a nullable <see cref="Int16"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="Int16"/>.</returns>
        public short? GetInt16() => (short?)_box;

        /// <summary>
        /// Gets a nullable <see cref="UInt16"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="UInt16"/>.</returns>
        public ushort? GetUInt16() => (ushort?)_box;

        /// <summary>
        /// Gets a nullable <see cref="Int32"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="Int32"/>.</returns>
        public int? GetInt32() => (int?)_box;

        /// <summary>
        /// Gets a nullable <see cref="UInt32"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="UInt32"/>.</returns>
        public uint? GetUInt32() => (uint?)_box;

        /// <summary>
        /// Gets a nullable <see cref="Int64"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="Int64"/>.</returns>
        public long? GetInt64() => (long?)_box;

        /// <summary>
        /// Gets a nullable <see cref="UInt64"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="UInt64"/>.</returns>
        public ulong? GetUInt64() => (ulong?)_box;

        /// <summary>
        /// Gets a nullable <see cref="Single"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="Single"/>.</returns>
        public float? GetSingle() => (float?)_box;

        /// <summary>
        /// Gets a nullable <see cref="Double"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="Double"/>.</returns>
        public double? GetDouble() => (double?)_box;

        /// <summary>
        /// Gets a nullable <see cref="Decimal"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="Decimal"/>.</returns>
        public decimal? GetDecimal() => (decimal?)_box;

        /// <summary>
        /// Gets a nullable <see cref="DateTime"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="DateTime"/>.</returns>
        public DateTime? GetDateTime() => (DateTime?)_box;

        /// <summary>
        /// Gets a nullable <see cref="DateTimeOffset"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="DateTimeOffset"/>.</returns>
        public DateTimeOffset? GetDateTimeOffset() => (DateTimeOffset?)_box;

        /// <summary>
        /// Gets a nullable <see cref="TimeSpan"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="TimeSpan"/>.</returns>
        public TimeSpan? GetTimeSpan() => (TimeSpan?)_box;

        /// <summary>
        /// Gets a nullable <see cref="Guid"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="Guid"/>.</returns>
        public Guid? GetGuid() => (Guid?)_box;

        /// <summary>
        /// Gets a nullable <see cref="String"/> from the current <see cref="IdentityProperty"/>.
        /// </summary>
        /// <returns>A nullable <see cref="String"/>.</returns>
        public string GetString() => (string)_box;

        /// <summary>
        /// Gets the value of the current <see cref="IdentityProperty"/> instance.
        /// </summary>
        /// <returns>An <see cref="Object"/> representation of the value.</returns>
        public object GetValue()
        {
            // Each case must call the accessor for its own type. Unboxing to any other type throws
            // InvalidCastException, even between numeric types; for example, a boxed int cannot be
            // read through GetInt64.
            switch (PropertyType)
            {
                case PropertyType.Boolean:
                    return GetBoolean();
                case PropertyType.Char:
                    return GetChar();
                case PropertyType.SByte:
                    return GetSByte();
                case PropertyType.Byte:
                    return GetByte();
                case PropertyType.Int16:
                    return GetInt16();
                case PropertyType.UInt16:
                    return GetUInt16();
                case PropertyType.Int32:
                    return GetInt32();
                case PropertyType.UInt32:
                    return GetUInt32();
                case PropertyType.Int64:
                    return GetInt64();
                case PropertyType.UInt64:
                    return GetUInt64();
                case PropertyType.Single:
                    return GetSingle();
                case PropertyType.Double:
                    return GetDouble();
                case PropertyType.Decimal:
                    return GetDecimal();
                case PropertyType.DateTime:
                    return GetDateTime();
                case PropertyType.DateTimeOffset:
                    return GetDateTimeOffset();
                case PropertyType.TimeSpan:
                    return GetTimeSpan();
                case PropertyType.String:
                    return GetString();
                case PropertyType.Guid:
                    return GetGuid();

                // None, and any value that includes list flag bits, returns null rather than
                // throwing.
                default:
                    return null;
            }
        }
    }
}
