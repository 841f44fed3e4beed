using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;

// Host engines share their log file: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.SmartObjects.Runtime.Tests
{
    /// <summary>
    /// A host server engine started from the hostedTypes of this test assembly's configuration.
    /// There is no host server database, so the licence check hosts no server by itself: Serve
    /// takes up where it would let a licensed server through, and creates the server, calls Init
    /// with the host's contexts and enrolls it, as the host's type loader does. Clients in this
    /// process reach the engine's socket service without the socket, as clients inside the host do.
    /// </summary>
    internal sealed class Host : IDisposable, IServerContext
    {
        public const string ClientServer = "SourceCode.SmartObjects.Runtime.SmartObjectClientServer";
        public const string ManagementServer = "SourceCode.SmartObjects.Runtime.SmartObjectManagementServer";

        public readonly HostServerEngine Engine = new HostServerEngine();

        public Host()
        {
            Engine.StartHostServer();
            HostServerContext.Current = this;
        }

        public IServerMarshaling Broker => Engine.GetServerMarshallingContext();

        public IHostableType Serve(string typeName)
        {
            var server = (IHostableType)Activator.CreateInstance(Engine.GetHostedType(typeName));
            server.Init(Engine.GetServiceMarshallingContext(), Engine.GetServerMarshallingContext());
            Engine.EnrollHostableTypeInstance(server);
            return server;
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return serviceType == typeof(IServerMarshalingService) ? Engine.GetHostedService("SourceCode.SocketService.AsyncSocketService") : null;
        }

        string IServerContext.NLBServerName => string.Empty;

        public void Dispose()
        {
            HostServerContext.Current = null;
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }
}
