// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// A POST of the assignLicense action, answered with the user.
    /// </summary>
    public class AssignLicenseRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;
        private readonly JObject _parameters;

        internal AssignLicenseRequestBuilder(GraphServiceClient client, string url, JObject parameters)
        {
            _client = client;
            _url = url;
            _parameters = parameters;
        }

        public AssignLicenseRequestBuilder Request()
        {
            return this;
        }

        public async Task<User> PostAsync()
        {
            return GraphServiceClient.ToObject<User>(await _client.SendAsync(HttpMethod.Post, _url, _parameters).ConfigureAwait(false));
        }
    }
}
