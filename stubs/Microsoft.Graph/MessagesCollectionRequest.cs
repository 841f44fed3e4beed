// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public class MessagesCollectionRequest
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal MessagesCollectionRequest(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        /// <summary>
        /// A POST of the message, which the mailbox keeps as a draft: answered with it and its id.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _query = new System.Collections.Generic.List<string>();

        public MessagesCollectionRequest Filter(string value)
        {
            return Query("$filter", value);
        }

        public MessagesCollectionRequest Search(string value)
        {
            return Query("$search", value);
        }

        public MessagesCollectionRequest Top(int value)
        {
            return Query("$top", value.ToString());
        }

        public MessagesCollectionRequest Expand(string value)
        {
            return Query("$expand", value);
        }

        public async Task<ICollectionPage<Message>> GetAsync()
        {
            var url = _query.Count == 0 ? _url : _url + "?" + string.Join("&", _query);
            return CollectionPage<Message>.Read(_client, await _client.SendAsync(HttpMethod.Get, url, null).ConfigureAwait(false), new CollectionPage<Message>());
        }

        private MessagesCollectionRequest Query(string name, string value)
        {
            // A null or empty value adds no query option here, whereas the Graph client adds the
            // option whatever its value.
            if (!string.IsNullOrEmpty(value))
                _query.Add(name + "=" + System.Uri.EscapeDataString(value));
            return this;
        }

        public async Task<Message> AddAsync(Message message)
        {
            return (await _client.SendAsync(HttpMethod.Post, _url, GraphServiceClient.ToJson(message)).ConfigureAwait(false)).ToObject<Message>();
        }
    }
}
