// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    /// <summary>
    /// One member of a collection link, or a single-valued link (a manager).
    /// </summary>
    public class MemberRequestBuilder : EntityRequestBuilder<DirectoryObject>
    {
        internal MemberRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public ReferenceRequestBuilder Reference
        {
            get { return new ReferenceRequestBuilder(Client, RequestUrl + "/$ref"); }
        }
    }
}
