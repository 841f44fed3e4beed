// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Add creates through AddItem; GetById and GetByName go through Method.
    /// </summary>
    public class GroupCollection : ClientObjectCollection<Group>
    {
        public GroupCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Group GetById(int id) => Method<Group>("GetById", id);
        public Group GetByName(string name) => Method<Group>("GetByName", name);
        public Group Add(GroupCreationInformation parameters) => AddItem("Add", parameters);
        public void Remove(Group group) => Invoke("Remove", group);
    }
}
