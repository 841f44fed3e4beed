// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// What a list item stands for.
    /// </summary>
    public enum SPFileSystemObjectType
    {
        Invalid = -1,
        File = 0,
        Folder = 1
    }
}
