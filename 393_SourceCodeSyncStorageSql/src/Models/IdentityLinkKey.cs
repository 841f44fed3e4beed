namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// The fully qualified name a hash key of a provider instance resolved to.
    /// </summary>
    public class IdentityLinkKey
    {
        public int ProviderInstanceId { get; set; }

        public ProviderInstance ProviderInstance { get; set; }

        public long HashKey { get; set; }

        public string FQN { get; set; }

        public byte Type { get; set; }

        public byte[] SyncState { get; set; }
    }
}
