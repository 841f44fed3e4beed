namespace SourceCode.Forms.Management
{
    using SourceCode.Serialization;

    /// <summary>
    /// The formatting explorer is an extension of the forms manager.
    /// With this explorer one can retrieve information about formatting patterns.
    /// </summary>
    public class FormattingPatternExplorer
    {
        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattingPatternExplorer" /> class.
        /// </summary>
        /// <param name="manager">The manager instance of this instance.</param>
        internal FormattingPatternExplorer(FormsManager manager)
        {
            // Each explorer owns exactly one pattern collection. It is created here with a
            // back-reference to this explorer.
            this.Manager = manager;
            this.FormattingPatterns = new FormattingPatternCollection(this);
        }
        #endregion Constructors and Destructor

        #region Properties

        /// <summary>
        /// Gets the <see cref="FormsManager" /> reference that represents the forms manager for this formatting pattern explorer.
        /// </summary>
        internal FormsManager Manager { get; private set; }

        /// <summary>
        /// Gets the formatting pattern collection, containing all formatting pattern objects.
        /// </summary>
        /// <value>The formatting pattern collection.</value>
        public FormattingPatternCollection FormattingPatterns { get; private set; }

        #endregion Properties

        #region Load and Save Methods
        /// <summary>
        /// Load a representation of this formatting pattern explorer from the specified <see cref="ArchiveX" />.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX" /> instance to load from.</param>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            // The collection clears itself before reading. The archive position must be at the
            // count written by the collection's Save.
            this.FormattingPatterns.Load(ax);
        }

        /// <summary>
        /// Save a representation of this formatting pattern explorer to the specified <see cref="ArchiveX" />.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX" /> instance to save to.</param>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            // This writes the layout that Load expects: a count followed by each pattern.
            this.FormattingPatterns.Save(ax);
        }
        #endregion
    }
}
