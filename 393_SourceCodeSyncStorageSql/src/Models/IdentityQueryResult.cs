namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// An identity found by a query, without related data.
    /// </summary>
    public class IdentityQueryResult : IIdentityQueryResult
    {
        public Identity Identity { get; set; }
    }
}
