// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// SharePoint's grid view: the ASP.NET grid, on which the parts' grids build their paging,
    /// sorting and filtering.
    /// </summary>
    public class SPGridView : GridView
    {
    }
}
