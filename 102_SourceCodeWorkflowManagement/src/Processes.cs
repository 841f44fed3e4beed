namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="Process"/> objects
    /// </summary>
    [Serializable]
    public class Processes : IEnumerable
    {
        /// <summary>
        /// Set by whoever fills a page of results; it is independent of Count, which covers only
        /// the loaded page.
        /// </summary>
        private int _totalPages;

        /// <summary>
        /// Represents the list of Processes
        /// </summary>
        internal List<Process> _list = new List<Process>();

        /// <summary>
        /// Intializes a new instance of the Processes object
        /// </summary>
        internal Processes()
        {
        }

        /// <summary>
        /// Gets the total pages.
        /// Used in conjunction with paging based data retrieval.
        /// </summary>
        /// <value>The total pages.</value>
        public int TotalPages
        {
            get
            {
                return _totalPages;
            }
            set
            {
                _totalPages = value;
            }
        }

        /// <summary>
        /// Gets the number of processes contained in this collection.
        /// </summary>
        /// <value>The count of Processes.</value>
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
        /// Returns a process based on its position in the Processes collection.
        /// </summary>
        /// <value></value>
        public Process this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside the list.
                return _list[index];
            }
        }

        /// <summary>
        /// Returns the a process based on its ID field as specified in the property <see cref="Process.ProcID"/>.
        /// </summary>
        /// <value></value>
        public Process this[string procId]
        {
            get
            {
                if (_list == null)
                {
                    throw new NullReferenceException("");
                }
                foreach (Process process in _list)
                {
                    // The key is ProcID as text, so "42" finds process 42 but "042" does not;
                    // ignoring case has no effect on digits.
                    if (string.Compare(process.ProcID.ToString(), procId, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return process;
                    }
                }
                // An unknown id throws rather than returning null; use Contains with the int id to
                // test first.
                throw new KeyNotFoundException("");
            }
        }

        /// <summary>
        /// Adds a Process client to the Processes collection.
        /// </summary>
        /// <param name="process">The Process client being added.</param>
        internal void Add(Process process)
        {
            if (_list == null)
            {
                _list = new List<Process>();
            }
            // No duplicate-id check; the first process with an id hides later ones from lookup.
            _list.Add(process);
        }

        /// <summary>
        /// Removes a Process from the collection.
        /// </summary>
        /// <param name="process">The Process being removed.</param>
        internal void Remove(Process process)
        {
            // Removes only the first occurrence.
            _list.Remove(process);
        }

        /// <summary>
        /// Determines whether this instance contains the specified proc id.
        /// </summary>
        /// <param name="procId">The proc id.</param>
        /// <returns>
        /// 	<c>true</c> if this instance contains the specified proc id; otherwise, <c>false</c>.
        /// </returns>	
        internal bool Contains(int procId)
        {
            if (_list != null)
            {
                foreach (Process process in _list)
                {
                    // Compares ints directly, matching the string indexer for any id written in
                    // plain decimal.
                    if (process.ProcID == procId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the enumerator for the Process collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Enumeration throws if the list changes during iteration.
            return _list.GetEnumerator();
        }
    }
}
