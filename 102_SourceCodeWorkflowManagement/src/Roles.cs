namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="Role"/> objects
    /// </summary>
    [Serializable]
    public class Roles : IEnumerable
    {
        /// <summary>
        /// Represents the list of roles
        /// </summary>
        private List<Role> _list = new List<Role>();

        /// <summary>
        /// Intializes a new instance of the Roles object
        /// </summary>
        public Roles()
        {
        }

        /// <summary>
        /// Returns a Role based on its position in the Roles collection.
        /// </summary>
        /// <value></value>
        public Role this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside the list.
                return _list[index];
            }
        }

        /// <summary>
        /// Returns a Role based on its name.
        /// </summary>
        /// <value></value>
        public Role this[string name]
        {
            get
            {
                if (_list == null)
                {
                    throw new NullReferenceException("");
                }
                foreach (Role queue in _list)
                {
                    // Case-insensitive invariant-culture match; the first role with the name is
                    // returned.
                    if (string.Compare(queue.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return queue;
                    }
                }
                // An unknown role name throws rather than returning null.
                throw new KeyNotFoundException("");
            }
        }

        /// <summary>
        /// Gets the number of roles contained in this collection.
        /// </summary>
        /// <value></value>
        public int Count
        {
            get
            {
                // Unlike the other counts this has no null guard, relying on the list created at
                // construction.
                return _list.Count;
            }
        }

        /// <summary>
        /// Adds a Role client to the Roles collection.
        /// </summary>
        /// <param name="queue">The Role client being added.</param>
        public void Add(Role queue)
        {
            if (_list == null)
            {
                _list = new List<Role>();
            }

            // Public, so callers can build a Roles set themselves; duplicates are not rejected.
            _list.Add(queue);
        }

        /// <summary>
        /// Removes a Role from the collection.
        /// </summary>
        /// <param name="queue">The Role being removed.</param>
        internal void Remove(Role queue)
        {
            _list.Remove(queue);
        }

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that can iterate through the roles.
        /// </summary>
        /// <returns>A <see cref="T:System.Collections.IEnumerator"></see> that can iterate through the roles.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Explicit implementation, so foreach works but GetEnumerator is only reachable
            // through IEnumerable.
            return _list.GetEnumerator();
        }

        #endregion
    }
}
