// Stand-in for the PowerShell pipeline object: running it needs the engine, which these machines lack.
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        PowerShell()
        {
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public Runspace Runspace { get; set; }

        public PSCommand Commands { get; set; } = new PSCommand();

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public Collection<PSObject> Invoke()
        {
            throw Engine.NotAvailable();
        }

        public void Dispose()
        {
        }
    }
}
