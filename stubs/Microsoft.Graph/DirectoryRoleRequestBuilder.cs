// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class DirectoryRoleRequestBuilder : EntityRequestBuilder<DirectoryRole>
    {
        internal DirectoryRoleRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        /// <summary>
        /// Plain collection here, with no member references to add or remove, unlike the library's
        /// role Members builder.
        /// </summary>
        public CollectionRequestBuilder<DirectoryObject> Members
        {
            get { return new CollectionRequestBuilder<DirectoryObject>(Client, RequestUrl + "/members"); }
        }
    }
}
