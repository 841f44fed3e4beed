/*
 * Exposes the hosted workflow management service's availability-zone and user-zone administration,
 * its host lifecycle hooks, rights checks, permission lookups and user and group resolution. Most
 * public zone calls check the session owner's admin rights through the server marshaller (the
 * default-zone read also accepts export rights), revert to the service identity, point the static
 * AvailabilityZones helper at this server's connection string, make the call and re-impersonate
 * the caller in a finally block; failures are logged with code 15101 and rethrown. Init has to run
 * first, because it captures the logger, security, session and configuration contexts and loads
 * the connection strings, port and timeouts. Permission lookups run stored procedures through the
 * data layer, switching to the process identity only when the connection uses integrated security,
 * and user and group resolution closes its user role manager connection after each call.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Authentication;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Linq;
using System.Security.Permissions;
using SourceCode.Logging;
using SourceCode.Logging.Configuration;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Kernel;
using SourceCode.Hosting.Security;
using SourceCode.Data;
using SourceCode.Utilities.Encryption;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Hosting.Client;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Execution;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Workflow.Management.Messaging;
using SourceCode.Workflow.Runtime.Management;
using SourceCode.Workflow.Security;
using SourceCode.HostClientAPI;
using Resources = SourceCode.Workflow.Runtime.Management.Properties.Resources;
using Process = SourceCode.Workflow.Management.Process;

namespace SourceCode.Workflow.Runtime.Management
{
	    #region WorkflowManagementHostServer Class

	    /// <summary>
	    /// Workflow Management Host Server - this class is the atual Hostable Service for the Workflow Server.
	    /// </summary>
        public partial class WorkflowManagementHostServer : IHostableServer, IProvideObjectCount
        {

            #region AvailabilityZone
            #region AvailabilityZonePublic
            /// <summary>
            /// Creates a zone after the caller passes the admin check. Most zone and user-zone
            /// methods below follow the same shape: check rights, revert, set the connection
            /// string, call the helper, re-impersonate in finally, log and rethrow on failure.
            /// </summary>
            public void ZoneCreateNew(AvailabilityZone zone)
            {
                try
                {
                    // Rights are checked before the identity switch, so a refused caller never
                    // reaches the data layer; the thrown exception lands in the outer catch, which
                    // logs it like any other failure.
                    ValidateAdminRights();

                    // The data access below runs under the service identity, so it reverts from
                    // the caller first. The finally block restores the caller's identity, also on errors.
                    this.RevertToSelf();
                    try
                    {
                        // AvailabilityZones keeps its connection string in a static member, so
                        // each call sets it again right before use instead of relying on the value
                        // assigned when configuration was loaded.
                        AvailabilityZones._connectionString = _connectionString;

                        AvailabilityZones.ZoneCreateNew(zone);
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    // Logs code 15101 with only the exception message as parameter, then rethrows
                    // so the caller still receives the failure.
                    logMessage(this.GetType().ToString(), "ZoneCreateNew [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Loads a zone by name. The return sits inside the try, so the finally still restores
            /// the caller's identity before the zone reaches the caller.
            /// </summary>
            public AvailabilityZone ZoneLoad(string zoneName)
            {
                try
                {
                    ValidateAdminRights();

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;

                        AvailabilityZone zone = AvailabilityZones.ZoneLoad(zoneName);

                        return zone;
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "ZoneLoad [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Saves the given zone object through the static helper under the service identity.
            /// </summary>
            public void ZoneSave(AvailabilityZone zone)
            {
                try
                {
                    ValidateAdminRights();

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;

                        AvailabilityZones.ZoneSave(zone);
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "ZoneSave [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Overload that hands originalZoneName to the helper together with the zone object,
            /// both unchanged.
            /// </summary>
            public void ZoneSave(string originalZoneName, AvailabilityZone zone)
            {
                try
                {
                    ValidateAdminRights();

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;

                        AvailabilityZones.ZoneSave(originalZoneName, zone);
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "ZoneSave [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Reports whether a zone exists. The local starts as false, but a failing lookup
            /// throws rather than returning that default.
            /// </summary>
            public bool ZoneExists(string zoneName)
            {
                try
                {
                    ValidateAdminRights();

                    bool boolZoneExists = false;

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;

                        boolZoneExists = AvailabilityZones.ZoneExists(zoneName);
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }

                    return boolZoneExists;
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "ZoneExists [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Deletes a zone by name under the service identity after the admin check.
            /// </summary>
            public void ZoneDelete(string zoneName)
            {
                try
                {
                    ValidateAdminRights();

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;

                        AvailabilityZones.ZoneDelete(zoneName);
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "ZoneDelete [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Marks the named zone as the default through the static helper, after the admin
            /// check.
            /// </summary>
            public void ZoneSetDefault(string zoneName)
            {
                try
                {
                    ValidateAdminRights();

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;

                        AvailabilityZones.ZoneSetDefault(zoneName);
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "ZoneSetDefault [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }
            /// <summary>
            /// Reads the default zone name. Unlike the other zone methods this goes through
            /// ValidateAdminExportRights, so a caller with export rights but no admin rights is
            /// also accepted.
            /// </summary>
            public string ZoneGetDefault()
            {
                try
                {
                    ValidateAdminExportRights("ZoneGetDefault");

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;

                        string strDefaultZone = AvailabilityZones.ZoneGetDefault();

                        return strDefaultZone;
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "ZoneGetDefault [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Lists the users assigned to a zone. An unknown zone name yields the empty list
            /// created here instead of calling ZoneListUsers.
            /// </summary>
            public List<string> ZoneListUsers(string zoneName)
            {
                try
                {
                    ValidateAdminRights();

                    List<string> usersList = new List<string>();

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;
                        // The existence check and the list call both run in the same reverted
                        // block, against the connection string set just above.
                        if (AvailabilityZones.ZoneExists(zoneName))
                        { usersList = AvailabilityZones.ZoneListUsers(zoneName); }
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }

                    return usersList;
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "ZoneListUsers [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Computes a target date from a start time and a requested duration with the Calculate
            /// overload that takes no zone name.
            /// </summary>
            public DateTime ZoneCalculateEvent(DateTime StartDateTime, TimeSpan DurationRequested)
            {
                try
                {
                    ValidateAdminRights();

                    this.RevertToSelf();
                    try
                    {
                        DateTime requesteddate = Zones.Calculate(StartDateTime, DurationRequested);

                        return requesteddate;
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "ZoneCalculateEvent [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Same calculation bound to a named zone; the static connection string is set before
            /// Zones.Calculate runs.
            /// </summary>
            public DateTime ZoneCalculateEvent(string zonename, DateTime StartDateTime, TimeSpan DurationRequested)
            {
                try
                {
                    ValidateAdminRights();

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;
                        DateTime requesteddate = Zones.Calculate(zonename, StartDateTime, DurationRequested);

                        return requesteddate;
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "ZoneCalculateEvent [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }
            #endregion AvailabilityZonePublic


            #region ZoneUsers Public

            /// <summary>
            /// Assigns a user to a zone by name, under the service identity, after the admin check.
            /// </summary>
            public void UserSetZone(string username, string zonename)
            {
                try
                {
                    ValidateAdminRights();

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;

                        AvailabilityZones.UserSetZone(username, zonename);
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "UserSetZone [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Returns the zone name stored for a user; the value starts as String.Empty and is
            /// replaced by whatever the helper returns.
            /// </summary>
            public string UserGetZone(string username)
            {
                try
                {
                    ValidateAdminRights();

                    String zoneName = String.Empty;

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;

                        zoneName = AvailabilityZones.UserGetZone(username);
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }

                    return zoneName;
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "UserGetZone [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Removes the zone assignment of a user through the static helper.
            /// </summary>
            public void UserDeleteZone(string username)
            {
                try
                {
                    ValidateAdminRights();

                    this.RevertToSelf();
                    try
                    {
                        AvailabilityZones._connectionString = _connectionString;

                        AvailabilityZones.UserDeleteZone(username);
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "UserDeleteZone [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

            /// <summary>
            /// Computes a target date for a user; the user name goes to Zones.Calculate as the
            /// third argument, after start time and duration.
            /// </summary>
            public DateTime UserCalculateEvent(string username, DateTime StartDateTime, TimeSpan DurationRequested)
            {
                try
                {
                    ValidateAdminRights();

                    this.RevertToSelf();
                    try
                    {
                        DateTime requesteddate = Zones.Calculate(StartDateTime, DurationRequested, username);

                        return requesteddate;
                    }
                    finally
                    {
                        this.ImpersonateLoggedInUser();
                    }
                }
                catch (Exception ex)
                {
                    logMessage(this.GetType().ToString(), "UserCalculateEvent [string[] names]", 15101, new string[] { ex.Message });
                    throw ex;
                }
            }

	        #endregion ZoneUsers Public
	        #endregion


            /// <summary>
            /// Gets the server port.
            /// </summary>
            public int GetWorkflowServerPort()
            {
                // The value is read from the workflowServerPort app setting in
                // GetWorkflowServerConfig.
                return _serverPort;
            }

	        /// <summary>
	        /// RegisterRSAKeyPair - Called by the framework to the hosted service has the RSA key - second half no public and private, just pass the full XML key back.
	        /// </summary>
	        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
	        {
		        // Both values are kept in fields as given; nothing in this method parses or checks
		        // the key.
		        _xmlKeyPair = XMLKeyPair;
		        _keySize = KeySize;
	        }

	        public void RegisterSession(string SessionCookie)
	        {
		        // The cookie becomes _sessionID, which the rights checks and session lookups below
		        // pass to the marshaller and the session manager, so it must be registered before
		        // they run.
		        _sessionID = SessionCookie;
	        }

	        #region Security Methods - Hostable Server Marshall Interface

	        /// <summary>
	        /// RequiresAuthenticaton - Called by the framework so the management interface can request all calls to be authenticated.
	        /// </summary>
	        public bool RequiresAuthenticaton()
	        {
		        // Constant true: the framework is told that every call to this service needs an
		        // authenticated session.
		        return true;
	        }

	        /// <summary>
	        /// Init - Called by the framework so the the service can be initialized and read app config settings.
	        /// </summary>
	        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
	        {


		        // The logger is taken only when the host provides one; otherwise _logger stays
		        // null and logMessage silently does nothing.
		        if (ServiceMarshalling.IsServiceHosted(typeof(SourceCode.Logging.Logger).ToString()))
		        {
			        _logger = (SourceCode.Logging.Logger)ServiceMarshalling.GetHostedService(typeof(SourceCode.Logging.Logger).ToString());
		        }
		        // These contexts are the ones the rights checks, session lookups and singleton
		        // marshalling below depend on.
		        _securityManager = ServerMarshaling.GetSecurityManagerContext();
                _sessionManager = ServerMarshaling.GetSessionManagerContext();

                _serverMarshaller = ServerMarshaling;
		        _configMgr = ServerMarshaling.GetConfigurationManagerContext();

                // The archive-sending delegate fields are bound to their methods here, so they are
                // set before any later call goes through them.
                _sendArchiveXFunc = SendArchiveXInternal;
                _sendAndReturnArchiveXFunc = SendAndReturnArchiveX;

		        // Code 15000 marks the start of initialisation, before configuration is read.
		        logMessage(String.Empty, "Init", 15000, new string[] {});
	            // A configuration failure is logged as 15003 and swallowed, so Init returns
	            // normally with settings unset. GetWorkflowServerConfig has already logged 15003
	            // without detail, so this path logs that code twice, the second time carrying the
	            // invalid-config message.
	            try
	            {
		            // Get Connection string and initialise
		            if (GetWorkflowServerConfig())
		            {
			            logMessage(String.Empty, "Init", 15001, new string[] {});
		            }
		            else
		            {
			            throw new Exception(Resources.ex_InvalidConfig);
		            }
	            }
	            catch (Exception ex)
	            {
		            // Message 15003
		            logMessage(String.Empty, "Init", 15003, new string[] { ex.Message });
	            }

            }

            public void Unload()
            {
            }

	        #endregion

	        #region Private Methods

	        /// <summary>
	        /// GetWorkflowServerConfig - Private method that gets the connection strings and other details from the configuration file.
	        /// </summary>
	        /// <returns>Boolean</returns>
	        private bool GetWorkflowServerConfig()
	        {
                // Configuration is read once; after a full success every later call returns true
                // without touching the config file again.
                if(_configInitialized){
                    return true;
                }

                try
                {

                    // A missing WORKFLOWSERVERDB or LogServerDB entry makes the indexer return
                    // null and the ConnectionString read throw, which the catch below turns into a
                    // false result.
                    _connectionString = ConfigurationManager.ConnectionStrings[WORKFLOWSERVERDB].ConnectionString;
                    _logconnectionString = ConfigurationManager.ConnectionStrings["LogServerDB"].ConnectionString;
                    // The static helper is primed only with a non-empty string; the zone methods
                    // set it again on each call anyway.
                    if (!String.IsNullOrEmpty(_connectionString))
                    {
                        AvailabilityZones._connectionString = _connectionString;
                    }
                    SqlConnectionStringBuilder conStrBuild = new SqlConnectionStringBuilder(_connectionString);

                    // This flag decides whether the permission lookups below switch to the process
                    // identity before opening the database.
                    _useIntegrated = conStrBuild.IntegratedSecurity;
                    // Int32.Parse throws on a missing or non-numeric port and the method returns
                    // false. Fields assigned before that keep their values, but _configInitialized
                    // stays false, so a later call reads everything again.
                    _serverPort = Int32.Parse(ConfigurationManager.AppSettings["workflowServerPort"]);

					// An absent ArchiveTimeout falls back to 1000; a present but non-numeric value
					// throws and fails the whole configuration load.
					if (ConfigurationManager.AppSettings["ArchiveTimeout"] != null)
					{
						_archiveTimeout = Int32.Parse(ConfigurationManager.AppSettings["ArchiveTimeout"]);
					}
					else
					{
						_archiveTimeout = 1000;
					}

					// Same rule for WorkflowTimeout, which is copied into each data-layer instance
					// created by the permission lookups.
					if (ConfigurationManager.AppSettings["WorkflowTimeout"] != null)
					{
						_workflowTimeout = Int32.Parse(ConfigurationManager.AppSettings["WorkflowTimeout"]);
					}
					else
					{
						_workflowTimeout = 1000;
					}

                    // Set only after every read above succeeded, which is what makes the early
                    // return at the top valid.
                    _configInitialized = true;

                    return true;
                }
                catch
                {
                    // Logs code 15003 with no parameters; the exception details are dropped here.
                    logMessage(String.Empty, "Init", 15003, new string[]{});
                    return false;
                }
	        }
	        /// <summary>
	        /// logMessage - Logs a message to the logger.
	        /// </summary>
	        private void logMessage(string messageSource, string methodName, int messageCode, string messageParameter)
	        {
		        // Wraps a single parameter in an array and forwards to the array overload.
		        logMessage(messageSource, methodName, messageCode, new string[] { messageParameter });
	        }

	        private void logMessage(string messageSource, string methodName, int messageCode, string[] messageParameters)
	        {
		        // With no logger from the host, nothing is logged and no identity switch happens.
		        if (_logger != null)
		        {

			        // The logger call runs under the service identity; the finally restores the
			        // caller even if logging throws.
			        this.RevertToSelf();
			        try
			        {
				        if (String.IsNullOrEmpty(messageSource))
				        {
					        _logger.LogMessage(messageSource + " [" + methodName + "]", messageCode, messageParameters);
				        }
				        else
				        {
					        _logger.LogMessage("SourceCode.Workflow.Runtime.Management [" + methodName + "]", messageCode, messageParameters);
				        }
			        }
			        finally
			        {
				        this.ImpersonateLoggedInUser();
			        }
		        }
	        }

	        /// <summary>
	        /// LogGeneralException - Private method that logs genral exceptions to the workflows server event log.
	        /// </summary>
	        private void LogGeneralException(Exception ex)
	        {
		        // Writes the exception type, source and message through the logger under the
		        // service identity, then restores the caller in the finally.
		        this.RevertToSelf();
		        try
		        {
			        _logger.LogErrorMessage(ex.GetType().ToString(), ex.Source, ex.Message);
		        }
		        finally
		        {
			        this.ImpersonateLoggedInUser();
		        }
	        }

	        /// <summary>
	        /// WriteToErrorLog - Private method that writes errors to a the error log.
	        /// </summary>
	        private void WriteToErrorLog(string filePath, Exception objException)
	        {
		        // Any failure while writing is swallowed. An exception that was never thrown has a
		        // null TargetSite and StackTrace, so its block stops partway; lines written before
		        // that are still flushed when the writer is disposed.
		        try
		        {

			        // The true argument opens the file for appending, creating it if absent, so
			        // each call adds one block ending in the separator line.
			        using (StreamWriter sw = new StreamWriter(filePath, true))
			        {
				        sw.WriteLine("Source    : " + objException.Source.ToString().Trim());
				        sw.WriteLine("Method    : " + objException.TargetSite.Name.ToString());
				        sw.WriteLine("Date    : " + DateTime.Now.ToShortDateString());
				        sw.WriteLine("Time    : " + DateTime.Now.ToLongTimeString());
				        sw.WriteLine("Error    : " + objException.Message.ToString().Trim());
				        sw.WriteLine("Stack Trace    : " + objException.StackTrace.ToString().Trim());
				        sw.WriteLine("^^-------------------------------------------------------------------^^");
			        }
		        }
		        catch
		        {
		        }
	        }

	        /// <summary>
	        /// GetServerRunningStatus - Private method that determines if the management server is running or not.
	        /// </summary>
	        private void GetServerRunningStatus()
	        {
		        // Sets the flag to true without checking anything.
		        this.IsServerRunning = true;
	        }

	        private static void LogProcAuditCreate(int pid, string user, DateTime date, string descr, ArchiveX ar)
	        {
		        // Writes the audit class marker, then user, date and description in that order;
		        // whatever reads the archive has to consume the fields in the same sequence.
		        ar.AddByte((byte)(int)ArchiveClasses.ProcInstAudit);
		        ar.AddString(user);
		        ar.AddDateTime(date);
		        ar.AddString(descr);
		        return;
	        }
	        private static void LogProcInstDelete(int pid, bool deletelog, ArchiveX ar)
	        {
		        // With deletelog set, a single ProcInstDeleteAll event byte is written and no
		        // class byte; otherwise two bytes go out, the ProcInst class marker followed by
		        // the ProcInstDelete event.
		        if (deletelog)
		        {
			        ar.AddByte((byte)(int)ArchiveEvents.ProcInstDeleteAll);
		        }
		        else
		        {
			        ar.AddByte((byte)(int)ArchiveClasses.ProcInst);
			        ar.AddByte((byte)(int)ArchiveEvents.ProcInstDelete);
		        };
		        return;
	        }
	        private static void LogProcInstStatusSave(int pid, ProcInstStatus status, ArchiveX ar)
	        {
		        ar.AddByte((byte)(int)ArchiveClasses.ProcInst);
		        // The status enum value is cast to a byte in an unchecked context, so only its low
		        // eight bits are written; a value of 257, for example, would be stored as 1.
		        ar.AddByte((byte)(int)status);
		        return;
	        }

	        /// <summary>
	        /// Checks a given user FQN against the server singleton's VerifyAdminUser, passing
	        /// _sessionID; a false result throws the invalid-admin-rights message formatted with
	        /// that user.
	        /// </summary>
	        private void ValidateAdminRights(string user)
	        {
		        try
		        {
			        if (!(bool)_serverMarshaller.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { user }, _sessionID))
			        {
				        // send message when user has no rights 
				        throw new Exception(String.Format(Resources.ex_InvalidAdminRights, user));
			        }
		        }
		        catch (Exception ex)
		        {
			        throw ex;
		        }
	        }

	        /// <summary>
	        /// Same check for the owner of the current session, whose FQN comes from the primary
	        /// credentials the security manager holds for _sessionID.
	        /// </summary>
	        private void ValidateAdminRights()
	        {
		        try
		        {
			        var ownerFQN = _securityManager.GetSessionPrimaryCredentials(_sessionID).FullyQualifiedName.FQN;

			        if (!(bool)_serverMarshaller.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { ownerFQN }, _sessionID))
			        {
				        // send message when user has no rights 
				        throw new Exception(String.Format(Resources.ex_InvalidAdminRights, ownerFQN));
			        }
		        }
		        catch (Exception ex)
		        {
			        throw ex;
		        }
	        }

            /// <summary>
            /// Reads the current user's process permissions for the process tied to an error id,
            /// through the mGetUserErrorProcPermissions stored procedure.
            /// </summary>
            private ProcSetPermissions GetUserErrorProcPermissions(string userFQN, int errorID)
            {
                using (WorkflowManagementDataLayer dalMG = new WorkflowManagementDataLayer())
                {
                    dalMG._workflowTimeout = this._workflowTimeout;
                    dalMG.ConnectionString = _connectionString;
                    dalMG.Parameters.Add("@ErrorID", errorID);
                    dalMG.Parameters.Add("@User", userFQN);
                    var perm = new ProcSetPermissions();

                    // WindowsIdentity.Impersonate(IntPtr.Zero) switches the thread to the process
                    // identity until the context is disposed at the end of the using. With SQL
                    // authentication the expression is null, which using accepts without disposing
                    // anything, so the current identity stays.
                    using (var impersonate = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                    {
                        using (SqlDataReader drErrorPerms = dalMG.ExecuteSQLCommand("[Server].[mGetUserErrorProcPermissions]", dalMG.Parameters))
                        {
                            // Only the first row is read; with no row the permissions object is
                            // returned as constructed.
                            if (drErrorPerms.Read())
                            {
                                FillProcPermissions(perm, drErrorPerms);

                                // ProcSetID is set from the row only when the column is not null,
                                // since the error id alone does not supply it.
                                if (drErrorPerms["ProcSetID"] != DBNull.Value)
                                    perm.ProcSetID = Convert.ToInt32(drErrorPerms["ProcSetID"]);
                            }
                        }
                    }

                    return perm;


                }
            }

	        /// <summary>
	        /// Reads the user's permissions on one process set; ProcSetID is preset to the
	        /// requested id, so it is kept even when no row comes back.
	        /// </summary>
	        private ProcSetPermissions GetUserProcSetPermissions(string userFQN, int procSetId, string procSetName = null)
	        {
                using (WorkflowManagementDataLayer dalMG = new WorkflowManagementDataLayer())
                {
                    dalMG._workflowTimeout = this._workflowTimeout;
                    dalMG.ConnectionString = _connectionString;
			        dalMG.Parameters.Add("@ProcSetId", procSetId);
			        dalMG.Parameters.Add("@User", userFQN);
                    // The optional name parameter is added only when non-empty, so the procedure
                    // receives it only for callers that pass a name.
                    if(!string.IsNullOrEmpty(procSetName))
			            dalMG.Parameters.Add("@ProcSetName", procSetName);

			        var perm = new ProcSetPermissions();
			        perm.ProcSetID = procSetId;

			        using (var impersonate = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
			        {
				        using (SqlDataReader drProcSet = dalMG.ExecuteSQLCommand("[Server].[mGetUserProcSetPermissions]", dalMG.Parameters))
				        {
					        if (drProcSet.Read())
					        {
						        FillProcPermissions(perm, drProcSet);
					        }
				        }
			        }

			        return perm;

                }
	        }

	        /// <summary>
	        /// Copies the five permission flags from the current row. A null column leaves that
	        /// flag at its existing value; a column missing from the result set makes the reader's
	        /// indexer throw IndexOutOfRangeException.
	        /// </summary>
	        private static void FillProcPermissions(ProcSetPermissions perm, SqlDataReader dr)
	        {
		        if (dr["Admin"] != DBNull.Value)
			        perm.Admin = Convert.ToBoolean(dr["Admin"]);
		        if (dr["Start"] != DBNull.Value)
			        perm.Start = Convert.ToBoolean(dr["Start"]);
		        if (dr["View"] != DBNull.Value)
			        perm.View = Convert.ToBoolean(dr["View"]);
		        if (dr["ViewPart"] != DBNull.Value)
			        perm.ViewPart = Convert.ToBoolean(dr["ViewPart"]);
		        if (dr["ServerEvent"] != DBNull.Value)
			        perm.ServerEvent = Convert.ToBoolean(dr["ServerEvent"]);
	        }

	        /// <summary>
	        /// Reads the user's permissions for the process set that owns a given process instance,
	        /// taking ProcSetID from the row.
	        /// </summary>
	        private ProcSetPermissions GetUserProcInstPermissions(int ProcInstId, string userFQN)
	        {
                using (WorkflowManagementDataLayer dalMG = new WorkflowManagementDataLayer())
                {
                    dalMG._workflowTimeout = this._workflowTimeout;
                    dalMG.ConnectionString = _connectionString;
			        dalMG.Parameters.Add("@ProcInstId", ProcInstId);
			        dalMG.Parameters.Add("@User", userFQN);

			        var perm = new ProcSetPermissions();

			        using (var impersonate = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
			        {
				        using (SqlDataReader drProcSet = dalMG.ExecuteSQLCommand("[Server].[mGetUserProcInstPermissions]", dalMG.Parameters))
				        {
					        if (drProcSet.Read())
					        {
						        FillProcPermissions(perm, drProcSet);
						        if (drProcSet["ProcSetID"] != DBNull.Value)
							        perm.ProcSetID = Convert.ToInt32(drProcSet["ProcSetID"]);
					        }
				        }
			        }

			        return perm;


                }

	        }

	        /// <summary>
	        /// Reads the user's permissions for a process identified by its full name, taking
	        /// ProcSetID from the row.
	        /// </summary>
	        private ProcSetPermissions GetUserProcFullNamePermissions(string userFQN, string procFullName)
	        {
                using (WorkflowManagementDataLayer dalMG = new WorkflowManagementDataLayer())
                {
                    dalMG._workflowTimeout = this._workflowTimeout;
                    dalMG.ConnectionString = _connectionString;
			        dalMG.Parameters.Add("@FullName", procFullName);
			        dalMG.Parameters.Add("@User", userFQN);

                    var perm = new ProcSetPermissions();

			        using (var impersonate = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
			        {
				        using (SqlDataReader drProcSet = dalMG.ExecuteSQLCommand("[Server].[mGetUserProcFullNamePermissions]", dalMG.Parameters))
				        {
					        if (drProcSet.Read())
					        {
						        FillProcPermissions(perm, drProcSet);
						        if (drProcSet["ProcSetID"] != DBNull.Value)
							        perm.ProcSetID = Convert.ToInt32(drProcSet["ProcSetID"]);
					        }
				        }
			        }

                    return perm;


                }
	        }

	        /// <summary>
	        /// Passes for users with export rights or admin rights. The &amp;&amp; short-circuits,
	        /// so the admin check is marshalled only when the export check fails, and each check is
	        /// one call to the server singleton.
	        /// </summary>
	        private void ValidateAdminExportRights(string action)
	        {
		        try
		        {
			        string ownerFqn = _securityManager.GetSessionPrimaryCredentials(_sessionID).FullyQualifiedName.FQN;

			        if (!(bool)_serverMarshaller.SingletonMarshal("K2Server", "VerifyExportUser", new object[] { ownerFqn }, _sessionID)
				        && !(bool)_serverMarshaller.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { ownerFqn }, _sessionID))
			        {
				        // send message when user has no rights 
				        throw new Exception(String.Format(Resources.ex_InvalidRights, ownerFqn, action, "Export"));
			        }
		        }
		        catch (Exception ex)
		        {
			        throw ex;
		        }
	        }

	        /// <summary>
	        /// Requires the session owner to hold impersonation rights, checked by the server
	        /// singleton's VerifyImpersonationRights with the owner's FQN.
	        /// </summary>
	        private void ValidateImpersonationRights()
	        {
		        try
		        {
			        string fqn = _securityManager.GetSessionPrimaryCredentials(_sessionID).FullyQualifiedName.FQN;

			        if (!(bool)_serverMarshaller.SingletonMarshal("K2Server", "VerifyImpersonationRights", new object[] { fqn }, _sessionID))
			        {
				        // send message when user has no rights 
				        throw new Exception(String.Format(Resources.ex_InvalidImpersonateRights, fqn));
			        }
		        }
		        catch (Exception ex)
		        {
			        throw ex;
		        }
	        }

	        /// <summary>
	        /// Asks mIsUserProcAdmin whether the user holds process admin rights, converting the
	        /// scalar result with Convert.ToBoolean under the same integrated-security identity
	        /// rule as the lookups above.
	        /// </summary>
	        private bool IsUserProcAdmin(string userFqn)
	        {
                using (WorkflowManagementDataLayer dalMG = new WorkflowManagementDataLayer())
                {
                    dalMG._workflowTimeout = this._workflowTimeout;
                    dalMG.ConnectionString = _connectionString;
			        dalMG.Parameters.Add("@User", userFqn);

			        using (var impersonate = _useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
			        {
				        return Convert.ToBoolean(dalMG.ExecuteScalar("[Server].[mIsUserProcAdmin]", dalMG.Parameters));
			        }
                }
	        }

            private ErrorProfile ValidateErrorProfileRights(int errorProfileId)
            {
                // Loads the profile by id; FirstOrDefault yields null when no profile matches.
                var existingErrorProfile = ErrorProfilesGet(null, errorProfileId).Cast<ErrorProfile>().FirstOrDefault();

                // The default profile needs full admin rights, and this check runs before the
                // existence check below.
                if (errorProfileId == (int)ErrorProfiles.Default_Profile)
                    ValidateAdminRights(); // ONLY WF Admins can edit defatul profile

                if (existingErrorProfile == null)
                {
                    // A missing profile is reported with the same invalid-admin-rights message as
                    // a refusal, so a caller cannot tell the two apart.
                    throw new Exception(string.Format(Resources.ex_InvalidAdminRights, _sessionManager.CurrentSessionOwner.FQN));
                }

                ValidateErrorProfileProcSet(existingErrorProfile.ProcessSetID);

                return existingErrorProfile;
            }

            /// <summary>
            /// Checks run in order: a full admin passes at once; for the global process set a
            /// process admin also passes; any other case needs admin rights on that specific
            /// process set.
            /// </summary>
            private void ValidateErrorProfileProcSet(int procSetId)
            {
                // First test for WF Admin rights - can always pass
                object[] pArgs = new object[] { _sessionManager.CurrentSessionOwner.FQN };
                if ((bool)_serverMarshaller.SingletonMarshal("K2Server", "VerifyAdminUser", pArgs, _sessionID))
                {
                    return; // valid WF admin rights
                }
                // IsUserProcAdmin queries the database only when the id is the global set, because
                // the && short-circuits.
                if (procSetId == (int)ProcessSets.Proc_Global && IsUserProcAdmin(_sessionManager.CurrentSessionOwner.FQN))
                {
                    return; //global sets do not have any invalid rights
                }
                ValidateProcSetAdminRights(procSetId);
            }

            /// <summary>
            /// Throws unless the session owner's permissions on the process set, optionally
            /// narrowed by name, include Admin.
            /// </summary>
            private void ValidateProcSetAdminRights(int procSetId, string procSetName = null)
            {
                var perms = GetUserProcSetPermissions(_sessionManager.CurrentSessionOwner.FQN, procSetId, procSetName);

                if (!perms.Admin)
                {
                    // send message when user has no rights
                    throw new Exception(string.Format(Resources.ex_InvalidAdminRights, _sessionManager.CurrentSessionOwner.FQN));
                }
            }

            /// <summary>
            /// Resolves a process id to its process set and requires admin rights on that set; an
            /// unknown id throws the same rights message.
            /// </summary>
            private void ValidateProcAdminRights(int procID)
	        {
		        Process process = this.GetProcess(procID);
		        if (process == null)
		        {
			        // error, invalid procid specified. indicates viral data or a bug in a client
			        throw new Exception(String.Format(Resources.ex_InvalidAdminRights, _sessionManager.CurrentSessionOwner.FQN));
		        }

                ValidateProcSetAdminRights(process.ProcSetID);
	        }

	        private void GetProcRights()
	        {
	        }

	        private void ResetProcRights()
	        {
	        }
	        #region DisplayName

       

	        /// <summary>
	        /// Turns the admin check into a flag; any exception, including a marshalling failure,
	        /// yields false.
	        /// </summary>
	        public bool IsCurrentUserAdmin()
	        {
		        try
		        {
			        ValidateAdminRights();
		        }
		        catch
		        {
			        return false;
		        }
		        return true;
	        }

	        /// <summary>
	        /// Function to find the groups a specific user belongs to.
	        /// </summary>
	        /// <param name="userName">User to check</param>
	        /// <returns>Collection of group ids</returns>
	        private List<string> ResolveGroup(string userName, bool returnList)
	        {
		        // The FQName parse supplies the Label used to pick the security provider and the
		        // FullName used in the search.
		        FQName objUserFQN = new Hosting.Server.Interfaces.FQName(userName);
		        IHostSession session = this._sessionManager.GetActiveSession(this._sessionID);
		        var userList = new List<string>();
		        UserRoleManagerServer server = GetUserRoleManagerServer(session.IsPassThroughActive);
		        try
		        {
			        // The identity is switched only with integrated security. The outer finally
			        // switches it back under the same condition, also when reading properties fails.
			        if (_useIntegrated)
			        {
				        this.RevertToSelf();
			        }
			        Dictionary<string, Object> props = new Dictionary<string, object>();
			        foreach (var prop in server.QueryUserProperties(objUserFQN.Label))
			        {

				        // Only the property named Resources.propName gets a value, the user's full
				        // name; every other property the provider reports is added with null.
				        if (prop.Key == Resources.propName)
				        {
					        props.Add(prop.Key, objUserFQN.FullName);
				        }
				        else
				        {
					        props.Add(prop.Key, null);
				        }

			        }
			        try
			        {
				        // Collects the GroupID of each group found; a null collection leaves the
				        // list empty.
				        IGroupCollection colGroups = server.FindGroups(objUserFQN.FullName, props, objUserFQN.Label);
				        if (colGroups != null)
				        {
					        foreach (IGroup g in colGroups)
					        {
						        userList.Add(g.GroupID);
					        }
				        }
				        return userList;
			        }
			        catch (Exception ex)
			        {
				        throw ex;
			        }
		        }
		        finally
		        {
			        if (_useIntegrated)
			        {
				        this.ImpersonateLoggedInUser();
			        }
			        // The user role manager connection is closed and disposed on every path,
			        // including failures.
			        if (server != null)
			        {
				        server.Connection.Close();
				        server.Connection.Dispose();
				        server = null;
			        }
		        }
	        }

	        /// <summary>
	        /// Function to resolve a specific group and check whether the calling user is a member
	        /// </summary>
	        /// <param name="userName">Group to Resolve</param>
	        /// <returns>true if user is part of the group</returns>
	        private bool ResolveGroup(string userName)
	        {
		        // Reports whether the calling session's user is among the users found for the
		        // given name.
		        IHostSession session = this._sessionManager.GetActiveSession(this._sessionID);
		        ICredential creds = session.Owner.PrimaryCredential;
		        string callingIusFQN = creds.FullyQualifiedName.FQN;
		        UserRoleManagerServer server = GetUserRoleManagerServer(session.IsPassThroughActive);
		        try
		        {
			        // Unlike the list overload, this one reverts unconditionally, and the finally
			        // re-impersonates unconditionally to match.
			        this.RevertToSelf();
			        Dictionary<string, Object> props = new Dictionary<string, object>();
			        foreach (var prop in server.QueryUserProperties(creds.FullyQualifiedName.Label))
			        {

				        if (prop.Key == Resources.propName)
				        {
					        // The name property carries the account part of the caller's FQN, as
					        // split by GetUserName.
					        props.Add(prop.Key, GetUserName(callingIusFQN));
				        }
				        else
				        {
					        props.Add(prop.Key, null);
				        }

			        }
			        try
			        {
				        IUserCollection colUsers = server.FindUsers(userName, props, creds.FullyQualifiedName.Label);
				        if (colUsers != null)
				        {
					        foreach (IUser user in colUsers)
					        {
						        // UserID is compared with the caller's FQN using an invariant,
						        // case-insensitive comparison, so names that differ only in letter
						        // case still match.
						        if (String.Equals(user.UserID, callingIusFQN, StringComparison.InvariantCultureIgnoreCase))
						        {
							        return true;
						        }
					        }
				        }
				        return false;
			        }
			        catch
			        {
				        // A failing search returns false; an exception from QueryUserProperties is
				        // not caught here and reaches the caller after the finally runs.
				        return false;
			        }
		        }
		        finally
		        {
			        this.ImpersonateLoggedInUser();
			        if (server != null)
			        {
				        server.Connection.Close();
				        server.Connection.Dispose();
				        server = null;
			        }
		        }
	        }

	        /// <summary>
	        /// Function to check if the user is part of a specific role
	        /// </summary>
	        /// <param name="roleName">Role to Check</param>
	        /// <returns>true if user is part of the group</returns>
	        private bool ResolveRole(string roleName)
	        {
		        // Reports whether the session owner is a member of the named role by resolving it
		        // as a queue and comparing each member's UserID, case-insensitively, with the
		        // owner's FQN.
		        IHostSession session = this._sessionManager.GetActiveSession(this._sessionID);
		        string currentFQN = session.Owner.PrimaryCredential.FullyQualifiedName.FQN;
		        UserRoleManagerServer server = GetUserRoleManagerServer(session.IsPassThroughActive);
		        // The revert happens before the try, so the finally's re-impersonation covers
		        // every path from here; any resolve failure yields false.
		        this.RevertToSelf();
		        try
		        {
			        IUserCollection wqueues = server.ResolveQueue(roleName);
			        if (wqueues != null)
			        {
				        foreach (IUser member in wqueues)
				        {
					        if (String.Equals(member.UserID, currentFQN, StringComparison.InvariantCultureIgnoreCase))
					        {
						        return true;
					        }
				        }
			        }
			        return false;
		        }
		        catch
		        {
			        return false;
		        }
		        finally
		        {
			        this.ImpersonateLoggedInUser();
			        if (server != null)
			        {
				        server.Connection.Close();
				        server.Connection.Dispose();
				        server = null;
			        }
		        }
	        }

	        /// <summary>
	        /// Builds a display name from a stored user name.
	        /// </summary>
	        private string FormatName(string userName)
	        {
		        IHostSession session = this._sessionManager.GetActiveSession(this._sessionID);
		        // Label and account are split before any identity switch; GetUserSecurityLabel
		        // does its own revert and restore when it needs the default label.
		        string strSecurityLabel = GetUserSecurityLabel(userName);
		        string strAccountName = GetUserName(userName);
		        if (_useIntegrated)
		        {
			        this.RevertToSelf();
		        }
		        UserRoleManagerServer server = GetUserRoleManagerServer(session.IsPassThroughActive);
		        try
		        {
			        // Anonymous and Everyone, compared case-insensitively through ToUpper, are
			        // returned bare with no label and are not passed to FormatItemName.
			        if (!(string.Equals(strAccountName.ToUpper(), Resources.userAnonymous.ToUpper()))
							&& !(string.Equals(strAccountName.ToUpper(), Resources.userEveryone.ToUpper())))
			        {
				        string strName = server.FormatItemName(strAccountName, strSecurityLabel);
				        // For label L and a provider-formatted name N, the result is "L:N".
				        return String.Format("{0}:{1}", strSecurityLabel, strName);
			        }
			        else
			        {
				        return strAccountName;
			        }
		        }
		        catch (Exception ex)
		        {
			        // Any failure from the provider returns the input name unchanged.
			        return userName;
		        }
		        finally
		        {
			        if (_useIntegrated)
			        {
				        this.ImpersonateLoggedInUser();
			        }
			        if (server != null)
			        {
				        server.Connection.Close();
				        server.Connection.Dispose();
				        server = null;
			        }
		        }

	        }

	        /// <summary>
	        /// Returns the part before the first separator: for "A" + sep + "B" the result is "A".
	        /// A name without the separator gets the security manager's default label, read under
	        /// the service identity.
	        /// </summary>
	        private string GetUserSecurityLabel(string username)
	        {
		        if (username.Contains(Resources.sep))
		        {
			        return username.Substring(0, username.IndexOf(Resources.sep));
		        }
		        else
		        {
			        string strLabel = string.Empty;
			        this.RevertToSelf();
			        try
			        {
				        strLabel = _securityManager.GetDefaultSecurityLabel();
			        }
			        finally
			        {
				        this.ImpersonateLoggedInUser();
			        }
			        return strLabel;
		        }
	        }

	        private string GetUserName(string username)
	        {
		        if (username.Contains(Resources.sep))
		        {
			        // Returns everything after the first separator: for "A" + sep + "B" + sep +
			        // "C" the result is "B" + sep + "C"; a name without it comes back whole.
			        return username.Substring(username.IndexOf(Resources.sep) + 1);
		        }
		        else
		        {
			        return username;
		        }
	        }

	        /// <summary>
	        /// Finds groups for a name written as label, colon, name. Split keeps every part, so
	        /// "L:a:b" searches for "a" under label "L", and a name with no colon makes the [1]
	        /// index throw IndexOutOfRangeException.
	        /// </summary>
	        private IGroupCollection GetUserGroups(string userName)
	        {
		        IHostSession session = this._sessionManager.GetActiveSession(this._sessionID);
		        string[] arrUserGroups = userName.Split(':');
		        Dictionary<String, Object> props = new Dictionary<string, object>();
		        // The search properties Name, Description and Email are all passed with empty
		        // values.
		        props.Add("Name", "");
		        props.Add("Description", "");
		        props.Add("Email", "");

		        return GetUserRoleManagerServer(session.IsPassThroughActive).FindGroups(arrUserGroups[1], props, arrUserGroups[0]);
	        }
	        #endregion

	        #region Permissions Methods

	        #endregion

	        #endregion
        }

	    #endregion

}
