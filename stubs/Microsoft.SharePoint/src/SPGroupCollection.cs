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

        public int Count
        {
            get { return _groups.Count; }
        }

        public SPGroup this[int index]
        {
            get { return _groups[index]; }
        }

        public SPGroup GetByID(int id)
        {
            SPGroup group = _groups.Find(g => g.ID == id);
            if (group == null)
                throw new SPException("Group cannot be found.");
            return group;
        }

        /// <summary>
        /// A new group of the site collection; it takes the next free id.
        /// </summary>
        public void Add(string name, SPPrincipal owner, SPUser defaultUser, string description)
        {
            if (_groups.Exists(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("The specified name is already in use.");
            int id = 1;
            foreach (SPGroup existing in _groups)
                id = Math.Max(id, existing.ID + 1);
            _groups.Add(new SPGroup(name) { ID = id, Description = description });
        }

        internal void Add(SPGroup group)
        {
            if (!_groups.Contains(group))
                _groups.Add(group);
        }

        public void Remove(string name)
        {
            _groups.Remove(this[name]);
        }

        public void RemoveByID(int id)
        {
            _groups.RemoveAll(g => g.ID == id);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPGroup>(_groups).GetEnumerator();
        }
    }
}
