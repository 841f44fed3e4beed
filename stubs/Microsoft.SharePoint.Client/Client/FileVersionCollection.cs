// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Only GetById returns an object; the rest just call Invoke.
    /// </summary>
    public class FileVersionCollection : ClientObjectCollection<FileVersion>
    {
        public FileVersionCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public FileVersion GetById(int versionid) => Method<FileVersion>("GetById", versionid);
        public void RestoreByLabel(string versionlabel) => Invoke("RestoreByLabel", versionlabel);
        public void DeleteByLabel(string versionlabel) => Invoke("DeleteByLabel", versionlabel);
        public void DeleteAll() => Invoke("DeleteAll");
    }
}
