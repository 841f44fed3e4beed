/*
 * Hosts a report viewer control on a page chosen by the ReportID query string. Page_Load registers
 * the client scripts, redirects expired sessions, and loads the report catalogue XML into a shared
 * cache. It then builds a viewer configuration from app settings (and from the user profile under
 * forms authentication) and wires the viewer's breadcrumb, error and full-refresh events back to
 * this page. The hidden filter textbox, ControlHeight and ReportID are handed to client script,
 * and OnPreRenderComplete emits the startup script that runs the client initialiser. Load errors
 * are caught by type and shown as a label in place of the viewer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.DirectoryServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Configuration;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Security.UserRoleManager.Management.Criteria;
using SourceCode.Workspace.OOBReports;
using SourceCode.WorkSpace.Web.BOL;

    public class OOBReports_ReportFilter : BaseForm
    {
        /// <summary>
        /// Created on each request in Page_Load. Its event handlers are methods of this page.
        /// </summary>
        K2ReportViewer objK2ReportViewer;
        string FilterTextbox = "FilterTextbox";
        /// <summary>
        /// Starts empty and nothing here changes it, so the hidden textbox always starts with no
        /// text.
        /// </summary>
        string ReportFilterXMLValue = "";
      
        /// <summary>
        /// Set to "My Reports" in Page_Load, then replaced by the report's resource name or by the
        /// markup built in OnBreadCrumbGenerationCompleteEventFire.
        /// </summary>
        private string _breadcrumb = string.Empty;

        /// <summary>
        /// Emitted into client script as the _controlHeight variable. It is set to "44" when a
        /// ReportID is present.
        /// </summary>
        private string _controlHeight = "0";
        private string _reportID;
        private XmlDocument _reportXMLDoc;

        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlLink Link2;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected OOBReports_Controls_ReportListControl reportList1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl TaskPlaceHolder;

        /// <summary>
        /// Page load event where it registers the 
        /// javascript files and builds the report viewer.
        /// </summary>
        /// <param name="sender">Page parameter</param>
        /// <param name="e">EventArgs parameter</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                ClientScriptManager cs = Page.ClientScript;
                // The FileVersion query suffix changes the script URLs whenever that value
                // changes, so browsers fetch fresh copies instead of cached ones.
                cs.RegisterClientScriptInclude("sack", "../TaskListControl/Script/sack.js?=" + SourceCode.WorkSpace.Web.Common.FileVersion);
                cs.RegisterClientScriptInclude("OOBReports", "Script/OOBReports.js?=" + SourceCode.WorkSpace.Web.Common.FileVersion);
                cs.RegisterClientScriptInclude("TaskListUserList", "../TaskListControl/Script/TaskListUserList.js?=" + SourceCode.WorkSpace.Web.Common.FileVersion);
                _breadcrumb = "My Reports";

                // A missing ReportID makes ToString throw here. The generic catch then shows only
                // the error label.
                _reportID = Page.Request.QueryString["ReportID"].ToString();
        

                // A brand-new session while the browser still sends an ASP.NET_SessionId cookie
                // means the earlier session expired. The user is signed out of forms
                // authentication, and the same URL is reloaded with SessionTimedOut=True. The
                // Contains check stops the flag from being appended again on repeated redirects.
                if (Context.Session != null)
                    if (Context.Session.IsNewSession)
                    {
                        String cookieHeader = Page.Request.Headers["Cookie"];
                        if (null != cookieHeader && cookieHeader.IndexOf("ASP.NET_SessionId") >= 0)
                        {
                            if (Page.Request.IsAuthenticated)
                            {
                                System.Web.Security.FormsAuthentication.SignOut();
                            }
                            string redirectUrl = Page.Request.RawUrl;
                            if (!redirectUrl.Contains("&SessionTimedOut=True"))
                                redirectUrl = String.Format("{0}{1}", redirectUrl, "&SessionTimedOut=True");
                            Page.Response.Redirect(redirectUrl, true);
                        }
                    }

                TransformResourceToJSVar("Generic");
                SourceCode.WorkSpace.Web.PageFramework.PageFramework lobj;
                lobj = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();

                // The parsed OOBReports.xml is shared through GlobalCache with a sliding
                // thirty-day expiry. The file is read from disk only when the entry is missing or
                // has expired.
                _reportXMLDoc = (XmlDocument)GlobalCache.Get("_reportXMLDoc");
                if (_reportXMLDoc == null)
                {
                    _reportXMLDoc = new XmlDocument();
                    _reportXMLDoc.Load(Server.MapPath("../OOBReports.xml"));
                    
                    GlobalCache.SetSlidingExpiration("_reportXMLDoc", _reportXMLDoc, new TimeSpan(30, 0, 0, 0));
                }
                // The report element's Id attribute selects the ReportID_ resource string that
                // becomes the breadcrumb.
                XmlElement reportElement = ReportXmlHelper.GetReportElement(_reportXMLDoc, this.Page.Request.QueryString["ReportID"]);

                if (this.Page.Request.QueryString["ReportID"] != null)
                {
                    _controlHeight = "44";
                    _breadcrumb = OOBResources.GetAvailableResources().GetString("ReportID_" + reportElement.GetAttribute("Id"));
                }

                K2ReportViewerConfiguration config = new K2ReportViewerConfiguration();
                config.ReportID = _reportID;
                config.ReportLocation = Server.MapPath("../");
                config.ImagePath = "../Images";
                config.JavaScriptPath = "../script/";
                config.TaskListJavaScriptPath = "../Tasklistcontrol/script/";
                config.CSSPath = "../Styles/";
                config.HostServer = ConfigurationManager.AppSettings["HostingService"];
                config.HostServerPort = Convert.ToInt32(ConfigurationManager.AppSettings["HostingServicePort"]);
                // K2WorklistServer may be a bare host or host:port. For example, "srv:1234" gives
                // server srv and port 1234, while a value without a colon sets only the server. A
                // missing setting throws on Contains.
                if (ConfigurationManager.AppSettings["K2WorklistServer"].Contains(":"))
                {
                    config.WorkFlowServer = ConfigurationManager.AppSettings["K2WorklistServer"].Split(new char[] { ':' })[0];
                    config.WorkFlowServerPort = Convert.ToInt32(ConfigurationManager.AppSettings["K2WorklistServer"].Split(new char[] { ':' })[1]);
                }
                else
                {
                    config.WorkFlowServer = ConfigurationManager.AppSettings["K2WorklistServer"];

                }

                config.HostServerPort = Convert.ToInt32(ConfigurationManager.AppSettings["HostingServicePort"]);
                config.AuthMode = ConfigurationManager.AppSettings["authenticationMode"];
                // default security label
                config.SecurityLabel = ConfigurationManager.AppSettings["DefaultSecurityLabel"];
                // overide settings if forms 
                if (config.AuthMode == "Forms")
                {
                    // Under forms authentication, the credentials and security label come from the
                    // current profile and replace the default label. ToString throws if any of
                    // these profile values is null.
                    config.UserName = HttpContext.Current.Profile["CurrentUser"].ToString();
                    config.Password = HttpContext.Current.Profile["Access"].ToString();
                    config.SecurityLabel = HttpContext.Current.Profile["SecurityLabel"].ToString();
                }

                // The viewer receives the cached XML document. Its three events are pointed at
                // this page's handlers before it is added to TaskPlaceHolder.
                objK2ReportViewer = new K2ReportViewer(config, _reportXMLDoc);
                objK2ReportViewer.OnBreadCrumbGenerationCompleteEventFire = new K2ReportViewer.BreadCrumbGenerationCompleteEventFireHandler(OnBreadCrumbGenerationCompleteEventFire);
                objK2ReportViewer.OnReportErrorEventFire = new K2ReportViewer.ReportErrorEventFireHandler(OnReportErrorEventFire);
                objK2ReportViewer.OnFullReportRefresh = new K2ReportViewer.FullReportRefreshHandler(OnFullReportRefresh);
                objK2ReportViewer.HyperlinkTarget = "ContentFrame";
                objK2ReportViewer.ID = "MyReportViewer";
                TaskPlaceHolder.Controls.Add(objK2ReportViewer);

                TextBox tb = new TextBox();
                tb.ID = FilterTextbox;
                tb.Text = ReportFilterXMLValue;
                // display:none hides the textbox while it is still rendered, so its value still
                // goes to the browser.
                tb.Style.Add("display", "none");
                TaskPlaceHolder.Controls.Add(tb);

                // ControlHeight is inserted without quotes, so it must stay a numeric string such
                // as "0" or "44" for the script to assign a number.
                string script = string.Format(@"
            var _controlHeight={0};
            ", ControlHeight);
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ReportSize", script, true);
            }
            catch (TypeLoadException tle)
            {
                string ErrorMessage = "";
                // A TypeLoadException that names IReportServerConnection2 means the report viewer
                // runtime is missing, so an install hint replaces the raw message.
                if (tle.Message.Contains("IReportServerConnection2"))
                    ErrorMessage = "Please install Microsoft Report Viewer Redistributable 2005 SP1 to view reports.";
                else
                    ErrorMessage = "An error occured loading the page:<br>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + tle.Message;

                Label lblMessage = new Label();
                lblMessage.Text = "<br>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + ErrorMessage;

                TaskPlaceHolder.Controls.Add(lblMessage);
            }
            catch (UriFormatException urie)
            {
                string ErrorMessage = "";
                // Every UriFormatException gets the same install or configuration message. Nothing
                // from the exception itself is shown.
                ErrorMessage = "Either CALRELIO Reports has not been installed or the installation has not been configured correctly, please refer to your administrator.";

                Label lblMessage = new Label();
                lblMessage.Text = "<br>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + ErrorMessage;

                TaskPlaceHolder.Controls.Add(lblMessage);
            }
            catch (Exception ex)
            {
                string ErrorMessage = "";
                // Any other failure shows the exception message inside the placeholder rather than
                // ending the request.
                ErrorMessage = "An error occured loading the page:<br>&nbsp;&nbsp;" + ex.Message;

                Label lblMessage = new Label();
                lblMessage.Text = "<br>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + ErrorMessage;

                TaskPlaceHolder.Controls.Add(lblMessage);
            }
        }

        protected override void OnPreRenderComplete(EventArgs e)
        {
            // Sets window.onload to oobreports_init, shades TaskPlaceHolder, and copies the report
            // id into hidReportID. JavaScriptStringEncode escapes quotes and backslashes so the id
            // cannot break out of the single-quoted literal, and a null id becomes an empty
            // string.
            string script = string.Format(@"
            window.onload = oobreports_init;
            $id('TaskPlaceHolder').style.backgroundColor='#F0F0F0';
            $id('hidReportID').value='{0}';
            ",HttpUtility.JavaScriptStringEncode(ReportID));
            Page.ClientScript.RegisterStartupScript(this.GetType(), "ReportStartup", script,true);
            base.OnPreRenderComplete(e);
        }

        /// <summary>
        /// Builds the breadcrumb markup from the breadcrumbs generated by the report viewer.
        /// </summary>
        private void OnBreadCrumbGenerationCompleteEventFire(List<KeyValuePair<string, string>> breadCrumbs)
        {
            // Rebuilt from scratch on each call. An entry with a URL becomes a link whose text is
            // shortened by DoEllipsis, followed by a separator. An entry without a URL adds its
            // plain key. For example, ("Reports","a.aspx") then ("Detail","") gives a link to
            // a.aspx, then the separator, then Detail.
            _breadcrumb = string.Empty;
            foreach (KeyValuePair<string, string> s in breadCrumbs)
            {
                if (!string.IsNullOrEmpty(s.Value))
                    _breadcrumb += string.Format("<a class=\"breadCrumbAtag\" href=\"{0}\" title=\"{1}\">{2}</a>&nbsp;>&nbsp;", s.Value, s.Key, ReportCustomCode.DoEllipsis(s.Key));
                else
                    _breadcrumb += s.Key;
            }
        }

        private void OnFullReportRefresh(string reportID)
        {
            // Reloads this page for the given report, so Page_Load runs again with the new
            // ReportID.
            Response.Redirect("ReportFilter.aspx?&ReportID="+ reportID);
        }

        /// <summary>
        /// Handles the OnReportErrorEventFire event of the objK2ReportViewer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The e.</param>
        public void OnReportErrorEventFire(Object sender, ReportEventArgs e)
        {
            // Report errors are only logged. The page shows nothing extra for them.
            Logging.WriteToLog(Logging.CategoryType.OutOfBoxReports, e.ReportError, Logging.LogType.Error);

        }

        public string BreadCrumb
        {
            get
            {
                return _breadcrumb;
            }
        }

        public string ControlHeight
        {
            get
            {
                return _controlHeight;
            }
            set
            {
                _controlHeight = value;
            }
        }
        public string ReportID
        {
            get
            {
                return _reportID;
            }
            set
            {
                _reportID = value;
            }
        }

    }
