using System;
using System.Collections.Generic;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    /// <summary>
    /// Gets / Sets a List of  <see cref="OrderBy" />
    /// </summary>
    [Serializable]
    public class OrderByCollection : List<OrderBy>
    {
        /// <summary>
        /// The first entry keeps its " ORDER BY " prefix and later entries are trimmed. GetRole
        /// joins them in list order.
        /// </summary>
        public OrderByCollection()
        {
        }
    }
}
