/*
 * Code-behind for the viewer page. It checks the ProcessID query value, then fills hidden inputs
 * with the instance id, the site and web service URLs, the refresh interval, the assembly file
 * version and the culture's date and time patterns. When the workflow service reports the shapes
 * view as the default for that instance, the page redirects to the designer's viewer instead. Any
 * exception raised along the way is caught. Its message goes into the ErrorMessage field, which is
 * flagged with data-error="true".
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.UI;
using SourceCode.Workflow.Client;

namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public partial class ViewFlow : System.Web.UI.Page
    {
        /// <summary>
        /// Read once, when the class is first used, and shared by every request afterwards. It is
        /// null if the setting is absent.
        /// </summary>
        static string _RefreshTime = ConfigurationManager.AppSettings["ViewFlowRefreshTime"];
        const string ShapesViewType = "<Name>ShapesView</Name>";
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string strProcessID;
                int intProcessID;

                // Get the Process ID
                strProcessID = Request.QueryString["ProcessID"];

                // Process ID must be a valid integer
                if (String.IsNullOrEmpty(strProcessID) || !int.TryParse(strProcessID, out intProcessID))
                {
                    // A missing value or a non-integer such as "12a" throws here. The catch below
                    // turns that into the page's error message.
                    throw new Exception(global::Resources.CommonActions.ErrorInvalidProcessID);
                }

                this.InstanceID.Value = intProcessID.ToString();
                string strSiteUrl = Request.Url.AbsoluteUri.Replace(Request.Url.AbsolutePath, string.Empty);

                strSiteUrl = strSiteUrl.Replace("?" + Request.Url.Query.TrimStart('?'), "") + Request.Url.AbsolutePath.Replace(Request.Url.Segments[Request.Url.Segments.Length - 1], string.Empty);
                WebSiteUrl.Value = strSiteUrl;
                WebServiceURL.Value = strSiteUrl + "WSViewFlow.asmx";

                // update the refresh value
                ViewFlowRefreshTime.Value = _RefreshTime;

                // get file version info
                var assembly = Assembly.GetExecutingAssembly();
                System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
                if (fileVersionInfo.FileVersion != null)
                {
                    //set current HTMLViewer version
                    Version.Value = fileVersionInfo.FileVersion.ToString();
                }

                //set culture information
                CultureInfo culture = Localize.RequestCulture(Request);
                //set culture date time
                DateCulture.Value = culture.DateTimeFormat.ShortDatePattern.ToString();
                //set culture time
                TimeCulture.Value = culture.DateTimeFormat.LongTimePattern.ToString();
                //set culture language
                LanguageCulture.Value = culture.Name.ToString();

                // Redirect to the shapes view when it is the default view type
                var viewFlowSvc = new WSViewFlow();
                // The reply is compared case-insensitively with the ShapesView name element. The
                // server name comes from the K2Server app setting, and calling ToString on it
                // throws if that setting is missing.
                if (viewFlowSvc.GetDefaultViewType(intProcessID, ConfigurationManager.AppSettings["K2Server"].ToString()).Equals(ShapesViewType, StringComparison.OrdinalIgnoreCase))
                {
                    string rdrUrl = viewFlowSvc.GetDefaultSmartFormsDesignerUrl() + "/K2Workflow/Viewflow.aspx?procInstId=" + intProcessID;

                    // Passing true ends the response right after the redirect, so the page itself
                    // is not rendered.
                    Response.Redirect(rdrUrl, true);
                }
            }
            #region catch any unhandled exceptions
            catch (Exception ex)
            {
                // The message goes into a hidden field with the data-error attribute set, so the
                // page still renders and the error is reported through the markup.
                this.ErrorMessage.Value = ex.Message.ToString();
                this.ErrorMessage.Attributes["data-error"] = "true";
            }
            #endregion
        }
    }
}
