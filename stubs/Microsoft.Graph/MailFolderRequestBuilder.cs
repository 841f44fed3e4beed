// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class MailFolderRequestBuilder : EntityRequestBuilder<MailFolder>
    {
        internal MailFolderRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public UserMailFoldersCollectionRequestBuilder ChildFolders
        {
            get { return new UserMailFoldersCollectionRequestBuilder(Client, RequestUrl + "/childFolders"); }
        }

        public MessagesCollectionRequestBuilder Messages
        {
            get { return new MessagesCollectionRequestBuilder(Client, RequestUrl + "/messages"); }
        }
    }
}
