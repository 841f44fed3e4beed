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
        public async Task<Message> AddAsync(Message message)
        {
            return (await _client.SendAsync(HttpMethod.Post, _url, GraphServiceClient.ToJson(message)).ConfigureAwait(false)).ToObject<Message>();
        }
    }
}
