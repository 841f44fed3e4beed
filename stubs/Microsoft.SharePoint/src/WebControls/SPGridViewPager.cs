// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// The previous and next pager of the grid view that GridViewId names in the same naming
    /// container.
    /// </summary>
    public class SPGridViewPager : WebControl
    {
        public string GridViewId { get; set; }

        public event EventHandler ClickNext;

        public event EventHandler ClickPrevious;

        protected GridView GridViewControl
        {
            get { return string.IsNullOrEmpty(GridViewId) || NamingContainer == null ? null : NamingContainer.FindControl(GridViewId) as GridView; }
        }

        protected virtual void OnClickNext(EventArgs args)
        {
            GridView grid = GridViewControl;
            if (grid != null)
                grid.PageIndex++;
            if (ClickNext != null)
                ClickNext(this, args);
        }

        protected virtual void OnClickPrevious(EventArgs args)
        {
            GridView grid = GridViewControl;
            if (grid != null && grid.PageIndex > 0)
                grid.PageIndex--;
            if (ClickPrevious != null)
                ClickPrevious(this, args);
        }
    }
}
