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
        Unchanged = 6
    }
}
