/*
 * SharePoint-hosted variant of the view-flow page that supplies connection details, URLs and the
 * view-flow type file from stored SharePoint settings and the current web context. Connection
 * settings are loaded in OnPreInit, before the base page runs. The overridden properties and
 * LoadServerDetails then read those settings.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using SourceCode.SharePoint.Settings;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class SPViewFlowMain : ViewFlowMain
    {
        SourceCode.SharePoint.Settings.ConnectionSettings _connSettings;
        SourceCode.SharePoint.Settings.SiteSettings _siteSettings;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        protected override void OnPreInit(EventArgs e)
        {
            // Settings are loaded before base.OnPreInit so every later override that reads
            // _connSettings finds them filled.
            _connSettings = new ConnectionSettings();
            _connSettings.LoadCurrentSettings();

            _siteSettings = new SiteSettings();

            base.OnPreInit(e);
        }

        public override string WebServicesUrl
        {
            get
            {
                return _connSettings.RuntimeServicesURL;
            }
        }

        public override string XmlPath
        {
            get
            {
                // Maps the virtual path under the SharePoint layouts folder to a physical file
                // path.
                return MapPathSecure("~/_layouts/K2/Tasklist/ViewFlowTypes.xml");
            }
        }

        public override string CurrentSiteUrl
        {
            get
            {
                return SourceCode.SharePoint.K2SPContext.GetCurrentWebUrl( false );
            }
        }

        public override string CurrentWebServerRelativeUrl
        {
            get
            {
                return SourceCode.SharePoint.K2SPContext.GetCurrentWebServerRelativeUrl();
            }
        }

        protected override string CurrentTaskListRelativeUrl
        {
            get
            {
                return SourceCode.SharePoint.K2SPContext.GetCurrentWebUrl() + "_layouts/K2/TaskList/";
            }
        }

        public override void LoadServerDetails()
        {
            //'K2Server (Workspace Server)
            string configuredK2Server = string.Format("{0}:{1}", _connSettings.WorkflowServer, _connSettings.WorkflowServerPort);
            // A K2Server value from the query string is kept only if it equals the configured
            // server:port, ignoring case; with server wf and port 5252, WF:5252 is kept and any
            // other value is replaced by wf:5252.
            if (string.Equals(Request.QueryString["K2Server"], configuredK2Server, StringComparison.OrdinalIgnoreCase))
            {
                this.K2Server = Request.QueryString["K2Server"];
            }
            else
            {
                this.K2Server = configuredK2Server;
            }

            //'HostServerName
            if (!string.IsNullOrEmpty(Request.QueryString["HostServerName"]))
            {
                this.HostServerName = Request.QueryString["HostServerName"];
            }
            else
            {
                this.HostServerName = _connSettings.HostServer;
            }

            //'HostServerPort
            if (!string.IsNullOrEmpty(Request.QueryString["HostServerPort"]))
            {
                this.HostServerPort = Request.QueryString["HostServerPort"];
            }
            else
            {
                this.HostServerPort = _connSettings.HostServerPort.ToString();
            }
        }
    }
}
