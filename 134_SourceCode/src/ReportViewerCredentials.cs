/*
 * Gives the ReportViewer control the current request's Windows identity to impersonate when
 * calling the report server. It declines forms credentials by returning false, and supplies no
 * network credentials.
 */
using System.Net;
using System.Security.Principal;
using System.Web;
using Microsoft.Reporting.WebForms;

public class ReportViewerCredentials : IReportServerCredentials
{
    public bool GetFormsCredentials(out Cookie authCookie, out string user, out string password, out string authority)
    {
        authCookie = null;
        user = null;
        password = null;
        authority = null;
        return false;
    }

    public WindowsIdentity ImpersonationUser
    {
        get
        {
            IIdentity identity = HttpContext.Current.User.Identity;
            // The cast throws InvalidCastException when the request identity is not a
            // WindowsIdentity.
            return (WindowsIdentity)identity;
        }
    }

    public ICredentials NetworkCredentials
    {
        get
        {
            return null;
        }
    }
}
