// Stand-in for Windows PowerShell's engine: these machines have none, so any attempt to run a command fails here.
namespace System.Management.Automation
{
    static class Engine
    {
        internal static PlatformNotSupportedException NotAvailable()
        {
            return new PlatformNotSupportedException("Windows PowerShell is not available on this machine.");
        }
    }
}
