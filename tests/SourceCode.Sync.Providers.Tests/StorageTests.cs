using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Runtime;
using SourceCode.Sync.Storage.Sql;
using SourceCode.Sync.Storage.Sql.Repositories;
using Xunit;

namespace SourceCode.Sync.Providers.Tests
{
    /// <summary>
    /// The sync store is SQL Server's (EF Core's SQL Server provider): its migrations and the runs
    /// the hosted sync service records go as far as the connection to it.
    /// </summary>
    public class StorageTests
    {
        private const string Database = "Data Source=127.0.0.1;Initial Catalog=K2;Integrated Security=True;Connect Timeout=2";

        [Fact]
        public void TheStoreAppliesItsMigrationsAndTheHostedServiceRecordsARunUpToTheSqlServerConnection()
        {
            using (var context = new SyncEngineContext(Database))
            {
                var migrations = context.Database.GetMigrations().ToList();
                Assert.Equal((48, "Initialize"), (migrations.Count, migrations[0].Split('_')[1]));
                Assert.Contains("Microsoft.Data.SqlClient", Record.Exception(() => context.Database.Migrate())?.ToString());
            }

            var run = Record.Exception(() => new SyncRepository(Host.Environment, Database).AddRunHistoryEntry(7, RunStatus.Synchronizing, DateTimeOffset.Now, null, 0, 0, 0));
            Assert.Contains("Microsoft.Data.SqlClient", run?.ToString());

            // Hosted, the service keeps its store in the host server database. It runs in a domain of its own:
            // Mono's HttpUtility (the Azure provider's paging) replaces the configuration system of the domain
            // that calls it with one that no longer reads this assembly's connection strings.
            var domain = AppDomain.CreateDomain("Hosted", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(HostedRun);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void HostedRun()
        {
            var service = new SyncService();
            service.Init(Host.Create(), null);
            try
            {
                Assert.Contains("Microsoft.Data.SqlClient", Record.Exception(() => service.GetProviderInstanceRunHistory("Denallix", "I1"))?.ToString());
            }
            finally
            {
                service.Unload();
            }
        }
    }
}
