using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SourceCode.DeploymentTasks;
using SourceCode.DeploymentTasks.Compiler;
using Xunit;

namespace SourceCode.SharePoint.Tests
{
    /// <summary>
    /// 051's workflow compiler, SmartObject services and notification tasks' publishing helpers.
    /// </summary>
    public class DeploymentTasksTests
    {
        [Fact]
        public void TheWorkflowCompiler_WritesTheProjectsVersionAssembly()
        {
            // A unique file name for each run, so runs do not overwrite each other's output.
            string output = Path.Combine(Path.GetTempPath(), "wfc-" + Guid.NewGuid().ToString("N") + ".dll");
            try
            {
                Assert.True(new WorkflowCompiler { OutputAssembly = output }.Execute());
                Assert.Equal(new Version(1, 0, 0, 0), System.Reflection.AssemblyName.GetAssemblyName(output).Version);
            }
            finally
            {
                // Deleted even when an assertion fails.
                File.Delete(output);
            }
        }

        [Fact]
        public void ThePublishingHelpers_ReadTheirGroup_AndGoToTheHostServerOfTheConnectionString()
        {
            // Binding to port 0 gets a free port, which is released at once so that nothing is
            // listening there when the helpers connect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string connection = "Host=127.0.0.1;Port=" + port + ";Integrated=False;IsPrimaryLogin=True;UserID=u;Password=p";
            var group = new DeploymentResourceGroup("WorkflowService");

            // Both connect before they read the group: with no host server on the port, both stop there.
            Exception smartObjects = Record.Exception(() => new SourceCode.DeploymentTasks.SmartObjectServices.Common(connection, group).PublishWorkflowService());
            Exception notifications = Record.Exception(() => new SourceCode.DeploymentTasks.NotificationService.Common(connection, group).Publish());

            // The socket error may arrive directly or wrapped once; either way it must be a
            // SocketException.
            Assert.IsAssignableFrom<SocketException>(smartObjects is SocketException ? smartObjects : smartObjects?.InnerException);
            Assert.IsAssignableFrom<SocketException>(notifications is SocketException ? notifications : notifications?.InnerException);
        }
    }
}
