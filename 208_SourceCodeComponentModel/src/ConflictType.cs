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
        UserDefinedConflict,
        // The names the management controls (part 113) use, each with its own value.
        AddNew = 4,
        Both = 5,
        Conflict = 6,
        NotFound = 7,
        RefMissing = 8,
        RequiredTarget = 9,
        Source = 10,
        UniqueConflict = 11,
        VersionDifferent = 12,
        // The names the forms runtime service (part 251) gives, each with its own value.
        Soft = 13,
        // The names the deployment service (part 174) uses, each with its own value.
        Changed = 14,
        Unchanged = 15,
        Missing = 16,
        NameMismatch = 17,
        ConflictingChange = 18,
    }
}
