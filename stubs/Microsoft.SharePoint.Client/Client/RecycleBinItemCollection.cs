// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// GetById returns an item; the other two return nothing.
    /// </summary>
    public class RecycleBinItemCollection : ClientObjectCollection<RecycleBinItem>
    {
        public RecycleBinItemCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public RecycleBinItem GetById(System.Guid id) => Method<RecycleBinItem>("GetById", id);
        public void DeleteAll() => Invoke("DeleteAll");
        public void RestoreAll() => Invoke("RestoreAll");
    }
}
