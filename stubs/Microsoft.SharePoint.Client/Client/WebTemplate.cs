// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class WebTemplate : ClientObject
    {
        public WebTemplate(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public int Id => GetProperty<int>(nameof(Id));
        public string Name => GetProperty<string>(nameof(Name));
        public string Title => GetProperty<string>(nameof(Title));
        public string Description => GetProperty<string>(nameof(Description));
        public string DisplayCategory => GetProperty<string>(nameof(DisplayCategory));
        public string ImageUrl => GetProperty<string>(nameof(ImageUrl));
        public bool IsHidden => GetProperty<bool>(nameof(IsHidden));
        public bool IsRootWebOnly => GetProperty<bool>(nameof(IsRootWebOnly));
        public bool IsSubWebOnly => GetProperty<bool>(nameof(IsSubWebOnly));
        public uint Lcid => GetProperty<uint>(nameof(Lcid));
    }
}
