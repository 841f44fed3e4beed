using System.Net;
using System.Security.Principal;

// Stand-in (see the project file): how the viewer signs in to the report server.
namespace Microsoft.Reporting.WebForms
{
    public interface IReportServerCredentials
    {
        WindowsIdentity ImpersonationUser { get; }

        ICredentials NetworkCredentials { get; }

        bool GetFormsCredentials(out Cookie authCookie, out string userName, out string password, out string authority);
    }
}
