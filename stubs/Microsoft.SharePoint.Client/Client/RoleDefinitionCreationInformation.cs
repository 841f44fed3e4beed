// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class RoleDefinitionCreationInformation : ClientValue
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public BasePermissions BasePermissions { get; set; }
    }
}
