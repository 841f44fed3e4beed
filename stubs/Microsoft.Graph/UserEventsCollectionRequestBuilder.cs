// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class UserEventsCollectionRequestBuilder : CollectionRequestBuilder<Event>
    {
        internal UserEventsCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public EventRequestBuilder this[string id]
        {
            get { return new EventRequestBuilder(Client, RequestUrl + "/" + System.Uri.EscapeDataString(id)); }
        }
    }
}
