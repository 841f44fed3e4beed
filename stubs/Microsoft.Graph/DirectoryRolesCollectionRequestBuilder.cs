// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class DirectoryRolesCollectionRequestBuilder : CollectionRequestBuilder<DirectoryRole>
    {
        internal DirectoryRolesCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public DirectoryRoleRequestBuilder this[string id]
        {
            // The id is URL-escaped here; the library appends the segment as given.
            get { return new DirectoryRoleRequestBuilder(Client, RequestUrl + "/" + System.Uri.EscapeDataString(id)); }
        }
    }
}
