using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// The connect broker (231): describing a service instance reads the business entities of
    /// the service object model server it names, over remoting; here a listener on a free port
    /// stands for that server and closes each connection unanswered, so the describe stops at
    /// that call.
    /// </summary>
    public class ConnectServiceTests
    {
        [Fact]
        public void Describe_ReachesTheConfiguredServiceObjectModelServer_AndFailsWithoutIt()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            try
            {
                var accepted = server.AcceptTcpClientAsync().ContinueWith(client => client.Result.Close());
                string port = ((IPEndPoint)server.LocalEndpoint).Port.ToString();
                var failure = Assert.ThrowsAny<Exception>(() => BrokerHost.Describe(typeof(ConnectService.ConnectService),
                    new Dictionary<string, string> { ["server"] = "127.0.0.1", ["port"] = port }));
                Assert.True(accepted.Wait(TimeSpan.FromSeconds(10)), failure.ToString());
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
