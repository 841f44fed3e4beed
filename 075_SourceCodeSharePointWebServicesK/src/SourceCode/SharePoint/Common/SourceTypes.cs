namespace SourceCode.SharePoint.Common
{
    /// <summary>
    /// The areas of the SharePoint web services that write to the log.
    /// </summary>
    public enum SourceTypes
    {
        Application,
        BackgroundWork,
        COMMON,
        WebServices,
        WS
    }
}
