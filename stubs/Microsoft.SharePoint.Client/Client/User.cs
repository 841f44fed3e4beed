// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class User : Principal
    {
        public User(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string Email { get { return GetProperty<string>(nameof(Email)); } set { SetProperty(nameof(Email), value); } }
        public bool IsSiteAdmin { get { return GetProperty<bool>(nameof(IsSiteAdmin)); } set { SetProperty(nameof(IsSiteAdmin), value); } }
        public UserIdInfo UserId => GetProperty<UserIdInfo>(nameof(UserId));
        public GroupCollection Groups => GetChild<GroupCollection>(nameof(Groups));
    }
}
