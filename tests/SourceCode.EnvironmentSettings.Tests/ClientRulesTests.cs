/*
 * Drives the environment settings client against an in-process socket service whose broker returns
 * prepared archives for each server method. DataHostFixture builds the host's managers from
 * lambdas that answer by member name, initialises the AsyncSocketService on a free port and makes
 * itself HostServerContext.Current, so client calls land in Answer. Answer records each call in
 * Calls and builds the reply rows. The tests check how the manager turns those rows into
 * templates, environments and typed fields, and that argument checks run before any call reaches
 * the broker. The fixture is shared by every test in the class.
 */
using System;
using System.Collections.Generic;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Serialization;
using SourceCode.SocketService;
using Xunit;

namespace SourceCode.EnvironmentSettings.Tests
{
    /// <summary>
    /// A field type of a plug-in, as the environment library loads them by type name.
    /// </summary>
    public sealed class TextField : EnvironmentField
    {
    }

    /// <summary>
    /// The host's socket service in this process, over a broker that answers the environment
    /// settings and user role calls with what a server with data would send.
    /// </summary>
    public sealed class DataHostFixture : IDisposable, IServerContext
    {
        /// <summary>
        /// Holds method names in the order Answer saw them, each followed by its decoded argument
        /// when the call carried a single byte array. Answer adds to it under a lock because calls
        /// come in through the socket service.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        private readonly AsyncSocketService _service = new AsyncSocketService();

        public DataHostFixture()
        {
            // Every lambda answers only the member names it tests for and returns null for
            // anything else; the port comes from FreePort, so the socket service takes a port
            // nothing else holds.
            var configuration = Fake<IConfigurationManager>.Create((name, args) => name == "get_Port" ? (object)FreePort() : null);
            var environment = Fake<IHostEnvironment>.Create((name, args) => name == "get_ProductVersion" ? "5.6" : null);
            var loadBalancing = Fake<ILoadBalancedServerManager>.Create((name, args) => name == "get_Environment" ? environment : null);
            var session = Fake<IHostSession>.Create();
            // StartSession always hands out the same cookie, and GetActiveSession always returns
            // the one session.
            var sessions = Fake<ISessionManager>.Create((name, args) => name == "StartSession" ? "cookie-1" : name == "GetActiveSession" ? session : null);
            var services = Fake<IServiceMarshalling>.Create((name, args) =>
                name == "GetHostedService" ? Fake<ILogger>.Create() :
                name == "GetLoadBalancedServerManagerContext" ? loadBalancing :
                name == "GetSecurityManagerContext" ? Fake<ISecurityManager>.Create() :
                name == "GetSessionManagerContext" ? sessions :
                name == "GetConfigurationManagerContext" ? (object)configuration : null);
            // SessionMarshal is where client calls arrive: args[1] is cast to the method name and
            // args[2] to its parameters, and Answer turns both into the reply.
            var server = Fake<IServerMarshaling>.Create((name, args) =>
                name == "SessionMarshal" ? Answer((string)args[1], (object[])args[2]) :
                name == "GetConfigurationManagerContext" ? configuration : null);
            _service.Init(services, server);
            _service.SetSessionManager(sessions);
            // Registering the fixture as the current context lets code that asks HostServerContext
            // for IServerMarshalingService get this socket service; Dispose clears the
            // registration.
            HostServerContext.Current = this;
        }

        /// <summary>
        /// Binds port 0 so the OS picks an unused port, then stops the listener so the socket
        /// service can take that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private object Answer(string method, object[] parameters)
        {
            // When the only parameter is a byte array, it is read back as an archive string, so
            // the recorded entry is the method name, a space and the formatted user name the
            // client sent.
            lock (Calls) Calls.Add(method + (parameters != null && parameters.Length == 1 && parameters[0] is byte[] ? " " + new ArchiveX((byte[])parameters[0]).GetString() : ""));
            var answer = new ArchiveX();
            // Every archive reply begins with true followed by a row count; the two string answers
            // above it return plain strings instead.
            answer.AddBool(true);
            switch (method)
            {
                case "GetDefaultLabelName": return "K2";
                // Puts the second parameter first, then a colon, then the first parameter.
                case "FormatItemName": return parameters[1] + ":" + parameters[0];
                case "GetEnvironmentData":
                    answer.AddInt32(4);
                    // Four rows over two templates: e1, e2 and e4 under t1, and e3 under t2 with
                    // an empty name. The test expects t1 to end with two environments, so e4's
                    // repeated name Development adds none, and the empty name leaves t2 with no
                    // environments.
                    Row(answer, false, "e1", "Development", false, "t1", "Default", true);
                    Row(answer, true, "e2", "Production", true, "t1", "Default", true);
                    Row(answer, false, "e3", "", false, "t2", "Empty", false);
                    Row(answer, false, "e4", "Development", false, "t1", "Default", true);
                    return answer.Buffer;
                case "GetEnvironmentFieldTypes":
                    answer.AddInt32(1);
                    // A single field type, ft1, whose class and assembly names point at TextField
                    // so the manager can load it by type name.
                    foreach (string value in new[] { "ft1", "p1", "Text", typeof(TextField).FullName, typeof(TextField).Assembly.GetName().Name, "Free text" })
                        answer.AddString(value);
                    answer.AddBool(true);
                    return answer.Buffer;
                case "GetEnvironmentFields":
                    answer.AddInt32(2);
                    // f2 refers to a field type missing from the type list, and the test finds
                    // only f1 on the current environment, so a field of unknown type is dropped.
                    Field(answer, "f1", "Mail Server", "mail.example.test", "ft1");
                    Field(answer, "f2", "Unknown", "x", "ft-unknown");
                    return answer.Buffer;
                default:
                    answer.AddInt32(0);
                    return answer.Buffer;
            }
        }

