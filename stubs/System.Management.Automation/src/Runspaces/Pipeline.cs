// Stand-in for a PowerShell pipeline: running it needs the engine, which these machines lack.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public class Pipeline
    {
        public CommandCollection Commands { get; } = new CommandCollection();

        public PipelineReader<object> Error { get; } = new PipelineReader<object>();

        public Collection<PSObject> Invoke()
        {
            throw Engine.NotAvailable();
        }
    }
}
