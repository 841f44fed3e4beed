// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class AttachmentCollection : ComplexPropertyCollection<Attachment>
    {
        public FileAttachment AddFileAttachment(string name, byte[] content)
        {
            var attachment = new FileAttachment(name, content);
            Add(attachment);
            return attachment;
        }
    }
}
