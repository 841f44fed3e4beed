// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Add pairs a principal with bindings through AddItem; GetByPrincipal goes through Method.
    /// </summary>
    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        public RoleAssignmentCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings) => AddItem("Add", principal, roleBindings);
        public RoleAssignment GetByPrincipal(Principal principalToFind) => Method<RoleAssignment>("GetByPrincipal", principalToFind);
        public GroupCollection Groups => GetChild<GroupCollection>(nameof(Groups));
    }
}
