using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;

// Host engines share their log file: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Workflow.Runtime.Management.Tests
{
    /// <summary>
    /// A host server started from the test configuration; there being no host server database, its
    /// licensed servers are not hosted. Serve takes up where the licence check would have let a
    /// server through: it creates the server, calls Init with the host's contexts and enrolls it,
    /// as the host's type loader does.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public readonly HostServerEngine Engine = new HostServerEngine();

        public Host()
        {
            Engine.StartHostServer();
        }

        public IServerMarshaling Broker => Engine.GetServerMarshallingContext();

        public T Serve<T>() where T : IHostableType, new()
        {
            var server = new T();
            server.Init(Engine.GetServiceMarshallingContext(), Engine.GetServerMarshallingContext());
            Engine.EnrollHostableTypeInstance(server);
            return server;
        }

        public void Dispose()
        {
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }
}
