// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Title and Url are writable; Children nests a further NavigationNodeCollection through
    /// GetChild.
    /// </summary>
    public class NavigationNode : ClientObject
    {
        public NavigationNode(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public int Id => GetProperty<int>(nameof(Id));
        public string Title { get { return GetProperty<string>(nameof(Title)); } set { SetProperty(nameof(Title), value); } }
        public string Url { get { return GetProperty<string>(nameof(Url)); } set { SetProperty(nameof(Url), value); } }
        public NavigationNodeCollection Children => GetChild<NavigationNodeCollection>(nameof(Children));
        public void Update() => Invoke("Update");
        public void DeleteObject() => DeleteObjectInternal();
    }
}
