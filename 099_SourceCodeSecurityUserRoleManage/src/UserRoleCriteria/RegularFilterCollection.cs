using System;
using System.Collections.Generic;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    /// <summary>
    /// Gets / Sets a List of  <see cref="RegularFilter" />
    /// </summary>
    [Serializable]
    public class RegularFilterCollection : List<RegularFilter>
    {
        /// <summary>
        /// The filters are applied in list order. The first filter's Condition is not used in the
        /// WHERE.
        /// </summary>
        public RegularFilterCollection()
        {
        }
    }
}
