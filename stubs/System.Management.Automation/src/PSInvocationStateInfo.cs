// Stand-in for the state of a PowerShell run and the reason it ended.
namespace System.Management.Automation
{
    public sealed class PSInvocationStateInfo
    {
        internal PSInvocationStateInfo(PSInvocationState state, Exception reason)
        {
            State = state;
            Reason = reason;
        }

        public PSInvocationState State { get; }

        public Exception Reason { get; }
    }
}
