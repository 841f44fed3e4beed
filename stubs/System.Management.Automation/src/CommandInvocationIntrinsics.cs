// Stand-in for the calls a command makes back into PowerShell: running a script needs the engine, which
// these machines lack.
using System.Collections;
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public class CommandInvocationIntrinsics
    {
        public Collection<PSObject> InvokeScript(string script)
        {
            throw Engine.NotAvailable();
        }

        public Collection<PSObject> InvokeScript(bool useNewScope, ScriptBlock scriptBlock, IList input, params object[] args)
        {
            throw Engine.NotAvailable();
        }
    }
}
