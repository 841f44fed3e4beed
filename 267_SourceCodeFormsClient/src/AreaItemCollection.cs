using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a collection of area items
    /// </summary>
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    [DebuggerDisplay("Count = {Count}")]
    public sealed class AreaItemCollection : IEnumerable<AreaItem>
    {
        #region Declarations

        /// <summary>
        /// Parent handed to each loaded item so it can reach the panel and form.
        /// </summary>
        private Area _area;
        private ClientObjectWithGuidCollection<AreaItem> _items;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the AreaItemCollection class.
        /// </summary>
        private AreaItemCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AreaItemCollection class.
        /// </summary>
        internal AreaItemCollection(Area area)
        {
            _area = area;
            // The parameterless constructor leaves this null, so it is only usable through this
            // constructor.
            _items = new ClientObjectWithGuidCollection<AreaItem>();
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Get the number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets an item from the collection by index.
        /// </summary>
        public AreaItem this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets an item from the collection by guid.
        /// </summary>
        public AreaItem this[Guid guid]
        {
            get { return _items[guid]; }
        }

        #endregion
        #region IEnumerable<AreaItem> implementation

        /// <summary>
        /// Returns a strong-typed area item enumerator.
        /// </summary>
        public IEnumerator<AreaItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Returns a typed area item enumerator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Loads an area item collection from a stream.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // Items already held are discarded before reading.
            _items.Clear();
            int count = ax.GetInt32();
            // Items are read one after another; a zero count leaves the collection empty.
            for (int i = 0; i < count; ++i)
            {
                AreaItem item = new AreaItem(_area);
                item.Load(ax);
                _items.Add(item);
            }
        }

        #endregion
    }
}
