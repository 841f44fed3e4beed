/*
 * Adapts SharePoint Online sync events into text entries on an injected general sync logger. Each
 * Start and Stop method writes an info entry and each Failed method writes an error entry, and all
 * of them tag the text with the environment id through the two private formatters at the end.
 * Every call passes the wrapped logger's own ToString() result as the first argument. Counts taken
 * from change-log results and status snapshots are placed in the message text.
 */
using System;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Providers.SP
{
    public class SpoSyncProviderLogger : ISpoProviderLogger
    {
        /// <summary>
        /// This is the only state, and every method delegates to it. The constructor does not check
        /// it, so a null logger only fails, with a NullReferenceException, at the first logging
        /// call.
        /// </summary>
        private readonly ISyncProviderLogger _syncProviderLogger;

        public SpoSyncProviderLogger(ISyncProviderLogger syncProviderLogger)
        {
            _syncProviderLogger = syncProviderLogger;
        }

        public void ExecuteQueryFailed(Guid environmentId, Exception e)
        {
            // Only the exception's Message is logged, not its type or stack trace, so this writes
            // "EnvironmentId: <guid>, Error - <message>". A null exception throws while its
            // Message is being read.
            _syncProviderLogger.LogErrorMessage(_syncProviderLogger.ToString(), this.ConcateErrorMessage(environmentId, e.Message));
        }

        public void ExecuteQueryStart(Guid environmentId, IProviderContext providerContext)
        {
            // The context object is not formatted: the literal text "providerContext" becomes the
            // message.
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId, "providerContext"));
        }

        public void ExecuteQueryStop(Guid environmentId, Entities.ChangeLogResult changeLogResult)
        {
            // The null-conditional on changeLogResult means a null result logs empty counts, as in
            // "ChangeLogEntries: , ChangedGroupIds: , ChangedUserIds: ". The lists after it are
            // read without a null check, so a non-null result that holds a null list still throws.
            string message = $"ChangeLogEntries: {changeLogResult?.ChangeLogEntries.Count}, ChangedGroupIds: {changeLogResult?.ChangedGroupIds.Count}, ChangedUserIds: {changeLogResult?.ChangedUserIds.Count}";
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId, message));
        }

        public void GetSiteGroupsStart(Guid environmentId, string queryUri)
        {
            string message = $"Uri: {queryUri}";
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId, message));
        }

        public void GetSiteGroupsStop(Guid environmentId)
        {
            // Stop entries pass no message, so the default null becomes an empty string and the
            // text ends with "Message - ".
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId));
        }

        public void GetSiteUsersStart(Guid environmentId, string queryUri)
        {
            string message = $"Uri: {queryUri}";
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId, message));
        }

        public void GetSiteUsersStop(Guid environmentId)
        {
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId));
        }

        public void ProcessSyncInstructionsFailed(Guid environmentId, Exception e)
        {
            _syncProviderLogger.LogErrorMessage(_syncProviderLogger.ToString(), this.ConcateErrorMessage(environmentId, e.Message));
        }

        public void ProcessSyncInstructionsStart(Guid environmentId, Entities.ChangeLogResult changeLogResult, ISyncContext syncContext)
        {
            // Unlike ExecuteQueryStop, there is no null-conditional here, so a null
            // changeLogResult throws before anything is logged.
            string message = $"ChangeLogEntries: {changeLogResult.ChangeLogEntries.Count}, ChangedGroupIds: {changeLogResult.ChangedGroupIds.Count}, ChangedUserIds: {changeLogResult.ChangedUserIds.Count}";
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId, message));
        }

        public void ProcessSyncInstructionsStop(Guid environmentId)
        {
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId));
        }

        public void StatusChangedFailed(Guid environmentId, Exception e)
        {
            _syncProviderLogger.LogErrorMessage(_syncProviderLogger.ToString(), this.ConcateErrorMessage(environmentId, e.Message));
        }

        public void StatusChangedStart(Guid environmentId, StatusInfo status)
        {
            // CurrentStatus is written by its enum name, and the three counts come from the same
            // StatusInfo snapshot.
            string message = $"Status: {status.CurrentStatus.ToString()}, IdentityCount: {status.IdentityCount}, PropertyCount: {status.PropertyCount}, LinkCount: {status.LinkCount}";
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId, message));
        }

        public void StatusChangedStop(Guid environmentId)
        {
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId));
        }

        public void SyncFailed(Guid environmentId, Exception e)
        {
            _syncProviderLogger.LogErrorMessage(_syncProviderLogger.ToString(), this.ConcateErrorMessage(environmentId, e.Message));
        }

        public void SyncStart(Guid environmentId, ISyncContext context)
        {
            // As in ExecuteQueryStart, the literal word "context" is logged instead of any data
            // from the sync context.
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId, "context"));
        }

        public void SyncStop(Guid environmentId)
        {
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), this.ConcateInfoMessage(environmentId));
        }

        /// <summary>
        /// A null message becomes empty, so id X with "Uri: a" gives "EnvironmentId: X, Message -
        /// Uri: a".
        /// </summary>
        private string ConcateInfoMessage(Guid environmentId, string messageString = null)
        {
            return $"EnvironmentId: {environmentId}, Message - {(messageString ?? string.Empty)}";
        }

        /// <summary>
        /// Same shape as the info formatter, but the label is "Error - ", which lets failures be
        /// told apart in the shared log.
        /// </summary>
        private string ConcateErrorMessage(Guid environmentId, string messageString = null)
        {
            return $"EnvironmentId: {environmentId}, Error - {(messageString ?? string.Empty)}";
        }
    }
}
