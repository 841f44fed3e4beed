/*
 * Acts as a redirect step in front of the process view. During OnPreInit it resolves the server
 * and host settings from the query string or app settings, asks ViewFlowHelper for a target URL,
 * and pulls the view type out of that URL's query. Without a Silverlight query value it sends the
 * browser to GetSilverlight.aspx with the process id and view type. With the value true it
 * redirects to the helper's URL unless that URL is this page. Page_Load then fills the public
 * label fields, and the virtual URL members let derived pages change the paths used.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Reflection;

using SourceCode.Workflow.TaskList;
using SourceCode.Workflow.TaskList.K2Factory;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public partial class ViewFlowMain : System.Web.UI.Page
    {
        #region Data
        /// <summary>
        /// Default port, replaced whenever LoadServerDetails assigns HostServerPort.
        /// </summary>
        private uint _hostServerPort = 5555;
        public string K2Server = "";
        public string HostServerName = "";
        public string lblBackToViewFlow = "";
        public string lblProcessProperties = "";
        public string lblRealTimeMonitoring = "";
        public string lblRefresh = "";
        public string lblClose = "";
        #endregion

        #region Overrides
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Stored as an Int32, so a null query value sets 0 and non-numeric text throws.
        /// </summary>
        public string ProcessInstanceId
        {
            get { return _processInstanceId.ToString(); }
            set { _processInstanceId = Convert.ToInt32(value); }
        }
        private Int32 _processInstanceId;


        public string HostServerPort
        {
            get { return _hostServerPort.ToString(); }
            // The value is converted to UInt16, so numbers above 65535 or non-numeric text throw
            // here.
            set { _hostServerPort = Convert.ToUInt16(value); }
        }

        public virtual string XmlPath
        {
            // Resolved relative to the current page's folder, one level up.
            get { return Server.MapPath("../ViewFlowTypes.xml"); }
        }

        public virtual string WebServicesUrl
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["WebServiceServerURL"]; }
        }

        protected virtual string CurrentTaskListRelativeUrl
        {
            get { return String.Empty; }
        }

        public virtual string CurrentSiteUrl
        {
            get
            {
                // Keeps only the scheme, host and first path segment. For a local path
                // /app/sub/page.aspx, path[1] is app and strReplace becomes /sub/page.aspx.
                // Removing that from the absolute URI leaves the scheme, host and /app, and any
                // query string is cut off below.
                string CurrentURL = this.Context.Request.Url.AbsoluteUri;
                string[] path = this.Context.Request.Url.LocalPath.Split('/');
                string strReplace = this.Context.Request.Url.LocalPath.Replace("/" + path[1], "");
                string CurrentSite = CurrentURL.Replace(strReplace, "");
                if (CurrentSite.Contains("?"))
                {
                    CurrentSite = CurrentSite.Split('?')[0];
                }
                return CurrentSite;
            }
        }

        public virtual string CurrentWebServerRelativeUrl
        {
            get { return String.Empty; }
        }
        #endregion

        #region Overrides
        protected override void OnPreInit(EventArgs e)
        {
            // Server details must be loaded first because the helper URL below is built from them.
            LoadServerDetails();

            ProcessInstanceId = Request.QueryString["ProcessID"];

            ViewFlowHelper.ErrorViewType showErrorView = ViewFlowHelper.ErrorViewType.None;
            
            // A missing Silverlight value gives OriginalView, true gives SilverLightView, and any
            // other value gives None.
            if (!String.IsNullOrEmpty(Request.QueryString["Silverlight"]))
            {
                if (Request.QueryString["Silverlight"] == "true")
                {
                    showErrorView = ViewFlowHelper.ErrorViewType.SilverLightView;
                }
                else
                {
                    showErrorView = ViewFlowHelper.ErrorViewType.None;
                }
            }
            else
            {
                showErrorView = ViewFlowHelper.ErrorViewType.OriginalView;
            }

            string redirectUrl = ViewFlowHelper.GetRedirectUrl(K2Server, HostServerName, _hostServerPort, _processInstanceId, XmlPath, WebServicesUrl, CurrentSiteUrl, showErrorView);
            // The helper's URL must contain a query string. The value of the first argument whose
            // text contains ViewType is taken, so ?ProcessID=7&ViewType=Flow yields Flow; with no
            // such argument the name stays empty.
            string[] args = redirectUrl.Split('?')[1].Split('&');
            string ViewTypeName = string.Empty;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Contains("ViewType"))
                {
                    ViewTypeName = args[i].Split('=')[1];
                    break;
                }
            }
            //NOTE SEE IF SILVERLGHT EXIST ON THE MACHINE

            if (String.IsNullOrEmpty(Request.QueryString["Silverlight"]))
            {
                // Response.Redirect ends the request by default, so nothing after this call runs.
                Response.Redirect(CurrentTaskListRelativeUrl + "GetSilverlight.aspx?ProcessID=" + ProcessInstanceId + "&ViewType=" + ViewTypeName);
            }
            else
            {
                if (Request.QueryString["Silverlight"] == "true")
                {
                    // The local paths are compared case-insensitively, with
                    // CurrentWebServerRelativeUrl prefixed to this page's path, so the page never
                    // redirects to itself.
                    if (new Uri(redirectUrl).LocalPath.ToUpper() != CurrentWebServerRelativeUrl.ToUpper() + this.Context.Request.Url.LocalPath.ToUpper())
                    {
                        Response.Redirect(redirectUrl);
                    }
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // These public fields are filled from resource strings on every request.
            lblBackToViewFlow = Resources.GetAvailableResources().GetString("LabelViewFlowBackToViewFlow");
            lblProcessProperties = Resources.GetAvailableResources().GetString("LabelViewFlowProcessProperties");
            lblRealTimeMonitoring = Resources.GetAvailableResources().GetString("LabelViewFlowRealTimeMonitoring");
            lblRefresh = Resources.GetAvailableResources().GetString("LabelViewFlowRefresh");
            lblClose = Resources.GetAvailableResources().GetString("LabelViewFlowClose");
        }
        #endregion

        #region Custom Functions
        /// <summary>
        /// Cached per page instance. An empty string means not yet read, so an assembly without a
        /// file version attribute is queried again on each access.
        /// </summary>
        string productVersion = String.Empty;
        public string ProductVersion
        {
            get
            {
                if (productVersion == String.Empty)
                {
                    Assembly _assembly = Assembly.GetExecutingAssembly();
                    if (_assembly != null)
                    {
                        object[] attributes = _assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
                        if (attributes != null && attributes.Length > 0)
                        {
                            productVersion = ((System.Reflection.AssemblyFileVersionAttribute)attributes[0]).Version;
                        }

                        if (String.IsNullOrEmpty(productVersion))
                        {
                            productVersion = String.Empty;
                        }
                    }
                }

                return productVersion;
            }
        }

        /// <summary>
        /// This function used to determine the host server name and port and the K2 server, from the query string or the configuration.
        /// </summary>
        public virtual void LoadServerDetails()
        {
            // The host port and the host name each take the query value when it is present and
            // non-empty, and the app setting otherwise.
            if (!String.IsNullOrEmpty(Request.QueryString["HostServerPort"]))
            {
                HostServerPort = Request.QueryString["HostServerPort"];
            }
            else
            {
                HostServerPort = System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"].ToString();
            }

            if (!String.IsNullOrEmpty(Request.QueryString["HostServerName"]))
            {
                HostServerName = Request.QueryString["HostServerName"];
            }
            else
            {
                HostServerName = System.Configuration.ConfigurationManager.AppSettings["HostingService"].ToString();
            }

            // A K2Server query value is accepted only if it matches, ignoring case, one of the
            // semicolon-separated K2WorklistServer entries. Otherwise the setting's whole text is
            // used as configured.
            if (!String.IsNullOrEmpty(Request.QueryString["K2Server"]) && Array.Exists(System.Configuration.ConfigurationManager.AppSettings["K2WorklistServer"].Split(';'), server => String.Equals(Request.QueryString["K2Server"], server, StringComparison.OrdinalIgnoreCase)))
            {
                K2Server = Request.QueryString["K2Server"];
            }
            else
            {
                K2Server = System.Configuration.ConfigurationManager.AppSettings["K2WorklistServer"].ToString();
            }
        }
        #endregion
    }
}
