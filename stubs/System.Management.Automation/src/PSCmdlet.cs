// Stand-in for PowerShell's command base class that knows how it was invoked and the host it runs in.
using System.Management.Automation.Host;

namespace System.Management.Automation
{
    public abstract class PSCmdlet : Cmdlet
    {
        public InvocationInfo MyInvocation { get; } = new InvocationInfo();

        public PSHost Host { get; } = new PSHost();

        public CommandInvocationIntrinsics InvokeCommand { get; } = new CommandInvocationIntrinsics();

        /// <summary>
        /// No provider drives are here: the session's location is the process's current directory,
        /// so a relative path is resolved against it.
        /// </summary>
        public string GetUnresolvedProviderPathFromPSPath(string path) => IO.Path.GetFullPath(path);
    }
}
