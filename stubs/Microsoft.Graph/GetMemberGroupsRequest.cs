// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// A POST of the getMemberGroups action, answered with the group ids.
    /// </summary>
    public class GetMemberGroupsRequest
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;
        private readonly bool _securityEnabledOnly;

        internal GetMemberGroupsRequest(GraphServiceClient client, string url, bool securityEnabledOnly)
        {
            _client = client;
            _url = url;
            _securityEnabledOnly = securityEnabledOnly;
        }

        public async Task<ICollectionPage<string>> PostAsync()
        {
            JObject json = await _client.SendAsync(HttpMethod.Post, _url, new JObject(new JProperty("securityEnabledOnly", _securityEnabledOnly))).ConfigureAwait(false);
            var page = new CollectionPage<string>();
            // Only the value array is read, so a next-page link in the answer is dropped, unlike
            // the Graph client, whose page can request further pages.
            JArray ids = json["value"] as JArray;
            if (ids != null)
            {
                foreach (JToken id in ids)
                    page.Add((string)id);
            }
            return page;
        }
    }
}
