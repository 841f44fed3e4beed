/*
 * Fills the hidden fields that the viewer page reads on the client: process ID, workflow server,
 * host server, port, view type, refresh time and the assembly's file version. Query-string values
 * take priority, and the workflow server and port fall back to app settings.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using SourceCode.Viewflow.SLViewer.Web;

namespace SourceCode.Viewflow.SLViewer.Web
{
    public partial class ViewFlow : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //VIEWFLOW
            if (Request.QueryString.AllKeys.Contains("ProcessID"))
                InstanceID.Value = Request.QueryString["ProcessID"];

            // Only K2Server and HostServerPort fall back to app settings. When ProcessID,
            // HostServerName or ViewTypeName is absent, its field keeps the value from the markup.
            if (Request.QueryString.AllKeys.Contains("K2Server"))
                K2Server.Value = Request.QueryString["K2Server"];
            else
                K2Server.Value = ConfigurationManager.AppSettings["K2Server"];

            if (Request.QueryString.AllKeys.Contains("HostServerName"))
                HostServer.Value = Request.QueryString["HostServerName"];

            if (Request.QueryString.AllKeys.Contains("HostServerPort"))
                HostServerPort.Value = Request.QueryString["HostServerPort"];
            else
                HostServerPort.Value = ConfigurationManager.AppSettings["workflowServerPort"];

            if (Request.QueryString.AllKeys.Contains("ViewTypeName"))
                ViewType.Value = Request.QueryString["ViewTypeName"];

            string tmp = Request.Url.AbsoluteUri.Replace(Request.Url.AbsolutePath, String.Empty);
            tmp = tmp.Replace("?" + Request.Url.Query.TrimStart('?'), "") + Request.Url.AbsolutePath.Replace(Request.Url.Segments[Request.Url.Segments.Length - 1], String.Empty);
            WebSiteUrl.Value = tmp;
            WebServiceURL.Value = tmp + "WSViewFlow.asmx";
            ViewFlowRefreshTime.Value = ConfigurationManager.AppSettings["ViewFlowRefreshTime"];

            // The version shown is the file version of the executing assembly, read from its
            // location on disk.
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Version.Value = fvi.FileVersion;
        }

        public string currVersion = "";
    }
}
