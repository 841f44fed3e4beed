// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public class ActionRequest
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

        public Task PostAsync()
        {
            return _client.SendAsync(HttpMethod.Post, _url, _parameters);
        }
    }
}
