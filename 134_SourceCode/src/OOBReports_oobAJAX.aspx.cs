/*
 * Saves a preference when the posted form contains an "isOpen" field. Its raw value is stored as
 * the user's "ExpandReportListControl" preference through PageFramework. Any exception is
 * swallowed, so the response never reports a failure, and without the field the page does nothing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class OOBReports_oobAJAX : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.Form["isOpen"] != null)
        {
            try
            {
                SourceCode.WorkSpace.Web.PageFramework.PageFramework herper = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();
                herper.UserPreferenceUpdateSpecific("ExpandReportListControl", Request.Form["isOpen"]);
            }
            catch{
                
            }
        }
    }
}
