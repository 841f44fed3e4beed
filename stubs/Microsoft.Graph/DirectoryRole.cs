// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class DirectoryRole : DirectoryObject
    {
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string RoleTemplateId { get; set; }
    }
}
