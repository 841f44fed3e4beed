// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    /// <summary>
    /// A GET of one object.
    /// </summary>
    public class EntityRequest<T>
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal EntityRequest(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public async Task<T> GetAsync()
        {
            return GraphServiceClient.ToObject<T>(await _client.SendAsync(HttpMethod.Get, _url, null).ConfigureAwait(false));
        }
    }
}
