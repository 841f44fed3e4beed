// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.WebParts
{
    public class WebPart : ClientObject
    {
        public WebPart(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string Title { get { return GetProperty<string>(nameof(Title)); } set { SetProperty(nameof(Title), value); } }
    }
}
