using System;
using System.Configuration;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Sync.RuntimeMarshal;
using SourceCode.Sync.Storage.Sql.Repositories;
using Xunit;

// Host engines share their log file: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Sync.Tests
{
    public class HostedSecurityLabelConnectorTests
    {
        private const string AzureLabelProvider = "SourceCode.Security.Providers.AzureActiveDirectory.SecurityProvider";

        [Fact]
        public void TheHostLoadsTheConnectorWhoseLabelChangesStopAtTheSyncEngineDatabase()
        {
            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                try
                {
                    // The host finds the type by its configured name and calls Init, which reads the
                    // environment that the host server database holds.
                    Assert.Equal(typeof(SecurityLabelConnector), engine.GetHostedType(typeof(SecurityLabelConnector).FullName));
                    Assert.Null(engine.GetHostedService(typeof(ISecurityLabelConnector)));
                    Assert.Throws<NullReferenceException>(() => new SecurityLabelConnector().Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext()));

                    // Hosted as Init would have left it: over the repository of the HostServerDB database.
                    var repository = new SyncEngineSecurityLabelRepository(Guid.NewGuid(), ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString);
                    var hosted = new SecurityLabelConnector(repository);
                    hosted.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());
                    engine.EnrollHostableTypeInstance(hosted);
                    var connector = (ISecurityLabelConnector)engine.GetHostedService(typeof(ISecurityLabelConnector));
                    Assert.Same(hosted, connector);

                    // Both names are checked before the store is read.
                    Assert.Throws<ArgumentNullException>(() => connector.ApplySecurityLabelChanges(" ", AzureLabelProvider, null, "<RoleInit/>"));
                    Assert.Throws<ArgumentNullException>(() => connector.ApplySecurityLabelChanges("AAD", "", null, "<RoleInit/>"));

                    // The sync provider type of the label is looked up in SQL Server, which this machine lacks.
                    var failure = Record.Exception(() => connector.ApplySecurityLabelChanges("AAD", AzureLabelProvider, null, "<RoleInit><OAuthResourceID>5d1c2b8e-0c43-4d3e-9d7a-0b6f5e3a9c11</OAuthResourceID></RoleInit>"));
                    Assert.Contains("Microsoft.Data.SqlClient", failure?.ToString());
                }
                finally
                {
                    engine.StopHostServer();
                }
            }
        }
    }
}
