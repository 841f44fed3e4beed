// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum FileSystemObjectType
    {
        Invalid = -1,
        File = 0,
        Folder = 1,
    }
}
