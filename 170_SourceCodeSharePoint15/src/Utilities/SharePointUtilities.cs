namespace SourceCode.SharePoint15.Utilities
{
    /// <summary>
    /// The names of the SharePoint types the deployment checklist (part 174) follows from a
    /// SmartObject to its list, web and service: names a reference's base type is compared with,
    /// and the namespace the SharePoint web, operation and document library types stand in.
    /// </summary>
    public static class SharePointUtilities
    {
        public const string ListServiceType = "List";
        public const string WebServiceType = "Site";
        public const string SharePointServiceType = "SourceCode.SmartObjects.Services.SharePoint.SharePointService";
        public const string SharePointOperationServiceType = SharePointConstants.Namespace;
        public const string DocumentLibraryServiceType = SharePointConstants.Namespace;
    }
}
