/*
 * Records deployment sessions, resources and per-item progress through stored procedures in the
 * [Deployment] schema of one target database. Session creation and closing, resource calls and
 * reads run at once on a fresh Dac per call. Deployment start, intent changes, model items, log
 * times and item results are built as SqlCommand objects and handed to one AsyncCommandQueue
 * shared by the instance. Procedure parameters are passed as alternating name and value entries in
 * an object array. Several queued methods reject session ids below 1 before queuing.
 */
using SourceCode.ComponentModel;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.IO;
using SourceCode.Logging;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace SourceCode.Deployment.Runtime
{
    internal class SqlDataService : IDataService
    {
        /// <summary>
        /// Action recorded per model item by WriteModelItemStatus, which sends it as its int value.
        /// Member order therefore fixes the stored numbers: CreateNew 0, OverwriteOrNewVersion 1,
        /// UseExisting 2, Exclude 3.
        /// </summary>
        public enum ConflictAction
        {
            CreateNew,
            OverwriteOrNewVersion,
            UseExisting,
            Exclude
        }
        private IDataAccessProvider _dacProvider;
        private int _serverId;
        /// <summary>
        /// Database name passed to every Dac and to the async queue. There is no setter, so every
        /// call on this instance targets the same database.
        /// </summary>
        private string _targetDatabase = "HostServerDB";
        private AsyncCommandQueue _asyncCommandQueue;
        /// <summary>
        /// Only the provider is null-checked, and logger goes straight to the queue. serverId is
        /// stored for CreateSession.
        /// </summary>
        public SqlDataService(IDataAccessProvider dataAccessProvider, int serverId, ILogger logger)
        {
            if (dataAccessProvider == null)
            {
                throw new ArgumentNullException("dataAccessProvider");
            }
            _dacProvider = dataAccessProvider;
            _serverId = serverId;
            _asyncCommandQueue = new AsyncCommandQueue(_dacProvider, _targetDatabase, logger);
        }
        public SqlDataService(int serverId, ILogger logger)
            : this(SqlDataAccessProvider.Default, serverId, logger)
        {
        }
        internal IDataAccessProvider DataAccessProvider
        {
            get
            {
                return _dacProvider;
            }
        }
        internal string TargetDatabase
        {
            get
            {
                return _targetDatabase;
            }
        }
        /// <summary>
        /// Exposes the shared queue's QueueIsExecuting flag, the only view callers have of the
        /// queued writes.
        /// </summary>
        public bool AsyncCommandQueueExecuting
        {
            get
            {
                return _asyncCommandQueue.QueueIsExecuting;
            }
        }
        /// <summary>
        /// Creates a new Dac per call, disposed by each caller's using block; no Dac is kept
        /// between calls.
        /// </summary>
        private Dac CreateDac()
        {
            return new Dac(DataAccessProvider, TargetDatabase);
        }
        public bool ReadDeploymentLoggingSetting()
        {
            using (var dac = CreateDac())
            {
                string result = dac.ExecuteScalar<string>("[Deployment].[GetDeploymentSetting]", new object[]
                   {
                    "Name", "DeploymentLogging"
                   });
                // Logging defaults to on. A null result gives true and "False" gives false. Text
                // that Convert.ToBoolean rejects, such as "yes", throws a FormatException that the
                // empty catch swallows, leaving true.
                bool value = true;
                try
                {
                    value = (result != null) ? Convert.ToBoolean(Convert.ToString(result)) : true;
                }
                catch
                {
                }
                return value;
            }
        }
        public int CreateSession(string sessionName, string sessionOwner)
        {
            using (var dac = CreateDac())
            {
                int? i = dac.ExecuteScalar<int?>("[Deployment].[CreateSession]", new object[] {
                                    "SessionName", sessionName,
                                    "SessionOwner", sessionOwner,
                                    "ServerId", _serverId});
                // A null scalar becomes 0, so a procedure that returns nothing yields session id 0
                // instead of an exception. StartDeployment and the other checked methods reject 0.
                return i.GetValueOrDefault();
            }
        }
        public SessionInfo OpenSession(string sessionName)
        {
            SessionInfo sessionID;
            sessionID = default(SessionInfo);

            // Exists stays false when the reader returns no row. If several rows come back, the
            // last row's values are kept.
            sessionID.Exists = false;
            using (var dac = CreateDac())
            {
                using (IDataReader idr = dac.ExecuteReader("[Deployment].[OpenSession]", new object[] {
                    "SessionName", sessionName}))
                {
                    while (idr.Read())
                    {
                        sessionID.Exists = true;
                        sessionID.ServerId = idr.GetInt32(0);
                        sessionID.ServerName = idr.GetString(1);
                        // For backwards compatability, we need to test is the Owner is there in the procedure call
                        if (idr.FieldCount > 2)
                        {
                            // With only two columns, Owner keeps its default.
                            sessionID.Owner = idr.GetString(2);
                        }
                    }
                }
            }
            return sessionID;
        }
        public void StartDeployment(int sessionID
                                    , string sessionName
                                    , string sessionOwner
                                    , bool noAnalyze
                                    , int userIntent
                                    , bool deployAsSystem
                                    , int resourceId)
        {
            // Ids below 1 throw before a command is built, so nothing is queued for an invalid
            // session.
            if (sessionID < 1)
            {
                throw new ArgumentNullException("sessionID");
            }
            SqlCommand cmd = new SqlCommand("[Deployment].[StartDeployment]", new object[] {
                                "SessionID", sessionID,
                                "SessionName", sessionName,
                                "SessionOwner", sessionOwner,
                                "NoAnalyze", noAnalyze,
                                "UserIntent", userIntent,
                                "DeployAsSystem", deployAsSystem,
                                "ResourceId", resourceId});
            // The command goes to the shared async queue rather than running on a Dac here, unlike
            // the session and resource calls.
            _asyncCommandQueue.QueueCommand(cmd);
        }
        public void UpdateDeploymentIntent(int sessionID, int userIntent)
        {
            if (sessionID < 1)
            {
                throw new ArgumentNullException("sessionID");
            }
            SqlCommand cmd = new SqlCommand("[Deployment].[UpdateDeploymentIntent]", new object[] {
                                "SessionID", sessionID,
                                "UserIntent", userIntent});
            _asyncCommandQueue.QueueCommand(cmd);
        }
        public void CloseSession(string sessionName)
        {
            using (var dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Deployment].[CloseSession]", new object[] {
                                    "SessionName", sessionName});
            }
        }
        public int CreateResource(string resourceName)
        {
            using (var dac = CreateDac())
            {
                int? i = dac.ExecuteScalar<int?>("[Deployment].[CreateResource]", new object[] {
                                "Name", resourceName});
                // Same null-to-0 rule as CreateSession: when no id is returned, the result is 0.
                return i.GetValueOrDefault();
            }
        }
        public void WriteToResource(int resourceId, byte[] buffer)
        {
            using (var dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Deployment].[WriteToResource]", new object[] {
                                "Id", resourceId,
                                "Binary", buffer});
            }
        }
        public void DeleteResource(int streamId)
        {
            using (var dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Deployment].[DeleteResource]", new object[] {
                                "Id", streamId});
            }
        }
        public Stream GetResource(int resourceId)
        {
            using (var dac = CreateDac())
            {
                using (var stream = dac.ExecuteStream("[Deployment].[GetResource]", new object[] { "Id", resourceId }))
                {
                    // since we are not using this yet, we can copy the stream into memory and return the copy with the
                    // transaction that was calling the sp
                    var res = new MemoryStream();
                    // The database stream is copied in full into memory before the Dac and its
                    // stream are disposed, so the returned MemoryStream stays readable afterwards.
                    // CopyTo leaves its position at the end, so a caller must seek to 0 before
                    // reading.
                    stream.CopyTo(res);
                    return res;
                }
            }
        }

        /// <summary>
        /// Same copy-to-memory pattern as GetResource, using the GrabResource procedure; the
        /// returned stream's position is also at the end.
        /// </summary>
        public Stream GrabResource(int resourceId)
        {
            using (var dac = CreateDac())
            {
                using (var stream = dac.ExecuteStream("[Deployment].[GrabResource]", new object[] { "Id", resourceId }))
                {
                    // since we are not using this yet, we can copy the stream into memory and return the copy with the
                    // transaction that was calling the sp
                    var res = new MemoryStream();
                    stream.CopyTo(res);
                    return res;
                }
            }
        }
        public void CreateModelItems(int sessionId, IModel model)
        {
            if (sessionId < 1)
            {
                throw new ArgumentNullException("sessionId");
            }

            // The cast requires model to implement IModelItemContainer. Only ComplexType members
            // flagged Serialize are sent, one queued command each, so a model with three such
            // types queues three commands. Each of them must have a non-null BaseType, because its
            // name and namespace are read.
            foreach (ComplexType ct in ((IModelItemContainer)model).Members.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Serialize)))
            {   
                bool instOrExt = ct.Flags.Contains(ComplexTypeFlags.External);
                SqlCommand cmd = new SqlCommand("[Deployment].[CreateModelItem]", new object[] {
                                    "DeploymentID", sessionId,
                                    "ModelItemID", ct.Id,
                                    "IsExternal", instOrExt,
                                    "Name", ct.Name,
                                    "Namespace", ct.Namespace,
                                    "BaseTypeName", ct.BaseType.Name,
                                    "BaseTypeNamespace", ct.BaseType.Namespace
                                });

                _asyncCommandQueue.QueueCommand(cmd);
            }
        }
        public void UpdateDeploymentLogStartTime(int sessionID)
        {
            if (sessionID < 1)
            {
                throw new ArgumentNullException("sessionID");
            }
            SqlCommand cmd = new SqlCommand("[Deployment].[UpdateDeploymentLogStartTime]", new object[] {
                                "SessionID", sessionID,
                                "DeployStartDateUTC", DateTime.UtcNow});
            _asyncCommandQueue.QueueCommand(cmd);
        }
        public void UpdateDeploymentLogEndTime(int sessionID)
        {
            if (sessionID < 1)
            {
                throw new ArgumentNullException("sessionID");
            }
            SqlCommand cmd = new SqlCommand("[Deployment].[UpdateDeploymentLogEndTime]", new object[] {
                                "SessionID", sessionID,
                                "DeployEndDateUTC", DateTime.UtcNow});
            _asyncCommandQueue.QueueCommand(cmd);
        }
       
        public void WriteItemDeployment(int sessionId, UInt32 modelItemID, int sequenceNr, string targetItemName, string targetItemNamespace)
        {
            using (var dac = CreateDac())
            {
                // New item rows are sent with status Unknown. Unlike the methods above, sessionId
                // is not range-checked here.
                SqlCommand cmd = new SqlCommand("[Deployment].[WriteItemDeployment]", new object[] {
                                    "deploymentID", sessionId,
                                    "modelItemID", modelItemID,
                                    "sequenceNr", sequenceNr,
                                    "status", DeploymentResultStatus.Unknown,
                                    "targetItemName", targetItemName,
                                    "targetItemNamespace", targetItemNamespace});

                _asyncCommandQueue.QueueCommand(cmd);
            }
        }
        public void WriteItemDeploymentResult(int sessionId, UInt32 modelItemID, DeploymentResultStatus status, TimeSpan duration, string message, string stackTrace)
        {
            using (var dac = CreateDac())
            {
                // duration is sent as TimeSpan.ToString() text; for example, 1.5 seconds becomes
                // "00:00:01.5000000".
                SqlCommand cmd = new SqlCommand("[Deployment].[WriteDeploymentResult]", new object[] {
                                    "deploymentID", sessionId,
                                    "modelItemID", modelItemID,
                                    "status", status,
                                    "duration", duration.ToString(),
                                    "message", message,
                                    "stackTrace", stackTrace});

                _asyncCommandQueue.QueueCommand(cmd);
            }
        }
        public void WriteModelItemStatus(int sessionId, ComparisonResult comparisonResult)
        {
            // Writes only when the source is a ComplexType flagged Serialize. A null
            // comparisonResult, a null source or any other source type sends nothing. The target
            // name and namespace fall back to the source's when there is no target. The source's
            // base type name is passed as argument {0} to the message format.
            if (comparisonResult?.Source is ComplexType && ((ComplexType)comparisonResult?.Source).Flags.Contains(ComplexTypeFlags.Serialize))
            {
                using (var dac = CreateDac())
                {
                    // Only complex types are supported
                    SqlCommand cmd = new SqlCommand("[Deployment].[WriteModelItemStatus]", new object[] {
                                        "deploymentID", sessionId,
                                        "modelItemID", comparisonResult.SourceId,
                                        "action", (int)DetermineAction(comparisonResult),
                                        "status", (int)comparisonResult.Type,
                                        "targetItemName", comparisonResult.Target?.Name ?? comparisonResult.Source?.Name,
                                        "targetItemNamespace", comparisonResult.Target?.Namespace ?? comparisonResult.Source?.Namespace,
                                        "message", string.Format(comparisonResult.Message, ((ComplexType)comparisonResult?.Source)?.BaseType?.Name),
                                        "stackTrace", comparisonResult?.Exception?.StackTrace
                                     });

                    _asyncCommandQueue.QueueCommand(cmd);
                }
            }
        }
        /// <summary>
        /// Checks run in order and the first match wins. Because &amp;&amp; binds tighter than ||,
        /// the second test reads as (Resolved and DoesNotExist) or (OverwriteOrSaveAsNew and
        /// Exists). Examples: Excluded status gives Exclude whatever the resolution; Resolved with
        /// DoesNotExist gives OverwriteOrNewVersion; UseExisting on an item that Exists gives
        /// UseExisting. A DoesNotExist item whose status is neither Resolved nor Excluded falls
        /// through to CreateNew.
        /// </summary>
        private ConflictAction DetermineAction(ComparisonResult result)
        {
            ConflictAction action;
            if (result.Status == ComparisonResultStatus.Excluded)
            {
                action = ConflictAction.Exclude;
            }
            else if (result.Status == ComparisonResultStatus.Resolved && result.Type == ValidationResultType.DoesNotExist 
                     || result.Resolution == ConflictResolution.OverwriteOrSaveAsNew && result.Type == ValidationResultType.Exists)
            {
                action = ConflictAction.OverwriteOrNewVersion;
            }
            else if (result.Resolution == ConflictResolution.UseExisting && result.Type == ValidationResultType.Exists)
            {
                action = ConflictAction.UseExisting;
            }
            else
            {
                action = ConflictAction.CreateNew;
            }
            return action;
        }
    }
}
