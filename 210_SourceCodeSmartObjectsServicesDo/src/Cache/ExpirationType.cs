namespace SourceCode.SmartObjects.Services.DocuSign.Cache
{
    /// <summary>
    /// Sliding restarts on each read; absolute ends at a fixed time.
    /// </summary>
    internal enum ExpirationType
    {
        /// <summary>
        /// restart time-out after access
        /// </summary>
        Sliding,
        /// <summary>
        /// expire after fixed time-out
        /// </summary>
        Absolute
    }
}
