// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class TodoRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal TodoRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public TodoListsCollectionRequestBuilder Lists
        {
            get { return new TodoListsCollectionRequestBuilder(_client, _url + "/lists"); }
        }
    }
}
