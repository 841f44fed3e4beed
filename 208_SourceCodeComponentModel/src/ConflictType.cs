namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Type of <see cref="Change"/> conflict detected when applying a <see cref="Changeset"/> to
    /// a <see cref="IModelStore"/>.
    /// </summary>
    public enum ConflictType
    {
        /// <summary>
        /// None is zero, so an unset value means no conflict.
        /// </summary>
        None,
        Version,
        MissingReference,
        /// <summary>
        /// A conflict a rule of the user's raised.
        /// </summary>
        UserDefinedConflict
    }
}
