/*
 * Checks that the management API, pointed at a loopback port with nothing listening, fails with a
 * socket error on Open and with a communication error on its first call.
 */
using System.Net;
using System.Net.Sockets;
using SourceCode.Hosting.Exceptions;
using Xunit;

namespace SourceCode.Workflow.Management.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void WithoutAHostServerTheManagementApiFailsToOpenAndAtItsFirstCall()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            uint port = (uint)((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener releases a port that nothing is listening on.
            listener.Stop();

            var server = new WorkflowManagementServer("127.0.0.1", port);
            Assert.ThrowsAny<SocketException>(() => server.Open());
            Assert.Throws<APICommunicationException>(() => server.GetUserStatus("K2:jdoe"));
        }
    }
}
