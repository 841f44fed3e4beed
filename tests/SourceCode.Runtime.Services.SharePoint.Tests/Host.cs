using System;
using SourceCode.Hosting.Server.Runtime;

// Host engines share their log file: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Runtime.Services.SharePoint.Tests
{
    /// <summary>
    /// A host server started from the test configuration, with a caller's session on it.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public readonly HostServerEngine Engine = new HostServerEngine();

        public Host()
        {
            Engine.StartHostServer();
            var sessions = Engine.GetServerMarshallingContext().GetSessionManagerContext();
            sessions.CurrentSessionCookie = sessions.StartSession("tests");
        }

        public void Dispose()
        {
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }
}
