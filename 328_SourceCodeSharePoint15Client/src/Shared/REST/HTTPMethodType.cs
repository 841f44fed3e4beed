namespace SourceCode.SharePoint15.Client.Shared.REST
{
    /// <summary>
    /// The HTTP method of a REST request; its name is the method sent.
    /// </summary>
    public enum HTTPMethodType
    {
        GET,
        POST
    }
}
