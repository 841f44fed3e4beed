/*
 * Starts a real host server engine and socket service in-process, then calls the hosted-server
 * helper against them over a local connection. The helper's call to the host's management service
 * is expected to fail with an SCException that names that service. Setup runs in a fixed order:
 * start the engine, Init the sockets with the engine's marshalling contexts, set the session
 * manager, then announce the running server. Teardown unloads the sockets before stopping the
 * engine, and the engine is disposed last.
 */
using System;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.SocketService;
using HostedServer = SourceCode.Workflow.Common.HostedServers.Common;
using Xunit;

// The host engine keeps its log file beside the tests: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Workflow.Common.Tests
{
    /// <summary>
    /// The hosted-server helpers against a host server started from the test configuration, with
    /// its socket service listening on port 5297.
    /// </summary>
    public class HostedServerTests
    {
        /// <summary>
        /// Describes a running server on this machine at port 5297, the same port the connection
        /// string below targets.
        /// </summary>
        private class Node : ILoadBalancedServer
        {
            public bool IsRunning { get { return true; } }
            public DateTime LastUpdate { get { return DateTime.Now; } }
            public ushort Port { get { return 5297; } }
            public int ServerId { get { return 0; } }
            public string ServerName { get { return Environment.MachineName; } }
        }

        [Fact]
        public void TheHostedServerCheckAsksTheHostsManagementServiceWhichIsLicensedAndSoNotHostedHere()
        {
            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                var sockets = new AsyncSocketService();
                try
                {
                    sockets.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                    // The session manager is set only after Init, and the running-server
                    // notification comes last, once the service has its contexts.
                    sockets.SetSessionManager(engine.GetSessionManagerContext());
                    ((ISupportLoadBalancedEvents)sockets).OnServerRunning(new Node());

                    // The connection string points at the loopback address and the same port, and
                    // Authenticate=False is appended to it.
                    string connectionString = HostedServer.GetConnectionString("127.0.0.1", 5297);
                    // Record.Exception captures the failure so that its type and its message can
                    // be checked separately.
                    var refused = Record.Exception(() => HostedServer.CheckIfServerHosted(connectionString + ";Authenticate=False", HostedServer.HostedServer.CategoryServer));
                    Assert.IsType<SCException>(refused);
                    Assert.Contains("SourceCode.Hosting.Servers.Management", refused.Message);
                }
                finally
                {
                    // The socket service is unloaded before the engine stops, and both steps run
                    // even when an assertion fails.
                    sockets.Unload();
                    engine.StopHostServer();
                }
            }
        }
    }
}
