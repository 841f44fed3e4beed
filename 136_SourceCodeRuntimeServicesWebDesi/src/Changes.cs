using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Runtime.Services.WebDesigner
{
    /// <summary>
    /// An ordered list of changes. Order matters where the resolver takes the first match rather
    /// than the only one.
    /// </summary>
    public class Changes : List<Change>
    {
        /// <summary>
        /// Determines whether [contains change] [the specified change type].
        /// </summary>
        /// <param name="changeType">Type of the change.</param>
        /// <returns>
        /// 	<c>true</c> if [contains change] [the specified change type]; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsChange(Change.ChangeType changeType)
        {
            // Returns false on an empty list.
            return this.Where(x => x.Type == changeType).Any();
        }
    }
}
