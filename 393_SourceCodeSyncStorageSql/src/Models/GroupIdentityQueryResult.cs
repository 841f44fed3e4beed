namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A group found by a query; with members asked for, one result per member.
    /// </summary>
    public class GroupIdentityQueryResult : IIdentityQueryResult
    {
        public Identity Identity { get; set; }

        public Identity Member { get; set; }
    }
}
