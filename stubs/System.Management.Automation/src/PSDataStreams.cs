// Stand-in for the output streams of a PowerShell run.
namespace System.Management.Automation
{
    public sealed class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();

        public PSDataCollection<WarningRecord> Warning { get; } = new PSDataCollection<WarningRecord>();
    }
}
