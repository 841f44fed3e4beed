/*
 * Drives the service broker from end to end against GreetingBroker, which lives in this test
 * assembly and is loaded by its file path and class name. The helpers follow one path: Describe
 * loads the config and describes the service instance, Definition and Block build execution blocks
 * from that description, Package wraps the blocks in a broker package, and ExecutePackage writes
 * messages into the document from ResultDocument. The remaining tests cover single parts of that
 * path: filters, cloning, paging SQL and block removal.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SourceCode.SmartObjects.ServiceBrokerStore;
using Xunit;
using PropertyType = SourceCode.SmartObjects.Client.PropertyType;

namespace SourceCode.SmartObjects.ServiceBroker.Tests
{
    public class BrokerTests
    {
        /// <summary>
        /// The broker loads its service type from this path, which is the test assembly itself.
        /// </summary>
        static readonly string BrokerFile = typeof(GreetingBroker).Assembly.Location;
        static readonly string BrokerClass = typeof(GreetingBroker).FullName;
        /// <summary>
        /// One fixed instance GUID is used by the schema, the blocks and the assertions, so they
        /// all refer to the same service instance.
        /// </summary>
        static readonly Guid InstanceGuid = new Guid("5a0c1d52-8f0e-4d0b-9a7e-2f3c4b5d6e7f");

        /// <summary>
        /// Configures and describes the broker as the management server does, and returns the
        /// described service instance.
        /// </summary>
        static XElement Describe(Broker broker)
        {
            // Each call uses a new domain, and the finally block unloads it even when loading the
            // config throws.
            var domain = Guid.NewGuid();
            XElement config;
            try
            {
                config = XElement.Parse(broker.LoadServiceInstanceConfig(domain, BrokerFile, BrokerClass));
            }
            finally
            {
                broker.UnloadDomain(domain);
            }
            // Single throws unless exactly one Greeting key exists. Setting it to "Good day"
            // replaces the broker's default "Hello", so greetings read "Good day, Ann".
            config.Descendants("key").Single(k => (string)k.Attribute("name") == "Greeting").Value = "Good day";
            return XElement.Parse(broker.GetServiceInstanceSchemaDoc(BrokerFile, BrokerClass, config.ToString(), null, 0, InstanceGuid, "Greetings", "Greetings", "Says hello"));
        }

        /// <summary>
        /// The definition one method executes with, put together as the broker's own
        /// ExecuteServiceObject does from the stored instance and object.
        /// </summary>
        static string Definition(XElement instance, string method)
        {
            // Only the first object in the description is used; GreetingBroker describes just one.
            var serviceObject = instance.Element("serviceobject").Element("objects").Element("object");
            // The copy has its serviceobject emptied, so the instance and the object reach
            // CreateXml as separate documents.
            var bare = new XElement(instance);
            bare.Element("serviceobject").RemoveNodes();
            var execute = new ExecuteServiceObject(InstanceGuid, "Greeter", null);
            execute.CreateXml(bare.ToString(), serviceObject.ToString());
            return execute.GetMethodXml(method);
        }

        static ExecutionBlock Block(XElement instance, string no, string method)
        {
            var block = new ExecutionBlock(InstanceGuid, "Greetings", "GreetingService", "Greeter", method, null, null)
            {
                ExecutionBlockNo = no,
                ServiceDefinitionAsString = Definition(instance, method),
                ServiceFilePath = BrokerFile,
                ServiceClassName = BrokerClass
            };
            // The service property Name takes the smart object's FirstName, and the returned
            // Message is written to its Greeting property.
            var name = new ExecutionBlockProperty("Name", "System.String", PropertyType.Text);
            name.Mappings.Add(new Mapping { Type = MappingType.property, Name = "FirstName" });
            var message = new ExecutionBlockProperty("Message", "System.String", PropertyType.Memo);
            message.Mappings.Add(new Mapping { Type = MappingType.property, Name = "Greeting" });
            block.Properties.Add(name);
            block.Properties.Add(message);
            return block;
        }

        static BrokerPackage Package(Broker broker, TransactionType transaction, params ExecutionBlock[] blocks)
        {
            // Each package gets a new smart object GUID. Its two properties match the two mappings
            // made in Block.
            var package = new BrokerPackage(broker)
            {
                Name = "Greeting",
                ExecuteSmartObject = new ExecuteSmartObject("<smartobjectroot name=\"Greeting\" guid=\"" + Guid.NewGuid() + "\" version=\"1\"><properties>" +
                    "<property name=\"FirstName\" type=\"text\"/><property name=\"Greeting\" type=\"memo\"/></properties></smartobjectroot>")
            };
            package.Method.Name = "Load";
            package.Method.TransactionType = transaction;
            package.Properties.Add(new BrokerProperty { Name = "FirstName", Value = "Ann" });
            // Blocks are added in argument order, and the transaction tests depend on that order.
            foreach (var block in blocks)
                package.ExecutionBlocks.Add(block);
            return package;
        }

        static XmlDocument ResultDocument()
        {
            var doc = new XmlDocument();
            // ExecutePackage writes its serviceinstance messages under result/serviceinstances in
            // this skeleton.
            doc.LoadXml("<brokerpackage><result successful=\"true\"><serviceinstances/></result></brokerpackage>");
            return doc;
        }

        [Fact]
        public void Broker_DescribesAServiceBrokerAndExecutesOneOfItsMethods()
        {
            // No store is given, so nothing here reads the database: the broker works only from
            // the package and the assembly.
            var broker = new Broker(null, null, null);
            var instance = Describe(broker);
            Assert.Equal(InstanceGuid.ToString(), (string)instance.Attribute("guid"));
            Assert.Equal("Says hello", (string)instance.Element("metadata").Element("display").Element("description"));
            Assert.Equal("Greeter", (string)instance.Element("serviceobject").Element("objects").Element("object").Attribute("name"));

            var result = broker.ExecutePackage(Package(broker, TransactionType.Stop, Block(instance, "1", "Greet")), null, ResultDocument());

            Assert.True(result.Status);
            using (var reader = result.GetDataReader())
            {
                Assert.True(reader.Read());
                // The value is the configured "Good day", then ", ", then the FirstName value
                // "Ann".
                Assert.Equal("Good day, Ann", reader["Greeting"]);
            }
        }

        [Fact]
        public void FailedBlock_ReportsTheServiceMessage_AndStopsTheRestOnlyWhenTheTransactionSaysStop()
        {
            var broker = new Broker(null, null, null);
            var instance = Describe(broker);

            var doc = ResultDocument();
            // Fail runs first. Under Stop, block 2 never runs, so the package returns no results
            // at all.
            var stopped = broker.ExecutePackage(Package(broker, TransactionType.Stop, Block(instance, "1", "Fail"), Block(instance, "2", "Greet")), null, doc);
            Assert.False(stopped.Status);
            Assert.Equal(0, stopped.SmartObjectServiceResults.Count);
            // The failure is reported as a message under the service instance named Greetings,
            // with the text the broker added.
            var message = (XmlElement)doc.SelectSingleNode("brokerpackage/result/serviceinstances/serviceinstance[@name='Greetings']/messages/message");
            Assert.Equal("Error", message.GetAttribute("severity"));
            Assert.Equal("No greeting for Ann", message.InnerText);

            // Under Continue, block 2 still runs after block 1 fails. The status stays false, and
            // the one result comes from block 2.
            var continued = broker.ExecutePackage(Package(broker, TransactionType.Continue, Block(instance, "1", "Fail"), Block(instance, "2", "Greet")), null, ResultDocument());
            Assert.False(continued.Status);
            Assert.Equal("2", continued.SmartObjectServiceResults.Single().ExecutionBlockNo);
        }

        [Fact]
        public void LoadingRefusesAMissingFileOrAClassThatIsNoServiceBroker_AndABlockReportsItAsAnException()
        {
            var broker = new Broker(null, null, null);
            // Assert.Throws needs the exact type Exception, so a derived exception type would fail
            // this check.
            var noFile = Assert.Throws<Exception>(() => broker.LoadServiceInstanceConfig(Guid.Empty, "", BrokerClass));
            Assert.Equal("The service type filepath has not been specified!", noFile.Message);
            // A class that exists in the file but is not a service broker is refused with its own
            // message.
            var notABroker = Assert.Throws<Exception>(() => broker.LoadServiceInstanceConfig(Guid.Empty, BrokerFile, typeof(BrokerTests).FullName));
            Assert.Equal("The service interface does exist or has not been defined!", notABroker.Message);

            var block = Block(Describe(broker), "1", "Greet");
            // The same bad class given through a block does not throw out of ExecutePackage. The
            // error goes into the exception messages of the result document, and the status is
            // false.
            block.ServiceClassName = typeof(BrokerTests).FullName;
            var doc = ResultDocument();
            Assert.False(broker.ExecutePackage(Package(broker, TransactionType.Stop, block), null, doc).Status);
            Assert.Equal(notABroker.Message, doc.SelectSingleNode("brokerpackage/result/serviceinstances/serviceinstance/exception/messages/message").InnerText);
        }

        [Fact]
        public void RefreshAndExtend_RunUpToTheStoreDatabase_AndExtendReportsTheFailureInItsResult()
        {
            // ThrowsAny accepts any DbException subtype. The test expects RefreshServiceInstance
            // to reach the store's database and fail there.
            var broker = new Broker(new Store(), null, null);
            Assert.ThrowsAny<DbException>(() => broker.RefreshServiceInstance(InstanceGuid));

            var package = new XmlDocument();
            package.LoadXml("<serviceinstance name=\"Greetings\" guid=\"" + InstanceGuid + "\"><serviceextend extendrequest=\"create\"><objects/></serviceextend></serviceinstance>");
            // Extend catches its failure and returns it as XML: successful is false, the instance
            // name is echoed, and an exception message is included.
            var result = XElement.Parse(broker.Extend(package)).Element("result");

            Assert.Equal("false", (string)result.Attribute("successful"));
            var instance = result.Element("serviceinstances").Element("serviceinstance");
            Assert.Equal("Greetings", (string)instance.Attribute("name"));
            Assert.NotEmpty((string)instance.Element("exception").Element("messages").Element("message"));
        }

        [Fact]
        public void Definition_IsReadPastAnEmptyFirstElement()
        {
            // The empty metadata element comes before properties, and the property list is still
            // read.
            var definition = new ExecuteSmartObject("<smartobjectroot name=\"Greeting\" guid=\"" + Guid.NewGuid() + "\" version=\"1\"><metadata/>" +
                "<properties><property name=\"FirstName\" type=\"text\"/></properties></smartobjectroot>");
            Assert.Equal("FirstName", definition.Properties.Single().Name);
        }

        [Fact]
        public void ServiceFilter_RenamesAPropertyThatTwoBlocksMapFromTheSameName()
        {
            // Both blocks map Name from FirstName. The filter names FirstName, and
            // GetServiceFilter must turn it into the service-side name Name, once, not once per
            // block.
            var package = Package(new Broker(null, null, null), TransactionType.Stop,
                new ExecutionBlock(InstanceGuid, "Greetings", "GreetingService", "Greeter", "Greet", null, null),
                new ExecutionBlock(InstanceGuid, "Greetings", "GreetingService", "Greeter", "Greet", null, null));
            foreach (var block in package.ExecutionBlocks)
            {
                var name = new ExecutionBlockProperty("Name", "System.String", PropertyType.Text);
                name.Mappings.Add(new Mapping { Type = MappingType.property, Name = "FirstName" });
                block.Properties.Add(name);
            }
            package.Method.Filter = "<filterexp><equals><left><propertyexp name=\"FirstName\"/></left><right><valueexp>Ann</valueexp></right></equals></filterexp>";

            Assert.Equal("Name", (string)XElement.Parse(package.GetServiceFilter()).Descendants("propertyexp").Single().Attribute("name"));
        }

        [Fact]
        public void InputTableClone_KeepsTheParameterMappingsOfItsBlocks()
        {
            var block = new ExecutionBlock(InstanceGuid, "Greetings", "GreetingService", "Greeter", "Greet", null, null);
            var salutation = new ExecutionBlockParameter("Salutation", "System.String", PropertyType.Text);
            salutation.Mappings.Add(new Mapping { Type = MappingType.parameter, Name = "Salutation" });
            block.Parameters.Add(salutation);

            // CloneForInputTable copies the blocks, and the parameter mappings must come along
            // with them.
            var clone = Package(new Broker(null, null, null), TransactionType.Continue, block).CloneForInputTable();

            Assert.Equal("Salutation", clone.ExecutionBlocks.Single().Parameters.Single().Mappings.Single().Name);
        }

        [Fact]
        public void MergedList_WithStartAndMaxRecords_SelectsThoseRows()
        {
            var broker = new Broker(null, null, null);
            // With 10 and 5 as start and maximum records, the query pages to rows 11 through 15:
            // RowNum > 10 and RowNum <= 10 + 5.
            var reader = new SmartObjectResultReader(null, Package(broker, TransactionType.Stop), 0, 0, 10, 5, null, broker);
            var select = new StringBuilder();

            // The temp table and the "[Name]" columns only need to be valid text. The test reads
            // the paging clause from the select builder.
            reader.BuildFilteredNonDirectExecutionQuery(select, new StringBuilder(), "[__TempTable01__]", new Dictionary<string, string>(), null, "[Name]", "[Name]");

            Assert.Contains("WHERE RowNum > 10", select.ToString());
            Assert.Contains("AND RowNum <= 15", select.ToString());
        }

        [Fact]
        public void RemovingBlocksByInstanceObjectAndMethod_RemovesAdjacentMatchesToo()
        {
            var blocks = new ExecutionBlockCollection();
            blocks.Add(new ExecutionBlock(InstanceGuid, "Greetings", "GreetingService", "Greeter", "Greet", null, null));
            blocks.Add(new ExecutionBlock(InstanceGuid, "Greetings", "GreetingService", "Greeter", "Greet", null, null));
            blocks.Add(new ExecutionBlock(InstanceGuid, "Greetings", "GreetingService", "Greeter", "Fail", null, null));

            // The casing differs from the stored names, so matching ignores case. Both adjacent
            // Greet blocks go, and true reports that something was removed.
            Assert.True(blocks.Remove(InstanceGuid, "GREETER", "greet"));
            Assert.Equal("Fail", blocks.Single().ServiceObjectMethod);
        }
    }
}
