/*
 * Sets up the shared workflow server for every test class in the "Workflow server" collection,
 * once. Fakes dispatch on member names and answer with the port, the execution folder, an admin
 * credential, an empty licence table and a logger. The socket service is started and told the
 * server is running before the server's Init runs. An Init that throws is kept in InitError rather
 * than failing the fixture. Dispose unloads the server first and then the sockets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Licensing;
using SourceCode.Logging;
using SourceCode.SocketService;
using Xunit;

namespace SourceCode.KO.Tests
{
    /// <summary>
    /// The workflow server as the host loads it: its hosted type created by name and Init called
    /// with the host's contexts (fakes here), beside the host's socket service listening on a free
    /// loopback port. K2Server.setup is read from the test folder, the databases from App.config;
    /// no SQL Server answers, so Init stops at the workflow database and InitError holds why.
    /// </summary>
    public sealed class WorkflowServerFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run in order, so Port is chosen before the configuration fake below
        /// returns it.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly AsyncSocketService Sockets = new AsyncSocketService();
        /// <summary>
        /// The type is loaded by name and throws if it is missing, so a missing assembly fails the
        /// fixture at once.
        /// </summary>
        public readonly IHostableServer Server = (IHostableServer)Activator.CreateInstance(Type.GetType("K2Server, SourceCode.KO", true));
        public readonly Exception InitError;

        public WorkflowServerFixture()
        {
            var logger = new Logger("none");
            var configuration = Fake<IConfigurationManager>.Create((name, args) =>
                name == "get_Port" ? (object)Port : name == "get_AssemblyExecutionPath" ? AppDomain.CurrentDomain.BaseDirectory : null);
            var credential = Fake<ICredential>.Create((name, args) => name == "get_FullyQualifiedName" ? new FQName("K2:SERVER\\Admin") : null);
            // GetFullyQualifiedName builds an FQName from one argument or from two, matching the
            // arity of the call.
            var security = Fake<ISecurityManager>.Create((name, args) =>
                name == "GetSessionPrimaryCredentials" ? credential : name == "GetDefaultServerSession" ? "server-session"
                : name == "GetFullyQualifiedName" ? (args.Length == 1 ? new FQName((string)args[0]) : new FQName((string)args[0], (string)args[1])) : (object)null);
            var licences = Fake<ILicenseManager>.Create((name, args) => name == "GetLicenses" ? new Dictionary<string, K2License>() : null);
            var loadBalancing = Fake<ILoadBalancedServerManager>.Create();
            var services = Fake<IServiceMarshalling>.Create((name, args) =>
            {
                switch (name)
                {
                    // The logger is found by its type name as a string or by the ILogger type,
                    // since either may be asked for.
                    case "GetHostedService": return "SourceCode.Logging.Logger".Equals(args[0]) || typeof(ILogger).Equals(args[0]) ? logger : null;
                    case "GetConfigurationManagerContext": return configuration;
                    case "GetSecurityManagerContext": return security;
                    case "GetLicenseManagerContext": return licences;
                    case "GetLoadBalancedServerManagerContext": return loadBalancing;
                    default: return null;
                }
            });
            var server = Fake<IServerMarshaling>.Create();

            Sockets.Init(services, server);
            Sockets.SetSessionManager(Fake<ISessionManager>.Create());
            ((ISupportLoadBalancedEvents)Sockets).OnServerRunning(Fake<ILoadBalancedServer>.Create());
            try
            {
                Server.Init(services, server);
            }
            catch (Exception e)
            {
                InitError = e;
            }
        }

        /// <summary>
        /// Binds port 0 so the system picks a free port, then releases it for the socket service to
        /// use.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Unload();
            Sockets.Unload();
        }
    }

    /// <summary>
    /// Tests marked [Collection("Workflow server")] share one WorkflowServerFixture and run one
    /// after another.
    /// </summary>
    [CollectionDefinition("Workflow server")]
    public class WorkflowServerCollection : ICollectionFixture<WorkflowServerFixture>
    {
    }
}
