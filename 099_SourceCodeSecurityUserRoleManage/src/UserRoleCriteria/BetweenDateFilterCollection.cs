using System;
using System.Collections.Generic;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    /// <summary>
    /// Gets / Sets a list of <see cref="BetweenDateFilter" />
    /// </summary>
    [Serializable]
    public class BetweenDateFilterCollection : List<BetweenDateFilter>
    {
        /// <summary>
        /// Date ranges are appended after all regular filters in the WHERE clause.
        /// </summary>
        public BetweenDateFilterCollection()
        {
        }
    }
}
