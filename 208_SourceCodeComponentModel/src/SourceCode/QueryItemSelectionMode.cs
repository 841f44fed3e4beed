namespace SourceCode
{
    /// <summary>
    /// Values are explicit, so reordering the members does not change them.
    /// </summary>
    public enum QueryItemSelectionMode
    {
        MatchingCurrentItem = 0,
        ItemsUsedByCurrentItem = 1,
        ItemsUsingCurrentItem = 2
    }
}
