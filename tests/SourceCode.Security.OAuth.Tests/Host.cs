using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Logging;
using SourceCode.Security.OAuth.Service;

// Host engines share their log file: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Security.OAuth.Tests
{
    /// <summary>
    /// A host server started from the test configuration, which hosts the OAuth extensions as it
    /// starts; the OAuth service's Init needs the host server database, so the host leaves it out.
    /// HostService enrolls it as the host does once Init has passed, over the in-memory data layer
    /// and with the delegate that Init would build; Serve takes up where the licence check would
    /// have let a server through, as the host's type loader does.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public readonly HostServerEngine Engine = new HostServerEngine();
        public readonly MemoryDataLayer Data = new MemoryDataLayer();

        public Host()
        {
            Engine.StartHostServer();
        }

        public ISecurityManager Security => Engine.GetSecurityManagerContext();

        public IServerMarshaling Broker => Engine.GetServerMarshallingContext();

        internal OAuthServiceLegacy Delegate;

        internal void HostService()
        {
            Delegate = new OAuthServiceLegacy(Security, Data, (ILogger)Engine.GetHostedService(typeof(ILogger)));
            Engine.EnrollHostableTypeInstance(new OAuthService(Data, Delegate));
        }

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
