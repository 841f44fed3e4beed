namespace SourceCode.Forms.Management
{
    using System;
    using System.Diagnostics;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of Event descriptions.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class ControlTypeEventInfoCollection : IEnumerable<String>
    {
        /// <summary>
        /// Code in this assembly can reach the list directly, and the duplicate check in Add does
        /// not apply there.
        /// </summary>
        internal List<string> _items;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlTypeEventInfoCollection" /> class.
        /// </summary>
        public ControlTypeEventInfoCollection()
        {
            _items = new List<string>();
        }

        #endregion Constructors and Destructor

        #region Add/Remove/Clear/Contains Methods

        /// <summary>
        /// Adds the specified item to this collection.
        /// </summary>
        /// <param name="value">The item to add.</param>
        public void Add(String value)
        {
            // Names must be unique. List.Contains compares ordinally and case-sensitively, so
            // "Click" and "click" are both accepted, and null can be added once.
            if (Contains(value))
                throw new InvalidOperationException(SR.GetString("ErrorCollectionAlreadyContainsValue", value));

            _items.Add(value);
        }

        /// <summary>
        /// Removes the specified item from this collection.
        /// </summary>
        /// <param name="value">The item to remove.</param>
        public bool Remove(String value)
        {
            // Returns false when the name is not present.
            return _items.Remove(value);
        }

        /// <summary>
        /// Removes all items from this collection.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Determines whether the specified item exists within this collection.
        /// </summary>
        /// <param name="value">The item.</param>
        /// <returns>A <see cref="System.Boolean" /> indicating whether the specified item exists within this collection.</returns>
        public Boolean Contains(String value)
        {
            return _items.Contains(value);
        }
        #endregion Add/Remove/Clear/Contains Methods

        #region Count Property

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public Int32 Count
        {
            get { return _items.Count; }
        }
        #endregion

        #region Index Property
        /// <summary>
        /// Gets the <see cref="String" /> at the specified index.
        /// </summary>
        /// <param name="index">The index of the element to retrieve.</param>
        public String this[int index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException.
            get { return _items[index]; }
        }
        #endregion

        #region IEnumerable<String> Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<String> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
