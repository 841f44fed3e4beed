// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class DirectoryObjectsCollectionRequestBuilder : CollectionRequestBuilder<DirectoryObject>
    {
        internal DirectoryObjectsCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        /// <summary>
        /// A user, group or other directory object by its id.
        /// </summary>
        public EntityRequestBuilder<DirectoryObject> this[string id]
        {
            get { return new EntityRequestBuilder<DirectoryObject>(Client, RequestUrl + "/" + System.Uri.EscapeDataString(id)); }
        }
    }
}
