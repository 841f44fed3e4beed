namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// Whether a ribbon provider's context is shown.
    /// </summary>
    public enum ContextShowType
    {
        Show,
        Hide
    }
}
