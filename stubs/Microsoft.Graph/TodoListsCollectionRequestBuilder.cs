// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class TodoListsCollectionRequestBuilder : CollectionRequestBuilder<TodoTaskList>
    {
        internal TodoListsCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public TodoTaskListRequestBuilder this[string id]
        {
            get { return new TodoTaskListRequestBuilder(Client, RequestUrl + "/" + System.Uri.EscapeDataString(id)); }
        }
    }
}
