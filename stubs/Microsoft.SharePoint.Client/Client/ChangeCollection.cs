// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class ChangeCollection : ClientObjectCollection<Change>
    {
        public ChangeCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }
}
