using System.Collections.Generic;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// A user found by a query, with its manager and properties when they are asked for.
    /// </summary>
    public class UserIdentityQueryResult : IIdentityQueryResult
    {
        public Identity Identity { get; set; }

        public Identity Manager { get; set; }

        public IEnumerable<IdentityProperty> Properties { get; set; }
    }
}
