using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a collection of fields.
    /// </summary>
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    [DebuggerDisplay("Count = {Count}")]
    public sealed class FieldCollection : IEnumerable<Field>
    {
        #region Declarations

        /// <summary>
        /// Each loaded field is given this source as its owner.
        /// </summary>
        private Source _source;
        private ClientObjectWithGuidCollection<Field> _items;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the FieldCollection class.
        /// </summary>
        internal FieldCollection()
        {
            _items = new ClientObjectWithGuidCollection<Field>();
        }

        /// <summary>
        /// Initializes a new instance of the FieldCollection class.
        /// </summary>
        internal FieldCollection(Source source)
        {
            _source = source;
            // Both constructors create the list, so Count, the indexers and enumeration
            // always have a list to work on.
            _items = new ClientObjectWithGuidCollection<Field>();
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
        /// Gets a specific field by index.
        /// </summary>
        public Field this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets a specific field by guid.
        /// </summary>
        public Field this[Guid guid]
        {
            get { return _items[guid]; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Loads the fields from a stream.
        /// </summary>
        /// <param name="ax">ArchiveX</param>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // Loading replaces the contents rather than appending.
            _items.Clear();

            // Layout is a count followed by that many field records; a count of zero or less
            // leaves the collection empty.
            int count = ax.GetInt32();
            for (int i = 0; i < count; ++i)
            {
                Field item = new Field(_source);
                item.Load(ax);
                _items.Add(item);
            }
        }

        #endregion
        #region IEnumerable<Field> implementation

        /// <summary>
        /// Returns a strong-typed Field enumerator.
        /// </summary>
        public IEnumerator<Field> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Returns a typed Field enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
