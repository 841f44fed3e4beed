/*
 * Read-only view of one named identity property, exposing its PropertyType and CoreProperty
 * classification along with typed accessors for reading its value.
 */
using SourceCode.Identity.Sync.Enums;
using SourceCode.Sync.Enums;
using System;

namespace SourceCode.Identity.Sync.Interfaces
{
    public interface IIdentityProperty
    {
        String Name { get; }
        bool HasValue { get; }
        PropertyType PropertyType { get; }
        Object Value { get; }
        CoreProperty CoreProperty { get; }

        /// <summary>
        /// Each typed getter returns a nullable type, so a caller may get null back instead of a
        /// default such as 0 or false; GetString and GetValue return reference types.
        /// </summary>
        Boolean? GetBoolean();
        Char? GetChar();
        SByte? GetSByte();
        Byte? GetByte();
        Int16? GetInt16();
        UInt16? GetUInt16();
        Int32? GetInt32();
        UInt32? GetUInt32();
        Int64? GetInt64();
        UInt64? GetUInt64();
        Single? GetSingle();
        Double? GetDouble();
        Decimal? GetDecimal();
        DateTime? GetDateTime();
        DateTimeOffset? GetDateTimeOffset();
        TimeSpan? GetTimeSpan();
        Guid? GetGuid();
        String GetString();
        Object GetValue();
    }
}
