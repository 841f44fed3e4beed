// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// The base of the application pages under a site's _layouts folder: an ASP.NET page.
    /// </summary>
    public class LayoutsPageBase : Page
    {
    }
}
