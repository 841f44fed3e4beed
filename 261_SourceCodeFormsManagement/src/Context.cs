namespace SourceCode.Forms.Management
{
    using System;
    using System.Diagnostics;

    using SourceCode.Serialization;

    /// <summary>
    /// Names one form, view or style profile that a check-in, check-out or delete acts on.
    /// </summary>
    [DebuggerDisplay("{ContextType}, Name={Name}, Guid={Guid}")]
    public sealed class Context
    {
        #region Constructors

        internal Context()
        {
        }

        public Context(ContextType contextType, Guid guid)
            : this(contextType, guid, null)
        {
        }

        /// <summary>
        /// A context given by name carries <see cref="System.Guid.Empty"/>; the server looks the
        /// Guid up by name.
        /// </summary>
        public Context(ContextType contextType, Guid guid, string name)
        {
            this.ContextType = contextType;
            this.Guid = guid;
            this.Name = name;
        }

        #endregion Constructors

        #region Properties

        public ContextType ContextType { get; internal set; }

        public Guid Guid { get; internal set; }

        public string Name { get; internal set; }

        #endregion Properties

        #region Load and Save Methods

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            this.ContextType = (ContextType)ax.GetInt32();
            this.Guid = ax.GetGuid();
            this.Name = ax.GetString();
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            ax.AddInt32((int)this.ContextType);
            ax.AddGuid(this.Guid);
            ax.AddString(this.Name);
        }

        #endregion Load and Save Methods
    }
}
