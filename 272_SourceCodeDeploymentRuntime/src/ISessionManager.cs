/*
 * Declares the session operations the deployment runtime uses. They get a context for a named
 * session, record deployment start, model items and log times by session name, and write per-item
 * deployment entries, results and comparison status by numeric session id.
 */
using System;
using SourceCode.ComponentModel;
using static SourceCode.ComponentModel.LoggingData;

namespace SourceCode.Deployment.Runtime
{
    internal interface ISessionManager
    {
        SessionContext GetSessionContext(String sessionName);

        void StartDeployment(String name, int resourceId);
        void CreateModelItems(String name, IModel model);

        void UpdateDeploymentLogStartTime(string sessionName);
        void UpdateDeploymentLogEndTime(string sessionName);
        void LogItemDeploymentResult(int sessionId, uint modelItemID, DeploymentResultStatus status, TimeSpan duration, string message, string stackTrace);
        void LogItemDeployment(int sessionId, uint modelItemID, int sequenceNr, string targetItemName, string targetItemNamespace);
        void WriteModelItemStatus(int sessionId, ComparisonResult result);
    }
}
