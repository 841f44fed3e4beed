/*
 * Provides administration operations on the workflow server for string tables, error profiles,
 * error logs and process instances, run on behalf of the caller's session. String-table changes
 * are written into the shared arx archive: version 16, a "SaveStringTable" command, an operation
 * byte and string arguments. UpdateStringTable then sends that archive through SendArchiveX as a
 * Designer message, so the archive must be built before UpdateStringTable runs. Reads and
 * error-profile writes call stored procedures through a WorkflowManagementDataLayer that uses the
 * static _connectionString and the timeout copied from _workflowTimeout. When _useIntegrated is
 * set, each database call runs under the process identity instead of the impersonated caller. Most
 * methods check the caller's rights first and, on failure, log the message with a method-specific
 * code before rethrowing.
 */
#pragma warning disable 1591

using System;
using System.CodeDom;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Diagnostics;
using System.Security.Principal;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using SourceCode.Hosting.Server.Interfaces;
using System.Runtime.Remoting;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Hosting.Server.Interfaces.SecurityFramework;
using Resources = SourceCode.Workflow.Runtime.Management.Properties.Resources;
using ProcessInstance = SourceCode.Workflow.Management.ProcessInstance;



namespace SourceCode.Workflow.Runtime.Management
{
    [Serializable]
    public partial class WorkflowManagementHostServer : IHostableServer, IHostableServerBase, IHostableType, IProvideObjectCount
    {
        #region Fields

        private bool _isServerRunning;
        /// <summary>
        /// Holds the archive for the next string-table change. Add, Edit and Delete each replace it
        /// with a new ArchiveX, and UpdateStringTable sends whatever it holds at that moment.
        /// Because all four methods share this instance state, an archive must be built and then
        /// sent on the same instance, in that order.
        /// </summary>
        private ArchiveX arx;
        private SourceCode.Workflow.Client.InternalConnection iConnection;
        private const string TYPE = "SourceCode.Workflow.Runtime.Management";
        private const string URM = "SourceCode.Security.UserRoleManager.Runtime.UserRoleManagerServer";
        private const string WORKFLOWSERVERDB = "WorkflowServerDB";
        private IConfigurationManager _configMgr;
        private IServerMarshaling _serverMarshaller;
        private ISecurityManager _securityManager;
        private ISessionManager _sessionManager;
        private SourceCode.Logging.Logger _logger;
        private bool _configInitialized;
        private string _xmlKeyPair;
        private int _keySize;
        /// <summary>
        /// These settings are static, so every instance of this class in the process shares them.
        /// Every data-layer call in this file reads _connectionString.
        /// </summary>
        private static string _connectionString;
        private static string _logconnectionString;
        /// <summary>
        /// Selects whether database calls run under the process identity instead of the
        /// impersonated caller. Every query method below branches on it or passes it to a using
        /// block.
        /// </summary>
        private static bool _useIntegrated;
        private static int _serverPort;
        internal Func<ArchiveX, SourceCode.Workflow.Client.MessageType, bool> _sendArchiveXFunc;
        internal Func<ArchiveX, SourceCode.Workflow.Client.MessageType, ArchiveX> _sendAndReturnArchiveXFunc;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the authentication request source of the current session's primary credentials.
        /// It falls back to Resources.unknown both when there is no session ID and when that source
        /// is null, so callers never get null from it.
        /// </summary>
        internal string ConnectionIPAddress
        {
            get
            {
                if (!string.IsNullOrEmpty(_sessionID))
                {
                    string requestSource = _securityManager.GetSessionPrimaryCredentials(_sessionID).AuthenticationRequestSource;
                    if (requestSource != null)
                        return requestSource;
                    return Resources.unknown;
                }
                return Resources.unknown;
            }
        }

        /// <summary>
        /// Unlike ConnectionIPAddress, this returns null instead of a placeholder when no session
        /// ID is set. Otherwise it returns the FQN of the session's primary credentials.
        /// </summary>
        internal string ConnectionUserFqn
        {
            get
            {
                if (!string.IsNullOrEmpty(_sessionID))
                    return _securityManager.GetSessionPrimaryCredentials(_sessionID).FullyQualifiedName.FQN;
                return null;
            }
        }

        internal bool IsServerRunning
        {
            get { return _isServerRunning; }
            set { _isServerRunning = value; }
        }

        public string K2ConfigFile
        {
            get { return Resources.WFSvrConfigFile; }
        }

        #endregion

        #region String Table methods

