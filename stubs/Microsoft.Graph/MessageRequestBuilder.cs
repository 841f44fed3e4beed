// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class MessageRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal MessageRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        /// <summary>
        /// The send action of a draft.
        /// </summary>
        public ActionRequestBuilder Send()
        {
            return new ActionRequestBuilder(_client, _url + "/send", null);
        }
    }
}
