// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class Feature : ClientObject
    {
        public Feature(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }
}
