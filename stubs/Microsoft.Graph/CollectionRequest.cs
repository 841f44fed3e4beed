// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// A GET of a collection, with the OData $filter, $select, $expand and $top that are set;
    /// the page keeps the service's link to the next page. AddAsync posts a new item to it.
    /// </summary>
    public class CollectionRequest<T>
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;
        private readonly List<string> _query = new List<string>();

        internal CollectionRequest(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public CollectionRequest<T> Filter(string value)
        {
            return Query("$filter", value);
        }

        public CollectionRequest<T> Select(string value)
        {
            return Query("$select", value);
        }

        public CollectionRequest<T> Expand(string value)
        {
            return Query("$expand", value);
        }

        public CollectionRequest<T> Top(int value)
        {
            return Query("$top", value.ToString());
        }

        public async Task<ICollectionPage<T>> GetAsync()
        {
            return await GetPageAsync<CollectionPage<T>>().ConfigureAwait(false);
        }

        public async Task<T> AddAsync(T item)
        {
            return GraphServiceClient.ToObject<T>(await _client.SendAsync(HttpMethod.Post, Url, GraphServiceClient.ToJson(item)).ConfigureAwait(false));
        }

        internal async Task<TPage> GetPageAsync<TPage>() where TPage : CollectionPage<T>, new()
        {
            return CollectionPage<T>.Read(_client, await _client.SendAsync(HttpMethod.Get, Url, null).ConfigureAwait(false), new TPage());
        }

        private string Url
        {
            get { return _query.Count == 0 ? _url : _url + "?" + string.Join("&", _query); }
        }

        internal CollectionRequest<T> Query(string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                _query.Add(name + "=" + Uri.EscapeDataString(value));
            return this;
        }
    }
}
