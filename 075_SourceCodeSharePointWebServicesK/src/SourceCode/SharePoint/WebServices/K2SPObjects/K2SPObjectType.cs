namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// The kinds of SharePoint object the web services work on.
    /// </summary>
    public enum K2SPObjectType
    {
        Site,
        Web,
        List,
        DocumentLibrary,
        Folder,
        ListItem,
        User
    }
}
