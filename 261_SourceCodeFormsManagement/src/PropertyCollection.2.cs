/*
 * Stores named string properties in a NameValueCollection that is created only on first write. An
 * unused collection therefore has no backing store, and reads on it return null or zero instead of
 * throwing. A name can hold several values; reading it returns them joined with commas. Values
 * arrive through Add, the internal setter, or Load from an ArchiveX. Enumerating the collection
 * yields property names, not values, through a nested enumerator that copies the keys on its first
 * MoveNext.
 */
namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    using SourceCode.Serialization;

    /// <summary>
    /// Defines a property collection object.
    /// </summary>
    public sealed class PropertyCollection : IEnumerable<string>
    {
        #region Fields

        /// <summary>
        /// Stays null until Add, the setter or Load runs; every reader checks for null first.
        /// </summary>
        private NameValueCollection _items;

        #endregion Fields

        #region Construction

        internal PropertyCollection()
        {
        }

        #endregion Construction

        #region Properties (Public)

        /// <summary>
        /// Gets the value of the property at the specified index.
        /// </summary>
        public string this[int index]
        {
            get
            {
                if ( _items == null )
                {
                    return null;
                }

                // Returns the comma-joined values of the entry at that position; when nothing has
                // been stored yet, any index returns null instead of throwing.
                return _items[index];
            }
        }

        /// <summary>
        /// Gets or sets the value of the property with the specified name.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if( _items == null)
                {
                    return null;
                }

                // NameValueCollection created with its default constructor compares names without
                // regard to case, and returns null for a name that is not present.
                return _items[name];
            }

            internal set
            {
                if (_items == null)
                {
                    _items = new NameValueCollection();
                }

                // Replaces every value already stored under the name, whereas Add appends another
                // value.
                _items[name] = value;
            }
        }

        /// <summary>
        /// Gets the amount of properties within the collection.
        /// </summary>
        public int Count
        {
            get
            {
                if ( _items == null )
                {
                    return 0;
                }

                return _items.Count;
            }
        }
        #endregion Properties (Public)

        #region Methods

        internal void Add(string name, string value )
        {
            if(_items == null)
            {
                _items = new NameValueCollection();
            }

            // Appends rather than replaces: Add("a", "1") then Add("a", "2") gives this["a"] ==
            // "1,2" while Count stays 1.
            _items.Add(name, value);
        }

        /// <summary>
        /// Clears existing entries, then reads a count of names. For each name it reads a value
        /// count and then that many strings. Example: count 1, name "x", length 2, values "p" and
        /// "q" gives this["x"] == "p,q".
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            if (_items == null)
            {
                _items = new NameValueCollection();
            }
            else
            {
                _items.Clear();
            }

            int count = ax.GetInt32();

            while (count-- > 0)
            {
                string name = ax.GetString();
                int length = ax.GetInt32();
                if (length == 0)
                {
                    // A name with no values is still added, with a null value, so it keeps its
                    // place in Count and in enumeration.
                    this._items.Add(name, null);
                }
                else
                {
                    while (length-- > 0)
                    {
                        this._items.Add(name, ax.GetString());
                    }
                }
            }
        }

        public IEnumerator<string> GetEnumerator()
        {
            return new PropertyCollectionNameEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new PropertyCollectionNameEnumerator(this);
        }

        /// <summary>
        /// Walks the property names. It holds no state until the first MoveNext, so creating it
        /// costs nothing.
        /// </summary>
        private class PropertyCollectionNameEnumerator : IEnumerator<string>
        {
            #region Fields

            private PropertyCollection _enumerable;
            private IEnumerator<string> _nameEnumerator;

            #endregion

            #region Construction

            public PropertyCollectionNameEnumerator( PropertyCollection enumerable )
            {
                this._enumerable = enumerable;
            }
            #endregion

            #region IEnumerator<string> Members

            public string Current
            {
                get
                {
                    // Before the first MoveNext, or when the collection has no store, Current is
                    // null.
                    if (_nameEnumerator != null)
                    {
                        return _nameEnumerator.Current;
                    }
                    return null;
                }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                if (this._nameEnumerator != null)
                {
                    this._nameEnumerator.Dispose();
                }
                this._enumerable = null;
                this._nameEnumerator = null;
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get 
                {
                    if (_nameEnumerator != null)
                    {
                        return _nameEnumerator.Current;
                    }
                    return null;
                }
            }

            public bool MoveNext()
            {
                if (this._nameEnumerator == null)
                {
                    if( this._enumerable._items != null )
                    {
                        // Copies AllKeys into a new list, so changes to the collection after the
                        // first MoveNext are not seen and do not break the enumeration.
                        this._nameEnumerator = new List<string>(this._enumerable._items.AllKeys).GetEnumerator();
                    }
                    else
                    {
                        // With no backing store there is nothing to walk; the enumerator stays
                        // empty and Current keeps returning null.
                        return false;
                    }
                }

                return this._nameEnumerator.MoveNext();
            }

            public void Reset()
            {
                this._nameEnumerator.Reset();
            }

            #endregion
        }
        #endregion Methods
    }

}
