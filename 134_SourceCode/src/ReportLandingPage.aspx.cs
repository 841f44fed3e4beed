/*
 * Guards the report landing page and sets up its import button. Page_Load first checks whether the
 * session user may open this page and sends the browser to the error page if the check fails or
 * throws. It then switches the import-reports button on only when the ReportServer app setting
 * holds a non-empty value.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Workspace.OOBReports;

using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.ApplicationFramework;

public partial class ReportDesigner_ReportLandingPage : System.Web.UI.Page
{
    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        ApplicationFramework AppFramework = new ApplicationFramework();
        try
        {
            // If the _globalUser session entry is missing, ToString throws, which falls into the
            // catch below and also ends on the error page.
            if (!AppFramework.ActionVerifyPermissions(Session["_globalUser"].ToString(), "", "../ReportDesigner/ReportLandingPage.aspx"))
            {
                Response.Redirect("../Error.aspx", true);
            }
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.Application, "Report Landing", "Verify Permissions", ex.Message, Logging.LogType.Error);
            // Response.Redirect with true ends the response by throwing ThreadAbortException, so
            // that exception is logged but not answered with a second redirect.
            if (!(ex is System.Threading.ThreadAbortException))
                Response.Redirect("../Error.aspx", true);
        }
        finally
        {
            AppFramework = null;
        }

        if (System.Configuration.ConfigurationManager.AppSettings["ReportServer"].ToString() == "")
        {
            cmdImportReports.buttonStatus = "disabled";
        }
        else
        {
            cmdImportReports.buttonStatus = "Active";
        }
    }
}
