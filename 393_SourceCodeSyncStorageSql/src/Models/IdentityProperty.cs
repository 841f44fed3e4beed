using System;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Storage.Sql.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A named value of an identity, keyed by provider instance, hash key and name.
    /// </summary>
    public class IdentityProperty : ITrackedIdentity
    {
        public int ProviderInstanceId { get; set; }

        public ProviderInstance ProviderInstance { get; set; }

        public long HashKey { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public CoreProperty CoreProperty { get; set; }

        public int PropertyTypeId { get; set; }

        public ProviderObjectPropertyType PropertyType { get; set; }

        public byte[] LastModified { get; set; }

        public DateTimeOffset LastModifiedDateOffset { get; set; }
    }
}
