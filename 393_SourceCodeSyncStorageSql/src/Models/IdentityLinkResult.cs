namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A row of the membership procedure: a link with the provider instances of both ends.
    /// </summary>
    public class IdentityLinkResult
    {
        public int SourceProviderInstanceId { get; set; }

        public long SourceHashKey { get; set; }

        public int TargetProviderInstanceId { get; set; }

        public long TargetHashKey { get; set; }

        public byte Type { get; set; }

        public bool Enabled { get; set; }

        public byte[] LastModified { get; set; }
    }
}
