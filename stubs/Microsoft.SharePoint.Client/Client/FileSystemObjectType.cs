// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum FileSystemObjectType
    {
        File = 0,
        Folder = 1,
    }
}
