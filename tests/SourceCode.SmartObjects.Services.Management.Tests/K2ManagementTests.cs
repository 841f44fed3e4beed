using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.K2Management;
using Xunit;

namespace SourceCode.SmartObjects.Services.Management.Tests
{
    public class K2ManagementTests
    {
        // A port on this machine where no host server listens.
        static readonly Dictionary<string, string> NoHostServer = new Dictionary<string, string> { { "Host Server", "127.0.0.1" }, { "Host Server Port", "1" } };

        static bool Describes(BrokerHost host, string name)
        {
            return host.Instance.Element("serviceobject").Element("objects").Elements("object").Any(o => (string)o.Attribute("name") == name);
        }

        [Fact]
        public void ManagementBroker_DescribesItsServiceMethods_AndACallRunsUpToTheCallersRightsOnTheHostServer()
        {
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
            var host = new BrokerHost(typeof(K2WorkspaceBroker));
            host.Describe(NoHostServer);

            Assert.True(Describes(host, "GetInstallType"));
            Assert.False(Describes(host, "NewGuid"));
        }
    }
}
