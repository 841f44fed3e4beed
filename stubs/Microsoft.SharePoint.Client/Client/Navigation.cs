// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// UseShared is writable; both node bars come from GetChild.
    /// </summary>
    public class Navigation : ClientObject
    {
        public Navigation(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public bool UseShared { get { return GetProperty<bool>(nameof(UseShared)); } set { SetProperty(nameof(UseShared), value); } }
        public NavigationNodeCollection TopNavigationBar => GetChild<NavigationNodeCollection>(nameof(TopNavigationBar));
        public NavigationNodeCollection QuickLaunch => GetChild<NavigationNodeCollection>(nameof(QuickLaunch));
    }
}
