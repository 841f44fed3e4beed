/*
 * Round-trips described schemas through Init and ToXml and checks how a failing method is
 * reported. CatalogBroker adds a type mapping, a service account name and a folder on top of
 * FruitBroker's object, and GrowerBroker adds an association with one property mapping. Each round
 * trip describes a schema, loads it into a new broker, and checks the loaded values. ToXml must
 * then return the schema string unchanged. OutageBroker's only method throws a wrapped exception,
 * and the package must hold one error message listing every message in the chain.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Xunit;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Tests
{
    public class SchemaSerializationTests
    {
        /// <summary>A broker whose schema carries folders, credentials and a type-mapping setting.</summary>
        class CatalogBroker : FruitBroker
        {
            public override string DescribeSchema()
            {
                // The mapping is read both ways: int gives Number, and Text gives back the list of
                // names added for it, here varchar2.
                var mappings = new TypeMappings();
                mappings.Add(typeof(int), SoType.Number);
                mappings.Add("varchar2", SoType.Text);
                Service.ServiceConfiguration.Add("TypeMapping", mappings);
                Service.ServiceConfiguration.ServiceAuthentication.UserName = "svc-catalog";
                // Create returns the new folder, and Add puts the Fruit object's name in it.
                Service.ServiceFolders.Create("Produce").Add("Fruit");
                // The base FruitBroker then adds the service name and the Fruit object and
                // describes the whole schema.
                return base.DescribeSchema();
            }
        }

        [ServiceObject("Outage", "Outage", "A backend that fails")]
        public class Outage
        {
            [Method("Read", MethodType.Read, "Read", "Always fails", new string[0], new string[0], new string[0])]
            public Outage Read()
            {
                // The outer exception wraps a timeout, so the report must walk the inner
                // exceptions.
                throw new InvalidOperationException("outer", new TimeoutException("backend timed out"));
            }
        }

        class OutageBroker : ServiceAssemblyBase
        {
            public override string DescribeSchema()
            {
                Service.ServiceObjects.Create(new ServiceObject(typeof(Outage)));
                return base.DescribeSchema();
            }

            public override void Extend()
            {
            }
        }

        [Fact]
        public void DescribedSchema_LoadsBackIntoTheBrokerUnchanged()
        {
            var schema = new CatalogBroker().DescribeSchema("<serviceconfig/>");
            // The folder appears as servicefolder/folders/folder, carrying its name.
            Assert.Equal("Produce", (string)XElement.Parse(schema).Element("servicefolder").Element("folders").Element("folder").Attribute("name"));

            var broker = new CatalogBroker();
            // Init on a fresh broker loads Service from the schema string.
            broker.Init(schema);

            var folder = broker.Service.ServiceFolders.Single();
            Assert.Equal(1, folder.Count);
            Assert.Equal("Fruit", folder[0]);
            Assert.Equal("svc-catalog", broker.Service.ServiceConfiguration.ServiceAuthentication.UserName);
            // The TypeMapping setting must load back as a TypeMappings object, not as text.
            var mappings = Assert.IsType<TypeMappings>(broker.Service.ServiceConfiguration["TypeMapping"]);
            Assert.Equal(SoType.Number, mappings[typeof(int)]);
            Assert.Equal(new[] { "varchar2" }, mappings[SoType.Text]);
            // Serializing back must give exactly the described string.
            Assert.Equal(schema, broker.ToXml());
        }

        /// <summary>A broker whose object carries an association with one property mapping and no metadata.</summary>
        class GrowerBroker : ServiceAssemblyBase
        {
            public override string DescribeSchema()
            {
                var fruit = new ServiceObject(typeof(Fruit));
                // The association names an object, Farm, that the schema does not describe; only
                // its mapping data is checked.
                var grower = new Association { Name = "Grower", ServiceObjectName = "Farm" };
                grower.AssociatedProperties.Add(new AssociatedProperty { AssociatedPropertyName = "Name", MapToPropertyName = "FarmName" });
                fruit.Associations.Add(grower);
                Service.ServiceObjects.Create(fruit);
                return base.DescribeSchema();
            }

            public override void Extend()
            {
            }
        }

        [Fact]
        public void DescribedAssociations_LoadBackWithTheirPropertyMappings()
        {
            var schema = new GrowerBroker().DescribeSchema("<serviceconfig/>");

            var broker = new GrowerBroker();
            broker.Init(schema);

            var grower = Assert.Single(broker.Service.ServiceObjects.Single().Associations);
            var mapping = Assert.Single(grower.AssociatedProperties);
            Assert.Equal("Name", mapping.AssociatedPropertyName);
            Assert.Equal("FarmName", mapping.MapToPropertyName);
            Assert.Equal(schema, broker.ToXml());
        }

        [Fact]
        public void FailedExecution_IsReportedInThePackageWithEveryExceptionMessage()
        {
            var broker = new OutageBroker();
            broker.InitializeServicePackage();
            // Execute gets the described instance as is; with one object and one method there is
            // nothing else to choose.
            broker.Execute(new OutageBroker().DescribeSchema("<serviceconfig/>"));

            Assert.False(broker.ServicePackage.IsSuccessful);
            var message = Assert.Single(broker.ServicePackage.ServiceMessages);
            // The failure surfaces as one Error message rather than an exception from Execute.
            // Splitting on the platform newline and skipping the first line leaves each message
            // indented by two spaces, plus an empty string after the trailing newline.
            Assert.Equal(MessageSeverity.Error, message.MessageSeverity);
            // One line for the invocation wrapper, then each inner exception indented.
            Assert.Equal(new[] { "  outer", "  backend timed out", "" }, message.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Skip(1));
        }
    }
}
