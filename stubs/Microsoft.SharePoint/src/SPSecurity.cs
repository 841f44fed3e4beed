// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// Runs code under the application pool's identity; here the process already runs as itself.
    /// </summary>
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static bool CatchAccessDeniedException { get; set; }

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }
}
