namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// How much a logger writes for one entry.
    /// </summary>
    public enum LogVerbosity
    {
        Minimal,
        Normal,
        Detailed
    }
}
