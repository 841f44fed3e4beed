// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class ContentTypeCreationInformation : ClientValue
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public string Id { get; set; }
    }
}
