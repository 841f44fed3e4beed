namespace SourceCode.Workflow.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="StringTable"/> objects
    /// </summary>
    [Serializable]
    public class StringTables : IEnumerable
    {
        /// <summary>
        /// Represents the list of StringTables
        /// </summary>
        private List<StringTable> _list = new List<StringTable>();

        /// <summary>
        /// Intializes a new instance of the StringTables object
        /// </summary>
        internal StringTables()
        {
        }

        /// <summary>
        /// Gets the number of StringTables contained in this collection.
        /// </summary>
        /// <value>The count of StringTable's.</value>
        public int Count
        {
            get
            {
                // No null guard; relies on the list created at construction.
                return _list.Count;
            }
        }

        /// <summary>
        /// Returns a StringTable based on its position in the StringTables collection.
        /// </summary>
        /// <value></value>
        public StringTable this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside the list.
                return _list[index];
            }
        }

        /// <summary>
        /// Returns a StringTable based on the primary folder name.
        /// </summary>
        /// <value></value>
        public StringTable this[string primaryFolder]
        {
            get
            {
                if (_list == null)
                {
                    throw new NullReferenceException("");
                }
                foreach (StringTable st in _list)
                {
                    // Tables are keyed by PrimaryFolder, compared case-insensitively; a table with
                    // a null folder matches only a null key.
                    if (string.Compare(st.PrimaryFolder, primaryFolder, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return st;
                    }
                }
                // An unknown folder throws rather than returning null.
                throw new KeyNotFoundException("");
            }
        }

        /// <summary>
        /// Adds a StringTable client to the StringTable collection.
        /// </summary>
        /// <param name="st">The StringTable client being added.</param>
        internal void Add(StringTable st)
        {
            if (_list == null)
            {
                _list = new List<StringTable>();
            }

            // Duplicate folders are not rejected; only the first is reachable by folder.
            _list.Add(st);
        }

        /// <summary>
        /// Removes a StringTable from the collection.
        /// </summary>
        /// <param name="st">The StringTable being removed.</param>
        internal void Remove(StringTable st)
        {
            // Removes only the first occurrence.
            _list.Remove(st);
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
