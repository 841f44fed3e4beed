using System.IO;
using System.Net.Mime;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// One body of a message in one content type.
    /// </summary>
    public interface IViewInformation
    {
        ContentType ContentType { get; }
        IMessage SourceMessage { get; }
        Stream Open();
    }
}
