namespace SourceCode
{
    /// <summary>
    /// Values are explicit, so reordering the members does not change them.
    /// </summary>
    public enum QueryItemSelectionMode
    {
        MatchingCurrentItem = 0,
        Normal = MatchingCurrentItem,
        ItemsUsedByCurrentItem = 1,
        ItemsUsingCurrentItem = 2,
        /// <summary>
        /// The items the definition uses, as the deployment names them: all of them, or only
        /// those it uses directly.
        /// </summary>
        UsedByTheDefinition = ItemsUsedByCurrentItem,
        DirectlyUsedByTheDefinition = 3,
        // The web designer runtime service (part 136): one particular item or section only.
        Explicit = 4
    }
}
