/*
 * Shows the stored details of one application after confirming the session user may open the
 * configuration page. Page_Load checks permission and registers scripts; when the query string
 * names an application, loadData fetches its values and fills the fields and the shared icon.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SourceCode.WorkSpace.Web
{
	public partial class Administration_ApplicationConfiguration : BaseForm
	{
				private char separatorValue = '☺';
		private string ApplicationID="0";

		protected void Page_Load(
			object sender, System.EventArgs 
			e)
		{
			try
			{

				SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework mnu = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();
				bool permitted = false;
				try
				{
					// Any exception in the check is logged and leaves permitted false, so the user
					// is sent to the error page.
					permitted = mnu.ActionVerifyPermissions(Session["_globalUser"].ToString(),"","../Administration/ApplicationConfiguration.aspx");
				}
				catch(Exception exc)
				{
					Logging.WriteToLog(Logging.CategoryType.Application,"Application Configuration","Verify Permissions",exc.Message,Logging.LogType.Error);
				}
				finally
				{
					mnu=null;
				}
				if(!permitted)
				{
					Response.Redirect("../Error.aspx",true);
				}

				ClientScriptManager css = this.Page.ClientScript;
				
				css.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + Common.FileVersion);
				css.RegisterClientScriptInclude("AppConfig", "../Script/ApplicationConfiguration.js?v=" + Common.FileVersion);

				TransformResourceToJSVar("Generic");

				if(Request.QueryString["ApplicationID"] != null)
				{
					// Only the part before the first ☺ is used as the application ID, while
					// selectedApp keeps the whole value. For example, 42☺Sales loads ID 42 and
					// selectedApp holds 42☺Sales. Without the parameter, the fields stay empty.
					ApplicationID = Request.QueryString["ApplicationID"].ToString().Split(separatorValue)[0];
					selectedApp.Value = Request.QueryString["ApplicationID"].ToString();
					loadData();
				}
			}
			catch(Exception exc)
			{
				Logging.WriteToLog(Logging.CategoryType.Administration,"ApplicationConfiguration","Page_Load",exc.Message,Logging.LogType.Error);
				throw(exc);
			}
			finally
			{
			}
		}

		private void loadData()
		{
			try
			{
				SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework mnu = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();
				Hashtable ht = mnu.ApplicationSelectSpecific(ApplicationID);

				// Every key read here must exist in the returned table; a missing one throws and
				// is logged and rethrown.
				txtApplicationDescription.Value=ht["Description"].ToString();
				txtApplicationName.Value	   =ht["Name"].ToString();
				txtCreateDate.Value			   =ht["CreateDate"].ToString();
				txtCreatedBy.Value			   =ht["CreatedBy"].ToString();
				txtModifiedBy.Value			   =ht["ModifiedBy"].ToString();
				txtModifiedDate.Value		   =ht["ModifiedDate"].ToString();
				// The shared icon c.gif shows only when a modified date exists and Published reads
				// true in any letter case; every other case shows uc.gif.
				if(ht["ModifiedDate"].ToString().Length>0 && ht["Published"].ToString().ToUpper()=="TRUE")
				{
					imgShared.Src = "../Images/c.gif";
				}
				else
				{
					imgShared.Src = "../Images/uc.gif";
				}
			}
			catch(Exception exc)
			{
				Logging.WriteToLog(Logging.CategoryType.Administration,"ApplicationConfiguration","loadData",exc.Message,Logging.LogType.Error);
				throw(exc);
			}
			finally
			{
				
			}
		}

	}
}
