namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// The webs a site data query spans, named as the query's Webs scope.
    /// </summary>
    public enum SiteDataQueryScope
    {
        Default,
        Recursive,
        SiteCollection
    }
}
