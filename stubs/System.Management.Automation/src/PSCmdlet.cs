// Stand-in for PowerShell's command base class that knows how it was invoked.
namespace System.Management.Automation
{
    public abstract class PSCmdlet : Cmdlet
    {
        public InvocationInfo MyInvocation { get; } = new InvocationInfo();
    }
}
