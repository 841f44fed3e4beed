// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    /// <summary>
    /// A GET, PATCH or DELETE of one object, with the OData $select and $expand that are set.
    /// </summary>
    public class EntityRequest<T>
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;
        private readonly List<string> _query = new List<string>();

        internal EntityRequest(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public EntityRequest<T> Select(string value)
        {
            _query.Add("$select=" + Uri.EscapeDataString(value));
            return this;
        }

        public EntityRequest<T> Expand(string value)
        {
            _query.Add("$expand=" + Uri.EscapeDataString(value));
            return this;
        }

        public async Task<T> GetAsync()
        {
            return GraphServiceClient.ToObject<T>(await _client.SendAsync(HttpMethod.Get, Url, null).ConfigureAwait(false));
        }

        /// <summary>
        /// Sends the properties that are set; the service answers with no content, so the item
        /// is given back as it was sent.
        /// </summary>
        public async Task<T> UpdateAsync(T item)
        {
            await _client.SendAsync(new HttpMethod("PATCH"), _url, GraphServiceClient.ToJson(item)).ConfigureAwait(false);
            return item;
        }

        public Task DeleteAsync()
        {
            return _client.SendAsync(HttpMethod.Delete, _url, null);
        }

        private string Url
        {
            get { return _query.Count == 0 ? _url : _url + "?" + string.Join("&", _query); }
        }
    }
}
