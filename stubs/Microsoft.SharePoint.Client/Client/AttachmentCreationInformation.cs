// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.IO;

namespace Microsoft.SharePoint.Client
{
    public class AttachmentCreationInformation : ClientValue
    {
        public string FileName { get; set; }
        public Stream ContentStream { get; set; }
    }
}
