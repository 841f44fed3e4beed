/*
 * Page class with no server-side logic; Page_Load is empty, so the page renders only what its
 * markup declares.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Script.Serialization;
using wizardControls;

public partial class ReportDesigner_WizardPage : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
	{
    }
}
