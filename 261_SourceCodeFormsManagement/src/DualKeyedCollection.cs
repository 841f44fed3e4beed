namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Represents a dual keyed collection object.
    /// </summary>
    /// <typeparam name="PK">The type of the primary key.</typeparam>
    /// <typeparam name="SK">The type of the secondary key.</typeparam>
    /// <typeparam name="T">The object type of the items that held within the collection</typeparam>
    [DebuggerDisplay("Count = {Count}")]
    internal abstract class DualKeyedCollection<PK, SK, T> : ICollection<T>
    {
        #region Fields

        /// <summary>
        /// The list keeps insertion order and serves index access and enumeration. The two
        /// dictionaries map each key to the same item and must hold the same items as the list.
        /// </summary>
        List<T> _items;
        Dictionary<PK, T> _primaryLookup;
        Dictionary<SK, T> _secondaryLookup;

        #endregion Fields

        #region Properties

        #region Properties ICollection<T>

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        #endregion Properties ICollection<T>

        /// <summary>
        /// Gets the number of items contained in this collection.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        #endregion Properties

        #region Constructors and Destructor

        internal DualKeyedCollection() : this(null, null, null)
        {
        }

        internal DualKeyedCollection(IEqualityComparer<PK> primaryComparer, IEqualityComparer<SK> secondaryComparer)
            : this(null, primaryComparer, secondaryComparer)
        {
        }

        internal DualKeyedCollection(IEnumerable<T> list) : this(list, null, null)
        {
        }

        internal DualKeyedCollection(IEnumerable<T> list, IEqualityComparer<PK> primaryComparer, IEqualityComparer<SK> secondaryComparer)
        {
            if (list != null)
            {
                _items = new List<T>(list);
            }
            else
            {
                _items = new List<T>();
            }

            // A null comparer means the key type's default equality is used. Both dictionaries are
            // presized from the list's capacity.
            if (secondaryComparer == null)
            {
                _secondaryLookup = new Dictionary<SK, T>(_items.Capacity);
            }
            else
            {
                _secondaryLookup = new Dictionary<SK, T>(_items.Capacity, secondaryComparer);
            }

            if (primaryComparer == null)
            {
                _primaryLookup = new Dictionary<PK, T>(_items.Capacity);
            }
            else
            {
                _primaryLookup = new Dictionary<PK, T>(_items.Capacity, primaryComparer);
            }

            foreach (T item in _items)
            {
                _primaryLookup.Add(this.GetPrimaryKeyForItem(item), item);
                _secondaryLookup.Add(this.GetSecondaryKeyForItem(item), item);
            }
        }

        #endregion

        #region Indexers

        /// <summary>
        /// Gets the value with the specified index.
        /// </summary>
        /// <param name="index">The index of the element to retrieve.</param>
        /// <value>The index.</value>
        public T this[int index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException.
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets the element with the specified primary key.
        /// </summary>
        /// <param name="key">The primary key of the element.</param>
        /// <returns>The element with the specified primary key.</returns>
        public T this[PK key]
        {
            get
            {
                T value;
                // A missing key returns default(T), which is null for reference types, instead of
                // throwing.
                _primaryLookup.TryGetValue(key, out value);

                return value;
            }
        }

        /// <summary>
        /// Gets the element with the specified secondary key.
        /// </summary>
        /// <param name="key">The secondary key of the element.</param>
        /// <returns>The element with the specified secondary key.</returns>
        public T this[SK key]
        {
            get
            {
                T value;
                _secondaryLookup.TryGetValue(key, out value);

                return value;
            }
        }
        #endregion Indexers

        #region Methods

        #region Methods ICollection<T>

        /// <summary>
        /// Retrieves the primary key for the specified item.
        /// <param name="item">The specified item.</param>
        /// </summary>
        /// <returns>The primary key of the item.</returns>
        protected abstract PK GetPrimaryKeyForItem(T item);

        /// <summary>
        /// Retrieves the secondary key for the specified item.
        /// <param name="item">The specified item.</param>
        /// </summary>
        /// <returns>The secondary key of the item.</returns>
        protected abstract SK GetSecondaryKeyForItem(T item);

        #region Methods ICollection<T>

        /// <summary>
        /// Adds an item to the collection with the specified primary and secondary key.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(T item)
        {
            ThrowHelper.CheckNull(nameof(item), item);

            // A null or duplicate key makes Dictionary.Add throw. HandleException turns that into
            // a message naming the item type and key.
            try
            {
                _primaryLookup.Add(this.GetPrimaryKeyForItem(item), item);
            }
            catch (ArgumentException aex)
            {
                HandleException(item, aex);
                // This is reached only for an ArgumentException that is neither a null key nor a
                // duplicate. The original exception is rethrown unchanged.
                throw;
            }

            try
            {
                _secondaryLookup.Add(this.GetSecondaryKeyForItem(item), item);
            }
            catch (ArgumentException aex)
            {
                _primaryLookup.Remove(this.GetPrimaryKeyForItem(item));
                HandleException(item, aex, false);
                throw;
            }

            _items.Add(item);
        }

        /// <summary>
        /// A null key becomes ArgumentNullException with the item type name, and a duplicate key
        /// becomes ArgumentException showing the offending key. Any other ArgumentException returns
        /// so the caller rethrows it.
        /// </summary>
        private void HandleException(T item, ArgumentException aex, bool isPrimaryKey = true)
        {
            ArgumentNullException isnullex = aex as ArgumentNullException;

            if (isnullex != null)
            {
                throw new ArgumentNullException(GetNullArgumentExceptionText(), isnullex);
            }

            // Dictionary.Add reports a duplicate with a plain ArgumentException, so duplicates are
            // told apart by the message text.
            if (aex.Message.Contains("already been added"))
            {
                if (isPrimaryKey)
                {
                    throw new ArgumentException(string.Format(GetDuplicateExceptionText(), GetPrimaryKeyForItem(item)), aex);
                }
                else
                {
                    throw new ArgumentException(string.Format(GetDuplicateExceptionText(), GetSecondaryKeyForItem(item)), aex);
                }
            }
        }

        private string GetDuplicateExceptionText()
        {
            String name = typeof(T).Name;
            // Passing the literal "{0}" as an argument leaves a fresh placeholder in the result.
            // The String.Format in HandleException then fills it with the key.
            return String.Format(Resources.ErrorArgumentDuplicateDualKey, name, "{0}");
        }

        private string GetNullArgumentExceptionText()
        {
            String name = typeof(T).Name;
            return String.Format(Resources.ErrorArgumentNullDualKey, name);
        }

        /// <summary>
        /// Adds a range of items to this collection.
        /// </summary>
        /// <param name="items">The items to add.</param>
        public void AddRange(IEnumerable<T> items)
        {
            ThrowHelper.CheckNull(nameof(items), items);
            foreach (T item in items)
            {
                // Items are added one at a time. A failure stops the loop, and earlier items stay
                // added.
                Add(item);
            }
        }

        /// <summary>
        /// Clears this collection.
        /// </summary>
        public void Clear()
        {
            // All three stores are cleared together so that they stay consistent.
            _items.Clear();
            _primaryLookup.Clear();
            _secondaryLookup.Clear();
        }

        /// <summary>
        /// Determines whether this collection contains the specified element.
        /// </summary>
        /// <param name="item">The element to locate in the collection.</param>
        public bool Contains(T item)
        {
            // Membership by item is a linear search using the item's own equality. The key
            // overloads use hash lookups.
            return _items.Contains(item);
        }

        /// <summary>
        /// Determines whether this collection contains the specified primary key.
        /// </summary>
        /// <param name="key">The primary key to locate in the collection.</param>
        public bool Contains(PK key)
        {
            return _primaryLookup.ContainsKey(key);
        }

        /// <summary>
        /// Determines whether this collection contains the specified secondary key.
        /// </summary>
        /// <param name="key">The secondary key to locate in the collection.</param>
        public bool Contains(SK key)
        {
            return _secondaryLookup.ContainsKey(key);
        }

        /// <summary>
        /// Removes the specified item from this collection.
        /// </summary>
        /// <param name="item">The element to remove from the collection.</param>
        public bool Remove(T item)
        {
            // Both keys are recomputed from the item, so an item's keys must not change while it
            // is in the collection. Otherwise the old dictionary entries are not found.
            _primaryLookup.Remove(this.GetPrimaryKeyForItem(item));
            _secondaryLookup.Remove(this.GetSecondaryKeyForItem(item));
            return _items.Remove(item);
        }

        /// <summary>
        /// Removes the specified primary key from this collection.
        /// </summary>
        /// <param name="key">The primary key to locate in the collection to be removed</param>
        public bool Remove(PK key)
        {
            T item;
            // An unknown key returns false and leaves the collection untouched.
            if (!_primaryLookup.TryGetValue(key, out item))
            {
                return false;
            }
            return Remove(item);
        }

        /// <summary>
        /// Removes the specified secondary key from this collection.
        /// </summary>
        /// <param name="key">The secondary key to locate in the collection to be removed</param>
        public bool Remove(SK key)
        {
            T item;
            if (!_secondaryLookup.TryGetValue(key, out item))
            {
                return false;
            }
            return Remove(item);
        }
        #endregion Methods ICollection<T>

        #region Methods ICollection<T>
        void ICollection<T>.CopyTo(T[] array, Int32 index)
        {
            // Items are copied in list order, which is insertion order.
            _items.CopyTo(array, index);
        }
        #endregion Methods ICollection<T>
        #endregion Methods ICollection<T>

        #region Methods IEnumerator

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="IEnumerator" /> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion Methods IEnumerator

        #endregion Methods
    }
}
