namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;

    using SourceCode.Serialization;

    /// <summary>
    /// Represents contains a collection of <see cref="FormattingPatternInstance" /> objects.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class FormattingPatternInstanceCollection : IEnumerable<FormattingPatternInstance>
    {
        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattingPatternInstanceCollection" /> class.
        /// </summary>
        internal FormattingPatternInstanceCollection()
        {
            // Instances are keyed by Guid only, so names and cultures may repeat.
            this.Items = new FormattingPatternInstanceCollection.InnerCollection();
        }

        #endregion Constructors and Destructor

        #region Properties

        /// <summary>
        /// Gets the count of elements.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return this.Items.Count; }
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        InnerCollection Items { get; set; }
        #endregion Properties

        #region Indexer

        /// <summary>
        /// Gets the <see cref="FormattingPatternInstance" /> at the specified index.
        /// </summary>
        /// <param name="index">The index of the element to retrieve.</param>
        /// <returns>The <see cref="FormattingPatternInstance" /> at the index of specified formatting pattern instance</returns>
        public FormattingPatternInstance this[int index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException.
            get { return Items[index]; }
        }
        #endregion Indexer

        #region GetItem.../ItemExists... Methods
        /// <summary>
        /// Returns the <see cref="FormattingPatternInstance" /> with the specified guid.
        /// </summary>
        /// <param name="guid">The specified guid of the element to retrieve.</param>
        /// <returns>The <see cref="FormattingPatternInstance" /> with the specified guid.</returns>
        public FormattingPatternInstance this[Guid guid]
        {
            // Unlike the pattern collection, a missing Guid here throws KeyNotFoundException
            // instead of returning null.
            get { return Items[guid]; }
        }
        #endregion GetItem.../ItemExists... Methods

        #region General Methods

        /// <summary>
        /// Adds the specified <see cref="FormattingPatternInstance" /> item to the collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(FormattingPatternInstance item)
        {
            ThrowHelper.CheckNull(nameof(item), item);
            Items.Add(item);
        }

        /// <summary>
        /// Check if the collection already contains the formatting pattern instance with a certain guid.
        /// </summary>
        /// <param name="guid">Guid to look for.</param>
        /// <returns>A value indicating whether the specified guid is found in this collection.</returns>
        public bool Contains(Guid guid)
        {
            return Items.Contains(guid);
        }

        /// <summary>
        /// Gets the instance with the specified culture code.
        /// </summary>
        /// <param name="culture">The culture.</param>
        public FormattingPatternInstance GetByCulture(string culture = null)
        {
            // instance1 tracks a culture-neutral instance (Culture null). instance2 tracks the
            // first culture match, compared ordinally and ignoring case. For items [null,
            // "en-US"], "EN-us" returns the second item, "fr-FR" returns the first, and an empty
            // collection returns null.
            FormattingPatternInstance instance1 = null;
            FormattingPatternInstance instance2 = null;

            foreach (FormattingPatternInstance instance in this)
            {
                if (instance.Culture == null)
                {
                    instance1 = instance;
                }

                // With no culture requested, the first neutral instance ends the search. An
                // instance that has a culture never matches a null request.
                if (instance.Culture == null && culture == null)
                {
                    break;
                }

                if (instance.Culture != null && instance.Culture.Equals(culture, StringComparison.OrdinalIgnoreCase))
                {
                    instance2 = instance;
                    break;
                }
            }

            // An exact culture match wins over the neutral fallback.
            return instance2 ?? instance1;
        }
        #endregion General Methods

        #region Load and Save Methods

        /// <summary>
        /// Load a representation of this formatting pattern instance collection from the specified <see cref="SourceCode.Serialization.ArchiveX" />.
        /// </summary>
        /// <param name="ax">The <see cref="SourceCode.Serialization.ArchiveX" /> instance to load from.</param>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            // Load replaces the contents, so existing instances are dropped first.
            Items.Clear();

            int formattingPatternInstanceCount = ax.GetInt32();
            for (int i = 0; i < formattingPatternInstanceCount; i++)
            {
                FormattingPatternInstance currentFormattingPatternInstance = new FormattingPatternInstance();
                currentFormattingPatternInstance.Load(ax);
                Items.Add(currentFormattingPatternInstance);
            }
        }

        /// <summary>
        /// Save a representation of this formatting pattern instance collection to the specified <see cref="SourceCode.Serialization.ArchiveX" />.
        /// </summary>
        /// <param name="ax">The <see cref="SourceCode.Serialization.ArchiveX" /> instance to save to.</param>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            // The count comes first, followed by each instance in list order, which is the layout
            // Load reads back.
            ax.AddInt32(Count);

            foreach (FormattingPatternInstance formattingPatternInstance in Items)
            {
                formattingPatternInstance.Save(ax);
            }
        }
        #endregion Load and Save Methods

        #region IEnumerable Methods

        /// <summary>
        /// Returns an enumerator that iterates through these items.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through this enumerator.</returns>
        public IEnumerator<FormattingPatternInstance> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through these items.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through this enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }
        #endregion IEnumerable Methods

        #region InnerCollection

        private class InnerCollection : KeyedCollection<Guid, FormattingPatternInstance>
        {
            #region Overrides

            protected override Guid GetKeyForItem(FormattingPatternInstance item)
            {
                // Items only arrive through Add, which checks for null, and through Load, which
                // always creates the instance. So item is never null here.
                return item.Guid;
            }

            #endregion Overrides
        }
        #endregion
    }
}
