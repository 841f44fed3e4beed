namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;

    using SourceCode.Serialization;

    /// <summary>
    /// Represents contains a collection of <see cref="FormattingPattern" /> objects.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public class FormattingPatternCollection : IEnumerable<FormattingPattern>
    {
        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattingPatternCollection" /> class.
        /// </summary>
        /// <param name="explorer">The formatting pattern explorer instance of this instance.</param>
        internal FormattingPatternCollection(FormattingPatternExplorer explorer)
        {
            // Patterns are stored in a dual-keyed store, indexed by both Guid and Name. Both keys
            // must therefore be unique across the collection.
            this.Explorer = explorer;
            this.Items = new InnerCollection();
        }

        #endregion Constructors and Destructor

        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="FormattingPatternExplorer" /> reference that represents the formatting pattern explorer for this collection.
        /// </summary>
        /// <value>The explorer.</value>
        internal FormattingPatternExplorer Explorer { get; set; }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        InnerCollection Items { get; set; }

        /// <summary>
        /// Gets the number of formatting patterns in this collection.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return this.Items.Count; }
        }

        #endregion Properties

        #region Indexers

        /// <summary>
        /// Gets the <see cref="FormattingPattern" /> with the specified index.
        /// </summary>
        /// <param name="index">The index of the element to retrieve.</param>
        /// <returns>The <see cref="FormattingPattern" /> at the index of specified section or null if not exists.</returns>
        public FormattingPattern this[int index]
        {
            // Index access goes straight to the underlying list. An index outside 0..Count-1
            // throws ArgumentOutOfRangeException rather than returning null.
            get { return this.Items[index]; }
        }

        /// <summary>
        /// Gets the <see cref="FormattingPattern" /> with the specified guid.
        /// </summary>
        /// <param name="guid">The unique guid.</param>
        /// <returns>The <see cref="FormattingPattern" /> with the specified relationships guid or null if not exists.</returns>
        public FormattingPattern this[Guid guid]
        {
            // A Guid or name that is not present yields null, because the inner collection looks
            // keys up with TryGetValue.
            get { return this.Items[guid]; }
        }

        /// <summary>
        /// Gets the <see cref="FormattingPattern" /> with the specified name.
        /// </summary>
        /// <param name="name">the specified name of the element to retrieve.</param>
        /// <returns>The <see cref="FormattingPattern" /> with the specified name or null if not exists.</returns>
        public FormattingPattern this[string name]
        {
            get { return this.Items[name]; }
        }

        #endregion Indexers

        #region General Methods

        /// <summary>
        /// Adds the specified <see cref="FormattingPattern" /> item to the collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(FormattingPattern item)
        {
            // Throws ArgumentException when another pattern already has the same Guid or the same
            // Name. A null Guid-independent Name is reported as ArgumentNullException.
            ThrowHelper.CheckNull(nameof(item), item);
            this.Items.Add(item);
        }

        /// <summary>
        /// Check if the collection already contains the formatting pattern with a certain guid.
        /// </summary>
        /// <param name="guid">Guid to look for.</param>
        /// <returns>A value indicating whether the specified guid is found in this collection.</returns>
        public bool Contains(Guid guid)
        {
            return this.Items.Contains(guid);
        }

        /// <summary>
        /// Check if the collection already contains the formatting pattern with a certain name.
        /// </summary>
        /// <param name="name">Name to look for.</param>
        /// <returns>A value indicating whether the specified name is found in this collection.</returns>
        public bool Contains(string name)
        {
            return this.Items.Contains(name);
        }

        /// <summary>
        /// Removes the formatting pattern from the collection with the specified name.
        /// </summary>
        /// <param name="name">The name to remove.</param>
        public void Remove(String name)
        {
            // Removing an unknown name does nothing, and the inner collection's result flag is
            // discarded.
            this.Items.Remove(name);
        }
        #endregion General Methods

        #region IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through these items.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through this collection.</returns>
        public IEnumerator<FormattingPattern> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through these items.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through this enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }
        #endregion IEnumerable

        #region Load and Save Methods
        /// <summary>
        /// Load a representation of this formatting pattern collection from the specified <see cref="ArchiveX" />.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX" /> instance to load from.</param>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            // Load replaces the contents. Existing patterns are dropped before reading, so an
            // exception part-way leaves only the patterns read so far.
            this.Items.Clear();

            // The layout is a 32-bit count followed by that many patterns, the same layout Save
            // writes. A count of zero or less yields an empty collection.
            int formattingPatternCount = ax.GetInt32();
            for (int i = 0; i < formattingPatternCount; i++)
            {
                FormattingPattern currentFormattingPattern = new FormattingPattern();
                currentFormattingPattern.Load(ax);
                // A pattern whose Guid or Name repeats an earlier one in the archive makes Add
                // throw, which ends the load.
                this.Items.Add(currentFormattingPattern);
            }
        }

        /// <summary>
        /// Save a representation of this formatting pattern collection to the specified <see cref="ArchiveX" />.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX" /> instance to save to.</param>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            // The count goes first so that Load knows how many patterns follow.
            ax.AddInt32(this.Count);

            foreach (FormattingPattern fp in this)
            {
                fp.Save(ax);
            }
        }
        #endregion

        #region InnerCollection

        /// <summary>
        /// Represents a dual-collection combining the unique guid as primary key and the unique name as secondary key.
        /// This way it is possible to get items in both ways and also to double check over them.
        /// </summary>
        internal class InnerCollection : DualKeyedCollection<Guid, String, FormattingPattern>
        {            
            /// <summary>
            /// Retrieves the primary key for the specified item.
            /// </summary>
            /// <param name="item">The item to look for.</param>
            /// <returns>The primary key (unique Guid Id) for the item.</returns>
            protected override Guid GetPrimaryKeyForItem(FormattingPattern item)
            {
                // A null item is rejected before its key is read.
                ThrowHelper.CheckNull(nameof(item), item);

                // The Guid is the primary key.
                return item.Guid;
            }

            /// <summary>
            /// Retrieves the secondary key for the specified item.
            /// </summary>
            /// <param name="item">The item to look for.</param>
            /// <returns>The secondary key (unique human-readable Name) for the item.</returns>
            protected override String GetSecondaryKeyForItem(FormattingPattern item)
            {
                ThrowHelper.CheckNull(nameof(item), item);

                // The Name is the secondary key. A null name fails in the lookup dictionary and
                // surfaces from Add as ArgumentNullException.
                return item.Name;
            }
        }
        #endregion
    }
}
