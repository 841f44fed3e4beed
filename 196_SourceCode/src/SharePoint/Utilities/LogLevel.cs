namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// The kinds of entries a logger writes.
    /// </summary>
    public enum LogLevel
    {
        None,
        Information,
        Warnings,
        Errors,
        All
    }
}
