/*
 * Runs the event bus servers the way the host server runs them and checks where each path stops
 * for lack of an event bus database, an authenticated session or a configured queue. WithHost
 * starts a real engine and hosts a client server on it before each job: the server is initialised
 * with the engine's contexts, then its type and instance are enrolled. The start-up test records
 * the logger's messages, and the client API test adds a socket service so a real client connection
 * can reach the engine. The session test needs no engine: Fake proxies record which session the
 * security manager is called with. The last test starts the built server program as a separate
 * process under mono and reads its console output.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SourceCode.EventBus.ClientAPI;
using SourceCode.EventBus.Interfaces;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Logging;
using SourceCode.Logging.Extension;
using SourceCode.SocketService;
using SourceCode.Security.UserRoleManager.Tests;
using Xunit;

// Host engines share their logger and the event bus server keeps its state in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.EventBus.Server.Tests
{
    /// <summary>
    /// The queue the configuration gives the event bus server: it opens, and has nothing to give.
    /// </summary>
    public class TestMessageSource : IMessageSource
    {
        /// <summary>
        /// Opens only when the queue data is "queue" and the error data is "errors". Any other pair
        /// reports failure.
        /// </summary>
        public bool InitializeQueue(string queueData, string queueErrorData, ILogger logger) { return queueData == "queue" && queueErrorData == "errors"; }
        /// <summary>
        /// Polling delivers nothing, the error items are always an empty data element, and no retry
        /// ever succeeds.
        /// </summary>
        public void GetEventsFromQueue() { }
        public string GetQueueErrorItems() { return "<data />"; }
        public bool RetryQueueErrorItem(string messageID) { return false; }
    }

    /// <summary>
    /// The event bus servers as the host server joins them once their licence is checked: created,
    /// given the host's managers in Init and enrolled, then called. There is no event bus database,
    /// so each job ends at its first call to it.
    /// </summary>
    public class HostedEventBusTests
    {
        /// <summary>
        /// Logger extension that keeps each message object in arrival order. The lock means
        /// messages logged on other threads are kept too.
        /// </summary>
        private class RecordingExtension : BaseExtension
        {
            public readonly List<MessageObject> Messages = new List<MessageObject>();

            protected override void LogMessage(MessageObject messageObject, string logStrMsg)
            {
                lock (Messages)
                    Messages.Add(messageObject);
            }
        }

        /// <summary>
        /// Running node with server id 0 on this machine. Its port 5291 is the one the client API
        /// test's connection string opens.
        /// </summary>
        private class Node : ILoadBalancedServer
        {
            public bool IsRunning { get { return true; } }
            public DateTime LastUpdate { get { return DateTime.Now; } }
            public ushort Port { get { return 5291; } }
            public int ServerId { get { return 0; } }
            public string ServerName { get { return Environment.MachineName; } }
        }

        /// <summary>
        /// Starts a fresh engine and stops it in finally, so a failing job still stops it before
        /// disposal.
        /// </summary>
        private static void WithHost(Action<HostServerEngine> job)
        {
            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                try
                {
                    // The client server is initialised before its type and instance are enrolled.
                    // Once enrolled, the event bus server and client calls made in the job find it
                    // hosted.
                    var clientServer = new ClientServerImplimentation();
                    clientServer.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                    engine.EnrollHostableType(typeof(ClientServerImplimentation));
                    engine.EnrollHostableTypeInstance(clientServer);
                    job(engine);
                }
                finally
                {
                    engine.StopHostServer();
                }
            }
        }

        [Fact]
        public void EventBusServerStartsOnceTheClientServerIsHostedAndStopsWhereItRegistersInTheEventBusDatabase()
        {
            var recorded = new RecordingExtension { Name = "Recorded" };
            WithHost(engine =>
            {
                var logger = (Logger)engine.GetServiceMarshallingContext().GetHostedService(typeof(Logger).ToString());
                logger.AddExtension(recorded);
                logger.AddLogLocation(Logger.DefaultScope, recorded.Name, true, Severity.All);

                // Init is all that is needed to start the server. Unload runs inside the job,
                // before the engine stops.
                var server = new ServerImplimentation();
                server.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                server.Unload();
            });

            // Its dependency is hosted (7004), the settings are read (7006) and the queue opens
            // (7008); then registering the service fails and nothing polls.
            MessageObject[] started = recorded.Messages.Where(m => m.MessageID >= 7000 && m.MessageID < 8000).ToArray();
            // The filter keeps only IDs from 7000 to 7999, so no other start-up message may appear
            // between them. Index 6, the last one, is the failure, identified by its source and by
            // the SqlException type name in its text.
            Assert.Equal(new long[] { 7000, 7001, 7004, 7005, 7006, 7008, 7498 }, started.Select(m => m.MessageID));
            Assert.Equal("ServerDAL.RegisterService", started[6].MessageSource);
            Assert.Contains(typeof(SqlException).FullName, started[6].MessageString);
        }

        [Fact]
        public void ClientApiCallsReachTheHostServerAndStopWhereTheSessionMustBeAuthenticated()
        {
            WithHost(engine =>
            {
                // The socket service gets the engine's contexts and its session manager, then is
                // told that a node on port 5291 is running. Only after that does the client
                // connection below open.
                var sockets = new AsyncSocketService();
                sockets.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                sockets.SetSessionManager(engine.GetSessionManagerContext());
                ((ISupportLoadBalancedEvents)sockets).OnServerRunning(new Node());
                try
                {
                    var client = new Client();
                    var authoring = new EventAuthoring();
                    // Authenticate=False lets Open succeed without logging in, so the session
                    // exists but is unauthenticated. That is why the queued message is refused
                    // with AuthenticationRequired.
                    Assert.True(client.CreateConnection().Open("Host=127.0.0.1;Port=5291;Integrated=True;IsPrimaryLogin=True;Authenticate=False"));
                    authoring.Connection = client.Connection;

                    var refused = Assert.Throws<AuthenticationException>(() => client.QueueMessage("context", "provider-1", "OrderShipped", "data"));
                    Assert.Equal(AuthExceptionCode.AuthenticationRequired, refused.ExceptionCode);
                    // The authoring object shares the client's connection and therefore its
                    // unauthenticated session.
                    Assert.Throws<AuthenticationException>(() => authoring.GetCustomEventWithMappings(1));
                    client.DeleteConnection();
                }
                finally
                {
                    // Unloaded in finally, so the socket service stops even when an assertion
                    // fails, and before WithHost stops the engine.
                    sockets.Unload();
                }
            });
        }

        [Fact]
        public void TheServerLooksARaisedEventAndACustomEventsMappingsUpInTheEventBusDatabase()
        {
            WithHost(engine =>
            {
                // The recorder's event and a new, uninitialised client server both go straight to
                // the database. The SqlException is the only failure either one meets.
                Assert.Throws<SqlException>(() => new ClientRecorder.Event().RaiseEvent("context", "provider-1", "OrderShipped", "data"));
                Assert.Throws<SqlException>(() => new ClientServerImplimentation().GetCustomEventWithMappings(1));
            });
        }

        [Fact]
        public void EachServerInstanceRevertsAndImpersonatesTheSessionRegisteredOnIt()
        {
            var sessions = new List<string>();
            ISecurityManager security = Fake<ISecurityManager>.Create((name, args) =>
            {
                lock (sessions)
                    sessions.Add((string)args[0]);
                return null;
            });
            IServiceMarshalling services = Fake<IServiceMarshalling>.Create((name, args) => null);
            // Every server marshalling call returns the recording security manager, so each
            // instance gets that manager whatever it asks for.
            IServerMarshaling server = Fake<IServerMarshaling>.Create((name, args) => security);

            var first = new ClientServerImplimentation();
            first.Init(services, server);
            first.RegisterSession("first");
            var second = new ClientServerImplimentation();
            second.Init(services, server);
            // The list ends up holding no "second", so registering a session makes no call through
            // the security manager.
            second.RegisterSession("second");

            // The two "first" entries are the revert and the impersonation made for the calling
            // instance's own session.
            Assert.Throws<SqlException>(() => first.GetCustomEventsWithIDs("1", null));
            Assert.Equal(new[] { "first", "first" }, sessions);
        }

        [Fact]
        public void TheProgramStartsOnItsOwnAndStopsWhereItOpensItsQueue()
        {
            string bin = Path.GetDirectoryName(typeof(HostedEventBusTests).Assembly.Location);
            // The built program is found five directories up from this test assembly's output
            // folder.
            string exe = Path.GetFullPath(Path.Combine(bin, "../../../../../206_SourceCodeEventBusServer/bin/Debug/net48/SourceCode.EventBus.Server.exe"));
            // Output is redirected so it can be read, which requires UseShellExecute to be false.
            // The working directory is the program's own folder.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) };
            using (Process program = Process.Start(start))
            {
                // All output is read before waiting. Waiting first could leave the program blocked
                // on a full pipe until the 60 second limit ran out.
                string output = program.StandardOutput.ReadToEnd();
                // Only lines beginning with Info, a tab and 7 are compared, each cut to its first
                // nine characters: the level, the tab and a four-digit ID.
                Assert.True(program.WaitForExit(60000));
                // No queue is configured: loading it fails (7498) and the server goes no further (7007).
                Assert.Equal(new[] { "Info\t7005", "Info\t7006", "Info\t7498", "Info\t7007" },
                    output.Split('\n').Where(l => l.StartsWith("Info\t7")).Select(l => l.Substring(0, 9)));
            }
        }
    }
}
