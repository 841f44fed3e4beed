// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class NavigationNodeCreationInformation : ClientValue
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public bool AsLastNode { get; set; }
    }
}
