using System;
using System.Data.SqlClient;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Management;
using Xunit;
using WorkflowArchive = SourceCode.Workflow.Runtime.ArchiveX;

namespace SourceCode.Workflow.Runtime.Management.Tests
{
    /// <summary>
    /// The workflow management server as the host joins it, and the commands it sends the
    /// workflow server, which is not in the build: those go through the server's own send
    /// functions, which the tests replace.
    /// </summary>
    public class WorkflowManagementHostServerTests
    {
        private const string Server = "SourceCode.Workflow.Runtime.Management.WorkflowManagementHostServer";
        private const string LicenseManagement = "SourceCode.Hosting.Servers.LicenseManagement";

        [Fact]
        public void TheHostLoadsTheServerByItsConfiguredNameAndAClientNeedsAnAuthenticatedSession()
        {
            using (var host = new Host())
            {
                // Enrolled from the hostedTypes section; without the database no licence is
                // loaded, so the host does not host it.
                Assert.Equal(HostedTypeStatus.TypeNotHosted, host.Engine.GetHostedTypeStatus(Server));

                var server = host.Serve<WorkflowManagementHostServer>();
                Assert.Equal(5555, server.GetWorkflowServerPort());
                Assert.Equal("Serversettings.cfg", server.K2ConfigFile);

                string session = host.Engine.GetSessionManagerContext().StartSession("127.0.0.1");
                var refused = Assert.Throws<AuthenticationException>(() => host.Broker.SessionMarshal(Server, "GetServerThreshold", null, session));
                Assert.Equal(AuthExceptionCode.AuthenticationRequired, refused.ExceptionCode);
            }
        }

        [Fact]
        public void TheLicenceServerCountsTheWorkflowObjectsFromTheWorkflowDatabase()
        {
            using (var host = new Host())
            {
                host.Serve<WorkflowManagementHostServer>();
                host.Serve<SourceCode.Hosting.Servers.LicenseManagement>();

                Assert.Throws<SqlException>(() => host.Broker.SingletonMarshal(LicenseManagement, "GetObjectCountForLicenses", null));
            }
        }

        [Fact]
        public void ThresholdsGoToTheWorkflowServerInTheOrderItReadsThemAndComeBackInTheSame()
        {
            using (var host = new Host())
            {
                var server = host.Serve<WorkflowManagementHostServer>();
                // The server disposes its archive once sent: the workflow server's copy is kept.
                byte[] sent = null;
                SourceCode.Workflow.Client.MessageType sentAs = SourceCode.Workflow.Client.MessageType.Error;
                server._sendArchiveXFunc = (archive, type) => { sent = archive.GetBytes(); sentAs = type; return true; };

                server.SetProcSetThreshold(7, new ProcessSetConfiguration { ProcInstCountLimit = 3, ProcInstCountDuration = TimeSpan.FromMinutes(1), ActInstCountLimit = 9, ActInstCountDuration = TimeSpan.FromSeconds(2) });

                // The workflow server reads the command from the bytes sent.
                var command = new WorkflowArchive(sent);
                Assert.Equal(50, command.Version);
                Assert.Equal(SourceCode.Workflow.Client.MessageType.FunctionServer, sentAs);
                Assert.Equal(new object[] { "SetProcSetThreshold", 7, 3, TimeSpan.FromMinutes(1).Ticks, 9, TimeSpan.FromSeconds(2).Ticks },
                    new object[] { command.GetString(), command.GetInt32(), command.GetInt32(), command.GetInt64(), command.GetInt32(), command.GetInt64() });

                server._sendAndReturnArchiveXFunc = (archive, type) =>
                {
                    sent = archive.GetBytes();
                    var reply = new WorkflowArchive();
                    reply.AddInt32(4);
                    reply.AddInt64(100);
                    reply.AddInt32(5);
                    reply.AddInt64(200);
                    reply.Update();
                    return new WorkflowArchive(reply.GetBytes());
                };
                IProcessSetConfig config = server.GetServerThreshold();
                Assert.Equal("GetServerThreshold", new WorkflowArchive(sent).GetString());
                Assert.Equal(new object[] { 4, TimeSpan.FromTicks(100), 5, TimeSpan.FromTicks(200) },
                    new object[] { config.ProcInstCountLimit, config.ProcInstCountDuration, config.ActInstCountLimit, config.ActInstCountDuration });

                // Nothing is sent for a process set id of 0 or below, or without a configuration.
                sent = null;
                Assert.Throws<ArgumentOutOfRangeException>(() => server.GetProcSetThreshold(0));
                Assert.Throws<ArgumentOutOfRangeException>(() => server.ClearProcSetThreshold(-1));
                Assert.Throws<ArgumentNullException>(() => server.SetServerThreshold(null));
                Assert.Null(sent);
            }
        }
    }
}
