// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Base of List and ListItem, adding role assignments and inheritance control.
    /// </summary>
    public class SecurableObject : ClientObject
    {
        public SecurableObject(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public bool HasUniqueRoleAssignments => GetProperty<bool>(nameof(HasUniqueRoleAssignments));
        public RoleAssignmentCollection RoleAssignments => GetChild<RoleAssignmentCollection>(nameof(RoleAssignments));
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes) => Invoke("BreakRoleInheritance", copyRoleAssignments, clearSubscopes);
        public void ResetRoleInheritance() => Invoke("ResetRoleInheritance");
    }
}
