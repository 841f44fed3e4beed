using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.SocketService;

namespace SourceCode.WebDesigner.Services.Tests
{
    /// <summary>
    /// A host server started from the test configuration, with its socket service listening on the
    /// port the web designer's connection class uses when no web site sets one.
    /// </summary>
    public sealed class Host : IDisposable
    {
        private class Node : ILoadBalancedServer
        {
            public bool IsRunning { get { return true; } }
            public DateTime LastUpdate { get { return DateTime.Now; } }
            public ushort Port { get { return 5555; } }
            public int ServerId { get { return 0; } }
            public string ServerName { get { return Environment.MachineName; } }
        }

        public readonly HostServerEngine Engine = new HostServerEngine();
        private readonly AsyncSocketService _sockets = new AsyncSocketService();

        public Host()
        {
            Engine.StartHostServer();
            _sockets.Init(Engine.GetServiceMarshallingContext(), Engine.GetServerMarshallingContext());
            _sockets.SetSessionManager(Engine.GetSessionManagerContext());
            ((ISupportLoadBalancedEvents)_sockets).OnServerRunning(new Node());
        }

        public void Dispose()
        {
            _sockets.Unload();
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }
}
