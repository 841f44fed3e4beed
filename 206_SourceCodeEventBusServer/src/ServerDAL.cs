/*
 * Wraps the server's database calls, each through a new Dac on the EventBusDB connection that is
 * disposed when the call ends. Most calls run a stored procedure in the Eventbus schema and read
 * EventQueueProcessing.ServiceID and the polling settings at call time, so those must be set
 * before polling, processing or refreshing. Events are fetched by GetEventsToProcess and
 * ProcessEvent, then moved to and from log tables and given status updates, while
 * SaveEventInstance stores a new instance with its serialized policy mappings. Most methods log
 * failures through ServerImplimentation.logMessage and return null, false, 0 or -1 rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data.SqlClient;
using SourceCode.EventBus.Common;
using SourceCode.Data;

namespace SourceCode.EventBus.Server
{
    public class ServerDAL
    {
        private const string className = "ServerDAL";
        private const string _connectionName = "EventBusDB";
        #region "Connectivity"

	    /// <summary>
	    /// Returns true without opening a connection or touching the database.
	    /// </summary>
	    internal static bool TestConnectivity()
	    {
			return true;
		}

		/// <summary>
		/// Each caller wraps the returned Dac in a using block, so no connection is shared between
		/// calls.
		/// </summary>
		internal static Dac CreateDac()
		{
			return new Dac(_connectionName);
		}

        #endregion "Connectivity"

        #region "Register/UnRegister"

        /// <summary>
        /// Returns the ID the insert procedure yields for this machine's name, logging message 7013
        /// with that ID. Any exception is logged as 7498 and turned into -1, so callers must treat
        /// -1 as a failed registration.
        /// </summary>
        internal static int RegisterService()
        {
            int serviceId = 0;
            try
            {
                using (Dac dac = CreateDac())
                {
                    serviceId = dac.ExecuteScalar<int>("[Eventbus].[sInsertServiceRegister]", "MachineName", Environment.MachineName);
                    ServerImplimentation.logMessage("ServerDAL.RegisterService", 7013, serviceId.ToString(), Environment.MachineName);
                    return serviceId;
                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage("ServerDAL.RegisterService", 7498, ex.ToString());
                return -1;
            }
        }

        /// <summary>
        /// Deletes the registration row for EventQueueProcessing.ServiceID inside a transaction and
        /// then logs 7012. Unlike most methods here, it logs nothing on failure: the catch
        /// rethrows, so errors reach the caller.
        /// </summary>
        internal static void UnRegisterService()
        {
            try
            {
                using (Dac dac = CreateDac())
                {
                    dac.ExecuteInTransaction(x =>
                    {
                        dac.ExecuteNonQuery("[Eventbus].[sDeleteServiceRegister]", "ServiceID", EventQueueProcessing.ServiceID);
                        x.Commit();
                    });

                    ServerImplimentation.logMessage("ServerDAL.UnRegisterService", 7012, EventQueueProcessing.ServiceID.ToString());
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion "Register/UnRegister"

        #region "Poll Service"

        /// <summary>
        /// Asks for up to _eventBufferSize events for this service, passing _eventPollingInterval
        /// as the timeout. Callers only need to check for null, because an empty result is also
        /// returned as null.
        /// </summary>
        internal static DataTable GetEventsToProcess()
        {
            DataTable events = null;

            try
            {
                using (Dac dac = CreateDac())
                {
                    using (IDataReader reader = dac.ExecuteReader("[Eventbus].[sGetExecutionEvents]", "ServiceID", EventQueueProcessing.ServiceID,
                        "EventBatchCount", EventQueueProcessing._eventBufferSize,
                        "TimeOut", EventQueueProcessing._eventPollingInterval))
                    {
                        events = new DataTable("EventQueueItems");
                        events.Load(reader);
                        // With zero rows the table is dropped, so "nothing to do" and "call
                        // failed" both look like null to the caller.
                        if (events.Rows.Count == 0) events = null;
                    }
                }
                return events;
            }
            catch (SqlException ex)
            {

                // Only a SqlException whose ErrorCode matches this value is logged, as message
                // 7497; every other SqlException returns null without any log entry.
                if (ex.ErrorCode.ToString() == "-2146232060")
                {
                    ServerImplimentation.logMessage("ServerDAL.GetEventsToProcess", 7497);
                }
                return null;

            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage("ServerDAL.GetEventsToProcess", 7498, ex.ToString());
                // Only this general error path turns the polling timer back on; the SqlException
                // path above returns without touching it.
                EventQueueProcessing._getEventFromQueueTimer.Enabled = true;
                return null;
            }
            
        }

        

        /// <summary>
        /// Runs the processing procedure for one event instance and returns the rows it produces,
        /// or null when there are none. The procedure also reports through refFastPoll whether the
        /// caller should poll again quickly.
        /// </summary>
        internal static DataTable ProcessEvent(int ID,out Boolean fastPoll)
        {
            DataTable events = null;
            // fastPoll is set to false first, so every error path below leaves it false.
            fastPoll = false;

            try
            {
                DbRefValue<bool> refFastPoll = DbRefValue.Create<bool>();
                using (Dac dac = CreateDac())
                {
                    
                    using (IDataReader reader = dac.ExecuteReader("[Eventbus].[sProcessEvent]",
                        "ServiceID", EventQueueProcessing.ServiceID, "CustomEventInstanceID", ID,
                        "TimeOut", EventQueueProcessing._eventPollingInterval,
                        "FastPoll", refFastPoll))
                        
                    {
                        events = new DataTable("EventQueueItems");
                        events.Load(reader);
                        if (events.Rows.Count == 0) events = null;
                    }
                }
                // The FastPoll value is read only after the reader and the Dac have been disposed.
                // It is copied out only when the whole call succeeded.
                fastPoll = refFastPoll.Result;
                return events;
            }
            
            catch (SqlException ex)
            {

                // This is the same ErrorCode test as in GetEventsToProcess, compared here as an
                // int rather than as a string.
                if (ex.ErrorCode == -2146232060)
                {
                    ServerImplimentation.logMessage("ServerDAL.ProcessEvent", 7497);
                }
                return null;

            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage("ServerDAL.ProcessEvent", 7498, ex.ToString());
                return null;
            }
        }

        #endregion "End Poll Service"

        #region "Event Instances"

        /// <summary>
        /// Stores a resolved custom event and returns the new instance ID, or 0 on any failure. A
        /// single transaction inserts the instance row first, then one mapping row per condition
        /// mapping and one per action mapping. Every mapping row uses the ID from the first insert.
        /// Commit is reached only after every insert succeeds. For example, two condition mappings
        /// and one action mapping give four procedure calls and then one commit.
        /// </summary>
        public static int SaveEventInstance(ResolvedCustomEvent resolvedCustomEvent)
        {
            int customEventInstanceID = 0;
            try
            {

                using (Dac dac = CreateDac())
                {
                    try
                    {

                        dac.ExecuteInTransaction(x =>
                        {
                            // The lambda assigns the captured customEventInstanceID, which is why
                            // it is declared outside the transaction.
                            customEventInstanceID = dac.ExecuteScalar<int>("[Eventbus].[sInsertCustomEventInstance]",
                                "CustomEventID", resolvedCustomEvent.CustomEventID, "CustomEventInstanceGuid", resolvedCustomEvent.CustomEventInstanceGuid, "LogID", resolvedCustomEvent.LogID);

                            foreach (ResolvedPolicyMapping resolvedPolicyMapping in resolvedCustomEvent.ConditionResolvedPolicyMapping)
                            {
                                dac.ExecuteNonQuery("[Eventbus].[sInsertEventPolicyMappingInstance]", new object[]
                                {
                                    "CustomEventInstanceID", customEventInstanceID,
                                    "EventPolicyMappingID", resolvedPolicyMapping.ID,
                                    "PolicyTypeID", resolvedPolicyMapping.PolicyTypeID,
                                    "ResolvedData", SerializeResolvedPolicyMapping(resolvedPolicyMapping),
                                    "LogID", resolvedPolicyMapping.LogID
                                });
                            }

                            foreach (ResolvedPolicyMapping resolvedPolicyMapping in resolvedCustomEvent.ActionResolvedPolicyMapping)
                            {
                                dac.ExecuteNonQuery("[Eventbus].[sInsertEventPolicyMappingInstance]", new object[]
                                {
                                    "CustomEventInstanceID", customEventInstanceID,
                                    "EventPolicyMappingID", resolvedPolicyMapping.ID,
                                    "PolicyTypeID", resolvedPolicyMapping.PolicyTypeID,
                                    "ResolvedData", SerializeResolvedPolicyMapping(resolvedPolicyMapping),
                                    "LogID", resolvedPolicyMapping.LogID
                                });

                            }
                            x.Commit();
                        });


                        return customEventInstanceID;
                    }
                    catch (Exception ex)
                    {
                        // This catches failures inside the transaction call and logs them as 7498.
                        ServerImplimentation.logMessage("ServerDAL.SaveEventInstance", 7498, ex.ToString());
                        return 0;
                    }
                }
            }catch(Exception ex)
            {
                // This outer catch handles failures that escape the inner one, such as creating
                // the Dac. It logs a debug message straight through _logger instead of using
                // logMessage.
                ServerImplimentation._logger.LogDebugMessage("SaveEventInstance", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns true only if the move procedure changed at least one row and the transaction was
        /// committed.
        /// </summary>
        internal static bool MoveCustomEventInstanceToLog(int customEventInstanceID, DateTime nextExecutionDate)
        {
            try
            {
                
                        Boolean result = false;
                using (Dac dac = CreateDac())
                {

                    dac.ExecuteInTransaction(x =>
                    {
                        // When no row is affected, message 7017 is logged and the lambda returns
                        // before Commit, so result stays false.
                        if (dac.ExecuteNonQuery("[Eventbus].[sMoveCustomEventInstanceToLog]", "CustomEventInstanceID", customEventInstanceID, "NextExecutionDate", DateTime.Now) == 0)
                        {
                            ServerImplimentation.logMessage("ServerDAL.MoveCustomEventInstanceToLog", 7017, customEventInstanceID.ToString());
                            return;
                        }
                        result = true;
                        x.Commit();
                    });
                }

                

                return result;
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage("ServerDAL.MoveCustomEventInstanceToLog", 7498, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns the scalar the move procedure yields for the logged instance, or -1 after
        /// logging an exception.
        /// </summary>
        internal static int MoveCustomEventInstanceFromLog(int logCustomEventInstanceID)
        {
            try
            {
                using (Dac dac = CreateDac())
                {
                    int customEventInstanceID = 0;
                    dac.ExecuteInTransaction(x =>
                    {
                        customEventInstanceID = dac.ExecuteScalar<int>("[Eventbus].[sMoveCustomEventInstanceFromLog]", "logCustomEventInstanceID", logCustomEventInstanceID);
                        x.Commit();
                    });
                    return customEventInstanceID;

                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage("ServerDAL.MoveCustomEventInstanceFromLog", 7498, ex.ToString());
                return -1;
            }
        }

        /// <summary>
        /// This follows the same pattern as MoveCustomEventInstanceToLog: zero affected rows log
        /// 7018, skip the commit and return false.
        /// </summary>
        internal static Boolean UpdateLogCustomEventInstanceStatus(int customEventInstanceID, int statusID)
        {
            try
            {
                
                        bool result = false;
                using (Dac dac = CreateDac())
                {
                    

                    dac.ExecuteInTransaction(x =>
                    {
                        if (dac.ExecuteNonQuery("[Eventbus].[sUpdateLogCustomEventInstanceStatus]", "CustomEventInstanceID", customEventInstanceID, "StatusID", statusID) == 0)
                        {
                            ServerImplimentation.logMessage("ServerDAL.UpdateLogCustomEventInstanceStatus", 7018, customEventInstanceID.ToString());
                            return;
                        }
                        result = true;
                        x.Commit();
                    });
                    return result;
                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage("ServerDAL.UpdateLogCustomEventInstanceStatus", 7498, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Unlike the other updates, this one runs a single procedure call with no explicit
        /// transaction. Zero affected rows log 7020 with both IDs and return false, while
        /// exceptions are logged as 7498.
        /// </summary>
        internal static Boolean UpdateLogEventPolicyMappingInstanceStatus(int customEventInstanceID, int eventPolicyMappingID, int statusID)
        {
            try
            {
                using (Dac dac = CreateDac())
                {
                    Boolean result = true;

                        int count = dac.ExecuteNonQuery("[Eventbus].[sUpdateLogEventPolicyMappingInstance]",
                            "CustomEventInstanceID", customEventInstanceID,
                            "EventPolicyMappingID", eventPolicyMappingID,
                            "StatusID", statusID);

                        if (count == 0)
                        {
                            ServerImplimentation.logMessage("ServerDAL.UpdateLogEventPolicyMappingInstanceStatus", 7020, customEventInstanceID.ToString(), eventPolicyMappingID.ToString());
                            result = false;
                        }
                    
                    return result;
                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage("ServerDAL.UpdateLogEventPolicyMappingInstanceStatus", 7498, ex.ToString());
                return false;
            }
        }
        #endregion //"Event Instances"

        /// <summary>
        /// Runs two procedures in separate Dacs and separate transactions, so the first commit
        /// stands even if the second call fails. The first updates this service's registration row.
        /// The second calls the delete procedure with ServiceID 0 and the polling interval as
        /// TimeOut, not with this service's ID. Errors are logged and not rethrown.
        /// </summary>
        internal static void RefreshService()
        {
            try
            {
                using (Dac dac = CreateDac())
                {
                    dac.ExecuteInTransaction(x =>
                    {
                        dac.ExecuteNonQuery("[Eventbus].[sUpdateServiceRegister]", "ServiceID", EventQueueProcessing.ServiceID);
                        x.Commit();
                    });
                }
                using (Dac dac = CreateDac())
                {
                    dac.ExecuteInTransaction(x =>
                    {
                        dac.ExecuteNonQuery("[Eventbus].[sDeleteServiceRegister]", "ServiceID", 0, "TimeOut", EventQueueProcessing._eventPollingInterval);
                        x.Commit();
                    });
                }

            }
            catch (Exception ex)
            {

                ServerImplimentation.logMessage("ServerDAL.RefreshService", 7498, ex.ToString());
            }
        }

        /// <summary>
        /// Reads two result sets from one reader: "template" first, then "data". DataTable.Load
        /// moves the reader on to the next result set, so the second Load reads the second set. If
        /// the template set is empty, the method returns null without reading the data set.
        /// Otherwise it returns a two-item list in that order.
        /// </summary>
        internal static List<DataTable> GetGenerateDynamicAssemblyData()
        {
            List<DataTable> result = null;
            DataTable tb1 = null;
            try
            {
                using (Dac dac = CreateDac())
                {
                    using (IDataReader reader = dac.ExecuteReader("[Eventbus].[sGetGenerateDynamicAssemblyData]"))
                    {
                        tb1 = new DataTable("template");
                        tb1.Load(reader);
                        if (tb1.Rows.Count > 0)
                        {
                            result = new List<DataTable>();
                            result.Add(tb1);
                            tb1 = new DataTable("data");
                            tb1.Load(reader);
                            result.Add(tb1);
                        }
                    }
                }
                return result;
            }
            catch (SqlException ex)
            {

                if (ex.ErrorCode.ToString() == "-2146232060")
                {
                    ServerImplimentation.logMessage("ServerDAL.GetGenerateDynamicAssemblyData", 7497);
                }
                return null;

            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage("ServerDAL.GetGenerateDynamicAssemblyData", 7498, ex.ToString());
                return null;
            }
        }

        

        #region "Serializers"

        

        /// <summary>
        /// Turns a mapping into BinaryFormatter bytes for the ResolvedData column, so
        /// ResolvedPolicyMapping must be a serializable type. ToArray copies the bytes before the
        /// finally block closes the stream, and any serialization error is rethrown to the caller.
        /// </summary>
        internal static byte[] SerializeResolvedPolicyMapping(ResolvedPolicyMapping resolvedPolicyMapping)
        {
            MemoryStream Ms = null;
            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter Rsf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                Ms = new MemoryStream();
                Rsf.Serialize(Ms, resolvedPolicyMapping);
                return Ms.ToArray();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (Ms != null)
                {
                    Ms.Close();
                    Ms = null;
                }
            }
        }

        #endregion "Serializers"
    }
}
