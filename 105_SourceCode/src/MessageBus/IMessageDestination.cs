using System.Collections.Generic;
using System.Net.Mail;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// Where the bus sends mail; each returns whether it sent it.
    /// </summary>
    public interface IMessageDestination
    {
        bool ReplyTo(IMessage message, MessageBodyReader reply, MessageExtendedInformation extended);
        bool Send(string title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies);
    }
}
