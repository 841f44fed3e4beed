/*
 * SmartWizardBreadCrumb is an ASP.NET page whose Page_Load handler is empty, so it adds no
 * server-side logic of its own.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace SourceCode.BeltaTia.UIComponents.ConfigPanel.Plugins.SmartWizards.Controls
{
    public class SmartWizardBreadCrumb : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

		}
    }
}
