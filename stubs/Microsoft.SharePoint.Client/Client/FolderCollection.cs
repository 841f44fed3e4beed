// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class FolderCollection : ClientObjectCollection<Folder>
    {
        public FolderCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Folder Add(string url) => AddItem("Add", url);
    }
}
