// Stand-in for the arguments of a PowerShell run's InvocationStateChanged event.
namespace System.Management.Automation
{
    public sealed class PSInvocationStateChangedEventArgs : EventArgs
    {
        internal PSInvocationStateChangedEventArgs(PSInvocationStateInfo info)
        {
            InvocationStateInfo = info;
        }

        public PSInvocationStateInfo InvocationStateInfo { get; }
    }
}
