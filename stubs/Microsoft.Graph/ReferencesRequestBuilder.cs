// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// The $ref of a collection link (the members of a group): adds a directory object to it.
    /// </summary>
    public class ReferencesRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal ReferencesRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public ReferencesRequestBuilder Request()
        {
            return this;
        }

        public Task AddAsync(DirectoryObject item)
        {
            return _client.SendAsync(HttpMethod.Post, _url, new JObject(new JProperty("@odata.id", _client.BaseUrl + "/directoryObjects/" + item.Id)));
        }
    }
}
