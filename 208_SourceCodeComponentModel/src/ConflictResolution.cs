namespace SourceCode.ComponentModel
{
    /// <summary>
    /// The <see cref="Changeset"/> conflict resolution preference used when applying a <see cref="Changeset"/> to a <see cref="IModelStore"/>.
    /// </summary>
    public enum ConflictResolution
    {
        /// <summary>
        /// UseSource is zero, so an unset preference means UseSource.
        /// </summary>
        UseSource,
        UseTarget,
        None
    }
}
