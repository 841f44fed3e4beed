/*
 * Runs the admin operations of a workflow host server. It reads and merges process permissions for
 * users and groups, searches users and groups through a role manager, reads, repairs, retries and
 * deletes process errors, and manages destination queues, which it calls roles. Most database
 * methods share one order of steps: check rights, build a data layer from the shared
 * _connectionString and _workflowTimeout, bind parameters, run the stored procedure under the
 * service identity when _useIntegrated is set, restore the caller's identity, then map the rows.
 * The identity switch is written in two ways: RevertToSelf followed by ImpersonateLoggedInUser, or
 * WindowsIdentity.Impersonate(IntPtr.Zero) followed by disposing the returned context. The repair
 * and refresh commands that are not database calls are built into the shared arx field and sent
 * with SendArchiveX, or marshalled through _serverMarshaller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Workflow.Runtime.Management
{
    #region Using Directives

    #region Using SourceCode

    using SourceCode.Data.ADODB;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Logging;
    using SourceCode.Logging.Tracing;
    using SourceCode.Security.UserRoleManager.Client;
    using SourceCode.Workflow.Client;
    using SourceCode.Workflow.Management;

    #endregion

    #region Using .NET Framework

    using System;
    using System.Collections.Generic;
    using System.Security.Principal;
    using Resources = SourceCode.Workflow.Runtime.Management.Properties.Resources;
    using TraceEventType = System.Diagnostics.TraceEventType;
    using User = SourceCode.Workflow.Management.User;

    #endregion

    #endregion

    public partial class WorkflowManagementHostServer : SourceCode.Hosting.Server.Interfaces.IHostableServer
    {
        #region Public methods

        /// <summary>
        /// We need to find which processes, the user has access to.
        /// Start, View, ViewPart.
        /// </summary>
        /// <param name="userName">Windows username or group name</param>
        public Permissions GetUserPermissions(string userName, bool resolveGroups)
        {
            // The data layer is created outside the try so the finally block can dispose it on
            // every path. The server's timeout is copied onto it before any command runs.
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;

            // The reader starts as null so the finally block disposes it only if a command
            // actually returned one.
            SqlDataReader reader = null;
            try
            {
                // Server-wide admin rights are checked before any database work. A denial throws,
                // and the catch block logs it and rethrows it like any other failure.
                ValidateAdminRights();

                // A name without a label separator gets the default security label in front, so
                // "jdoe" becomes "<defaultLabel>:jdoe". This is the form the permission rows are
                // keyed by.
                if (!userName.Contains(":"))
                {
                    userName = _securityManager.GetDefaultSecurityLabel() + ":" + userName;
                }

                // Direct rows and all merged group rights go into this one collection, which is
                // the method's result.
                Permissions permissions = new Permissions();

                dataLayer.ConnectionString = _connectionString;
                // Only the bound parameter goes through FormatName. The unformatted, labelled
                // userName is what the later lookups and the new merged entries use.
                dataLayer.Parameters.Add("@Username", FormatName(userName));
                if (_useIntegrated)
                {
                    // With integrated security the query must run under the service's own
                    // identity, not the impersonated caller. The caller is impersonated again
                    // right after the reader is opened.
                    RevertToSelf();
                    try
                    {
                        reader = dataLayer.ExecuteSQLCommand("[Server].[mProcPermissionsUserGet]", dataLayer.Parameters);
                    }
                    finally
                    {
                        // This sits in a finally block so the caller's identity is restored even
                        // when the command throws. The catch block below then runs as the caller.
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = dataLayer.ExecuteSQLCommand("[Server].[mProcPermissionsUserGet]", dataLayer.Parameters);
                }

                // Each row becomes one ProcSetPermissions entry. With no rows the collection
                // starts empty, and only group rights can fill it.
                while (reader.Read())
                {
                    // The two flags differ from method to method in this class. They are
                    // true/false here, for a name-keyed user query, and true/true in
                    // GetGroupPermissions, for a name-keyed group query.
                    ProcSetPermissions procSetPermissions = WorkflowManagementUtils.PopulateProcSetPermissions(reader, true, false);
                    permissions.Add(procSetPermissions);
                }

                // When resolveGroups is false, the result holds only the rows stored directly for
                // this user.
                if (resolveGroups)
                {
                    // Rights a user holds through groups are merged into the direct rights.
                    // "Everyone" is added so that rights granted to all users count as well.
                    List<string> resolvedGroups = ResolveGroup(userName, true);
                    // If the resolved list already holds this name, its rows are merged a second
                    // time. The result is the same because every right is ORed.
                    resolvedGroups.Add("Everyone");

                    foreach (string group in resolvedGroups)
                    {
                        // This calls the public method below, so each group repeats the admin
                        // check and opens its own data layer and query.
                        Permissions gpList = GetGroupPermissions(group);

                        foreach (ProcSetPermissions gps in gpList)
                        {
                            // Group rows that grant nothing are skipped, so they never overwrite
                            // or add an entry.
                            if (gps.Admin == true || gps.Start == true || gps.View == true || gps.ViewPart == true || gps.ServerEvent == true)
                            {
                                // Lookup is by the resolved user name and process set. The
                                // matching entry is always removed before a merged one is added,
                                // so each process set keeps at most one entry for this user.
                                ProcSetPermissions existingPermission = permissions[userName, gps.ProcSetID];
                                // A null lookup means the user has no entry yet for this process
                                // set, either direct or merged from an earlier group.
                                if (existingPermission != null)
                                {
                                    // The existing entry may be a direct row or one merged from an
                                    // earlier group. Either way it is tested for any granted right
                                    // before it is combined.
                                    if (existingPermission.Admin == true || existingPermission.Start == true || existingPermission.View == true || existingPermission.ViewPart == true || existingPermission.ServerEvent == true)
                                    {
                                        // The old entry is removed first and replaced by a new
                                        // merged object, rather than changed in place.
                                        permissions.Remove(existingPermission);
                                        // At least one of them had permision.
                                        ProcSetPermissions procSetPermissions = new ProcSetPermissions();
                                        // Each right is the OR of the direct and group rights. For
                                        // example, direct Start=true with group View=true gives
                                        // Start=true and View=true.
                                        procSetPermissions.Admin = (gps.Admin == false && existingPermission.Admin == false) ? false : true;
                                        procSetPermissions.Start = (gps.Start == false && existingPermission.Start == false) ? false : true;
                                        procSetPermissions.View = (gps.View == false && existingPermission.View == false) ? false : true;
                                        procSetPermissions.ViewPart = (gps.ViewPart == false && existingPermission.ViewPart == false) ? false : true;
                                        procSetPermissions.ServerEvent = (gps.ServerEvent == false && existingPermission.ServerEvent == false) ? false : true;

                                        // The merged entry takes the user's name, but its
                                        // ProcessFullName, ProcessName and ProcSetID come from the
                                        // group row.
                                        procSetPermissions.UserName = userName;
                                        procSetPermissions.ProcessFullName = gps.ProcessFullName;
                                        procSetPermissions.ProcessName = gps.ProcessName;
                                        procSetPermissions.ProcSetID = gps.ProcSetID;

                                        // Example: no direct row, group A grants View, then group
                                        // B grants Start on the same process set. A creates an
                                        // entry with View, and B finds that entry and replaces it
                                        // with View and Start.
                                        permissions.Add(procSetPermissions);
                                    }
                                    else
                                    {
                                        // None of them had permission.
                                        permissions.Remove(existingPermission);

                                        // The existing entry granted nothing, so the group's
                                        // rights replace it outright.
                                        ProcSetPermissions procSetPermissions = new ProcSetPermissions();
                                        // Because the old entry granted nothing, copying the
                                        // group's flags gives the same result as ORing them.
                                        procSetPermissions.Admin = gps.Admin;
                                        procSetPermissions.Start = gps.Start;
                                        procSetPermissions.View = gps.View;
                                        procSetPermissions.ViewPart = gps.ViewPart;
                                        procSetPermissions.ServerEvent = gps.ServerEvent;
                                        procSetPermissions.UserName = userName;
                                        procSetPermissions.ProcessFullName = gps.ProcessFullName;
                                        procSetPermissions.ProcessName = gps.ProcessName;
                                        procSetPermissions.ProcSetID = gps.ProcSetID;

                                        permissions.Add(procSetPermissions);
                                    }
                                }
                                else
                                {
                                    // No direct entry exists, so the group's rights become the
                                    // user's entry under the user's name, not the group's.
                                    ProcSetPermissions procSetPermissions = new ProcSetPermissions();
                                    // Rows are keyed by userName, so later groups for the same
                                    // process set find this entry and merge into it.
                                    procSetPermissions.Admin = gps.Admin;
                                    procSetPermissions.Start = gps.Start;
                                    procSetPermissions.View = gps.View;
                                    procSetPermissions.ViewPart = gps.ViewPart;
                                    procSetPermissions.ServerEvent = gps.ServerEvent;
                                    procSetPermissions.UserName = userName;
                                    procSetPermissions.ProcessFullName = gps.ProcessFullName;
                                    procSetPermissions.ProcessName = gps.ProcessName;
                                    procSetPermissions.ProcSetID = gps.ProcSetID;

                                    permissions.Add(procSetPermissions);
                                }
                            }
                        }
                    }
                }

                // Each process set that has any right appears once. Direct rows that grant nothing
                // and have no matching group row stay in the result unchanged.
                return permissions;
            }
            catch (Exception ex)
            {
                // The message of every failure, including a rights denial or a null userName
                // reaching Contains, is logged at Error level before it is rethrown.
                logMessage(GetType().ToString(), "GetUserPermissions [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    // The reader is disposed before the data layer it was read from.
                    reader.Dispose();
                }

                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Lists every user row stored for one process set. This is the reverse of the name-keyed
        /// query above, and it does no group resolution or merging.
        /// </summary>
        public Permissions GetProcessUserPermissions(int procSetID)
        {
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;

            SqlDataReader reader = null;
            try
            {
                ValidateAdminRights();

                Permissions permissions = new Permissions();

                dataLayer.ConnectionString = _connectionString;
                dataLayer.Parameters.Add("@ProcSetID", procSetID);
                if (_useIntegrated)
                {
                    // Same identity switch as in GetUserPermissions. The caller is re-impersonated
                    // in the inner finally block before any row is read.
                    RevertToSelf();
                    try
                    {
                        reader = dataLayer.ExecuteSQLCommand("[Server].[mUserPermissionsProcSetGet]", dataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = dataLayer.ExecuteSQLCommand("[Server].[mUserPermissionsProcSetGet]", dataLayer.Parameters);
                }

                while (reader.Read())
                {
                    // Both flags are false for this query by process set ID, as opposed to the
                    // name-keyed queries.
                    ProcSetPermissions procSetPermissions = WorkflowManagementUtils.PopulateProcSetPermissions(reader, false, false);
                    permissions.Add(procSetPermissions);
                }

                return permissions;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetProcessUserPermissions [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }

                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Lists the group rows stored for one process set. It follows the same path as
        /// GetProcessUserPermissions but calls a different procedure and uses a different second
        /// flag.
        /// </summary>
        public Permissions GetProcessGroupPermissions(int procSetID)
        {
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;

            SqlDataReader reader = null;
            try
            {
                ValidateAdminRights();

                Permissions permissions = new Permissions();

                dataLayer.ConnectionString = _connectionString;
                dataLayer.Parameters.Add("@ProcSetID", procSetID);
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        reader = dataLayer.ExecuteSQLCommand("[Server].[mGroupPermissionsProcSetGet]", dataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = dataLayer.ExecuteSQLCommand("[Server].[mGroupPermissionsProcSetGet]", dataLayer.Parameters);
                }

                while (reader.Read())
                {
                    // The second flag is true here and in GetGroupPermissions, the two group
                    // queries.
                    ProcSetPermissions procSetPermissions = WorkflowManagementUtils.PopulateProcSetPermissions(reader, false, true);
                    permissions.Add(procSetPermissions);
                }

                return permissions;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetProcessGroupPermissions [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }

                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the rows stored for one group name. The name is bound as given, with no label
        /// prefix and no FormatName, unlike the user lookup.
        /// </summary>
        public Permissions GetGroupPermissions(string groupName)
        {
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;

            SqlDataReader reader = null;
            try
            {
                ValidateAdminRights();

                Permissions permissions = new Permissions();

                dataLayer.ConnectionString = _connectionString;
                // GetUserPermissions passes each name from ResolveGroup, and the literal
                // "Everyone", straight into this parameter.
                dataLayer.Parameters.Add("@GroupName", groupName);
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        reader = dataLayer.ExecuteSQLCommand("[Server].[mProcPermissionsGroupGet]", dataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = dataLayer.ExecuteSQLCommand("[Server].[mProcPermissionsGroupGet]", dataLayer.Parameters);
                }

                while (reader.Read())
                {
                    // Both flags are true for this group query by name.
                    ProcSetPermissions procSetPermissions = WorkflowManagementUtils.PopulateProcSetPermissions(reader, true, true);
                    permissions.Add(procSetPermissions);
                }

                return permissions;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetGroupPermissions [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }

                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the name of an enum member as a string once the caller passes the admin check.
        /// </summary>
        public string GetUserManagerType()
        {
            try
            {
                // A rights denial is the only path into the catch block, which rethrows it without
                // logging.
                ValidateAdminRights();

                // This always reports ActiveDirectory, whatever the configured user managers are.
                return Enum.GetName(typeof(UserManagerType), UserManagerType.ActiveDirectory);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Searches users under one security label through the role manager and maps each match to
        /// a User with its name, description and email.
        /// </summary>
        public Users GetUsers(string userName, string securityLabel, string email, string description)
        {
            UserRoleManagerServer urs = null;

            try
            {
                // Admin rights are checked against the active session's owner, taken from its
                // primary credential.
                IHostSession hs = _sessionManager.GetActiveSession(_sessionID);
                // The owner is read from the active session, not from CurrentSessionOwner as the
                // error methods do.
                string sessionOwner = hs.Owner.PrimaryCredential.FullyQualifiedName.FQN;
                // Unlike the parameterless check used by the database methods, this passes the
                // session owner explicitly.
                ValidateAdminRights(sessionOwner);

                // The collection stays empty when the search finds nothing.
                Users users = new Users();

                // Pass-through state decides how the role manager connects.
                urs = GetUserRoleManagerServer(hs.IsPassThroughActive);

                // This holds one entry per property the label supports, keyed by property name. It
                // is the search filter handed to FindUsers.
                Dictionary<string, object> properties = new Dictionary<string, object>();

                // Empty filter values become null, so that property is not used as a search
                // constraint.
                userName = String.IsNullOrEmpty(userName) ? null : userName;
                // Directory lookups run under the service identity. The finally block
                // re-impersonates the caller on every path, including errors.
                RevertToSelf();
                // A label passed with its separator is stripped to the bare label, and an empty
                // label falls back to the default.
                securityLabel = String.IsNullOrEmpty(securityLabel) ? _securityManager.GetDefaultSecurityLabel() : securityLabel.Replace(Resources.sep, "");
                // Email and description are nulled only after RevertToSelf, but they are plain
                // string changes, so the identity has no effect on them.
                email = String.IsNullOrEmpty(email) ? null : email;
                description = String.IsNullOrEmpty(description) ? null : description;

                // Every property the label supports must be present in the search set. Properties
                // that are not searched on are passed as null.
                foreach (KeyValuePair<string, string> kvp in urs.QueryUserProperties(securityLabel))
                {
                    if (kvp.Key == Resources.propName)
                    {
                        // Only the name, email and description properties can carry a filter
                        // value. All other supported properties stay null.
                        properties.Add(kvp.Key, userName);
                    }
                    else if (kvp.Key == Resources.propEmail)
                    {
                        properties.Add(kvp.Key, email);
                    }
                    else if (kvp.Key == Resources.propDescription)
                    {
                        properties.Add(kvp.Key, description);
                    }
                    else
                    {
                        // Properties that are not searched on are still added, so the filter lists
                        // every key the label reports. Dictionary.Add throws if a key repeats.
                        properties.Add(kvp.Key, null);
                    }
                }

                // The first argument is passed as null, and the search runs under the service
                // identity set earlier.
                IUserCollection uc = urs.FindUsers(null, properties, securityLabel);

                foreach (IUser u in uc)
                {
                    User user = new User();
                    // The user's name comes from UserID, not from the searched name property.
                    user.Name = u.UserID;
                    // Description and Email are read as properties of every returned user.
                    user.Description = u.Properties["Description"].ToString();
                    user.EmailAddress = u.Properties["Email"].ToString();

                    users.Add(user);
                }

                return users;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetUsers [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                // The caller's identity is restored first, so closing the role manager connection
                // runs as the caller.
                ImpersonateLoggedInUser();

                if (urs != null)
                {
                    // The connection is closed and then disposed, and the local is cleared. This
                    // runs only when the role manager was obtained.
                    urs.Connection.Close();
                    urs.Connection.Dispose();
                    urs = null;
                }
            }
        }

        /// <summary>
        /// Same flow as GetUsers, but for groups and with no email filter. The result is a Groups
        /// collection of names and descriptions.
        /// </summary>
        public Groups GetGroups(string groupName, string securityLabel, string description)
        {
            UserRoleManagerServer urs = null;
            try
            {
                IHostSession hs = _sessionManager.GetActiveSession(_sessionID);
                string sessionOwner = hs.Owner.PrimaryCredential.FullyQualifiedName.FQN;
                ValidateAdminRights(sessionOwner);

                Groups groups = new Groups();

                // As in GetUsers, the session's pass-through state decides how the role manager is
                // obtained.
                urs = GetUserRoleManagerServer(hs.IsPassThroughActive);

                Dictionary<string, object> properties = new Dictionary<string, object>();

                groupName = String.IsNullOrEmpty(groupName) ? null : groupName;
                description = String.IsNullOrEmpty(description) ? null : description;

                RevertToSelf();
                // Same label handling as GetUsers: an empty label falls back to the default,
                // otherwise the separator is removed.
                securityLabel = String.IsNullOrEmpty(securityLabel) ? _securityManager.GetDefaultSecurityLabel() : securityLabel.Replace(Resources.sep, "");

                // Every group property of the label is listed. Only Name and Description carry
                // filter values.
                foreach (KeyValuePair<string, string> kvp in urs.QueryGroupProperties(securityLabel))
                {
                    if (kvp.Key == Resources.propName)
                    {
                        properties.Add(kvp.Key, groupName);
                    }
                    else if (kvp.Key == Resources.propDescription)
                    {
                        properties.Add(kvp.Key, description);
                    }
                    else
                    {
                        properties.Add(kvp.Key, null);
                    }
                }

                // The search runs under the service identity. The finally block restores the
                // caller whatever the outcome.
                IGroupCollection gc = urs.FindGroups(null, properties, securityLabel);

                // No group collection means an empty result.
                if (gc != null)
                {
                    foreach (IGroup g in gc)
                    {
                        Group group = new Group();
                        // The group's name comes from GroupID, and its description from the
                        // returned properties.
                        group.Name = g.GroupID;
                        group.Description = g.Properties["Description"].ToString();
                        groups.Add(group);
                    }
                }

                return groups;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetGroups [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                // As in GetUsers, identity is restored before the role manager connection is
                // closed and disposed.
                ImpersonateLoggedInUser();

                if (urs != null)
                {
                    urs.Connection.Close();
                    urs.Connection.Dispose();
                    urs = null;
                }
            }
        }

        /// <summary>
        /// Reads the destination details recorded for one IPC error: target server, port,
        /// connection string and process.
        /// </summary>
        public IPCErrorDetails GetIPCErrorDetails(int id)
        {
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;

            SqlDataReader reader = null;
            try
            {
                ValidateAdminRights();

                IPCErrorDetails retval = new IPCErrorDetails();

                dataLayer.ConnectionString = _connectionString;
                // The error is looked up only by its ID. No process instance or process set is
                // passed.
                dataLayer.Parameters.Add("@ID", id);
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        reader = dataLayer.ExecuteSQLCommand("[Server].[mIPCErrorGet]", dataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = dataLayer.ExecuteSQLCommand("[Server].[mIPCErrorGet]", dataLayer.Parameters);
                }

                // Only the first row is used. With no row, an IPCErrorDetails object with unset
                // fields is returned rather than null.
                if (reader.Read())
                {
                    // The Dst columns describe where the failed call was going. Convert.ToInt32
                    // throws if ID or DstPort is null in the row.
                    retval.ID = Convert.ToInt32(reader["ID"]);
                    retval.Server = reader["DstServer"].ToString();
                    retval.Port = Convert.ToInt32(reader["DstPort"]);
                    retval.ConnectionString = reader["DstConStr"].ToString();
                    retval.Process = reader["DstProc"].ToString();
                }

                return retval;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetIPCErrorDetails [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }

                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the source server and port recorded for one IPC return error. Callers must handle
        /// a null result when the ID matches nothing.
        /// </summary>
        public IPCReturnErrorDetails GetIPCReturnErrorDetails(int id)
        {
            WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer();
            dataLayer._workflowTimeout = _workflowTimeout;

            SqlDataReader reader = null;
            try
            {
                ValidateAdminRights();

                IPCReturnErrorDetails retval = null;

                dataLayer.ConnectionString = _connectionString;
                dataLayer.Parameters.Add("@ID", id);
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        reader = dataLayer.ExecuteSQLCommand("[Server].[mIPCReturnErrorGet]", dataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = dataLayer.ExecuteSQLCommand("[Server].[mIPCReturnErrorGet]", dataLayer.Parameters);
                }

                // When several rows come back, the last one wins. With no rows the result is null.
                while (reader.Read())
                {
                    retval = new IPCReturnErrorDetails();
                    // The returned ID is the destination process instance ID from the row, not the
                    // error ID that was passed in.
                    retval.ID = Convert.ToInt32(reader["DstProcInstID"]);
                    retval.Server = reader["SrcServer"].ToString();
                    retval.Port = Convert.ToInt32(reader["SrcPort"]);
                }

                return retval;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetIPCReturnErrorDetails [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }

                if (dataLayer != null)
                {
                    dataLayer.Dispose();
                }
            }
        }


        #region Repair and Retry

        /// <summary>
        /// Sets a failed process instance back to Running through a stored procedure after a
        /// server-wide admin check. It returns the procedure call's bool result.
        /// </summary>
        public bool RepairError(int errorID, string codeText, int procInstID, string user)
        {
            WorkflowManagementDataLayer wmDataLayer = new WorkflowManagementDataLayer();
            wmDataLayer._workflowTimeout = _workflowTimeout;
            try
            {
                ValidateAdminRights();

                wmDataLayer.ConnectionString = _connectionString;
                wmDataLayer.Parameters.Add("@ProcInstID", procInstID);
                // The error row and its process instance are both identified, so the procedure can
                // act on the specific error.
                wmDataLayer.Parameters.Add("@ID", errorID);
                // The instance is set back to Running. ServerID 0 is passed as a fixed value.
                wmDataLayer.Parameters.Add("@ProcStatus", ProcInstStatus.Running);
                wmDataLayer.Parameters.Add("@ServerID", 0);

                bool result = false;
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        // The overload with a third argument of true returns a bool, and that bool
                        // becomes the method's result.
                        result = wmDataLayer.ExecuteSQLCommand("[Server].[kRepairError]", wmDataLayer.Parameters, true);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    result = wmDataLayer.ExecuteSQLCommand("[Server].[kRepairError]", wmDataLayer.Parameters, true);
                }

                return result;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "RepairError [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                // The message is logged and the exception rethrown. Disposal still runs in the
                // finally block.
                throw ex;
            }
            finally
            {
                if (wmDataLayer != null)
                {
                    wmDataLayer.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends a repair command for an IPC error with new destination details, instead of writing
        /// to the database.
        /// </summary>
        public bool RepairIPCError(int errorID, string server, int port, string connString, string process)
        {
            try
            {
                // The owner is read from CurrentSessionOwner and used both for the rights lookup
                // and in the denial message.
                string sessionOwner = _sessionManager.CurrentSessionOwner.FQN;
                // Admin is required on the process set tied to this error, not server-wide.
                ProcSetPermissions permissions = GetUserErrorProcPermissions(sessionOwner, errorID);
                if (permissions.Admin == false)
                {
                    // The denial is thrown inside the try, so it is also logged before the catch
                    // rethrows it.
                    throw new Exception(String.Format(Resources.ex_InvalidAdminRights, sessionOwner));
                }

                // arx is an instance field, not a local. Each call replaces it with a fresh
                // ArchiveX before filling it.
                arx = new ArchiveX();
                // The receiver reads fields in this exact order: version 16, command name, then
                // the arguments. Adding, removing or reordering fields breaks the message.
                arx.AddVersion(16);
                arx.AddString("RepairIPCError");
                arx.AddInt32(errorID);
                arx.AddString(server);
                arx.AddInt32(port);
                arx.AddString(connString);
                arx.AddString(process);

                // SendArchiveX's bool result is returned as the outcome of the repair.
                return SendArchiveX(arx, MessageType.SmartPropertyUpdate);
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "RepairIPCError [int errorID, string server, int port, string connString, string process]", (int)TraceEventType.Error, new string[] { ex.Message });
                // A bare throw rethrows the original exception object with its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Records a new source server and port for an IPC return error directly in the database,
        /// after the same per-error admin check as RepairIPCError.
        /// </summary>
        public bool RepairIPCReturnError(int errorID, string server, int port)
        {
            try
            {
                string sessionOwner = _sessionManager.CurrentSessionOwner.FQN;
                ProcSetPermissions permissions = GetUserErrorProcPermissions(sessionOwner, errorID);
                if (permissions.Admin == false)
                {
                    throw new Exception(String.Format(Resources.ex_InvalidAdminRights, sessionOwner));
                }

                // The using block disposes the data layer on every path, so no finally block is
                // needed for it.
                using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;
                    dataLayer.Parameters.Add("@ID", errorID);
                    dataLayer.Parameters.Add("@SrcServer", server);
                    dataLayer.Parameters.Add("@SrcPort", port);
                    // Local server time is recorded, not UTC.
                    dataLayer.Parameters.Add("@Date", DateTime.Now);

                    bool result = false;
                    // Impersonating a zero token runs as the process identity for the database
                    // call. Disposing the context in the finally block restores the caller's
                    // identity even when the call throws.
                    WindowsImpersonationContext context = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null;
                    try
                    {
                        // The call runs while the zero-token context is active, or as the current
                        // identity when _useIntegrated is false.
                        result = dataLayer.ExecuteSQLCommand("[Server].[kIPCReturnErrorRepair]", dataLayer.Parameters, true);
                    }
                    finally
                    {
                        if (context != null)
                        {
                            context.Dispose();
                        }
                    }
                    // The caller's identity is already restored when this result is returned, and
                    // the data layer is disposed right after.
                    return result;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "RepairIPCReturnError [int errorID, string server, int port]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// This overload retries an error against a given process version, newProcId. It requires
        /// server-wide admin rights instead of rights on the instance.
        /// </summary>
        public bool RetryError(int procInstID, int errorId, int newProcId, string userName)
        {
            try
            {
                ValidateAdminRights();

                // The four arguments are positional. The marshalled method receives them in this
                // order: instance, error, new process ID, user.
                object[] args = new object[4];
                args[0] = procInstID;
                args[1] = errorId;
                args[2] = newProcId;
                // When no user is given, the retry is recorded against the session's primary
                // credential.
                args[3] = !String.IsNullOrEmpty(userName) ? userName : _securityManager.GetSessionPrimaryCredentials(_sessionID).FullyQualifiedName.FQN;

                // The marshalled call runs under the service identity. The caller is impersonated
                // again afterwards.
                RevertToSelf();
                try
                {
                    // The call goes to a named singleton on the server, together with the session
                    // ID. Its own return value is not used.
                    _serverMarshaller.SingletonMarshal("K2Server", "RetryErrorSpecificVersion", args, _sessionID);
                }
                finally
                {
                    ImpersonateLoggedInUser();
                }

                // True is returned whenever the marshalled call does not throw. Failures surface
                // as exceptions, never as false.
                return true;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "RetryError [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw ex;
            }
        }

        /// <summary>
        /// This overload retries on the current process version. It requires admin rights on the
        /// instance's process set rather than server-wide.
        /// </summary>
        public bool RetryError(int procInstID, int errorID, string userName)
        {
            try
            {
                string sessionOwner = _sessionManager.CurrentSessionOwner.FQN;
                // Rights are looked up from the process instance, with the instance ID passed
                // first here and in DeleteError.
                ProcSetPermissions permissions = GetUserProcInstPermissions(procInstID, sessionOwner);
                if (permissions.Admin == false)
                {
                    throw new Exception(String.Format(Resources.ex_InvalidAdminRights, sessionOwner));
                }

                // Three positional arguments: instance, error, user. This matches the shorter
                // target method name used below.
                object[] args = new object[3];
                args[0] = procInstID;
                args[1] = errorID;
                // When no user is given, the session owner is used.
                args[2] = !String.IsNullOrEmpty(userName) ? userName : sessionOwner;

                // As weird as this looks, this is correct, as the retry call need to be launched under the local context, not the impersonated one.
                WindowsImpersonationContext context = WindowsIdentity.Impersonate(IntPtr.Zero);
                // Unlike the database calls, this identity switch happens whether or not
                // _useIntegrated is set.
                try
                {
                    _serverMarshaller.SingletonMarshal("K2Server", "RetryError", args, _sessionID);
                }
                finally
                {
                    if (context != null)
                    {
                        context.Dispose();
                    }
                }

                // As in the other overload, success is the absence of an exception.
                return true;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "RetryError [int procInstID, int errorID, string userName]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw;
            }
        }


        /// <summary>
        /// Deletes one error row of a process instance. The caller needs admin rights on that
        /// instance's process set.
        /// </summary>
        public bool DeleteError(int procinstid, int errorid)
        {
            // The rights check sits outside the try, so a denial is thrown without being logged.
            string sessionOwner = _sessionManager.CurrentSessionOwner.FQN;
            // Admin rights are checked on the process set owning this instance, not server-wide.
            ProcSetPermissions permissions = GetUserProcInstPermissions(procinstid, sessionOwner);
            if (permissions.Admin == false)
            {
                throw new Exception(String.Format(Resources.ex_InvalidAdminRights, sessionOwner));
            }

            try
            {
                // The using block disposes the data layer whether the procedure succeeds or
                // throws.
                using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;
                    dataLayer.Parameters.Add("@ProcInstID", procinstid);
                    // The instance ID and error ID are both passed to the procedure.
                    dataLayer.Parameters.Add("@ErrorID", errorid);

                    bool result = false;
                    WindowsImpersonationContext context = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null;
                    try
                    {
                        // The procedure's bool result is returned once the caller's identity is
                        // restored.
                        result = dataLayer.ExecuteSQLCommand("[Server].[mErrorDelete]", dataLayer.Parameters, true);
                    }
                    finally
                    {
                        if (context != null)
                        {
                            context.Dispose();
                        }
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "DeleteError [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                // Only failures from the database step are logged. Rights denials leave the method
                // before the try.
                throw;
            }
        }

        #endregion

        #region DestQueues Management

        /// <summary>
        /// Gets all the destination queues configured.
        /// </summary>
        public Roles GetRoles(string root)
        {
            try
            {
                // This constructor takes the connection string directly, unlike the others, which
                // set ConnectionString afterwards.
                using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer(_connectionString))
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    // Queues are requested for the current session owner.
                    dataLayer.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);
                    Roles roles = new Roles();

                    WindowsImpersonationContext context = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null;
                    try
                    {
                        // The reader is disposed at the end of its using block, before the finally
                        // block restores the caller's identity.
                        using (SqlDataReader reader = dataLayer.ExecuteSQLCommand("[Server].[mDestQueuesGet]", dataLayer.Parameters))
                        {
                            while (reader.Read())
                            {
                                // An empty root returns every queue. Otherwise only queues whose
                                // Root matches, ignoring case, are returned.
                                if (string.IsNullOrEmpty(root) || string.Equals(root.ToUpper(), reader["Root"].ToString().ToUpper(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Role role = new Role();
                                    // Convert.ToInt32 throws if ID or Interval is null in a row,
                                    // and one bad row ends the whole call.
                                    role.ID = Convert.ToInt32(reader["ID"]);
                                    role.Name = reader["Name"].ToString();
                                    role.Root = reader["Root"].ToString();
                                    role.Data = reader["Data"].ToString();
                                    role.Interval = Convert.ToInt32(reader["Interval"]);
                                    // Dynamic is parsed from its text form, so only "True" or
                                    // "False" in any case is accepted. Any other value throws
                                    // FormatException.
                                    role.Dynamic = Boolean.Parse(reader["Dynamic"].ToString());

                                    roles.Add(role);
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (context != null)
                        {
                            context.Dispose();
                        }
                    }
                    // When no row matches root, an empty Roles collection is returned.
                    return roles;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetRoles [string root]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Creates one destination queue from the given Role after a server-wide admin check.
        /// </summary>
        public bool CreateRole(Role role)
        {
            try
            {
                ValidateAdminRights();

                using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;

                    // The data layer is passed in already configured. CreateRoleInternal binds the
                    // parameters and runs the procedure.
                    return CreateRoleInternal(role, dataLayer);
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "CreateRole [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Creates several queues on one shared data layer after a single server-wide admin check.
        /// </summary>
        public bool CreateRoles(Roles roles)
        {
            try
            {
                ValidateAdminRights();

                using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;

                    bool result = true;
                    // A failing role that returns false does not stop the loop. A role that throws
                    // ends it, leaving earlier roles already created.
                    foreach (Role role in roles)
                    {
                        // Every role is attempted even after one fails. The result is true only if
                        // all succeed, and true for an empty collection.
                        result &= CreateRoleInternal(role, dataLayer);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "CreateRoles [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Creates queues for one process set. The caller needs admin rights on that set instead of
        /// server-wide rights.
        /// </summary>
        public bool CreateRolesForProcess(Roles roles, int procSetId)
        {
            // A null collection is rejected before any rights check. An empty one returns true.
            if (roles == null)
            {
                // This is thrown before the try, so it is not logged.
                throw new ArgumentException("Argument cannot be null or empty", "roles");
            }

            try
            {
                // Rights are checked on the given process set instead of requiring server-wide
                // admin.
                ValidateProcSetAdminRights(procSetId, null);

                using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;

                    bool result = true;
                    // Each role is sent with its own Root. The procSetId is used only for the
                    // rights check.
                    foreach (Role role in roles)
                    {
                        // Every role is attempted. The result is true only if all succeed.
                        result &= CreateRoleInternal(role, dataLayer);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "CreateRolesWithId [string[] names, int procSetId]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Callers must supply a data layer with its connection string and timeout already set. The
        /// role itself is not validated here.
        /// </summary>
        private bool CreateRoleInternal(Role role, WorkflowManagementDataLayer dataLayer)
        {
            // The same data layer is reused across roles, so the previous role's parameters must
            // be cleared first.
            dataLayer.Parameters.Clear();
            // Only Name, Interval, Root, Data and Dynamic are taken from the role. role.ID is not
            // sent.
            dataLayer.Parameters.Add("@Name", role.Name);
            dataLayer.Parameters.Add("@Interval", role.Interval);
            dataLayer.Parameters.Add("@Root", role.Root);
            dataLayer.Parameters.Add("@Data", role.Data);
            // NextUpdate is set to now, so the queue counts as due straight away. ServerID 0 is a
            // fixed value.
            dataLayer.Parameters.Add("@NextUpdate", DateTime.Now);
            dataLayer.Parameters.Add("@ServerID", 0);
            dataLayer.Parameters.Add("@Dynamic", role.Dynamic);

            // The identity switch is made per role, so in the bulk methods each procedure call
            // restores the caller's identity before the next role.
            WindowsImpersonationContext context = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null;
            bool result = false;
            try
            {
                // The procedure's bool result is what CreateRoles and CreateRolesForProcess AND
                // together.
                result = dataLayer.ExecuteSQLCommand("[Server].[mRoleCreateNew]", dataLayer.Parameters, true);
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the server to refresh one destination queue by sending a command message. It does
        /// not touch the database.
        /// </summary>
        public bool RefreshRoleInterval(int roleID)
        {
            try
            {
                ValidateAdminRights();
                // Shares the arx field with RepairIPCError. Each call replaces it before use.
                arx = new ArchiveX();

                // The message layout is version 16, the command name, then the role ID. The
                // receiver depends on this order.
                arx.AddVersion(16);
                arx.AddString("RefreshDestQueue");
                arx.AddInt32(roleID);

                // The message type is the same as in RepairIPCError. Only the command name and
                // arguments differ.
                return SendArchiveX(arx, MessageType.SmartPropertyUpdate);
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and rethrown as a plain Exception carrying only
                // the message.
                logMessage(GetType().ToString(), "RefreshRoleInterval [int roleID]", (int)TraceEventType.Warning, new string[] { ex.Message });
                // The new exception carries only the message. Callers never see the original
                // exception type or its stack trace.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Updates a queue's interval and Dynamic flag by name after a server-wide admin check.
        /// </summary>
        public bool UpdateRole(string name, int interval, bool dynamic)
        {
            try
            {
                ValidateAdminRights();

                using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;
                    // The queue is identified by name only. No root is given.
                    dataLayer.Parameters.Add("@Name", name);
                    dataLayer.Parameters.Add("@Interval", interval);
                    dataLayer.Parameters.Add("@Dynamic", dynamic);

                    bool result = false;
                    WindowsImpersonationContext context = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null;
                    try
                    {
                        // This procedure takes no Root, unlike mRoleUpdate2 used by the overload
                        // below.
                        result = dataLayer.ExecuteSQLCommand("[Server].[mRoleUpdate]", dataLayer.Parameters, true);
                    }
                    finally
                    {
                        if (context != null)
                        {
                            context.Dispose();
                        }
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "UpdateRoleInterval [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Updates the queue of the given name that belongs to the named process set. The caller
        /// needs admin rights on that process set.
        /// </summary>
        public bool UpdateRole(string name, string procSetName, int interval, bool dynamic)
        {
            if (string.IsNullOrEmpty(name))
            {
                // Both argument checks run before the try, so these exceptions are thrown without
                // being logged.
                throw new ArgumentException("Argument cannot be null or empty", "name");
            }

            if (string.IsNullOrEmpty(procSetName))
            {
                throw new ArgumentException("Argument cannot be null or empty", "procSetName");
            }

            try
            {
                // Passing -1 means the process set is identified by name rather than by ID.
                ValidateProcSetAdminRights(-1, procSetName);

                // The data layer is created only after the rights check passes.
                using (WorkflowManagementDataLayer dataLayer = new WorkflowManagementDataLayer())
                {
                    dataLayer._workflowTimeout = _workflowTimeout;
                    dataLayer.ConnectionString = _connectionString;
                    dataLayer.Parameters.Add("@Name", name);
                    dataLayer.Parameters.Add("@Interval", interval);
                    dataLayer.Parameters.Add("@Dynamic", dynamic);
                    // The process set name is passed as the queue's Root, so only that process
                    // set's queue of this name is updated.
                    dataLayer.Parameters.Add("@Root", procSetName);

                    bool result = false;
                    WindowsImpersonationContext context = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null;
                    try
                    {
                        // The procedure's bool result is returned once the caller's identity is
                        // restored and before the data layer is disposed.
                        result = dataLayer.ExecuteSQLCommand("[Server].[mRoleUpdate2]", dataLayer.Parameters, true);
                    }
                    finally
                    {
                        if (context != null)
                        {
                            context.Dispose();
                        }
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "UpdateRoleInterval [string[] names]", (int)TraceEventType.Error, new string[] { ex.Message });
                throw;
            }
        }

        #endregion
        #endregion
    }
}
