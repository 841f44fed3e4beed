// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class ClientObjectList<T> : ClientObjectCollection<T> where T : ClientObject
    {
        public ClientObjectList(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }
}
