using System;
using System.Data.Common;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Interfaces;
using Xunit;

namespace SourceCode.SmartObjects.Runtime.Tests
{
    /// <summary>
    /// The SmartObject client and management servers as the host server has them: enrolled by type
    /// name from the hostedTypes of the configuration, then hosted as the type loader hosts a
    /// licensed server. Without the host server database a client's session is not authenticated,
    /// and without the SmartObject database the servers run up to their first query.
    /// </summary>
    public class HostingTests
    {
        [Fact]
        public void ClientReachesTheClientServerThroughTheHostAndTheServerRunsUpToItsDatabase()
        {
            using (var host = new Host())
            {
                host.Serve(Host.ClientServer);

                var client = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
                client.CreateConnection();
                client.Connection.Open("Host=localhost;Port=1;Authenticate=False");
                var refused = Assert.Throws<AuthenticationException>(() => client.GetSmartObject("Employee"));
                Assert.Equal(AuthExceptionCode.AuthenticationRequired, refused.ExceptionCode);
                Assert.Contains(Host.ClientServer + ".GetSmartObject", refused.Message);

                var error = Assert.ThrowsAny<Exception>(() => host.Broker.SingletonMarshal(Host.ClientServer, "GetSmartObject", new object[] { "Employee", SmartObjectVersion.Latest }));
                Assert.IsAssignableFrom<DbException>(error.GetBaseException());

                // The other hosted servers query SmartObjects through the service it hosts.
                var service = (ISmartObjectService)host.Engine.GetHostedService(typeof(ISmartObjectService));
                var queryError = Assert.ThrowsAny<Exception>(() => service.ExecuteSQLQueryReader("SELECT * FROM [Employee]", new DacParameterCollection(), false, null));
                Assert.IsAssignableFrom<DbException>(queryError.GetBaseException());
            }
        }

        [Fact]
        public void ManagementServerIsHostedAndRunsUpToItsDatabase()
        {
            using (var host = new Host())
            {
                host.Serve(Host.ManagementServer);

                var events = (IEventService)host.Engine.GetHostedService(typeof(IEventService));
                Assert.True(events.IsEventRegistered(Host.ManagementServer, "DeploySmartObjects") && events.IsEventRegistered(Host.ManagementServer, "DeleteSmartObject"));

                var error = Assert.ThrowsAny<Exception>(() => host.Broker.SingletonMarshal(Host.ManagementServer, "GetSmartObjectInfo", new object[] { Guid.NewGuid() }));
                Assert.IsAssignableFrom<DbException>(error.GetBaseException());
            }
        }
    }
}
