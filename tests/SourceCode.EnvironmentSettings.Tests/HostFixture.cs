using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;

// One host server engine serves all the tests.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.EnvironmentSettings.Tests
{
    /// <summary>
    /// The host server engine, started from the hostedTypes of this test assembly's configuration
    /// file as the host server starts. There is no host server database, so the engine hosts no
    /// server by itself: the environment settings server is hosted as the type loader hosts a
    /// licensed server once the database is open. Clients in this process reach the engine's
    /// socket service without the socket, as clients inside the host do.
    /// </summary>
    public sealed class HostFixture : IDisposable, IServerContext
    {
        public const string ServerName = "SourceCode.EnvironmentSettings.Runtime.EnvironmentSettingsHostableServer";

        public readonly HostServerEngine Engine = new HostServerEngine();

        public HostFixture()
        {
            Engine.StartHostServer();
            var server = (IHostableType)Activator.CreateInstance(Engine.GetHostedType(ServerName));
            server.Init(Engine.GetServiceMarshallingContext(), Engine.GetServerMarshallingContext());
            Engine.EnrollHostableTypeInstance(server);
            HostServerContext.Current = this;
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return serviceType == typeof(IServerMarshalingService) ? Engine.GetHostedService("SourceCode.SocketService.AsyncSocketService") : null;
        }

        string IServerContext.NLBServerName
        {
            get { return string.Empty; }
        }

        public void Dispose()
        {
            HostServerContext.Current = null;
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }
}
