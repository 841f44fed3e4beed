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
        Explicit = 4,
        // The names the management controls (part 113) use, each with its own value.
        All = 5,
        AllDocuments = 6,
        ByType = 7,
        ExactMatch = 8,
        Include = 9,
        // The name the forms runtime service (part 251) gives the current item.
        This = MatchingCurrentItem,
    }
}
