// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class Site : ClientObject
    {
        public Site(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Guid Id => GetProperty<Guid>(nameof(Id));
        public string Url => GetProperty<string>(nameof(Url));
        public string ServerRelativeUrl => GetProperty<string>(nameof(ServerRelativeUrl));
        public bool AllowDesigner { get { return GetProperty<bool>(nameof(AllowDesigner)); } set { SetProperty(nameof(AllowDesigner), value); } }
        public FeatureCollection Features => GetChild<FeatureCollection>(nameof(Features));
        public Web RootWeb => GetChild<Web>(nameof(RootWeb));
        public RecycleBinItemCollection RecycleBin => GetChild<RecycleBinItemCollection>(nameof(RecycleBin));
        public UserCustomActionCollection UserCustomActions => GetChild<UserCustomActionCollection>(nameof(UserCustomActions));
        public ListTemplateCollection GetCustomListTemplates(Web web) => Method<ListTemplateCollection>("GetCustomListTemplates", web);
        public ChangeCollection GetChanges(ChangeQuery query) => Method<ChangeCollection>("GetChanges", query);
    }
}
