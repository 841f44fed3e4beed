// Stand-in for the helper that runs a script in a runspace: running needs the engine, which these machines lack.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public class RunspaceInvoke
    {
        public RunspaceInvoke(Runspace runspace)
        {
        }

        public Collection<PSObject> Invoke(string script)
        {
            throw Engine.NotAvailable();
        }
    }
}
