using System;
using System.Data.SqlClient;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.SocketService;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Workflow.Runtime.Management;
using Xunit;

// The host engine's log file and the socket port are shared: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Management.Controls.Tests
{
    /// <summary>
    /// The workflow management API as a management tool uses it: a connection to the host server's
    /// socket service, then session calls to the workflow management server the host holds.
    /// </summary>
    public class WorkflowManagementTests
    {
        private class Node : ILoadBalancedServer
        {
            public bool IsRunning { get { return true; } }
            public DateTime LastUpdate { get { return DateTime.Now; } }
            public ushort Port { get { return 5113; } }
            public int ServerId { get { return 0; } }
            public string ServerName { get { return Environment.MachineName; } }
        }

        [Fact]
        public void ACriteriaQueryReachesTheWorkflowManagementServerThroughTheHost()
        {
            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                var server = new WorkflowManagementHostServer();
                server.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                engine.EnrollHostableTypeInstance(server);
                var sockets = new AsyncSocketService();
                sockets.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                sockets.SetSessionManager(engine.GetSessionManagerContext());
                ((ISupportLoadBalancedEvents)sockets).OnServerRunning(new Node());
                try
                {
                    var management = new WorkflowManagementServer();
                    management.Open("Host=127.0.0.1;Port=5113;Integrated=True;IsPrimaryLogin=True;Authenticate=False");
                    var filter = new ProcessInstanceCriteriaFilter();
                    filter.REGULAR_FILTER(ProcessInstanceFields.ProcessFullName, Comparison.Like, "Orders\\%");
                    filter.REGULAR_FILTER(ProcessInstanceFields.Status, 2);

                    // The security providers that would log the session on come from the host
                    // server database: the host refuses the unauthenticated session at the server's method.
                    var refused = Assert.Throws<AuthenticationException>(() => management.GetProcessInstancesAll(filter));
                    Assert.Equal(AuthExceptionCode.AuthenticationRequired, refused.ExceptionCode);
                    Assert.Contains(typeof(WorkflowManagementHostServer).FullName + ".GetProcessInstancesAll", refused.Message);

                    // Once logged on, the host hands the filter to the server, which queries the
                    // workflow database with it.
                    Assert.ThrowsAny<SqlException>(() => server.GetProcessInstancesAll(filter));
                }
                finally
                {
                    sockets.Unload();
                    engine.StopHostServer();
                }
            }
        }
    }
}
