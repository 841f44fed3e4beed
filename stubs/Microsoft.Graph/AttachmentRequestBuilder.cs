// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public class AttachmentRequestBuilder : EntityRequestBuilder<Attachment>
    {
        internal AttachmentRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        /// <summary>The raw content of the attachment (\$value): the file, or an item as MIME.</summary>
        public async Task<byte[]> GetContentAsync()
        {
            return await Client.GetBytesAsync(RequestUrl + "/$value").ConfigureAwait(false);
        }
    }
}
