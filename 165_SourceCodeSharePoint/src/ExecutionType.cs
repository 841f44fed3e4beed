namespace SourceCode.SharePoint
{
    /// <summary>
    /// Whether a deployment job adds its files or removes them.
    /// </summary>
    public enum ExecutionType
    {
        Add,
        Remove
    }
}
