// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A permission level of a web: its kind and the rights it grants.
    /// </summary>
    public class SPRoleDefinition
    {
        public SPRoleDefinition()
        {
        }

        internal SPRoleDefinition(int id, SPRoleType type, SPBasePermissions basePermissions)
        {
            Id = id;
            Name = type.ToString();
            Type = type;
            BasePermissions = basePermissions;
        }

        public int Id { get; private set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public SPRoleType Type { get; private set; }

        public SPBasePermissions BasePermissions { get; set; }
    }
}
