/*
 * Answers management queries about process sets, processes, folders, fields, instances, error logs
 * and worklist items, and sends process-changing commands as ArchiveX messages. Each query method
 * creates its own WorkflowManagementDataLayer, copies the shared _workflowTimeout and
 * _connectionString into it, binds parameters, and maps each reader row into a Management
 * collection. When _useIntegrated is set, the database call runs under the process identity, and
 * the caller's identity is restored afterwards. Filtered queries go in two steps: a public method
 * turns a criteria filter into WHERE, ORDER BY and parameter text, and a private overload
 * substitutes that text into a resource SQL template with paging parameters. Every method logs
 * failures through logMessage with a method label and code, then rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;
using SourceCode.Data;
using SourceCode.Logging;
using Resources       = SourceCode.Workflow.Runtime.Management.Properties.Resources;
using CT        = SourceCode.Workflow.Client;

namespace SourceCode.Workflow.Runtime.Management
{
    using Management = SourceCode.Workflow.Management;

    public partial class WorkflowManagementHostServer : SourceCode.Hosting.Server.Interfaces.IHostableServer
    {
        #region Public Methods

        /// <summary>
        /// Returns the view names linked to the given process full name for the current session
        /// owner. Each row gives one string, taken from its first column.
        /// </summary>
        public List<string> GetProcSetViews(string processFullName)
        {
            try
            {
                var views = new List<string>();
                // Dac takes its arguments as one flat array of alternating names and values, so
                // each name must stay directly before its value. Unlike the other queries here,
                // this one runs without the integrated-security identity switch.
                using (var _dac = new Dac(WORKFLOWSERVERDB))
                {
                    using (System.Data.IDataReader reader = _dac.ExecuteReader("[Server].[mProcSetGetViewsByProcessFullName]", new object[]{
                                                                                                                                        "ProcessFullName", processFullName,
                                                                                                                                        "User", _sessionManager.CurrentSessionOwner.FQN
                                                                                                                                    }))
                                                                                                                                    {
                        while (reader.Read())
                        {
                            views.Add(reader.GetString(0)); // Just the name
                        }
                    }
                }
                return views;
            }
            catch (Exception exception)
            {
                // Logs with code 15001 and rethrows with throw;, so callers still see the original
                // exception and its stack.
                logMessage(GetType().ToString(), "GetProcSetViews [string processFullName]",15001,new string[]{exception.Message});
                throw;
            }
        }

        /// <summary>
        /// Picks one of three stored procedures, depending on which filters are given, and maps
        /// each row to a ProcessSet.
        /// </summary>
        internal Management.ProcessSets GetProcSetsInternal(string userName = null, string[] viewNames = null, string[] procsetNames = null)
        {
            try
            { 
                using (var manager = new WorkflowManagementDataLayer())
                {
                    manager._workflowTimeout = _workflowTimeout;
                    manager.ConnectionString = _connectionString;
                    string storedProcedure = "[Server].[mProcGetSets]";

                    // A null, empty or whitespace userName binds no @User parameter.
                    if (!string.IsNullOrWhiteSpace(userName))
                        manager.Parameters.Add("@User", userName);

                    // Each filter overwrites the procedure choice in turn, so the last non-null
                    // filter wins. With only viewNames the procedure is mProcSetGetByView. With
                    // procsetNames, with or without views, it is mProcSetGetByNameAndView, and
                    // both arrays are bound when both are given. An empty array is not null, so it
                    // still switches the procedure.
                    if (viewNames != null)
                    {
                        storedProcedure = "[Server].[mProcSetGetByView]";
                        manager.Parameters.AddNVarCharArray("@ViewNames", viewNames);
                    }

                    if (procsetNames != null)
                    {
                        storedProcedure = "[Server].[mProcSetGetByNameAndView]";
                        manager.Parameters.AddNVarCharArray("@ProcSetNames", procsetNames);
                    }

                    var processSets = new Management.ProcessSets();
                    // With integrated security, Impersonate(IntPtr.Zero) runs the query as the
                    // process identity, and disposing the returned context restores the caller.
                    // Otherwise the using statement gets null and does nothing.
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (var reader = manager.ExecuteSQLCommand(storedProcedure, manager.Parameters))
                        {
                            while (reader.Read())
                            {
                                var processSet = WorkflowManagementUtils.PopulateProcessSet(reader);
                                processSets.Add(processSet);
                            }
                        }
                    }

                    return processSets;
                }
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetProcSets []", 15001, new string[] {exception.Message});
                throw;
            }
        }

        /// <summary>
        /// Looks up processes by export label for a given user. When no user name is given, it
        /// falls back to the current session owner.
        /// </summary>
        public Management.Processes GetProcessesFromExportLabel(string exportLabel, string username)
        {
            try
            {
                // A null or empty label throws ArgumentNullException, which the catch below logs
                // with code 0 and rethrows.
                if (string.IsNullOrEmpty(exportLabel))
                {
                    throw new ArgumentNullException(nameof(exportLabel));
                }
                using (var manager = new WorkflowManagementDataLayer())
                {
                    manager._workflowTimeout = _workflowTimeout;
                    manager.ConnectionString = _connectionString;
                    // A label of only spaces passes the check above but binds no @ExportLabel. Any
                    // other label goes through Wildcard.WildcardToSqlLike with IgnoreCase before
                    // it is bound.
                    if (!string.IsNullOrWhiteSpace(exportLabel))
                    {
                        manager.Parameters.Add("@ExportLabel", Text.RegularExpressions.Wildcard.WildcardToSqlLike(exportLabel, Text.RegularExpressions.WildcardOptions.IgnoreCase));
                    }
                    // @User is always bound: the given name when it has text, else the session
                    // owner's FQN.
                    if (!string.IsNullOrWhiteSpace(username))
                    {
                        manager.Parameters.Add("@User", username);
                    }
                    else
                    {
                        string currentSessionOwner = _sessionManager.CurrentSessionOwner.FQN;
                        manager.Parameters.Add("@User", currentSessionOwner);
                    }

                    var processes = new Management.Processes();
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (var reader = manager.ExecuteSQLCommand("[Server].[mGetProcessesFromExportLabel]", manager.Parameters))
                        {
                            while (reader.Read())
                            {
                                var process = WorkflowManagementUtils.PopulateProcess(reader);
                                processes.Add(process);
                            }
                        }
                    }

                    return processes;
                }
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetProcessesFromExportLabel [string exportLabel]", 0, new string[] { exception.Message });
                throw;
            }
        }

        public SourceCode.Workflow.Management.Processes GetProcessesCurrentVersion()
        {
            try
            {
                using (var manager = new WorkflowManagementDataLayer())
                {
                    manager._workflowTimeout = _workflowTimeout;
                    manager.ConnectionString = _connectionString;

                    var processes = new Management.Processes();
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (var reader = manager.ExecuteSQLCommand("[Server].[mGetProcessesCurrentVersion]"))
                        {
                            while (reader.Read())
                            {
                                var process = WorkflowManagementUtils.PopulateProcess(reader);
                                processes.Add(process);
                            }
                        }
                    }

                    return processes;
                }
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetProcessesCurrentVersion", 0, new string[] {exception.Message});
                throw;
            }
        }


        /// <summary>
        /// Builds the folder list for the current session owner. The owner's process sets are
        /// loaded first, then each folder row from mProcGetDistFolders receives the sets whose
        /// Folder matches its FolderName.
        /// </summary>
        public Management.ProcessFolders GetProcessFolders()
        {
            try
            {
                using (var manager = new WorkflowManagementDataLayer())
                {
                    manager._workflowTimeout = _workflowTimeout;
                    manager.ConnectionString = _connectionString;
                    manager.Parameters.Add("@User",_sessionManager.CurrentSessionOwner.FQN);

                    // GetProcSetsInternal opens its own data layer and applies its own identity
                    // switch, so this call leaves the @User already bound on manager untouched. It
                    // finishes before the folder query starts.
                    Management.ProcessSets processSets = GetProcSetsInternal(_sessionManager.CurrentSessionOwner.FQN, null, null);

                    var processFolders = new Management.ProcessFolders();

                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (var reader = manager.ExecuteSQLCommand("[Server].[mProcGetDistFolders]", manager.Parameters))
                        {
                            while (reader.Read())
                            {
                                var processFolder = WorkflowManagementUtils.PopulateProcessFolder(reader);

                                var value = new Management.ProcessSets();
                                // Matching ignores case, so a set with Folder "sales" lands under
                                // folder "Sales". Every set is scanned for each folder, so cost
                                // grows with folders times sets. A set whose folder has no row
                                // here is left out of the result.
                                foreach (Management.ProcessSet processSet in processSets)
                                {
                                    if (string.Equals(processSet.Folder, processFolder.FolderName, StringComparison.OrdinalIgnoreCase))
                                        value.Add(processSet);
                                }

                                processFolder.ProcessSets = value;
                                processFolders.Add(processFolder);
                            }
                        }
                    }

                    return processFolders;
                }
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetProcessFolders []", 15116, new string[] { exception.Message });
                throw;
            }
        }

        public Management.ProcessDataFields GetProcessDataFields(int procID)
        {
            try
            {
                using (var manager = new WorkflowManagementDataLayer())
                {
                    manager._workflowTimeout = _workflowTimeout;
                    manager.ConnectionString = _connectionString;
                    manager.Parameters.Add("@ProcID", procID);
                    manager.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);

                    var processDataFields = new Management.ProcessDataFields();
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (var reader = manager.ExecuteSQLCommand("[Server].[mGetProcessDataFields]", manager.Parameters))
                        {
                            while (reader.Read())
                            {
                                var processDataField = WorkflowManagementUtils.PopulateProcessDataField(reader);
                                processDataFields.Add(processDataField);
                            }
                        }
                    }

                    return processDataFields;
                }
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetProcessDataFields [int procID]", 15117, new string[] { exception.Message });
                throw;
            }
        }

        /// <summary>
        /// Works like GetProcessDataFields but calls mGetProcessXmlFields and maps rows with
        /// PopulateProcessXMLField. Its failures log code 15118 instead of 15117.
        /// </summary>
        public Management.ProcessXMLFields GetProcessXMLFields(int procID)
        {
            try
            {
                using (var manager = new WorkflowManagementDataLayer())
                {
                    manager._workflowTimeout = _workflowTimeout;
                    manager.ConnectionString = _connectionString;
                    manager.Parameters.Add("@ProcID", procID);
                    manager.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);

                    var processXMLFields = new Management.ProcessXMLFields();
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (var reader = manager.ExecuteSQLCommand("[Server].[mGetProcessXmlFields]", manager.Parameters))
                        {
                            while (reader.Read())
                            {
                                var processXMLField = WorkflowManagementUtils.PopulateProcessXMLField(reader);
                                processXMLFields.Add(processXMLField);
                            }
                        }
                    }

                    return processXMLFields;
                }
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetProcessXMLFields [int procID]", 15118, new string[] { exception.Message });
                throw;
            }
        }

        /// <summary>
        /// Sends a SaveProcVerDefault command naming the process set and procId, and returns the
        /// bool that SendArchiveX reports.
        /// </summary>
        public bool SetDefaultProcess(string procSetName, int procId)
        {
            try
            {
                // The message is built in the instance field arx, not in a local. It holds a
                // version number, the command name, then the arguments. The order of the Add calls
                // is the order of the fields in the message.
                arx = new ArchiveX();
                arx.AddVersion(16);
                arx.AddString("SaveProcVerDefault");
                arx.AddString(procSetName);
                arx.AddInt32(procId);
                return SendArchiveX(arx, CT.MessageType.Set);
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "SetDefaultProcess [string procSetName, int procId]",15119,new string[]{exception.Message});
                throw;
            }
        }

        /// <summary>
        /// Removes a process definition version, with the option to delete log entries, after
        /// checking that the session owner has Admin rights on the named process.
        /// </summary>
        public bool DeleteProcessDefinition(string processName, int version, bool deleteLogEntries)
        {
            try
            {
                // Permission is looked up by the owner's FQN and the process full name. Without
                // Admin the method throws a plain Exception carrying the ex_InvalidAdminRights
                // message, which the catch logs with code 15121 and rethrows.
                if (GetUserProcFullNamePermissions(_sessionManager.CurrentSessionOwner.FQN,processName).Admin)
                {
                    arx = new ArchiveX();
                    arx.AddVersion(16);
                    arx.AddString("RemoveProcessDefinition");
                    arx.AddString(processName);
                    arx.AddInt32(version);
                    arx.AddBool(deleteLogEntries);
                    // This send passes no message type, unlike the calls in this file that pass
                    // CT.MessageType.Set.
                    return SendArchiveX(arx);
                }
                else
                {
                    throw new Exception(string.Format(Resources.ex_InvalidAdminRights, _sessionManager.CurrentSessionOwner.FQN));
                }
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "DeleteProcessInstances [string processName, int version, bool deleteLogEntries]", 15121, new string[]{exception.Message});
                throw;
            }
        }

        /// <summary>
        /// Moves a process instance to another process version. Admin rights are checked before the
        /// message is built, and the bool returned by SendArchiveX is discarded.
        /// </summary>
        public void SetProcessInstanceVersion(int procInstID, int targetProcVersion)
        {
            try {
                ValidateAdminRights();
                arx = new ArchiveX();
                // This message carries version 14, while the process-set and definition commands
                // above carry 16.
                arx.AddVersion(14);
                arx.AddString("SetProcessInstanceVersion");
                arx.AddInt32(procInstID);
                arx.AddInt32(targetProcVersion);
                SendArchiveX(arx, CT.MessageType.Set);
            } catch (Exception exception) {
                logMessage(GetType().ToString(), "SetProcessInstanceVersion [string[] names]",15101,new string[]{exception.Message});
                throw exception;
            }
        }

        /// <summary>
        /// Sends a process instance from one activity to another. This is allowed only when the
        /// session owner has Admin rights on that instance.
        /// </summary>
        public void GotoActivity(int procInstID, string fromActName, string toActName)
        {
            try {
                if (GetUserProcInstPermissions(procInstID, _sessionManager.CurrentSessionOwner.FQN).Admin)
                {
                    arx = new ArchiveX();
                    arx.AddVersion(14);
                    arx.AddString("GotoActivity");
                    arx.AddInt32(procInstID);
                    // The target activity goes before the source. The fields are procInstID,
                    // toActName, a false flag, then fromActName, which differs from this method's
                    // parameter order.
                    arx.AddString(toActName);
                    arx.AddBool(false);
                    arx.AddString(fromActName);
                    SendArchiveX(arx, CT.MessageType.Set);
                }
                else
                {
                    throw new Exception(string.Format(Resources.ex_InvalidAdminRights, _sessionManager.CurrentSessionOwner.FQN));
                }
            } 
            catch(Exception exception)
            {
                logMessage(GetType().ToString(), "GotoActivity [int procInstID, string fromActName, string toActName]", 15101, new string[]{exception.Message});
                throw;
            }
        }

        /// <summary>
        /// Turns the filter into SQL fragments for the private overload. An empty WHERE becomes
        /// 1=1, so the template's WHERE clause still has a condition.
        /// </summary>
        public Management.ErrorLogs GetErrorLogs(int errorProfileID, Management.Criteria.ErrorLogCriteriaFilter filter)
        {
            try
            {
                string whereClause = filter.BuildWhere();
                if (string.IsNullOrEmpty(whereClause))
                {
                    whereClause = "1=1";
                }
                // Entries are joined with ", " in collection order, so the first entry is the
                // primary sort. Only an empty collection falls back to the default, and that
                // default includes the ORDER BY keyword itself.
                string orderByClause = string.Join(", ", filter.OrderByCollection.Select(m => m.OrderString));
                if (string.IsNullOrEmpty(orderByClause))
                {
                    orderByClause = " ORDER BY ErrorLog.ID";
                }
                // buildParameterList gets true here and in GetProcesses and GetWorklistItems, but
                // false in GetProcessInstancesProcSet.
                string paramList = filter.buildParameterList(true);
                var whereParameters = filter.buildParameterDictionary();
                // PageIndex and PageSize pass through unchanged; the overload replaces
                // out-of-range values with defaults.
                return GetErrorLogs(errorProfileID, whereClause, orderByClause, paramList, whereParameters, filter.PageIndex, filter.PageSize);
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetErrorLogs [int errorProfileID, ErrorLogCriteriaFilter filter]",15101,new string[]{exception.Message});
                throw;
            }
        }

        /// <summary>
        /// Fills the ErrorLogSQLStatement template and runs it through the paging call. It binds
        /// the filter values, the paging values and the profile id, then maps each row into an
        /// ErrorLog by column name.
        /// </summary>
        private Management.ErrorLogs GetErrorLogs(int errorProfileID, string whereClause, string orderClause, string paramList, Dictionary<string, object> DicParam, int StartIndex, int MaxPages)
        {
            try
            {
                // AddUserParameter runs first and receives the dictionary. The loop below
                // therefore names and binds whatever the dictionary holds after that call.
                paramList = AddUserParameter(DicParam, paramList);
                using (var manager = new WorkflowManagementDataLayer())
                {
                    manager._workflowTimeout = _workflowTimeout;
                    // param collects the names for #PARAMNAMES#. It starts with a space and each
                    // key adds ", key", so keys @a and @b give " , @a, @b". The same loop binds
                    // each value under its key, which keeps the name list and the bound parameters
                    // in step.
                    var param = new StringBuilder();
                    param.Append(" ");
                    foreach (var paramItem in DicParam)
                    {
                        param.Append(", ");
                        param.Append(paramItem.Key);
                        manager.Parameters.Add(paramItem.Key, paramItem.Value);
                    }

                    // A negative StartIndex is sent as -1, and a MaxPages of zero or less as 20.
                    // For example, StartIndex -5 with MaxPages 0 binds @start -1 and @rowcount 20.
                    if (StartIndex >= 0)
                    {
                        manager.Parameters.Add("@start", StartIndex);
                    }
                    else
                    {
                        manager.Parameters.Add("@start", -1);
                    }
                    if (MaxPages > 0)
                    {
                        manager.Parameters.Add("@rowcount", MaxPages);
                    }
                    else
                    {
                        manager.Parameters.Add("@rowcount", 20);
                    }
                    manager.Parameters.Add("@ErrorProfileID", errorProfileID);
                    manager.ConnectionString = _connectionString;

                    int totalRecordCount = 0;
                    // The four placeholders are replaced as plain text. whereClause, orderClause
                    // and paramList are pasted into the statement as they are, while the filter
                    // values travel as bound parameters.
                    string sqlCommand = Resources.ErrorLogSQLStatement.ToString();
                    sqlCommand = sqlCommand.Replace("#WHERE#", whereClause);
                    sqlCommand = sqlCommand.Replace("#ORDERBY#", orderClause);
                    sqlCommand = sqlCommand.Replace("#PARAMLIST#", paramList);
                    sqlCommand = sqlCommand.Replace("#PARAMNAMES#", param.ToString());

                    var errorLogs = new Management.ErrorLogs();
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        // totalRecordCount comes back through the out argument of the paging call,
                        // next to the reader.
                        using (var reader = manager.ExecuteCommandTextWithPaging(sqlCommand, manager.Parameters, "ErrorLogs", out totalRecordCount))
                        {
                            while (reader.Read())
                            {
                                // A null StartDate falls back to the error Date, a null
                                // ExecutingProcID falls back to ProcID, and a null Folio becomes
                                // an empty string. The other columns are converted without a null
                                // check.
                                var errorLog = new Management.ErrorLog
                                {
                                    ID = int.Parse(reader["ID"].ToString()),
                                    CodeID = reader["Code"].ToString(),
                                    StartDate = reader["StartDate"] != DBNull.Value ? DateTime.Parse(reader["StartDate"].ToString()) : DateTime.Parse(reader["Date"].ToString()),
                                    Description = reader["Descr"].ToString(),
                                    ErrorDate = DateTime.Parse(reader["Date"].ToString()),
                                    ErrorItemName = reader["ItemName"].ToString(),
                                    ProcessName = reader["ProcName"].ToString(),
                                    ObjectID = Convert.ToInt32(reader["ObjectID"]),
                                    ProcInstID = Convert.ToInt32(reader["ProcInstID"]),
                                    ProcID = Convert.ToInt32(reader["ProcID"]),
                                    TypeDescription = reader["ErrorType"].ToString(),
                                    TypeID = Convert.ToInt32(reader["Context"]),
                                    Folio = reader["Folio"] != DBNull.Value ? Convert.ToString(reader["Folio"]) : string.Empty,
                                    ProcSetID = Convert.ToInt32(reader["ProcSetID"]),
                                    ExecutingProcID = reader["ExecutingProcID"] != DBNull.Value ? Convert.ToInt32(reader["ExecutingProcID"]) : Convert.ToInt32(reader["ProcID"]),
                                    StackTrace = reader["StackTrace"].ToString()
                                };                                

                                errorLogs.Add(errorLog);
                            }
                        }
                    }

                    // TotalPages receives the record count reported by the paging call.
                    errorLogs.TotalPages = totalRecordCount;

                    return errorLogs;
                }
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetErrorLogs [int errorProfileID, string whereClause, string orderClause, string paramList, Dictionary<string, object> DicParam, int StartIndex, int MaxPages]",15101,new string[]{exception.Message});
                throw;
            }
        }

        /// <summary>
        /// Builds fragments for the process instances of one process set in the same way as
        /// GetErrorLogs. The default order is StartDate, and buildParameterList gets false.
        /// </summary>
        public Management.ProcessInstances GetProcessInstancesProcSet(Management.Criteria.ProcessInstanceCriteriaFilter filter, int procSetID)
        {
            try
            {
                string whereClause = filter.BuildWhere();
                if (string.IsNullOrEmpty(whereClause))
                {
                    whereClause = "1=1";
                }

                string orderByClause = string.Join(", ",filter.OrderByCollection.Select(m => m.OrderString));
                if (orderByClause==string.Empty)
                {
                    orderByClause = " ORDER BY StartDate";
                }
                string paramList = filter.buildParameterList(false);
                var whereParameters = filter.buildParameterDictionary();
                return GetProcessInstancesProcSet(whereClause, orderByClause, paramList, whereParameters, filter.PageIndex, filter.PageSize, procSetID);
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "ProcessInstanceCriteriaFilter [filter, int procSetID]",15111,new string[]{exception.Message});
                throw exception;
            }
        }

        ///Get the process instances associated with the ProcSetId , supporting paging and sorting.		
        private Management.ProcessInstances GetProcessInstancesProcSet(string whereClause, string orderClause, string paramList, Dictionary<string, object> WhereParamters, int StartIndex, int MaxPages, int ProcSetID)
        {
            // manager and reader are declared outside the try because the reader is assigned in
            // two branches. The finally disposes the reader before the manager, and the null
            // checks cover a failure before either object exists.
            WorkflowManagementDataLayer manager = null;
            System.Data.DataTableReader reader = null;
            try
            {
                // The admin check sits inside the try, so a rights failure is logged with code
                // 15111 like any query error.
                ValidateAdminRights();
                var processInstances = new Management.ProcessInstances();

                manager = new WorkflowManagementDataLayer();
                manager._workflowTimeout = _workflowTimeout;
                manager.ConnectionString = _connectionString;

                string sqlcommand = Resources.ProcessInstancesSQLStatement.ToString();
                string param = " ";

                // Names are gathered in this loop and values are bound in a second loop further
                // down. Both walk the same dictionary, so names and parameters come out in the
                // same order.
                foreach (KeyValuePair<string, object> pair in WhereParamters)
                {
                    param = param + ", " + pair.Key;
                }

                sqlcommand = sqlcommand.Replace("#WHERE#", whereClause);
                sqlcommand = sqlcommand.Replace("#ORDERBY#", orderClause);
                sqlcommand = sqlcommand.Replace("#PARAMLIST#", paramList);
                sqlcommand = sqlcommand.Replace("#PARAMNAMES#", param);

                foreach (KeyValuePair<string, object> pair in WhereParamters)
                {
                    manager.Parameters.Add(pair.Key, pair.Value);
                }
                if (StartIndex >= 0)
                {
                    manager.Parameters.Add("@start",StartIndex);
                }
                else
                {
                    manager.Parameters.Add("@start", -1);
                }
                if (MaxPages > 0)
                {
                    manager.Parameters.Add("@rowcount",MaxPages);
                }
                else
                {
                    manager.Parameters.Add("@rowcount", 20);
                }
                // @ProcSetId is always bound, even when ProcSetID is zero or negative.
                // GetProcesses, by contrast, binds its id only when it is positive.
                manager.Parameters.Add("@ProcSetId", ProcSetID);
                int totalRecordCount = 0;
                // Here the identity switch is written out. RevertToSelf runs before the query, and
                // ImpersonateLoggedInUser runs in a finally, so the caller's identity comes back
                // even when the query throws.
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        reader = manager.ExecuteCommandTextWithPaging(sqlcommand, manager.Parameters, "ProcessInstance", out totalRecordCount);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = manager.ExecuteCommandTextWithPaging(sqlcommand, manager.Parameters, "ProcessInstance", out totalRecordCount);
                }
                // Rows are read after the identity has been restored. The using-based methods, by
                // contrast, read inside the impersonation block.
                while (reader.Read())
                {
                    var processInstance = WorkflowManagementUtils.PopulateProcessInstance(reader);
                    processInstances.Add(processInstance);
                }
                // TotalPages again holds the record count from the paging call.
                processInstances.TotalPages = totalRecordCount;
                return processInstances;
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetProcessInstancesProcSet [string[] names]",15111,new string[]{exception.Message});
                throw exception;
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
                if (manager != null)
                    manager.Dispose();
            }
        }

        /// <summary>
        /// Prepares fragments for the process-version query of one process set, with the order
        /// defaulting to Ver.
        /// </summary>
        public Management.Processes GetProcesses(Management.Criteria.ProcessCriteriaFilter filter, int procSetID)
        {
            try
            {
                string whereClause = filter.BuildWhere();
                if (string.IsNullOrEmpty(whereClause))
                {
                    whereClause = "1=1";
                }
                string orderByClause = string.Join(", ", filter.OrderByCollection.Select(m => m.OrderString));
                if (string.IsNullOrEmpty(orderByClause))
                {
                    orderByClause = " ORDER BY Ver";
                }

                string paramList = filter.buildParameterList(true);
                var WhereParamters = filter.buildParameterDictionary();
                return GetProcesses(whereClause, orderByClause, paramList, WhereParamters, filter.PageIndex, filter.PageSize, procSetID);
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetProcesses [ProcessCriteriaFilter filter, int procSetID]",15114,new string[]{exception.Message});
                throw;
            }
        }

        private Management.Processes GetProcesses(string whereClause, string orderClause, string paramList, Dictionary<string,object> WhereParamters, int StartPage, int maxRows, int procSetID)
        {
            try
            {
                using (var manager = new WorkflowManagementDataLayer())
                {
                    manager._workflowTimeout = _workflowTimeout;

                    var param = new StringBuilder(" ");
                    foreach(KeyValuePair<string,object> pair in WhereParamters)
                    {
                        param.Append(", ");
                        param.Append(pair.Key);
                        manager.Parameters.Add(pair.Key,pair.Value);
                    }

                    if (StartPage >= 0)
                    {
                        manager.Parameters.Add("@start", StartPage);
                    }
                    else
                    {
                        manager.Parameters.Add("@start",-1);
                    }

                    if (maxRows > 0)
                    {
                        manager.Parameters.Add("@rowcount", maxRows);
                    }
                    else
                    {
                        manager.Parameters.Add("@rowcount", 20);
                    }
                    // A procSetID of zero or less binds no @ProcSetID.
                    if (procSetID > 0)
                    {
                        manager.Parameters.Add("@ProcSetID", procSetID);
                    }
                    // Like @start and @rowcount, @User is bound outside the dictionary loop, so
                    // its name is not among those written into #PARAMNAMES#.
                    manager.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);
                    manager.ConnectionString = _connectionString;

                    int totalRecordCount = 0;
                    string sqlcommand = Resources.VersionsSQLStatement.ToString();
                    sqlcommand = sqlcommand.Replace("#WHERE#", whereClause);
                    sqlcommand = sqlcommand.Replace("#ORDERBY#", orderClause);
                    sqlcommand = sqlcommand.Replace("#PARAMLIST#", paramList);
                    sqlcommand = sqlcommand.Replace("#PARAMNAMES#", param.ToString());

                    var processes = new Management.Processes();
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (var reader = manager.ExecuteCommandTextWithPaging(sqlcommand, manager.Parameters, "Versions", out totalRecordCount))
                        {
                            while (reader.Read())
                            {
                                var process = WorkflowManagementUtils.PopulateProcess(reader);
                                processes.Add(process);
                            }
                        }
                    }

                    processes.TotalPages = totalRecordCount;

                    return processes;
                }
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetProcesses [string whereClause, string orderClause, string paramList, Dictionary<string,object> WhereParamters, int StartPage, int maxRows, int procSetID]",15114,new string[]{exception.Message});
                throw;
            }
        }

        /// <summary>
        /// Returns worklist items as a byte array. It builds two WHERE fragments from the filter,
        /// each defaulting to 1=1, and an order defaulting to [PS].[FullName].
        /// </summary>
        public byte[] GetWorklistItems(SourceCode.Workflow.Management.Criteria.WorklistCriteriaFilter filter)
        {
            try
            {
                string whereClause        = filter.BuildWhere(false); // Part1.
                string whereClauseMembers = filter.BuildWhere();      // Part2.

                if (string.IsNullOrEmpty(whereClause))
                    whereClause = "1=1";
                if (string.IsNullOrEmpty(whereClauseMembers))
                    whereClauseMembers = "1=1";


                string orderByClause = string.Join(", ", filter.OrderByCollection.Select(m => m.OrderString));
                if (orderByClause == string.Empty)
                {
                    orderByClause = " ORDER BY [PS].[FullName]"; 
                }
                string paramList = filter.buildParameterList(true);
                var WhereParamters = filter.buildParameterDictionary();
                // ResolveMembership is passed along with the paging values to the overload that
                // takes both WHERE fragments.
                return GetWorklistItems(whereClause, whereClauseMembers, orderByClause, paramList, WhereParamters, filter.PageIndex, filter.PageSize, filter.ResolveMembership);
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetWorklistItems[WorklistCriteriaFilter filter]",15101,new string[]{exception.Message});
                throw;
            }
        }

        /// <summary>
        /// Loads one worklist slot by id for the session owner, and returns null when no row comes
        /// back.
        /// </summary>
        private Management.WorklistItem GetWorklistItem(int WorklistSlotId)
        {
            try
            {
                using (var manager = new WorkflowManagementDataLayer())
                {
                    manager._workflowTimeout = _workflowTimeout;
                    manager.ConnectionString = _connectionString;

                    string sqlcommand = Resources.WorklistSQLStatement.ToString();
                    // WorklistSlotId is an int, so the formatted WHERE holds only its digits; for
                    // example 42 gives [WSL].ID=42. #WHERE2# is fixed to 1=1.
                    sqlcommand = sqlcommand.Replace("#WHERE#", string.Format("[WSL].ID={0}", WorklistSlotId));
                    sqlcommand = sqlcommand.Replace("#WHERE2#", "1=1");

                    sqlcommand = sqlcommand.Replace("#ORDERBY#", string.Empty);
                    // No filter dictionary is used here, so the parameter declaration and the name
                    // list are written by hand for @User alone. They match the single @User bound
                    // below.
                    sqlcommand = sqlcommand.Replace("#PARAMLIST#", "@User NVARCHAR(448)");
                    sqlcommand = sqlcommand.Replace("#PARAMNAMES#", ", @User");

                    manager.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);
                    // @start -1 with @rowcount 1 asks the paging call for a single row.
                    manager.Parameters.Add("@start", -1);
                    manager.Parameters.Add("@rowcount", 1);

                    int totalRecordCount = 0;
                    Management.WorklistItem item = null;
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (var reader = manager.ExecuteCommandTextWithPaging(sqlcommand, manager.Parameters, "Worklist", out totalRecordCount))
                        {
                            // The utilities object is built for each call from the connection
                            // string, the integrated flag, the security manager and the session
                            // id. It fills the item from the current row, with false as its second
                            // argument.
                            var wklistUtils = new WorkflowManagementUtils(_connectionString, _useIntegrated, this._securityManager, this._sessionID);
                            // Only the first row is read; any further rows are ignored.
                            if (reader.Read())
                            {
                                item = wklistUtils.PopulateWorklistItems(reader,false);
                            }
                        }
                    }

                    return item;
                }
            }
            catch (Exception exception)
            {
                logMessage(GetType().ToString(), "GetWorklistItem[int worklistSlotId]",15101,new string[]{exception.Message});
                throw;
            }
        }

        #endregion Public Methods
    }
}
