/*
 * Forwards every request in PreInit to ViewflowMain.aspx with the same query string, ending the
 * response so this page never renders.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class ReportsViewFlow : System.Web.UI.Page
    {
        protected override void OnPreInit(EventArgs e)
        {
            string qString = Request.QueryString.ToString();
            Response.Redirect("../TasklistControl/ViewflowMain.aspx?" + qString);
        }
    }
}
