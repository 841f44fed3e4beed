/*
 * Exercises the management clients against a host whose answers come from a delegate: the
 * SmartObject listing, the encryption of an instance password, the handling of server failures and
 * the name rules of the method collection. Registered layers a per-test answer over the shared
 * Server and registers the HR service type up front, because registering an instance reads that
 * type back. Password pulls the password element out of a service config so a test can inspect
 * what actually left the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Clients.Tests;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using Xunit;
using static SourceCode.SmartObjects.Authoring.Tests.ServiceRegistrationTests;

namespace SourceCode.SmartObjects.Authoring.Tests
{
    public class ManagementRulesTests
    {
        private const string Config =
            "<serviceconfig><serviceauthentication impersonate=\"false\"><username>hr</username><password>secret</password><extra /></serviceauthentication><settings /></serviceconfig>";

        private static ServiceManagementServer Registered(Func<string, object[], object> server, out FakeHostServer host)
        {
            var store = new Dictionary<string, string>();
            // A per-test delegate that returns null falls through to Server, so each test answers
            // only the calls it cares about; an exception it throws reaches the client instead.
            var services = FakeHostServer.Connect<ServiceManagementServer>((m, a) => server(m, a) ?? Server(store, m, a), out host);
            services.RegisterServiceType(TypeGuid, "HR", "HR Service", "HR broker", "HR.Broker.dll", "HR.Broker.Service");
            return services;
        }

        private static string Password(string xml) =>
            new XPathDocument(new System.IO.StringReader(xml)).CreateNavigator().SelectSingleNode("//serviceauthentication/password").Value;

        [Fact]
        public void TheSmartObjectListLeavesOutSystemObjectsAndReadsTypesAsAsked()
        {
            const string list = "<smartobjects>" +
                "<smartobject name=\"Employee\" guid=\"8a0c6a52-8d2b-4a4e-9c1e-6a0d5b7e2f31\">" + "<metadata><display><displayname>Employee</displayname></display></metadata>" +
                "<types><type name=\"user\" /></types><methods><method name=\"Load\" type=\"read\" /></methods></smartobject>" +
                "<smartobject name=\"UMUser\" guid=\"9b0c6a52-8d2b-4a4e-9c1e-6a0d5b7e2f31\"><types><type name=\"system\" /></types></smartobject></smartobjects>";
            var smartObjects = FakeHostServer.Connect<SmartObjectManagementServer>((m, a) => m == "GetSmartObjects" ? list : null, out _);

            SmartObjectExplorer all = smartObjects.GetSmartObjects();
            // Without arguments the list keeps every entry, so UMUser is at index 1 and its system
            // type is parsed into SmartObjectInfoType.System.
            Assert.Equal(new[] { SmartObjectInfoType.System }, all.SmartObjects[1].Types);

            // With IncludeMetadata and both flags false, UMUser is dropped and the display name is
            // read, while the method element in the XML is not read, leaving Methods empty.
            SmartObjectExplorer withoutSystem = smartObjects.GetSmartObjects(new[] { SmartObjectInfoType.IncludeMetadata }, false, false);
            SmartObjectInfo employee = Assert.Single(withoutSystem.SmartObjects.Cast<SmartObjectInfo>());
            Assert.Equal("Employee", employee.Metadata.DisplayName);
            Assert.Equal(new[] { SmartObjectInfoType.User }, employee.Types);
            Assert.Equal(0, employee.Methods.Count);

            Assert.Equal("UMUser", Assert.Single(smartObjects.GetSmartObjects(new[] { SmartObjectInfoType.System }, true, true).SmartObjects.Cast<SmartObjectInfo>()).Name);
        }

        [Fact]
        public void InstancePasswordTravelsEncryptedWithTheServersKey()
        {
            // The public half of the key is handed out through GetAuthentication as XML together
            // with its size, and only this test holds the private half needed to decrypt.
            using (var key = new RSACryptoServiceProvider(1024))
            {
                var services = Registered((m, a) => m == "GetAuthentication"
                    ? FakeHostServer.Answer(ax => { ax.AddString(key.ToXmlString(false)); ax.AddInt32(1024); }) : null, out FakeHostServer host);

                services.RegisterServiceInstance(TypeGuid, InstanceGuid, "HRLive", "HR Live", "The live HR system", Config);

                FakeHostServer.Call schema = host.Calls.Find(c => c.Method == "GetServiceInstanceSchemaDoc");
                FakeHostServer.Call register = host.Calls.Find(c => c.Method == "RegisterServiceInstance");
                // The password is encrypted both in the schema request (argument 2) and in the
                // registration (argument 0); each is base64 RSA with PKCS#1 v1.5 padding, since
                // Decrypt is called with OAEP off.
                foreach (string sent in new[] { (string)schema.Args[2], (string)register.Args[0] })
                    Assert.Equal("secret", Encoding.UTF8.GetString(key.Decrypt(Convert.FromBase64String(Password(sent)), false)));
            }
        }

        [Fact]
        public void ServerValidationMessagesPassThroughAndOtherFailuresAreWrapped()
        {
            var services = Registered((m, a) => m == "GetServiceInstanceSchemaDoc" ? "VALIDATION: the host name is required" : null, out _);
            // A server answer starting with VALIDATION: surfaces as the exception message
            // unchanged. Blanking the password leaves nothing to encrypt, so no GetAuthentication
            // request is made, which Server would refuse.
            var e = Assert.Throws<Exception>(() => services.RegisterServiceInstance(TypeGuid, InstanceGuid, "HRLive", "HR Live", "", Config.Replace("secret", "")));
            Assert.Equal("VALIDATION: the host name is required", e.Message);

            // Here the schema request throws, and the client rewraps it as a plain Exception whose
            // message keeps the original text after a fixed prefix.
            services = Registered((m, a) => m == "GetServiceInstanceSchemaDoc" ? throw new InvalidOperationException("broker not found") : null, out _);
            e = Assert.Throws<Exception>(() => services.RegisterServiceInstance(TypeGuid, InstanceGuid, "HRLive", "HR Live", "", Config.Replace("secret", "")));
            Assert.StartsWith("Problem accessing management service. Error:", e.Message);
            Assert.Contains("broker not found", e.Message);
        }

        [Fact]
        public void MethodNamesAreUniqueWithoutRegardToCase()
        {
            // A second GetMethods call adds to the same collection rather than replacing it, which
            // is what makes LOAD collide with Load below.
            var methods = new SmartMethodInfoCollection(null);
            methods.GetMethods(new XPathDocument(new System.IO.StringReader("<methods><method name=\"Load\" /><method name=\"GetList\" /></methods>")).CreateNavigator().SelectSingleNode("methods"));

            // Lookup ignores case, an absent name throws KeyNotFoundException rather than
            // returning null, and ToXml writes the methods in the order they were read.
            Assert.Equal("GetList", methods["getlist"].Name);
            Assert.Throws<KeyNotFoundException>(() => methods["Save"]);
            Assert.Equal("<methods><method name=\"Load\" /><method name=\"GetList\" /></methods>", methods.ToXml());

            var e = Assert.Throws<Exception>(() => methods.GetMethods(
                new XPathDocument(new System.IO.StringReader("<methods><method name=\"LOAD\" /></methods>")).CreateNavigator().SelectSingleNode("methods")));
            Assert.Contains("'LOAD'", e.Message);
        }
    }
}
