// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Its context-only constructor makes a new ObjectPathConstructor path for the type.
    /// </summary>
    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        public RoleDefinitionBindingCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public RoleDefinitionBindingCollection(ClientRuntimeContext context) : base(context, new ObjectPathConstructor(context, "SP.RoleDefinitionBindingCollection", null)) { }
        public void Add(RoleDefinition roleDefinition) => Invoke("Add", roleDefinition);
        public void Remove(RoleDefinition roleDefinition) => Invoke("Remove", roleDefinition);
    }
}
