// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class UserCreationInformation : ClientValue
    {
        public string LoginName { get; set; }
        public string Email { get; set; }
        public string Title { get; set; }
    }
}
