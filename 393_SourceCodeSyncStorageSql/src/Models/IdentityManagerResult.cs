namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A row of the manager procedure: the manager name of an identity.
    /// </summary>
    public class IdentityManagerResult
    {
        public int ProviderInstanceId { get; set; }

        public long HashKey { get; set; }

        public string ManagerName { get; set; }
    }
}
