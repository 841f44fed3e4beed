// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Writable properties go through SetProperty, except Owner, whose setter instead adds a
    /// ClientActionSetProperty query to the context itself.
    /// </summary>
    public class Group : Principal
    {
        public Group(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string Description { get { return GetProperty<string>(nameof(Description)); } set { SetProperty(nameof(Description), value); } }
        public bool AllowMembersEditMembership { get { return GetProperty<bool>(nameof(AllowMembersEditMembership)); } set { SetProperty(nameof(AllowMembersEditMembership), value); } }
        public bool AllowRequestToJoinLeave { get { return GetProperty<bool>(nameof(AllowRequestToJoinLeave)); } set { SetProperty(nameof(AllowRequestToJoinLeave), value); } }
        public bool AutoAcceptRequestToJoinLeave { get { return GetProperty<bool>(nameof(AutoAcceptRequestToJoinLeave)); } set { SetProperty(nameof(AutoAcceptRequestToJoinLeave), value); } }
        public bool CanCurrentUserEditMembership => GetProperty<bool>(nameof(CanCurrentUserEditMembership));
        public bool CanCurrentUserManageGroup => GetProperty<bool>(nameof(CanCurrentUserManageGroup));
        public bool CanCurrentUserViewMembership => GetProperty<bool>(nameof(CanCurrentUserViewMembership));
        public bool OnlyAllowMembersViewMembership { get { return GetProperty<bool>(nameof(OnlyAllowMembersViewMembership)); } set { SetProperty(nameof(OnlyAllowMembersViewMembership), value); } }
        public string OwnerTitle => GetProperty<string>(nameof(OwnerTitle));
        public string RequestToJoinLeaveEmailSetting { get { return GetProperty<string>(nameof(RequestToJoinLeaveEmailSetting)); } set { SetProperty(nameof(RequestToJoinLeaveEmailSetting), value); } }
        public Principal Owner { get { return GetChild<Principal>(nameof(Owner)); } set { Context.AddQuery(new ClientActionSetProperty(this, nameof(Owner), value)); } }
        public UserCollection Users => GetChild<UserCollection>(nameof(Users));
        public void Update() => Invoke("Update");
    }
}
