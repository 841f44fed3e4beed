// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class WebCreationInformation : ClientValue
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public int Language { get; set; }
        public string WebTemplate { get; set; }
        public bool UseSamePermissionsAsParentSite { get; set; }
    }
}
