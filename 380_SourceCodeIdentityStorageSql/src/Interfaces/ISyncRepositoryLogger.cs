/*
 * Declares the logging hooks that the SQL identity storage calls around schema creation, database
 * upgrades, sync creation, instruction processing, identity removal and sync-state processing.
 * Most operations come as a Start, Failed and Stop trio keyed by a database name pair or an
 * environment id, so a caller can bracket work and report an exception.
 */
using System;

namespace SourceCode.Identity.Storage.Sql.Interfaces
{
    internal interface ISyncRepositoryLogger
    {
        /// <summary>
        /// Receives the raw connection string; SyncRepoLogger strips inline credentials before
        /// anything is written.
        /// </summary>
        void CreateSchemaInstance(DbFqn dbFqn, string connectionString);
        void UpgradeDatabaseFailed(DbFqn fqn, Exception exception);
        void UpgradeDatabaseStart(DbFqn dbFqn, string connectionString);
        void UpgradeDatabaseStop(DbFqn fqn);
        void CreateSyncInstance(Guid environmentId, string connectionString);
        void ProcessAsyncFailed(Guid environmentId, Exception e);
        void ProcessAsyncStart(Guid environmentId, int instructionCount, string providerInstanceName, string providerName);
        void ProcessAsyncStop(Guid environmentId);
        void RemoveIdentitiesAsyncFailed(Guid environmentId, Exception e);
        void RemoveIdentitiesAsyncStart(Guid environmentId, string registeredInstance, string registeredProvider);
        void RemoveIdentitiesAsyncStop(Guid environmentId);
        void ProcessSyncStateAsyncFailed(Guid environmentId, Exception e);
        void ProcessSyncStateAsyncStart(Guid environmentId, string providerInstanceName, string providerName, string sycnState);
        void ProcessSyncStateAsyncStop(Guid environmentId);
    }
}
