/*
 * A read-only indexed list of host groups built from directory groups, each wrapped by
 * AADGroup.CreateNew. Convert appends, so calling it twice keeps both batches in input order.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Graph;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Azure.ActiveDirectory
{
    public class AADGroupCollection : IGroupCollection
    {
        /// <summary>
        /// Only Convert adds entries, and nothing removes them.
        /// </summary>
        private readonly List<IGroup> _groups = new List<IGroup>();

        public IGroup this[int index]
        {
            get { return _groups[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _groups.GetEnumerator();
        }

        /// <summary>
        /// Adds each directory group as an AADGroup.
        /// </summary>
        public void Convert(IEnumerable<Group> groups)
        {
            foreach (Group group in groups)
                _groups.Add(AADGroup.CreateNew(group));
        }
    }
}
