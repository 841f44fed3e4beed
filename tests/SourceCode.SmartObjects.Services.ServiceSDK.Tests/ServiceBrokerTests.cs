/*
 * Shows the full life of a broker written by hand. GreetingBroker adds a configuration key,
 * describes one object with a Greet read method, and answers Execute from its input property and
 * the setting. The first test fills in the configuration section, describes the schema, and sets
 * an input value in the instance XML. It then executes that instance on a new broker and reads the
 * message from the result table. The second test checks that loading the same schema into two
 * brokers leaves each with its own properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Xunit;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Tests
{
    /// <summary>
    /// A small broker as a service author writes one: a configuration key, one object with a read
    /// method, and an Execute that answers from the input properties into the result table.
    /// </summary>
    public class GreetingBroker : ServiceAssemblyBase
    {
        public override string GetConfigSection()
        {
            // The key is added before the base call so that it appears in the returned section,
            // where the test sets its value.
            Service.ServiceConfiguration.Add("Greeting", true, "Hello");
            return base.GetConfigSection();
        }

        public override string DescribeSchema()
        {
            Service.Name = "GreetingService";
            Service.MetaData.DisplayName = "Greeting Service";

            var greeter = new ServiceObject("Greeter") { Active = true };
            greeter.MetaData.DisplayName = "Greeter";
            greeter.Properties.Create(new Property("Name", "System.String", SoType.Text, new MetaData("Name", "Who to greet")));
            greeter.Properties.Create(new Property("Message", "System.String", SoType.Memo, new MetaData("Message", "The greeting")));
            // Greet requires Name, takes it as its only input, has no parameters, and returns
            // Message.
            greeter.Methods.Create(new Method("Greet", MethodType.Read, new MetaData("Greet", "Greets someone"),
                new Validation(new RequiredProperties(new List<string> { "Name" })), new MethodParameters(),
                new InputProperties(new List<string> { "Name" }), new ReturnProperties(new List<string> { "Message" })));
            Service.ServiceObjects.Create(greeter);
            return base.DescribeSchema();
        }

        public override void Execute()
        {
            // There is only one object, so Execute takes it by index without looking at which
            // method was asked for.
            var greeter = Service.ServiceObjects[0];
            greeter.Properties.InitResultTable();
            // With Greeting set to Good day and Name set to World, Message becomes Good day,
            // World.
            greeter.Properties["Message"].Value = Service.ServiceConfiguration["Greeting"] + ", " + greeter.Properties["Name"].Value;
            greeter.Properties.BindPropertiesToResultTable();
        }

        public override void Extend()
        {
        }
    }

    public class ServiceBrokerTests
    {
        [Fact]
        public void Broker_DescribesItsSchemaAndExecutesAMethodIntoTheResultTable()
        {
            // The host asks a fresh broker for its configuration section, an administrator fills it in.
            var config = XElement.Parse(new GreetingBroker().GetConfigSection());
            // The key is found by its name attribute; its element text is the value DescribeSchema
            // later reads.
            config.Descendants("key").Single(k => (string)k.Attribute("name") == "Greeting").Value = "Good day";

            // A fresh broker describes with the filled section, and the Good day in the result
            // shows that the value travels in the instance.
            var schema = new GreetingBroker().DescribeSchema(config.ToString());
            var instance = XElement.Parse(schema);
            Assert.Equal("serviceinstance", instance.Name.LocalName);
            var greeter = instance.Element("serviceobject").Element("objects").Element("object");
            Assert.Equal("Greeter", (string)greeter.Attribute("name"));
            // Properties are listed in the order they were created.
            Assert.Equal(new[] { "Name", "Message" }, greeter.Element("properties").Elements("property").Select(p => (string)p.Attribute("name")));
            Assert.Equal("Greet", (string)greeter.Element("methods").Element("method").Attribute("name"));

            // The runtime hands the stored instance back with the input values set, then reads the package.
            greeter.Element("properties").Elements("property").First().SetElementValue("value", "World");
            // Execution runs on yet another broker, so everything it needs must come from the
            // instance string.
            var broker = new GreetingBroker();
            broker.InitializeServicePackage();
            broker.Execute(instance.ToString());

            Assert.True(broker.ServicePackage.IsSuccessful);
            var row = Assert.Single(broker.ServicePackage.ResultTable.Rows.Cast<System.Data.DataRow>());
            Assert.Equal("Good day, World", row["Message"]);
        }

        [Fact]
        public void ChangingTheLoadedPropertiesLeavesTheNextLoadOfTheSameSchemaIntact()
        {
            var schema = new FruitBroker().DescribeSchema("<serviceconfig/>");
            var first = new FruitBroker();
            first.Init(schema);
            // Removing Name from the first broker's loaded object must not reach the second
            // broker.
            first.Service.ServiceObjects[0].Properties.Remove("Name");

            // The second broker gets its copy of the same cached instance.
            var second = new FruitBroker();
            second.Init(schema);
            // Reading Stock by name shows the second broker's collection loaded from the schema.
            Assert.Equal("Stock", second.Service.ServiceObjects[0].Properties["Stock"].Name);
        }
    }
}
