// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public class MessageAttachmentsCollectionRequestBuilder : CollectionRequestBuilder<Attachment>
    {
        internal MessageAttachmentsCollectionRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public AttachmentRequestBuilder this[string id]
        {
            get { return new AttachmentRequestBuilder(Client, RequestUrl + "/" + System.Uri.EscapeDataString(id)); }
        }

        /// <summary>The first page of the attachments.</summary>
        public async Task<IMessageAttachmentsCollectionPage> GetPageAsync()
        {
            // The Graph client's builder has no GetPageAsync; there the page comes from
            // Request().GetAsync().
            return await Request().GetPageAsync<MessageAttachmentsCollectionPage>().ConfigureAwait(false);
        }
    }
}
