// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class FileCollection : ClientObjectCollection<File>
    {
        public FileCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public File Add(FileCreationInformation parameters) => AddItem("Add", parameters);
    }
}
