namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="User"/> objects.
    /// </summary>
    [Serializable]
    public class Users : IEnumerable
    {
        /// <summary>
        /// Represents the list of users
        /// </summary>
        private List<User> _list = new List<User>();

        /// <summary>
        /// Intializes a new instance of the Users object
        /// </summary>
        internal Users()
        {
        }

        /// <summary>
        /// Returns a User based on its position in the Users collection.
        /// </summary>
        /// <value></value>
        public User this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside the list.
                return _list[index];
            }
        }

        /// <summary>
        /// Lookup by name is not supported; always returns null.
        /// </summary>
        /// <value></value>
        public User this[string name]
        {
            get
            {
                // Always returns null whatever the name; find users by enumerating or by index.
                return null;
            }
        }

        /// <summary>
        /// Gets the number of users contained in this collection.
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
        /// Adds a User client to the Users collection.
        /// </summary>
        /// <param name="user">The User client being added.</param>
        internal void Add(User user)
        {
            if (_list == null)
            {
                _list = new List<User>();
            }

            // Duplicate users are not rejected.
            _list.Add(user);
        }

        /// <summary>
        /// Removes a User from the collection.
        /// </summary>
        /// <param name="user">The User being removed.</param>
        internal void Remove(User user)
        {
            // Removes only the first occurrence.
            _list.Remove(user);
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
