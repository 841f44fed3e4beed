namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Contains the Processes that have been versioned using Version Sets.
    /// Represents a collection of <see cref="ProcessSet"/> objects
    /// </summary>
    [Serializable]
    public class ProcessSets : IEnumerable
    {
        /// <summary>
        /// The process set id that error profiles use for all process sets.
        /// </summary>
        internal const int Proc_Global = 0;

        /// <summary>
        /// Represents the list of versioned ProcessSets
        /// </summary>
        private List<ProcessSet> _list = new List<ProcessSet>();

        /// <summary>
        /// Intializes a new instance of the ProcessSets object
        /// </summary>
        internal ProcessSets()
        {
        }

        /// <summary>
        /// Gets the number of processes contained in this collection.
        /// </summary>
        /// <value>The count of Processes.</value>
        public int Count
        {
            get
            {
                // The list is created at construction and only Add reassigns it, so this branch is
                // a guard rather than a normal path.
                if (_list == null)
                {
                    return 0;
                }
                return _list.Count;
            }
        }

        /// <summary>
        /// Returns a process based on its position in the ProcessSets collection.
        /// </summary>
        /// <value></value>
        public ProcessSet this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside zero to Count minus one.
                return _list[index];
            }
        }

        /// <summary>
        /// Returns a process based on its name.
        /// </summary>
        /// <value></value>
        public ProcessSet this[string name]
        {
            get
            {
                if (_list == null)
                {
                    throw new NullReferenceException("");
                }
                foreach (ProcessSet procSet in _list)
                {
                    // Names match case-insensitively with invariant culture, so "Loan" and "LOAN"
                    // find the same set; with duplicates the first added wins.
                    if (string.Compare(procSet.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return procSet;
                    }
                }
                // A missing name throws rather than returning null; call Contains first to test
                // for a name.
                throw new KeyNotFoundException("");
            }
        }

        /// <summary>
        /// Adds a Process client to the ProcessSet collection.
        /// </summary>
        /// <param name="procSet">The Process client being added.</param>
        internal void Add(ProcessSet procSet)
        {
            if (_list == null)
            {
                _list = new List<ProcessSet>();
            }

            _list.Add(procSet);
        }

        /// <summary>
        /// Removes a Process from the collection.
        /// </summary>
        /// <param name="procSet">The Process being removed.</param>
        internal void Remove(ProcessSet procSet)
        {
            // List.Remove drops only the first equal item, so the second call covers a set that
            // was added twice; a third copy would remain.
            _list.Remove(procSet);
            if (_list.Contains(procSet))
            {
                _list.Remove(procSet);
            }
        }

        /// <summary>
        /// Uses the same case-insensitive comparison as the name indexer, so a true result means
        /// the indexer will not throw.
        /// </summary>
        internal bool Contains(string name)
        {
            if (_list != null)
            {
                foreach (ProcessSet procSet in _list)
                {
                    if (string.Compare(procSet.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a basic Enumerator for this collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Modifying the collection while enumerating makes the enumerator throw on its next
            // move.
            return _list.GetEnumerator();
        }
    }
}
