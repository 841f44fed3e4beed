/*
 * Runs the deployment service broker in the BrokerHost harness with fake session and security
 * managers, each answering only the one call the broker makes and returning null to any other. The
 * broker first describes its service objects; then, with a real host and socket service running,
 * executing Session.Create connects to that host through the connection string the fakes supply.
 * The host runs no deployment server, so the call returns no rows and leaves a message on the
 * broker instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.Deployment;
using SourceCode.SmartObjects.Services.Management.Tests;
using SourceCode.SocketService;
using Xunit;

namespace SourceCode.Deployment.Tests
{
    /// <summary>
    /// The deployment service broker (part 174) as the SmartObjects service broker loads it: it
    /// describes its service objects, and its session methods open a deployment session through the
    /// host server the caller's session connects to.
    /// </summary>
    public class DeploymentServiceTests
    {
        [Fact]
        public void DescribesItsObjects_AndCreatingASessionReachesTheDeploymentServerThroughTheHost()
        {
            // The caller's session cookie gives the connection string of the host on this machine.
            var sessions = Fake<ISessionManager>.Create((name, args) => name == "get_CurrentSessionCookie" ? "cookie" : null);
            // The connection string is given only for the cookie the session manager returns.
            var security = Fake<ISecurityManager>.Create((name, args) => name == "GetSessionConnectionString" && (string)args[0] == "cookie"
                ? "Host=127.0.0.1;Port=5302;Integrated=True;IsPrimaryLogin=True;Authenticate=False" : null);
            // The broker finds the security manager through the service marshalling context and
            // the session manager through the server marshalling context.
            var broker = new BrokerHost(typeof(DeploymentService),
                Fake<IServiceMarshalling>.Create((name, args) => name == "GetSecurityManagerContext" ? security : null),
                Fake<IServerMarshaling>.Create((name, args) => name == "GetSessionManagerContext" ? sessions : null));

            // Describe runs with an empty settings dictionary, and every listed object type must
            // exist afterwards.
            broker.Describe(new Dictionary<string, string>());
            foreach (var type in new[] { "Session", "Variable", "Property", "ComplexType", "FileHandler", "Checklist", "Progress", "DeploymentResult", "ValidationResult" })
                Assert.NotNull(broker.Object(type));
            Assert.Contains(broker.Object("Session").Descendants("method"), m => (string)m.Attribute("name") == "Create");

            using (var host = new Host())
            {
                // The socket service is set up on the host's contexts and told the server is
                // running, so the host takes the connection Session.Create opens; finally unloads
                // it even when an assertion fails.
                var sockets = new AsyncSocketService();
                sockets.Init(host.Engine.GetServiceMarshallingContext(), host.Engine.GetServerMarshallingContext());
                sockets.SetSessionManager(host.Engine.GetSessionManagerContext());
                ((ISupportLoadBalancedEvents)sockets).OnServerRunning(new DeploymentManagementTests.Node());
                try
                {
                    // The last argument names the property to return.
                    var rows = broker.Execute("Session", "Create", new Dictionary<string, string> { { "Name", "Deploy Orders" } }, "Name");

                    Assert.Null(rows);
                    Assert.Contains("SourceCode.Deployment.Runtime.DeploymentServer is not hosted", broker.Messages);
                }
                finally
                {
                    sockets.Unload();
                }
            }
        }
    }
}
