using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SmartObjectServiceFunctions;
using Xunit;

namespace SourceCode.SmartObjects.Services.Management.Tests
{
    public class SmartObjectServiceFunctionsTests
    {
        [Fact]
        public void ServiceFunctions_DescribeTheirMethods_AndListingServiceInstancesRunsUpToTheHostServer()
        {
            var host = new BrokerHost(typeof(SmartObjectServiceFunctionsService));
            host.Describe(new Dictionary<string, string>());
            var methods = host.Object("SmartObjectServiceFunctions").Descendants("method").Select(m => (string)m.Attribute("name")).ToList();
            Assert.Contains("GetSmartObjectsForServiceFolders", methods);
            // The described instance points at the host server of this machine: aim it at a port
            // where none listens.
            host.Instance.Descendants("key").Single(k => (string)k.Attribute("name") == "ConnectionString").Value = "Host=127.0.0.1;Port=1;Integrated=True;IsPrimaryLogin=True;Authenticate=True";

            var rows = host.Execute("SmartObjectServiceFunctions", "GetServiceInstances", new Dictionary<string, string> { { "ServiceTypeName", "SQL Server Service" } }, "ServiceInstanceName");

            Assert.Null(rows);
            Assert.Contains("refused", host.Messages);
        }
    }
}
