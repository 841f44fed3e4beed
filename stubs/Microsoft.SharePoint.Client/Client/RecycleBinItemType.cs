// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum RecycleBinItemType
    {
        None = 0,
        File = 1,
        FileVersion = 2,
        ListItem = 3,
        List = 4,
        Folder = 5,
        FolderWithLists = 6,
        Attachment = 7,
        ListItemVersion = 8,
        CascadeParent = 9,
        Web = 10
    }
}
