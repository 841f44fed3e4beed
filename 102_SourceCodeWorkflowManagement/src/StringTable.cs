namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a primary string table / language path
    /// </summary>
    [Serializable]
    public class StringTable : IEnumerable
    {
        /// <summary>
        /// Entries are kept in insertion order; there is no Remove.
        /// </summary>
        private List<StringTableEntry> _list = new List<StringTableEntry>();
        private string _primaryFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringTable"/> class.
        /// </summary>
        public StringTable()
        {
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            // No null guard; relies on the list created at construction.
            get { return _list.Count; }
        }

        /// <summary>
        /// Returns a string table entry based on the index
        /// </summary>
        /// <value></value>
        public StringTableEntry this[int index]
        {
            // Throws ArgumentOutOfRangeException for an index outside the list.
            get { return _list[index]; }
        }

        /// <summary>
        /// Returns a string table entry based on its name.
        /// </summary>
        /// <value></value>
        public StringTableEntry this[string name]
        {
            get
            {
                if (_list == null)
                {
                    throw new NullReferenceException("");
                }
                foreach (StringTableEntry stEntry in _list)
                {
                    // Case-insensitive invariant-culture match on entry name; the first entry
                    // added wins.
                    if (string.Compare(stEntry.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return stEntry;
                    }
                }
                // An unknown entry name throws rather than returning null.
                throw new KeyNotFoundException("");
            }
        }


        /// <summary>
        /// Gets or sets the primary folder.
        /// </summary>
        /// <value>The primary folder.</value>
        public string PrimaryFolder
        {
            // This is the key StringTables uses for lookup, so changing it after adding changes
            // how the table is found.
            get { return _primaryFolder; }
            set { _primaryFolder = value; }
        }

        /// <summary>
        /// Adds a string table entry
        /// </summary>
        /// <param name="stEntry">The string table entry.</param>
        internal void Add(StringTableEntry stEntry)
        {
            if (_list == null)
            {
                _list = new List<StringTableEntry>();
            }

            _list.Add(stEntry);
        }

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that can iterate through the string table entries.
        /// </summary>
        /// <returns>A <see cref="T:System.Collections.IEnumerator"></see> that can iterate through the string table entries.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Explicit implementation, so GetEnumerator is reachable only through IEnumerable.
            return _list.GetEnumerator();
        }

        #endregion IEnumerable Members
    }
}
