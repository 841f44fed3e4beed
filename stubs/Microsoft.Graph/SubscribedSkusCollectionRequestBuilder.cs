// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public class SubscribedSkusCollectionRequestBuilder : CollectionRequestBuilder<SubscribedSku>
    {
        internal SubscribedSkusCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public new SubscribedSkusCollectionRequest Request()
        {
            return new SubscribedSkusCollectionRequest(Client, RequestUrl);
        }
    }

    public class SubscribedSkusCollectionRequest : CollectionRequest<SubscribedSku>
    {
        internal SubscribedSkusCollectionRequest(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public new async Task<IGraphServiceSubscribedSkusCollectionPage> GetAsync()
        {
            return await GetPageAsync<GraphServiceSubscribedSkusCollectionPage>().ConfigureAwait(false);
        }
    }
}