        /// <summary>
        /// Builds an archive with operation byte 1, followed by the process name, the entry name
        /// and the value in that order, then sends it through UpdateStringTable. The result of
        /// UpdateStringTable is discarded, so this returns true whenever no exception is thrown,
        /// even if the send reported false.
        /// </summary>
        public bool AddStringTableEntry(string processFullName, string name, string value)
        {
            try
            {
                // If this check throws, arx has not yet been replaced, so any archive built
                // earlier on this instance stays as it was.
                ValidateAdminRights();
                arx = new ArchiveX();
                arx.AddVersion((sbyte)16);
                arx.AddString("SaveStringTable");
                // Operation code 1 marks an add. EditStringTableEntry writes 2 and
                // DeleteStringTableEntry writes 3 under the same command name and version.
                arx.AddByte((byte)1);

                //Fully qualified process name including environment
                arx.AddString(processFullName);
                //String entry name
                arx.AddString(name);
                //String entry value
                arx.AddString(value);

                // Sends the archive just built. UpdateStringTable repeats the admin-rights check
                // before sending.
                UpdateStringTable();
                return true;
            }

            //Check for an Exception
            catch (Exception ex)
            {
                // Logs under code 15100, the same code UpdateStringTable uses, so the method-name
                // text is what tells the two apart in the log. The exception is then rethrown.
                logMessage(this.GetType().ToString(), "AddStringTableEntry [string[] names]", 15100, new string[] { ex.Message });
                throw ex;
            }
        }

        /// <summary>
        /// The delete archive carries only the process name and the entry name after operation byte
        /// 3. That is one string fewer than the add layout.
        /// </summary>
        public bool DeleteStringTableEntry(string processFullName, string name)
        {
            try
            {
                ValidateAdminRights();

                arx = new ArchiveX();
                arx.AddVersion((sbyte)16);
                arx.AddString("SaveStringTable");
                arx.AddByte((byte)3);

                //Fully qualified process name including environment
                arx.AddString(processFullName);
                //String entry name to be deleted
                arx.AddString(name);

                UpdateStringTable();
                return true;
            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "DeleteStringTableEntry [string[] names]", 15102, new string[] { ex.Message });
                throw ex;
            }

        }

