// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// The items of a drop-down menu; its child controls are the menu item templates.
    /// </summary>
    public class MenuTemplate : Control
    {
        public bool LargeIconMode { get; set; }
    }
}
