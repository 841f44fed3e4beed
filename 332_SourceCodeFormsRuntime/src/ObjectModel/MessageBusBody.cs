/*
 * Presents a message body string as a view. The content type is set to text/html or text/plain
 * from the flag, and Open returns the text encoded as UTF-8 in a new stream on each call.
 */
using System.IO;
using System.Net.Mime;
using System.Text;
using SourceCode.MessageBus;

namespace SourceCode.Forms.Runtime.ObjectModel
{
    internal class MessageBusBody : IViewInformation
    {
        private readonly string _body;

        public MessageBusBody(string body, bool isHtml, IMessage parent)
        {
            ContentType = new ContentType(isHtml ? "text/html" : "text/plain");
            SourceMessage = parent;
            _body = body;
        }

        public ContentType ContentType { get; private set; }

        public IMessage SourceMessage { get; private set; }

        public Stream Open()
        {
            // Encoding runs on every Open; a null body makes GetBytes throw ArgumentNullException.
            return new MemoryStream(Encoding.UTF8.GetBytes(_body));
        }
    }
}
