// Stand-in for running a web host as a Windows service: without a service control manager to hand it to, the host runs
// until it is stopped, as a console run does.
namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public static class WebHostWindowsServiceExtensions
    {
        public static void RunAsService(this IWebHost host)
        {
            host.Run();
        }
    }
}
