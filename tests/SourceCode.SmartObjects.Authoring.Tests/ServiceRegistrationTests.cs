/*
 * Drives the registration path end to end: register a service type, register an instance of it,
 * read the instance back and turn its Employee object into a built SmartObjectDefinition. Server
 * answers the host calls from a dictionary keyed by a kind prefix plus the guid, so what one call
 * stores a later call returns. Meta, EmployeeObject and the two guids are shared with the
 * definition and management tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Clients.Tests;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using Xunit;

namespace SourceCode.SmartObjects.Authoring.Tests
{
    public class ServiceRegistrationTests
    {
        internal static readonly Guid TypeGuid = new Guid("1f0c6a52-8d2b-4a4e-9c1e-6a0d5b7e2f31");
        internal static readonly Guid InstanceGuid = new Guid("7c3e9b10-2a4d-4f6b-8e1c-3d5a7b9c0e12");

        /// <summary>
        /// Display name and description carry the same text, so metadata built here reads back
        /// identically in either field.
        /// </summary>
        internal static string Meta(string name) =>
            "<metadata><display><displayname>" + name + "</displayname><description>" + name + "</description></display></metadata>";

        /// <summary>
        /// The schema a broker describes for one Employee object: ID and Name, a read method that
        /// takes ID and a list method.
        /// </summary>
        internal static string EmployeeObject =>
            "<object name=\"Employee\" type=\"Employee\" version=\"1\">" + Meta("Employee") +
            "<properties><property name=\"ID\" type=\"System.Int32\" sotype=\"Number\">" + Meta("ID") + "</property>" +
            "<property name=\"Name\" type=\"System.String\" sotype=\"Text\">" + Meta("Name") + "</property></properties>" +
            "<methods><method name=\"Load\" type=\"read\">" + Meta("Load") +
            "<input><property name=\"ID\" /></input><return><property name=\"ID\" /><property name=\"Name\" /></return></method>" +
            "<method name=\"GetList\" type=\"list\">" + Meta("GetList") +
            "<input /><return><property name=\"ID\" /><property name=\"Name\" /></return></method></methods></object>";

        /// <summary>
        /// The test's SmartObject server: it keeps what is registered and hands it back, and
        /// describes the schema of the broker a service type names.
        /// </summary>
        internal static object Server(Dictionary<string, string> store, string method, object[] args)
        {
            // Each case reads fixed argument positions; for the schema request 0 and 1 are the
            // type's assembly and class (asserted below), 2 the config, 3 the guid, 4 the name and
            // 5 the display name.
            switch (method)
            {
                case "RegisterServiceType": store["type" + args[0]] = (string)args[1]; return null;
                // Reading a type or instance that was never registered throws KeyNotFoundException
                // from the dictionary indexer.
                case "GetServiceType": return store["type" + args[0]];
                case "GetServiceInstanceSchemaDoc":
                    // The config is embedded exactly as the client sent it in argument 2, ahead of
                    // the Employee schema.
                    return "<serviceinstance name=\"" + args[4] + "\" guid=\"" + args[3] + "\">" + Meta((string)args[5]) + args[2] +
                           "<serviceobject><objects>" + EmployeeObject + "</objects></serviceobject></serviceinstance>";
                case "RegisterServiceInstance": store["instance" + args[1]] = (string)args[0]; return null;
                case "GetServiceInstance": return store["instance" + args[0]];
            }
            // Any other method name throws with that name as its message, so an unexpected call
            // fails the test.
            throw new InvalidOperationException(method);
        }

        [Fact]
        public void RegisteredServiceInstanceBecomesASmartObjectDefinition()
        {
            var store = new Dictionary<string, string>();
            var services = FakeHostServer.Connect<ServiceManagementServer>((m, a) => Server(store, m, a), out FakeHostServer host);
            // The SmartObject management client shares the same host, so its GetServiceInstance
            // reaches the store the service client filled.
            var smartObjects = new SmartObjectManagementServer { Connection = host };

            Assert.True(services.RegisterServiceType(TypeGuid, "HR", "HR Service", "HR broker", "HR.Broker.dll", "HR.Broker.Service"));
            // With an empty password, the call list asserted below has no GetAuthentication step.
            Assert.True(services.RegisterServiceInstance(TypeGuid, InstanceGuid, "HRLive", "HR Live", "The live HR system",
                "<serviceconfig><serviceauthentication impersonate=\"false\" isrequired=\"false\"><username /><password /><extra /></serviceauthentication><settings /></serviceconfig>"));

            ServiceInstance instance = ServiceInstance.Create(smartObjects.GetServiceInstance(InstanceGuid));
            SmartObjectDefinition definition = SmartObjectDefinition.Create(instance.ServiceObjects["Employee"]);
            definition.Build();

            // Registering an instance first reads its type back and then asks for the schema
            // before storing it; the schema request's first two arguments come from the type's
            // assembly and class.
            Assert.Equal(new[] { "RegisterServiceType", "GetServiceType", "GetServiceInstanceSchemaDoc", "RegisterServiceInstance", "GetServiceInstance" },
                host.Calls.Select(c => c.Method));
            Assert.Equal(new object[] { "HR.Broker.dll", "HR.Broker.Service" }, host.Calls[2].Args.Take(2));
            Assert.Equal("HRLive", instance.Name);
            Assert.Equal(InstanceGuid, instance.Guid);
            Assert.Equal("Employee", definition.Name);
            Assert.False(definition.Inconsistent);
            Assert.Equal(new[] { "ID", "Name" }, definition.Properties.Cast<SmartPropertyDefinition>().Select(p => p.Name));
            Assert.Equal(new[] { "Load", "GetList" }, definition.Methods.Cast<SmartMethodDefinition>().Select(m => m.Name));
        }
    }
}
