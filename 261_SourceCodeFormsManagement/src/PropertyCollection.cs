/*
 * Stores named string values in a NameValueCollection that is created only when a value is first
 * set, added or loaded; until then every reader returns null or zero. Load rebuilds the store from
 * an archive of keys, each followed by its own list of values. Enumeration yields the names, not
 * the values, from a copy of the keys taken on the first MoveNext.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Represents a collection of property names.
    /// </summary>
    public sealed class PropertyCollection : IEnumerable<string>
    {
        #region Fields

        private NameValueCollection _items;

        #endregion

        #region Construction

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        internal PropertyCollection() { }

        #endregion

        #region Public Properties

		[SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
        public string this[int index]
        {
            get
            {
                if (_items == null)
                {
                    return null;
                }
                // NameValueCollection returns all values at this position joined by commas.
                return _items[index];
            }
        }

        /// <summary>
        /// Gets the property with the given name.
        /// </summary>
        /// <param name="name">The name of the property to get.</param>
        /// <returns>The value of the given property.</returns>
        public string this[string name]
        {
            get
            {
                if (_items == null)
                {
                    return null;
                }
                // Returns the values under this name joined by commas, or null when the name is
                // absent.
                return _items[name];
            }

            internal set
            {
                if (_items == null)
                {
                    _items = new NameValueCollection();
                }
                // Replaces every value already stored under the name, whereas Add appends another
                // value to it.
                _items[name] = value;
            }
        }

        /// <summary>
        /// Gets the number of properties in the <see cref="PropertyCollection"/>.
        /// </summary>
        public int Count
        {
            get
            {
                if (_items == null)
                {
                    return 0;
                }
                // Counts distinct names, not individual values.
                return _items.Count;
            }
        }
        #endregion

        #region Internal Methods

        internal void Add(string name, string value)
        {
            if (_items == null)
            {
                _items = new NameValueCollection();
            }
            _items.Add(name, value);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Explicit validation provided")]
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
            // Each archived entry is a key, a value count j, then j strings.
            for (int i = ax.GetInt32(); i-- > 0; )
            {
                string key = ax.GetString();
                int j = ax.GetInt32();
                // A key with zero values is still added, with a null value, so it appears among
                // the names after loading.
                if (j == 0)
                {
                    _items.Add(key, null);
                }
                // The add sits in the loop's iterator part, so it runs once per pass: for j = 2
                // the test sees 2 then 1 and reads two strings, then stops at 0.
                for (; j-- > 0; _items.Add(key, ax.GetString())) { }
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

		private class PropertyCollectionNameEnumerator : IEnumerator<string>
		{
			private PropertyCollection _enumerable;
			private IEnumerator<string> _nameEnumerator;

			public PropertyCollectionNameEnumerator(PropertyCollection enumerable)
			{
				_enumerable = enumerable;
			}

			public string Current
			{
				get
				{
					if (_nameEnumerator == null)
					{
						// Before the first MoveNext, Current is null.
						return null;
					}
					return _nameEnumerator.Current;
				}
			}

			public void Dispose()
			{
				if (_nameEnumerator != null)
				{
					_nameEnumerator.Dispose();
				}
				_enumerable = null;
				_nameEnumerator = null;
			}

			object IEnumerator.Current
			{
				get
				{
					if (_nameEnumerator == null)
					{
						return null;
					}
					return _nameEnumerator.Current;
				}
			}

			public bool MoveNext()
			{
				if (_nameEnumerator == null)
				{
					if (_enumerable._items != null)
					{
						// The keys are copied into a list on the first MoveNext, so later changes
						// to the collection do not disturb a running enumeration; with no store
						// the enumeration ends at once.
						_nameEnumerator = new List<string>(_enumerable._items.AllKeys).GetEnumerator();
					}
					else
					{
						return false;
					}
				}
				return _nameEnumerator.MoveNext();
			}

			public void Reset()
			{
				_nameEnumerator.Reset();
			}
		}

        #endregion
    }
}
