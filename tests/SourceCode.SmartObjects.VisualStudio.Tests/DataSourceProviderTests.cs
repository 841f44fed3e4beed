using System;
using System.Net.Sockets;
using Microsoft.VisualStudio.Data;
using SourceCode.SmartObjects.VisualStudio.DataSourceProvider;
using Xunit;

namespace SourceCode.SmartObjects.VisualStudio.Tests
{
    /// <summary>
    /// The SmartObjects data source provider as Visual Studio's data tools drive it: through its
    /// registered object factory, the connection support's services and the specializer.
    /// </summary>
    public class DataSourceProviderTests
    {
        private static readonly SODataProviderObjectFactory Factory = new SODataProviderObjectFactory();

        private static DataConnectionProperties Properties(string server, int port, string smartObjects, string userId = @"DOMAIN\ann")
        {
            var properties = (DataConnectionProperties)Factory.CreateObject(typeof(DataConnectionProperties));
            properties["SecurityLabelName"] = "K2";
            properties["UserID"] = userId;
            properties["Server"] = server;
            properties["Port"] = port;
            properties["SmartObjects"] = smartObjects;
            return properties;
        }

        private static DataConnection Connection()
        {
            return new DataConnection((DataConnectionSupport)Factory.CreateObject(typeof(DataConnectionSupport)));
        }

        [Fact]
        public void ConnectionPropertiesMatchThisMachineUnderItsAliasesAndObjectsInAnyOrder()
        {
            DataConnectionProperties local = Properties(".", 5555, "Customer.Order");
            Assert.True(local.EquivalentTo(Properties(Environment.MachineName.ToLowerInvariant(), 5555, "Order.Customer")));
            Assert.True(Properties("(local)", 5555, "Customer.Order", @"domain\ANN").EquivalentTo(local));

            Assert.False(local.EquivalentTo(Properties(".", 5556, "Customer.Order")));
            Assert.False(local.EquivalentTo(Properties(".", 5555, "Customer")));
            Assert.False(local.EquivalentTo(Properties("otherhost", 5555, "Customer.Order")));
            Assert.False(local.EquivalentTo(Properties(".", 5555, "Customer.Order", @"DOMAIN\bob")));
        }

        [Fact]
        public void ConnectionTestFailsWhenNoServerListens()
        {
            Assert.Throws<SocketException>(() => Properties("127.0.0.1", 5997, string.Empty).Test());
        }

        [Fact]
        public void SpecializerMakesThisProvidersObjectsForAnyConnectionString()
        {
            var specializer = (DataSourceSpecializer)Factory.CreateObject(typeof(DataSourceSpecializer));
            Guid dataSource = specializer.DeriveDataSource("Server=x;Port=1");
            Assert.NotEqual(Guid.Empty, dataSource);
            Assert.IsAssignableFrom<DataConnectionProperties>(specializer.CreateObject(dataSource, typeof(DataConnectionProperties)));
            Assert.Null(specializer.CreateObject(Guid.NewGuid(), typeof(DataConnectionProperties)));
        }

        [Fact]
        public void SelectedObjectIdentifiersSplitIntoCatalogAndObjectAndFormatBack()
        {
            var converter = (DataObjectIdentifierConverter)Connection().GetService(typeof(DataObjectIdentifierConverter));

            object[] table = converter.ConvertToArray("Table", "so.Customer.GetList");
            Assert.Equal(new object[] { "so", null, "Customer.GetList" }, table);
            Assert.Equal("[Customer.GetList]", converter.ConvertToString("Table", table));

            Assert.Throws<NotSupportedException>(() => converter.ConvertToArray("Table", "Customer"));
            Assert.Throws<NotSupportedException>(() => converter.ConvertToArray("Synonym", "so.Customer"));
        }

        [Fact]
        public void PartialIdentifiersExpandIntoTheSmartObjectCatalog()
        {
            var resolver = (DataObjectIdentifierResolver)Connection().GetService(typeof(DataObjectIdentifierResolver));

            Assert.Equal(new object[] { "so", null, "Customer.GetList", "Name" },
                resolver.ExpandIdentifier("TableColumn", new object[] { "Customer.GetList", "Name" }));
            Assert.Throws<InvalidOperationException>(() => resolver.ExpandIdentifier("TableColumn", new object[] { "a", "b", "c", "d", "e" }));
            Assert.Equal(new object[] { "so", null, "Customer" }, resolver.ExpandIdentifier("Table", new object[] { "Customer" }));
        }

        [Fact]
        public void ParametersTakeOnlySmartObjectTypesAndParseTheirValuesByType()
        {
            var support = (DataConnectionSupport)Factory.CreateObject(typeof(DataConnectionSupport));
            DataCommand command = (DataCommand)new DataConnection(support).GetService(typeof(DataCommand));
            DataParameter parameter = command.CreateParameter();

            parameter.Type = "number";
            Assert.Equal("Number", parameter.Type);
            parameter.Parse("42");
            Assert.Equal(42, Convert.ToInt32(parameter.Value));

            Assert.Throws<ArgumentException>(() => parameter.Type = "Spreadsheet");
            Assert.Equal("Number", parameter.Type);
        }
    }
}
