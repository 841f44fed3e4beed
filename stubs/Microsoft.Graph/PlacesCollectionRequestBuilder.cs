// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    /// <summary>The places of the tenant: its room lists and the rooms of each.</summary>
    public class PlacesCollectionRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal PlacesCollectionRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public CollectionRequestBuilder<RoomList> RoomLists
        {
            get { return new CollectionRequestBuilder<RoomList>(_client, _url + "/microsoft.graph.roomlist"); }
        }

        public CollectionRequestBuilder<Room> Rooms(string roomListEmailAddress)
        {
            return new CollectionRequestBuilder<Room>(_client, _url + "/" + System.Uri.EscapeDataString(roomListEmailAddress) + "/microsoft.graph.roomlist/rooms");
        }
    }
}
