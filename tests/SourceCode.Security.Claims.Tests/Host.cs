using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;

// Host engines share their log file: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Security.Claims.Tests
{
    /// <summary>
    /// A host server started from the test configuration, which names the claims servers as hosted
    /// types; no licence loads without the database, so the host leaves them unhosted. Serve takes
    /// up where the licence check would have let a type through, as the host's type loader does.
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
            var type = new T();
            type.Init(Engine.GetServiceMarshallingContext(), Engine.GetServerMarshallingContext());
            Engine.EnrollHostableTypeInstance(type);
            return type;
        }

        public void Dispose()
        {
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }
}
