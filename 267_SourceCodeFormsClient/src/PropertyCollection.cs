using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a collection of properties
    /// </summary>
    [DebuggerTypeProxy(typeof(PropertyCollectionDebuggerProxy))]
    [DebuggerDisplay("Count = {Count}")]
    public sealed class PropertyCollection : IEnumerable<string>
    {
        #region Debugger Proxies

        /// <summary>
        /// Debugger proxy for a property collection.
        /// </summary>
        internal sealed class PropertyCollectionDebuggerProxy
        {
            /// <summary>
            /// Snapshot of the collection shown by the debugger.
            /// </summary>
            private PropertyCollection _collection;

            /// <summary>
            /// Initializes a new instance of the debugger proxy for a property collection.
            /// </summary>
            public PropertyCollectionDebuggerProxy(PropertyCollection collection)
            {
                if (collection == null)
                    new ArgumentNullException("collection");

                _collection = collection;
            }

            /// <summary>
            /// Gets a collection of debugger proxies for all the properties.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public PropertyDebuggerProxy[] Items
            {
                get
                {
                    // Sized from Count, which counts distinct names, so it matches the number of
                    // names the enumeration yields.
                    PropertyDebuggerProxy[] items = new PropertyDebuggerProxy[_collection.Count];
                    int index = 0;

                    foreach (string name in _collection)
                    {
                        // For a name with several values the indexer returns them joined by
                        // commas, as NameValueCollection does.
                        items[index++] = new PropertyDebuggerProxy(name, _collection[name]);
                    }

                    return items;
                }
            }
        }

        /// <summary>
        /// Debugger proxy for a property.
        /// </summary>
        [DebuggerDisplay("{Name} = {Value}")]
        internal sealed class PropertyDebuggerProxy
        {
            private string _name;
            private string _value;

            /// <summary>
            /// Initializes a new instance of the debugger proxy for a property.
            /// </summary>
            public PropertyDebuggerProxy(string name, string value)
            {
                _name = name;
                _value = value;
            }

            /// <summary>
            /// Gets the name of the property.
            /// </summary>
            public string Name
            {
                get { return _name; }
            }

            /// <summary>
            /// Gets the value of the property.
            /// </summary>
            public string Value
            {
                get { return _value; }
            }
        }

        #endregion
        #region PropertyCollectionNameEnumerator class

        /// <summary>
        /// Collection enumerator that allows for enumerating of all the names of the collections.
        /// </summary>
        private class PropertyCollectionNameEnumerator : IEnumerator<string>
        {
            private PropertyCollection _enumerable;
            /// <summary>
            /// Built on the first MoveNext from a copy of the keys, so later changes to the
            /// collection do not disturb a running enumeration.
            /// </summary>
            private IEnumerator<string> _nameEnumerator;

            /// <summary>
            /// Initializes a new instance of the enumerator.
            /// </summary>
            public PropertyCollectionNameEnumerator(PropertyCollection enumerable)
            {
                _enumerable = enumerable;
            }

            /// <summary>
            /// Gets the current name in the collection.
            /// </summary>
            public string Current
            {
                // Null before the first MoveNext and after Dispose.
                get { return (_nameEnumerator != null) ? _nameEnumerator.Current : null; }
            }

            /// <summary>
            /// Disposes the current instance.
            /// </summary>
            public void Dispose()
            {
                if (_nameEnumerator != null)
                    _nameEnumerator.Dispose();
                _enumerable = null;
                _nameEnumerator = null;
            }
    
            /// <summary>
            /// Gets the current name in the collection.
            /// </summary>
            object IEnumerator.Current
            {
                get { return (_nameEnumerator != null) ? _nameEnumerator.Current : null; }
            }

            /// <summary>
            /// Move to the next name in the collection.
            /// </summary>
            public bool MoveNext()
            {
                if (_nameEnumerator == null)
                {
                    // A collection that was never filled enumerates as empty.
                    if (_enumerable._items != null)
                        _nameEnumerator = new List<string>(_enumerable._items.AllKeys).GetEnumerator();
                    else return false;
                }

                return _nameEnumerator.MoveNext();
            }

            /// <summary>
            /// Reset the collection.
            /// </summary>
            public void Reset()
            {
                _nameEnumerator.Reset();
            }
        }

        #endregion
        #region Declarations

        /// <summary>
        /// Created lazily; a name can hold several values, and a null value is kept as an entry.
        /// </summary>
        private NameValueCollection _items;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PropertyCollection class.
        /// </summary>
        internal PropertyCollection()
        {
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets a specific property from the collection by index.
        /// </summary>
        public string this[int index]
        {
            get
            {
                if (_items == null)
                    return null;
                // Index order is the order names were first added; the value is the comma-joined
                // list for that name.
                return _items[index];
            }
        }

        /// <summary>
        /// Gets a specific property from the collection by name.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if (_items == null)
                    return null;
                return _items[name];
            }
            internal set
            {
                if (_items == null)
                    _items = new NameValueCollection();
                // Assigning replaces all values held under the name.
                _items[name] = value;
            }
        }

        /// <summary>
        /// Gets the number of property items.
        /// </summary>
        public int Count
        {
            get
            {
                if (_items == null)
                    return 0;
                return _items.Count;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Gets the specified property as a bool.
        /// </summary>
        public bool GetBoolean(string name, bool defaultValue)
        {
            // Compared in lower case so "True" and "TRUE" parse, but any other non-empty text
            // makes XmlConvert throw instead of falling back to the default.
            if (!string.IsNullOrEmpty(this[name]))
                return XmlConvert.ToBoolean(this[name].ToLowerInvariant());
            return defaultValue;
        }

        /// <summary>
        /// Gets the specified property as a int.
        /// </summary>
        public int GetInt32(string name, int defaultValue = 0)
        {
            int value;
            // A missing or unparsable value returns the default, for example "abc" gives
            // defaultValue and "42" gives 42.
            if (int.TryParse(this[name], out value))
                return value;
            return defaultValue;
        }

        /// <summary>
        /// Gets the specified property as a short.
        /// </summary>
        public short GetInt16(string name, short defaultValue = 0)
        {
            short value;
            // Values outside the short range, such as "40000", fail to parse and return the
            // default.
            if (short.TryParse(this[name], out value))
                return value;
            return defaultValue;
        }

        /// <summary>
        /// Gets the specified property as a guid.
        /// </summary>
        public Guid GetGuid(string name, Guid defaultValue)
        {
            Guid value;
            if (GuidHelper.TryParse(this[name], out value))
                return value;
            return defaultValue;
        }

        /// <summary>
        /// Gets the specified property as a string.
        /// </summary>
        public string GetString(string name, string defaultValue)
        {
            string value = this[name];
            // An empty string is returned as it is; only a missing or null value falls back to the
            // default.
            return ((value != null) ? value : defaultValue);
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Loads the properties from a stream.
        /// </summary>
        /// <param name="ax">ArchiveX</param>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            if (_items == null)
                _items = new NameValueCollection();
            else _items.Clear();

            // Each entry is a key, a value count, then that many strings.
            int count = ax.GetInt32();
            while (count-- > 0)
            {
                string key = ax.GetString();
                int arraysize = ax.GetInt32();

                // A zero count still records the key with a null value so the name appears in the
                // enumeration and in Count.
                if (arraysize == 0)
                    _items.Add(key, null);

                // Several values for one key are appended, not replaced; for example two values
                // "a" and "b" read back as "a,b".
                while (arraysize-- > 0)
                    _items.Add(key, ax.GetString());
            }
        }
        
        #endregion
        #region IEnumerable implementation

        /// <summary>
        /// Returns a strong-typed name enumerator.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            // Each call gets a fresh enumerator that reads the key list only when first moved.
            return new PropertyCollectionNameEnumerator(this);
        }

        /// <summary>
        /// Returns a typs name enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new PropertyCollectionNameEnumerator(this);
        }

        #endregion
    }
}
