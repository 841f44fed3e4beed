// Stand-in for the installer that registers a snap-in with the console; registering needs the console's host.
using System.Configuration.Install;

namespace Microsoft.ManagementConsole
{
    public class SnapInInstaller : Installer
    {
    }
}
