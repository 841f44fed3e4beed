// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class TodoTasksCollectionRequestBuilder : CollectionRequestBuilder<TodoTask>
    {
        internal TodoTasksCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public EntityRequestBuilder<TodoTask> this[string id]
        {
            get { return new EntityRequestBuilder<TodoTask>(Client, RequestUrl + "/" + System.Uri.EscapeDataString(id)); }
        }
    }
}
