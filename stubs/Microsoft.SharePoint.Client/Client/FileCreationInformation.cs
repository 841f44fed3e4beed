// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class FileCreationInformation : ClientValue
    {
        public string Url { get; set; }
        public bool Overwrite { get; set; }
        public byte[] Content { get; set; }
    }
}
