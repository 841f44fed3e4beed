// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class RegionalSettings : ClientObject
    {
        public RegionalSettings(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public TimeZone TimeZone => GetChild<TimeZone>(nameof(TimeZone));
    }
}
