using System;
using System.Collections.Generic;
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
            var services = FakeHostServer.Connect<ServiceManagementServer>((m, a) => server(m, a) ?? Server(store, m, a), out host);
            services.RegisterServiceType(TypeGuid, "HR", "HR Service", "HR broker", "HR.Broker.dll", "HR.Broker.Service");
            return services;
        }

        private static string Password(string xml) =>
            new XPathDocument(new System.IO.StringReader(xml)).CreateNavigator().SelectSingleNode("//serviceauthentication/password").Value;

        [Fact]
        public void InstancePasswordTravelsEncryptedWithTheServersKey()
        {
            using (var key = new RSACryptoServiceProvider(1024))
            {
                var services = Registered((m, a) => m == "GetAuthentication"
                    ? FakeHostServer.Answer(ax => { ax.AddString(key.ToXmlString(false)); ax.AddInt32(1024); }) : null, out FakeHostServer host);

                services.RegisterServiceInstance(TypeGuid, InstanceGuid, "HRLive", "HR Live", "The live HR system", Config);

                FakeHostServer.Call schema = host.Calls.Find(c => c.Method == "GetServiceInstanceSchemaDoc");
                FakeHostServer.Call register = host.Calls.Find(c => c.Method == "RegisterServiceInstance");
                foreach (string sent in new[] { (string)schema.Args[2], (string)register.Args[0] })
                    Assert.Equal("secret", Encoding.UTF8.GetString(key.Decrypt(Convert.FromBase64String(Password(sent)), false)));
            }
        }

        [Fact]
        public void ServerValidationMessagesPassThroughAndOtherFailuresAreWrapped()
        {
            var services = Registered((m, a) => m == "GetServiceInstanceSchemaDoc" ? "VALIDATION: the host name is required" : null, out _);
            var e = Assert.Throws<Exception>(() => services.RegisterServiceInstance(TypeGuid, InstanceGuid, "HRLive", "HR Live", "", Config.Replace("secret", "")));
            Assert.Equal("VALIDATION: the host name is required", e.Message);

            services = Registered((m, a) => m == "GetServiceInstanceSchemaDoc" ? throw new InvalidOperationException("broker not found") : null, out _);
            e = Assert.Throws<Exception>(() => services.RegisterServiceInstance(TypeGuid, InstanceGuid, "HRLive", "HR Live", "", Config.Replace("secret", "")));
            Assert.StartsWith("Problem accessing management service. Error:", e.Message);
            Assert.Contains("broker not found", e.Message);
        }

        [Fact]
        public void MethodNamesAreUniqueWithoutRegardToCase()
        {
            var methods = new SmartMethodInfoCollection(null);
            methods.GetMethods(new XPathDocument(new System.IO.StringReader("<methods><method name=\"Load\" /><method name=\"GetList\" /></methods>")).CreateNavigator().SelectSingleNode("methods"));

            Assert.Equal("GetList", methods["getlist"].Name);
            Assert.Throws<KeyNotFoundException>(() => methods["Save"]);
            Assert.Equal("<methods><method name=\"Load\" /><method name=\"GetList\" /></methods>", methods.ToXml());

            var e = Assert.Throws<Exception>(() => methods.GetMethods(
                new XPathDocument(new System.IO.StringReader("<methods><method name=\"LOAD\" /></methods>")).CreateNavigator().SelectSingleNode("methods")));
            Assert.Contains("'LOAD'", e.Message);
        }
    }
}
