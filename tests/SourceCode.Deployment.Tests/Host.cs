using System;
using SourceCode.Hosting.Server.Runtime;

// Host engines share their log file and the port of the tests: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Deployment.Tests
{
    /// <summary>
    /// A host server started from the test configuration, with its socket service listening.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public readonly HostServerEngine Engine = new HostServerEngine();

        public Host()
        {
            Engine.StartHostServer();
        }

        public void Dispose()
        {
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }
}
