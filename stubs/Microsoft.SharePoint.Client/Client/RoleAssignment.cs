// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Member and bindings come from GetChild; the methods return nothing.
    /// </summary>
    public class RoleAssignment : ClientObject
    {
        public RoleAssignment(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public void Update() => Invoke("Update");
        public Principal Member => GetChild<Principal>(nameof(Member));
        public RoleDefinitionBindingCollection RoleDefinitionBindings => GetChild<RoleDefinitionBindingCollection>(nameof(RoleDefinitionBindings));
        public void DeleteObject() => DeleteObjectInternal();
    }
}
