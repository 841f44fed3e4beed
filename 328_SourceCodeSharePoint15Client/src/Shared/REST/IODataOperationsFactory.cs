namespace SourceCode.SharePoint15.Client.Shared.REST
{
    /// <summary>
    /// Makes the OData operations of a site, so that callers can be given other ones.
    /// </summary>
    public interface IODataOperationsFactory
    {
        IODataOperations Create(int serviceTimeout, string siteUrl);
    }
}
