// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public class ActionRequest<T>
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;
        private readonly JObject _parameters;

        internal ActionRequest(GraphServiceClient client, string url, JObject parameters)
        {
            _client = client;
            _url = url;
            _parameters = parameters;
        }

        public async Task<T> PostAsync()
        {
            return GraphServiceClient.ToObject<T>(await _client.SendAsync(HttpMethod.Post, _url, _parameters ?? new JObject()).ConfigureAwait(false));
        }
    }
}
