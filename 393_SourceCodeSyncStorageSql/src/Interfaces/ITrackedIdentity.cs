/*
 * Requires an internal type to carry a settable last-modified timestamp that includes its UTC
 * offset.
 */
#pragma warning disable SA1649 // File name should match first type name
namespace SourceCode.Sync.Storage.Sql.Interfaces
{
    using System;

    internal interface ITrackedIdentity
    {
        DateTimeOffset LastModifiedDateOffset { get; set; }
    }
}
#pragma warning restore SA1649 // File name should match first type name
