/*
 * Prepares and upgrades a SQL Server database for sync data through DbUp. A constructor normalizes
 * the connection string, keeps a retry policy and a server/database pair, and logs the new
 * instance. UpgradeRepository builds a DbUp engine that reads its scripts from ScriptProvider,
 * which starts from UpgradeEngineScripts. The engine then runs whatever scripts the DbUp journal
 * has not yet recorded. EnsureRepository can create the database beforehand, and the start,
 * failure and stop of each upgrade are reported to SyncRepoLogger.Default.
 */
namespace SourceCode.Identity.Storage.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Resources;

    using DbUp;
    using DbUp.Engine;
    using DbUp.Engine.Output;

    using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;

    using SourceCode.Identity.Storage.Sql.SqlClient;

    using Properties;

    /// <summary>
    /// A Sql Server based repository used to hold Badger sync related data.
    /// </summary>
    public class SqlSyncSchema : Interfaces.IUpgradeableRepository
    {
        /// <summary>
        /// The connection string after MakeRobust; EnsureRepository and UpgradeRepository both pass
        /// it to DbUp.
        /// </summary>
        internal readonly string ConnectionString;
        internal readonly RetryPolicy RetryPolicy;
        internal readonly Interfaces.ISyncRepositoryLogger Logger;
        /// <summary>
        /// Built from the normalized builder, so it reflects DataSource and InitialCatalog after
        /// MakeRobust; every logger call here receives it as the database identity.
        /// </summary>
        internal readonly DbFqn DatabaseFqn;

        /// <summary>
        /// Script list for the upgrade, rebuilt on every read. ScriptProvider.GetScripts replaces
        /// the last six entries by name with contents chosen for the database before DbUp sees
        /// them.
        /// </summary>
        internal static List<SqlScript> UpgradeEngineScripts
        {
            get
            {
                return new List<SqlScript>()
                {
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.160912120100_CreateUser.sql", Resources._160912120100_CreateUser),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.160912120132_CreateSchema.sql", Resources._160912120132_CreateSchema),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.160913134641_CreateTables.sql", Resources._160913134641_CreateTables),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.160913134645_CreateTypes.sql", Resources._160913134645_CreateTypes),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.160913134700_CreateStoredProcedures.sql", Resources._160913134700_CreateStoredProcedures),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.170127122722_InjectPropertyMapping.sql", Resources._170127122722_InjectPropertyMapping),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.170502103757_ExtendRegisteredInstance.sql", Resources._170502103757_ExtendRegisteredInstance),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.170505152228_UpdateIdentityStatusConstraints.sql", Resources._170505152228_UpdateIdentityStatusConstraints),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.170515144750_AlterBulkInstructionUpdate.sql", Resources._170515144750_AlterBulkInstructionUpdate),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.170605075237_HOLDLOCK.sql", Resources._170605075237_HOLDLOCK),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.170629105629_IndexesForETL.sql", Resources._170629105629_IndexesForETL),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.170822120100_CreateStoredProcedures.sql", Resources._170822120100_CreateStoredProcedures),
                    new SqlScript("SourceCode.Badger.Storage.Sql.Scripts.171024120100_AlterBulkInstructionUpdate.sql", Resources._171024120100_AlterBulkInstructionUpdate),
                    new SqlScript("180123120050_AlterSyncStateTable.sql", Resources._180123120050_AlterSyncStateTable),
                    new SqlScript("180123120100_AlterIdentityTable.sql", Resources._180123120100_AlterIdentityTable),
                    new SqlScript("180202090200_CreateQueryStoredProcedures.sql", Resources._180202090200_CreateQueryStoredProcedures),
                    new SqlScript("180222203800_AlterIdentityTable.sql", Resources._180222203800_AlterIdentityTable),
                    new SqlScript("180423134400_AlterGetIdentitiesStoredProcedure.sql", Resources._180423134400_AlterGetIdentitiesStoredProcedure),
                    new SqlScript("180711090000_AlterRemoveIdentitiesStoredProcedure.sql", Resources._180711090000_AlterRemoveIdentitiesStoredProcedure),
                    new SqlScript("180903215600_AlterIdentityBatchTvp", Resources._180903215600_AlterIdentityBatchTvp),
                    new SqlScript("180911214000_AlterBulkInstructionUpdate", Resources._180911214000_AlterBulkInstructionUpdate),
                    new SqlScript("180917204400_AlterGetIdentitiesSproc_AddIdentityIndexes", Resources._180917204400_AlterGetIdentitiesSproc_AddIdentityIndexes),
                    new SqlScript("181002140000_AlterBulkInstructionUpdate", Resources._181002140000_AlterBulkInstructionUpdate),
                    new SqlScript("181011120000_AlterBulkInstructionUpdate", String.Empty),
                    new SqlScript("181022170000_AlterBulkInstructionUpdate", String.Empty),
                    new SqlScript("181115210000_AlterBulkInstructionUpdate", String.Empty),
                    new SqlScript("181218120000_AlterBulkInstructionUpdate", String.Empty),
                    new SqlScript("190116120000_AlterBulkInstructionUpdate", String.Empty),
                    new SqlScript("190121100000_AlterBulkInstructionUpdate", String.Empty),
                };
            }
        }

        /// <summary>
        /// SQL transient-error detection with exponential backoff: up to 3 retries, delays between
        /// 2 and 20 seconds with a 1 second step, and the first retry made immediately.
        /// </summary>
        static RetryPolicy CreateDefaultPolicy()
        {
            return new RetryPolicy(new SqlDatabaseTransientErrorDetectionStrategy(), new ExponentialBackoff("sqlDefault", 3, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(1), true));
        }

        /// <summary>
        /// The string is parsed into a builder, so a malformed connection string throws from
        /// SqlConnectionStringBuilder before any check here.
        /// </summary>
        public SqlSyncSchema(string connectionString)
            : this(new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString))
        { }

        public SqlSyncSchema(System.Data.SqlClient.SqlConnectionStringBuilder builder)
            : this(builder, CreateDefaultPolicy())
        {
        }

        /// <summary>
        /// Internal so that a retry policy can be injected. A null builder, blank DataSource or
        /// null policy throws ArgumentException, and an empty InitialCatalog throws from the DbFqn
        /// constructor, so the connection string must name a database.
        /// </summary>
        internal SqlSyncSchema(System.Data.SqlClient.SqlConnectionStringBuilder builder, RetryPolicy retryPolicy)
        {
            if (builder == null || string.IsNullOrWhiteSpace(builder.DataSource))
            {
                throw new ArgumentException(nameof(builder));
            }

            if (retryPolicy == null)
            {
                throw new ArgumentException(nameof(retryPolicy));
            }

            this.Logger = SyncRepoLogger.Default;

            // The normalized builder, not the caller's, supplies both the stored connection string
            // and the DbFqn values.
            var b = builder.MakeRobust(SqlConnectionRetryOptions.Default);
            this.ConnectionString = b.ConnectionString;
            this.RetryPolicy = retryPolicy;
            this.DatabaseFqn = new DbFqn(serverFqn: b.DataSource, databaseName: b.InitialCatalog);

            // Logged after all fields are set, so the logger receives the final connection string.
            Logger.CreateSchemaInstance(this.DatabaseFqn, this.ConnectionString);
        }

        /// <summary>
        /// DbUp's EnsureDatabase creates the named database if it does not exist, which the upgrade
        /// needs before it can connect.
        /// </summary>
        internal void EnsureRepository()
        {
            EnsureDatabase.For.SqlDatabase(connectionString: this.ConnectionString);
        }

        // This method serving as a proxy for the UpgradeRepository(IUpgradeLog log) everything is based on 
        // it's just that Badger will use our default Console logger which means they will see messages about any upgrades.
        public void UpgradeRepository()
        {
            this.UpgradeRepository(log: new ConsoleUpgradeLog());
        }

        /// <summary>
        /// Each script runs in its own transaction with a 5-minute timeout, so a failing script
        /// rolls back alone while the scripts before it stay applied and journaled.
        /// </summary>
        internal void UpgradeRepository(IUpgradeLog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            try
            {
                this.Logger.UpgradeDatabaseStart(this.DatabaseFqn, this.ConnectionString);

                var builder = DeployChanges.To
                                           .SqlDatabase(connectionString: this.ConnectionString)
                                           .WithScripts(scriptProvider: new ScriptProvider())
                                           .WithExecutionTimeout(TimeSpan.FromMinutes(value: 5))
                                           .WithTransactionPerScript()
                                           .LogTo(log: log);

                var updateEngine = builder.Build();
                // IsUpgradeRequired compares the provided scripts with the journal by name; when
                // nothing is pending, no script runs, but the start and stop log calls still
                // happen.
                if (updateEngine.IsUpgradeRequired() == true)
                {
                    var result = updateEngine.PerformUpgrade();
                    if (result.Successful == false)
                    {
                        // DbUp reports a failed upgrade through the result instead of throwing, so
                        // the error is thrown here to reach the catch block below.
                        throw result.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception from the try block is logged once and rethrown with its original
                // stack, including errors from building the engine and the one thrown above.
                this.Logger.UpgradeDatabaseFailed(fqn: this.DatabaseFqn, exception: ex);
                // Do not wrap the exception in something else just let it bubble up.
                throw;
            }
            finally
            {
                // Runs after both success and failure, so a failed upgrade logs the failure first
                // and the stop second.
                this.Logger.UpgradeDatabaseStop(fqn: this.DatabaseFqn);
            }
        }
    }
}
