/*
 * Defines the provider's logging hooks, with every call taking the environment id as its first
 * argument. Query execution, sync, status change and sync-instruction processing each get a start,
 * a failure (with the exception) and a stop call. ExecuteQueryStop and
 * ProcessSyncInstructionsStart both receive the ChangeLogResult.
 */
using System;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.SP.Entities;

namespace SourceCode.Sync.Providers.SP
{
    /// <summary>
    /// SPO Provider Logging interface.
    /// </summary>
    internal interface ISpoProviderLogger
    {
        void ExecuteQueryStart(Guid environmentId, IProviderContext providerContext);

        void ExecuteQueryFailed(Guid environmentId, Exception e);

        void ExecuteQueryStop(Guid environmentId, ChangeLogResult changeLogResult);

        void SyncStart(Guid environmentId, ISyncContext context);

        void SyncFailed(Guid environmentId, Exception e);

        void SyncStop(Guid environmentId);

        void StatusChangedStart(Guid environmentId, StatusInfo status);

        void StatusChangedFailed(Guid environmentId, Exception e);

        void StatusChangedStop(Guid environmentId);

        void ProcessSyncInstructionsStart(Guid environmentId, ChangeLogResult changeLogResult, ISyncContext syncContext);

        void ProcessSyncInstructionsFailed(Guid environmentId, Exception e);

        void ProcessSyncInstructionsStop(Guid environmentId);
        /// <summary>
        /// Site group and user fetches have only start and stop hooks, with no failure hook, and
        /// the start call receives the query URI.
        /// </summary>
        void GetSiteGroupsStart(Guid environmentId, string queryUri);
        void GetSiteGroupsStop(Guid environmentId);
        void GetSiteUsersStart(Guid environmentId, string queryUri);
        void GetSiteUsersStop(Guid environmentId);
    }
}
