// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    /// <summary>
    /// Unlike the Graph library's builder, this stub has no Extensions.
    /// </summary>
    public class TodoTaskListRequestBuilder : EntityRequestBuilder<TodoTaskList>
    {
        internal TodoTaskListRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public TodoTasksCollectionRequestBuilder Tasks
        {
            get { return new TodoTasksCollectionRequestBuilder(Client, RequestUrl + "/tasks"); }
        }
    }
}
