// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// The permission levels one user or group holds on a web.
    /// </summary>
    public class SPRoleAssignment
    {
        public SPRoleAssignment(SPPrincipal principal)
        {
            Member = principal;
            RoleDefinitionBindings = new SPRoleDefinitionBindingCollection();
        }

        /// <summary>
        /// An assignment for the user with the login name.
        /// </summary>
        public SPRoleAssignment(string loginName, string email, string name, string notes)
            : this(new SPUser(loginName, name) { Email = email, Notes = notes })
        {
        }

        public SPPrincipal Member { get; private set; }

        public void Update()
        {
        }

        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }
    }
}
