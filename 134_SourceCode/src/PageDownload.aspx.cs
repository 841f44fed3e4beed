/*
 * Streams a stored workflow process definition to the browser as a downloadable file. It reads the
 * caller's identity from session, loading session details first if they are missing. It then opens
 * a management server connection for the host and port in the query string. In forms mode it
 * passes the profile user, access level and security label; in other modes it opens a plain
 * connection while impersonating the Windows user. It then fetches the process source by id,
 * closes the connection and writes the bytes as an attachment, or writes a script line if no
 * source came back.
 */
using System;
using System.Web;
using System.Configuration;
using SourceCode.Workflow.Management;
using SourceCode.Hosting.Client.BaseAPI;
using System.Security.Principal;
using SourceCode.WorkSpace.Web;

public class Management_Plugins_K2Server_Pages_PageDownload : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        WorkflowManagementServer client = null;
        WindowsImpersonationContext impersonationContext = null;
        string user = "";
        string sid = "";

        // The next check calls ToString on the session value, so it must be populated by this call
        // when missing.
        if (HttpContext.Current.Session["_globalUser"] == null)
        {
            Generic.loadUserAndSessionDetail();
        }
        
        if (HttpContext.Current.Session["_globalUser"].ToString().Length > 0)
        {
            sid = HttpContext.Current.Session["_globalUser"].ToString();
            if (ConfigurationManager.AppSettings["authenticationMode"].ToLower().ToString() == "forms")
            {
                user = HttpContext.Current.Profile.UserName;
            }
            else
            {
                // In non-forms modes the user is found through the membership provider named in
                // session, looked up by a SecurityIdentifier built from the session SID string.
                user = System.Web.Security.Membership.Providers[HttpContext.Current.Session["_providerName"].ToString()]
                    .GetUser(new System.Security.Principal.SecurityIdentifier(HttpContext.Current.Session["_globalUser"].ToString()), true)
                    .UserName.ToString();
            }
        }

        byte[] src;
        if (ConfigurationManager.AppSettings["authenticationMode"].ToLower().ToString() == "forms")
        {
            string requestAccessLevel = HttpContext.Current.Profile["Access"].ToString();
            string requestSecurityLabel = HttpContext.Current.Profile["SecurityLabel"].ToString();
            client = new WorkflowManagementServer(Request.QueryString["hostservername"], 
                uint.Parse(Request.QueryString["hostserverport"]),
                user,
                requestAccessLevel, 
                requestSecurityLabel, 
                true);
            client.Open();
        }
        else
        {
            impersonationContext = Impersonate();
        }

        try
        {
            // client is null here only in non-forms mode, where the connection is opened under the
            // impersonated identity.
            if (client == null)
            {
                client = new WorkflowManagementServer(Request.QueryString["hostservername"], uint.Parse(Request.QueryString["hostserverport"]));
                client.Open();
            }
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            // Impersonation is undone even if Open throws, so the source fetch below runs after it
            // has been reverted, over the connection already opened.
            if (impersonationContext != null)
                impersonationContext.Undo();
        }

        src = client.GetProcessSource(int.Parse(Request.QueryString["procid"]));
        client.Connection.Close();

        if (src != null)
        {
            string contentType = @"application/octet-stream";
            // For example, processfolder "Sales" and processname "Order" give the file name
            // "Sales.Order.exe".
            string downloadFile = Request.QueryString["processfolder"] + "." + Request.QueryString["processname"] + ".exe";

            Response.ContentType = contentType.ToString();

            Response.AddHeader("Content-Disposition", "attachment; filename=" + downloadFile);
            Response.OutputStream.Write(src, 0, src.Length);

        }
        else
        {
            // A null source gives a short script line instead of a file.
            Response.Write("window.close();");
        }
    }

    /// <summary>
    /// The cast succeeds only when the request's identity is a WindowsIdentity; any other identity
    /// throws InvalidCastException.
    /// </summary>
    private WindowsImpersonationContext Impersonate()
    {
        IIdentity id = HttpContext.Current.User.Identity;
        WindowsIdentity win = (WindowsIdentity)id;
        return win.Impersonate();
    }

}
