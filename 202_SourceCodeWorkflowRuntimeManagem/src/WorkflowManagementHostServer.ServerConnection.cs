/*
 * Connects the workflow management host to the services it relies on and answers management
 * requests that arrive as serialized byte buffers. It builds client connections to the workflow
 * server and the role manager from the session's connection string and sends ArchiveX requests
 * over them, switching to pass-through impersonation when the session needs it. It also runs
 * stored procedures for project references, assemblies, object counts, error profiles, user status
 * and worklist sharing. Identity switching is shared across members: RevertToSelf moves the thread
 * to the process identity and ImpersonateLoggedInUser restores the session user, and most methods
 * pair them in finally blocks. The iConnection field is shared state: OpenConnection creates it,
 * PTAImpersonate uses it, and the send methods dispose and null it, so these steps must run in
 * that order within one send.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Text;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Serialization;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using Resources = SourceCode.Workflow.Runtime.Management.Properties.Resources;
using Destination = SourceCode.Workflow.Management.Destination;
using User = SourceCode.Workflow.Client.User;
using WorklistShare = SourceCode.Workflow.Management.WorklistShare;
using WorkType = SourceCode.Workflow.Management.WorkType;
using WorkTypeException = SourceCode.Workflow.Management.WorkTypeException;
using WorkTypes = SourceCode.Workflow.Management.WorkTypes;

namespace SourceCode.Workflow.Runtime.Management
{
    public partial class WorkflowManagementHostServer : IHostableServer, IProvideObjectCount
    {
        /// <summary>
        /// Returns a role-manager server with its connection opened under the process identity; the
        /// session user is impersonated again before returning. If setup fails, the exception is
        /// logged and rethrown, and the session user is still re-impersonated.
        /// </summary>
        private UserRoleManagerServer GetUserRoleManagerServer(bool isPassThrough)
        {
            RevertToSelf();
            try
            {
                var server = new UserRoleManagerServer();
                server.CreateConnection();
                var scBuilder = new SCConnectionStringBuilder(_securityManager.GetSessionConnectionString(_sessionID));
                var newBuilder = new SCConnectionStringBuilder();
                newBuilder.Host = scBuilder.Host;
                newBuilder.Port = scBuilder.Port;
                newBuilder.Integrated = true;
                newBuilder.IsPrimaryLogin = true;
                var newConnStr = new SCConnectionStringBuilder(_securityManager.GetSessionConnectionString(_sessionID));
                // Pass-through forces integrated authentication on; otherwise the Integrated value
                // parsed from the session string is kept, so a session string with
                // Integrated=False and isPassThrough false still opens non-integrated.
                newConnStr.Integrated = isPassThrough ? isPassThrough : newConnStr.Integrated;
                server.Connection.Open(newConnStr.ConnectionString);
                return server;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetUserRoleManagerServer()", 15100, new string[]
                {
                    ex.Message
                });
                // A bare throw keeps the original stack trace for the caller after the message is
                // logged.
                throw;
            }
            finally
            {
                ImpersonateLoggedInUser();
            }
        }

        /// <summary>
        /// Replaces an encrypted password in a connection string with the decrypted one and flips
        /// the EncryptedPassword flag to False, so the string can be used directly. Strings without
        /// the flag are returned unchanged. The flag check is case-insensitive because both sides
        /// are upper-cased first.
        /// </summary>
        private string RemovePasswordEncryption(string connectionString)
        {
            try
            {
                if (connectionString.ToUpper().Contains("ENCRYPTEDPASSWORD=TRUE"))
                {
                    StringBuilder sb = new StringBuilder();
                    // Empty segments such as those from ";;" are dropped, and every kept segment
                    // is written back with a trailing ';', so the result always ends with a
                    // semicolon.
                    string[] split = connectionString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s in split)
                    {
                        // This test must come before the PASSWORD test because "ENCRYPTEDPASSWORD"
                        // also contains "PASSWORD". For example
                        // "Host=h;Password=x;EncryptedPassword=True" becomes
                        // "Host=h;Password=<decrypted>;EncryptedPassword=False;".
                        if (s.ToUpper().Contains("ENCRYPTEDPASSWORD"))
                            sb.Append("EncryptedPassword=False;");
                        else if (s.ToUpper().Contains("PASSWORD"))
                        {
                            sb.Append("Password=");
                            // The password value already in the segment is not read;
                            // DecryptPassword gets the credential from the security manager for
                            // the current session.
                            sb.Append(DecryptPassword());
                            sb.Append(";");
                        }
                        else
                            sb.Append(s).Append(";");

                    }
                    return sb.ToString();
                }
                else
                    return connectionString;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "RemovePasswordEncryption [string connectionString]", 15100, new string[]
                {
                    ex.Message
                });
                throw;
            }
        }

        #region RSA Decryption

        /// <summary>
        /// Uses RSA algorithm for password decryption.
        /// </summary>
        private string DecryptPassword()
        {
#pragma warning disable SCS0006 //Weak Hashing Function: MD5 
            // The provider is declared outside the try so the finally block can clear it whether
            // decryption succeeds or throws.
            System.Security.Cryptography.RSACryptoServiceProvider r = null;
            try
            {
                System.Security.Cryptography.CspParameters cspparams = new System.Security.Cryptography.CspParameters();
                // The machine key store is used instead of a per-user store, so the key container
                // does not depend on the identity the thread is running under.
                cspparams.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;
                r = new System.Security.Cryptography.RSACryptoServiceProvider(_keySize, cspparams);
                // The private key comes from the XML key pair held in _xmlKeyPair; without it
                // Decrypt cannot run.
                r.FromXmlString(_xmlKeyPair);

                //Salt RSACryptoServiceProvider
                var secMgr = _securityManager.GetSessionPrimaryCredentials(_sessionID);
                var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                var data = System.Text.Encoding.UTF8.GetBytes(_xmlKeyPair);
                // The salt is the MD5 hash of the key-pair XML's UTF-8 bytes written as hex with
                // the dashes removed, so it is 32 upper-case hex characters and stays the same as
                // long as the key pair does.
                string salt = BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
                // The session's primary credential label and the salt together select which
                // encrypted credential record the security manager returns.
                var encryptedCreds = _securityManager.GetEncryptedCredentials(_sessionID, secMgr.FullyQualifiedName.Label, salt);

                // The stored password is Base64 text; it is decoded to bytes and decrypted with
                // PKCS#1 v1.5 padding, because false turns OAEP off, and then read back as UTF-8.
                byte[] decrypted = r.Decrypt(Convert.FromBase64String(encryptedCreds.EncryptedPassword), false);
                return System.Text.Encoding.UTF8.GetString(decrypted);
            }
            catch (System.Security.Authentication.AuthenticationException ex)
            {
                throw ex;
            }
            catch (AuthenticationException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (r != null)
                {
                    // Clear releases the key material held by the provider on every path out of
                    // the method.
                    r.Clear();
                    r = null;
                }
            }
#pragma warning restore SCS0006
        }
        #endregion RSA Decryption

        private void OpenConnection(bool isPassThrough)
        {
            // The field is assigned before the try, so a caller's finally that disposes
            // iConnection also covers a connection that failed to connect or authenticate.
            iConnection = new InternalConnection();
            try
            {
                ConnectionSetup cs = new ConnectionSetup();
                var connStr = new SCConnectionStringBuilder(_securityManager.GetSessionConnectionString(_sessionID));
                // Integrated ends up true if either pass-through is active or the session string
                // already asked for it.
                connStr.Integrated = isPassThrough || connStr.Integrated;
                string backupconnectionString = connStr.ToString();
                // Only strings that say the password is encrypted go through
                // RemovePasswordEncryption; the rest are used exactly as rebuilt.
                if (backupconnectionString.ToUpper().Contains("ENCRYPTEDPASSWORD=TRUE"))
                    cs.ConnectionString = RemovePasswordEncryption(backupconnectionString);
                else
                    cs.ConnectionString = backupconnectionString;

                // The port from _serverPort replaces whatever port the session connection string
                // held.
                cs.ConnectionParameters[ConnectionSetup.ParamKeys.Port] = _serverPort.ToString();
                // Connect must finish before Authenticate; later calls on iConnection assume both
                // have run.
                iConnection.Connect(cs.ConnectionParameters);
                iConnection.Authenticate();
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "OpenConnection [string[] names]", 15100, new string[]
                {
                    ex.Message
                });
                throw ex;
            }
        }

        /// <summary>
        /// Forwards to the delegate stored in _sendArchiveXFunc, passing the caller's message type
        /// through unchanged.
        /// </summary>
        private bool SendArchiveX(ArchiveX sendArchive, MessageType type)
        { return _sendArchiveXFunc(sendArchive, type); }

        /// <summary>
        /// Sends one request on a fresh connection and reports success. The steps are: read the
        /// session user, revert identity if pass-through is active, open the connection, ask the
        /// server to impersonate the user if needed, send, then restore identity and dispose the
        /// connection.
        /// </summary>
        private bool SendArchiveXInternal(ArchiveX sendArchive, MessageType type)
        {
            bool impersonateUser = false;
            bool isPassThrough = false;
            try
            {
                var session = _sessionManager.GetActiveSession(_sessionID);
                // The owner name is read before any identity change so it still names the session
                // user.
                string userName = session.Owner.PrimaryCredential.FullyQualifiedName.FullName;
                if (session.IsPassThroughActive)
                {
                    isPassThrough = true;
                    // Under pass-through the connection is opened as the process identity with
                    // integrated authentication, and the server is then asked to act for the user.
                    this.RevertToSelf();
                }
                OpenConnection(isPassThrough);
                // Update finalizes the archive buffer before it goes on the wire.
                sendArchive.Update();
                if (isPassThrough)
                    impersonateUser = IsPassThroughAuthentication(userName);
                if (impersonateUser)
                    PTAImpersonate(userName);

                // A Reply type is sent as Message; every other type is sent as given.
                iConnection.Call(sendArchive, type == MessageType.Reply ? MessageType.Message : type);
                return true;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "SendArchiveX [string[] names]", 15100, new string[]
                {
                    ex.Message
                });
                throw;
            }
            finally
            {
                // Identity is restored only when this method reverted it, which keeps the revert
                // and re-impersonate pair balanced.
                if (isPassThrough)
                    this.ImpersonateLoggedInUser();
                if (iConnection != null)
                {
                    // The connection is disposed and the field cleared on every path, so the next
                    // send always builds a new connection.
                    iConnection.Dispose();
                    iConnection = null;
                }
            }
        }

        /// <summary>
        /// Asks the server, over the already open iConnection, to impersonate userName with the
        /// pass-through type. The request holds the connection version, the "ImpersonateUser"
        /// command, the trimmed name, the type as Int16 and a true flag. The reply is read as a
        /// User record followed by a bool. It must run after OpenConnection and before the main
        /// call.
        /// </summary>
        private void PTAImpersonate(string userName)
        {
            ArchiveX sendArchive = new ArchiveX();
            ArchiveX returnArchive = new ArchiveX();
            try
            {
                sendArchive.AddVersion(iConnection.Version);
                sendArchive.AddString("ImpersonateUser");
                sendArchive.AddString(userName.Trim());
                sendArchive.AddInt16((Int16)SourceCode.Workflow.Client.ImpersonationType.PassThrough);
                sendArchive.AddBool(true);
                sendArchive.Update();
                returnArchive = iConnection.CallFunction(sendArchive);
                User user = new SourceCode.Workflow.Client.User(iConnection);
                user.Load(returnArchive);
                // The trailing bool is read so the whole reply is consumed in its field order; its
                // value is not kept.
                returnArchive.GetBool();
            }
            finally
            {
                // Both archives are disposed in the finally even if the call or the parse throws.
                if (sendArchive != null)
                {
                    sendArchive.Dispose();
                    sendArchive = null;
                }
                if (returnArchive != null)
                {
                    returnArchive.Dispose();
                    returnArchive = null;
                }
            }
        }

        /// <summary>
        /// Overload for callers that need a reply; it forwards to the delegate in
        /// _sendAndReturnArchiveXFunc using the Message type.
        /// </summary>
        private ArchiveX SendAndReturnArchiveX(ArchiveX sendArchive)
        { return _sendAndReturnArchiveXFunc(sendArchive, MessageType.Message); }

        /// <summary>
        /// Uses the same connection, identity and impersonation sequence as SendArchiveXInternal,
        /// but returns the server's reply archive. Callers such as GetServerThreshold dispose that
        /// archive themselves.
        /// </summary>
        private ArchiveX SendAndReturnArchiveX(ArchiveX sendArchive, MessageType type)
        {
            bool impersonateUser = false;
            bool isPassThrough = false;
            try
            {
                var session = _sessionManager.GetActiveSession(_sessionID);
                string userName = session.Owner.PrimaryCredential.FullyQualifiedName.FullName;
                if (session.IsPassThroughActive)
                {
                    isPassThrough = true;
                    this.RevertToSelf();
                }
                OpenConnection(isPassThrough);
                sendArchive.Update();
                if (isPassThrough)
                    impersonateUser = IsPassThroughAuthentication(userName);
                if (impersonateUser)
                    PTAImpersonate(userName);

                // The reply is returned before the finally disposes iConnection, so callers read
                // the returned archive after the connection is already gone.
                return iConnection.Call(sendArchive, type == MessageType.Reply ? MessageType.Message : type);
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "SendArchiveX [string[] names]", 15100, new string[]
                {
                    ex.Message
                });
                throw;
            }
            finally
            {
                if (isPassThrough)
                    this.ImpersonateLoggedInUser();
                if (iConnection != null)
                {
                    iConnection.Dispose();
                    iConnection = null;
                }
            }
        }

        /// <summary>
        /// Convenience overload that sends with the Message type.
        /// </summary>
        private bool SendArchiveX(ArchiveX sendArchive)
        { return SendArchiveX(sendArchive, MessageType.Message); }

        /// <summary>
        /// Decides whether the server must be asked to impersonate userName. An empty name falls
        /// back to the session's primary credential. The answer is true only when the delegation
        /// context is ClientKerberos or ClientAny and the name differs from the current Windows
        /// identity.
        /// </summary>
        private bool IsPassThroughAuthentication(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                userName = _securityManager.GetSessionPrimaryCredentials(_sessionID).FullyQualifiedName.FullName;
            bool isPassThrough = false;
            var context = _securityManager.GetDelegationContextValue();
            if (context == DelegationContext.ClientKerberos || context == DelegationContext.ClientAny)
            {
                string currentUser = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                // The comparison is ordinal and ignores case, so "A\x" and "a\X" count as the same
                // user and give false.
                if (!string.Equals(userName, currentUser, StringComparison.OrdinalIgnoreCase))
                    isPassThrough = true;
            }
            return isPassThrough;
        }

        private string AddUserParameter(Dictionary<string, object> parameters, string parameterList)
        {
            const string key = "@User";
            string user = _sessionManager.CurrentSessionOwner.FQN;

            // Any existing "@User" key, or "@User" anywhere in the list text, is rejected with
            // ArgumentException; the list check is a substring test.
            if (parameters.ContainsKey(key) || (parameterList != null && parameterList.Contains(key)))
                throw new ArgumentException(string.Format("Cannot pass {0}. {1} is generated automatically", key, key));

            // For an empty or whitespace list the result is " @User NVARCHAR(448) "; for "@Id INT"
            // it becomes "@Id INT, @User  NVARCHAR(448) ".
            if (string.IsNullOrWhiteSpace(parameterList))
                parameterList = string.Format(" {0} NVARCHAR(448) ", "@User");
            else
                parameterList += string.Format(", {0}  NVARCHAR(448) ", "@User");

            parameters.Add(key, user);
            return parameterList;
        }

        /// <summary>
        /// Switches the session thread to the process identity through the security manager; pair
        /// it with ImpersonateLoggedInUser.
        /// </summary>
        private void RevertToSelf()
        { _securityManager.RevertSessionUserToSelf(_sessionID); }

        /// <summary>
        /// Restores the session user's identity after a RevertToSelf.
        /// </summary>
        private void ImpersonateLoggedInUser()
        { _securityManager.ImpersonateSessionUser(_sessionID); }

        #region GetProjectReferences

        /// <summary>
        /// Reads a process ID from the request, runs [Server].[mProjectReferencesGet], and returns
        /// an archive holding the version byte followed by a References list. Each entry takes its
        /// file name from the Name column.
        /// </summary>
        public byte[] GetProjectReferences(byte[] bytes)
        {
            WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer();
            dal._workflowTimeout = _workflowTimeout;
            SqlDataReader reader = null;
            try
            {
                // The export-rights check runs before any identity change, so it is evaluated as
                // the session user.
                ValidateAdminExportRights("GetProjectReferences");
                SourceCode.Serialization.ArchiveX receiveArchive = new SourceCode.Serialization.ArchiveX(bytes);
                int procid = receiveArchive.GetInt32();

                dal.ConnectionString = _connectionString;

                dal.Parameters.Add("@ExecutingProcID", procid);
                // Both branches run the same command; integrated mode only adds the switch to the
                // process identity so the database sees that account.
                if (_useIntegrated)
                {
                    RevertToSelf();
                    reader = dal.ExecuteSQLCommand("[Server].[mProjectReferencesGet]", dal.Parameters);
                }
                else
                    reader = dal.ExecuteSQLCommand("[Server].[mProjectReferencesGet]", dal.Parameters);

                receiveArchive = new SourceCode.Serialization.ArchiveX();
                receiveArchive.AddVersion((sbyte)WMVariant.GetProjectReferences); //ProjectReferencesVariant = 16
                References references = new References();
                while (reader.Read())
                {
                    Reference r = new Reference();
                    // The cast requires Name to be a non-null string; a DBNull value throws and
                    // the request fails.
                    r.FileName = (string)reader["Name"];
                    references.Add(r);
                }
                references.Save(receiveArchive);
                receiveArchive.Update();
                return receiveArchive.Buffer;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetProjectReferences [string[] names]", 15114, new string[]
                {
                    ex.Message
                });
                throw ex;
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
                if (dal != null)
                    dal.Dispose();
                // Re-impersonation depends only on _useIntegrated, so it also runs when the rights
                // check threw before any revert happened.
                if (_useIntegrated)
                    ImpersonateLoggedInUser();
            }
        }
        #endregion

        #region GetAssembly

        /// <summary>
        /// Reads a process ID and an assembly name from the request, runs [Server].[mAssemblyGet],
        /// and returns the version byte followed by the assembly bytes from the first row.
        /// </summary>
        public byte[] GetAssembly(byte[] bytes)
        {
            WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer();
            dal._workflowTimeout = _workflowTimeout;
            SqlDataReader reader = null;
            try
            {
                ValidateAdminExportRights("GetAssembly");
                SourceCode.Serialization.ArchiveX receiveArchive = new SourceCode.Serialization.ArchiveX(bytes);
                int procid = receiveArchive.GetInt32();
                string assemblyName = receiveArchive.GetString();

                dal.ConnectionString = _connectionString;
                dal.Parameters.Add("@ExecutingProcID", procid);
                dal.Parameters.Add("@AssemblyName", assemblyName);

                if (_useIntegrated)
                {
                    RevertToSelf();
                    reader = dal.ExecuteSQLCommand("[Server].[mAssemblyGet]", dal.Parameters);
                }
                else
                    reader = dal.ExecuteSQLCommand("[Server].[mAssemblyGet]", dal.Parameters);

                receiveArchive = new SourceCode.Serialization.ArchiveX();
                receiveArchive.AddVersion((sbyte)WMVariant.GetAssemblyVariant); //AssemblyVariant = 16
                // Only the first row is read; an empty result becomes an ApplicationException that
                // names the assembly and process ID, and the catch below logs and rethrows it.
                if (reader.Read())
                    receiveArchive.AddByteArray((byte[])reader["Assembly"]);
                else
                    throw new ApplicationException(string.Format(ManagementResources.error_AssemblyNotFound, assemblyName, procid));

                receiveArchive.Update();
                return receiveArchive.Buffer;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetAssembly [string[] names]", 15114, new string[]
                {
                    ex.Message
                });
                throw ex;
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
                if (dal != null)
                    dal.Dispose();
                if (_useIntegrated)
                    ImpersonateLoggedInUser();
            }
        }
        #endregion

        #region IProvideObjectCount Members
        /// <summary>
        /// Returns the licensed user count as the sum of the first column over every row that
        /// [Server].[kGetObjectCounts] returns; no rows gives 0.
        /// </summary>
        public int GetUserObjectCount()
        {
            int iTotal = 0;
            // Impersonating the zero token reverts the thread to the process identity for the
            // whole using block.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString);
                SqlDataReader reader = null;
                try
                {
                    if (_useIntegrated)
                        RevertToSelf();
                    reader = dal.ExecuteReader("[Server].[kGetObjectCounts]", dal.Parameters);
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                            iTotal += Convert.ToInt32(reader[0]);
                    }
                    return iTotal;
                }
                catch(Exception ex)
                {
                    logMessage(GetType().ToString(), "GetAssembly [string[] names]", 15114, new string[]
                    {
                    ex.Message
                    });
                    throw ex;
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                    if (dal != null)
                        dal.Dispose();
                    if (_useIntegrated)
                        ImpersonateLoggedInUser();
                }
            }
        }

        #endregion IProvideObjectCount Members

        #region IHostableType - Object Count
        public LicensedObjectType ObjectType
        {
            get
            {
                // Counts returned by GetUserObjectCount are reported as users for licensing.
                return LicensedObjectType.Users;
            }
        }
        #endregion IHostableType - Object Count

        #region ErrorProfiles

        /// <summary>
        /// Gets a list of Error profiles
        /// </summary>
        /// <param name="userName">The name of the user</param>
        /// <param name="errorProfileId">The error profile id</param>
        private ErrorProfiles ErrorProfilesGet(string userName = null, int? errorProfileId = null)
        {
            using (var service = new WorkflowManagementDataLayer())
            {
                // The timeout and connection string must be set before the command runs.
                service._workflowTimeout = _workflowTimeout;
                service.ConnectionString = _connectionString;

                // Each filter is added only when supplied; with neither, the procedure gets no
                // parameters.
                if (!string.IsNullOrEmpty(userName))
                    service.Parameters.Add("@User", userName);
                if (errorProfileId.HasValue)
                    service.Parameters.Add("@ErrorProfileId", errorProfileId);
                var errorProfileList = new ErrorProfiles();
                // A null using target is allowed, so without integrated mode the identity is left
                // as is. With it, the process identity stays in effect until the reader is
                // disposed, because the inner using closes first.
                using (_useIntegrated ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                using (var reader = service.ExecuteSQLCommand("[Server].[mErrorProfilesGet]", service.Parameters))
                {
                    while (reader.Read())
                    {
                        // One profile is built per row, and rows are added in the order the reader
                        // returns them.
                        var errorProfile = WorkflowManagementUtils.PopulateErrorProfile(reader);
                        errorProfileList.Add(errorProfile);
                    }
                }
                return errorProfileList;
            }
        }
        #endregion ErrorProfiles

        #region Process / Activity Instance Threshold Configs

        /// <summary>
        /// Sets the Process / Activity Instance Threshold Configs for a given <see cref="global::SourceCode.Workflow.Management.ProcSet"/> ID.
        /// </summary>
        /// <param name="procSetId">The Process Set ID.</param>
        /// <param name="config">The configuration object.</param>
        /// <exception cref="ArgumentNullException"><paramref name="config"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="procSetId"/> is <c>0</c> or negative.</exception>
        public void SetProcSetThreshold(int procSetId, IProcessSetConfig config)
        {
            if (procSetId <= 0)
                throw new ArgumentOutOfRangeException(nameof(procSetId));
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            // The using declaration disposes the archive when the method ends, which is after the
            // send completes.
            using var sendArchiveX = new ArchiveX();
            // All threshold requests share this version byte; the command string that follows
            // tells them apart.
            sendArchiveX.AddVersion((sbyte)WMVariant.SetServerThreshold);
            sendArchiveX.AddString("SetProcSetThreshold");
            sendArchiveX.AddInt32(procSetId);
            sendArchiveX.AddInt32(config.ProcInstCountLimit);
            // Durations travel as Int64 ticks, so one hour is sent as 36,000,000,000.
            sendArchiveX.AddInt64(config.ProcInstCountDuration.Ticks);
            sendArchiveX.AddInt32(config.ActInstCountLimit);
            sendArchiveX.AddInt64(config.ActInstCountDuration.Ticks);
            sendArchiveX.Update();

            // GetProcSetThreshold reads its reply in this same Int32, Int64, Int32, Int64 layout
            // of limits and durations.
            this.SendArchiveX(sendArchiveX);
        }

        /// <summary>
        /// Gets the Process / Activity Instance Threshold Configs for a given <see cref="global::SourceCode.Workflow.Management.ProcSet"/> ID.
        /// </summary>
        /// <param name="procSetId">The Process Set ID.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="procSetId"/> is <c>0</c> or negative.</exception>
        public IProcessSetConfig GetProcSetThreshold(int procSetId)
        {
            if (procSetId <= 0)
                throw new ArgumentOutOfRangeException(nameof(procSetId));

            using var sendArchiveX = new ArchiveX();
            sendArchiveX.AddVersion((sbyte)WMVariant.SetServerThreshold);
            sendArchiveX.AddString("GetProcSetThreshold");
            sendArchiveX.AddInt32(procSetId);
            sendArchiveX.Update();

            // The reply archive is owned here and disposed at the end of the method, after the
            // values are copied out.
            using var receiveArchiveX = this.SendAndReturnArchiveX(sendArchiveX);
            // Object initializer assignments run in textual order, so the four reads consume the
            // reply fields in the order they appear here.
            return new ProcessSetConfiguration
            {
                ProcInstCountLimit = receiveArchiveX.GetInt32(),
                ProcInstCountDuration = TimeSpan.FromTicks(receiveArchiveX.GetInt64()),
                ActInstCountLimit = receiveArchiveX.GetInt32(),
                ActInstCountDuration = TimeSpan.FromTicks(receiveArchiveX.GetInt64())
            };
        }

        /// <summary>
        /// Clears the Process / Activity Instance Threshold Configs for a given <see cref="global::SourceCode.Workflow.Management.ProcSet"/> ID.
        /// </summary>
        /// <param name="procSetId">The Process Set ID.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="procSetId"/> is <c>0</c> or negative.</exception>
        public void ClearProcSetThreshold(int procSetId)
        {
            if (procSetId <= 0)
                throw new ArgumentOutOfRangeException(nameof(procSetId));

            using var sendArchiveX = new ArchiveX();
            sendArchiveX.AddVersion((sbyte)WMVariant.SetServerThreshold);
            sendArchiveX.AddString("ClearProcSetThreshold");
            sendArchiveX.AddInt32(procSetId);
            // Only the ID is sent; no limit or duration values go with a clear request.
            sendArchiveX.Update();

            this.SendArchiveX(sendArchiveX);
        }

        /// <summary>
        /// Sets the Process / Activity Instance Threshold Configs for the Server.
        /// </summary>
        /// <param name="config">The configuration object.</param>
        /// <exception cref="ArgumentNullException"><paramref name="config"/> is <see langword="null"/>.</exception>
        public void SetServerThreshold(IProcessSetConfig config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            using var sendArchiveX = new ArchiveX();
            sendArchiveX.AddVersion((sbyte)WMVariant.SetServerThreshold);
            sendArchiveX.AddString("SetServerThreshold");
            // The server-wide request has the same field layout as SetProcSetThreshold, without
            // the process set ID.
            sendArchiveX.AddInt32(config.ProcInstCountLimit);
            sendArchiveX.AddInt64(config.ProcInstCountDuration.Ticks);
            sendArchiveX.AddInt32(config.ActInstCountLimit);
            sendArchiveX.AddInt64(config.ActInstCountDuration.Ticks);
            sendArchiveX.Update();

            this.SendArchiveX(sendArchiveX);
        }

        /// <summary>
        /// Gets the Process / Activity Instance Threshold Configs for the Server.
        /// </summary>
        public IProcessSetConfig GetServerThreshold()
        {
            using var sendArchiveX = new ArchiveX();
            sendArchiveX.AddVersion((sbyte)WMVariant.SetServerThreshold);
            sendArchiveX.AddString("GetServerThreshold");
            // The request carries no arguments beyond the command name.
            sendArchiveX.Update();

            using var receiveArchiveX = this.SendAndReturnArchiveX(sendArchiveX);
            return new ProcessSetConfiguration
            {
                ProcInstCountLimit = receiveArchiveX.GetInt32(),
                ProcInstCountDuration = TimeSpan.FromTicks(receiveArchiveX.GetInt64()),
                ActInstCountLimit = receiveArchiveX.GetInt32(),
                ActInstCountDuration = TimeSpan.FromTicks(receiveArchiveX.GetInt64())
            };
        }
        #endregion

        #region User status and worklist sharing
        /// <summary>
        /// Reads a user name and returns that user's actioner status. The reply is the version
        /// byte, a bool that says whether any rows came back, and then one status record per row.
        /// </summary>
        public byte[] GetUserStatus(byte[] bytes)
        {
            WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer();
            SqlDataReader reader = null;
            try
            {
                // Admin rights are checked before the request is parsed, so callers without them
                // get an exception and no query runs.
                ValidateAdminRights();
                SourceCode.Serialization.ArchiveX receiveArchive = new SourceCode.Serialization.ArchiveX(bytes);
                string user = receiveArchive.GetString();
                dal.ConnectionString = _connectionString;
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        reader = dal.GetActionerStatus(user);
                        // The reader is consumed after the session user is re-impersonated, which
                        // also happens if the query throws.
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                    reader = dal.GetActionerStatus(user);
                // The incoming archive is reset and then replaced, so the same variable now holds
                // the reply.
                receiveArchive.Reset();
                receiveArchive = new SourceCode.Serialization.ArchiveX();
                receiveArchive.AddVersion((sbyte)WMVariant.UserStatusShareVariant);
                // The rows flag is written before any record, so an empty result is just the
                // version byte and false.
                if (reader.HasRows)
                {
                    receiveArchive.AddBool(true);
                    while (reader.Read())
                        WorkflowManagementUtils.GetArchiveXUserStatusFromSql(reader, receiveArchive);
                }
                else
                    receiveArchive.AddBool(false);
                receiveArchive.Update();
                return receiveArchive.Buffer;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetUserStatus [byte[] bytes]", 15101, new string[]
                {
                    ex.Message
                });
                throw ex;
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
                if (dal != null)
                    dal.Dispose();
            }
        }

        /// <summary>
        /// Reads a user name and a status ID and sets that status. The reply is the version byte
        /// followed by the bool the data layer returned.
        /// </summary>
        public byte[] SetUserStatus(byte[] bytes)
        {
            WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer();
            try
            {
                ValidateAdminRights();
                SourceCode.Serialization.ArchiveX receiveArchive = new SourceCode.Serialization.ArchiveX(bytes);
                string user = receiveArchive.GetString();
                int statusid = receiveArchive.GetInt32();
                dal.ConnectionString = _connectionString;
                bool result = false;
                if (_useIntegrated)
                {
                    // The identity is restored in an inner finally, so the session user is back
                    // before the reply is built, even if the update throws.
                    RevertToSelf();
                    try
                    {
                        result = dal.SetActionerStatus(user, statusid);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                    result = dal.SetActionerStatus(user, statusid);
                receiveArchive.Reset();
                SourceCode.Serialization.ArchiveX sendArchive = new SourceCode.Serialization.ArchiveX();
                sendArchive.AddVersion((sbyte)WMVariant.UserStatusShareVariant);
                sendArchive.AddBool(result);
                sendArchive.Update();
                return sendArchive.Buffer;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "SetUserStatus [byte[] bytes]", 15101, new string[]
                {
                    ex.Message
                });
                throw ex;
            }
            finally
            {
                if (dal != null)
                    dal.Dispose();
            }
        }

        /// <summary>
        /// Saves a worklist share and all its parts, then cleans up rows that were not part of this
        /// save. Order of work: the share itself, each work type, that type's destination shares,
        /// its exceptions and their shares, orphan removal, instance updates, and a CheckAsync
        /// message per work type. Database IDs returned by each save are written back onto the
        /// objects.
        /// </summary>
        public byte[] ShareWorkList(byte[] bytes)
        {
            WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer();
            try
            {
                ValidateAdminRights();
                SourceCode.Serialization.ArchiveX receiveArchive = new SourceCode.Serialization.ArchiveX(bytes);
                WorklistShare worklist = new WorklistShare();
                worklist.Load(receiveArchive);
                dal.ConnectionString = _connectionString;
                bool result = false;

                if (_useIntegrated)
                    RevertToSelf();
                try
                {
                    // The saved share's ID is stored back so every work type below is linked to
                    // it.
                    worklist._id = dal.UpdateWorklistShare(worklist);
                    result = true;
                    // Each ID list starts with "0," and gets "id," appended per saved row, so two
                    // destinations saved as 5 and 7 give "0,5,7," before TrimTrailingComma runs. A
                    // type with no destinations still gives a non-empty list.
                    StringBuilder sId = new StringBuilder("0,");
                    StringBuilder sSharesId = null;
                    StringBuilder sExceptionsId = null;
                    StringBuilder sExceptionsSharesId = null;
                    int j;
                    for (int i = 0; i < worklist.WorkTypes.Count; i++)
                    {
                        WorkType worktype = worklist.WorkTypes[i];
                        sSharesId = new StringBuilder("0,");
                        sExceptionsId = new StringBuilder("0,");
                        sExceptionsSharesId = new StringBuilder("0,");
                        // The work type is saved first because its new ID is the parent key for
                        // its destination shares and exceptions.
                        sId.Append(worktype._id = j = dal.UpdateWorkType(worklist._userName, worktype, worklist._id)).Append(",");
                        foreach (Destination d in worktype.Destinations)
                            sSharesId.Append(d._id = j = dal.UpdateWorkTypeShare(worktype._id, d)).Append(",");

                        for (int k = 0; k < worktype.WorkTypeExceptions.Count; k++)
                        {
                            WorkTypeException exception = worktype.WorkTypeExceptions[k];
                            sExceptionsId.Append(exception._id = j = dal.UpdateWorkTypeException(worktype._id, exception)).Append(",");
                            // Exception shares are saved with the exception's just-assigned ID as
                            // their parent.
                            foreach (Destination d in exception.Destinations)
                                sExceptionsSharesId.Append(d._id = j = dal.UpdateWorkTypeExceptionShare(exception._id, d)).Append(",");
                        }

                        // The ID lists for this work type's shares, exceptions and exception
                        // shares are passed so the data layer can remove rows not saved in this
                        // pass.
                        dal.RemoveOrphans(worktype._id, TrimTrailingComma(sSharesId).ToString(), TrimTrailingComma(sExceptionsId).ToString(), TrimTrailingComma(sExceptionsSharesId).ToString());
                        // Instances are updated only after the work type's rows are complete.
                        dal.UpdateInstances(worktype._id);

                        //All worklist details are loaded into the database at this point, processing the instances now
                        arx = new ArchiveX();
                        arx.AddVersion((sbyte)WMVariant.GetProjectReferences);
                        arx.AddString("CheckAsync");
                        arx.AddDateTime(DateTime.Now);
                        arx.Update();
                        // One CheckAsync message stamped with the local time is sent per work type
                        // through SendArchiveX, after that type's rows are in the database.
                        SendArchiveX(arx);
                    }
                }
                finally
                {
                    if (_useIntegrated)
                        this.ImpersonateLoggedInUser();
                }
                receiveArchive.Reset();
                receiveArchive = new SourceCode.Serialization.ArchiveX();
                receiveArchive.AddVersion((sbyte)WMVariant.UserStatusShareVariant);
                // Any failure above throws to the catch, so whenever a reply is returned its flag
                // is true.
                receiveArchive.AddBool(result);
                worklist = new WorklistShare();
                // The reply carries a newly constructed WorklistShare, not the one that was loaded
                // and saved.
                worklist.Save(receiveArchive);
                receiveArchive.Update();
                return receiveArchive.Buffer;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "ShareWorkList [byte[] bytes]", 15101, new string[]
                {
                    ex.Message
                });
                throw ex;
            }
            finally
            {
                if (dal != null)
                    dal.Dispose();
            }
        }

        /// <summary>
        /// Reads a user name and removes all of that user's sharing through the data layer. The
        /// reply is the version byte and the result bool.
        /// </summary>
        public byte[] UnShareAll(byte[] bytes)
        {
            WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer();
            try
            {
                ValidateAdminRights();
                SourceCode.Serialization.ArchiveX receiveArchive = new SourceCode.Serialization.ArchiveX(bytes);
                string user = receiveArchive.GetString();
                dal.ConnectionString = _connectionString;
                bool result = false;
                if (_useIntegrated)
                {
                    RevertToSelf();
                    try
                    {
                        result = dal.UnShareAll(user);
                    }
                    finally
                    {
                        ImpersonateLoggedInUser();
                    }
                }
                else
                    result = dal.UnShareAll(user);
                receiveArchive.Reset();
                SourceCode.Serialization.ArchiveX sendArchive = new SourceCode.Serialization.ArchiveX();
                sendArchive.AddVersion((sbyte)WMVariant.UserStatusShareVariant);
                sendArchive.AddBool(result);
                sendArchive.Update();
                return sendArchive.Buffer;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "UnShareAll[byte[] bytes]", 15101, new string[]
                {
                    ex.Message
                });
                throw ex;
            }
            finally
            {
                if (dal != null)
                    dal.Dispose();
            }
        }

        /// <summary>
        /// Returns the work types, with their exceptions, for a user. The reply is the version
        /// byte, a bool that is true when any work types exist, and then the saved WorkTypes list,
        /// which is written even when empty.
        /// </summary>
        public byte[] GetWorkTypes(byte[] bytes)
        {
            WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer();
            try
            {
                ValidateAdminRights();
                SourceCode.Serialization.ArchiveX receiveArchive = new SourceCode.Serialization.ArchiveX(bytes);
                WorkTypes worktypes = new WorkTypes();
                // The request holds two strings; this first one is read into user, and the second,
                // read in the loop below, is what selects the work types.
                string user = receiveArchive.GetString();
                dal.ConnectionString = _connectionString;
                if (_useIntegrated)
                    RevertToSelf();
                try
                {
                    // Each work type is added first and then filled with the exceptions stored
                    // under its ID.
                    foreach (WorkType w in dal.GetWorkTypes(receiveArchive.GetString(), 0))
                    {
                        worktypes.Add(w);
                        foreach (WorkTypeException ws in dal.GetWorkTypeExceptions(w._id))
                            w.WorkTypeExceptions.Add(ws);
                    }
                }
                finally
                {
                    if (_useIntegrated)
                        ImpersonateLoggedInUser();
                }
                receiveArchive.Reset();
                receiveArchive = new SourceCode.Serialization.ArchiveX();
                receiveArchive.AddVersion((sbyte)WMVariant.UserStatusShareVariant);
                // The flag only reports whether the list is empty; the list itself is serialized
                // either way.
                if (worktypes.Count > 0)
                    receiveArchive.AddBool(true);
                else
                    receiveArchive.AddBool(false);
                worktypes.Save(receiveArchive);
                receiveArchive.Update();
                return receiveArchive.Buffer;
            }
            catch (Exception ex)
            {
                logMessage(GetType().ToString(), "GetWorkTypes[byte[] bytes]", 15101, new string[]
                {
                    ex.Message
                });
                throw ex;
            }
            finally
            {
                if (dal != null)
                    dal.Dispose();
            }
        }

        #endregion User status and worklist sharing

    }
}
