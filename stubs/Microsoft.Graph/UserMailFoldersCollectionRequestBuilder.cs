// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class UserMailFoldersCollectionRequestBuilder : CollectionRequestBuilder<MailFolder>
    {
        internal UserMailFoldersCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public MailFolderRequestBuilder this[string id]
        {
            // Escapes the id, which the Graph library appends to the URL unchanged.
            get { return new MailFolderRequestBuilder(Client, RequestUrl + "/" + System.Uri.EscapeDataString(id)); }
        }
    }
}
