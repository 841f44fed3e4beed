// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    /// <summary>
    /// A file attached to a message; its bytes are sent as base64.
    /// </summary>
    public class FileAttachment : Attachment
    {
        public FileAttachment()
        {
            ODataType = "#microsoft.graph.fileAttachment";
        }

        public byte[] ContentBytes { get; set; }

        public string ContentId { get; set; }
    }
}
