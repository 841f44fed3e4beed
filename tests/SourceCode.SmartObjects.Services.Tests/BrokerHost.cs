using System;
using System.Collections.Generic;
using System.Data;
using MappingType = SourceCode.SmartObjects.ServiceBroker.MappingType;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.SmartObjects.ServiceBroker;
using PropertyType = SourceCode.SmartObjects.Client.PropertyType;

// The brokers share the service broker's static caches and the process-wide security protocol.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.SmartObjects.Services.Tests
{
    /// <summary>
    /// Drives a service broker through the service broker (339) as the management server and the
    /// SmartObjects runtime do: configure and describe a service instance, then run one method of
    /// one of its objects in a broker package.
    /// </summary>
    static class BrokerHost
    {
        static readonly Guid InstanceGuid = new Guid("0b5e3c7a-2d41-4f6e-9a83-6c1d2e4f5a70");

        /// <summary>
        /// Loads the broker's configuration section, sets the given keys, lets the test change the
        /// rest of it, and returns the described service instance.
        /// </summary>
        public static XElement Describe(Type brokerType, IDictionary<string, string> keys, Action<XElement> configure = null)
        {
            var broker = new Broker(null, null, null);
            string file = brokerType.Assembly.Location, type = brokerType.FullName;
            var domain = Guid.NewGuid();
            XElement config;
            try
            {
                config = XElement.Parse(broker.LoadServiceInstanceConfig(domain, file, type));
            }
            finally
            {
                broker.UnloadDomain(domain);
            }
            foreach (var key in keys)
                config.Descendants("key").Single(k => (string)k.Attribute("name") == key.Key).Value = key.Value;
            configure?.Invoke(config);
            return XElement.Parse(broker.GetServiceInstanceSchemaDoc(file, type, config.ToString(), null, 0, InstanceGuid, "Instance", "Instance", "Test instance"));
        }

        public static XElement Object(XElement instance, string name)
        {
            return instance.Element("serviceobject").Element("objects").Elements("object").Single(o => (string)o.Attribute("name") == name);
        }

        /// <summary>
        /// Runs one method of a described object with the given property and parameter values. Every
        /// service property maps to a SmartObject property of its own name, so the result columns
        /// carry the service property names. The broker's result document is left in doc.
        /// </summary>
        public static SmartObjectResult Execute(Type brokerType, XElement instance, string objectName, string method, XmlDocument doc,
            IDictionary<string, string> properties, IDictionary<string, string> parameters = null, string filter = null)
        {
            var serviceObject = Object(instance, objectName);
            var bare = new XElement(instance);
            bare.Element("serviceobject").RemoveNodes();
            var execute = new ExecuteServiceObject(InstanceGuid, objectName, null);
            execute.CreateXml(bare.ToString(), serviceObject.ToString());

            var block = new ExecutionBlock(InstanceGuid, "Instance", "Service", objectName, method, null, null)
            {
                ExecutionBlockNo = "1",
                ServiceDefinitionAsString = execute.GetMethodXml(method),
                ServiceFilePath = brokerType.Assembly.Location,
                ServiceClassName = brokerType.FullName
            };
            var names = serviceObject.Element("properties").Elements("property").Select(p => (string)p.Attribute("name")).ToList();
            foreach (var name in names)
            {
                var property = new ExecutionBlockProperty(name, "System.String", PropertyType.Text);
                property.Mappings.Add(new Mapping { Type = MappingType.property, Name = name });
                block.Properties.Add(property);
            }
            foreach (var parameter in parameters ?? new Dictionary<string, string>())
            {
                var blockParameter = new ExecutionBlockParameter(parameter.Key, "System.String", PropertyType.Text);
                blockParameter.Mappings.Add(new Mapping { Type = MappingType.value, Value = parameter.Value });
                block.Parameters.Add(blockParameter);
            }

            var broker = new Broker(null, null, null);
            var package = new BrokerPackage(broker)
            {
                Name = objectName,
                ExecuteSmartObject = new ExecuteSmartObject(new XElement("smartobjectroot", new XAttribute("name", objectName), new XAttribute("guid", Guid.NewGuid()), new XAttribute("version", 1),
                    new XElement("properties", names.Select(n => new XElement("property", new XAttribute("name", n), new XAttribute("type", "text"))))).ToString())
            };
            package.Method.Name = method;
            package.Method.TransactionType = TransactionType.Stop;
            package.Method.Filter = filter;
            foreach (var property in properties)
                package.Properties.Add(new BrokerProperty { Name = property.Key, Value = property.Value });
            package.ExecutionBlocks.Add(block);

            doc.LoadXml("<brokerpackage><result successful=\"true\"><serviceinstances/></result></brokerpackage>");
            return broker.ExecutePackage(package, null, doc);
        }

        /// <summary>
        /// The messages the broker wrote for the service instance: the service's own, or those of
        /// the exception it threw.
        /// </summary>
        public static string Messages(XmlDocument doc)
        {
            return string.Join("\n", doc.SelectNodes("//serviceinstance//message").Cast<XmlNode>().Select(n => n.InnerText));
        }

        /// <summary>
        /// The rows the service returned, each by column name. A single read reaches the caller
        /// through the result's data reader; a list through the SQL the runtime builds over them.
        /// </summary>
        public static List<Dictionary<string, object>> Rows(SmartObjectResult result)
        {
            var table = result.SmartObjectServiceResults.Single().ResultTable;
            return table.Rows.Cast<DataRow>()
                .Select(row => table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c] is DBNull ? null : row[c]))
                .ToList();
        }
    }
}
