namespace SourceCode.Forms.Management
{
    using System;
    using System.Data;
    using System.Diagnostics;

    using SourceCode.Serialization;

    /// <summary>
    /// A named formatting pattern whose variants per culture are held in <see cref="Instances"/>.
    /// </summary>
    [DebuggerDisplay("Name={Name}, Guid={Guid}")]
    public class FormattingPattern
    {
        #region Constructors and Destructor

        public FormattingPattern()
        {
            // Like an instance, a new pattern gets a fresh Guid; Load and Read overwrite it.
            this.Guid = Guid.NewGuid();
            this.Instances = new FormattingPatternInstanceCollection();
        }

        #endregion Constructors and Destructor

        #region Properties

        public Guid Guid { get; internal set; }

        public string Name { get; set; }

        public FormattingPatternInstanceCollection Instances { get; private set; }

        #endregion Properties

        #region Load and Save Methods

        /// <summary>
        /// The Guid and name, then the instances, in the order Save writes them.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            this.Guid = ax.GetGuid();
            this.Name = ax.GetString();
            this.Instances.Load(ax);
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            ax.AddGuid(this.Guid);
            ax.AddString(this.Name);
            this.Instances.Save(ax);
        }

        #endregion

        #region Database Methods

        /// <summary>
        /// Reads one pattern per row; <see cref="FormattingPatternInstance.Read"/> then attaches the
        /// instances of the next result set.
        /// </summary>
        internal static FormattingPatternCollection Read(IDataReader reader)
        {
            ThrowHelper.CheckNull(nameof(reader), reader);

            int idOrdinal = reader.GetOrdinal("ID");
            int nameOrdinal = reader.GetOrdinal("Name");

            FormattingPatternCollection formattingPatterns = new FormattingPatternExplorer(null).FormattingPatterns;

            while (reader.Read())
            {
                FormattingPattern pattern = new FormattingPattern();

                if (!reader.IsDBNull(idOrdinal))
                    pattern.Guid = reader.GetGuid(idOrdinal);

                if (!reader.IsDBNull(nameOrdinal))
                    pattern.Name = reader.GetString(nameOrdinal);

                formattingPatterns.Add(pattern);
            }

            return formattingPatterns;
        }

        #endregion Database Methods
    }
}
