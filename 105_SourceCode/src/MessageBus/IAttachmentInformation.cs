using System.IO;
using System.Net.Mime;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// One file attached to a message.
    /// </summary>
    public interface IAttachmentInformation
    {
        ContentType ContentType { get; }
        string Name { get; }
        IMessage SourceMessage { get; }
        Stream Open();
    }
}