        /// <summary>
        /// Writes one environment's values and then its template's, in the fixed order the client
        /// reads them; moving or dropping a value would shift every read that follows it.
        /// </summary>
        private static void Row(ArchiveX row, bool readOnly, string environmentId, string environmentName, bool isDefault, string templateId, string templateName, bool isDefaultTemplate)
        {
            row.AddBool(readOnly);
            row.AddString(environmentId);
            row.AddString(environmentName);
            row.AddString("");
            row.AddBool(isDefault);
            row.AddDateTime(DateTime.Now);
            row.AddDateTime(DateTime.Now);
            row.AddString("owner");
            row.AddString("creator");
            row.AddString("modifier");
            row.AddBool(false);
            row.AddString(templateId);
            row.AddString(templateName);
            row.AddString("");
            row.AddBool(isDefaultTemplate);
            row.AddDateTime(DateTime.Now);
            row.AddDateTime(DateTime.Now);
            row.AddString("owner");
            row.AddString("creator");
            row.AddString("modifier");
        }

        private static void Field(ArchiveX field, string id, string name, string value, string typeId)
        {
            // Every field is attached to environment e2 and template t1, which is why the fields
            // turn up on Production, the default environment.
            foreach (string text in new[] { id, name, "", value, "e2", "t1", typeId })
                field.AddString(text);
            field.AddDateTime(DateTime.Now);
            field.AddDateTime(DateTime.Now);
            field.AddString("owner");
            field.AddString("creator");
            field.AddString("modifier");
            field.AddBool(true);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            // Only the marshaling service is offered; any other service type gets null.
            return serviceType == typeof(IServerMarshalingService) ? _service : null;
        }

        string IServerContext.NLBServerName
        {
            get { return string.Empty; }
        }

        public void Dispose()
        {
            // The static context is cleared before the service unloads, so nothing reached through
            // HostServerContext afterwards finds a stopped service.
            HostServerContext.Current = null;
            _service.Unload();
        }
    }

    public class ClientRulesTests : IClassFixture<DataHostFixture>
    {
        private readonly DataHostFixture _host;

        public ClientRulesTests(DataHostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void ManagerBuildsTemplatesFromTheServerRowsAndStartsInTheDefaultEnvironmentWithItsTypedFields()
        {
            var manager = new EnvironmentSettingsManager("k2admin", true) { ConnectionString = "Host=localhost;Port=1;Authenticate=False" };
            // Initialisation asks for the environment data under the formatted user name, as the
            // first assertion checks.
            manager.InitializeSettingsManager();

            Assert.Contains("GetEnvironmentData K2:k2admin", _host.Calls);
            Assert.Equal(new[] { "Default", "Empty" }, new[] { manager.EnvironmentTemplates[0].TemplateName, manager.EnvironmentTemplates[1].TemplateName });
            EnvironmentInstanceCollection environments = manager.EnvironmentTemplates["Default"].Environments;
            Assert.Equal(2, environments.Count);
            Assert.Empty(manager.EnvironmentTemplates["Empty"].Environments);

            EnvironmentInstance current = manager.CurrentEnvironment;
            // e2 is the row flagged as default, so it becomes the current environment even though
            // it is read-only.
            Assert.Equal("Production", current.EnvironmentName);
            Assert.True(current.ReadOnly);
            Assert.False(environments["Development"].ReadOnly);
            Assert.Equal(typeof(TextField).FullName, manager.DefaultFieldType);

            EnvironmentField field = Assert.IsType<TextField>(Assert.Single(current.EnvironmentFields));
            Assert.Equal("mail.example.test", field.Value);
            Assert.Equal("ft1", field.FieldTypeId);
        }

        [Fact]
        public void ConnectionStringsAndFieldNamesAreCheckedBeforeAnyCall()
        {
            var manager = new EnvironmentSettingsManager("k2admin", true);
            // A string without key=value pairs is rejected by the setter itself, before any call
            // is made.
            var format = Assert.Throws<FormatException>(() => manager.ConnectionString = "Host");
            Assert.Equal("The connection string is not in a valid format.", format.Message);

            manager.ConnectionString = "Host=localhost;Port=1;Authenticate=False";
            // Calls is shared by every test in the class, so the count is taken here and compared
            // afterwards; an empty name must throw without reaching the broker.
            int calls = _host.Calls.Count;
            Assert.Throws<ArgumentNullException>(() => manager.GetDefaultEnvironmentFieldByName(""));
            Assert.Equal(calls, _host.Calls.Count);
        }

        [Fact]
        public void AnEnvironmentOutsideATemplateHasNoDefaultField()
        {
            // Built directly rather than loaded from a template, so it has no fields and no
            // default field of any type.
            var environment = new EnvironmentInstance("Local", "");
            Assert.Empty(environment.EnvironmentFields);
            Assert.Null(environment.GetDefaultField(typeof(TextField)));
        }
    }
}
