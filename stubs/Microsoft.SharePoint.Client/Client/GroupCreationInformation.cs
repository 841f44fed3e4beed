// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class GroupCreationInformation : ClientValue
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
