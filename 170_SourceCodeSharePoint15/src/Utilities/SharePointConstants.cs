namespace SourceCode.SharePoint15.Utilities
{
    /// <summary>
    /// The namespace of the SharePoint types in the deployment model.
    /// </summary>
    public static class SharePointConstants
    {
        public const string Namespace = "urn:SourceCode/SharePoint";
    }
}
