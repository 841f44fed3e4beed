// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class UserCollection : ClientObjectCollection<User>
    {
        public UserCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public User GetById(int id) => Method<User>("GetById", id);
        public User GetByLoginName(string loginName) => Method<User>("GetByLoginName", loginName);
        public User Add(User user) => AddItem("Add", user);
        public User Add(UserCreationInformation parameters) => AddItem("Add", parameters);
        public void Remove(User user) => Invoke("Remove", user);
        public void AddUser(User user) => Invoke("AddUser", user);
    }
}
