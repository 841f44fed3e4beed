/*
 * Page with two buttons that redirect to ViewFlow.aspx: one passes a full set of fixed
 * query-string values, the other passes only a process ID.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Viewflow.SLViewer.Web
{
    public partial class RedirectViewflow : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        public void butclick(object sender,EventArgs e)
        {
            // Passing false lets the current request finish instead of ending it at once.
            Response.Redirect("ViewFlow.aspx?ViewTypeName=WebView&K2Server=localhost:5252&HostServerName=localhost&HostServerPort=5555&ProcessID=69",false);
        }

        public void ButtonProcessView_Click(object sender,EventArgs e)
        {
            Response.Redirect("ViewFlow.aspx?ProcessID=5", false);
        }

    }
}
