/*
 * Forwards every request to the view flow page under the current web's layouts folder, keeping the
 * full query string, before the page does any other work.
 */
using System;
using Microsoft.SharePoint;
using System.Web.UI;
using SourceCode.Workflow.Management.Criteria;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{

    public class SPReportsViewFlow : System.Web.UI.Page
    {
        protected override void OnPreInit(EventArgs e)
        {          
            string querystr = this.Request.QueryString.ToString();
            this.Response.Redirect
            (SourceCode.SharePoint.K2SPContext.GetCurrentWebUrl() + "_layouts/K2/TaskList/ViewflowMain.aspx?" + querystr);
        }
    }
}
