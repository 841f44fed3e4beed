// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// A SharePoint web part.
    /// </summary>
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
    }
}
