namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="ProcessXMLField"/> objects
    /// </summary>
    [Serializable]
    public class ProcessXMLFields : IEnumerable
    {
        /// <summary>
        /// Represents the list of ProcessXMLFields
        /// </summary>
        private List<ProcessXMLField> _list = new List<ProcessXMLField>();

        /// <summary>
        /// Intializes a new instance of the ProcessXMLFields object
        /// </summary>
        internal ProcessXMLFields()
        {
        }

        /// <summary>
        /// Returns a field based on its position in the ProcessXMLFields collection.
        /// </summary>
        /// <value></value>
        public ProcessXMLField this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside the list.
                return _list[index];
            }
        }

        /// <summary>
        /// Returns a field based on its name.
        /// </summary>
        /// <value></value>
        public ProcessXMLField this[string name]
        {
            get
            {
                if (_list == null)
                {
                    throw new NullReferenceException("");
                }
                foreach (ProcessXMLField xmlField in _list)
                {
                    // Matching is case-insensitive with invariant culture; the first field added
                    // under a name wins.
                    if (string.Compare(xmlField.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return xmlField;
                    }
                }
                // An unknown name throws instead of returning null.
                throw new KeyNotFoundException("");
            }
        }

        /// <summary>
        /// Adds a ProcessXMLField client to the ProcessXMLFields collection.
        /// </summary>
        /// <param name="xmlField">The ProcessXMLField client being added.</param>
        internal void Add(ProcessXMLField xmlField)
        {
            if (_list == null)
            {
                _list = new List<ProcessXMLField>();
            }

            // Duplicate names are not rejected, which hides later fields from the name indexer.
            _list.Add(xmlField);
        }

        /// <summary>
        /// Removes a ProcessXMLField from the collection.
        /// </summary>
        /// <param name="xmlField">The ProcessXMLField being removed.</param>
        internal void Remove(ProcessXMLField xmlField)
        {
            // Removes only the first occurrence of the reference.
            _list.Remove(xmlField);
        }

        /// <summary>
        /// Returns a basic Enumerator for this collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
