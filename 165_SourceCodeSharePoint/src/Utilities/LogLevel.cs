namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// Log levels a Logger writes.
    /// </summary>
    public enum LogLevel
    {
        None,
        Information,
        Warnings,
        Errors,
        Debug
    }
}
