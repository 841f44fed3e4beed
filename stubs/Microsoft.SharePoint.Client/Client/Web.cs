// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class Web : SecurableObject
    {
        public Web(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string Title { get { return GetProperty<string>(nameof(Title)); } set { SetProperty(nameof(Title), value); } }
        public string Description { get { return GetProperty<string>(nameof(Description)); } set { SetProperty(nameof(Description), value); } }
        public Guid Id => GetProperty<Guid>(nameof(Id));
        public string Url => GetProperty<string>(nameof(Url));
        public string ServerRelativeUrl => GetProperty<string>(nameof(ServerRelativeUrl));
        public int UIVersion { get { return GetProperty<int>(nameof(UIVersion)); } set { SetProperty(nameof(UIVersion), value); } }
        public uint Language => GetProperty<uint>(nameof(Language));
        public string WebTemplate => GetProperty<string>(nameof(WebTemplate));
        public bool QuickLaunchEnabled { get { return GetProperty<bool>(nameof(QuickLaunchEnabled)); } set { SetProperty(nameof(QuickLaunchEnabled), value); } }
        public ListCollection Lists => GetChild<ListCollection>(nameof(Lists));
        public WebCollection Webs => GetChild<WebCollection>(nameof(Webs));
        public GroupCollection SiteGroups => GetChild<GroupCollection>(nameof(SiteGroups));
        public UserCollection SiteUsers => GetChild<UserCollection>(nameof(SiteUsers));
        public User CurrentUser => GetChild<User>(nameof(CurrentUser));
        public RegionalSettings RegionalSettings => GetChild<RegionalSettings>(nameof(RegionalSettings));
        public RoleDefinitionCollection RoleDefinitions => GetChild<RoleDefinitionCollection>(nameof(RoleDefinitions));
        public ContentTypeCollection ContentTypes => GetChild<ContentTypeCollection>(nameof(ContentTypes));
        public RecycleBinItemCollection RecycleBin => GetChild<RecycleBinItemCollection>(nameof(RecycleBin));
        public ContentTypeCollection AvailableContentTypes => GetChild<ContentTypeCollection>(nameof(AvailableContentTypes));
        public ListTemplateCollection ListTemplates => GetChild<ListTemplateCollection>(nameof(ListTemplates));
        public EventReceiverDefinitionCollection EventReceivers => GetChild<EventReceiverDefinitionCollection>(nameof(EventReceivers));
        public UserCustomActionCollection UserCustomActions => GetChild<UserCustomActionCollection>(nameof(UserCustomActions));
        public Folder RootFolder => GetChild<Folder>(nameof(RootFolder));
        public List SiteUserInfoList => GetChild<List>(nameof(SiteUserInfoList));
        public Navigation Navigation => GetChild<Navigation>(nameof(Navigation));
        /// <summary>
        /// Only a getter here, unlike SharePoint's client object model, where
        /// AssociatedVisitorGroup can also be set like the owner and member groups above, so
        /// assigning it will not compile against this stub.
        /// </summary>
        public Group AssociatedOwnerGroup { get { return GetChild<Group>(nameof(AssociatedOwnerGroup)); } set { Context.AddQuery(new ClientActionSetProperty(this, nameof(AssociatedOwnerGroup), value)); } }
        public Group AssociatedMemberGroup { get { return GetChild<Group>(nameof(AssociatedMemberGroup)); } set { Context.AddQuery(new ClientActionSetProperty(this, nameof(AssociatedMemberGroup), value)); } }
        public Group AssociatedVisitorGroup => GetChild<Group>(nameof(AssociatedVisitorGroup));
        public User EnsureUser(string logonName) => Method<User>("EnsureUser", logonName);
        public User GetUserById(int userId) => Method<User>("GetUserById", userId);
        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl) => Method<Folder>("GetFolderByServerRelativeUrl", serverRelativeUrl);
        public File GetFileByServerRelativeUrl(string serverRelativeUrl) => Method<File>("GetFileByServerRelativeUrl", serverRelativeUrl);
        public List GetCatalog(int typeCatalog) => Method<List>("GetCatalog", typeCatalog);
        public ClientObjectList<AppInstance> GetAppInstancesByProductId(Guid productId) => Method<ClientObjectList<AppInstance>>("GetAppInstancesByProductId", productId);
        public WebCollection GetSubwebsForCurrentUser(SubwebQuery query) => Method<WebCollection>("GetSubwebsForCurrentUser", query);
        public WebTemplateCollection GetAvailableWebTemplates(uint lcid, bool doIncludeCrossLanguage) => Method<WebTemplateCollection>("GetAvailableWebTemplates", lcid, doIncludeCrossLanguage);
        public void Update() => Invoke("Update");
        public void DeleteObject() => DeleteObjectInternal();
        public ClientResult<bool> DoesUserHavePermissions(BasePermissions permissionMask) => InvokeResult<bool>("DoesUserHavePermissions", permissionMask);
    }
}
