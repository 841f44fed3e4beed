/*
 * Serves process-instance, process and process-set management calls by splitting work between two
 * routes. Reads bind filter parameters on a WorkflowManagementDataLayer (or a Dac), call a stored
 * procedure, and turn each reader row into model objects through WorkflowManagementUtils. Instance
 * control (start, stop, terminate, delete) instead checks permissions, packs a named command and
 * its arguments into the shared arx field, and hands it to SendArchiveX. Under integrated security
 * every database call runs under the process identity, using either RevertToSelf with
 * ImpersonateLoggedInUser in a finally block or WindowsIdentity.Impersonate(IntPtr.Zero) disposed
 * by a using block. Most public methods log the exception message with a label and code through
 * logMessage, then rethrow.
 */
#pragma warning disable 1591

namespace SourceCode.Workflow.Runtime.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using SourceCode.Data;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Logging;
    using SourceCode.Workflow.Management;
    using SourceCode.Workflow.Client;
    using Process = SourceCode.Workflow.Management.Process;
    using ProcessInstance = SourceCode.Workflow.Management.ProcessInstance;
    using Resources = SourceCode.Workflow.Runtime.Management.Properties.Resources;

    public partial class WorkflowManagementHostServer : IHostableServer, IProvideObjectCount
    {
        #region Public Methods

        #region Proc Instance Functions

        /// <summary>
        /// Gets the set of process instances related to a procset
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="folio"></param>
        /// <param name="originator"></param>
        /// <returns></returns>
        public ProcessInstances GetProcessInstancesAll(string fullName, string folio, string originator)
        {
            // A new data layer is built per call from the shared connection string and disposed in
            // the finally block below, after the reader, so neither outlives the call.
            WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer(_connectionString);
            mgr._workflowTimeout = _workflowTimeout;
            SqlDataReader rdr = null;
            try
            {
                // The admin check sits inside the try, so a refused caller is also logged under
                // code 15110 before the exception propagates.
                ValidateAdminRights();
                ProcessInstances procInstances = new ProcessInstances();
                // An empty filter is sent as a null parameter value. A null argument takes the
                // else branch but still adds null, so null and empty give the same parameter; any
                // other text, whitespace included, is passed as given.
                if (fullName == String.Empty)
                {
                    mgr.Parameters.Add("@FullName", null);
                }
                else
                {
                    mgr.Parameters.Add("@FullName", fullName);
                }
                if (folio == String.Empty)
                {
                    mgr.Parameters.Add("@Folio", null);
                }
                else
                {
                    mgr.Parameters.Add("@Folio", folio);
                }
                if (originator == String.Empty)
                {
                    mgr.Parameters.Add("@Originator", null);
                }
                else
                {
                    mgr.Parameters.Add("@Originator", originator);
                }
                // This overload has no date range, so both date parameters are always null; it
                // calls the same stored procedure as the dated overload with the same parameter
                // names.
                mgr.Parameters.Add("@FromDate", null);
                mgr.Parameters.Add("@ToDate", null);
                
                // With integrated security the thread drops its impersonation before the query, so
                // the database is reached under the process identity, and the finally block
                // restores the caller's impersonation even when the command throws. Without it the
                // command runs under whatever identity the thread already has.
                if(_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        rdr = mgr.ExecuteSQLCommand("[Server].[mProcInstancesGetAllFilter]",mgr.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    rdr = mgr.ExecuteSQLCommand("[Server].[mProcInstancesGetAllFilter]",mgr.Parameters);
                }

                // Rows map one to one onto ProcessInstance objects in reader order; an empty
                // result set returns an empty collection rather than null.
                while (rdr.Read())
                {
                    ProcessInstance procInstance = WorkflowManagementUtils.PopulateProcessInstance(rdr);
                    procInstances.Add(procInstance);
                }

                return procInstances;
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception is then rethrown, and the finally
                // block still disposes the reader and data layer.
                logMessage(this.GetType().ToString(), "GetProcessInstancesAll [string[] names]", 15110, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (rdr != null)
                    rdr.Dispose();

                if (mgr != null)
                    mgr.Dispose();
            }
        }

        /// <summary>
        /// Gets the set of process instances related to a procset
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="fullName"></param>
        /// <param name="folio"></param>
        /// <param name="originator"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public ProcessInstances GetProcessInstancesAll(DateTime fromDate, DateTime toDate, string fullName, string folio, string originator)
        {
            // Unlike the first overload, the data layer is created without a connection string and
            // receives the shared one further down; that assignment has to stay ahead of the
            // ExecuteSQLCommand call.
            WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer();
            mgr._workflowTimeout = _workflowTimeout;
            SqlDataReader rdr = null;
            try
            {
                ValidateAdminRights();
                ProcessInstances procInstances = new ProcessInstances();

                if (fullName == String.Empty)
                {
                    mgr.Parameters.Add("@FullName", null);
                }
                else
                {
                    mgr.Parameters.Add("@FullName", fullName);
                }
                if (folio == String.Empty)
                {
                    mgr.Parameters.Add("@Folio", null);
                }
                else
                {
                    mgr.Parameters.Add("@Folio", folio);
                }
                if (originator == String.Empty)
                {
                    mgr.Parameters.Add("@Originator", null);
                }
                else
                {
                    mgr.Parameters.Add("@Originator", originator);
                }
                // DateTime.MinValue and DateTime.MaxValue both mean no bound and become null.
                // Because default(DateTime) equals MinValue, an unset date sends no bound; for
                // example, MinValue for fromDate with a real toDate sends only an upper bound.
                if(fromDate == DateTime.MinValue || fromDate == DateTime.MaxValue)
                {
                    mgr.Parameters.Add("@FromDate", null);
                }
                else
                {
                    mgr.Parameters.Add("@FromDate", fromDate);
                }
                if(toDate == DateTime.MinValue || toDate == DateTime.MaxValue)
                {
                    mgr.Parameters.Add("@ToDate", null);
                }
                else
                {
                    mgr.Parameters.Add("@ToDate", toDate);
                }
                // Set after the parameters and before the branch below, so both the integrated and
                // non-integrated paths execute with it.
                mgr.ConnectionString = WorkflowManagementHostServer._connectionString;
                
                if(_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        rdr = mgr.ExecuteSQLCommand("[Server].[mProcInstancesGetAllFilter]",mgr.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    rdr = mgr.ExecuteSQLCommand("[Server].[mProcInstancesGetAllFilter]",mgr.Parameters);
                }

                while (rdr.Read())
                {
                    ProcessInstance procInstance = WorkflowManagementUtils.PopulateProcessInstance(rdr);
                    procInstances.Add(procInstance);
                }

                return procInstances;
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcessInstancesAll [string[] names]", 15110, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (rdr != null)
                    rdr.Dispose();

                if (mgr != null)
                    mgr.Dispose();
            }
        }

        /// <summary>
        /// Same filter scheme as the dated GetProcessInstancesAll, but scoped by process-set ID and
        /// run through mProcInstancesGetFilter instead.
        /// </summary>
        public ProcessInstances GetProcessInstancesProcSet(DateTime fromDate, DateTime toDate, int procSetID, string folio, string originator)
        {
            WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer();
            mgr._workflowTimeout = _workflowTimeout;
            SqlDataReader rdr = null;
            try
            {
                ValidateAdminRights();
                ProcessInstances procInstances = new ProcessInstances();

                // A procSetID of 0 is treated as no process-set filter and sent as null; any other
                // value, negatives included, is passed through.
                if (procSetID == 0)
                {
                    mgr.Parameters.Add("@ProcSetID", null);
                }
                else
                {
                    mgr.Parameters.Add("@ProcSetID", procSetID);
                }
                if (folio == String.Empty)
                {
                    mgr.Parameters.Add("@Folio", null);
                }
                else
                {
                    mgr.Parameters.Add("@Folio", folio);
                }
                if (originator == String.Empty)
                {
                    mgr.Parameters.Add("@Originator", null);
                }
                else
                {
                    mgr.Parameters.Add("@Originator", originator);
                }
                if (fromDate == DateTime.MinValue || fromDate == DateTime.MaxValue)
                {
                    mgr.Parameters.Add("@FromDate", null);
                }
                else
                {
                    mgr.Parameters.Add("@FromDate", fromDate);
                }
                if (toDate == DateTime.MinValue || toDate == DateTime.MaxValue)
                {
                    mgr.Parameters.Add("@ToDate", null);
                }
                else
                {
                    mgr.Parameters.Add("@ToDate", toDate);
                }
                mgr.ConnectionString = WorkflowManagementHostServer._connectionString;
                
                if(_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        rdr = mgr.ExecuteSQLCommand("[Server].[mProcInstancesGetFilter]",mgr.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    rdr = mgr.ExecuteSQLCommand("[Server].[mProcInstancesGetFilter]",mgr.Parameters);
                }

                while (rdr.Read())
                {
                    ProcessInstance procInstance = WorkflowManagementUtils.PopulateProcessInstance(rdr);
                    procInstances.Add(procInstance);
                }

                return procInstances;
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcessInstancesProcSet [string[] names]", 15111, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (rdr != null)
                    rdr.Dispose();

                if (mgr != null)
                    mgr.Dispose();
            }
        }

        /// <summary>
        /// Fetches one instance by calling GetProcessInstances with an empty second argument and
        /// indexing the returned collection with pid. What happens for a pid that is not there
        /// follows that collection's indexer.
        /// </summary>
        public ProcessInstance GetProcessInstance(int pid)
        {
            try
            {
                ValidateAdminRights();
                ProcessInstances source = GetProcessInstances(pid, "");
                return source[pid];
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcessInstance [string[] names]", 15112, new string[] { ex.Message });
                throw ex;
            }
        }

        /// <summary>
        /// Lists the process, activity and event names returned for a process name as delimited
        /// strings.
        /// </summary>
        public List<string> GetProcessInstanceEventWithName(string ProcName, string listDelimiter)
        {
            WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer();
            SqlDataReader rdr = null;
            try
            {
                mgr.ConnectionString = WorkflowManagementHostServer._connectionString;
                mgr._workflowTimeout = _workflowTimeout;
                List<string> procAssignments = new List<string>();

                // Parameters are cleared before use so only @ProcName reaches the procedure; this
                // method calls ExecuteReader rather than ExecuteSQLCommand.
                mgr.Parameters.Clear();
                mgr.Parameters.Add("@ProcName", ProcName);
                
                if(_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        rdr = mgr.ExecuteReader("[Server].[mGetProcessEventsFromName]",mgr.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    rdr = mgr.ExecuteReader("[Server].[mGetProcessEventsFromName]",mgr.Parameters);
                }
                
                while (rdr.Read())
                {
                    // Each row becomes name, activity and event joined by listDelimiter; for
                    // example, Proc_Name "Leave", Act_Name "Approve" and Event_Name "Notify" with
                    // "|" give "Leave|Approve|Notify". Names are not escaped, and a null delimiter
                    // formats as empty text.
                    procAssignments.Add(String.Format("{0}{3}{1}{3}{2}", rdr["Proc_Name"].ToString(), rdr["Act_Name"].ToString(), rdr["Event_Name"].ToString(), listDelimiter));
                }

                return procAssignments;

            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcessInstancesProcSet [string[] names]", 15111, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (rdr != null)
                    rdr.Dispose();

                if (mgr != null)
                    mgr.Dispose();
            }
        }
        /// <summary>
        /// Starts up a stopped ProcessInstance
        /// </summary>
        /// <param name="procInstID"></param>
        /// <returns></returns>
        public bool StartProcessInstances(int procInstID)
        {
            try
            {
                // Permission is checked for this one instance against the current session owner's
                // FQN, not through ValidateAdminRights. A caller without Admin on the instance
                // gets an exception built from Resources.ex_InvalidAdminRights.
                if (!GetUserProcInstPermissions(procInstID, this._sessionManager.CurrentSessionOwner.FQN).Admin)
                    throw new Exception(String.Format(Resources.ex_InvalidAdminRights, this._sessionManager.CurrentSessionOwner.FQN));

                // The command is packed in a fixed order (version, command name, then instance ID)
                // into the instance field arx, and the boolean result of sending it with
                // MessageType.SUCCESSORERROR is returned.
                arx = new ArchiveX();
                arx.AddVersion(16);
                arx.AddString("StartStoppedProcessInstance");
                arx.AddInt32(procInstID);
                return SendArchiveX(arx, MessageType.SUCCESSORERROR);
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "StartProcessInstances [int procInstID]", 15112, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Stops a started ProcessInstance
        /// </summary>
        /// <param name="procInstID"></param>
        /// <returns></returns>
        public bool StopProcessInstances(int procInstID)
        {
            try
            {
                if (!GetUserProcInstPermissions(procInstID, this._sessionManager.CurrentSessionOwner.FQN).Admin)
                    throw new Exception(String.Format(Resources.ex_InvalidAdminRights, this._sessionManager.CurrentSessionOwner.FQN));

                // Same message layout and send as StartProcessInstances; only the command name
                // differs.
                arx = new ArchiveX();
                arx.AddVersion(16);
                arx.AddString("StopProcessInstance");
                arx.AddInt32(procInstID);
                return SendArchiveX(arx, MessageType.SUCCESSORERROR);
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "StopProcessInstances [int procInstID]", 15120, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Terminates a Process Instance
        /// </summary>
        /// <param name="procInstID"></param>
        public void TerminateProcessInstance(int procInstID, string reason)
        {
            try
            {
                // Arguments are validated before the admin check, so a bad ID or an empty reason
                // fails as an argument exception whatever the caller's rights; these are caught,
                // logged and rethrown like any other failure.
                if (procInstID <= 0) { throw new ArgumentOutOfRangeException("procInstID"); }
                if (string.IsNullOrEmpty(reason)) { throw new ArgumentNullException("reason"); }
                ValidateAdminRights();
                // The reason string follows the ID. The boolean returned by SendArchiveX is
                // discarded, so this method reports failure only through exceptions.
                arx = new ArchiveX();
                arx.AddVersion(31);
                arx.AddString("TerminateProcessInstance");
                arx.AddInt32(procInstID);
                arx.AddString(reason);
                SendArchiveX(arx, MessageType.SUCCESSORERROR);
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "TerminateProcessInstance(int procInstID, string reason)", 15129, new string[] { ex.Message });
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a specific process instance
        /// </summary>
        /// <param name="procInstID">ID of the ProcessInstance to remove</param>
        public bool DeleteProcessInstances(int procInstID, bool deleteLogEntries)
        {
            try
            {
                // Same per-instance Admin check as StartProcessInstances, made before any message
                // is built.
                if (!GetUserProcInstPermissions(procInstID, this._sessionManager.CurrentSessionOwner.FQN).Admin)
                    throw new Exception(String.Format(Resources.ex_InvalidAdminRights, this._sessionManager.CurrentSessionOwner.FQN));

                arx = new ArchiveX();
                arx.AddVersion(16);
                arx.AddString("RemoveProcessInstance");
                arx.AddInt32(procInstID);
                // deleteLogEntries travels as the last field, and this send uses the SendArchiveX
                // overload that takes no message type.
                arx.AddBool(deleteLogEntries);
                return SendArchiveX(arx);
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "DeleteProcessInstances [int procInstID, bool deleteLogEntries]", 15121, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Deletes a set of ProcessInstances from the list
        /// </summary>
        /// <param name="procInstIDs">list of process instance IDs to remove</param>
        public bool DeleteProcessInstances(IEnumerable<int> procInstIDs, bool deleteLogEntries)
        {
            // Starts true, so an empty ID list returns true without sending anything.
            bool response = true;
            try
            {
                // A session-wide admin check is made once through the server marshaller for the
                // current owner; per-instance permissions are consulted only when it returns
                // false.
                bool sessionVerifiedAdmin = (bool) this._serverMarshaller.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { this._sessionManager.CurrentSessionOwner.FQN }, this._sessionID);

                if (!sessionVerifiedAdmin)
                {
                    // Every ID is checked before any delete is sent, so one instance without Admin
                    // rights aborts the whole batch with nothing removed. The sequence is
                    // enumerated again below and must yield the same IDs both times.
                    foreach (int procInstID in procInstIDs)
                    {
                        if (!GetUserProcInstPermissions(procInstID, this._sessionManager.CurrentSessionOwner.FQN).Admin)
                            throw new Exception(String.Format(Resources.ex_InvalidAdminRights, this._sessionManager.CurrentSessionOwner.FQN));
                    }
                }

                // One message is sent per ID, in sequence. response is overwritten each time, so
                // only the last send's result is returned; for example, results true, false, true
                // return true. An exception partway through leaves the earlier deletions done.
                foreach (int procInstID in procInstIDs)
                {
                    arx = new ArchiveX();
                    arx.AddVersion(16);
                    arx.AddString("RemoveProcessInstance");
                    arx.AddInt32(procInstID);
                    arx.AddBool(deleteLogEntries);
                    response = SendArchiveX(arx);
                }
                return response;
            }
            catch (Exception ex)
            {
				logMessage(this.GetType().ToString(), "DeleteProcessInstances [IEnumerable<int> procInstIDs, bool deleteLogEntries]", 15121, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Removes all process intances that match a ProcFullName and version
        /// </summary>
        /// <param name="procFullName"></param>
        /// <param name="version"></param>
        public bool DeleteAllProcessInstances(string procFullName, int version)
        {
            try
            {
                // Rights here are checked against the process full name rather than an instance
                // ID.
                if (!GetUserProcFullNamePermissions(this._sessionManager.CurrentSessionOwner.FQN, procFullName).Admin)
                    throw new Exception(String.Format(Resources.ex_InvalidAdminRights, this._sessionManager.CurrentSessionOwner.FQN));

                arx = new ArchiveX();
                arx.AddVersion(16);
                arx.AddString("RemoveAllProcessInstances");
                // Full name and then version follow the command name, in that order.
                arx.AddString(procFullName);
                arx.AddInt32(version);
                return SendArchiveX(arx);
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "DeleteAllProcessInstances [string procFullName, int version]", 15129, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Counts a process set's instances by status and returns them in a dictionary keyed by the
        /// status value queried.
        /// </summary>
        public Dictionary<int, int> GetProcessInstanceStatusCount(int procSetId, int procInstStatus)
        {
            try
            {
                ValidateAdminRights();

                // The connection string is set right after construction, and this one data layer
                // serves every status query below.
                WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer();
                mgr.ConnectionString = WorkflowManagementHostServer._connectionString;

                try
                {
                    Dictionary<int, int> procInstanceStatusCount = new Dictionary<int, int>();

                    // A value of -1 requests every status from 0 to 5 with one query each, giving
                    // six entries. Any other value queries only that status; for example,
                    // procInstStatus = 2 returns a one-entry dictionary keyed by 2.
                    if (procInstStatus == -1)
                    {
                        for (int statusValue = 0; statusValue <= 5; statusValue++)
                        {
                            // Parameters are cleared on each pass so the previous status is not
                            // carried into the next query.
                            mgr.Parameters.Clear();
                            mgr.Parameters.Add("@ProcSetID", procSetId);
                            // Enum.Parse of the numeric string yields the ProcessInstanceStatus
                            // with that underlying value, which is cast back to int, so the bound
                            // value equals statusValue.
                            mgr.Parameters.Add("@Status", (Int32)System.Enum.Parse(typeof(ProcessInstanceStatus), statusValue.ToString()));

                            procInstanceStatusCount.Add(statusValue, ReadProcInstStatusCount(mgr));
                        }
                    }
                    else
                    {
                        mgr.Parameters.Add("@ProcSetID", procSetId);
                        mgr.Parameters.Add("@Status", procInstStatus);
                        // The given status is bound directly, without checking it against
                        // ProcessInstanceStatus.
                        procInstanceStatusCount.Add(procInstStatus, ReadProcInstStatusCount(mgr));
                    }

                    return procInstanceStatusCount;
                }
                catch (Exception inex)
                {
                    // A failure here is logged and rethrown as a new Exception carrying only the
                    // message. The outer handler then catches it, logs it again and wraps it once
                    // more, so the original exception type and stack are not kept.
                    logMessage(this.GetType().ToString(), "DeleteProcessInstances [string[] names]", 15121, new string[] { inex.Message });
                    throw new Exception(inex.Message);
                }
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "DeleteProcessInstances [string[] names]", 15121, new string[] { ex.Message });
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Runs the status-count procedure with the parameters already set on mgr and returns the
        /// first column of the first row, or 0 when there is no row.
        /// </summary>
        private int ReadProcInstStatusCount(WorkflowManagementDataLayer mgr)
        {
            int counter = 0;
            // Impersonation is dropped before the try and restored in the finally block only under
            // integrated security, so the two calls stay paired even when the query throws.
            if (_useIntegrated)
                RevertToSelf();
            try
            {
                using (SqlDataReader rdr = mgr.ExecuteReader("[Server].[mGetProcInstStatusCount]", mgr.Parameters))
                {
                    if (rdr != null && rdr.Read())
                        counter = int.Parse(rdr[0].ToString());
                }
            }
            finally
            {
                if (_useIntegrated)
                    ImpersonateLoggedInUser();
            }
            return counter;
        }

        #endregion

        #region Proc Functions
        /// <summary>
        /// Gets the source for a Process in the system 
        /// </summary>
        /// <param name="procID"></param>
        /// <returns></returns>
        public byte[] GetProcessSource(int procID)
        {
            try
            {
                // The using blocks dispose in reverse order: reader, then impersonation context,
                // then data layer.
                using (WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer())
                {
                    mgr._workflowTimeout = _workflowTimeout;
                    mgr.ConnectionString = WorkflowManagementHostServer._connectionString;
                    // The current session owner's FQN is sent alongside the process ID, and no
                    // separate admin check is made in this overload.
                    mgr.Parameters.Add("@User", this._sessionManager.CurrentSessionOwner.FQN);
                    mgr.Parameters.Add("@ProcID", procID);

                    byte[] source = null;

                    // Under integrated security, impersonating the zero token reverts the thread
                    // to the process identity for the block, and disposing the returned context
                    // restores the caller. Otherwise the using receives null, which C# allows and
                    // which does nothing.
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (SqlDataReader rdr = mgr.ExecuteSQLCommand("[Server].[mProcessSourceGet]", mgr.Parameters))
                        {
                            // Each row overwrites source, so with several rows the last one wins;
                            // with no rows the method returns null.
                            while (rdr.Read())
                            {
                                byte[] rawData = ((byte[])rdr["ProjectSource"]);
                                using (MemoryStream stream = new MemoryStream(rawData))
                                {
                                    // TestProcessSource decides the copy length. When it returns
                                    // true the whole blob is copied; otherwise the final byte is
                                    // dropped, so a 1,000-byte blob yields 1,000 bytes in the
                                    // first case and 999 in the second.
                                    if (ProcessSourceFile.TestProcessSource(stream, true))
                                    {
                                        source = new byte[rawData.Length];
                                    }
                                    else
                                    {
                                        source = new byte[rawData.Length - 1];
                                    }
                                    Array.Copy(rawData, 0, source, 0, source.Length);
                                }
                            }
                        }
                    }
                    return source;
                }
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcessSource [int procID]", 15114, new string[] { ex.Message });
                throw;
            }
        }
        /// <summary>
        /// Gets just the process definition for a Process in the system
        /// </summary>
        /// <param name="procID"></param>
        /// <returns></returns>
        public byte[] GetProcessKprx(int procID)
        {
            // A null source, meaning no row came back, passes through as null instead of being
            // unpacked.
            byte[] archive = GetProcessSource(procID);
            if (archive == null)
                return null;
            return WorkflowManagementHostServer.ExtractProcessDefinitionSource(archive);
        }
        
        /// <summary>
        /// Gets the source for a Process in the system 
        /// </summary>
        /// <param name="procSetFullName">FQN of ProcSet</param>
        /// <returns></returns>
        public byte[] GetProcessSource(string procSetFullName)
        {
			// Forwards with defaultVersion false, so mProcessSourceGetByFullName is the procedure
			// used.
			return GetProcessSource(procSetFullName, false);
        }

		/// <summary>
		/// Gets the source for a Process in the system
		/// </summary>
		/// <param name="procSetFullName">FQN of ProcSet</param>
		/// <param name="defaultVersion">
		/// False: the process referred to by the processSetFullName is the version that the procset was started with.
		/// True: the process referred to by the processSetFullName is the default (lastest) version of the procset.
		/// </param>
		/// <returns></returns>
		public byte[] GetProcessSource(string procSetFullName, bool defaultVersion)
        {
            try
            {
                // This overload checks export rights rather than admin rights and queries through
                // Dac against WORKFLOWSERVERDB instead of the data layer; no integrated-security
                // revert is applied around it.
                ValidateAdminExportRights("GetProcessSource");
				
				// defaultVersion only picks the stored procedure; both receive the same
				// ProcessFullName parameter.
				string procName = defaultVersion ? "[Server].[mProcessSourceGetDefault]" : "[Server].[mProcessSourceGetByFullName]";

                byte[] source = null;

                using (Dac dac = new Dac(WorkflowManagementHostServer.WORKFLOWSERVERDB))
                {
                    using (IDataReader rdr = dac.ExecuteReader(procName, "ProcessFullName", procSetFullName))
                	{
						while (rdr.Read())
						{
							// The blob is read by position from column 0 and then trimmed by the
							// same TestProcessSource rule as the ID overload, with the last row
							// winning.
							byte[] rawData = rdr.Get<byte[]>(0);

                            using (var stream = new MemoryStream(rawData))
                            {
                            if (ProcessSourceFile.TestProcessSource(stream, true))
                            {
                                source = new byte[rawData.Length];
                            }
                            else
                            {
                                source = new byte[rawData.Length - 1];
                            }
							Array.Copy(rawData, 0, source, 0, source.Length);
                        }
                        }
                    }
                }
                return source;
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcessSource [string[] names]", 15114, new string[] { ex.Message });
                throw ex;
            }
        }
        /// <summary>
        /// Gets just the process definition for a Process in the system
        /// </summary>
        /// <param name="procSetFullName">FQN of ProcSet</param>
        /// <returns></returns>
        public byte[] GetProcessKprx(string procSetFullName)
        {
            // A null or empty name is rejected here, before GetProcessSource runs its
            // export-rights check.
            if (string.IsNullOrEmpty(procSetFullName))
                throw new ArgumentNullException("procSetFullName");
            
            byte[] archive = GetProcessSource(procSetFullName);
            if (archive == null)
                return null;
            return WorkflowManagementHostServer.ExtractProcessDefinitionSource(archive);
        }

		/// <summary>
		/// Gets just the process definition for a Process in the system
		/// </summary>
		/// <param name="procSetFullName"></param>
		/// <param name="defaultVersion">
		/// False: the process referred to by the processSetFullName is the version that the procset was started with.
		/// True: the process referred to by the processSetFullName is the default (lastest) version of the procset.
		/// </param>
		/// <returns></returns>
		public byte[] GetProcessKprx(string procSetFullName, bool defaultVersion)
		{
			if (string.IsNullOrEmpty(procSetFullName))
				throw new ArgumentNullException("procSetFullName");

			byte[] archive = GetProcessSource(procSetFullName, defaultVersion);
			if (archive == null)
				return null;
			return WorkflowManagementHostServer.ExtractProcessDefinitionSource(archive);
		}

		/// <summary>
		/// Opens the source archive and returns the bytes of the first entry whose name ends with
		/// .kprx in any letter case. Returns null when there is no such entry, when its compressed
		/// size is 0, or when the copied stream is empty.
		/// </summary>
		private static byte[] ExtractProcessDefinitionSource(byte[] archive)
		{
			using (MemoryStream stream = new MemoryStream(archive))
			{
				ProcessSourceFile sourceFile = new ProcessSourceFile(stream, true);
				ProcessSourceEntry entry = sourceFile.Entries.FirstOrDefault(x => x.Name.EndsWith(".kprx", StringComparison.OrdinalIgnoreCase));
				if (entry == null || entry.CompressedSize == 0)
					return null;

				// The starting buffer is the entry's recorded size clamped between one system page
				// and 64 MiB; with 4,096-byte pages, a 1,000-byte entry gets 4,096 and a 100 MiB
				// entry gets 64 MiB. This is only the initial capacity, and the MemoryStream grows
				// if the content is larger.
				int capacity = Math.Min(Math.Max(Environment.SystemPageSize, entry.Size), 64 * 1024 * 1024);
				using (Stream innerStream = sourceFile.GetStream(entry))
				{
					using (MemoryStream ms = new MemoryStream(capacity))
					{
						// The whole entry is copied before the length check, so an entry that
						// yields no bytes returns null rather than an empty array.
						innerStream.CopyTo(ms);
						if (ms.Length == 0)
							return null;
						// ToArray returns exactly the bytes written, not the reserved capacity.
						return ms.ToArray();
					}
				}
			}
		}

        /// <summary>
        /// Gets a specific Process
        /// </summary>
        /// <param name="procID"></param>
        /// <returns></returns>
        public Process GetProcess(int procID)
        {
            try
            {
                // Only the first row is used; further rows are ignored, and no row gives null.
                using (WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer())
                {
                    mgr._workflowTimeout = _workflowTimeout;
                    mgr.ConnectionString = WorkflowManagementHostServer._connectionString;
                    mgr.Parameters.Add("@ProcID", procID);
                    mgr.Parameters.Add("@User", this._sessionManager.CurrentSessionOwner.FQN);

                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (SqlDataReader rdr = mgr.ExecuteSQLCommand("[Server].[mProcGet]", mgr.Parameters))
                        {
                            if (rdr.Read())
                            {
                                return WorkflowManagementUtils.PopulateProcess(rdr);
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcess [int procID]", 15114, new string[] { ex.Message });
                throw;
            }
        }		

        #endregion

        #region Processes

        /// <summary>
        /// Gets all Processes associated with a ProcSet.
        /// </summary>
        /// <param name="procSetID"></param>
        /// <returns></returns>
        public Processes GetProcesses(int procSetID)
        {
            try
            {
                // GetProcesses and GetProcessVersions both delegate to the same private query and
                // differ only in the label and code they log.
                return GetProcessesWithVersions(procSetID);
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcesses [int procSetID]", 15114, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Gets all Processes under a ProcSet
        /// </summary>
        /// <param name="procSetID"></param>
        /// <returns></returns>
        public Processes GetProcessVersions(int procSetID)
        {
            try
            {
                return GetProcessesWithVersions(procSetID);
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcessVersions [int procSetID]", 15115, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Gets all Processes under a ProcSet
        /// </summary>
        /// <param name="procSetID"></param>
        /// <returns></returns>
        private Processes GetProcessesWithVersions(int procSetID)
        {
            // No admin check is made here; the current owner's FQN is passed as @User along with
            // the process-set ID.
            using (WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer())
            {
				mgr._workflowTimeout = _workflowTimeout;
                mgr.Parameters.Add("@ProcSetID", procSetID);
                mgr.Parameters.Add("@User", this._sessionManager.CurrentSessionOwner.FQN);
                mgr.ConnectionString = WorkflowManagementHostServer._connectionString;
                Processes processes = new Processes();

                using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                {
                    using (SqlDataReader rdr = mgr.ExecuteSQLCommand("[Server].[mProcVersionsGet]", mgr.Parameters))
                    {
                        // One Process per row in reader order; an unmatched set yields an empty
                        // collection.
                        while (rdr.Read())
                        {
                            Process process = WorkflowManagementUtils.PopulateProcess(rdr);
                            processes.Add(process);
                        }
                    }
                    return processes;
                }
            }
        }

		/// <summary>
		/// Gets the list of Registered ProcSets as well as the list of orphaned ProcSets
		/// </summary>
		/// <returns></returns>

		public ProcessSets GetProcessIPCOrphans(bool includeDefault, int specificVersion, int procSetId)
		{
			try
			{
				using (WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer())
				{
                    mgr._workflowTimeout = _workflowTimeout;
					mgr.ConnectionString = WorkflowManagementHostServer._connectionString;

					// All four values are forwarded unchanged to the stored procedure, together
					// with the current owner's FQN.
					mgr.Parameters.Add("@User", this._sessionManager.CurrentSessionOwner.FQN);
					mgr.Parameters.Add("@SpecificVersion", specificVersion);
					mgr.Parameters.Add("@IncludeDefault", includeDefault);
					mgr.Parameters.Add("@ProcSetID", procSetId);
					
					ProcessSets processSets = new ProcessSets();

                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
					using (SqlDataReader rdr = mgr.ExecuteSQLCommand("[Server].[mGetProcessIPCOrphans]", mgr.Parameters))
					{
						while (rdr.Read())
						{
							ProcessSet processSet = WorkflowManagementUtils.PopulateProcessSet(rdr);
							processSets.Add(processSet);
						}
					}
					return processSets;
				}
				}
			}
			catch (Exception ex)
			{
				logMessage(this.GetType().ToString(), "GetProcessIPCOrphans [bool includeDefault, int specificVersion, int procSet]", 15001, new string[] { ex.Message });
				throw;
			}
		}

        /// <summary>
        /// The parameterless overload sends 0 as the event type, while the typed overload sends the
        /// enum's integer value.
        /// </summary>
        public ProcessFolders GetDefaultProcSetProcesses()
        {
            return GetDefaultProcSetProcessesInternal(0);
        }
        public ProcessFolders GetDefaultProcSetProcesses(EventTypes eventType)
        {
            return GetDefaultProcSetProcessesInternal((int)eventType);
        }
        internal ProcessFolders GetDefaultProcSetProcessesInternal(int eventType)
        {
            try
            {
                using (WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer())
                {
                    // The export-rights check runs after the data layer is created but before any
                    // parameter is bound, so a refused caller triggers no query, and the using
                    // still disposes the data layer.
                    ValidateAdminExportRights("GetDefaultProcSetProcesses");

                    ProcessFolders folders = new ProcessFolders();
                    mgr._workflowTimeout = _workflowTimeout;
                    mgr.ConnectionString = WorkflowManagementHostServer._connectionString;
                    mgr.Parameters.Add("@EventType", eventType);

                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (SqlDataReader rdr = mgr.ExecuteSQLCommand("[Server].[mGetDefaultProcSetProcesses]", mgr.Parameters))
                        {
                            // The reader returns one flat row per activity. These four cursors
                            // remember the node last used at each level, so consecutive rows with
                            // the same keys reuse it without a lookup.
                            ProcessFolder folder = null;
                            ProcessSet set = null;
                            Process process = null;
                            Activity activity = null;

                            while (rdr.Read())
                            {
                                string sFolder = rdr["ProcSetFolder"].ToString().Trim();
                                // When the folder name changes, an existing folder is looked up by
                                // name before a new one is made. Only a newly created folder
                                // resets the set cursor, which forces the next step to find or
                                // create a set inside it.
                                if (folder == null || !folder.FolderName.Equals(sFolder))
                                {
                                    if (folders.Contains(sFolder))
                                    {
                                        folder = folders[sFolder];
                                    }
                                    else
                                    {
                                        // A new folder is marked primary and given an empty set
                                        // collection before it is added.
                                        folder = new ProcessFolder(sFolder);
                                        folder.PrimaryFolder = true;
                                        folder.ProcessSets = new ProcessSets();
                                        folders.Add(folder);
                                        set = null;
                                    }
                                }

                                string sProcSet = rdr["ProcSetName"].ToString().Trim();
                                if (set == null || !set.Name.Equals(sProcSet))
                                {
                                    if (folder.ProcessSets.Contains(sProcSet))
                                    {
                                        set = folder.ProcessSets[sProcSet];
                                    }
                                    else
                                    {
                                        // A new process set is filled from the same row and starts
                                        // with an empty process collection. Clearing the process
                                        // cursor makes the next step resolve the process inside
                                        // this set.
                                        set = WorkflowManagementUtils.PopulateProcessSetAll(rdr);
                                        set.Processes = new Processes();
                                        folder.ProcessSets.Add(set);
                                        process = null;
                                    }
                                }

                                // Processes match on numeric ProcID, while folders, sets and
                                // activities match on trimmed names compared case-sensitively with
                                // Equals.
                                int procID = Convert.ToInt32(rdr["ProcID"]);
                                if (process == null || process.ProcID != procID)
                                {
                                    if (set.Processes.Contains(procID))
                                    {
                                        process = set.Processes[procID];
                                    }
                                    else
                                    {
                                        // A new process resets the activity cursor, so an activity
                                        // name seen under the previous process is looked up again
                                        // under this one.
                                        process = WorkflowManagementUtils.PopulateProcessAll(rdr);
                                        set.Processes.Add(process);
                                        activity = null;
                                    }
                                }

                                string sActivity = rdr["ActName"].ToString().Trim();
                                // Trace for rows (F, S, P10, A), (F, S, P10, B), (F, S, P11, A):
                                // the first row creates F, S, P10 and A; the second reuses F, S
                                // and P10 and adds B; the third adds P11 and, since the cursor was
                                // reset, a new A. The result is one folder and one set holding two
                                // processes.
                                if (activity == null || !activity.Name.Equals(sActivity))
                                {
                                    if (process.Activities.Contains(sActivity))
                                    {
                                        activity = process.Activities[sActivity];
                                    }
                                    else
                                    {
                                        activity = WorkflowManagementUtils.PopulateActivityAll(rdr);
                                        process.Activities.Add(activity);
                                    }
                                }

                            }
                        }
                    }
                    return folders;
                }
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcessAll [bool IncludeDataFields, bool IncludeXMLFields]", 15116, new string[] { ex.Message });
                throw;
            }
        }
        #endregion

        #region ProcSets

        public ProcessSets GetProcSets()
        {
            // Passes null for both views and names, so no view or name filter is supplied.
            return GetProcSetsInternal(this._sessionManager.CurrentSessionOwner.FQN, null, null);
        }

        public ProcessSets GetProcSets(params string[] viewNames)
        {
            // A null array is rejected. Calling with no view names yields an empty params array,
            // which is passed on as is.
            if(viewNames == null)
			{
                throw new ArgumentNullException("viewNames");
			}
			return GetProcSetsInternal(this._sessionManager.CurrentSessionOwner.FQN, viewNames, null);
        }

        public ProcessSets GetProcSets(string[] procsetNames, params string[] viewNames)
        {
            // Both arrays are required. When forwarded they appear in the order views, then names,
            // which is the reverse of how this overload takes them.
            if(procsetNames == null)
			{
                throw new ArgumentNullException("procsetNames");
			}
            if(viewNames == null)
			{
                throw new ArgumentNullException("viewNames");
			}
			return GetProcSetsInternal(this._sessionManager.CurrentSessionOwner.FQN, viewNames, procsetNames);
        }
        /// <summary>
        /// Gets a single procset
        /// </summary>
        /// <param name="processFullName"></param>
        /// <returns></returns>
        public ProcessSet GetProcSet(string processFullName)
        {
            try
            {
                using (WorkflowManagementDataLayer mgr = new WorkflowManagementDataLayer())
                {
                    mgr._workflowTimeout = _workflowTimeout;
                    mgr.ConnectionString = WorkflowManagementHostServer._connectionString;
                    mgr.Parameters.Add("@ProcessFullName", processFullName);
                    mgr.Parameters.Add("@User", this._sessionManager.CurrentSessionOwner.FQN);
                    
                    ProcessSet processSet = null;

                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (SqlDataReader rdr = mgr.ExecuteSQLCommand("[Server].[mProcSetGetProcessFullName]", mgr.Parameters))
                        {
                            // Only the first row is read; an unknown name returns null rather than
                            // throwing.
                            if (rdr.Read())
                            {
                                processSet = WorkflowManagementUtils.PopulateProcessSet(rdr);
                            }
                        }
                    }

                    return processSet;
                }
            }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcSets [string processFullName]", 15001, new string[] { ex.Message });
                throw;
            }
        }
        #endregion

        #endregion
    }
}
#pragma warning restore 1591
