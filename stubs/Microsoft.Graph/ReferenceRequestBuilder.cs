// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// The $ref of a single-valued link (a manager) or of one member of a collection.
    /// </summary>
    public class ReferenceRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal ReferenceRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public ReferenceRequestBuilder Request()
        {
            return this;
        }

        /// <summary>
        /// Points the link at the directory object of this id.
        /// </summary>
        public Task PutAsync(string id)
        {
            return _client.SendAsync(HttpMethod.Put, _url, new JObject(new JProperty("@odata.id", _client.BaseUrl + "/directoryObjects/" + id)));
        }

        public Task DeleteAsync()
        {
            return _client.SendAsync(HttpMethod.Delete, _url, null);
        }
    }
}
