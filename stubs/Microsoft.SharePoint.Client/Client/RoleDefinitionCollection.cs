// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Lookups by name or id use Method; Add uses AddItem.
    /// </summary>
    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        public RoleDefinitionCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public RoleDefinition GetByName(string name) => Method<RoleDefinition>("GetByName", name);
        public RoleDefinition GetById(int id) => Method<RoleDefinition>("GetById", id);
        public RoleDefinition Add(RoleDefinitionCreationInformation parameters) => AddItem("Add", parameters);
    }
}
