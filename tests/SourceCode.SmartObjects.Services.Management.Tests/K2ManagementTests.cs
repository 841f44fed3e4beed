/*
 * Checks the objects the management and workspace brokers describe, how a find-users filter
 * setting is read, and that UrlHelper can verify one endpoint twice when only one connection is
 * allowed. Broker calls aim at port 1 on the loopback address, where the connection is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.K2Management;
using SourceCode.SmartObjects.Services.K2Management.Hosting.Client;
using Xunit;

namespace SourceCode.SmartObjects.Services.Management.Tests
{
    public class K2ManagementTests
    {
        // A port on this machine where no host server listens.
        static readonly Dictionary<string, string> NoHostServer = new Dictionary<string, string> { { "Host Server", "127.0.0.1" }, { "Host Server Port", "1" } };

        /// <summary>
        /// Reports whether the described instance lists an object with the given name under
        /// serviceobject/objects.
        /// </summary>
        static bool Describes(BrokerHost host, string name)
        {
            return host.Instance.Element("serviceobject").Element("objects").Elements("object").Any(o => (string)o.Attribute("name") == name);
        }

        [Fact]
        public void ManagementBroker_DescribesItsServiceMethods_AndACallRunsUpToTheCallersRightsOnTheHostServer()
        {
            // NewGuid needs no input, yet Read still fails with refused, because the call checks
            // the caller's rights on the host server first.
            var host = new BrokerHost(typeof(K2ManagementBroker));
            host.Describe(NoHostServer);
            Assert.Contains(host.Object("NewGuid").Descendants("return").Elements("property"), p => (string)p.Attribute("name") == "Guid");
            Assert.True(Describes(host, "GetIssuers"));

            var rows = host.Execute("NewGuid", "Read", new Dictionary<string, string>(), "Guid");

            Assert.Null(rows);
            Assert.Contains("refused", host.Messages);
        }

        [Fact]
        public void WorkspaceBroker_DescribesOnlyTheMethodsMarkedForTheWorkspace()
        {
            // The same unreachable host server settings are enough here, because Describe must
            // succeed without reaching the server.
            var host = new BrokerHost(typeof(K2WorkspaceBroker));
            host.Describe(NoHostServer);

            Assert.True(Describes(host, "GetInstallType"));
            Assert.False(Describes(host, "NewGuid"));
        }

        [Fact]
        public void FindUserSettings_AFilterWithoutASizeEntry_ReadsAsNoLimit()
        {
            // The default filter holds only mode=all with no size entry, and Create must read that
            // as LimitSize false.
            var xml = XDocument.Parse("<serviceinstance><serviceconfig><settings><key name=\"FindUsersDefaultFilter\">mode=all</key></settings></serviceconfig></serviceinstance>");

            Assert.False(FindUserSettings.Create(xml).LimitSize);
        }

        [Fact]
        public void UrlHelper_ChecksTheSameEndpointTwice_OnASingleConnection()
        {
            // Binding port 0 takes a free port from the system. The listener is stopped at once so
            // HttpListener can claim that port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var uri = new Uri($"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/");
            port.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(uri.ToString());
                listener.Start();
                // The background loop answers every request with a two-byte body and then closes
                // the response, which lets the next request have the connection.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        context.Response.OutputStream.Write(new byte[] { 79, 75 }, 0, 2);
                        context.Response.Close();
                    }
                });
                // With a limit of one connection to this endpoint, the second VerifyEndpoint waits
                // on the first. The ten-second Wait turns a hang into a failed assertion.
                ServicePointManager.FindServicePoint(uri).ConnectionLimit = 1;
                var helper = new UrlHelper(null);

                // The second check waits for the connection the first one holds until its response is closed.
                Assert.True(Task.Run(() => { helper.VerifyEndpoint(uri); helper.VerifyEndpoint(uri); }).Wait(10000));
            }
        }
    }
}
