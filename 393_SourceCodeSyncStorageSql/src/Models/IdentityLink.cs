using System;
using SourceCode.Sync.Storage.Sql.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A membership or manager link between two identities of one provider instance.
    /// </summary>
    public class IdentityLink : ITrackedIdentity
    {
        public int ProviderInstanceId { get; set; }

        public ProviderInstance ProviderInstance { get; set; }

        public long SourceHashKey { get; set; }

        public long TargetHashKey { get; set; }

        public byte Type { get; set; }

        public bool Enabled { get; set; }

        public byte[] LastModified { get; set; }

        public DateTimeOffset LastModifiedDateOffset { get; set; }
    }
}
