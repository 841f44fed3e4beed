// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// An action of a resource, posted with its parameters.
    /// </summary>
    public class ActionRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;
        private readonly JObject _parameters;

        internal ActionRequestBuilder(GraphServiceClient client, string url, JObject parameters)
        {
            _client = client;
            _url = url;
            _parameters = parameters;
        }

        public ActionRequest Request()
        {
            return new ActionRequest(_client, _url, _parameters);
        }
    }
}
