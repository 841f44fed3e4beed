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
        None,
        /// <summary>
        /// A conflict no resolution has been chosen for.
        /// </summary>
        Unresolved = None,
        Exclude,
        /// <summary>
        /// The names the deployment gives the resolutions: the source overwrites, or is saved as a
        /// new version of, the target item; or the existing target item is used, and what refers
        /// to the item is updated to the target's.
        /// </summary>
        OverwriteOrSaveAsNew = UseSource,
        UseExisting = UseTarget,
        UpdateTarget = UseTarget,
        // The names the management controls (part 113) use, each with its own value.
        ConflictCreateNew = 4,
        ConflictUseExisting = 5,
        CreateNew = 6,
        Default = 7,
        Deploy = 8,
        Ignore = 9,
        MissingInFirstModel = 10,
        NotResolved = 11,
        OverWriteNew = 12,
        Overwrite = 13,
        SameKeepNew = 14,
        Source = 15,
        Target = 16,
        Unknown = 17,
        UpgradeOrAdd = 18,
        // The names the deployment service (part 174) uses, each with its own value.
        Error = 19,
    }
}
