// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class CollectionRequestBuilder<T>
    {
        internal CollectionRequestBuilder(GraphServiceClient client, string url)
        {
            Client = client;
            RequestUrl = url;
        }

        internal GraphServiceClient Client { get; private set; }

        internal string RequestUrl { get; private set; }

        public CollectionRequest<T> Request()
        {
            return new CollectionRequest<T>(Client, RequestUrl);
        }

        public CollectionRequest<T> Request(System.Collections.Generic.IEnumerable<QueryOption> options)
        {
            var request = new CollectionRequest<T>(Client, RequestUrl);
            // Null options throws here, while the Graph client treats null as no options.
            foreach (var option in options)
                request.Query(option.Name, option.Value);
            return request;
        }
    }
}
