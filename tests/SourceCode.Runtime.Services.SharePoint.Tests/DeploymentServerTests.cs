using System;
using System.Data.Common;
using SourceCode.Deployment.Runtime;
using SourceCode.Hosting.Server.Interfaces;
using Xunit;

namespace SourceCode.Runtime.Services.SharePoint.Tests
{
    /// <summary>
    /// The deployment server as the host server starts it: a caller's new session is first checked
    /// against the sessions recorded in the deployment database, which this machine lacks.
    /// </summary>
    public class DeploymentServerTests
    {
        [Fact]
        public void CreatingASessionRunsUpToTheDeploymentDatabase()
        {
            using (var host = new Host())
            {
                var server = new DeploymentServer();
                server.Init(host.Engine.GetServiceMarshallingContext(), Caller<IServerMarshaling>.Of(host.Engine.GetServerMarshallingContext(), "K2:tests\\deployer"));
                try
                {
                    var failure = Assert.ThrowsAny<Exception>(() => server.CreateSession("Deploy Orders"));
                    Assert.IsAssignableFrom<DbException>(failure.GetBaseException());
                }
                finally
                {
                    server.Unload();
                }
            }
        }
    }
}
