// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class EntityRequestBuilder<T>
    {
        internal EntityRequestBuilder(GraphServiceClient client, string url)
        {
            Client = client;
            RequestUrl = url;
        }

        /// <summary>
        /// Internal here; the library's request builders expose Client and RequestUrl publicly.
        /// </summary>
        internal GraphServiceClient Client { get; private set; }

        internal string RequestUrl { get; private set; }

        public EntityRequest<T> Request()
        {
            return new EntityRequest<T>(Client, RequestUrl);
        }
    }
}
