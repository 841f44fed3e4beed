// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class GroupsCollectionRequestBuilder : CollectionRequestBuilder<Group>
    {
        internal GroupsCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public GroupRequestBuilder this[string id]
        {
            // The id is URL-escaped here; the library appends the segment as given.
            get { return new GroupRequestBuilder(Client, RequestUrl + "/" + System.Uri.EscapeDataString(id)); }
        }
    }
}
