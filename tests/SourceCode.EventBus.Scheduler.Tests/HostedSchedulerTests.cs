/*
 * Runs the scheduler's servers the way the host server runs them and checks how far each call gets
 * before the scheduler database or the host's security manager is reached. Most tests start a real
 * host server engine through WithHost, give a server that engine's service and server marshalling
 * contexts in Init, and then call it. The start-up test adds a recording logger extension to the
 * engine's logger and compares the IDs of the messages it records. The session test uses no
 * engine: Fake proxies stand in for the host's managers and record each session id the security
 * manager is called with.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SourceCode.EventBus.Scheduler.Authoring;
using SourceCode.EventBus.Scheduler.Management;
using SourceCode.EventBus.Scheduler.ManagementServer;
using SourceCode.EventBus.Scheduler.Server;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Logging;
using SourceCode.Logging.Extension;
using SourceCode.Security.UserRoleManager.Tests;
using Xunit;

// Host engines share their logger and the scheduler keeps its state in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.EventBus.Scheduler.Tests
{
    /// <summary>
    /// The scheduler servers as the host server joins them once their licence is checked: created,
    /// given the host's managers in Init, then called. There is no scheduler database, so each job
    /// ends at its first call to it.
    /// </summary>
    public class HostedSchedulerTests
    {
        /// <summary>
        /// Logger extension that keeps each message object it is given, in arrival order, so a test
        /// can assert on IDs, sources and text after the engine has stopped. The lock means a
        /// message logged from another thread is still kept.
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
        /// Minimal load balanced server. Only its id varies: it always reports itself running on
        /// this machine, with port 0 and the current time as its last update.
        /// </summary>
        private class Node : ILoadBalancedServer
        {
            public Node(int serverId) { ServerId = serverId; }
            public bool IsRunning { get { return true; } }
            public DateTime LastUpdate { get { return DateTime.Now; } }
            public ushort Port { get { return 0; } }
            public int ServerId { get; private set; }
            public string ServerName { get { return Environment.MachineName; } }
        }

        /// <summary>
        /// Starts a fresh engine, runs the job against it, and stops the engine in finally, so a
        /// failing assertion still stops it before the using block disposes it.
        /// </summary>
        private static void WithHost(Action<HostServerEngine> job)
        {
            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                try
                {
                    job(engine);
                }
                finally
                {
                    engine.StopHostServer();
                }
            }
        }

        [Fact]
        public void SchedulerStartsWhenItsOwnNodeRunsAndStopsWhereItRegistersInTheSchedulerDatabase()
        {
            var recorded = new RecordingExtension { Name = "Recorded" };
            WithHost(engine =>
            {
                // The logger is looked up in the service marshalling context by its type name. The
                // extension only receives messages once it has a log location at the default scope
                // for all severities.
                var logger = (Logger)engine.GetServiceMarshallingContext().GetHostedService(typeof(Logger).ToString());
                logger.AddExtension(recorded);
                logger.AddLogLocation(Logger.DefaultScope, recorded.Name, true, Severity.All);

                var scheduler = new ServerImplimentation();
                scheduler.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                // The scheduler is first told about a node whose id is one more than this node's,
                // then about its own node. The expected single start shows that only the event
                // carrying CurrentServerId starts it.
                int thisNode = engine.GetLoadBalancedServerManagerContext().CurrentServerId;
                ((ISupportLoadBalancedEvents)scheduler).OnServerRunning(new Node(thisNode + 1));
                ((ISupportLoadBalancedEvents)scheduler).OnServerRunning(new Node(thisNode));
                // Unloaded inside the job so that it stops before the engine does.
                scheduler.Unload();
            });

            // Started once, for this node; the settings are read, then registering the service
            // fails and the schedules are never fetched (7522).
            MessageObject[] started = recorded.Messages.Where(m => m.MessageSource.StartsWith("ScheduleProcessing") || m.MessageSource.StartsWith("ServerDAL")).ToArray();
            // The filter keeps only messages from sources beginning with ScheduleProcessing or
            // ServerDAL, so the sequence must match exactly. The fourth message, at index 3, is
            // the failure, identified by its source and by the SqlException type name in its text.
            Assert.Equal(new long[] { 7523, 7505, 7532, 7998 }, started.Select(m => m.MessageID));
            Assert.Equal("ServerDAL.RegisterService", started[3].MessageSource);
            Assert.Contains(typeof(SqlException).FullName, started[3].MessageString);
        }

        [Fact]
        public void SchedulerServerDeletesSchedulesInTheSchedulerDatabase()
        {
            WithHost(engine =>
            {
                // Initialised with the real engine's contexts. The SqlException reaches the test
                // unwrapped, which shows that DeleteSchedule goes to the database directly.
                var server = new ClientServerImplimentation();
                server.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                Assert.Throws<SqlException>(() => server.DeleteSchedule(1));
            });
        }

        [Fact]
        public void EachSchedulerServerInstanceRevertsAndImpersonatesTheSessionRegisteredOnIt()
        {
            var sessions = new List<string>();
            // The handler ignores the method name and records the first argument of every security
            // manager call. The lock keeps every entry if calls arrive on more than one thread.
            ISecurityManager security = Fake<ISecurityManager>.Create((name, args) =>
            {
                lock (sessions)
                    sessions.Add((string)args[0]);
                return null;
            });
            IServiceMarshalling services = Fake<IServiceMarshalling>.Create((name, args) => null);
            // Every call on the server marshalling fake returns the recording security manager, so
            // whichever manager a server instance asks for is this one.
            IServerMarshaling server = Fake<IServerMarshaling>.Create((name, args) => security);

            var first = new ClientServerImplimentation();
            first.Init(services, server);
            first.RegisterSession("first");
            var second = new ClientServerImplimentation();
            second.Init(services, server);
            // Both instances share the same fakes. The list ends up holding no "second", so
            // RegisterSession itself makes no call through the security manager.
            second.RegisterSession("second");

            // The two recorded entries are the revert and the impersonation made for the first
            // instance's own session. The second instance's registration does not replace it.
            Assert.Throws<SqlException>(() => first.DeleteSchedule(1));
            Assert.Equal(new[] { "first", "first" }, sessions);
        }

        [Fact]
        public void ManagementServerListsSchedulesFromTheSchedulerDatabase()
        {
            WithHost(engine =>
            {
                var server = new ClientServer();
                server.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                // A single sort field, activation date descending. GetSchedules is static and is
                // called only after an instance has been given the engine's contexts.
                var criteria = new ScheduleCriteria();
                criteria.SortFields.Add(new ScheduleCriteria.Sort(ScheduleCriteria.SortField.ActivationDate, Criteria.SortOrder.Descending));
                Assert.Throws<SqlException>(() => ClientServer.GetSchedules(criteria));
            });
        }
    }
}
