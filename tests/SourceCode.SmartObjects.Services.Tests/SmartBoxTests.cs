using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.ServiceBroker;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SmartBox;
using Xunit;

namespace SourceCode.SmartObjects.Services.Tests
{
    /// <summary>
    /// The SmartBox broker (360), which keeps its objects' definitions and data in SQL Server. No
    /// SQL Server runs here, so its jobs run up to the first call to the database.
    /// </summary>
    public class SmartBoxTests
    {
        // Nothing listens on port 1 of this machine.
        const string Unreachable = "Data Source=127.0.0.1,1;Initial Catalog=K2;User ID=sa;Password=none;Connect Timeout=2";

        /// <summary>
        /// The service broker loads the broker's configuration section by type name; describing
        /// the instance then loads every stored object definition from the database.
        /// </summary>
        [Fact]
        public void Describe_LoadsTheStoredObjectDefinitionsFromTheDatabase()
        {
            var broker = new Broker(null, null, null);
            var domain = Guid.NewGuid();
            XElement config;
            try
            {
                config = XElement.Parse(broker.LoadServiceInstanceConfig(domain, typeof(SBService).Assembly.Location, typeof(SBService).FullName));
            }
            finally
            {
                broker.UnloadDomain(domain);
            }
            config.Descendants("key").Single(k => (string)k.Attribute("name") == "sqlconnection").Value = Unreachable;

            var service = new SBService();
            service.InitializeServicePackage();
            Assert.Equal(string.Empty, service.DescribeSchema(config.ToString()));

            Assert.False(service.ServicePackage.IsSuccessful);
            var message = service.ServicePackage.ServiceMessages.Cast<ServiceMessage>().Single().Message;
            Assert.StartsWith("Could not connect to the database.", message);
        }
    }
}
