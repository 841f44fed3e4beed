/*
 * Maps string keys to persistable objects, storing each value wrapped in a
 * PersistableObjectDictionaryEntry in the base hashtable. The typed Add and Remove set or clear
 * the Container of the value and its entry, and they pass each change to the parent container's
 * adding, added, removing and removed handlers. The indexer setter and the IPersistableList Add,
 * Insert and Remove members go through those two methods, so the same container rules apply to
 * them. Enumeration yields entries over a snapshot of the keys, and Dispose removes every key and
 * disposes the values the parent owned.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Framework
{
    /// <summary>
    /// A strongly typed dictionary of persistable objects
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PersistableObjectDictionary<T> : System.Collections.DictionaryBase, IPersistableList
        where T : PersistableObject
    {

        /// <summary>
        /// Container given to each added value and entry; it may be null, and then no parent
        /// handlers are called.
        /// </summary>
        private PersistableContainerObject _parent;
        bool _isDisposed;
        #region Constructors

        /// <summary>
        /// .ctor
        /// </summary>
        public PersistableObjectDictionary()
            : base()
        {
        }

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="parent"></param>
        public PersistableObjectDictionary(PersistableContainerObject parent)
            : this()
        {
            _parent = parent;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The parent this object belongs to.
        /// </summary>
        protected internal PersistableContainerObject Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator.
        /// </summary>
        /// <returns></returns>
        public new IEnumerator GetEnumerator()
        {
            return ((IEnumerable)this).GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Adds an item to the dictionary with a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(string key, T value)
        {
            // Each of the three checks throws before the hashtable changes, so a failed add leaves
            // the stored keys as they were.
            if(value == null)
            {
                throw new ArgumentException("Cannot add a null entry to the dictionary", "value");
            }

            PersistableObjectDictionaryEntry entry = new PersistableObjectDictionaryEntry(key, value);
            // args is disposed when the block ends, whether the handlers completed or an exception
            // left the block.
            using(ItemChangeEventArgs args = new ItemChangeEventArgs(entry, Parent))
            {
                if(Dictionary.Contains(key))
                {
                    throw new ArgumentException("An item with the same key has already been added.", "key");
                }

                entry.Container = Parent;
                // Any non-null Container is refused, even this same parent, so one object cannot
                // sit under two keys; removing it first clears its Container and makes it addable
                // again.
                if(value.Container == null)
                {
                    value.Container = Parent;
                }
                else
                {
                    throw new Exception(string.Format("Item can only have one container. {0}", value.ToString()));
                }

                // Adding handlers see the value already attached to the parent but not yet stored
                // in the hashtable.
                OnItemAdding(args);
                // Duplicate keys are rejected above, before any container is set or Adding is raised.
                Dictionary.Add(key, entry);

                OnItemAdded(args);
            }
        }

        #region void Add(PersistableObjectDictionaryEntry entry)
        private void Add(PersistableObjectDictionaryEntry entry)
        {
            // The value is cast with as, so an entry whose value is not a T arrives as null and
            // the public Add refuses it.
            this.Add(entry.Key, entry.Value as T);
        }
        #endregion

        #region void Remove(PersistableObjectDictionaryEntry entry)
        private void Remove(PersistableObjectDictionaryEntry entry)
        {
            this.Remove(entry.Key);
        }
        #endregion

        /// <summary>
        /// Removes an item with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Remove(string key)
        {
            // For a missing key no handlers run and no container changes, and the final
            // Dictionary.Remove does nothing.
            if(this.ContainsKey(key))
            {
                T currentItem = this[key];
                // Handlers receive a new entry built from the key and current value, not the one
                // stored in the hashtable.
                PersistableObjectDictionaryEntry entry = new PersistableObjectDictionaryEntry(key, currentItem);
                using(ItemChangeEventArgs args = new ItemChangeEventArgs(entry, Parent))
                {
                    OnItemRemoving(args);

                    entry.Container = null;
                    // currentItem is null when the stored value is not a T, so the container reset
                    // is guarded.
                    if(currentItem != null)
                    {
                        currentItem.Container = null;
                    }

                    OnItemRemoved(args);
                }

                currentItem = null;
                entry = null;
            }

            // The hashtable entry goes only after the removed handlers have run, so during them
            // the key is still present.
            Dictionary.Remove(key);
        }

        /// <summary>
        /// Gets or sets an item by its key.
        /// </summary>
        public T this[string key]
        {
            get
            {
                // A missing key gives null instead of throwing, the same result as a stored value
                // that is not a T.
                if(Dictionary.Contains(key))
                {
                    return (((PersistableObjectDictionaryEntry)Dictionary[key]).Value as T);
                }

                return default(T);
            }
            set
            {
                // Assignment removes then re-adds; if the add throws, the old value is put back.
                T oldValue = this[key];
                // Remove clears the old value's Container, and this is what lets the catch block
                // add it back. Example: assigning null to key "a" removes the old item, Add throws
                // ArgumentException, the old item is put back under "a" with its events raised
                // again, and the exception is rethrown. For a missing key the setter acts as a
                // plain Add.
                this.Remove(key);
                try
                {
                    this.Add(key, value);
                }
                catch
                {
                    if(oldValue != null)
                    {
                        this.Add(key, oldValue);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets a collection of keys.
        /// </summary>
        public ICollection Keys
        {
            // Keys come straight from the base dictionary, while Values builds a new list on every
            // call.
            get { return Dictionary.Keys; }
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>The values.</value>
        public ICollection Values
        {
            get
            {
                // The returned list is separate from the dictionary; stored values that are not
                // entries are skipped, and entries whose value is not a T add null.
                List<T> items = new List<T>(Dictionary.Count);
                foreach(DictionaryEntry entry in Dictionary)
                {
                    if(entry.Value is PersistableObjectDictionaryEntry)
                    {
                        items.Add(((PersistableObjectDictionaryEntry)entry.Value).Value as T);
                    }
                }
                return items;
            }
        }

        #region Enumerator
        #region IEnumerator Members
        /// <summary>
        /// Yields entries rather than DictionaryEntry pairs; the keys are copied once when it is
        /// built, so keys added later are not visited.
        /// </summary>
        private struct PersistableObjectDictionaryEnumerator : IEnumerator<PersistableObjectDictionaryEntry>
        {
            IDictionary _dictionary;
            string[] _keys;
            int _idx;

            public PersistableObjectDictionaryEnumerator(IDictionary dictionary)
            {
                _dictionary = dictionary;
                _keys = new string[_dictionary.Keys.Count];
                _dictionary.Keys.CopyTo(_keys, 0);
                _idx = -1;
            }

            public PersistableObjectDictionaryEntry Current
            {
                // Each read looks the key up in the live dictionary: a key removed since the
                // snapshot gives null, and reading before the first MoveNext throws because the
                // index is -1.
                get { return (_dictionary[_keys[_idx]] as PersistableObjectDictionaryEntry); }
            }

            private void Dispose(bool disposing)
            {
                _dictionary = null;
                _keys = null;

            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            object IEnumerator.Current
            {
                get { return (_dictionary[_keys[_idx]] as PersistableObjectDictionaryEntry); }
            }

            public bool MoveNext()
            {
                _idx++;
                // Example: with three keys the first three calls return true and the fourth
                // returns false.
                if(_idx < _keys.Length) return true;

                return false;
            }

            public void Reset()
            {
                _idx = -1;
            }
        }
        #endregion
        #endregion

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Returns the key-snapshot enumerator over the base dictionary.
            return new PersistableObjectDictionaryEnumerator(Dictionary);
        }


        void IPersistableList.Add(object item)
        {
            // An object that is not an entry throws InvalidCastException here; null passes the
            // cast and is ignored.
            PersistableObjectDictionaryEntry entry = ((PersistableObjectDictionaryEntry)item);
            if(entry != null)
            {
                Add(entry);
            }
        }

        #region CreateNonPublicInstance
        protected virtual PersistableObject CreateNonPublicInstance(string typeName)
        {
            // The name is matched ignoring case; any other type name gives null.
            if(String.Compare(typeName, "PersistableObjectDictionaryEntry", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return new PersistableObjectDictionaryEntry();
            }

            return null;
        }

        int IPersistableList.Contains(string itemName)
        {
            // Lookup by name is not offered through this interface, so every name gives -1.
            return -1;
        }

        PersistableObject IPersistableList.CreateNonPublicInstance(string typeName)
        {
            return this.CreateNonPublicInstance(typeName);
        }
        #endregion

        #region IPersistableList Members

        void IPersistableList.Remove(object item)
        {
            PersistableObjectDictionaryEntry entry = (PersistableObjectDictionaryEntry)item;
            if(entry != null)
            {
                Remove(entry);
            }
        }

        int IPersistableList.IndexOf(object item)
        {
            // Entries have no position, so any item gives -1.
            return -1;
        }

        void IPersistableList.Insert(int index, object item)
        {
            // The index is ignored and the entry is added under its key, as IPersistableList.Add
            // does.
            PersistableObjectDictionaryEntry entry = (PersistableObjectDictionaryEntry)item;
            if(entry != null)
            {
                Add(entry);
            }
        }
        #endregion

        void IPersistableList.Clear()
        {
            // This calls the base Clear directly rather than Remove(key), so no removing or
            // removed handlers run and values keep their Container.
            Clear();
        }


        #region GetInstanceHandler
        /// <summary>
        /// Gets an instance of a known persistable object.
        /// </summary>
        /// <returns></returns>
        public static PersistableObject GetInstanceHandler()
        {
            // Returns an empty entry, the same kind CreateNonPublicInstance makes for the entry
            // type name.
            return new PersistableObjectDictionaryEntry();
        }

        /// <summary>
        /// Gets the instance handler.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static PersistableObject GetInstanceHandler(string name)
        {
            if(String.Compare(name, "PersistableObjectDictionaryEntry", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return new PersistableObjectDictionaryEntry();
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Determines whether [contains key] [the specified key].
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// 	<c>true</c> if [contains key] [the specified key]; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsKey(string key)
        {
            // Checks the raw hashtable keys; a null key throws ArgumentNullException.
            return (this.InnerHashtable.ContainsKey(key));
        }

        /// <summary>
        /// Determines whether [contains value] [the specified value].
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>true</c> if [contains value] [the specified value]; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsValue(T value)
        {
            // Linear scan comparing each stored entry's value with ==; a stored value that is not
            // an entry throws InvalidCastException.
            foreach(DictionaryEntry entry in Dictionary)
            {
                if(((PersistableObjectDictionaryEntry)entry.Value).Value == value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Raises the item adding event.
        /// </summary>
        private void OnItemAdding(ItemChangeEventArgs e)
        {
            // With no parent, the change is reported nowhere; the other three relays below follow
            // the same rule.
            if(_parent != null)
            {
                _parent.OnItemAdding(e);
            }
        }

        /// <summary>
        /// Raises the item added event.
        /// </summary>
        private void OnItemAdded(ItemChangeEventArgs e)
        {
            if(_parent != null)
            {
                _parent.OnItemAdded(e);
            }
        }

        /// <summary>
        /// Raises the item removing event.
        /// </summary>
        private void OnItemRemoving(ItemChangeEventArgs e)
        {
            if(_parent != null)
            {
                _parent.OnItemRemoving(e);
            }
        }

        /// <summary>
        /// Raises the item removed event.
        /// </summary>
        private void OnItemRemoved(ItemChangeEventArgs e)
        {
            if(_parent != null)
            {
                _parent.OnItemRemoved(e);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the instance and releases all resources.
        /// </summary>
        public void Dispose()
        {
            // Repeat calls return at once; the flag is set only after Dispose(bool) returns, so it
            // stays false if disposal throws.
            if (_isDisposed) return;

            Dispose(true);
            GC.SuppressFinalize(this);

            _isDisposed = true;
        }

        /// <summary>
        /// Gets a value indicating if the instance has been disposed.
        /// </summary>
        /// <value></value>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Disposes the collection.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // During the first public Dispose, _isDisposed is still false here, so this check
            // stops only direct repeat calls from derived classes.
            if(disposing && !_isDisposed)
            {
                if(Count > 0)
                {
                    // Keys are copied first because Remove changes the hashtable while the loop
                    // runs.
                    string[] keys = new string[Count];
                    Dictionary.Keys.CopyTo(keys, 0);

                    for(int i = keys.Length - 1; i >= 0; --i)
                    {
                        T item = this[keys[i]];
                        // Ownership is checked before Remove clears the item's container.
                        bool owned = item != null && item.Container == _parent;
                        Remove(keys[i]);
                        if(owned)
                        {
                            // With no parent, values added here have a null Container, which
                            // equals the null _parent, so every value is disposed; a value whose
                            // Container was changed elsewhere is only removed.
                            item.Dispose();
                        }
                        keys[i] = null;
                    }

                    Dictionary.Clear();
                    keys = null;
                }
            }

            // The parent link is dropped even when disposing is false.
            _parent = null;
        }
        #endregion
    }
}
