/*
 * Stands up the host's socket service in this process with fakes for every collaborator, so
 * design-time code that asks the host for environment data gets fixed answers. The constructor
 * wires the fakes into the service, registers this object as the current server context and sets
 * the designer's environment variables; Dispose undoes all three. Server calls reach the fake
 * server's SessionMarshal, which passes the method name and arguments to Answer to build the
 * reply.
 */
using System;
using SourceCode.EnvironmentSettings.Tests;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Serialization;
using SourceCode.SocketService;
using SourceCode.Workflow.Design.EnvironmentSettings;

namespace SourceCode.Workflow.Design.Tests
{
    /// <summary>
    /// The tests that stand on the designer's settings share one host, one at a time.
    /// </summary>
    [Xunit.CollectionDefinition(EnvironmentHost.Collection)]
    public class EnvironmentHostCollection : Xunit.ICollectionFixture<EnvironmentHost>
    {
    }

    /// <summary>
    /// The designer's host server: the host's socket service in this process, over a broker that
    /// answers the environment library calls with one environment holding a workflow management
    /// server field, whose field type names the design assembly's class.
    /// </summary>
    public sealed class EnvironmentHost : IDisposable, IServerContext
    {
        public const string Collection = "Designer host";
        public const string ServerField = "Workflow Server";
        /// <summary>
        /// Value returned for the one environment field; tests compare its Host and Port entries
        /// with the parsed server name and port, so it must keep this key=value form.
        /// </summary>
        public const string ServerValue = "Host=wf.example.test;Port=5555";
        private readonly AsyncSocketService _service = new AsyncSocketService();

        public EnvironmentHost()
        {
            var configuration = Fake<IConfigurationManager>.Create();
            // Each handler gets the called member's name and arguments, with property getters
            // arriving as get_ names; every member not matched here gets null.
            var environment = Fake<IHostEnvironment>.Create((name, args) => name == "get_ProductVersion" ? "5.6" : null);
            var loadBalancing = Fake<ILoadBalancedServerManager>.Create((name, args) => name == "get_Environment" ? environment : null);
            var session = Fake<IHostSession>.Create();
            var sessions = Fake<ISessionManager>.Create((name, args) => name == "StartSession" ? "cookie-1" : name == "GetActiveSession" ? session : null);
            var services = Fake<IServiceMarshalling>.Create((name, args) =>
                name == "GetHostedService" ? Fake<ILogger>.Create() :
                name == "GetLoadBalancedServerManagerContext" ? loadBalancing :
                name == "GetSecurityManagerContext" ? Fake<ISecurityManager>.Create() :
                name == "GetSessionManagerContext" ? sessions :
                name == "GetConfigurationManagerContext" ? (object)configuration : null);
            // SessionMarshal carries the method name as its second argument and the parameter
            // array as its third; both are passed to Answer.
            var server = Fake<IServerMarshaling>.Create((name, args) =>
                name == "SessionMarshal" ? Answer((string)args[1], (object[])args[2]) :
                name == "GetConfigurationManagerContext" ? configuration : null);
            _service.Init(services, server);
            _service.SetSessionManager(sessions);
            // Registering this object as the current context lets code that looks up the host
            // reach the socket service through GetService below.
            HostServerContext.Current = this;
            // The designer's settings: its host server, answered above, and its product folder.
            Environment.SetEnvironmentVariable("K2_HOSTSERVERCONNECTIONSTRING", "Host=localhost;Port=1;Authenticate=False");
            Environment.SetEnvironmentVariable("K2_MANAGERCONFIG", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "K2.config"));
            Environment.SetEnvironmentVariable("K2_PRODUCTPATH", AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Every buffer reply starts with a true flag. GetDefaultLabelName and FormatItemName
        /// return plain strings instead; the three environment queries return a buffer holding a
        /// count of one followed by their rows, each closed as Stamp writes it; any other method
        /// gets a buffer with a count of zero.
        /// </summary>
        private static object Answer(string method, object[] parameters)
        {
            var answer = new ArchiveX();
            answer.AddBool(true);
            switch (method)
            {
                case "GetDefaultLabelName": return "K2";
                // Puts the second parameter before the first, so parameters x and y give y:x.
                case "FormatItemName": return parameters[1] + ":" + parameters[0];
                case "GetEnvironmentData":
                    answer.AddInt32(1);
                    answer.AddBool(false);
                    foreach (string text in new[] { "e1", "Development", "" }) answer.AddString(text);
                    answer.AddBool(true);
                    Stamp(answer);
                    answer.AddBool(false);
                    foreach (string text in new[] { "t1", "Default", "" }) answer.AddString(text);
                    answer.AddBool(true);
                    Stamp(answer);
                    return answer.Buffer;
                case "GetEnvironmentFieldTypes":
                    answer.AddInt32(1);
                    foreach (string text in new[] { "ft1", "p1", "Workflow Management Server", typeof(WorkflowManagementServerField).FullName, "SourceCode.Workflow.Design", "" })
                        answer.AddString(text);
                    answer.AddBool(true);
                    return answer.Buffer;
                case "GetEnvironmentFields":
                    answer.AddInt32(1);
                    // The last three strings reuse the ids e1, t1 and ft1 from the rows of the
                    // other two replies.
                    foreach (string text in new[] { "f1", ServerField, "", ServerValue, "e1", "t1", "ft1" })
                        answer.AddString(text);
                    Stamp(answer);
                    answer.AddBool(true);
                    return answer.Buffer;
                default:
                    answer.AddInt32(0);
                    return answer.Buffer;
            }
        }

        /// <summary>
        /// Appends the trailing part every row shares: two timestamps, then three name strings, in
        /// that order.
        /// </summary>
        private static void Stamp(ArchiveX row)
        {
            row.AddDateTime(DateTime.Now);
            row.AddDateTime(DateTime.Now);
            foreach (string text in new[] { "owner", "creator", "modifier" })
                row.AddString(text);
        }

        /// <summary>
        /// Only the marshalling service is offered; any other request yields null.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            return serviceType == typeof(IServerMarshalingService) ? _service : null;
        }

        string IServerContext.NLBServerName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Clears the context before unloading the service, then unsets the three variables the
        /// constructor set.
        /// </summary>
        public void Dispose()
        {
            HostServerContext.Current = null;
            _service.Unload();
            foreach (string name in new[] { "K2_HOSTSERVERCONNECTIONSTRING", "K2_MANAGERCONFIG", "K2_PRODUCTPATH" })
                Environment.SetEnvironmentVariable(name, null);
        }
    }
}
