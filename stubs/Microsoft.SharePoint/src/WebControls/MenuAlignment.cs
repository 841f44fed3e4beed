// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// The side of its anchor on which a menu opens.
    /// </summary>
    public enum MenuAlignment
    {
        Left,
        Right
    }
}
