/*
 * Holds an attachment's file name and Uri, plus an Id that is fixed when the instance is created.
 */
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
    public class Attachment : IAttachmentModel
    {
        public string FileName { get; set; }

        public Uri Uri { get; set; }

        public string Id { get; }

        public Attachment(string filename, Uri fileUri)
        {
            FileName = filename;
            Uri = fileUri;
            // Each instance gets a fresh Guid, so the same file attached twice gets two different
            // ids.
            Id = Guid.NewGuid().ToString();
        }
    }

}
