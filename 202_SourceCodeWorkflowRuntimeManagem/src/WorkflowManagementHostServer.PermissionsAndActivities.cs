/*
 * Part of the workflow management host server: reads worklist items, admin and process
 * permissions, activities, data fields and events from the workflow database, and sends run-as
 * credential changes to the server. Most readers share one flow: set the data layer's timeout and
 * connection, fill placeholders in a resource SQL template, add filter values and paging
 * parameters, run the query under the process identity instead of the caller's, and map each row
 * into a typed collection. Public filter overloads build where, order and parameter text, then
 * delegate to private overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Serialization;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using Resources = SourceCode.Workflow.Runtime.Management.Properties.Resources;
using WorklistItem = SourceCode.Workflow.Management.WorklistItem;
#pragma warning disable

namespace SourceCode.Workflow.Runtime.Management
{
    public partial class WorkflowManagementHostServer : IHostableServer
    {
        #region Worklist API's

        /// <summary>
        /// Returns one page of worklist items as an ArchiveX buffer holding a version marker, the
        /// items, and the total count from the paging call. statusWhereClause fills its own
        /// placeholder, a negative StartRow becomes -1, and a MaxRows of zero or less becomes 20.
        /// </summary>
        private byte[] GetWorklistItems(string whereClause, string statusWhereClause, string orderbyClause, string paramList, Dictionary<string, object> ParamDictionary, int StartRow, int MaxRows, bool resolveMembership)
        {
            try
            {
                using (var dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;

                    // The template's #WHERE#, #WHERE2#, #ORDERBY#, #PARAMLIST# and #PARAMNAMES#
                    // markers are plain text replacements, so clause text is inserted into the SQL
                    // as given.
                    string sqlText = Resources.WorklistSQLStatement.ToString();
                    string paramNames = " ";

                    // Set paramList
                    paramList = AddUserParameter(ParamDictionary, paramList);

                    // Example: keys @a and @b give " , @a, @b". The names are built after
                    // AddUserParameter has rewritten paramList and from the same dictionary whose
                    // values become parameters below.
                    foreach (KeyValuePair<string, object> entry in ParamDictionary)
                    {
                        paramNames += ", " + entry.Key;
                    }

                    // Replace SQL Where, SQL OrderBy and SQL ParamList tags
                    sqlText = sqlText.Replace("#WHERE#", whereClause);
                    // #WHERE# does not match inside #WHERE2#, so the two filters land in their own
                    // places whatever the order of the replacements.
                    sqlText = sqlText.Replace("#WHERE2#", statusWhereClause);
                    sqlText = sqlText.Replace("#ORDERBY#", orderbyClause);
                    sqlText = sqlText.Replace("#PARAMLIST#", paramList);
                    sqlText = sqlText.Replace("#PARAMNAMES#", paramNames);

                    foreach (KeyValuePair<string, object> entry in ParamDictionary)
                    {
                        // Each dictionary key becomes a command parameter name, so keys carry
                        // their SQL prefix and match the names listed in paramNames.
                        dataLayer.Parameters.Add(entry.Key, entry.Value);
                    }

                    // Populate Parameters
                    if (StartRow >= 0)
                    {
                        dataLayer.Parameters.Add("@start", StartRow); // Start Page
                    }
                    else
                    {
                        dataLayer.Parameters.Add("@start", -1); // Start Page
                    }

                    if (MaxRows > 0)
                    {
                        // Example: MaxRows 50 passes through, while 0 or -1 falls back to 20.
                        dataLayer.Parameters.Add("@rowcount", MaxRows); // Max Pages
                    }
                    else
                    {
                        dataLayer.Parameters.Add("@rowcount", 20); // Max Pages
                    }

                    int totalRows = 0; // Total Pages        

                    WorklistItems worklistItems = new WorklistItems();

                    // Uses the paging query to get the data with paging settings
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        // totalRows is filled by the paging call; it is stored below as
                        // TotalPages.
                        using (var dataReader = dataLayer.ExecuteCommandTextWithPaging(sqlText, dataLayer.Parameters, "Worklist", out totalRows))
                        {
                            // Created once and reused for every row; resolveMembership is passed
                            // through to it for each item.
                            WorkflowManagementUtils worklistData = new WorkflowManagementUtils(_connectionString, _useIntegrated, _securityManager, _sessionID);

                            while (dataReader.Read())
                            {
                                WorklistItem worklistItem = worklistData.PopulateWorklistItems(dataReader, resolveMembership);
                                worklistItems.Add(worklistItem);
                            }
                        }
                    }

                    // Stored after the reader and impersonation blocks have closed, so the
                    // caller's identity is back in place when serialization runs.
                    worklistItems.TotalPages = totalRows;

                    // Serialize the data
                    SourceCode.Serialization.ArchiveX arx = new SourceCode.Serialization.ArchiveX();

                    // The version marker goes in ahead of the item data, so the buffer layout is
                    // the marker followed by the saved items.
                    arx.AddVersion(50);
                    worklistItems.Save(arx);

                    // Return the ARX buffer
                    return arx.Buffer;
                }
            }
            catch (Exception ex)
            {
                // Logs the message text, then rethrows with the original stack trace.
                logMessage(GetType().ToString(), "GetWorklistItems[string whereClause,statusWhereClause, string orderbyClause, string paramList, Dictionary<string, object> ParamDictionary, int StartRow, int MaxRows]", 15101, new string[] { ex.Message });
                throw;
            }
        }

        #endregion

        #region Admin rights

        /// <summary>
        /// Gets the admin permissions matching the filter
        /// </summary>
        /// <returns></returns>
        public AdminPermissions GetAdminPermissions(AdminPermissionCriteriaFilter filter)
        {
            try
            {
                string whereClause = filter.BuildWhere();
                if (string.IsNullOrEmpty(whereClause))
                {
                    whereClause = "1=1";
                }
                // OrderString values are joined with commas, so entries A and B give "A, B"; no
                // entries give an empty string and the default below.
                string orderClause = string.Join(", ", filter.OrderByCollection.Select(m => m.OrderString));
                if (string.IsNullOrEmpty(orderClause))
                {
                    orderClause = " ORDER BY [User]";
                }

                string paramList = filter.buildParameterList(true);
                var paramDictionary = filter.buildParameterDictionary();
                // PageIndex and PageSize become the start and row-count paging values, with the
                // same normalization for negative or zero values.
                return GetAdminPermissions(whereClause, orderClause, paramList, paramDictionary, filter.PageIndex, filter.PageSize);
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetAdminPermissions [AdminPermissionCriteriaFilter filter]", 15101, new string[] { ex.Message });
                throw ex;
            }
        }

        /// <summary>
        /// Checks admin rights, fills the server-rights template and returns one page of user
        /// rights, with TotalPages set from the paging call. Each row must hold User, Admin, Export
        /// and Impersonate columns.
        /// </summary>
        private AdminPermissions GetAdminPermissions(string whereClause, string orderClause, string paramList, Dictionary<string, object> ParamDictionary, int StartPage, int MaxPages)
        {
            // Created outside the try, so the finally block disposes it on every path, including a
            // failed rights check.
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;

            System.Data.DataTableReader sr = null;
            try
            {
                // Runs before the database is touched; any exception it raises is logged and
                // rethrown by the catch below.
                ValidateAdminRights();

                AdminPermissions resolvedPermissions = new AdminPermissions();

                dataLayer.ConnectionString = _connectionString;
                string sqlText = Resources.ServerRightsSQLStatement.ToString();
                string paramNames = " ";

                // Example: keys @a and @b give " , @a, @b" for the #PARAMNAMES# marker.
                foreach (KeyValuePair<string, object> entry in ParamDictionary)
                {
                    paramNames += ", " + entry.Key;
                }

                // Replace SQL Where and SQL OrderBy tags
                sqlText = sqlText.Replace("#WHERE#", whereClause);
                sqlText = sqlText.Replace("#ORDERBY#", orderClause);
                sqlText = sqlText.Replace("#PARAMLIST#", paramList);
                sqlText = sqlText.Replace("#PARAMNAMES#", paramNames);
                int totalRows = 0;
                // Populate Parameters
                foreach (KeyValuePair<string, object> entry in ParamDictionary)
                {
                    dataLayer.Parameters.Add(entry.Key, entry.Value);
                }

                // A negative start is sent as -1; zero and positive values pass through.
                if (StartPage >= 0)
                {
                    dataLayer.Parameters.Add("@start", StartPage); // Start Page
                }
                else
                {
                    dataLayer.Parameters.Add("@start", -1); // Start Page
                }

                // A page size of zero or less falls back to 20 rows.
                if (MaxPages > 0)
                {
                    dataLayer.Parameters.Add("@rowcount", MaxPages); // Max Pages
                }
                else
                {
                    dataLayer.Parameters.Add("@rowcount", 20); // Max Pages
                }

                // With integrated security, the query is run after RevertToSelf, and
                // ImpersonateLoggedInUser runs in the finally block, so the caller's impersonation
                // comes back even if the query throws.
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        sr = dataLayer.ExecuteCommandTextWithPaging(sqlText, dataLayer.Parameters, "AdminRights", out totalRows);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    sr = dataLayer.ExecuteCommandTextWithPaging(sqlText, dataLayer.Parameters, "AdminRights", out totalRows);
                }

                while (sr.Read())
                {
                    AdminPermission permissions = new AdminPermission();
                    permissions.UserName = sr["User"].ToString();
                    // Convert.ToBoolean throws InvalidCastException on DBNull, so a null Admin,
                    // Export or Impersonate value ends the whole call.
                    permissions.Admin = Convert.ToBoolean(sr["Admin"]);
                    permissions.Export = Convert.ToBoolean(sr["Export"]);
                    permissions.CanImpersonate = Convert.ToBoolean(sr["Impersonate"]);
                    resolvedPermissions.Add(permissions);
                }

                resolvedPermissions.TotalPages = totalRows;
                return resolvedPermissions;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetAdminPermissions [string[] names]", 15101, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                // The reader is disposed before the data layer that produced it.
                if (sr != null)
                {
                    sr.Dispose();
                }
                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        #endregion

        #region User Rights

        public Permissions GetProcessUserPermissions(string SQLText, Dictionary<string, object> WhereParamters, int StartPage, int MaxPages, int procSetID)
        {
            System.Data.DataTableReader sr = null;
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;

            try
            {
                ValidateAdminRights(); // Checks Role

                int totalRows = 0;

                Permissions resolvedPermissions = new Permissions();

                dataLayer.ConnectionString = _connectionString;

                // Populate Parameters
                foreach (KeyValuePair<string, object> entry in WhereParamters)
                {
                    dataLayer.Parameters.Add(entry.Key, entry.Value);
                }

                // Same paging normalization as the other readers: a negative start becomes -1, and
                // a non-positive size becomes 20.
                if (StartPage >= 0)
                {
                    dataLayer.Parameters.Add("@start", StartPage); // Start Page
                }
                else
                {
                    dataLayer.Parameters.Add("@start", -1); // Start Page
                }

                if (MaxPages > 0)
                {
                    dataLayer.Parameters.Add("@rowcount", MaxPages); // Max Pages
                }
                else
                {
                    dataLayer.Parameters.Add("@rowcount", 20); // Max Pages
                }

                dataLayer.Parameters.Add("@ProcSetID", procSetID);

                // The query runs between RevertToSelf and ImpersonateLoggedInUser; the finally
                // block restores the caller even when the query throws.
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        sr = dataLayer.ExecuteCommandTextWithPaging(SQLText, dataLayer.Parameters, "Permissions", out totalRows);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    sr = dataLayer.ExecuteCommandTextWithPaging(SQLText, dataLayer.Parameters, "Permissions", out totalRows);
                }

                while (sr.Read())
                {
                    // Calls the mapper with false, false; the group reader passes false, true, and
                    // the template-based readers pass only true.
                    ProcSetPermissions permissions = WorkflowManagementUtils.PopulateProcSetPermissions(sr, false, false);
                    resolvedPermissions.Add(permissions);
                }

                resolvedPermissions.TotalPages = (totalRows);
                return resolvedPermissions;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetProcessUserPermissions3 [string[] names]", 15101, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                }
                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Filter entry point for permissions across all process sets. An empty where becomes 1=1,
        /// and an empty order list falls back to ordering by ProcSetID, before the private overload
        /// runs.
        /// </summary>
        public Permissions GetAllProcessUserandGroupPermissions(ProcSetPermissionsCriteriaFilter filter)
        {
            try
            {
                string whereClause = filter.BuildWhere();
                if (string.IsNullOrEmpty(whereClause))
                {
                    whereClause = "1=1";
                }
                string orderClause = string.Join(", ", filter.OrderByCollection.Select(m => m.OrderString));
                if (string.IsNullOrEmpty(orderClause))
                {
                    orderClause = " ORDER BY [ProcSetID]";
                }
                string paramList = filter.buildParameterList(true);
                var paramDictionary = filter.buildParameterDictionary();
                return GetAllProcessUserandGroupPermissions(whereClause, orderClause, paramList, paramDictionary, (filter).PageIndex, filter.PageSize);
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetAllProcessUserandGroupPermissions [ProcSetPermissionsCriteriaFilter filter]", 15101, new string[] { ex.Message });
                throw ex;
            }
        }

        /// <summary>
        /// Same flow as the admin-rights reader: admin check, template fill, paging parameters, and
        /// a query run outside the caller's identity. It uses the all-process-rights template and
        /// maps rows with PopulateProcSetPermissions(sr, true).
        /// </summary>
        private Permissions GetAllProcessUserandGroupPermissions(string whereClause, string orderClause, string paramList, Dictionary<string, object> WhereParamters, int StartPage, int MaxPages)
        {
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;
            System.Data.DataTableReader sr = null;

            try
            {
                ValidateAdminRights(); // Checks Role

                int totalRows = 0;

                Permissions resolvedPermissions = new Permissions();

                dataLayer.ConnectionString = _connectionString;
                string sqlText = Resources.AllProcessRightsSQLStatement.ToString();
                string paramNames = " ";

                // Example: keys @a and @b give " , @a, @b" for #PARAMNAMES#.
                foreach (KeyValuePair<string, object> entry in WhereParamters)
                {
                    paramNames += ", " + entry.Key;
                }

                // Replace SQL Where and SQL OrderBy tags
                sqlText = sqlText.Replace("#WHERE#", whereClause);
                sqlText = sqlText.Replace("#ORDERBY#", orderClause);
                sqlText = sqlText.Replace("#PARAMLIST#", paramList);
                sqlText = sqlText.Replace("#PARAMNAMES#", paramNames);

                // Populate Parameters
                foreach (KeyValuePair<string, object> entry in WhereParamters)
                {
                    dataLayer.Parameters.Add(entry.Key, entry.Value);
                }

                if (StartPage >= 0)
                {
                    dataLayer.Parameters.Add("@start", StartPage); // Start Page
                }
                else
                {
                    dataLayer.Parameters.Add("@start", -1); // Start Page
                }

                if (MaxPages > 0)
                {
                    dataLayer.Parameters.Add("@rowcount", MaxPages); // Max Pages
                }
                else
                {
                    dataLayer.Parameters.Add("@rowcount", 20); // Max Pages
                }

                // RevertToSelf before the query and ImpersonateLoggedInUser in the finally block
                // bracket the call, so the caller's identity is restored on both success and
                // failure.
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        sr = dataLayer.ExecuteCommandTextWithPaging(sqlText, dataLayer.Parameters, "Permissions", out totalRows);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    sr = dataLayer.ExecuteCommandTextWithPaging(sqlText, dataLayer.Parameters, "Permissions", out totalRows);
                }

                while (sr.Read())
                {
                    ProcSetPermissions permissions = WorkflowManagementUtils.PopulateProcSetPermissions(sr, true);
                    resolvedPermissions.Add(permissions);
                }
                resolvedPermissions.TotalPages = (totalRows);
                return resolvedPermissions;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetAllProcessUserandGroupPermissions [string[] names]", 15101, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                }
                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Filter entry point for one process set's user and group permissions, with the same 1=1
        /// and ProcSetID ordering defaults as the all-process version.
        /// </summary>
        public Permissions GetProcessUserandGroupPermissions(int procSetID, ProcSetPermissionsCriteriaFilter filter)
        {
            try
            {

                string whereClause = filter.BuildWhere();
                if (string.IsNullOrEmpty(whereClause))
                {
                    whereClause = "1=1";
                }
                string orderClause = string.Join(", ", filter.OrderByCollection.Select(m => m.OrderString));
                if (string.IsNullOrEmpty(orderClause))
                {
                    orderClause = " ORDER BY [ProcSetID]";
                }
                string paramList = filter.buildParameterList(true);
                var paramDictionary = filter.buildParameterDictionary();
                return GetProcessUserandGroupPermissions(whereClause, orderClause, paramList, paramDictionary, (filter).PageIndex, filter.PageSize, procSetID);
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetProcessUserandGroupPermissions [int procSetID, ProcSetPermissionsCriteriaFilter filter]", 15101, new string[] { ex.Message });
                // A bare throw keeps the original stack trace after logging.
                throw ;
            }
        }

        private Permissions GetProcessUserandGroupPermissions(string whereClause, string orderClause, string paramList, Dictionary<string, object> WhereParamters, int StartPage, int MaxPages, int procSetID)
        {
            if (procSetID == -1)
            {
                throw new ArgumentNullException("procSetID", "WARNING: An essential query parameter was not set");
            }

            try
            {
                // The using block disposes the data layer on every path, including exceptions
                // inside the reader loop.
                using (var dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;

                    // create a list of parameter names to supply to query execution
                    StringBuilder paramNames = new StringBuilder(" ");

                    // Populate Parameters
                    foreach (KeyValuePair<string, object> entry in WhereParamters)
                    {
                        paramNames.Append(", ");
                        paramNames.Append(entry.Key);
                        dataLayer.Parameters.Add(entry.Key, entry.Value);
                    }

                    if (StartPage >= 0)
                    {
                        dataLayer.Parameters.Add("@start", StartPage); // Start Page
                    }
                    else
                    {
                        dataLayer.Parameters.Add("@start", -1); // Start Page
                    }

                    if (MaxPages > 0)
                    {
                        dataLayer.Parameters.Add("@rowcount", MaxPages); // Max Pages
                    }
                    else
                    {
                        dataLayer.Parameters.Add("@rowcount", 20); // Max Pages
                    }

                    dataLayer.Parameters.Add("@ProcSetID", procSetID);
                    // @User is the fully qualified name of the current session owner, read when
                    // the parameters are built.
                    dataLayer.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);

                    dataLayer.ConnectionString = _connectionString;

                    int totalRows = 0;
                    string sqlText = Resources.ProcessRightsSQLStatement.ToString();

                    // Replace SQL Where and SQL OrderBy tags
                    sqlText = sqlText.Replace("#WHERE#", whereClause);
                    sqlText = sqlText.Replace("#ORDERBY#", orderClause);
                    sqlText = sqlText.Replace("#PARAMLIST#", paramList);
                    sqlText = sqlText.Replace("#PARAMNAMES#", paramNames.ToString());

                    Permissions resolvedPermissions = new Permissions();

                    // Same revert-to-process-identity scope as the worklist query, and a null
                    // scope when integrated security is off.
                    using (_useIntegrated ? System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero) : null)
                    {
                        // Uses the paging query to get the data with paging settings
                        using (var dataReader = dataLayer.ExecuteCommandTextWithPaging(sqlText, dataLayer.Parameters, "Permissions", out totalRows))
                        {
                            while (dataReader.Read())
                            {
                                ProcSetPermissions permissions = WorkflowManagementUtils.PopulateProcSetPermissions(dataReader, true);
                                resolvedPermissions.Add(permissions);
                            }
                        }
                    }

                    resolvedPermissions.TotalPages = (totalRows);
                    return resolvedPermissions;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetProcessUserandGroupPermissions [string whereClause, string orderClause, string paramList, Dictionary<string,object> WhereParamters, int StartPage, int MaxPages, int procSetID]", 15101, new string[] { ex.Message });
                throw;
            }
        }

        public Permissions GetProcessGroupPermissions(string SQLText, Dictionary<string, object> WhereParamters, int StartPage, int MaxPages, int procSetID)
        {
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;
            System.Data.DataTableReader sr = null;

            try
            {
                ValidateAdminRights(); // Checks Role

                int totalRows = 0;

                Permissions resolvedPermissions = new Permissions();

                dataLayer.ConnectionString = _connectionString;

                // Populate Parameters
                foreach (KeyValuePair<string, object> entry in WhereParamters)
                {
                    dataLayer.Parameters.Add(entry.Key, entry.Value);
                }

                if (StartPage >= 0)
                {
                    dataLayer.Parameters.Add("@start", StartPage); // Start Page
                }
                else
                {
                    dataLayer.Parameters.Add("@start", -1); // Start Page
                }

                if (MaxPages > 0)
                {
                    dataLayer.Parameters.Add("@rowcount", MaxPages); // Max Pages
                }
                else
                {
                    dataLayer.Parameters.Add("@rowcount", 20); // Max Pages
                }

                dataLayer.Parameters.Add("@ProcSetID", procSetID);

                // The query runs between RevertToSelf and ImpersonateLoggedInUser; the finally
                // block restores the caller if the query throws.
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        sr = dataLayer.ExecuteCommandTextWithPaging(SQLText, dataLayer.Parameters, "Permissions", out totalRows);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    sr = dataLayer.ExecuteCommandTextWithPaging(SQLText, dataLayer.Parameters, "Permissions", out totalRows);
                }

                while (sr.Read())
                {
                    ProcSetPermissions permissions = WorkflowManagementUtils.PopulateProcSetPermissions(sr, false, true);
                    resolvedPermissions.Add(permissions);
                }

                resolvedPermissions.TotalPages = (totalRows);
                return resolvedPermissions;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetProcessUserPermissions3 [string[] names]", 15101, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                }
                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }


        #endregion

        #region Advanced

        public Activities GetProcActivities(int procID)
        {
            try
            {
                using (var dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;

                    dataLayer.Parameters.Add("@ProcID", procID);
                    dataLayer.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);

                    Activities Activities = new Activities();

                    // The zero-token impersonation runs the procedure under the process identity,
                    // and disposal restores the caller; null is used when integrated security is
                    // off.
                    using (_useIntegrated ? System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero) : null)
                    {
                        using (var dataReader = dataLayer.ExecuteSQLCommand("[Server].[mProcActsGet]", dataLayer.Parameters))
                        {
                            while (dataReader.Read())
                            {
                                Activity Activity = WorkflowManagementUtils.PopulateActivity(dataReader);
                                Activities.Add(Activity);
                            }
                        }
                    }

                    return Activities;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetProcActivities [int procID]", 15122, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Same as GetProcActivities for one process instance, through mProcInstActsGet.
        /// </summary>
        public Activities GetProcInstActivities(int procInstID)
        {
            try
            {
                using (var dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;

                    dataLayer.Parameters.Add("@ProcInstID", procInstID);
                    dataLayer.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);

                    Activities Activities = new Activities();

                    using (_useIntegrated ? System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero) : null)
                    {
                        using (var dataReader = dataLayer.ExecuteSQLCommand("[Server].[mProcInstActsGet]", dataLayer.Parameters))
                        {
                            while (dataReader.Read())
                            {
                                Activity Activity = WorkflowManagementUtils.PopulateActivity(dataReader);
                                Activities.Add(Activity);
                            }
                            // Returning inside the using blocks still disposes the reader, the
                            // impersonation context and the data layer before control leaves.
                            return Activities;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetProcInstActivities [int procInstID]", 15123, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Reads the data fields of one activity after an export-rights check, running
        /// mGetActivityDataFields outside the caller's identity when integrated security is on.
        /// </summary>
        public ActivityDataFields GetActivityDataFields(int procID, int actID)
        {
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;

            System.Data.SqlClient.SqlDataReader dataReader = null;

            try
            {
                // Runs before any database work; its exception is logged and rethrown by the catch
                // below.
                ValidateAdminExportRights("GetActivityDataFields");

                ActivityDataFields fields = new ActivityDataFields();

                dataLayer.ConnectionString = _connectionString;

                // Populate Parameters
                dataLayer.Parameters.Add("@ProcID", procID);
                dataLayer.Parameters.Add("@ActID", actID);

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        dataReader = dataLayer.ExecuteSQLCommand("[Server].[mGetActivityDataFields]", dataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    dataReader = dataLayer.ExecuteSQLCommand("[Server].[mGetActivityDataFields]", dataLayer.Parameters);
                }

                while (dataReader.Read())
                {
                    ActivityDataField field = new ActivityDataField();
                    field.ProcID = Convert.ToInt32(dataReader["procID"]);
                    // The direct cast needs ActID to arrive as an int; a null or another numeric
                    // type throws InvalidCastException, unlike the Convert calls around it.
                    field.ActID = (int)dataReader["ActID"];
                    field.Name = dataReader["Name"].ToString();
                    field.Hidden = Convert.ToBoolean(dataReader["Hidden"]);
                    field.Audit = Convert.ToBoolean(dataReader["Audit"]);
                    field.OnDemand = Convert.ToBoolean(dataReader["OnDemand"]);
                    field.Type = Convert.ToInt32(dataReader["Type"]);
                    // The raw column value is kept, so a database null stays DBNull.Value rather
                    // than becoming null.
                    field.InitialValue = dataReader["Value"];
                    field.MetaData = dataReader["MetaData"].ToString();
                    field.GlobalScope = Convert.ToBoolean(dataReader["ActScope"]);
                    field.Category = dataReader[dataReader.GetOrdinal("Category")].ToString();
                    fields.Add(field);
                }
                return fields;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetActivityDataFields [string[] names]", 15124, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Dispose();
                }
                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Like GetActivityDataFields but for XML fields, adding Schema and Xsl text. Each ID is
        /// sent only when above zero, so 0 or a negative value sends no parameter for it at all.
        /// </summary>
        public ActivityXMLFields GetActivityXmlFields(int procID, int actID)
        {
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;
            System.Data.SqlClient.SqlDataReader sr = null;

            try
            {
                ValidateAdminExportRights("GetActivityXmlFields");

                ActivityXMLFields fields = new ActivityXMLFields();

                dataLayer.ConnectionString = _connectionString;
                // Populate Parameters
                if (procID > 0)
                {
                    dataLayer.Parameters.Add("@ProcID", procID);
                }
                if (actID > 0)
                {
                    dataLayer.Parameters.Add("@ActID", actID);
                }

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        sr = dataLayer.ExecuteSQLCommand("[Server].[mGetActivityXmlFields]", dataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    sr = dataLayer.ExecuteSQLCommand("[Server].[mGetActivityXmlFields]", dataLayer.Parameters);
                }

                while (sr.Read())
                {
                    ActivityXMLField field = new ActivityXMLField();
                    field.ProcID = Convert.ToInt32(sr["procID"]);
                    // The direct int cast throws InvalidCastException on a null or differently
                    // typed ActID.
                    field.ActID = (int)sr["ActID"];
                    field.Name = sr["Name"].ToString();
                    field.Hidden = Convert.ToBoolean(sr["Hidden"]);
                    field.Audit = Convert.ToBoolean(sr["Audit"]);
                    field.OnDemand = Convert.ToBoolean(sr["OnDemand"]);
                    // Kept as the raw column object, so a database null stays DBNull.Value.
                    field.InitialValue = sr["Value"];
                    field.MetaData = sr["MetaData"].ToString();
                    field.Schema = sr["Schema"].ToString();
                    field.Xsl = sr["Xsl"].ToString();
                    field.GlobalScope = Convert.ToBoolean(sr["ActScope"]);
                    field.Category = sr["Category"].ToString();
                    fields.Add(field);
                }

                return fields;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetActivityXmlFields [string[] names]", 15125, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                }
                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the security manager context's FindCredentialUID to obtain a WorkflowRunAsIdentifier
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="securityLabel"></param>
        /// <returns></returns>
        public Guid GetWorkflowRunAsIdentifier(string userName, string password, string securityLabel)
        {
            // The credential ID is turned into text and parsed back, so a FindCredentialUID result
            // whose text is not a GUID throws FormatException.
            Guid returnValue = new System.Guid(
            _serverMarshaller.GetSecurityManagerContext().FindCredentialUID(userName, securityLabel, password).ToString());

            return returnValue;
        }

        /// <summary>
        /// Deletes a RunAs User
        /// </summary>
        /// <param name="objectGuid"></param>
        /// <param name="procID"></param>
        /// <returns></returns>
        public bool DeleteRunAsUser(Guid objectGuid, int procID)
        {
            // An empty GUID returns false with no rights check and no message. Otherwise, process
            // admin rights are checked before the delete request is sent.
            if (!objectGuid.Equals(Guid.Empty))
            {
                ValidateProcAdminRights(procID);

                // arx is shared instance state, not a local; the fields are appended in sequence
                // (version marker, command name, object GUID, process ID), so their order is part
                // of the message.
                arx = new ArchiveX();
                arx.AddVersion(17);
                arx.AddString("DeleteRunAsEntry");
                arx.AddGuid(objectGuid);
                arx.AddInt32(procID);

                // The result is whatever SendArchiveX reports for the management message.
                return SendArchiveX(arx, MessageType.Management);
            }
            return false;
        }

        /// <summary>
        /// Sets the RunAs User
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="securityLabel"></param>
        /// <param name="objectGuid"></param>
        /// <param name="procID"></param>
        /// <returns></returns>
        public bool SetRunAsUser(string userName, string password, string securityLabel, Guid objectGuid, int procID)
        {
            // The credential is looked up before the rights check; an empty credential ID returns
            // false with no rights check and no message.
            Guid wfrunasIdentifier = new System.Guid(
            _serverMarshaller.GetSecurityManagerContext().FindCredentialUID(userName, securityLabel, password).ToString());

            if (!wfrunasIdentifier.Equals(Guid.Empty))
            {
                ValidateProcAdminRights(procID);

                arx = new ArchiveX();
                arx.AddVersion(17);
                // Same layout as the delete message, with the credential GUID appended after the
                // object GUID.
                arx.AddString("CreateRunAsEntry");
                arx.AddGuid(objectGuid);
                arx.AddGuid(wfrunasIdentifier);
                arx.AddInt32(procID);

                return SendArchiveX(arx, MessageType.Management);
            }
            return false;
        }

        public Events GetProcessEvents(int procID)
        {
            try
            {
                using (var dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;

                    dataLayer.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);
                    if (procID > 0)
                    {
                        dataLayer.Parameters.Add("@ProcID", procID);
                    }

                    Events Events = new Events();

                    using (_useIntegrated ? System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero) : null)
                    {
                        using (var dataReader = dataLayer.ExecuteSQLCommand("[Server].[mProcEventsGet]", dataLayer.Parameters))
                        {
                            while (dataReader.Read())
                            {
                                Event Event = new Event();
                                Event.ID = Convert.ToInt32(dataReader["ID"]);
                                Event.ActID = Convert.ToInt32(dataReader["ActID"]);
                                Event.ProcID = Convert.ToInt32(dataReader["ProcID"]);
                                Event.Name = dataReader["Name"].ToString(); //Event Name; "Event" already exists!
                                Event.Description = dataReader["Descr"].ToString();
                                Event.MetaData = dataReader["MetaData"].ToString();
                                Event.Priority = Convert.ToInt32(dataReader["Priority"]);
                                Event.ExpectedDuration = Convert.ToInt32(dataReader["ExpectedDuration"]);
                                Event.Pos = Convert.ToInt32(dataReader["Pos"]);
                                // Enum.Parse accepts a member name or a numeric string, including
                                // numbers with no defined member; any other text throws
                                // ArgumentException.
                                Event.EventType = (EventTypes)Enum.Parse(typeof(EventTypes), dataReader["Type"].ToString());
                                Event.UseTrans = Convert.ToBoolean(dataReader["UseTran"]);
                                // Direct Guid casts need non-null uniqueidentifier columns; DBNull
                                // throws InvalidCastException.
                                Event.Code = (Guid)dataReader["Code"];
                                Event.Excep = (Guid)dataReader["Excep"];
                                // GetCredentialUser is called once per event row, with that row's
                                // credential GUID.
                                Event.CredentialUser = this.GetCredentialUser((Guid)dataReader["CredentialGuid"]);
                                Events.Add(Event);
                            }
                        }
                    }

                    return Events;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetProcessEvents [int procID]", 15125, new string[] { ex.Message });
                throw;
            }
        }

        #endregion
    }
}
#pragma warning restore
