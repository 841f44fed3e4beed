// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A permission level of a web: its kind and the rights it grants.
    /// </summary>
    public class SPRoleDefinition
    {
        internal SPRoleDefinition(SPRoleType type, SPBasePermissions basePermissions)
        {
            Type = type;
            BasePermissions = basePermissions;
        }

        public SPRoleType Type { get; private set; }

        public SPBasePermissions BasePermissions { get; set; }
    }
}
