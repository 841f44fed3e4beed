// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// A GET of a collection, with an OData $filter when one is set; only the first page is read.
    /// </summary>
    public class CollectionRequest<T>
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;
        private string _filter;

        internal CollectionRequest(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public CollectionRequest<T> Filter(string value)
        {
            _filter = value;
            return this;
        }

        public async Task<ICollectionPage<T>> GetAsync()
        {
            string url = string.IsNullOrEmpty(_filter) ? _url : _url + "?$filter=" + Uri.EscapeDataString(_filter);
            JObject json = await _client.SendAsync(HttpMethod.Get, url, null).ConfigureAwait(false);
            var page = new CollectionPage<T>();
            JArray items = json["value"] as JArray;
            if (items != null)
            {
                foreach (JToken item in items)
                    page.Add(GraphServiceClient.ToObject<T>(item));
            }
            return page;
        }
    }
}
