namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="DestQueue"/> objects
    /// </summary>
    public class DestQueues
    {
        /// <summary>
        /// Represents the list of destination queues
        /// </summary>
        private List<DestQueue> _list = new List<DestQueue>();

        /// <summary>
        /// Intializes a new instance of the DestQueues object
        /// </summary>
        internal DestQueues()
        {
        }

        /// <summary>
        /// Returns a Destination Queue based on its position in the DestQueues collection.
        /// </summary>
        /// <value></value>
        public DestQueue this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside the list.
                return _list[index];
            }
        }

        /// <summary>
        /// Returns a Destination Queue based on its name.
        /// </summary>
        /// <value></value>
        public DestQueue this[string name]
        {
            get
            {
                if (_list == null)
                {
                    throw new NullReferenceException("");
                }
                foreach (DestQueue queue in _list)
                {
                    // Case-insensitive invariant-culture match; the first queue with the name is
                    // returned.
                    if (string.Compare(queue.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return queue;
                    }
                }
                // An unknown name throws rather than returning null.
                throw new KeyNotFoundException("");
            }
        }

        /// <summary>
        /// Adds a Destination Queue client to the DestQueue collection.
        /// </summary>
        /// <param name="queue">The Destination Queue client being added.</param>
        internal void Add(DestQueue queue)
        {
            if (_list == null)
            {
                _list = new List<DestQueue>();
            }

            // No duplicate check; a second queue with the same name is unreachable by name.
            _list.Add(queue);
        }

        /// <summary>
        /// Removes a Destination Queue from the collection.
        /// </summary>
        /// <param name="queue">The Destination Queue being removed.</param>
        internal void Remove(DestQueue queue)
        {
            // Removes the first occurrence only; absent queues are ignored.
            _list.Remove(queue);
        }
    }
}
