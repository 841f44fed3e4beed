namespace SourceCode.SharePoint15.Client.Shared.REST
{
    /// <summary>
    /// Makes ODataOperations, which send their queries to the site.
    /// </summary>
    public class ODataOperationsFactory : IODataOperationsFactory
    {
        public IODataOperations Create(int serviceTimeout, string siteUrl)
        {
            return new ODataOperations(serviceTimeout, siteUrl);
        }
    }
}
