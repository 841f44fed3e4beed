/*
 * Runs a service broker class in process through the ServiceBroker Broker. Describe must come
 * first: it loads the broker's configuration keys in a temporary domain, fills in the test's
 * settings by key name, and stores the instance schema in Instance. Execute builds an execution
 * block and a broker package for one object method from that schema and runs it. It keeps the
 * result document in Result and turns the data reader into rows, and Messages reads the message
 * nodes from Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.ServiceBroker;
using PropertyType = SourceCode.SmartObjects.Client.PropertyType;

namespace SourceCode.SmartObjects.Services.Management.Tests
{
    /// <summary>
    /// Loads a service broker through the service broker's Broker as the SmartObjects runtime
    /// does: reads its configuration section, describes its schema from the configuration the test
    /// gives, and executes one method of one object with the given inputs.
    /// </summary>
    internal sealed class BrokerHost
    {
        /// <summary>
        /// One fixed id, so the schema from Describe and the blocks built by Execute name the same
        /// service instance.
        /// </summary>
        static readonly Guid InstanceGuid = new Guid("0b8f3c2e-6a1d-4f57-9e0a-3c5d7b9e1f24");

        readonly Broker _broker;
        /// <summary>
        /// The assembly path and the full type name are how Broker finds the class to load.
        /// </summary>
        readonly string _file;
        readonly string _class;
        /// <summary>
        /// Null until Describe runs, so Object and Execute need Describe first.
        /// </summary>
        public XElement Instance { get; private set; }
        /// <summary>
        /// Null until Execute runs, so reading Messages before that throws.
        /// </summary>
        public XmlDocument Result { get; private set; }

        public BrokerHost(Type brokerType, IServiceMarshalling services = null, IServerMarshaling server = null)
        {
            _broker = new Broker(null, services, server);
            _file = brokerType.Assembly.Location;
            _class = brokerType.FullName;
        }

        public XElement Describe(IDictionary<string, string> settings)
        {
            // A fresh domain id for each load. The finally unloads it even if loading throws.
            var domain = Guid.NewGuid();
            XElement config;
            try
            {
                config = XElement.Parse(_broker.LoadServiceInstanceConfig(domain, _file, _class));
            }
            finally
            {
                _broker.UnloadDomain(domain);
            }
            // A key with no matching setting keeps its configured value, and a setting with no
            // matching key is ignored.
            foreach (var key in config.Descendants("key"))
            {
                string value;
                if (settings.TryGetValue((string)key.Attribute("name"), out value))
                    key.Value = value;
            }
            Instance = XElement.Parse(_broker.GetServiceInstanceSchemaDoc(_file, _class, config.ToString(), null, 0, InstanceGuid, "Instance", "Instance", "Test instance"));
            return Instance;
        }

        public XElement Object(string name)
        {
            // Single throws if the object is missing or listed twice.
            return Instance.Element("serviceobject").Element("objects").Elements("object").Single(o => (string)o.Attribute("name") == name);
        }

        /// <summary>
        /// Executes the method and returns the rows it gave, or null when it failed (Result then
        /// holds the messages).
        /// </summary>
        public List<Dictionary<string, object>> Execute(string objectName, string method, IDictionary<string, string> inputs, params string[] returns)
        {
            var serviceObject = Object(objectName);
            // A copy of the schema with serviceobject emptied, passed together with the one
            // object's XML.
            var bare = new XElement(Instance);
            bare.Element("serviceobject").RemoveNodes();
            var execute = new ExecuteServiceObject(InstanceGuid, objectName, null);
            execute.CreateXml(bare.ToString(), serviceObject.ToString());

            // Falls back to "Service" when the serviceobject element or its name attribute is
            // missing.
            var block = new ExecutionBlock(InstanceGuid, "Instance", (string)Instance.Element("serviceobject")?.Attribute("name") ?? "Service", objectName, method, null, null)
            {
                ExecutionBlockNo = "1",
                ServiceDefinitionAsString = execute.GetMethodXml(method),
                ServiceFilePath = _file,
                ServiceClassName = _class
            };
            // Each input and return becomes a text property mapped to itself, and Distinct keeps a
            // name once. For example, inputs {Subject} with returns {Id, Subject} give [Subject,
            // Id].
            var names = inputs.Keys.Concat(returns).Distinct().ToList();
            foreach (var name in names)
            {
                var property = new ExecutionBlockProperty(name, "System.String", PropertyType.Text);
                property.Mappings.Add(new Mapping { Type = MappingType.property, Name = name });
                block.Properties.Add(property);
            }
            // An input is also the value of the method parameter of its name, if the method has one.
            foreach (var name in inputs.Keys)
            {
                var parameter = new ExecutionBlockParameter(name, "System.String", PropertyType.Text);
                parameter.Mappings.Add(new Mapping { Type = MappingType.property, Name = name });
                block.Parameters.Add(parameter);
            }
            var package = new BrokerPackage(_broker)
            {
                Name = objectName,
                ExecuteSmartObject = new ExecuteSmartObject("<smartobjectroot name=\"" + objectName + "\" guid=\"" + Guid.NewGuid() + "\" version=\"1\"><properties>" +
                    string.Concat(names.Select(n => "<property name=\"" + n + "\" type=\"text\"/>")) + "</properties></smartobjectroot>")
            };
            package.Method.Name = method;
            package.Method.TransactionType = TransactionType.Stop;
            // Only inputs get values; returns are just declared as properties.
            foreach (var input in inputs)
                package.Properties.Add(new BrokerProperty { Name = input.Key, Value = input.Value });
            package.ExecutionBlocks.Add(block);

            Result = new XmlDocument();
            // The document is seeded with a successful result element, and the broker writes its
            // messages into it.
            Result.LoadXml("<brokerpackage><result successful=\"true\"><serviceinstances/></result></brokerpackage>");
            var result = _broker.ExecutePackage(package, null, Result);
            // Null means failure, so a success with no data still returns an empty list below.
            if (!result.Status)
                return null;
            var rows = new List<Dictionary<string, object>>();
            using (var reader = result.GetDataReader())
            {
                // A null reader leaves the list empty.
                while (reader != null && reader.Read())
                    rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
            }
            return rows;
        }

        /// <summary>
        /// The messages a failed execution reported.
        /// </summary>
        public string Messages
        {
            // Joins every message node at any depth with newlines; the result is an empty string
            // when there are none.
            get { return string.Join("\n", Result.SelectNodes("//message").Cast<XmlNode>().Select(m => m.InnerText)); }
        }
    }
}
