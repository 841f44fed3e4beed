using System;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SocketService;
using Xunit;

namespace SourceCode.Deployment.Tests
{
    /// <summary>
    /// The deployment management API as a client uses it: a connection to the host server's socket
    /// service, then session calls to the deployment server, which the host answers as it hosts no
    /// deployment server (it waits for parts 205 and 260). There is no host server database, so the
    /// host never reports that it runs: the test does, for the socket service.
    /// </summary>
    public class DeploymentManagementTests
    {
        internal class Node : ILoadBalancedServer
        {
            public bool IsRunning { get { return true; } }
            public DateTime LastUpdate { get { return DateTime.Now; } }
            public ushort Port { get { return 5302; } }
            public int ServerId { get { return 0; } }
            public string ServerName { get { return Environment.MachineName; } }
        }

        [Fact]
        public void CreatingASessionCallsTheDeploymentServerThroughTheHost()
        {
            using (var host = new Host())
            {
                var sockets = new AsyncSocketService();
                sockets.Init(host.Engine.GetServiceMarshallingContext(), host.Engine.GetServerMarshallingContext());
                sockets.SetSessionManager(host.Engine.GetSessionManagerContext());
                ((ISupportLoadBalancedEvents)sockets).OnServerRunning(new Node());
                try
                {
                    using (var manager = new PackageDeploymentManager())
                    {
                        Assert.True(manager.CreateConnection().Open("Host=127.0.0.1;Port=5302;Integrated=True;IsPrimaryLogin=True;Authenticate=False"));

                        var refused = Assert.Throws<SCException>(() => manager.CreateSession("Deploy Orders"));
                        Assert.Equal("SourceCode.Deployment.Runtime.DeploymentServer is not hosted (TypeNotFound).", refused.Message);
                        Assert.False(manager.Ping());
                    }
                }
                finally
                {
                    sockets.Unload();
                }
            }
        }
    }
}
