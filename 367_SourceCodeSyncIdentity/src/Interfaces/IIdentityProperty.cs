/*
 * Describes one named identity property with its type, raw value and the core field it maps to,
 * plus a nullable getter for each primitive .NET type, string and object.
 */
using System;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity.Enums;
using Sync = SourceCode.Sync;

namespace SourceCode.Sync.Identity.Interfaces
{
    public interface IIdentityProperty
    {
        string Name { get; }

        bool HasValue { get; }

        Sync.Enums.PropertyType PropertyType { get; }

        object Value { get; }

        /// <summary>
        /// CoreProperty.None, also named Empty, marks a property tied to no core field.
        /// </summary>
        CoreProperty CoreProperty { get; }

        bool? GetBoolean();

        char? GetChar();

        sbyte? GetSByte();

        byte? GetByte();

        short? GetInt16();

        ushort? GetUInt16();

        int? GetInt32();

        uint? GetUInt32();

        long? GetInt64();

        ulong? GetUInt64();

        float? GetSingle();

        double? GetDouble();

        decimal? GetDecimal();

        DateTime? GetDateTime();

        DateTimeOffset? GetDateTimeOffset();

        TimeSpan? GetTimeSpan();

        Guid? GetGuid();

        string GetString();

        object GetValue();
    }
}
