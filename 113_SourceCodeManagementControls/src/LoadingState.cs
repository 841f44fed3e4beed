namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Values are fixed at 0, 1 and 2, so the zero default of a new field reads as NotLoaded.
    /// </summary>
    public enum LoadingState
    {
        /// <summary>
        /// The items have not been loaded
        /// </summary>
        NotLoaded = 0,
        /// <summary>
        /// The items are currently loading
        /// </summary>
        Loading = 1,
        /// <summary>
        /// The items have been loaded
        /// </summary>
        Loaded = 2
    }
}
