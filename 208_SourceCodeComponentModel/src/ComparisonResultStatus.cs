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
        Ignored = 4
    }
}
