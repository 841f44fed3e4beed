// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    /// <summary>
    /// The messages of a mailbox.
    /// </summary>
    public class MessagesCollectionRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal MessagesCollectionRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public MessagesCollectionRequest Request()
        {
            return new MessagesCollectionRequest(_client, _url);
        }

        /// <summary>
        /// A message by its id.
        /// </summary>
        public MessageRequestBuilder this[string id]
        {
            get { return new MessageRequestBuilder(_client, _url + "/" + System.Uri.EscapeDataString(id)); }
        }
    }
}
