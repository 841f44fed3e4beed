/*
 * Registers the shared Generic, PageAJAX and Notification client scripts. Each one carries
 * Common.FileVersion in its query string, so browsers fetch a fresh copy whenever that value
 * changes. The distinct keys stop any include from being emitted twice on the page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.WorkSpace.Web;

public partial class Profile_NotificationItems : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        System.Web.UI.ClientScriptManager cs = this.Page.ClientScript;
        cs.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("PageAJAX", "../Script/PageAJAX.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("Notification", "../Script/Notification.js?v=" + Common.FileVersion);
    }

}
