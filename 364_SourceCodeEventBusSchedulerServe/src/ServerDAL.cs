/*
 * Wraps the scheduler's database work in static methods that each open their own Dac on one named
 * connection. Each runs a single stored procedure or text query inside a transaction from
 * ExecuteInTransaction, commits, and then disposes the Dac. The reads (FillBuffer,
 * CheckStuckInstance, CheckMissingInstance) return rows as DataTables, and the writes return
 * affected-row counts or a success flag. Reads are scoped by ScheduleProcessing.ServiceID and
 * ScheduleProcessing.GetSchedulesInterval. Most methods report failures through
 * ServerImplimentation.logMessage with a numeric message code and return -1, null, false or an
 * empty table instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Data;

namespace SourceCode.EventBus.Scheduler.Server
{
    internal class ServerDAL
    {

        /// <summary>
        /// Every Dac this class creates uses this one connection name.
        /// </summary>
        private const string _connectionName = "EventBusSchedulerDB";
        private static string className = "ServerDAL";

        /// <summary>
        /// This is the row cap sent to sGetExecutionSchedules as ScheduleBatchCount. It is
        /// internal, static and writable, so a change made at run time applies from the next
        /// FillBuffer call.
        /// </summary>
        internal static int ScheduleBufferSize = 25;

        public ServerDAL()
        {
        }

        /// <summary>
        /// Callers wrap the result in using, so each method has its own connection and transaction
        /// and nothing is shared between calls.
        /// </summary>
        internal static Dac CreateDac()
        {
            return new Dac(_connectionName);
        }

        /// <summary>
        /// Returns the ID that the register procedure produces as a scalar for this machine name,
        /// or -1 if anything throws, so a failure is distinct from any ID the procedure returns.
        /// </summary>
        internal static int RegisterService()
        {
            try
            {
                // Declared outside the lambda so that the value assigned inside the transaction
                // can be read after ExecuteInTransaction returns.
                int serviceID = 0;
                using (Dac dac = CreateDac())
                {
                    dac.ExecuteInTransaction(AmbientTransactionOption.Default, trans => {
                        serviceID = dac.ExecuteScalar<int>("[Eventbus].[ebssInsertServiceRegister]", new object[] { "MachineName", Environment.MachineName });
                        ServerImplimentation.logMessage(className + ".RegisterService", 7513l, serviceID.ToString(), Environment.MachineName);
                        trans.Commit();
                    });
                    return serviceID;
                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".RegisterService", 7998l, ex.ToString());
                return -1;
            }
        }

        /// <summary>
        /// Loads up to ScheduleBufferSize execution schedules for this service into a DataTable and
        /// returns null on any error. The caller's busy flag is cleared in finally on every path
        /// (success, SqlException or any other exception), so the caller can start another fill
        /// afterwards.
        /// </summary>
        internal static DataTable FillBuffer(ref bool isBusyFilling)
        {
            using (Dac dac = CreateDac())
            {
                try
                {
                    using (DataTable table = new DataTable("ScheduleQueueItems"))
                    {
                        dac.ExecuteInTransaction(AmbientTransactionOption.Default, trans => {
                            // The object array holds alternating parameter names and values: the
                            // service ID, the batch size (25 unless changed) and the schedule
                            // interval.
                            using (IDataReader reader = dac.ExecuteReader("[Eventbus].[sGetExecutionSchedules]",
                                new object[]
                                 {
                                            "ServiceID", ScheduleProcessing.ServiceID,
                                            "ScheduleBatchCount", ScheduleBufferSize,
                                             "GetSchedulesInterval", ScheduleProcessing.GetSchedulesInterval }))
                            { table.Load(reader, LoadOption.OverwriteChanges); }
                            trans.Commit();
                        });
                        return table;
                    }
                }
                catch (SqlException sqlEx)
                {
                    // Only a SqlException with this exact error code is logged, with message 7997.
                    // Any other SqlException returns null with nothing logged.
                    if (sqlEx.ErrorCode.ToString() == "-2146232060")
                    {
                        ServerImplimentation.logMessage(className + ".FillBuffer", 7997l);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    ServerImplimentation.logMessage(className + ".FillBuffer", 7998l, ex.ToString());
                    return null;
                }
                finally
                {
                    isBusyFilling = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the procedure reports a row count other than zero and the
        /// transaction is committed. A negative count also counts as success here.
        /// </summary>
        internal static bool InsertLogScheduleInstance(int scheduleID, int scheduleInstanceID, DateTime executedDate, int statusID)
        {
            try
            {
                bool bResult = false;

                using (Dac dac = CreateDac())
                {
                    dac.ExecuteInTransaction(AmbientTransactionOption.Default, trans => {
                        if (dac.ExecuteNonQuery("[Eventbus].[sInsertLogScheduleInstance]",
                            new object[]
                             {
                                    "ScheduleID", scheduleID,
                                    "ScheduleInstanceID", scheduleInstanceID,
                                    "ExecutedDate", executedDate,
                                    "StatusID", statusID }
                            ) == 0)
                        {
                            ServerImplimentation.logMessage(className + ".InsertLogScheduleInstance", 7507l, scheduleInstanceID.ToString());
                            // This return leaves only the lambda. It skips setting bResult and the
                            // Commit, so the method returns false after logging 7507.
                            return;
                        }

                        bResult = true;

                        trans.Commit();
                    });
                    return bResult;
                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".InsertLogScheduleInstance", 7998l, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Creates an instance row for a schedule and returns the affected-row count. A count of 0
        /// is logged with 7562 and still returned. This method has no catch, so exceptions from the
        /// Dac reach the caller. executionDate is passed to the procedure exactly as given.
        /// </summary>
        internal static int CreateScheduleInstance(int scheduleID, object executionDate)
        {
            using (Dac dac = CreateDac())
            {
                int affectedRows = 0;
                dac.ExecuteInTransaction(AmbientTransactionOption.Default, trans => {
                    affectedRows = dac.ExecuteNonQuery("[Eventbus].[sCreateScheduleInstance]",
                          new object[]
                           {
                                "ScheduleID", scheduleID,
                                "ExecutionDate", executionDate});
                    trans.Commit();
                });
                if (affectedRows == 0)
                {
                    ServerImplimentation.logMessage(className + ".CreateScheduleInstance", 7562l, scheduleID.ToString());
                }

                return affectedRows;
            }
        }

        /// <summary>
        /// Follows the same pattern as CreateScheduleInstance and uses the same message code 7562.
        /// The log source string is what tells the two apart. Exceptions also propagate here.
        /// </summary>
        internal static int ResetScheduleInstance(int scheduleInstanceID)
        {
            using (Dac dac = CreateDac())
            {
                int affectedRows = 0;
                dac.ExecuteInTransaction(AmbientTransactionOption.Default, trans => {
                    affectedRows = dac.ExecuteNonQuery("[Eventbus].[sResetScheduleInstance]",
                          new object[]
                           {
                                "ScheduleInstanceID", scheduleInstanceID});
                    trans.Commit();
                });
                if (affectedRows == 0)
                {
                    ServerImplimentation.logMessage(className + ".ResetScheduleInstance", 7562l, scheduleInstanceID.ToString());
                }

                return affectedRows;
            }
        }

        /// <summary>
        /// Returns every column of instances that either belong to this service and are off
        /// schedule, or belong to a ServiceID missing from ebsServiceRegister. Rows with ServiceID
        /// 0 are never returned. With an interval of 60000 ms, an owned instance due at 10:00 is
        /// returned after 10:01, and one due at 10:05 is returned while the time is before 10:03.
        /// On error this returns an empty table, not null.
        /// </summary>
        internal static DataTable CheckStuckInstance()
        {
            try
            {
                using (Dac dac = CreateDac())
                {
                    using (DataTable table = new DataTable("scheduleStuckItems"))
                    {
                        dac.ExecuteInTransaction(AmbientTransactionOption.Default, trans => {
                            // The service ID and interval are concatenated as numbers into the
                            // text, so both act as literals in the query.
                            string sqlStatement = "SELECT * FROM [Eventbus].[ScheduleInstance] WHERE [ServiceID] <> 0 AND (([ServiceID] = " + ScheduleProcessing.ServiceID + ") AND ((GetDate()>DateAdd(millisecond," + ScheduleProcessing.GetSchedulesInterval + ",[ExecutionDate])) OR (GetDate()<DateAdd(millisecond,(-2*" + ScheduleProcessing.GetSchedulesInterval + "),[ExecutionDate]))) OR [ServiceID] NOT IN (SELECT [ID] FROM [Eventbus].[ebsServiceRegister]))";

                            using (IDataReader reader = dac.ExecuteReader(CommandType.Text, sqlStatement))
                            {
                                table.Load(reader, LoadOption.OverwriteChanges);
                            }
                            trans.Commit();
                        });
                        return table;
                    }
                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".CheckStuckInstance", 7998l, ex.ToString());
                return new DataTable();
            }
        }

        /// <summary>
        /// Finds enabled schedules with no instance row whose recurrence range still allows runs
        /// and whose EndDate is after now. A range with Occurences 0 always qualifies. A range with
        /// Occurences 1 qualifies only while StartDate is in the future and nothing has run yet.
        /// With Occurences 3, two successes qualify (2 &lt; 3), but adding one failure does not (3
        /// &lt; 3). A schedule with no RecurrenceRange row drops out, because its NULL EndDate
        /// comparison is not true.
        /// </summary>
        internal static DataTable CheckMissingInstance(HashSet<string> ignoreList)
        {
            try
            {
                using (Dac dac = CreateDac())
                {
                    using (DataTable table = new DataTable("scheduleMissingItems"))
                    {
                        dac.ExecuteInTransaction(AmbientTransactionOption.Default, trans => {
                            string sqlStatement = @"SELECT [S].[ID] AS [ScheduleID], [SI].[ID] AS [ScheduleInstanceID] 
	                                            FROM [Eventbus].[Schedule] [S] 
	                                            LEFT OUTER JOIN [Eventbus].[ScheduleInstance] [SI] ON ([SI].[ScheduleID] = [S].[ID]) 
	                                            LEFT OUTER JOIN [Eventbus].[RecurrenceRange] [RR] ON ([S].[RecurenceRangeID] = [RR].[ID]) 
	                                            WHERE [S].[Disabled] = 0 
		                                            AND [SI].[ID] IS NULL 
		                                            AND (([RR].[Occurences] = 0) 
			                                            OR ([RR].[Occurences] = 1 AND [RR].[StartDate] > GetDate() AND ([S].[SuccessfulCount] + [S].[FailedCount] < [RR].[Occurences])) 
			                                            OR ([RR].[Occurences] > 1 AND ([S].[SuccessfulCount] + [S].[FailedCount] < [RR].[Occurences]))) 
		                                            AND ([RR].[EndDate] > GetDate()) ";

                            // Only entries that parse as int are kept, and each is written back
                            // from the parsed value, so {"12", "x", "007"} becomes "12,7". An
                            // empty list, or one with no numeric entries, adds no clause.
                            if (ignoreList.Count > 0)
                            {
                                List<string> ignoreIds = new List<string>();
                                foreach (string id in ignoreList)
                                {
                                    int parsedId;
                                    if (int.TryParse(id, out parsedId))
                                        ignoreIds.Add(parsedId.ToString());
                                }

                                if (ignoreIds.Count > 0)
                                    sqlStatement += string.Format(" AND [S].[ID] NOT IN ({0})", string.Join(",", ignoreIds));
                            }

                            using (IDataReader reader = dac.ExecuteReader(CommandType.Text, sqlStatement))
                            {
                                table.Load(reader, LoadOption.OverwriteChanges);
                            }
                            trans.Commit();
                        });
                        return table;
                    }
                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + ".CheckMissingInstance", 7998l, ex.ToString());
                return new DataTable();
            }
        }
    }
}
