// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>An action that answers with an object (createReply, move, findMeetingTimes).</summary>
    public class ActionRequestBuilder<T>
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

        public ActionRequest<T> Request()
        {
            return new ActionRequest<T>(_client, _url, _parameters);
        }
    }
}
