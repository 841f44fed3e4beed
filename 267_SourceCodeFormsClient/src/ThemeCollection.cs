using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Collection of <see cref="Theme"/> objects.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class ThemeCollection : System.Collections.Generic.IEnumerable<Theme>
    {
        #region local fields

        /// <summary>
        /// One store backs the lookups by index, guid and name.
        /// </summary>
        private ClientObjectCollection<Theme> _items;

        #endregion

        #region ctor

        internal ThemeCollection()
        {
            _items = new ClientObjectCollection<Theme>();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets a Theme object from the collection at the 
        /// specified index number.
        /// </summary>
        /// <param name="index">Zero-based index number.</param>
        /// <returns>An Theme object for the specified index</returns>
        public Theme this[int index]
        {
            [DebuggerStepThrough]
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets an Theme object from the collection for the 
        /// specified guid.
        /// </summary>
        /// <param name="guid">The guid for the desired Theme object.</param>
        /// <returns>An Theme object with the specified guid.</returns>
        public Theme this[Guid guid]
        {
            // Lookup by guid; use Contains first when the theme may be absent.
            [DebuggerStepThrough]
            get { return _items[guid]; }
        }

        /// <summary>
        /// Gets an Theme object from the collection for the 
        /// specified name.
        /// </summary>
        /// <param name="name">The name for the desired Theme object.</param>
        /// <returns>An Theme object with the specified name.</returns>
        public Theme this[string name]
        {
            // Lookup by name; use Contains first when the theme may be absent.
            [DebuggerStepThrough]
            get { return _items[name]; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Determines whether the current collection contains a Theme 
        /// object with a certain name.
        /// </summary>
        /// <param name="name">The name of the Theme object to check for.</param>
        /// <returns><b>True</b> if the collection contains an object with the name: otherwise, <b>false</b>.</returns>
        public bool Contains(string name)
        {
            return _items.Contains(name);
        }

        /// <summary>
        /// Determines whether the current collection contains a Theme 
        /// object with a certain guid.
        /// </summary>
        /// <param name="guid">The guid of the Theme object to check for.</param>
        /// <returns><b>True</b> if the collection contains an object with the guid: otherwise, <b>false</b>.</returns>
        public bool Contains(Guid guid)
        {
            return _items.Contains(guid);
        }

        #endregion
                             
        #region IEnumerable<Theme> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public System.Collections.Generic.IEnumerator<Theme> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        #region IEnumerable<Theme> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        [DebuggerStepThrough]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Internal Methods

        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // Clears before reading so the collection mirrors one archive.
            _items.Clear();
            // The count comes first, then that many themes of three fields each.
            int count = ax.GetInt32();
            for (int index = 0; index < count; index++)
            {
                var theme = new Theme();
                theme.Load(ax);
                _items.Add(theme);
            }
        }

        #endregion Internal Methods
    }
}