        /// <summary>
        /// Builds an edit archive: operation byte 2, then the process name, the entry's current
        /// name, its new name and its new value. The name and value strings are always sent, even
        /// when they are unchanged.
        /// </summary>
        public bool EditStringTableEntry(string processFullName, string initialName, string name, string value)
        {
            try
            {
                ValidateAdminRights();
                arx = new ArchiveX();

                arx.AddVersion((sbyte)16);
                arx.AddString("SaveStringTable");
                arx.AddByte((byte)2);

                //Fully qualified process name including environment
                arx.AddString(processFullName);
                //String entry name
                arx.AddString(initialName);
                // The archive layout is positional: current name, then new name, then new value.
                // Reordering these calls changes what each string means to the reader of the
                // archive.
                arx.AddString(name);
                arx.AddString(value);
                UpdateStringTable();
                return true;
            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "EditStringTableEntry [string[] names]", 15101, new string[] { ex.Message });
                throw ex;
            }
        }

        public StringTable GetStringTable(string environment)
        {
            WorkflowManagementDataLayer wfMgmtDataLayer = new WorkflowManagementDataLayer(_connectionString);
            // The timeout is copied onto each data layer before any command runs. Every method in
            // this file repeats this step for its own instance.
            wfMgmtDataLayer._workflowTimeout = _workflowTimeout;
            // Declared outside the try block so the finally block can dispose it both after the
            // rows are read and after a failure.
            SqlDataReader reader = null;
            try
            {
                ValidateAdminRights();

                StringTable _stringTable = new StringTable();
                wfMgmtDataLayer.Add("@PrimaryFolder", environment);
                if (_useIntegrated)
                {
                    // RevertToSelf and ImpersonateLoggedInUser bracket only the execute call, so
                    // rows are read after the caller's identity is restored. If the execute
                    // throws, ImpersonateLoggedInUser still runs before the exception leaves.
                    RevertToSelf();
                    try
                    {
                        reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mStringTableGet]", wfMgmtDataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mStringTableGet]", wfMgmtDataLayer.Parameters);
                }
                // Both columns are read with ToString, so a DBNull Name or Value becomes an empty
                // string instead of throwing.
                while (reader.Read())
                {
                    StringTableEntry _strTableEntry = new StringTableEntry();
                    _strTableEntry.Name = reader["Name"].ToString();
                    _strTableEntry.Value = reader["Value"].ToString();
                    _stringTable.Add(_strTableEntry);
                }

                return _stringTable;

            }

            //Check for an Exception
            catch (Exception ex)
            {
                // Logs under code 15103 with the exception message, then rethrows.
                logMessage(this.GetType().ToString(), "GetStringTable [string[] names]", 15103, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                // The reader is disposed before the data layer that produced it, and each is
                // disposed only if it was created.
                if (reader != null) reader.Dispose();
                if (wfMgmtDataLayer != null) wfMgmtDataLayer.Dispose();
            }
        }

        /// <summary>
        /// This will retrieve the all the string tables created listed by process environment
        /// </summary>
        /// <returns>String Tables for all the available environments</returns>
        public StringTables GetStringTables()
        {
            // Lists environments only. Each returned StringTable has PrimaryFolder set from the
            // Root column and no entries, so GetStringTable must be called per environment to get
            // the contents.
            WorkflowManagementDataLayer wfMgmtDataLayer = new WorkflowManagementDataLayer(_connectionString);
            wfMgmtDataLayer._workflowTimeout = _workflowTimeout;
            SqlDataReader reader = null;
            try
            {
                // This method checks export rights, passing its own name, instead of calling
                // ValidateAdminRights like the single-table read.
                ValidateAdminExportRights("GetStringTables");

                StringTables stringTables = new StringTables();

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        // mStringTablesGet takes no arguments, so a new, empty
                        // ManagementParameters is passed in place of the data layer's own
                        // collection.
                        reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mStringTablesGet]", new ManagementParameters());
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mStringTablesGet]", new ManagementParameters());
                }

                // One StringTable is added per row read. With no rows the result is an empty
                // collection.
                while (reader.Read())
                {
                    StringTable stringTable = new StringTable();
                    stringTable.PrimaryFolder = reader["Root"].ToString();
                    stringTables.Add(stringTable);
                }

                return stringTables;
            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetStringTables [string[] names]", 15104, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (reader != null) reader.Dispose();
                if (wfMgmtDataLayer != null) wfMgmtDataLayer.Dispose();
            }
        }

        /// <summary>
        /// Update the archive with string table chages
        /// </summary>
        /// <returns></returns>
        public bool UpdateStringTable()
        {
            // Returns false without sending when no archive has been built on this instance.
            // Otherwise it returns SendArchiveX's result for a Designer message. arx is not
            // cleared after sending, so a second call sends the same archive again.
            try
            {

                ValidateAdminRights();
                if (arx != null)
                    return SendArchiveX(arx, SourceCode.Workflow.Client.MessageType.Designer);

                else //Nothing in the string table to update with.
                    return false;
            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "UpdateStringTable [string[] names]", 15100, new string[] { ex.Message });
                throw ex;
            }
        }

        #endregion

        #region Error Profile Methods

        /// <summary>
        /// This will create a new error profile
        /// </summary>
        /// <param name="errorProfile">The <see cref="ErrorProfile"/> we want to create</param>
        /// <returns>The ID of the newly created <see cref="ErrorProfile"/></returns>
        public int CreateErrorProfile(ErrorProfile errorProfile)
        {
            // Checks that the caller may use the target process set, then sends every rule flag to
            // [Server].[mErrorProfileNew] as the int 1 or 0. It returns the new profile ID, which
            // the data layer reports for the named Int parameter @ID.
            try
            {
                ValidateErrorProfileProcSet(errorProfile.ProcessSetID);
                using (var wfMgmtDataLayer = new WorkflowManagementDataLayer())
                {
                    wfMgmtDataLayer._workflowTimeout = _workflowTimeout;
                    var retVal = 0;
                    wfMgmtDataLayer.ConnectionString = _connectionString;
                    wfMgmtDataLayer.Parameters.Add("@Name", errorProfile.Name);
                    wfMgmtDataLayer.Parameters.Add("@ProcSetID", errorProfile.ProcessSetID);
                    // Date bounds are added only when their Use flag is set. When the flag is off,
                    // no @FromDate or @ToDate parameter is sent at all, rather than a null value.
                    if (errorProfile.UseFromDate)
                        wfMgmtDataLayer.Parameters.Add("@FromDate", errorProfile.FromDate);

                    if (errorProfile.UseToDate)
                        wfMgmtDataLayer.Parameters.Add("@ToDate", errorProfile.ToDate);

                    // Each bool flag becomes 1 for true and 0 for false. For example, UseIPCErrors
                    // = true sends @UseIPC = 1. The if/else blocks and the ternaries for
                    // @UseFinishRule and @UseThresholdRule produce the same values.
                    if (errorProfile.UseProcessLineRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseLineRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseLineRule", 0);

                    if (errorProfile.UsePrecedingRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UsePrecedingRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UsePrecedingRule", 0);

                    if (errorProfile.UseStartRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseStartRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseStartRule", 0);

                    if (errorProfile.UseDestinationRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseDestinationRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseDestinationRule", 0);

                    if (errorProfile.UseSucceedingRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseSucceedingRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseSucceedingRule", 0);

                    if (errorProfile.UseEscalationRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseEscalationRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseEscalationRule", 0);

                    if (errorProfile.UseEscalationActionErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseEscalationAction", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseEscalationAction", 0);

                    if (errorProfile.UseServerEventCodeErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseServerEvent", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseServerEvent", 0);

                    if (errorProfile.UseClientEventCodeErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseClientEvent", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseClientEvent", 0);

                    if (errorProfile.UseIPCErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseIPC", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseIPC", 0);

                    if (errorProfile.UseProcessEscalationRule)
                        wfMgmtDataLayer.Parameters.Add("@UseProcessEscalationRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseProcessEscalationRule", 0);

                    if (errorProfile.UseProcessEscalationAction)
                        wfMgmtDataLayer.Parameters.Add("@UseProcessEscalationAction", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseProcessEscalationAction", 0);

                    if (errorProfile.UseProcessStartRule)
                        wfMgmtDataLayer.Parameters.Add("@UseProcessStartRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseProcessStartRule", 0);

                    if (errorProfile.UseProcessFinishRule)
                        wfMgmtDataLayer.Parameters.Add("@UseProcessFinishRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseProcessFinishRule", 0);

                    if (errorProfile.UseEventEscalationRule)
                        wfMgmtDataLayer.Parameters.Add("@UseEventEscalationRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseEventEscalationRule", 0);

                    if (errorProfile.UseEventEscalationAction)
                        wfMgmtDataLayer.Parameters.Add("@UseEventEscalationAction", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseEventEscalationAction", 0);

                    wfMgmtDataLayer.Parameters.Add("@UseFinishRule", errorProfile.UseFinishRuleErrors ? 1 : 0);
                    wfMgmtDataLayer.Parameters.Add("@UseThresholdRule", errorProfile.UseThresholdRuleErrors ? 1 : 0);
                    // When _useIntegrated is true, Impersonate(IntPtr.Zero) switches the thread to
                    // the process identity for the command, and disposing the returned context
                    // restores the caller. When it is false, the using statement receives null,
                    // which C# allows; no disposal happens in that case.
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)                
                        retVal = (int)wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mErrorProfileNew]", wfMgmtDataLayer.Parameters, "@ID", SqlDbType.Int);
                    return retVal;
                }
            }

            //Check for and Exception
            catch (Exception ex)
            {
                // Logs under code 15105 and rethrows the original exception with throw, so the
                // stack trace is kept.
                logMessage(this.GetType().ToString(), "CreateErrorProfile [string[] names]", 15105, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// This will retrieve an <see cref="ErrorProfiles"/> list of all the existing error profiles
        /// </summary>
        /// <returns>An <see cref="ErrorProfiles"/> list of all the existing error profiles</returns>
        public ErrorProfiles GetErrorProfiles()
        {
            try
            {
                // Requests the profile list for the current session owner's FQN. No separate
                // rights check runs here.
                return ErrorProfilesGet(_sessionManager.CurrentSessionOwner.FQN, null);
            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetErrorProfiles []", 15106, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Get a specific error profile by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ErrorProfile GetErrorProfile(string name)
        {
            // Loads the profiles for the session owner and returns the first whose name matches
            // case-insensitively under the invariant culture, so "Default" matches "DEFAULT".
            // Returns null when none match. There is no try block here, so failures are not logged
            // by this method.
            return ErrorProfilesGet(_sessionManager.CurrentSessionOwner.FQN, null).Cast<ErrorProfile>().FirstOrDefault(i => string.Compare(i.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// This will update the provided an <see cref="ErrorProfile"/>
        /// </summary>
        /// <param name="errorProfile">The <see cref="ErrorProfile"/> we want to update</param>
        /// <returns></returns>
        public bool UpdateErrorProfile(ErrorProfile errorProfile)
        {
            try
            {
                // ValidateErrorProfileRights returns the stored profile, and its process set is
                // compared with the incoming one. The destination set gets its own check only when
                // the profile is being moved to a different process set.
                if (ValidateErrorProfileRights(errorProfile.ID).ProcessSetID != errorProfile.ProcessSetID)
                {
                    ValidateErrorProfileProcSet(errorProfile.ProcessSetID);
                }
                using (var wfMgmtDataLayer = new WorkflowManagementDataLayer())
                {
                    wfMgmtDataLayer._workflowTimeout = _workflowTimeout;
                    wfMgmtDataLayer.ConnectionString = _connectionString;
                    // @ID selects the profile to change. The remaining parameters match
                    // CreateErrorProfile's, including date bounds that are sent only when enabled.
                    wfMgmtDataLayer.Parameters.Add("@ID", errorProfile.ID);
                    wfMgmtDataLayer.Parameters.Add("@Name", errorProfile.Name);
                    wfMgmtDataLayer.Parameters.Add("@ProcSetID", errorProfile.ProcessSetID);
                    if (errorProfile.UseFromDate)
                        wfMgmtDataLayer.Parameters.Add("@FromDate", errorProfile.FromDate);

                    if (errorProfile.UseToDate)
                        wfMgmtDataLayer.Parameters.Add("@ToDate", errorProfile.ToDate);

                    if (errorProfile.UseProcessLineRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseLineRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseLineRule", 0);

                    if (errorProfile.UsePrecedingRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UsePrecedingRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UsePrecedingRule", 0);

                    if (errorProfile.UseStartRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseStartRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseStartRule", 0);

                    if (errorProfile.UseDestinationRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseDestinationRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseDestinationRule", 0);

                    if (errorProfile.UseSucceedingRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseSucceedingRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseSucceedingRule", 0);

                    if (errorProfile.UseEscalationRuleErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseEscalationRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseEscalationRule", 0);

                    if (errorProfile.UseEscalationActionErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseEscalationAction", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseEscalationAction", 0);

                    if (errorProfile.UseServerEventCodeErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseServerEvent", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseServerEvent", 0);

                    if (errorProfile.UseClientEventCodeErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseClientEvent", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseClientEvent", 0);

                    if (errorProfile.UseIPCErrors)
                        wfMgmtDataLayer.Parameters.Add("@UseIPC", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseIPC", 0);

                    if (errorProfile.UseProcessEscalationRule)
                        wfMgmtDataLayer.Parameters.Add("@UseProcessEscalationRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseProcessEscalationRule", 0);

                    if (errorProfile.UseProcessEscalationAction)
                        wfMgmtDataLayer.Parameters.Add("@UseProcessEscalationAction", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseProcessEscalationAction", 0);

                    if (errorProfile.UseProcessStartRule)
                        wfMgmtDataLayer.Parameters.Add("@UseProcessStartRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseProcessStartRule", 0);

                    if (errorProfile.UseProcessFinishRule)
                        wfMgmtDataLayer.Parameters.Add("@UseProcessFinishRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseProcessFinishRule", 0);

                    if (errorProfile.UseEventEscalationRule)
                        wfMgmtDataLayer.Parameters.Add("@UseEventEscalationRule", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseEventEscalationRule", 0);

                    if (errorProfile.UseEventEscalationAction)
                        wfMgmtDataLayer.Parameters.Add("@UseEventEscalationAction", 1);
                    else
                        wfMgmtDataLayer.Parameters.Add("@UseEventEscalationAction", 0);

                    wfMgmtDataLayer.Parameters.Add("@UseFinishRule", errorProfile.UseFinishRuleErrors ? 1 : 0);
                    wfMgmtDataLayer.Parameters.Add("@UseThresholdRule", errorProfile.UseThresholdRuleErrors ? 1 : 0);

                    // The update's bool result is returned from inside both using blocks. Those
                    // blocks still restore the caller's identity and dispose the data layer on the
                    // way out.
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)                
                        return wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mErrorProfileUpdate]", wfMgmtDataLayer.Parameters, true);
                }
            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "UpdateErrorProfile [ErrorProfile errorProfile]", 15107, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// This will delete the <see cref="ErrorProfile"/> with the provided ID
        /// </summary>
        /// <param name="errorProfileID">The ID of the Errorprofile we want to delete</param>
        /// <returns>Bool indicating success</returns>
        public bool DeleteErrorProfile(int errorProfileID)
        {
            try
            {
                // Rights are checked against the stored profile before the delete runs. The
                // profile this call returns is not used here.
                ValidateErrorProfileRights(errorProfileID);
                using (var wfMgmtDataLayer = new WorkflowManagementDataLayer())
                {
                    wfMgmtDataLayer._workflowTimeout = _workflowTimeout;
                    wfMgmtDataLayer.ConnectionString = _connectionString;
                    wfMgmtDataLayer.Parameters.Add("@ID", errorProfileID);
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)                
                        return wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mErrorProfileDelete]", wfMgmtDataLayer.Parameters, true);
                }
            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "DeleteErrorProfile [int errorProfileID]", 15108, new string[] { ex.Message });
                throw;
            }

        }

        /// <summary>
        /// This will retrieve the error logs
        /// </summary>
        /// <param name="errorProfileID">The ID of the Errorprofile we want to retrieve the error logs for</param>
        /// <returns></returns>
        public ErrorLogs GetErrorLogs(int errorProfileID)
        {
            // Reads the error-log rows for one error profile from [Server].[mErrorLogGet] and maps
            // each row to an ErrorLog. The nullable ErrorType, Folio and StackTrace columns become
            // empty strings, and a null ExecutingProcID falls back to ProcID.
            WorkflowManagementDataLayer wfMgmtDataLayer = new WorkflowManagementDataLayer();
            wfMgmtDataLayer._workflowTimeout = _workflowTimeout;
            SqlDataReader reader = null;
            try
            {
                ValidateAdminRights();
                ErrorLogs _errorLogs = new ErrorLogs();

                wfMgmtDataLayer.Parameters.Add("@ErrorProfileID", errorProfileID);
                wfMgmtDataLayer.ConnectionString = _connectionString;

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mErrorLogGet]", wfMgmtDataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }

                }
                else
                {
                    reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mErrorLogGet]", wfMgmtDataLayer.Parameters);

                }
                while (reader.Read())
                {
                    ErrorLog _errorLog = new ErrorLog();

                    // ID goes through ToString and Int32.Parse, and Date through ToString and
                    // DateTime.Parse, so a DBNull in either throws FormatException. ObjectID,
                    // ProcInstID, ProcID, Context and ProcSetID use Convert.ToInt32, which throws
                    // InvalidCastException on DBNull.
                    _errorLog.ID = Int32.Parse(reader["ID"].ToString());
                    _errorLog.CodeID = reader["Code"].ToString();
                    _errorLog.Description = reader["Descr"].ToString();
                    _errorLog.ErrorDate = DateTime.Parse(reader["Date"].ToString());
                    _errorLog.ErrorItemName = reader["ItemName"].ToString();
                    _errorLog.ProcessName = reader["ProcName"].ToString();
                    _errorLog.ObjectID = Convert.ToInt32(reader["ObjectID"]);
                    _errorLog.ProcInstID = Convert.ToInt32(reader["ProcInstID"]);
                    _errorLog.ProcID = Convert.ToInt32(reader["ProcID"]);
                    if (DBNull.Value == reader["ErrorType"])
                    {
                        _errorLog.TypeDescription = string.Empty;
                    }
                    else
                    {
                        _errorLog.TypeDescription = reader["ErrorType"].ToString();
                    }

                    // TypeID comes from the Context column, while TypeDescription above comes from
                    // ErrorType.
                    _errorLog.TypeID = Convert.ToInt32(reader["Context"]);

                    if (DBNull.Value == reader["Folio"])
                        _errorLog.Folio = string.Empty;
                    else
                        _errorLog.Folio = Convert.ToString(reader["Folio"]);

                    _errorLog.ProcSetID = Convert.ToInt32(reader["ProcSetID"]);

                    // For example, a row with ProcID 12 and a NULL ExecutingProcID yields
                    // ExecutingProcID 12. This relies on ProcID having been assigned a few lines
                    // earlier.
                    if (DBNull.Value == reader["ExecutingProcID"])
                        _errorLog.ExecutingProcID = _errorLog.ProcID;
                    else
                        _errorLog.ExecutingProcID = Convert.ToInt32(reader["ExecutingProcID"]);

                    if (DBNull.Value == reader["StackTrace"])
                        _errorLog.StackTrace = "";
                    else
                        _errorLog.StackTrace = reader["StackTrace"].ToString();

                    _errorLogs.Add(_errorLog);
                }

                return _errorLogs;

            }

            //Check for an Exception
            catch (Exception ex)
            {
                // Code 15101 is also used by EditStringTableEntry, GetError and GetStackTrace, so
                // the method-name text is what identifies this method in the log.
                logMessage(this.GetType().ToString(), "GetErrorLogs [string[] names]", 15101, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (reader != null) reader.Dispose();
                if (wfMgmtDataLayer != null) wfMgmtDataLayer.Dispose();
            }
        }

        /// <summary>
        /// This will retrieve the description of the exceptions logged 
        /// </summary>
        /// <param name="procID"></param>
        /// <param name="procInstID"></param>
        /// <returns></returns>
        public string GetError(int procID, int procInstID)
        {
            // Runs [Server].[mErrorGet] for the process and the instance and returns the
            // ErrorDescription of the last row read. With no rows the result stays an empty
            // string.
            WorkflowManagementDataLayer wfMgmtDataLayer = new WorkflowManagementDataLayer();
            wfMgmtDataLayer._workflowTimeout = _workflowTimeout;
            SqlDataReader reader = null;
            try
            {
                ValidateAdminRights();
                string _error = string.Empty;

                wfMgmtDataLayer.ConnectionString = _connectionString;
                wfMgmtDataLayer.Parameters.Add("@ProcID", procID);
                wfMgmtDataLayer.Parameters.Add("@ProcInstID", procInstID);

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mErrorGet]", wfMgmtDataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mErrorGet]", wfMgmtDataLayer.Parameters);
                }
                // Each row overwrites _error, so when several rows come back only the last one's
                // description is returned.
                while (reader.Read())
                {
                    _error = reader["ErrorDescription"].ToString();
                }

                return _error;

            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetError [string[] names]", 15101, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (reader != null) reader.Dispose();
                if (wfMgmtDataLayer != null) wfMgmtDataLayer.Dispose();
            }
        }

        /// <summary>
        /// This will retrieve the stack trace of the exceptions logged 
        /// </summary>
        /// <param name="procID"></param>
        /// <param name="procInstID"></param>
        /// <returns></returns>
        public string GetStackTrace(int procID, int procInstID)
        {
            // Uses the same procedure and parameters as GetError but reads the StackTrace column
            // instead. A DBNull value becomes an empty string, and with several rows the last one
            // wins.
            WorkflowManagementDataLayer wfMgmtDataLayer = new WorkflowManagementDataLayer();
            wfMgmtDataLayer._workflowTimeout = _workflowTimeout;
            SqlDataReader reader = null;
            try
            {
                ValidateAdminRights();
                string _stackTrace = string.Empty;

                wfMgmtDataLayer.ConnectionString = _connectionString;
                wfMgmtDataLayer.Parameters.Add("@ProcID", procID);
                wfMgmtDataLayer.Parameters.Add("@ProcInstID", procInstID);

                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mErrorGet]", wfMgmtDataLayer.Parameters);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                {
                    reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mErrorGet]", wfMgmtDataLayer.Parameters);
                }
                while (reader.Read())
                {
                    _stackTrace = reader["StackTrace"].ToString();
                }

                return _stackTrace;

            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetStackTrace [string[] names]", 15101, new string[] { ex.Message });
                throw ex;
            }
            finally
            {
                if (reader != null) reader.Dispose();
                if (wfMgmtDataLayer != null) wfMgmtDataLayer.Dispose();
            }
        }

        /// <summary>
        ///  Get a list of Process Instances by Process ID and Folio
        /// </summary>
        /// <param name="procID">The ID of the process</param>
        /// <param name="folio"></param>
        /// <returns>An <see cref="ProcessInstance"/> list of process instances by Process ID and Folio </returns>
        public ProcessInstances GetProcessInstances(int procID, string folio)
        {
            // Lists process instances from [Server].[mProcInstancesGet], with the session owner's
            // FQN sent as @User. Each row is mapped by
            // WorkflowManagementUtils.PopulateProcessInstance. No admin-rights check runs here.
            try
            {
                using (WorkflowManagementDataLayer wfMgmtDataLayer = new WorkflowManagementDataLayer())
                {
                    wfMgmtDataLayer._workflowTimeout = _workflowTimeout;
                    wfMgmtDataLayer.ConnectionString = _connectionString;
                    // 0 is sent as a null process ID, and a null or empty folio as a null folio.
                    // For example, GetProcessInstances(0, "Order") sends @ProcID null and @Folio
                    // "Order".
                    if (procID == 0)
                        wfMgmtDataLayer.Parameters.Add("@ProcID", null);
                    else
                        wfMgmtDataLayer.Parameters.Add("@ProcID", procID);
                    if (String.IsNullOrEmpty(folio))
                        wfMgmtDataLayer.Parameters.Add("@Folio", null);
                    else
                        wfMgmtDataLayer.Parameters.Add("@Folio", folio);
                    // Get the security filter
                    wfMgmtDataLayer.Parameters.Add("@User", _sessionManager.CurrentSessionOwner.FQN);
                    ProcessInstances _procInstances = new ProcessInstances();
                    // The reader is opened and fully drained inside the process-identity scope, so
                    // every row is read before the caller's identity is restored. The RevertToSelf
                    // blocks above, by contrast, restore the identity before reading.
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (var reader = wfMgmtDataLayer.ExecuteSQLCommand("[Server].[mProcInstancesGet]", wfMgmtDataLayer.Parameters))
                        {
                            while (reader.Read())
                            {
                                ProcessInstance procInstance = WorkflowManagementUtils.PopulateProcessInstance(reader);
                                _procInstances.Add(procInstance);
                            }
                        }
                    }

                    return _procInstances;
                }
            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcessInstances [int procID, string folio]", 15109, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// This will retrieve the process instances matching the provided filter
        /// </summary>
        /// <returns></returns>
        public ProcessInstances GetProcessInstancesAll(ProcessInstanceCriteriaFilter filter)
        {
            // A null filter is rejected before the try block, so that exception is not logged.
            if (filter == null) throw new ArgumentNullException("filter");
            try
            {
                // An empty where clause becomes "1=1", so the #WHERE# placeholder in the SQL
                // template is never replaced with nothing.
                var whereClause = filter.BuildWhere();
                if (string.IsNullOrEmpty(whereClause))
                    whereClause = "1=1";
                // The filter's order strings are joined with ", " and used as they are. Only when
                // none are set does the default " ORDER BY StartDate" apply, and that default
                // carries its own ORDER BY keyword.
                var orderClause = string.Join(", ", filter.OrderByCollection.Select(m => m.OrderString));
                if (string.IsNullOrEmpty(orderClause))
                    orderClause = " ORDER BY StartDate";
                // The parameter list text and the name/value dictionary both come from the filter.
                // The private overload passes them to AddUserParameter and binds every dictionary
                // entry.
                var paramList = filter.buildParameterList(true);
                var wdDictionary = filter.buildParameterDictionary();
                // PageIndex and PageSize become StartIndex and MaxPages in the overload, which
                // sends them as @start and @rowcount.
                return GetProcessInstancesAll(whereClause, orderClause, paramList, wdDictionary, filter.PageIndex, filter.PageSize);
            }

            //Check for an Exception
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString(), "GetProcessInstancesAll [ProcessInstanceCriteriaFilter filter]", 15111, new string[] { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Builds the SQL text from Resources.AllProcessInstancesSQLStatement by replacing the
        /// #WHERE#, #ORDERBY#, #PARAMLIST# and #PARAMNAMES# placeholders. It then binds the filter
        /// values, runs the statement with paging, and stores the record count the data layer
        /// reports in TotalPages. Failures are retried by calling this method again with retryCount
        /// increased by one.
        /// </summary>
        private ProcessInstances GetProcessInstancesAll(string whereClause, string orderClause, string paramList, Dictionary<string, object> WhereParamters, int StartIndex, int MaxPages, int retryCount = 0)
        {
            try
            {
                using (WorkflowManagementDataLayer wfMgmtDataLayer = new WorkflowManagementDataLayer(_connectionString) { _workflowTimeout = _workflowTimeout })
                {
                    // Get the security filter
                    if (retryCount == 0)
                        paramList = AddUserParameter(WhereParamters, paramList);

                    ProcessInstances _procInstances = new ProcessInstances();
                    string _sqlStatement = Resources.AllProcessInstancesSQLStatement.ToString();
                    // Starts as a single space and gains ", " plus each dictionary key. For
                    // example, keys @a and @b give " , @a, @b".
                    string _paramNames = " ";
                    int recordCount;

                    foreach (var item in WhereParamters)
                    {
                        _paramNames += ", " + item.Key;
                    }

                    // Clause text is spliced into the template as is. Values travel only as the
                    // bound parameters added below.
                    _sqlStatement = _sqlStatement.Replace("#WHERE#", whereClause);
                    _sqlStatement = _sqlStatement.Replace("#ORDERBY#", orderClause);
                    _sqlStatement = _sqlStatement.Replace("#PARAMLIST#", paramList);
                    _sqlStatement = _sqlStatement.Replace("#PARAMNAMES#", _paramNames);

                    // Each dictionary entry is bound under its own key. This is the same set whose
                    // names were written into #PARAMNAMES#.
                    foreach (var item in WhereParamters)
                    {
                        wfMgmtDataLayer.Parameters.Add(item.Key, item.Value);
                    }
                    // Any negative StartIndex is sent as -1. Zero and above pass through
                    // unchanged.
                    if (StartIndex >= 0)
                        wfMgmtDataLayer.Parameters.Add("@start", StartIndex);
                    else
                        wfMgmtDataLayer.Parameters.Add("@start", -1);

                    // A MaxPages of 0 or less falls back to 20. For example, PageSize 0 sends
                    // @rowcount 20.
                    if (MaxPages > 0)
                        wfMgmtDataLayer.Parameters.Add("@rowcount", MaxPages);
                    else
                        wfMgmtDataLayer.Parameters.Add("@rowcount", 20);

                    recordCount = 0;
                    using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        // recordCount is filled as an out value by the paging call. It is copied
                        // to TotalPages only after every row has been read.
                        using (var reader = wfMgmtDataLayer.ExecuteCommandTextWithPaging(_sqlStatement, wfMgmtDataLayer.Parameters, "AllProcessInstance", out recordCount))
                        {
                            while (reader.Read())
                            {
                                ProcessInstance procInstance = WorkflowManagementUtils.PopulateProcessInstance(reader);
                                _procInstances.Add(procInstance);
                            }
                                _procInstances.TotalPages = recordCount;
                        }
                    }
                    return _procInstances;
                }
            }

            //Check for an Exception
            catch (Exception ex)
            {
                //The intent is to retry 3x in case of errors. 
                if (retryCount < 3)
                {
                    // Attempts that fail with retryCount 0, 1 or 2 are logged under code 5 with
                    // the retry count and message, and each one calls this method again. That
                    // allows at most four attempts in total, each with a new data layer.
                    logMessage(this.GetType().ToString(), "GetProcessInstancesAll [string[] names]", 5, new string[] { string.Format("Retry Count: {0}  Message: {1}", retryCount.ToString(), ex.Message) });
                    retryCount++;
                    return GetProcessInstancesAll(whereClause, orderClause, paramList, WhereParamters, StartIndex, MaxPages, retryCount);
                }
                // Reached only when retryCount is 3. The last attempt's exception is rethrown, and
                // the public overload then logs it again under 15111.
                logMessage(this.GetType().ToString(), "GetProcessInstancesAll [string[] names]", 15111, new string[] { ex.Message });
                throw;
            }
        }

        #endregion
    }
}

#pragma warning restore 1591
