// Stand-in for a PowerShell runspace: opening one needs the engine, which these machines lack.
namespace System.Management.Automation.Runspaces
{
    public class Runspace : IDisposable
    {
        internal Runspace(RunspaceConfiguration configuration)
        {
            RunspaceConfiguration = configuration;
        }

        internal Runspace(WSManConnectionInfo connectionInfo)
        {
            ConnectionInfo = connectionInfo;
        }

        public RunspaceConfiguration RunspaceConfiguration { get; }

        public WSManConnectionInfo ConnectionInfo { get; }

        /// <summary>
        /// The runspace that commands of this thread run in when none is given.
        /// </summary>
        [ThreadStatic]
        public static Runspace DefaultRunspace;

        public void Open()
        {
            throw Engine.NotAvailable();
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline();
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
