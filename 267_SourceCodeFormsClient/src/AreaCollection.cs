using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a collection of form panel areas.
    /// </summary>
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    [DebuggerDisplay("Count = {Count}")]
    public sealed class AreaCollection : IEnumerable<Area>
    {
        #region Declarations

        private Panel _panel;
        private ClientObjectWithGuidCollection<Area> _items;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the AreaCollection class.
        /// </summary>
        private AreaCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AreaCollection class.
        /// </summary>
        internal AreaCollection(Panel panel)
        {
            _panel = panel;
            _items = new ClientObjectWithGuidCollection<Area>();
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets a form panel area at a specific index.
        /// </summary>
        public Area this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets a form panel area at a specific guid.
        /// </summary>
        public Area this[Guid guid]
        {
            get { return _items[guid]; }
        }

        #endregion
        #region IEnumerable<Area> implementation

        /// <summary>
        /// Returns a strong-typed form panel area enumerator.
        /// </summary>
        public IEnumerator<Area> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Returns a typed form panel area enumerator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
        #region Internal Methods

        /// <summary>
        ///  Loads form panel areas from a stream.
        /// </summary>
        /// <param name="ax">ArchiveX</param>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The count is read before clearing; either order gives the same result, but the read
            // must stay before the item loop.
            int count = ax.GetInt32();
            _items.Clear();
            for (int i = 0; i < count; ++i)
            {
                // Each area gets this collection's panel as its parent so it can reach the form.
                Area item = new Area(_panel);
                item.Load(ax);
                _items.Add(item);
            }
        }

        #endregion
    }
}
