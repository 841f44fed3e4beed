// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public class CollectionPage<T> : List<T>, ICollectionPage<T>
    {
        public IList<T> CurrentPage
        {
            get { return this; }
        }

        internal GraphServiceClient Client { get; private set; }

        /// <summary>
        /// The service's @odata.nextLink: the address of the next page, if any.
        /// </summary>
        internal string NextLink { get; private set; }

        /// <summary>
        /// The next page, or null after the last.
        /// </summary>
        internal async Task<CollectionPage<T>> GetNextPageAsync()
        {
            if (string.IsNullOrEmpty(NextLink))
                return null;
            return Read(Client, await Client.SendAsync(HttpMethod.Get, NextLink, null).ConfigureAwait(false), new CollectionPage<T>());
        }

        internal static TPage Read<TPage>(GraphServiceClient client, JObject json, TPage page) where TPage : CollectionPage<T>
        {
            page.Client = client;
            page.NextLink = (string)json["@odata.nextLink"];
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
