// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// How a menu's anchor shows: as a link, an image or text.
    /// </summary>
    public enum MenuFormat
    {
        Link,
        Image,
        Text,
        ArrowOnHover,
        ArrowAlwaysVisible
    }
}
