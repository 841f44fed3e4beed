// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The groups of a site collection, by name.
    /// </summary>
    public class SPGroupCollection : IEnumerable
    {
        readonly List<SPGroup> _groups = new List<SPGroup>();

        internal SPGroupCollection()
        {
        }

        public SPGroup this[string name]
        {
            get
            {
                SPGroup group = _groups.Find(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
                if (group == null)
                    throw new SPException("Group cannot be found: " + name);
                return group;
            }
        }

        public void Add(string name, SPUser owner, SPUser defaultUser, string description)
        {
            _groups.Add(new SPGroup(name));
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPGroup>(_groups).GetEnumerator();
        }
    }
}
