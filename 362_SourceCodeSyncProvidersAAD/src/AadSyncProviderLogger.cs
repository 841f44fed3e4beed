/*
 * Adapts IAadClientLogger to an ISyncProviderLogger, turning each sync-client event into one line
 * of the form "EnvironmentId: {id}, Source: {details}", or "Error: {message}" for failures. Each
 * public method formats its own details and passes them, with the wrapped logger's ToString() as
 * the first argument, to LogInfoMessage or LogErrorMessage. Null page info or instruction values
 * print as empty text through null-conditional access.
 */
using System;
using System.Linq;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Providers.AAD
{
    internal class AadSyncProviderLogger : IAadClientLogger
    {
        private readonly ISyncProviderLogger _syncProviderLogger;

        public AadSyncProviderLogger(ISyncProviderLogger syncProviderLogger)
        {
            // The wrapped logger is required; every method writes through it.
            _syncProviderLogger = syncProviderLogger ?? throw new ArgumentNullException(nameof(syncProviderLogger));
        }

        public void ExecuteDifferentialQueryStart(Guid environmentId, Uri baseUrl)
        {
            // Only absolute URIs are printed. BuildStartingDiffQuery returns a relative URI, so
            // the start of a run logs just "Uri:".
            string source = baseUrl?.IsAbsoluteUri == true ? "Uri:" + baseUrl.AbsoluteUri : "Uri:";
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }

        public void ExecuteDifferentialQueryStop(Guid environmentId, int pageCount)
        {
            // pageCount is the last page index plus one, as computed by the caller's finally
            // block.
            string source = string.Format("PageCount:{0}", pageCount);
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }

        public void ExecuteSyncQueryStart(Guid environmentId, int pageIndex, Uri queryUri)
        {
            // The first page uses the relative starting query and logs "Uri:, PageIndex:0"; later
            // pages follow absolute next links and show the full URI.
            string queryUriSource = queryUri?.IsAbsoluteUri == true ? "Uri:" + queryUri.AbsoluteUri : "Uri:";
            string source = $"{queryUriSource}, PageIndex:{pageIndex}";
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }

        public void ExecuteSyncQueryStop(Guid environmentId, AadPageInfo pageInfo)
        {
            // A null pageInfo makes every nullable argument null, which string.Format renders as
            // empty, e.g. "PageIndex:, IdentityCount:, ...".
            string source = string.Format("PageIndex:{0}, IdentityCount:{1}, PropertyCount:{2}, LinkCount:{3}",
                pageInfo?.PageIndex, pageInfo?.IdentityCount, pageInfo?.PropertyCount, pageInfo?.LinkCount);
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }

        public void GetOAuthTokenStart(Guid environmentId, string authEndpoint, string clientId)
        {
            // Null strings concatenate as empty text, so no argument check is needed here.
            string source = "EndPoint:" + authEndpoint + ", ClientId:" + clientId;
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }

        public void GetOAuthTokenStop(Guid environmentId)
        {
            // Stop events carry no details, so the line ends with "Source: ".
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: null
            ));
        }

        public void InvokeCallbackStart(Guid environmentId, string callbackName, AadPageInfo pageInfo)
        {
            string source = string.Format("CallbackName:{0}, PageIndex:{1}, IdentityCount:{2}, PropertyCount:{3}, LinkCount:{4}",
                callbackName, pageInfo?.PageIndex, pageInfo?.IdentityCount, pageInfo?.PropertyCount, pageInfo?.LinkCount);
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }

        public void InvokeCallbackStop(Guid environmentId)
        {
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: null
            ));
        }

        public void QueryFailed(Guid environmentId, Exception e)
        {
            // e must be non-null, since its Message is read directly.
            _syncProviderLogger.LogErrorMessage(_syncProviderLogger.ToString(), ConcatErrorMessage(
                environmentId: environmentId,
                errorMessage: e.Message
            ));
        }

        public void QueryStart(Guid environmentId, Uri queryUri, string accessToken)
        {
            // Logs only the URI in the same absolute-only form as ExecuteSyncQueryStart.
            string source = queryUri?.IsAbsoluteUri == true ? "Uri:" + queryUri.AbsoluteUri : "Uri:";
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }

        public void QueryStop(Guid environmentId)
        {
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: null
            ));
        }

        public void WriteInstruction(Guid environmentId, IdentityInstruction instruction)
        {
            // Name, DisplayName, Email, Identity type
            string source = "Name:" + instruction?.Name + ", DisplayName:" + instruction?.DisplayName + ", Email:" + instruction?.Email
                            + ", IdentityType:" + instruction?.IdentityType + ", IdentityStatus:" + instruction?.IdentityStatus;
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }

        public void WriteInstruction(Guid environmentId, PropertyInstruction instruction)
        {
            // property count, operation
            string source = string.Format("PropertyCount:{0}, SyncOperation:{1}", instruction?.Properties.Count, instruction?.Operation);
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }

        public void WriteInstruction(Guid environmentId, LinkInstruction instruction)
        {
            // linked keys count, operation, type
            string source = string.Format("LinkedKeys:{0}, SyncOperation:{1}, LinkType:{2}", instruction?.LinkedKeys.Count, instruction?.SyncOperation, instruction.LinkType);
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }

        /// <summary>
        /// A null source gives "EnvironmentId: {guid}, Source: " with the Guid in its default
        /// hyphenated format.
        /// </summary>
        private string ConcatInfoMessage(Guid environmentId, string source = null)
        {
            return string.Format("EnvironmentId: {0}, Source: {1}",
                environmentId, source ?? string.Empty);
        }

        /// <summary>
        /// Same layout as ConcatInfoMessage, but with an "Error:" label; a null message prints as
        /// empty.
        /// </summary>
        private string ConcatErrorMessage(Guid environmentId, string errorMessage = null)
        {
            return string.Format("EnvironmentId: {0}, Error: {1}",
                environmentId, errorMessage ?? string.Empty);
        }

        public void QueryResponseJson(Guid environmentId, string json)
        {
            // The whole response body is written to the info log, prefixed with "json:".
            string source = "json:" + json;
            _syncProviderLogger.LogInfoMessage(_syncProviderLogger.ToString(), ConcatInfoMessage(
                environmentId: environmentId,
                source: source
            ));
        }
    }
}
