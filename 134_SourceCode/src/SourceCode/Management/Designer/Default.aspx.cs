/*
 * Guards the page load: it asks the application framework whether the session's global user may
 * open the management default page, and redirects to the error page when not.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Security.Principal;
using SourceCode.LicenseManagement.Objects;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.ApplicationFramework;
using SourceCode.WorkSpace.Web.BOL.Objects;
using SourceCode.WorkSpace.Web.BOL.Objects.SmartObjectObject;
using SourceCode.SmartObjects;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;

namespace SourceCode.Management.Designer {
	/// <summary>
	/// Default Class
	/// </summary>
	public class _Default : System.Web.UI.Page
	{
		protected HtmlHead Head1;
		protected HtmlForm form1;

		protected void Page_Load(object sender, EventArgs e)
		{
			SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework af = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();
			// Starts false so any failure in the check, including a missing session user, denies
			// access.
			bool permitted = false;
			try {
				permitted = af.ActionVerifyPermissions(Session["_globalUser"].ToString(), "", "../Management/Default.aspx");
			} catch (Exception ex) {
				Logging.WriteToLog(Logging.CategoryType.Application, "Management", "Verify Permissions", ex.Message, Logging.LogType.Error);
			} finally {
				af = null;
			}
			// Passing true ends the response, so nothing more runs for a denied user.
			if (!permitted) {
				Response.Redirect("../Error.aspx", true);
			}
		}
	}
}
