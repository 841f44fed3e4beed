namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="ServerCollectionItem"/> objects.
    /// </summary>
    [Serializable]
    public class ServerCollection : IEnumerable
    {
        /// <summary>
        /// Represents the list of servers
        /// </summary>
        private List<ServerCollectionItem> _list = new List<ServerCollectionItem>();

        /// <summary>
        /// Intializes a new instance of the ServerCollection object
        /// </summary>
        internal ServerCollection()
        {
        }

        /// <summary>
        /// Returns a server based on its position in the collection.
        /// </summary>
        /// <value></value>
        public ServerCollectionItem this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside the list.
                return _list[index];
            }
        }

        /// <summary>
        /// Returns a server based on its name, or null if it is not found.
        /// </summary>
        /// <value></value>
        public ServerCollectionItem this[string name]
        {
            get
            {
                if (_list == null)
                {
                    throw new NullReferenceException("");
                }
                foreach (ServerCollectionItem serverCollItem in _list)
                {
                    // Case-insensitive invariant-culture match; the first server with the name is
                    // returned.
                    if (string.Compare(serverCollItem.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return serverCollItem;
                    }
                }
                // Unlike the other name indexers this returns null for an unknown name, so callers
                // must check for null.
                return null;
            }
        }

        /// <summary>
        /// Adds a server to the collection.
        /// </summary>
        /// <param name="serverCollectionItem">The server being added.</param>
        internal void Add(ServerCollectionItem serverCollectionItem)
        {
            if (_list == null)
            {
                _list = new List<ServerCollectionItem>();
            }

            // Duplicate names are not rejected.
            _list.Add(serverCollectionItem);
        }

        /// <summary>
        /// Removes a server from the collection.
        /// </summary>
        /// <param name="serverCollectionItem">The server being removed.</param>
        internal void Remove(ServerCollectionItem serverCollectionItem)
        {
            // Removes only the first occurrence.
            _list.Remove(serverCollectionItem);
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
