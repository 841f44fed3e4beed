/*
 * Shows the process-instance view for one workflow process, in two modes. A first request reads
 * the server, host and process id from the query string, falling back to app settings, and puts
 * the view text into the strXML text box and the resolved values into named text boxes. A later
 * post carrying a Refresh field reads the same values from form fields and writes the raw view
 * text as the whole response. Both modes check the server against the configured list and open a
 * connection as the caller. Failures go either to the errormessage box or out as a packed string.
 */
using System;
using System.Configuration;
using System.Web;
using System.Security.Principal;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Xml.XPath;
using System.Xml.Xsl;

using SourceCode.Workflow.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.TaskList;


namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    /// <summary>
    /// Abstract:
    /// Displays the Infopath flows for the selected process
    /// </summary>
    public partial class ViewFlow : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            WindowsImpersonationContext _impersonationContext = null;
            System.Security.Principal.IIdentity current = HttpContext.Current.User.Identity;

            string _K2Server = "";
            string _HostServerName = "";
            string _HostServerPort = "";

            int _k2ProcessInstanceID = 0;

            bool wasCallback = false;
            string content = "";

            // An ErrorMessage query value skips all server work and only shows the message.
            if (Request.QueryString["ErrorMessage"] != null )
            {
                TextBox view = (TextBox)this.Page.FindControl("errormessage");
                view.Text = string.Format("You do not have view rights or another error occurred<br>Error Message: {0}", Request.QueryString["ErrorMessage"]);
            }
            else
            {
                try
                {
                    // The mode is decided before anything can throw, so the catch and finally
                    // blocks know which output path to use.
                    wasCallback = (Request.Form["Refresh"] != null);

                    if (wasCallback)
                    {
                        _K2Server = Request.Form["K2Server"];
                        // Convert.ToInt32 returns 0 for a missing field and throws on non-numeric
                        // text, which the catch below reports.
                        _k2ProcessInstanceID = Convert.ToInt32(Request.Form["ProcessID"]);
                        _HostServerName = Request.Form["HostServerName"];
                        _HostServerPort = Request.Form["HostServerPort"];
                    }
                    else
                    {
                        _K2Server = (Request.QueryString["K2Server"] != null) ? Request.QueryString["K2Server"].ToString() : System.Configuration.ConfigurationManager.AppSettings["K2WorklistServer"].ToString();
                        _HostServerName = ((Request.QueryString["HostServerName"] == null) || (Request.QueryString["HostServerName"] == "")) ? System.Configuration.ConfigurationManager.AppSettings["HostingService"].ToString() : Request.QueryString["HostServerName"].ToString();
                        _HostServerPort = ((Request.QueryString["HostServerPort"] == null) || (Request.QueryString["HostServerPort"] == "")) ? System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"].ToString() : Request.QueryString["HostServerPort"].ToString();
                        _k2ProcessInstanceID = Convert.ToInt32(Request.QueryString["ProcessID"]);
                    }
                    
                    // In both modes the server must equal, ignoring case, one of the
                    // semicolon-separated entries of the K2WorklistServer setting; otherwise the
                    // request fails with the message below.
                    if (!Array.Exists(System.Configuration.ConfigurationManager.AppSettings["K2WorklistServer"].ToString().Split(';'), server => String.Equals(_K2Server, server, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new Exception("The requested workflow server is not the configured workflow server.");
                    }

                    SCConnectionStringBuilder oConnectionBuilder = new SCConnectionStringBuilder();

                    // A value such as host:6000 is split into host and port. The port must fit in
                    // a UInt16, so anything above 65535 throws and is reported. Without a colon,
                    // port 5252 is used.
                    if (_K2Server.Contains(":"))
                    {
                        oConnectionBuilder.Host = _K2Server.Split(':')[0];
                        oConnectionBuilder.Port = Convert.ToUInt16(_K2Server.Split(':')[1]);
                    }
                    else
                    {
                        oConnectionBuilder.Host = _K2Server;
                        oConnectionBuilder.Port = 5252;
                    }

                    oConnectionBuilder.IsPrimaryLogin = true;

                    // Outside Windows authentication, the user's profile supplies user id,
                    // password and security label; with no profile the connection falls back to
                    // integrated login.
                    if (!Utils.IsWindowsAuthentication())
                    {
                        if (HttpContext.Current.Profile != null)
                        {
                            oConnectionBuilder.UserID = HttpContext.Current.Profile["CurrentUser"].ToString();
                            oConnectionBuilder.Password = HttpContext.Current.Profile["Access"].ToString();
                            oConnectionBuilder.SecurityLabelName = HttpContext.Current.Profile["SecurityLabel"].ToString();
                            oConnectionBuilder.AuthData = "1";
                            oConnectionBuilder.Integrated = false;
                        }
                        else
                        {
                            oConnectionBuilder.Integrated = true;
                        }
                    }
                    else
                    {
                        oConnectionBuilder.Integrated = true;

                        // Under Windows authentication the request identity is impersonated so the
                        // integrated connection runs as that user. The cast requires that identity
                        // to be a WindowsIdentity.
                        _impersonationContext = ((System.Security.Principal.WindowsIdentity)current).Impersonate();
                    }

                    // An empty or missing ViewTypeName selects ProcessView2003.
                    String strViewTypeName = String.IsNullOrEmpty(Request.QueryString["ViewTypeName"]) ? "ProcessView2003" : Request.QueryString["ViewTypeName"];

                    SourceCode.Workflow.Client.ViewData vd = new SourceCode.Workflow.Client.ViewData();
                    vd.ViewName = strViewTypeName;
                    

                    SourceCode.Workflow.Client.Connection K2Connection = new SourceCode.Workflow.Client.Connection();
                    // The server name is passed as given, including any port suffix, together with
                    // the connection string built above.
                    K2Connection.Open(_K2Server, oConnectionBuilder.ToString());


                    if (wasCallback)
                    {
                        content = K2Connection.ViewProcessInstance(_k2ProcessInstanceID, vd);
                    }
                    else
                    {
                        TextBox strXml = (TextBox)this.Page.FindControl("strXML");
                        strXml.Text = K2Connection.ViewProcessInstance(_k2ProcessInstanceID, vd);
                    }

                    K2Connection.Close();

                    // Only a first request copies the resolved server, process id and host values
                    // into the page's text boxes.
                    if (!wasCallback)
                    {
                        TextBox K2Server = (TextBox)this.Page.FindControl("txtK2Server");
                        TextBox ProcessID = (TextBox)this.Page.FindControl("txtProcessID");
                        TextBox HostServer = (TextBox)this.Page.FindControl("txtHostServer");
                        TextBox HostServerP = (TextBox)this.Page.FindControl("txtHostServerPort");

                        K2Server.Text = _K2Server;
                        ProcessID.Text = _k2ProcessInstanceID.ToString();
                        HostServer.Text = _HostServerName;
                        HostServerP.Text = _HostServerPort;
                    }
                }
                catch (Exception ex)
                {
                    // A refresh caller receives the error in the response body where the view
                    // would have been, packed by packException.
                    if (wasCallback)
                    {
                        content = packException("System exception", "ViewFlow - Load", ex.Message);
                    }
                    else
                    {
                        TextBox view = (TextBox)this.Page.FindControl("errormessage");
                        view.Text = ex.Message;
                    }
                }
                finally
                {
                    // In callback mode the response is replaced by content, either the view or the
                    // packed error, and then ended.
                    if (wasCallback)
                    {
                        Response.Clear();
                        Response.Write(content);
                        Response.End();
                    }

                    // The impersonation started for Windows authentication is undone and disposed
                    // here, so later work on the thread does not keep running as the caller.
                    if (_impersonationContext != null)
                    {
                        _impersonationContext.Undo();
                        _impersonationContext.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Joins a marker and three parts with ~|~. For example, the load failure above becomes
        /// [pageexceptionthrown]~|~System exception~|~ViewFlow - Load~|~ followed by the exception
        /// message.
        /// </summary>
        private string packException(string exTitle, string exType, string exMessage)
        {
            return "[pageexceptionthrown]" + "~|~"
                + exTitle + "~|~"
                + exType + "~|~"
                + exMessage;
        }
    }
}
