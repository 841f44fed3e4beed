/*
 * Code-behind for the site master page. Its init, pre-load, load and logout handlers have empty
 * bodies, so they add no behavior when run.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public partial class SiteMaster : System.Web.UI.MasterPage
    {
        protected void Page_Init(Object sender, EventArgs e)
        {
            
        }

        protected void master_Page_PreLoad(object sender, EventArgs e)
        {
        }

        protected void Page_Load(Object sender, EventArgs e)
        {
        }

        protected void Unnamed_LoggingOut(object sender, LoginCancelEventArgs e)
        {
        }
    }
}
