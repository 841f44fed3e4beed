namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="Group"/> objects
    /// </summary>
    [Serializable]
    public class Groups : IEnumerable
    {
        /// <summary>
        /// Represents the list of groups
        /// </summary>
        private List<Group> _list = new List<Group>();

        /// <summary>
        /// Intializes a new instance of the Groups object
        /// </summary>
        internal Groups()
        {
        }

        /// <summary>
        /// Returns a Group based on its position in the Groups collection.
        /// </summary>
        /// <value></value>
        public Group this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside the list.
                return _list[index];
            }
        }

        /// <summary>
        /// Returns a Group based on its name.
        /// </summary>
        /// <value></value>
        public Group this[string name]
        {
            get
            {
                if (_list == null)
                {
                    throw new NullReferenceException("");
                }
                foreach (Group group in _list)
                {
                    // Case-insensitive invariant-culture match; the first group with the name is
                    // returned.
                    if (string.Compare(group.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return group;
                    }
                }
                // An unknown group name throws rather than returning null.
                throw new KeyNotFoundException("");
            }
        }

        /// <summary>
        /// Gets the number of groups contained in this collection.
        /// </summary>
        /// <value></value>
        public int Count
        {
            get
            {
                // Guard only; the list is created at construction and reset only by Add.
                if (_list == null)
                {
                    return 0;
                }
                return _list.Count;
            }
        }

        /// <summary>
        /// Adds a Group client to the Groups collection.
        /// </summary>
        /// <param name="group">The Group client being added.</param>
        internal void Add(Group group)
        {
            if (_list == null)
            {
                _list = new List<Group>();
            }

            // Duplicate names are not rejected.
            _list.Add(group);
        }

        /// <summary>
        /// Removes a Group from the collection.
        /// </summary>
        /// <param name="group">The Group being removed.</param>
        internal void Remove(Group group)
        {
            // Removes only the first occurrence.
            _list.Remove(group);
        }

        /// <summary>
        /// Gets the enumerator for this collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Enumeration throws if the list changes during iteration.
            return _list.GetEnumerator();
        }
    }
}
