namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// The event log sources of the SharePoint integration; each member has a "label" + name
    /// resource, the source's name.
    /// </summary>
    public enum LogSourceTypes
    {
        K2SharePoint,
        K2SharePointAdministration,
        K2SharePointBcsSmartObject,
        K2SharePointEventsIntegration,
        K2SharePointManagementConsole,
        K2SharePointProcessDesigner,
        K2SharePointProcessPortal,
        K2SharePointSettings,
        K2SharePointSiteSettings,
        K2SharePointSmartObjects,
        K2SharePointWebServices,
        K2SharePointWorkflowIntegration,
        K2SourceCodeSharePointBroker
    }
}
