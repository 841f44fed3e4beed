// Stand-in for the output streams of a PowerShell run.
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public sealed class PSDataStreams
    {
        public Collection<ErrorRecord> Error { get; } = new Collection<ErrorRecord>();
    }
}
