namespace SourceCode.ComponentModel
{
    public enum ComparisonResultStatus
    {
        /// <summary>
        /// Resolved, not None, is zero, so an unset status reads Resolved.
        /// </summary>
        Resolved = 0,
        None = 1,
        Conflict = 2,
        Excluded = 3,
        Ignored = 4,
        /// <summary>
        /// The item is not on the target, so deploying it creates it there.
        /// </summary>
        MissingInTarget = 5,
        /// <summary>
        /// The item is the same as the one on the target, so it need not be deployed again.
        /// </summary>
        Unchanged = 6,
        // The names the management controls (part 113) use, each with its own value.
        Create = 7,
        CreatedResolved = 8,
        Equal = 9,
        Error = 10,
        Exists = 11,
        Missing = 12,
        MissingFromSource = 13,
        MissingFromTarget = 14,
        MissingTarget = 15,
        NoAction = 16,
        NoChange = 17,
        Reference = 18,
        TargetLinksToTargetOnly = 19,
        UnResolved = 20,
        Update = 21,
        Valid = 22,
        // The names the deployment service (part 174) uses, each with its own value.
        Invalid = 23,
        OK = 24,
        Irrelevant = 25,
        ImmutableConflict = 26,
    }
}
