// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class TimeZone : ClientObject
    {
        public TimeZone(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public int Id => GetProperty<int>(nameof(Id));
        public string Description => GetProperty<string>(nameof(Description));
    }
}
