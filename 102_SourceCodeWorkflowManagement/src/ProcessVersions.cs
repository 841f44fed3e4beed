namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="ProcessVersion"/> objects
    /// </summary>
    [Serializable]
    public class ProcessVersions : IEnumerable
    {
        /// <summary>
        /// Represents the list of versions
        /// </summary>
        private List<ProcessVersion> _list = new List<ProcessVersion>();

        /// <summary>
        /// Intializes a new instance of the ProcessVersions object
        /// </summary>
        internal ProcessVersions()
        {
        }

        /// <summary>
        ///  Gets the number of versions contained in this collection
        /// </summary>
        /// <value></value>
        public int Count
        {
            get
            {
                // Guard only; the list is created at construction and reset only by Add.
                if (_list != null)
                {
                    return _list.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns a ProcessVersion based on its position in the ProcessVersions collection.
        /// </summary>
        /// <value></value>
        public ProcessVersion this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside zero to Count minus one.
                return _list[index];
            }
        }

        /// <summary>
        /// Adds a Process client to the ProcessVersions collection.
        /// </summary>
        /// <param name="procVersion">The Process client being added.</param>
        public void Add(ProcessVersion procVersion)
        {
            if (_list == null)
            {
                _list = new List<ProcessVersion>();
            }

            // Duplicates are allowed; the same version object can be added more than once.
            _list.Add(procVersion);
        }

        /// <summary>
        /// Removes a Process from the collection.
        /// </summary>
        /// <param name="procVer">The Process being removed.</param>
        public void Remove(ProcessVersion procVer)
        {
            // Removes only the first matching reference; a version not present is ignored.
            _list.Remove(procVer);
        }

        /// <summary>
        /// Gets the enumerator for this collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Enumeration throws if the collection changes during iteration.
            return _list.GetEnumerator();
        }
    }
}
