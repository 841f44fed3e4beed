// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// The kind of a built-in permission level of a web.
    /// </summary>
    public enum SPRoleType
    {
        None,
        Guest,
        Reader
    }
}
