/*
 * Declares the data store operations behind sessions. Session records are created, opened and
 * closed by name, and deployment log entries are keyed by the numeric session id. It also covers
 * per-item deployment results and comparison status, and stored resources that are created by
 * name, written from byte buffers and read back as streams.
 */
using System;
using SourceCode.ComponentModel;
using TimeSpan = System.TimeSpan;
using System.IO;

namespace SourceCode.Deployment.Runtime
{
    internal interface IDataService
    {
        /// <summary>
        /// Returns the numeric id that SessionManager stores as the session's SessionID and later
        /// passes to the id-based logging calls.
        /// </summary>
        int CreateSession(string sessionName, string sessionOwner);
        SessionInfo OpenSession(string sessionName);
        void CloseSession(string sessionName);
        void StartDeployment(int sessionID, string sessionName, string sessionOwner, bool noAnalyze, int userIntent, bool deployAsSystem, int streamId);
        void UpdateDeploymentIntent(int sessionID, int userIntent);
        bool ReadDeploymentLoggingSetting();

        int CreateResource(string resourceName);
        void WriteToResource(int resourceId, byte[] buffer);
        Stream GetResource(int resourceId);
        Stream GrabResource(int resourceId);

        void CreateModelItems(int sessionId, IModel model);

        void UpdateDeploymentLogStartTime(int sessionID);
        void UpdateDeploymentLogEndTime(int sessionID);
        void WriteItemDeploymentResult(int sessionId, uint modelItemID, DeploymentResultStatus status, TimeSpan duration, string message, string stackTrace);
        void WriteItemDeployment(int sessionId, uint modelItemID, int sequenceNr, string targetItemName, string targetItemNamespace);

        void WriteModelItemStatus(int sessionId, ComparisonResult result);
    }
}
