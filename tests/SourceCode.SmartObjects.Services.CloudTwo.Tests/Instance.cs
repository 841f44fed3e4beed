/*
 * Builds a BrokerHost whose Instance is a described service instance. A Broker loads the default
 * instance configuration for the broker type in a fresh domain, the test's settings overwrite
 * matching keys, and the callback edits the service authentication element. The broker then
 * produces the instance schema from that edited configuration. The schema is written into
 * BrokerHost.Instance through reflection, and the host executes against it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.ServiceBroker;
using SourceCode.SmartObjects.Services.Management.Tests;

namespace SourceCode.SmartObjects.Services.CloudTwo.Tests
{
    /// <summary>
    /// Describes a broker as BrokerHost.Describe does, after the test has set the instance's
    /// service authentication (its user, password, OAuth token) besides its settings; the host
    /// then executes against that description.
    /// </summary>
    internal static class Instance
    {
        /// <summary>
        /// A fixed instance GUID, so every described instance has the same ID in every test.
        /// </summary>
        static readonly Guid InstanceGuid = new Guid("0b8f3c2e-6a1d-4f57-9e0a-3c5d7b9e1f24");

        public static BrokerHost Describe(Type brokerType, IDictionary<string, string> settings, Action<XElement> authenticate,
            IServiceMarshalling services = null, IServerMarshaling server = null)
        {
            var host = new BrokerHost(brokerType, services, server);
            var broker = new Broker(null, services, server);
            var domain = Guid.NewGuid();
            XElement config;
            // The domain is unloaded even when loading the configuration throws.
            try { config = XElement.Parse(broker.LoadServiceInstanceConfig(domain, brokerType.Assembly.Location, brokerType.FullName)); }
            finally { broker.UnloadDomain(domain); }
            // Keys the settings do not name keep their loaded values, and setting names that match
            // no key are ignored.
            foreach (var key in config.Descendants("key"))
                if (settings.TryGetValue((string)key.Attribute("name"), out var value))
                    key.Value = value;
            // authenticate may be null, which leaves the authentication element as loaded.
            authenticate?.Invoke(config.Element("serviceauthentication"));
            var instance = XElement.Parse(broker.GetServiceInstanceSchemaDoc(brokerType.Assembly.Location, brokerType.FullName, config.ToString(), null, 0, InstanceGuid, "Instance", "Instance", "Test instance"));
            // Instance is set through reflection, which works whatever the accessibility of its
            // setter.
            typeof(BrokerHost).GetProperty("Instance").SetValue(host, instance);
            return host;
        }
    }
}
