using System.Net.Sockets;
using SourceCode.Designer.Client;
using Xunit;

namespace SourceCode.WebDesigner.Deployment.Tests
{
    /// <summary>
    /// The web designer's deployment (263): a designer process, as JSON, is compiled into a process under the category
    /// it is saved in, packed and deployed through the host server.
    /// </summary>
    public class DeploymentTests
    {
        [Fact]
        public void DeployReportsThatTheHostServerCannotBeReached()
        {
            // No host server listens on this machine (localhost, port 5555): the deployment stops at its first call,
            // the environment settings its services read, and hands the failure back in its result.
            IDeploymentResult result = new Deployment().Deploy("{\"title\":\"Leave\"}", "Leave", "localhost", "5");

            Assert.False(result.Success);
            Assert.IsType<SocketException>(Assert.Single(result.Exceptions).GetBaseException());
        }
    }
}
