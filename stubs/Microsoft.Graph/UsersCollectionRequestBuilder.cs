// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class UsersCollectionRequestBuilder : CollectionRequestBuilder<User>
    {
        internal UsersCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        /// <summary>
        /// A user by its id or principal name.
        /// </summary>
        public UserRequestBuilder this[string id]
        {
            get { return new UserRequestBuilder(Client, RequestUrl + "/" + System.Uri.EscapeDataString(id)); }
        }
    }
}
