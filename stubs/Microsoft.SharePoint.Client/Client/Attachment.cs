// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class Attachment : ClientObject
    {
        public Attachment(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public string FileName => GetProperty<string>(nameof(FileName));
        public string ServerRelativeUrl => GetProperty<string>(nameof(ServerRelativeUrl));
        public void DeleteObject() => DeleteObjectInternal();
    }
}
