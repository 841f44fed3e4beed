namespace SourceCode.Sync.Providers.SP.Entities
{
    /// <summary>
    /// A change log event.
    /// </summary>
    internal enum ChangeLogEvent
    {
        /// <summary>
        /// No change ocurred.
        /// </summary>
        NoChange,

        /// <summary>
        /// An add operation occurred.
        /// </summary>
        Add,

        /// <summary>
        /// An update operation occurred.
        /// </summary>
        Update,

        /// <summary>
        /// A delete operation occurred.
        /// </summary>
        Delete,
    }
}
