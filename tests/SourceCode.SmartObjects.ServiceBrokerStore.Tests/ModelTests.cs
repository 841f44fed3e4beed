/*
 * Tests the store model: building smart objects from the ordered result sets of a data reader,
 * reading definitions from XML, checksums, parsing the transaction attribute, CDATA values, and
 * cloning. Table builds typed result sets in memory, and Read deserializes any
 * IBaseXmlSerializable from a string, so neither test needs a database.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;
using Xunit;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Tests
{
    /// <summary>
    /// The store's model as it reads database rows and XML definitions.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// Rows must not be empty, because the column types come from rows[0]. A null first value
        /// gives a string column, and every row must have one value per column.
        /// </summary>
        private static DataTable Table(string columns, params object[][] rows)
        {
            // Each column takes the type of its value in the first row.
            var table = new DataTable();
            var names = columns.Split(',');
            for (int i = 0; i < names.Length; i++)
                table.Columns.Add(names[i], rows[0][i]?.GetType() ?? typeof(string));
            foreach (var row in rows)
                table.Rows.Add(row);
            return table;
        }

        private static T Read<T>(string xml) where T : IBaseXmlSerializable, new()
        {
            var value = new T();
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // MoveToContent puts the reader on the root element, so ReadXml starts at the
                // element it reads.
                reader.MoveToContent();
                value.ReadXml(reader);
            }
            return value;
        }

        [Fact]
        public void ReadSmartObjectsJoinsEachResultSetToItsParentByIdAndTheDefinitionReadsBackFromItsXml()
        {
            var orders = Guid.NewGuid();
            var instance = Guid.NewGuid();
            var sets = new DataSet();
            // Result sets come in this order: objects, properties, methods, method parameters,
            // execution blocks, mappings. Each one after the first refers to its parent by ID.
            sets.Tables.Add(Table("ID,Guid,Name,Version,DisplayName,TypesXML,DefaultMethodRead,DefaultMethodList,DefaultMethodReport",
                new object[] { 7, orders, "Orders", 2, "Orders", "<types><type name=\"User\"/></types>", "Load", "", "" },
                new object[] { 9, Guid.NewGuid(), "Lines", 1, "Lines", null, "", "", "" }));
            // The property rows are not in object order. ID 9 gives Line to Lines, and ID 7 gives
            // Id to Orders.
            sets.Tables.Add(Table("SmartObjectID,Name,Type", new object[] { 9, "Line", "Number" }, new object[] { 7, "Id", "Autonumber" }));
            sets.Tables.Add(Table("ID,SmartObjectID,Name,Type,Transaction", new object[] { 3, 7, "Load", "Read", "Rollback" }));
            // The text "true" in Required is read as RequiredType.Required.
            sets.Tables.Add(Table("SmartObjectMethodID,Name,Type,Required", new object[] { 3, "Id", "Autonumber", "true" }));
            // Block 5 belongs to method 3, and the mapping row below belongs to block 5.
            sets.Tables.Add(Table("ID,SmartObjectMethodID,ExecutionBlockNumber,ServiceInstanceGuid,ServiceObjectName,MethodName", new object[] { 5, 3, 1, instance, "Order", "Get" }));
            sets.Tables.Add(Table("SmartObjectMethodExecutionBlockID,ServiceObjectElementType,ServiceObjectElementName,MappingType,SmartObjectElementName",
                new object[] { 5, "Property", "OrderId", "Property", "Id" }));

            // CreateDataReader returns the tables as consecutive result sets, in the order they
            // were added.
            var smartObjects = Store.ReadSmartObjects(sets.CreateDataReader()).ToList();

            var read = smartObjects.Single(i => i.Name == "Orders");
            Assert.Equal(new[] { "Id" }, read.Properties.Select(i => i.Name));
            Assert.Equal(new[] { "Line" }, smartObjects.Single(i => i.Name == "Lines").Properties.Select(i => i.Name));
            var method = read.Methods.Single();
            Assert.Equal(RequiredType.Required, method.Parameters.Single().Required);
            Assert.Equal(instance, method.ExecutionBlocks.Single().ServiceInstanceGuid);
            Assert.Equal("OrderId", method.ExecutionBlocks.Single().Mappings.Single().ServiceObjectElementName);

            var reread = Read<SmartObject>(read.ToXml());
            // Writing to XML and reading back must give an equal object with the same checksum.
            Assert.Equal(read, reread);
            Assert.Equal(read.GetCheckSum(), reread.GetCheckSum());
        }

        [Fact]
        public void AMethodTransactionIsAnEnumNameOrAnAtomicFlagAndOtherTextKeepsTheDefault()
        {
            // "true" maps to Rollback and "false" to Continue. An enum name such as "stop" is
            // taken as written, and any other text leaves the default, which is Continue.
            Func<string, TransactionType> transaction = value => Read<SmartObjectMethod>("<method name=\"M\" type=\"read\" transaction=\"" + value + "\"/>").Transaction;

            Assert.Equal(TransactionType.Stop, transaction("stop"));
            Assert.Equal(TransactionType.Rollback, transaction("true"));
            Assert.Equal(TransactionType.Continue, transaction("false"));
            Assert.Equal(TransactionType.Continue, transaction("sometimes"));
        }

        [Fact]
        public void AServiceTypeChecksumFollowsItsDefaultServiceAuthentications()
        {
            Func<string, ServiceType> serviceType = defaults => Read<ServiceType>(
                "<servicetype name=\"Sql\" guid=\"" + Guid.Empty + "\"><config><defaults><serviceauthentications>" + defaults + "</serviceauthentications></defaults></config></servicetype>");

            var impersonate = serviceType("<serviceauthentication impersonate=\"true\"/>");
            // The same defaults give the same checksum, and flipping impersonate changes it.
            Assert.Equal(impersonate.GetCheckSum(), serviceType("<serviceauthentication impersonate=\"true\"/>").GetCheckSum());
            Assert.NotEqual(impersonate.GetCheckSum(), serviceType("<serviceauthentication impersonate=\"false\"/>").GetCheckSum());
        }

        [Fact]
        public void ServiceKeysAndSettingsReadAValueGivenAsCData()
        {
            // The values contain < and &, which are valid only inside CDATA. The read runs on a
            // task, so a read that never finishes fails after 10 seconds instead of stopping the
            // test run.
            var read = Task.Run(() => new[] { Read<ServiceKey>("<key name=\"k\"><![CDATA[a<b]]></key>").Value, Read<SettingKey>("<setting name=\"s\"><![CDATA[c&d]]></setting>").Value });

            Assert.True(read.Wait(TimeSpan.FromSeconds(10)), "reading a CDATA value does not end");
            Assert.Equal(new[] { "a<b", "c&d" }, read.Result);
        }

        [Fact]
        public void AValueSetOnACloneOfADirectSmartObjectLeavesTheOriginalAlone()
        {
            var original = new DirectSmartObject();
            original.Load(Read<SmartObject>("<smartobject name=\"Orders\"><methods><method name=\"List\" type=\"list\"><parameters><parameter name=\"Status\" type=\"text\"/></parameters></method></methods></smartobject>"));

            var copy = (DirectSmartObject)original.Clone();
            // The value is set on the copy's parameter only. The original's parameter must stay
            // null, which shows that Clone does not share parameter objects.
            copy.ListMethods["List"].Parameters["Status"].Value = "Open";

            Assert.Equal("Open", copy.ListMethods["List"].Parameters["Status"].Value);
            Assert.Null(original.ListMethods["List"].Parameters["Status"].Value);
        }
    }
}
