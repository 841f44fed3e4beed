/*
 * Records where a view's definition comes from: the source type, its identifier and its version,
 * together with the ViewInfo passed in at construction. Load and Save move only the three source
 * fields through an ArchiveX, in the same order; View is not stored.
 */
namespace SourceCode.Forms.Management
{
    using SourceCode.Serialization;

    /// <summary>
    /// Defines a source object.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}, SourceType={SourceType}, SourceID={SourceID}, SourceVersion={SourceVersion}")]
    public sealed class SourceInfo
    {
        #region Construction
        
        internal SourceInfo(ViewInfo view)
        {
            View = view;
        }

        #endregion Construction

        #region Properties (Public)

        public ViewInfo View
        {
            get;
            internal set;
        }

        public ViewSourceType SourceType
        {
            get;
            internal set;
        }

        public string SourceID
        {
            get;
            internal set;
        }

        public int SourceVersion
        {
            get;
            internal set;
        }

        #endregion Properties (Public)

        #region Methods

        /// <summary>
        /// Reads type, identifier and version in the order Save writes them, so the two methods
        /// must change together.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            SourceType = (ViewSourceType)ax.GetInt32();
            SourceID = ax.GetString();
            SourceVersion = ax.GetInt32();
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // The enum is written as an Int32, and Load casts it back.
            ax.AddInt32((int)SourceType);
            ax.AddString(SourceID);
            ax.AddInt32(SourceVersion);
        }

        #endregion Methods
    }
}
