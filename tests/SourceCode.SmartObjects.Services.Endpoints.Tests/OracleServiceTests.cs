/*
 * Runs OracleService's describe on a worker task with a connection string aimed at a TCP listener
 * on a free loopback port, then accepts the one connection it makes. Closing that socket at once
 * ends the database attempt, and the describe must still return, with no objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SourceCode.SmartObjects.Services.Oracle;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// The Oracle service (046): no Oracle server runs here, so its describe runs up to the
    /// database call, which a listener on 127.0.0.1 sees arrive.
    /// </summary>
    public class OracleServiceTests
    {
        [Fact]
        public void TheOracleService_DescribesByConnectingToTheConfiguredDataSource()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
            // the connection string.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var describe = Task.Run(() => BrokerHost.Describe(typeof(OracleService), new Dictionary<string, string>
                {
                    ["Connection String"] = "Data Source=127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/SALES;User Id=sales;Password=secret",
                    ["Owner List"] = "SALES"
                }));
                var connection = listener.AcceptSocketAsync();
                // Waits at most 20 seconds, so the test fails instead of hanging if no connection
                // arrives.
                Assert.True(connection.Wait(TimeSpan.FromSeconds(20)));
                connection.Result.Close();
                // describe.Result blocks until the describe returns after the connection was
                // closed.
                Assert.Empty(describe.Result.Element("serviceobject").Element("objects").Elements());
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
