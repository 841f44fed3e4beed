using System;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using SourceCode.BeltaTia.Controllers;
using SourceCode.BeltaTia.Providers.Legacy;
using Xunit;

namespace SourceCode.BeltaTia.Tests
{
    /// <summary>
    /// The designer site's workflow API: the XML of a designer process is built by the web designer's deployment (263).
    /// </summary>
    public class WorkflowControllerTests
    {
        [Fact]
        public void GetWorkflowXmlBuildsTheProcessThroughTheDeploymentAndStopsAtTheHostServer()
        {
            var controller = new WorkflowController(null, null, new ProcessDataProvider(null), Serilog.Core.Logger.None);

            // The deployment's services read the environment settings of the host server (localhost, port 5555),
            // which is not running.
            var error = Assert.ThrowsAny<Exception>(() => controller.GetWorkflowXml(JToken.Parse("{\"title\":\"Leave\"}")));
            Assert.IsType<SocketException>(error.GetBaseException());
        }
    }
}
