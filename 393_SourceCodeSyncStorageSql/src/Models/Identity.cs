using System;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Storage.Sql.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A user or group a provider instance holds, keyed within the instance by its hash key.
    /// </summary>
    public class Identity : ITrackedIdentity
    {
        public int Id { get; set; }

        public int ProviderInstanceId { get; set; }

        public ProviderInstance ProviderInstance { get; set; }

        public long HashKey { get; set; }

        public string Key { get; set; }

        public string ScimID { get; set; }

        public string ExternalID { get; set; }

        public string IdentifierNamePart { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string Email { get; set; }

        public long? ManagerHashKey { get; set; }

        public IdentityType Type { get; set; }

        public IdentityStatus Status { get; set; }

        /// <summary>
        /// The row version, which the ETL reads as its watermark.
        /// </summary>
        public byte[] LastModified { get; set; }

        public DateTimeOffset LastModifiedDateOffset { get; set; }
    }
}
