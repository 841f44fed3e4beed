using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Licensing;
using SourceCode.Logging;
using Xunit;

namespace SourceCode.Workflow.Execution.Tests
{
    /// <summary>
    /// The workflow server as the host loads it, with the host's contexts faked: its Init reads the
    /// extenders and views of K2Server.setup (the test folder's copy of part 280's) and then stops
    /// at the workflow database, which no SQL Server answers here.
    /// </summary>
    public sealed class WorkflowServerFixture : IDisposable
    {
        public readonly SourceCode.Logging.Logger Logger = new SourceCode.Logging.Logger("none");
        public readonly IHostableServer Server = (IHostableServer)Activator.CreateInstance(Type.GetType("K2Server, SourceCode.KO", true));

        public WorkflowServerFixture()
        {
            var configuration = Fake<IConfigurationManager>.Create((name, args) => name == "get_AssemblyExecutionPath" ? AppDomain.CurrentDomain.BaseDirectory : null);
            var licences = Fake<ILicenseManager>.Create((name, args) => name == "GetLicenses" ? new Dictionary<string, K2License>() : null);
            var services = Fake<IServiceMarshalling>.Create((name, args) =>
            {
                switch (name)
                {
                    case "GetHostedService": return "SourceCode.Logging.Logger".Equals(args[0]) ? Logger : null;
                    case "GetConfigurationManagerContext": return configuration;
                    case "GetSecurityManagerContext": return Fake<ISecurityManager>.Create();
                    case "GetLicenseManagerContext": return licences;
                    default: return null;
                }
            });
            Assert.Throws<LoggerException>(() => Server.Init(services, Fake<IServerMarshaling>.Create()));
        }

        public void Dispose()
        {
            Server.Unload();
        }
    }

    [CollectionDefinition("Workflow server")]
    public class WorkflowServerCollection : ICollectionFixture<WorkflowServerFixture>
    {
    }
}
