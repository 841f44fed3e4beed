/*
 * Adapts a MailAttachment to the attachment and view interfaces. ContentType and Name are read
 * straight from it, and Open returns a new MemoryStream over its Content bytes on every call.
 */
using System.IO;
using System.Net.Mime;
using SourceCode.Forms.Client.Email;
using SourceCode.MessageBus;

namespace SourceCode.Forms.Runtime.ObjectModel
{
    internal class MessageBusAttachment : IAttachmentInformation, IViewInformation
    {
        private readonly MailAttachment _attachment;
        public MessageBusAttachment(MailAttachment attachment, IMessage parent)
        {
            _attachment = attachment;
            SourceMessage = parent;
        }

        public ContentType ContentType { get { return _attachment.ContentType; } }

        public string Name { get { return _attachment.FileName; } }

        public IMessage SourceMessage { get; set; }

        public Stream Open()
        {
            // Each call creates a separate stream, so callers own and dispose what they open and
            // never share a read position.
            return new MemoryStream(_attachment.Content);
        }
    }
}
