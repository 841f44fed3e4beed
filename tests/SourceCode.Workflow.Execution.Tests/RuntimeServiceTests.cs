using System;
using System.Net;
using System.Net.Sockets;
using SourceCode.Workflow.RuntimeServices;
using Xunit;

namespace SourceCode.Workflow.Execution.Tests
{
    /// <summary>
    /// The client event web service: a worklist item comes in as XML and is actioned on the
    /// workflow server its connection string names; here no server listens there.
    /// </summary>
    public class RuntimeServiceTests
    {
        private const string Item = "<K2Worklist><SerialNumber>7_12</SerialNumber><Platform>ASP</Platform>"
            + "<Actions><K2Action><Name>Approve</Name><Execute>true</Execute></K2Action></Actions></K2Worklist>";

        [Fact]
        public void AClientEventIsActionedOnTheWorkflowServerItNames()
        {
            using (var service = new ClientEventService())
            {
                string server = "Integrated=False;IsPrimaryLogin=True;Authenticate=True;Host=127.0.0.1;Port=" + ClosedPort() + ";UserID=DOMAIN\\jane;Password=p";

                Assert.False(service.ActionWorkListItem(server, string.Empty, Item));
                Assert.Equal(string.Empty, service.GetWorkListItem(server, string.Empty, Item));
                Assert.Throws<InvalidOperationException>(() => service.ActionWorkListItem(server, string.Empty, "<Worklist/>"));
            }
        }

        private static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
