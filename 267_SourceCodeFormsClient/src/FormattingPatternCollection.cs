using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Collection of <see cref="FormattingPattern"/> objects.
    /// </summary>
    public sealed class FormattingPatternCollection : System.Collections.Generic.IEnumerable<FormattingPattern>
    {
        internal FormattingPatternCollection()
        {
            // Lookups by index, guid and name all go through this one store, so it is the only
            // state the collection keeps.
            _items = new ClientObjectCollection<FormattingPattern>();
        }

        private readonly ClientObjectCollection<FormattingPattern> _items;

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets a FormattingPattern object from the collection at the 
        /// specified index number.
        /// </summary>
        /// <param name="index">Zero-based index number.</param>
        /// <returns>An FormattingPattern object for the specified index</returns>
        public FormattingPattern this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets an FormattingPattern object from the collection for the 
        /// specified guid.
        /// </summary>
        /// <param name="guid">The guid for the desired FormattingPattern object.</param>
        /// <returns>An FormattingPattern object with the specified guid.</returns>
        public FormattingPattern this[Guid guid]
        {
            get { return _items[guid]; }
        }

        /// <summary>
        /// Gets an FormattingPattern object from the collection for the 
        /// specified name.
        /// </summary>
        /// <param name="name">The name for the desired FormattingPattern object.</param>
        /// <returns>An FormattingPattern object with the specified name.</returns>
        public FormattingPattern this[string name]
        {
            get { return _items[name]; }
        }

        /// <summary>
        /// Determines whether the current collection contains a FormattingPattern 
        /// object with a certain name.
        /// </summary>
        /// <param name="name">The name of the FormattingPattern object to check for.</param>
        /// <returns><b>True</b> if the collection contains an object with the name: otherwise, <b>false</b>.</returns>
        public bool Contains(string name)
        {
            return _items.Contains(name);
        }

        /// <summary>
        /// Determines whether the current collection contains a FormattingPattern 
        /// object with a certain guid.
        /// </summary>
        /// <param name="guid">The guid of the FormattingPattern object to check for.</param>
        /// <returns><b>True</b> if the collection contains an object with the guid: otherwise, <b>false</b>.</returns>
        public bool Contains(Guid guid)
        {
            return _items.Contains(guid);
        }

        #region IEnumerable<FormattingPattern> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<FormattingPattern> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        #region IEnumerable<FormattingPattern> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        //*************************************
        internal void Load(ArchiveX ax)
        {
            // Rejects a missing archive before any item is cleared, so a failed call leaves the
            // previous contents in place.
            if (ax == null)
                throw new ArgumentNullException("ax");
        
            // Load replaces the whole contents rather than merging, so calling it twice on the
            // same archive data yields one copy of each pattern.
            _items.Clear();
            // The archive starts with an item count followed by that many patterns; a count of
            // zero or less leaves the collection empty.
            int count = ax.GetInt32();
            for (int index = 0; index < count; index++)
            {
                var formattingPattern = new FormattingPattern();
                // Each pattern reads its own fields from the shared archive, so patterns must be
                // read strictly in sequence to keep the stream position aligned.
                formattingPattern.Load(ax);
                _items.Add(formattingPattern);
            }
        }
    }
}
