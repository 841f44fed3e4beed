using System;
using SourceCode.Hosting.Common.Interfaces;
using SourceCode.Logging;
using SourceCode.Hosting.Server.Interfaces;
using System.Data.SqlClient;
using SourceCode.HostClientAPI;
using SourceCode.Security.OAuth.Common;
using System.Security.Principal;
using System.Collections.Generic;
using System.Data;
using SourceCode.Security.OAuth.Properties;

/// This class implements management interface class and support following tasks
/// 1. initialize and unload the service
/// 2. peroforming different database tasks
/// 

namespace SourceCode.Security.OAuth
{
    /// <summary>
    /// Implements the host's hostable-server contract: the host drives the lifecycle through Init,
    /// SetDBConnection, RegisterSession and Unload, and every other public method is a data
    /// operation on the shared connection or a call into the OAuth service or security manager.
    /// State is per instance, so each hosted instance needs its own Init and connection.
    /// </summary>
    public class OAuthManagement : SourceCode.Hosting.Server.Interfaces.IHostableServer
    {
        #region Variable Declaration

        /// <summary>
        /// Holds the key from the latest RegisterSession call; Init resets it to an empty string.
        /// </summary>
        private string _sessionCookie;

        /// <summary>
        /// Stays null when no logger is hosted, so every logging call in the class is guarded by a
        /// null check.
        /// </summary>
        private ILogger _logger;
        /// <summary>
        /// The one connection that all data methods share; it is set only through SetDBConnection
        /// and doubles as the lock object, so only one command runs on it at a time from this
        /// class.
        /// </summary>
        private SqlConnection _sqlConnection;
        /// <summary>
        /// Taken from the server marshaling in Init; the configuration lookups and VerifyAdminUser
        /// dereference it, so they depend on Init having run.
        /// </summary>
        private ISecurityManager _securityManager;
        private IServiceMarshalling _serviceMarshalling;
        /// <summary>
        /// Null unless the OAuth service was hosted at Init; GetOAuthResourceID then returns
        /// Guid.Empty and DoOAuthTokenExchange does nothing.
        /// </summary>
        private IOAuthService _oAuthService;
        /// <summary>
        /// Used by VerifyAdminUser to reach the session manager and the singleton admin check;
        /// Unload sets it back to null.
        /// </summary>
        private IServerMarshaling _serverMarshaling;

        #endregion

        #region IManagement Interface Function Implementing

        /// <summary>
        /// Initializes the service component.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            // Clears any key left from earlier, so a reinitialized instance starts without a
            // registered session.
            _sessionCookie = string.Empty;

			// The logger is optional at this point, so the message below is logged only when
			// a logger is hosted.
			if (serviceMarshalling.IsServiceHosted(typeof(ILogger).ToString()))
				_logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));

            // The check uses the service's full type name as a string while the fetch uses the
            // IOAuthService interface type; when the check fails the field stays null and
            // dependent calls fall back as described on the field.
            if (serviceMarshalling.IsServiceHosted("SourceCode.Security.OAuth.Service.OAuthService"))
                _oAuthService = (IOAuthService)serviceMarshalling.GetHostedService(typeof(IOAuthService));

            // Logs the initialization with the runtime type name as the single message argument;
            // skipped when no logger was found above.
            if (_logger != null)
                _logger.LogMessage(this.GetType().ToString() + "[Init]",
                (long)OAuthServiceError.InstanceInitialized,
                new string[] { this.GetType().ToString() });
            // The security manager context is fetched once here and reused for configuration reads
            // and for the session credential lookup in VerifyAdminUser.
            _securityManager = serverMarshaling.GetSecurityManagerContext();
            _serviceMarshalling = serviceMarshalling;
            _serverMarshaling = serverMarshaling;
        }

        /// <summary>
        /// Hosted service calls this method to pass active database connection
        /// </summary>
        /// <param name="sqlConnection"></param>
        public void SetDBConnection(SqlConnection sqlConnection)
        {
            // Only the reference is stored; the connection is not opened here, so it must already
            // be open before any data method runs its command. Passing null puts every data method
            // on its not-connected exception path.
            _sqlConnection = sqlConnection;
        }

        /// <summary>
        /// UnInitializes the service component.
        /// </summary>
        public void Unload()
        {
            // Only the server marshaling reference is released; afterwards VerifyAdminUser throws
            // inside its try block, which is caught, so every later admin check ends in
            // UnauthorizedAccessException. The connection and the other references stay in place.
            _serverMarshaling = null;
        }

        /// <summary>
        /// Registers a session for use with server and subsequent operations.
        /// They can be thought of as counting references.
        /// If a service requires authentication it can expect to receive a session key here.
        /// We recommend session refreshing by start of each call to prevent session getting expired.
        /// </summary>
        /// <param name="sessionCookie">Session key</param>
        public void RegisterSession(string sessionCookie)
        {
            // Overwrites the stored key on each call; the admin check reads the cookie from the
            // session manager, not from this field.
            _sessionCookie = sessionCookie;
        }

        /// <summary>
        /// Registers the rsa key pair, using the xml and the key size provided.
        /// </summary>
        /// <param name="xmlKeyPair">The XML key pair.</param>
        /// <param name="keySize">Size of the key.</param>
        public void RegisterRSAKeyPair(string xmlKeyPair, int keySize)
        {
        }

        /// <summary>
        /// Requires the authenticaton.
        /// </summary>
        /// <returns></returns>
        public bool RequiresAuthenticaton()
        {
            // Returns true unconditionally, so the host treats this component as one that receives
            // a session key through RegisterSession.
            return true;
        }

        #endregion

        #region Public Functions for OAuth Resource Type a.k.a OAuthTypes table

        /// <summary>
        /// Gets the list of oauth resources.
        /// </summary>
        /// <returns></returns>
        public List<string> GetListOfOAuthResources()
        {
            // Filled only on the connected path; an unconnected instance throws instead of
            // returning it.
            List<string> resources = new List<string>();
            if (_sqlConnection != null)
            {
                // Locking the shared connection keeps commands from concurrent callers from
                // running on it together; the lock is released when the method returns from inside
                // the block or an exception leaves it.
                lock (_sqlConnection)
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A parameterless procedure; the names it returns are read from the Name
                        // column.
                        cmd.CommandText = "[Authorization].[GetOAuthResourceNames]";
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A NULL Name reads as an empty string through ToString, so both
                                // NULL and empty names are skipped; rows named A, NULL and B give
                                // the list A, B.
                                if (!string.IsNullOrEmpty(reader["Name"].ToString()))
                                    resources.Add(reader["Name"].ToString());
                            }
                            // Returning inside the using blocks disposes the reader and command
                            // and releases the lock before the caller gets the list.
                            return resources;
                        }
                    }
                }
            }
                // Reached only when the connection is null, since the connected branch always
                // returns.
                throw new Exception("HostServer DB not connected..");
        }

        /// <summary>
        /// Resolves a resource name to its id through the OAuth service, not through this class's
        /// connection; without a hosted service it returns Guid.Empty, and the token replacement
        /// methods below then send that empty id to their procedures.
        /// </summary>
        public Guid GetOAuthResourceID(string resourceName)
        {
            if (_oAuthService != null)
                return _oAuthService.GetOAuthResourceID(resourceName);
            return Guid.Empty;
        }

        /// <summary>
        /// Adds the type of the oauth resource.
        /// </summary>
        /// <param name="resourceType">Type of the resource.</param>
        /// <returns></returns>
        public bool AddOAuthResourceType(OAuthResourceType resourceType)
        {
            // Never set to false, so the method returns true whenever it returns at all; database
            // errors surface as exceptions from ExecuteNonQuery instead of a false result.
            bool success = true;
                if (_sqlConnection != null)
                {
                    lock (_sqlConnection)
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = _sqlConnection;
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.CommandText = "[Authorization].[AddOAuthResourceType]";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Name", resourceType.Name);
                            // Empty or null optional strings are sent as DBNull so the row stores
                            // NULL; the read methods turn those NULLs back into empty strings, so
                            // a description of "" round-trips as "".
                            cmd.Parameters.AddWithValue("@Description", string.IsNullOrEmpty(resourceType.Description) ? (object)DBNull.Value : resourceType.Description);
                            cmd.Parameters.AddWithValue("@Extension", string.IsNullOrEmpty(resourceType.Extension) ? (object)DBNull.Value : resourceType.Extension);
                            // The three numeric settings are sent as they are, with no range check
                            // in this method.
                            cmd.Parameters.AddWithValue("@RefreshTokenExpiration", resourceType.RefreshTokenExpiration);
                            cmd.Parameters.AddWithValue("@ExpirationWarningDays", resourceType.ExpirationWarningDays);
                            cmd.Parameters.AddWithValue("@InvalidMessageDelayMinutes", resourceType.InvalidMessageDelayMinutes);
                            cmd.Parameters.AddWithValue("@ExpiringMessage", string.IsNullOrEmpty(resourceType.ExpiringMessage) ? (object)DBNull.Value : resourceType.ExpiringMessage);
                            cmd.Parameters.AddWithValue("@InvalidMessage", string.IsNullOrEmpty(resourceType.InvalidMessage) ? (object)DBNull.Value : resourceType.InvalidMessage);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                    throw new Exception("HostServer DB not connected..");
                return success;    
        }

        /// <summary>
        /// Gets the type of the oauth resource.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns></returns>
        public OAuthResourceType GetOAuthResourceType(string name)
        {
                // Stays null when no row matches the name, so callers get null rather than an
                // exception for an unknown type.
                OAuthResourceType oAuthResourceType = null;
                    
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[GetOAuthResourceType]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@Name", name);
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    // Only the first row is used; further rows the procedure might
                                    // return are ignored.
                                    if (reader.Read())
                                    {
                                        oAuthResourceType = new OAuthResourceType();
                                        oAuthResourceType.Name = reader["Name"].ToString();
                                        // NULL text columns become empty strings through ToString,
                                        // which mirrors how the add and update methods write empty
                                        // text as NULL.
                                        oAuthResourceType.Description = reader["Description"].ToString();
                                        oAuthResourceType.Extension = reader["Extension"].ToString();
                                        // The three integer columns are unboxed directly, so each
                                        // must hold a non-NULL int, otherwise the cast throws
                                        // InvalidCastException.
                                        oAuthResourceType.RefreshTokenExpiration = (int)reader["RefreshTokenExpiration"];
                                        oAuthResourceType.ExpirationWarningDays = (int)reader["ExpirationWarningDays"];
                                        oAuthResourceType.InvalidMessageDelayMinutes = (int)reader["InvalidMessageDelayMinutes"];
                                        oAuthResourceType.ExpiringMessage = reader["ExpiringMessage"].ToString();
                                        oAuthResourceType.InvalidMessage = reader["InvalidMessage"].ToString();
                                    }

                                    // Returns inside the lock in both the found and not-found
                                    // cases; the reader and command are disposed on the way out.
                                    return oAuthResourceType;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
                }

        /// <summary>
        /// Gets the list of oauth resource types.
        /// </summary>
        /// <returns></returns>
        public List<OAuthResourceType> GetOAuthResourceTypes()
        {
            // Empty when the procedure returns no rows; the not-connected case throws instead.
            List<OAuthResourceType> oAuthResourceTypes = new List<OAuthResourceType>();
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[GetOAuthResourceTypes]";
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // One new object per row, mapped exactly as in
                                        // GetOAuthResourceType, so the same non-NULL rule holds
                                        // for the integer columns.
                                        OAuthResourceType oAuthResourceType = new OAuthResourceType();
                                        oAuthResourceType.Name = reader["Name"].ToString();
                                        oAuthResourceType.Description = reader["Description"].ToString();
                                        oAuthResourceType.Extension = reader["Extension"].ToString();
                                        oAuthResourceType.RefreshTokenExpiration = (int)reader["RefreshTokenExpiration"];
                                        oAuthResourceType.ExpirationWarningDays = (int)reader["ExpirationWarningDays"];
                                        oAuthResourceType.InvalidMessageDelayMinutes = (int)reader["InvalidMessageDelayMinutes"];
                                        oAuthResourceType.ExpiringMessage = reader["ExpiringMessage"].ToString();
                                        oAuthResourceType.InvalidMessage = reader["InvalidMessage"].ToString();
                                        oAuthResourceTypes.Add(oAuthResourceType);
                                    }
                                    return oAuthResourceTypes;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
        }

        /// <summary>
        /// Updates the oauth resource type.
        /// </summary>
        /// <param name="oldResourceType">Old resource type.</param>
        /// <param name="newResourceType">New resource type.</param>
        /// <returns></returns>
        public bool UpdateOAuthResourceType(OAuthResourceType oldResourceType, OAuthResourceType newResourceType)
        {
            // Returns true whenever no exception occurs; the affected row count is not checked.
            bool success = true;
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[UpdateOAuthResourceType]";
                                cmd.Parameters.Clear();
                                // @Name carries the new name while @OldName, taken from the old
                                // object and added last, identifies the row; renaming type A to B
                                // means passing an old object named A and a new one named B. Only
                                // Name is read from the old object.
                                cmd.Parameters.AddWithValue("@Name", newResourceType.Name);
                                cmd.Parameters.AddWithValue("@Description", string.IsNullOrEmpty(newResourceType.Description) ? (object)DBNull.Value : newResourceType.Description);
                                cmd.Parameters.AddWithValue("@Extension", string.IsNullOrEmpty(newResourceType.Extension) ? (object)DBNull.Value : newResourceType.Extension); 
                                cmd.Parameters.AddWithValue("@RefreshTokenExpiration", newResourceType.RefreshTokenExpiration);
                                cmd.Parameters.AddWithValue("@ExpirationWarningDays", newResourceType.ExpirationWarningDays);
                                cmd.Parameters.AddWithValue("@InvalidMessageDelayMinutes", newResourceType.InvalidMessageDelayMinutes);
                                cmd.Parameters.AddWithValue("@ExpiringMessage", string.IsNullOrEmpty(newResourceType.ExpiringMessage) ? (object)DBNull.Value : newResourceType.ExpiringMessage);
                                cmd.Parameters.AddWithValue("@InvalidMessage", string.IsNullOrEmpty(newResourceType.InvalidMessage) ? (object)DBNull.Value : newResourceType.InvalidMessage);
                                // Stored procedure parameters are bound by name, so adding the key
                                // parameter last does not affect which row is matched.
                                cmd.Parameters.AddWithValue("@OldName", oldResourceType.Name);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
                return success;
            }

        /// <summary>
        /// Removes the oauth resource type.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns></returns>
        public bool RemoveOAuthResourceType(string name)
        {
            // The row count from ExecuteNonQuery is not checked, so a true result does not show
            // whether a row was actually removed.
            bool success = true;
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[RemoveOAuthResourceType]";
                                cmd.Parameters.Clear();
                                // The type is identified by name alone.
                                cmd.Parameters.AddWithValue("@Name", name);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
            return success;
        }

        #endregion

        #region Public Functions for OAuthResourceTypeParameter tables

        /// <summary>
        /// Adds the oauth resource type parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        public bool AddOAuthResourceTypeParameter(OAuthResourceTypeParameter parameter)
        {
            // Returns true whenever the insert runs without an exception.
            bool success = true;
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[AddOAuthResourceTypeParameter]";
                                cmd.Parameters.Clear();
                                // The caller supplies TypeParameterID, so the new parameter is
                                // stored under the id already set on the object rather than one
                                // generated in this method.
                                cmd.Parameters.AddWithValue("@TypeParameterID", parameter.TypeParameterID);
                                cmd.Parameters.AddWithValue("@ResourceType", parameter.ResourceType);
                                cmd.Parameters.AddWithValue("@ParameterName", parameter.ParameterName);
                                cmd.Parameters.AddWithValue("@ParameterDescription", string.IsNullOrEmpty(parameter.ParameterDescription) ? (object)DBNull.Value : parameter.ParameterDescription);
                                // UrlEncode and the five request and response flags go in as bool
                                // values; only the description and the three default values become
                                // NULL when empty.
                                cmd.Parameters.AddWithValue("@UrlEncode", parameter.UrlEncode);
                                cmd.Parameters.AddWithValue("@AuthorizationDefaultValue", string.IsNullOrEmpty(parameter.AuthorizationDefaultValue) ? (object)DBNull.Value : parameter.AuthorizationDefaultValue);
                                cmd.Parameters.AddWithValue("@TokenDefaultValue", string.IsNullOrEmpty(parameter.TokenDefaultValue) ? (object)DBNull.Value : parameter.TokenDefaultValue);
                                cmd.Parameters.AddWithValue("@RefreshDefaultValue", string.IsNullOrEmpty(parameter.RefreshDefaultValue) ? (object)DBNull.Value : parameter.RefreshDefaultValue);
                                cmd.Parameters.AddWithValue("@AuthorizationRequest", parameter.AuthorizationRequest);
                                cmd.Parameters.AddWithValue("@AuthorizationResponse", parameter.AuthorizationResponse);
                                cmd.Parameters.AddWithValue("@TokenRequest", parameter.TokenRequest);
                                cmd.Parameters.AddWithValue("@TokenResponse", parameter.TokenResponse);
                                cmd.Parameters.AddWithValue("@RefreshRequest", parameter.RefreshRequest);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
                return success;
            }

        /// <summary>
        /// Gets the oauth resource type parameter.
        /// </summary>
        /// <param name="resourceType">Type of the resource.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public OAuthResourceTypeParameter GetOAuthResourceTypeParameter(string resourceType, string parameterName)
        {
            // Null when the resource type has no parameter of that name; RemoveOAuthResourceValue
            // reads TypeParameterID from this result without a null check.
            OAuthResourceTypeParameter parameter = null;
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[GetOAuthResourceTypeParameter]";
                                cmd.Parameters.Clear();
                                // The parameter is found by resource type name plus parameter
                                // name, not by its id.
                                cmd.Parameters.AddWithValue("@ResourceType", resourceType);
                                cmd.Parameters.AddWithValue("@ParameterName", parameterName);
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        parameter = new OAuthResourceTypeParameter();
                                        // TypeParameterID and the six boolean columns are unboxed
                                        // directly, so those columns must be non-NULL or the cast
                                        // throws InvalidCastException.
                                        parameter.TypeParameterID = (Guid)reader["TypeParameterID"];
                                        parameter.ResourceType = reader["ResourceType"].ToString();
                                        parameter.ParameterName = reader["ParameterName"].ToString();
                                        parameter.ParameterDescription = reader["ParameterDescription"].ToString();
                                        parameter.UrlEncode = (bool)reader["UrlEncode"];
                                        // The three default values read back as empty strings when
                                        // stored as NULL.
                                        parameter.AuthorizationDefaultValue = reader["AuthorizationDefaultValue"].ToString();
                                        parameter.TokenDefaultValue = reader["TokenDefaultValue"].ToString();
                                        parameter.RefreshDefaultValue = reader["RefreshDefaultValue"].ToString();
                                        parameter.AuthorizationRequest = (bool)reader["AuthorizationRequest"];
                                        parameter.AuthorizationResponse = (bool)reader["AuthorizationResponse"];
                                        parameter.TokenRequest = (bool)reader["TokenRequest"];
                                        parameter.TokenResponse = (bool)reader["TokenResponse"];
                                        parameter.RefreshRequest = (bool)reader["RefreshRequest"];
                                    }
                                    return parameter;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
        }

        /// <summary>
        /// Gets the list of oauth resource type parameters.
        /// </summary>
        /// <param name="resourceType">Type of the resource.</param>
        /// <returns></returns>
        public List<OAuthResourceTypeParameter> GetOAuthResourceTypeParameters(string resourceType)
        {
            // Empty when the procedure returns no rows for the given type.
            List<OAuthResourceTypeParameter> parameters = new List<OAuthResourceTypeParameter>();
            if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[GetOAuthResourceTypeParameters]";
                                cmd.Parameters.Clear();
                                // Filters by resource type name; rows are added in the order the
                                // procedure returns them.
                                cmd.Parameters.AddWithValue("@ResourceType", resourceType);
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        OAuthResourceTypeParameter parameter = new OAuthResourceTypeParameter();
                                        // Same per-row mapping and non-NULL rules as in
                                        // GetOAuthResourceTypeParameter.
                                        parameter.TypeParameterID = (Guid)reader["TypeParameterID"];
                                        parameter.ResourceType = reader["ResourceType"].ToString();
                                        parameter.ParameterName = reader["ParameterName"].ToString();
                                        parameter.ParameterDescription = reader["ParameterDescription"].ToString();
                                        parameter.UrlEncode = (bool)reader["UrlEncode"];
                                        parameter.AuthorizationDefaultValue = reader["AuthorizationDefaultValue"].ToString();
                                        parameter.TokenDefaultValue = reader["TokenDefaultValue"].ToString();
                                        parameter.RefreshDefaultValue = reader["RefreshDefaultValue"].ToString();
                                        parameter.AuthorizationRequest = (bool)reader["AuthorizationRequest"];
                                        parameter.AuthorizationResponse = (bool)reader["AuthorizationResponse"];
                                        parameter.TokenRequest = (bool)reader["TokenRequest"];
                                        parameter.TokenResponse = (bool)reader["TokenResponse"];
                                        parameter.RefreshRequest = (bool)reader["RefreshRequest"];
                                        parameters.Add(parameter);
                                    }
                                    return parameters;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
        }

        /// <summary>
        /// Updates the oauth resource type parameter.
        /// </summary>
        /// <param name="oldParameter">The old parameter.</param>
        /// <param name="newParameter">The new parameter.</param>
        /// <returns></returns>
        public bool UpdateOAuthResourceTypeParameter(OAuthResourceTypeParameter oldParameter, OAuthResourceTypeParameter newParameter)
        {
            // Returns true whenever the update runs without an exception.
            bool success = true;
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[UpdateOAuthResourceTypeParameter]";
                                cmd.Parameters.Clear();
                                // ResourceType and ParameterName come from the new object, so both
                                // can change in one call.
                                cmd.Parameters.AddWithValue("@ResourceType", newParameter.ResourceType);
                                cmd.Parameters.AddWithValue("@ParameterName", newParameter.ParameterName);
                                cmd.Parameters.AddWithValue("@ParameterDescription", string.IsNullOrEmpty(newParameter.ParameterDescription) ? (object)DBNull.Value : newParameter.ParameterDescription);
                                cmd.Parameters.AddWithValue("@UrlEncode", newParameter.UrlEncode);
                                cmd.Parameters.AddWithValue("@AuthorizationDefaultValue", string.IsNullOrEmpty(newParameter.AuthorizationDefaultValue) ? (object)DBNull.Value : newParameter.AuthorizationDefaultValue);
                                cmd.Parameters.AddWithValue("@TokenDefaultValue", string.IsNullOrEmpty(newParameter.TokenDefaultValue) ? (object)DBNull.Value : newParameter.TokenDefaultValue);
                                cmd.Parameters.AddWithValue("@RefreshDefaultValue", string.IsNullOrEmpty(newParameter.RefreshDefaultValue) ? (object)DBNull.Value : newParameter.RefreshDefaultValue);
                                cmd.Parameters.AddWithValue("@AuthorizationRequest", newParameter.AuthorizationRequest);
                                cmd.Parameters.AddWithValue("@AuthorizationResponse", newParameter.AuthorizationResponse);
                                cmd.Parameters.AddWithValue("@TokenRequest", newParameter.TokenRequest);
                                cmd.Parameters.AddWithValue("@TokenResponse", newParameter.TokenResponse);
                                cmd.Parameters.AddWithValue("@RefreshRequest", newParameter.RefreshRequest);
                                // The old parameter's TypeParameterID picks the row; the new
                                // object's id is never sent, so the id itself cannot be changed by
                                // an update.
                                cmd.Parameters.AddWithValue("@TypeParameterID", oldParameter.TypeParameterID);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
                return success;
        }

        /// <summary>
        /// Removes the oauth resource type parameter.
        /// </summary>
        /// <param name="resourceType">Type of the resource.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public bool RemoveOAuthResourceTypeParameter(string resourceType, string parameterName)
        {
                    // Identifies the parameter by resource type and parameter name rather than by
                    // id, and returns true whatever the affected row count.
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[RemoveOAuthResourceTypeParameter]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@ResourceType", resourceType);
                                cmd.Parameters.AddWithValue("@ParameterName", parameterName);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
            return true;
        }

        #endregion

        #region Public Functions for OAuthResources Table

        /// <summary>
        /// Adds the oauth resource.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns></returns>
        public Guid AddOAuthResource(OAuthResource resource)
        {
            // Adding is a merge with no old resource, so the new resource's type and name form the
            // key, and the id returned by the procedure is also written into the passed object.
            return MergeOAuthResource(resource, null);
        }

        /// <summary>
        /// Gets the oauth resource.
        /// </summary>
        /// <param name="resourceID">The resource ID.</param>
        /// <returns></returns>
        public OAuthResource GetOAuthResource(Guid resourceID)
        {
            // Null when no resource has this id.
            OAuthResource oAuthResource = null;
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                // Looks the resource up by id; the name overload below maps the
                                // same columns.
                                cmd.CommandText = "[Authorization].[GetOAuthResourceByID]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@ResourceID", resourceID);
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        oAuthResource = new OAuthResource();
                                        // The ResourceID and UseHostServerAuthorizationEndpoint
                                        // columns are unboxed directly and must be non-NULL.
                                        oAuthResource.ResourceID = (Guid)reader["ResourceID"];
                                        oAuthResource.ResourceType = reader["ResourceType"].ToString();
                                        oAuthResource.ResourceName = reader["Name"].ToString();
                                        // Endpoints read back as stored; MergeOAuthResource writes
                                        // empty endpoints as empty strings, so they come back the
                                        // same way.
                                        oAuthResource.AuthorizationEndpoint = reader["AuthorizationEndpoint"].ToString();
                                        oAuthResource.TokenEndpoint = reader["TokenEndpoint"].ToString();
                                        oAuthResource.UseHostServerAuthorizationEndpoint = (bool)reader["UseHostServerAuthorizationEndpoint"];
                                    }
                                    return oAuthResource;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
        }

        /// <summary>
        /// Gets the oauth resource.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns></returns>
        public OAuthResource GetOAuthResource(string resourceName)
        {
            // Null when no resource has this name; RemoveOAuthResourceValue dereferences the
            // result and uses its ResourceType to find the parameter.
            OAuthResource oAuthResource = null;
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                // Looks the resource up by name through a separate procedure from
                                // the id lookup, with the same column mapping.
                                cmd.CommandText = "[Authorization].[GetOAuthResourceByName]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@Name", resourceName);
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        oAuthResource = new OAuthResource();
                                        oAuthResource.ResourceID = (Guid)reader["ResourceID"];
                                        oAuthResource.ResourceType = reader["ResourceType"].ToString();
                                        oAuthResource.ResourceName = reader["Name"].ToString();
                                        oAuthResource.AuthorizationEndpoint = reader["AuthorizationEndpoint"].ToString();
                                        oAuthResource.TokenEndpoint = reader["TokenEndpoint"].ToString();
                                        oAuthResource.UseHostServerAuthorizationEndpoint = (bool)reader["UseHostServerAuthorizationEndpoint"];
                                    }
                                    return oAuthResource;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
                }

        /// <summary>
        /// Gets the list of oauth resources.
        /// </summary>
        /// <returns></returns>
        public List<OAuthResource> GetOAuthResources()
        {
            // Passes null so the overload below runs the procedure that returns every resource.
            return GetOAuthResources(null);
        }

        /// <summary>
        /// Gets the list of oauth resources.
        /// </summary>
        /// <param name="resourceTypeName">Name of the resource type.</param>
        /// <returns></returns>
        public List<OAuthResource> GetOAuthResources(string resourceTypeName)
        {
            List<OAuthResource> resources = new List<OAuthResource>();
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            //if resource type is empty call the stored procedure which has no input parameter and gets everything
                            string cmdText;
                            // Null and empty both choose the unfiltered procedure, which takes no
                            // parameter; for a type name such as X the filtered procedure is run
                            // with @ResourceType set to X.
                            if (string.IsNullOrEmpty(resourceTypeName))
                                cmdText = "[Authorization].[GetAllOAuthResources]";
                            else
                                cmdText = "[Authorization].[GetOAuthResources]";

                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = cmdText;
                                // Mirrors the procedure choice above, so the parameter is added
                                // only to the filtered procedure.
                                if (!string.IsNullOrEmpty(resourceTypeName))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddWithValue("@ResourceType", resourceTypeName);
                                }
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        OAuthResource oAuthResource = new OAuthResource();
                                        // Each row is mapped as in GetOAuthResource, with the same
                                        // non-NULL rule for the id and flag columns.
                                        oAuthResource.ResourceID = (Guid)reader["ResourceID"];
                                        oAuthResource.ResourceType = reader["ResourceType"].ToString();
                                        oAuthResource.ResourceName = reader["Name"].ToString();
                                        oAuthResource.AuthorizationEndpoint = reader["AuthorizationEndpoint"].ToString();
                                        oAuthResource.TokenEndpoint = reader["TokenEndpoint"].ToString();
                                        oAuthResource.UseHostServerAuthorizationEndpoint = (bool)reader["UseHostServerAuthorizationEndpoint"];
                                        resources.Add(oAuthResource);
                                    }
                                    return resources;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
        }

        /// <summary>
        /// Updates the oauth resource.
        /// </summary>
        /// <param name="oldResource">The old resource.</param>
        /// <param name="newResource">The new resource.</param>
        /// <returns></returns>
        public Guid UpdateOAuthResource(OAuthResource oldResource, OAuthResource newResource)
        {
            // Swaps the arguments into the merge's new-then-old order; the old resource supplies
            // the key and the new one supplies the endpoint values.
            return MergeOAuthResource(newResource, oldResource);
        }

        /// <summary>
        /// Removes the oauth resource.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns></returns>
        public bool RemoveOAuthResource(string resourceName)
        {
                    // Removes by name only and returns true whenever no exception occurs.
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[RemoveOAuthResource]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@Name", resourceName);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
            return true;
        }

        /// <summary>
        /// Merges the oauth resource.
        /// </summary>
        /// <param name="newResource">The new resource.</param>
        /// <param name="oldResource">The old resource.</param>
        /// <returns></returns>
        private Guid MergeOAuthResource(OAuthResource newResource, OAuthResource oldResource)
        {
            // Overwritten from the output parameter on the connected path; the other path throws,
            // so the empty value is never returned from here.
            Guid resourceID = Guid.Empty;
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Authorization].[MergeOAuthResource]";
                        cmd.Parameters.Clear();
                        // Output parameter through which the procedure returns the id of the
                        // resource it inserted or updated.
                        SqlParameter prm = cmd.Parameters.Add("@ResourceID", SqlDbType.UniqueIdentifier);
                        prm.Direction = ParameterDirection.Output;
                        //if it's update get the info from oldresource to figure out which row we need to update...
                        if (oldResource == null)
                        {
                            // For an add, the new resource's type and name form the key.
                            cmd.Parameters.AddWithValue("@ResourceType", newResource.ResourceType);
                            cmd.Parameters.AddWithValue("@Name", newResource.ResourceName);
                        }
                        else
                        {
                            // For an update, the old type and name select the row; the new
                            // object's type and name are not sent, so an update cannot change
                            // them.
                            cmd.Parameters.AddWithValue("@ResourceType", oldResource.ResourceType);
                            cmd.Parameters.AddWithValue("@Name", oldResource.ResourceName);
                        }
                        // Unlike most writes in this class, empty endpoints are sent as empty
                        // strings, not as NULL.
                        cmd.Parameters.AddWithValue("@AuthorizationEndpoint", string.IsNullOrEmpty(newResource.AuthorizationEndpoint) ? "" : newResource.AuthorizationEndpoint);
                        cmd.Parameters.AddWithValue("@TokenEndpoint", string.IsNullOrEmpty(newResource.TokenEndpoint) ? "" : newResource.TokenEndpoint);
                        // The flag is sent as it is, so it always has a value.
                        cmd.Parameters.AddWithValue("@UseHostServerAuthorizationEndpoint", newResource.UseHostServerAuthorizationEndpoint);
                        cmd.ExecuteNonQuery();
                        // The output value is unboxed to Guid and written back into the caller's
                        // object, so the procedure has to set it; a NULL output would make this
                        // cast throw.
                        newResource.ResourceID = (Guid)prm.Value;
                        resourceID = newResource.ResourceID;
                    }
                }
            }
            else
                throw new Exception("HostServer DB not connected..");
            return resourceID;
        }

        #endregion

        #region Public Functions OAuthResourceValues Table

        /// <summary>
        /// Adds the oauth resource value.
        /// </summary>
        /// <param name="resourceValue">The resource value.</param>
        /// <returns></returns>
        public bool AddOAuthResourceValue(OAuthResourceValueEx resourceValue)
        {
            // Adding is the merge with no old value, so the new value's ResourceID and
            // TypeParameterID form the key.
            return MergeOAuthResourceValue(resourceValue, null);
        }

        /// <summary>
        /// Gets the oauth resource value.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public OAuthResourceValueEx GetOAuthResourceValue(string resourceName, string parameterName)
        {
            // Null when no value matches the resource name and parameter name.
            OAuthResourceValueEx oAuthResourceValue = null;
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[GetOAuthResourceValueFromView]";
                                cmd.Parameters.Clear();
                                // Queried by names, and the result carries both names along with
                                // the matching ResourceID and TypeParameterID.
                                cmd.Parameters.AddWithValue("@ResourceName", resourceName);
                                cmd.Parameters.AddWithValue("@ParameterName", parameterName);
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        oAuthResourceValue = new OAuthResourceValueEx();
                                        // The two id columns are unboxed directly and must be
                                        // non-NULL; the three value columns read NULL as an empty
                                        // string.
                                        oAuthResourceValue.ResourceID = (Guid)reader["ResourceID"];
                                        oAuthResourceValue.ResourceName = reader["ResourceName"].ToString();
                                        oAuthResourceValue.TypeParameterID = (Guid)reader["TypeParameterID"];
                                        oAuthResourceValue.ParameterName = reader["ParameterName"].ToString();
                                        oAuthResourceValue.AuthorizationValue = reader["AuthorizationValue"].ToString();
                                        oAuthResourceValue.TokenValue = reader["TokenValue"].ToString();
                                        oAuthResourceValue.RefreshValue = reader["RefreshValue"].ToString();
                                    }
                                    return oAuthResourceValue;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
        }

        /// <summary>
        /// Gets the list of oauth resource values.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns></returns>
        public List<OAuthResourceValueEx> GetOAuthResourceValues(string resourceName)
        {
            // Empty when the resource has no stored values.
            List<OAuthResourceValueEx> resourceValues = new List<OAuthResourceValueEx>();
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[GetOAuthResourceValuesFromView]";
                                cmd.Parameters.Clear();
                                // All values for one resource, found by its name.
                                cmd.Parameters.AddWithValue("@ResourceName", resourceName);
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        OAuthResourceValueEx resource = new OAuthResourceValueEx();
                                        // Same per-row mapping as GetOAuthResourceValue.
                                        resource.ResourceID = (Guid)reader["ResourceID"];
                                        resource.ResourceName = reader["ResourceName"].ToString();
                                        resource.TypeParameterID = (Guid)reader["TypeParameterID"];
                                        resource.ParameterName = reader["ParameterName"].ToString();
                                        resource.AuthorizationValue = reader["AuthorizationValue"].ToString();
                                        resource.TokenValue = reader["TokenValue"].ToString();
                                        resource.RefreshValue = reader["RefreshValue"].ToString();
                                        resourceValues.Add(resource);
                                    }
                                    return resourceValues;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
        }

        /// <summary>
        /// Updates the oauth resource value.
        /// </summary>
        /// <param name="oldResourceValue">The old resource value.</param>
        /// <param name="newResourceValue">The new resource value.</param>
        /// <returns></returns>
        public bool UpdateOAuthResourceValue(OAuthResourceValueEx oldResourceValue, OAuthResourceValueEx newResourceValue)
        {
            // The old value supplies ResourceID and TypeParameterID for the key; only the three
            // values are taken from the new object.
            return MergeOAuthResourceValue(newResourceValue, oldResourceValue);
        }


        /// <summary>
        /// Removes the oauth resource value.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public bool RemoveOAuthResourceValue(string resourceName, string parameterName)
        {
            // Both lookups run before the delete, each taking and releasing the lock on its own; a
            // missing resource or parameter makes a dereference here throw NullReferenceException
            // before anything is removed.
            OAuthResource oauthResource = GetOAuthResource(resourceName);
            Guid resourceID = oauthResource.ResourceID;
            // The parameter is searched under the resource's own type, so the parameter name has
            // to exist for that type for the removal to proceed.
            Guid resourceTypeParameterID = this.GetOAuthResourceTypeParameter(oauthResource.ResourceType, parameterName).TypeParameterID;
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[RemoveOAuthResourceValue]";
                                cmd.Parameters.Clear();
                                // The delete is keyed by ids, so the name lookups above are only
                                // used to resolve those two ids.
                                cmd.Parameters.AddWithValue("@ResourceID", resourceID);
                                cmd.Parameters.AddWithValue("@TypeParameterID", resourceTypeParameterID);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
            return true;
        }

        /// <summary>
        /// Merges the oauth resource value.
        /// </summary>
        /// <param name="newResourceValue">The new resource value.</param>
        /// <param name="oldResourceValue">The old resource value.</param>
        /// <returns></returns>
        public bool MergeOAuthResourceValue(OAuthResourceValueEx newResourceValue, OAuthResourceValueEx oldResourceValue)
        {
            // Returns true whenever the merge runs without an exception.
            bool success = true;
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[MergeOAuthResourceValue]";
                                cmd.Parameters.Clear();
                                //if it's update get the info from oldresource to figure out which row we need to update...
                                if (oldResourceValue == null)
                                {
                                    // With no old value the new object supplies the key.
                                    cmd.Parameters.AddWithValue("@ResourceID", newResourceValue.ResourceID);
                                    cmd.Parameters.AddWithValue("@TypeParameterID", newResourceValue.TypeParameterID);
                                }
                                else
                                {
                                    // For an update, the old object's ResourceID and
                                    // TypeParameterID select the row, even if the new object
                                    // carries different ids.
                                    cmd.Parameters.AddWithValue("@ResourceID", oldResourceValue.ResourceID);
                                    cmd.Parameters.AddWithValue("@TypeParameterID", oldResourceValue.TypeParameterID);
                                }
                                // Empty values become NULL, so clearing a value in an update
                                // stores NULL, which later reads back as an empty string.
                                cmd.Parameters.AddWithValue("@AuthorizationValue", string.IsNullOrEmpty(newResourceValue.AuthorizationValue) ? (object)DBNull.Value : newResourceValue.AuthorizationValue);
                                cmd.Parameters.AddWithValue("@TokenValue", string.IsNullOrEmpty(newResourceValue.TokenValue) ? (object)DBNull.Value : newResourceValue.TokenValue);
                                cmd.Parameters.AddWithValue("@RefreshValue", string.IsNullOrEmpty(newResourceValue.RefreshValue) ? (object)DBNull.Value : newResourceValue.RefreshValue);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
                return success;
            }

        #endregion

        #region Public Functions store session tokens of credentials

        /// <summary>
        /// Stores the oauth state under a newly created session id
        /// </summary>
        /// <param name="state"></param>
        /// <returns>the new session id</returns>
        public Guid AddOAuthSessionState(OAuthSessionState state)
        {
            // The id is generated before saving and returned only after the save completes, so a
            // failed save throws and the caller never receives the id.
            Guid newSessionID = Guid.NewGuid();
            SaveOAuthSessionState(state, newSessionID);
            return newSessionID;
        }

        /// <summary>
        /// Saves under an id the caller already has instead of generating one.
        /// </summary>
        public void AddOAuthSessionState(OAuthSessionState state, Guid sessionId)
        {
            SaveOAuthSessionState(state, sessionId);
        }

        private void SaveOAuthSessionState(OAuthSessionState state, Guid sessionId)
        {
            // The state is serialized to an XML string before the connection check, so a
            // serialization error is thrown first even when the database is not connected.
            string oAuthState = OAuthState.WriteToXmlString(state.OAuthState);
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Authorization].[AddOAuthSessionState]";
                        cmd.Parameters.Clear();
                        // The id is sent in its string form; GetOAuthSessionState and
                        // DeleteOAuthSessionState send it the same way so the stored key matches.
                        cmd.Parameters.AddWithValue("@SessionID", sessionId.ToString());
                        cmd.Parameters.AddWithValue("@OAuthState", oAuthState);

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            else
                throw new Exception("HostServer DB not connected..");
        }

        /// <summary>
        /// Gets the oauth state of saved object associated with a session
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public OAuthSessionState GetOAuthSessionState(Guid sessionId)
        {
            // Null when no state is stored under the id.
            OAuthSessionState state = null;
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Authorization].[GetOAuthSessionState]";
                        cmd.Parameters.Clear();

                        // Sent as a string, matching how SaveOAuthSessionState stored it.
                        cmd.Parameters.AddWithValue("@SessionID", sessionId.ToString());
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // The id is rebuilt from its string, the XML is read back into the
                                // state object, and CreatedUtc and ExpiresInSeconds are parsed
                                // from text, with DateTime.Parse using the current culture; a NULL
                                // in any of these columns becomes an empty string, which fails to
                                // parse.
                                state = new OAuthSessionState
                                {
                                    SessionId = new Guid(reader["SessionID"].ToString()),
                                    OAuthState = OAuthState.ReadXmlToObject(reader["OAuthState"].ToString()),
                                    CreatedUtc = DateTime.Parse(reader["CreatedUtc"].ToString()),
                                    ExpiresInSeconds = int.Parse(reader["ExpiresInSeconds"].ToString())
                                };
                            }
                        }
                    }
                }
            }
            else
                throw new Exception("HostServer DB not connected..");
            // Returned after the lock is released, unlike the read methods above that return from
            // inside it.
            return state;
        }

        /// <summary>
        /// Deletes the saved object of a session
        /// </summary>
        /// <param name="sessionId"></param>
        public void DeleteOAuthSessionState(Guid sessionId)
        {
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Authorization].[RemoveOAuthSessionState]";
                        cmd.Parameters.Clear();
                        // Same string form of the id as on save, so the row written there is the
                        // one targeted here.
                        cmd.Parameters.AddWithValue("@SessionID", sessionId.ToString());
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            else
                throw new Exception("HostServer DB not connected..");
        }

        #endregion

        #region Public functions for working wiht OAuthTokenReplacementValue table

        /// <summary>
        /// Adds the oauth token replacement value.
        /// </summary>
        /// <param name="oAuthTokenReplacementValue">The oAuth token replacement value.</param>
        /// <returns></returns>
        public bool AddOAuthTokenReplacementValue(OAuthTokenReplacementValue oAuthTokenReplacementValue)
        {
            // Adding is the merge with no old value, so the new value's ResourceID and
            // ParameterName form the key.
            return MergeOAuthTokenReplacementValue(oAuthTokenReplacementValue, null);
        }

        /// <summary>
        /// Gets the oauth token replacement value.
        /// </summary>
        /// <param name="resourceName">resource name</param>
        /// <param name="parameterName">parameter name</param>
        /// <returns></returns>
        public OAuthTokenReplacementValue GetOAuthTokenReplacementValue(string resourceName, string parameterName)
        {
            // Null when no replacement value matches.
            OAuthTokenReplacementValue oAuthTokenReplacementValue = null;
            // The id comes from the OAuth service before the lock is taken; with no hosted service
            // it is Guid.Empty and the query still runs with that id.
            Guid resourceID = GetOAuthResourceID(resourceName);
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[GetOAuthTokenReplacementValue]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@ResourceID", resourceID);
                                cmd.Parameters.AddWithValue("@ParameterName", parameterName);
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        oAuthTokenReplacementValue = new OAuthTokenReplacementValue();
                                        // ResourceID must be non-NULL for the direct unbox; a NULL
                                        // Value reads as an empty string.
                                        oAuthTokenReplacementValue.ResourceID = (Guid)reader["ResourceID"];
                                        oAuthTokenReplacementValue.ParameterName = reader["ParameterName"].ToString();
                                        oAuthTokenReplacementValue.Value = reader["Value"].ToString();
                                    }
                                    return oAuthTokenReplacementValue;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
                }

        /// <summary>
        /// Gets the list of oauth token replacement values.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns></returns>
        public List<OAuthTokenReplacementValue> GetOAuthTokenReplacementValues(string resourceName)
        {
            List<OAuthTokenReplacementValue> tokenReplacementValues = new List<OAuthTokenReplacementValue>();
            // Resolved through the OAuth service as in GetOAuthTokenReplacementValue, so an absent
            // service queries with Guid.Empty.
            Guid resourceID = GetOAuthResourceID(resourceName);
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[GetOAuthTokenReplacementValues]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@ResourceID", resourceID);
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        OAuthTokenReplacementValue tokenReplacementValue = new OAuthTokenReplacementValue();
                                        // Each row is mapped like the single-value read.
                                        tokenReplacementValue.ResourceID = (Guid)reader["ResourceID"];
                                        tokenReplacementValue.ParameterName = reader["ParameterName"].ToString();
                                        tokenReplacementValue.Value = reader["Value"].ToString();
                                        tokenReplacementValues.Add(tokenReplacementValue);
                                    }
                                    return tokenReplacementValues;
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
                }

        /// <summary>
        /// Removes the oauth token replacement value.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public bool RemoveOAuthTokenReplacementValue(string resourceName, string parameterName)
        {
            // The name is turned into an id through the OAuth service before deleting; without
            // that service the delete is sent with Guid.Empty.
            Guid resourceID = GetOAuthResourceID(resourceName);
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[RemoveOAuthTokenReplacementValue]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@ResourceID", resourceID);
                                cmd.Parameters.AddWithValue("@ParameterName", parameterName);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
            // Returns true whatever the affected row count.
            return true;
        }

        /// <summary>
        /// Updates the oauth token replacement value.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns></returns>
        public bool UpdateOAuthTokenReplacementValue(OAuthTokenReplacementValue oldValue, OAuthTokenReplacementValue newValue)
        {
            // The old value supplies ResourceID and ParameterName for the key, and only Value
            // comes from the new object.
            return MergeOAuthTokenReplacementValue(newValue, oldValue);
        }

        /// <summary>
        /// Merges the oauth token replacement value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="oldValue">The old value.</param>
        /// <returns></returns>
        public bool MergeOAuthTokenReplacementValue(OAuthTokenReplacementValue newValue, OAuthTokenReplacementValue oldValue)
        {
            bool success = true;
            // Checked before the connection, so a null new value fails with ArgumentNullException
            // even when the database is not connected.
            if (newValue == null)
            {
                throw new ArgumentNullException("newValue");
            }

                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[MergeOAuthTokenReplacementValue]";
                                cmd.Parameters.Clear();
                                //if it's update get the info from oldresource to figure out which row we need to update...
                                if (oldValue == null)
                                {
                                    // With no old value the new object's ResourceID and
                                    // ParameterName form the key; otherwise the old object's pair
                                    // selects the row.
                                    cmd.Parameters.AddWithValue("@ResourceID", newValue.ResourceID);
                                    cmd.Parameters.AddWithValue("@ParameterName", newValue.ParameterName);
                                }
                                else
                                {
                                    cmd.Parameters.AddWithValue("@ResourceID", oldValue.ResourceID);
                                    cmd.Parameters.AddWithValue("@ParameterName", oldValue.ParameterName);
                                }
                                // Passed as given; unlike the other merges, an empty string is
                                // stored as it is rather than turned into NULL.
                                cmd.Parameters.AddWithValue("@Value", newValue.Value);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
            return success;
        }

        #endregion

        #region Public Functions for Credentials and OAuth tokens

        /// <summary>
        /// Gets all oauth tokens.
        /// </summary>
        /// <returns>list of tokens with resource info</returns>
        public List<OAuthTokenEx> GetOAuthTokens()
        {
            // Returned after the lock is released; empty when the procedure returns no rows.
            List<OAuthTokenEx> oAuthTokens = new List<OAuthTokenEx>();
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Authorization].[GetOAuthTokens]";
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                OAuthTokenEx oAuthToken = new OAuthTokenEx();
                                oAuthToken.ResourceID = (Guid)reader["ResourceID"];
                                // Both id columns are unboxed directly and must be non-NULL.
                                oAuthToken.PrimaryCredentialID = (Guid)reader["PrimaryCredentialID"];
                                oAuthToken.ResourceType = reader["ResourceType"].ToString();                
                                oAuthToken.ResourceName = reader["ResourceName"].ToString();
                                oAuthToken.ResourceAudience = reader["ResourceAudience"].ToString();
                                oAuthToken.UserName = reader["UserName"].ToString();
                                // A NULL expiry is read as 0 instead of failing the unboxing cast.
                                oAuthToken.ExpiresInSeconds = reader["ExpiresInSeconds"] == DBNull.Value ? 0 : (int)reader["ExpiresInSeconds"];
                                oAuthTokens.Add(oAuthToken);
                            }
                        }
                    }
                }
            }
            else
                throw new Exception("HostServer DB not connected..");

            return oAuthTokens;
        }

        /// <summary>
        /// Gets all app only oauth tokens.
        /// </summary>
        /// <returns>list of tokens with resource info</returns>
        public List<OAuthTokenEx> GetOAuthAppOnlyTokens()
        {
            // Same shape as GetOAuthTokens but from the app-only procedure; returned after the
            // lock is released.
            List<OAuthTokenEx> oAuthTokens = new List<OAuthTokenEx>();
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Authorization].[GetOAuthAppOnlyTokens]";
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                OAuthTokenEx oAuthToken = new OAuthTokenEx();
                                // No credential id or user name is read for these tokens.
                                oAuthToken.ResourceID = (Guid)reader["ResourceID"];
                                oAuthToken.ResourceType = reader["ResourceType"].ToString();
                                oAuthToken.ResourceAudience = reader["ResourceAudience"].ToString();
                                oAuthToken.ResourceName = reader["ResourceName"].ToString();
                                // ExpiresInSeconds is unboxed directly here, so the column must be
                                // non-NULL, unlike the 0 fallback in GetOAuthTokens.
                                oAuthToken.ExpiresInSeconds = (int)reader["ExpiresInSeconds"];
                                oAuthTokens.Add(oAuthToken);
                            }
                        }
                    }
                }
            }
            else
                throw new Exception("HostServer DB not connected..");

            return oAuthTokens;
        }


        /// <summary>
        /// Removes the oauth token.
        /// </summary>
        /// <param name="resourceID">The resource ID.</param>
        /// <param name="credentialID">The credential ID.</param>
        /// <param name="resourceAudience">If empty all tokens matching resourceID and credentialID will removed..</param>
        /// <returns></returns>
        public bool RemoveOAuthToken(Guid resourceID, Guid credentialID, string resourceAudience)
        {
            // -1 means no identity was found; any id above -1 counts as found.
            int oAuthIdentityId = -1;
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    // A null or empty audience takes the broad path and removes by resource and
                    // credential alone.
                    if (string.IsNullOrEmpty(resourceAudience))
                    {
                        //if resource audience is not specified, remove anything that matches resourceID and Credential ID
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = _sqlConnection;
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.CommandText = "[Authorization].[RemoveOAuthIdentity]";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@ResourceID", resourceID);
                            cmd.Parameters.AddWithValue("@PrimaryCredentialID", credentialID);
                            cmd.ExecuteNonQuery();            
                        }
                    }
                    else
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            //first get oauth identity id...
                            cmd.Connection = _sqlConnection;
                            cmd.CommandType = CommandType.StoredProcedure;
                            // Looks up the identity for the resource and credential pair so the
                            // token can then be removed by identity id and audience.
                            cmd.CommandText = "[Authorization].[GetOAuthIdentity]";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@ResourceID", resourceID);
                            cmd.Parameters.AddWithValue("@PrimaryCredentialID", credentialID);
                            // ExecuteScalar yields the first column of the first row, or null when
                            // there is no row; in that case the id stays -1, nothing is deleted
                            // and the method still returns true.
                            object result = cmd.ExecuteScalar();
                            if (result != null)
                            {
                                oAuthIdentityId = (int)result;
                            }
                        }
                    
                        // The lookup and the delete run under the same lock, so no other command
                        // from this class runs on the connection between them; for identity 7 and
                        // audience A the delete procedure receives 7 and A.
                        if (oAuthIdentityId > -1)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "[Authorization].[RemoveOAuthToken]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@OAuthIdentityID", oAuthIdentityId);
                                cmd.Parameters.AddWithValue("@ResourceAudience", resourceAudience);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                }
            }
            else
                throw new Exception("HostServer DB not connected..");
            // Returns true on every path that does not throw, including when no identity was
            // found.
            return true;
        }

        /// <summary>
        /// Removes the oauth tokens.
        /// </summary>
        /// <param name="resourceID">The resource ID.</param>
        /// <returns></returns>
        public bool RemoveOAuthTokens(Guid resourceID)
        {
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                // Only the resource id is sent, so the call is not narrowed by
                                // credential or audience.
                                cmd.CommandText = "[Authorization].[RemoveOAuthIdentities]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@ResourceID", resourceID);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
            return true;
        }

        /// <summary>
        /// Removes the oauth tokens by resource audience.
        /// </summary>
        /// <param name="resourceAudience">The resource audience.</param>
        /// <returns></returns>
        public bool RemoveOAuthTokensByResourceAudience(string resourceAudience)
        {
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = _sqlConnection;
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.CommandText = "[Authorization].[RemoveOAuthTokensByResourceAudience]";
                            // Keyed by audience alone, without resource or credential; the command
                            // is new, so its parameter collection starts empty.
                            cmd.Parameters.AddWithValue("@ResourceAudience", resourceAudience);
                            cmd.ExecuteNonQuery(); 
                         }
                }
            }
            else
                throw new Exception("HostServer DB not connected..");
            return true;
        }

        /// <summary>
        /// Removes the oauth identities by resource audience.
        /// </summary>
        /// <param name="resourceAudience">The resource audience.</param>
        /// <returns></returns>
        public bool RemoveOAuthIdentitiesByResourceAudience(string resourceAudience)
        {
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Authorization].[RemoveOAuthIdentitiesByResourceAudience]";
                        // Like the token removal above, keyed only by audience, but through the
                        // identity procedure.
                        cmd.Parameters.AddWithValue("@ResourceAudience", resourceAudience);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            else
                throw new Exception("HostServer DB not connected..");
            return true;
        }

        /// <summary>
        /// Removes the app only oauth token.
        /// </summary>
        /// <param name="resourceID">The resource ID.</param>
        /// <param name="resourceAudience">If empty the "resource" authorization value of the resource is used.</param>
        /// <returns></returns>
        public bool RemoveOAuthAppOnlyToken(Guid resourceID, string resourceAudience)
        {
            // Starts as the given audience and is replaced only when that is null or empty.
            string audience = resourceAudience;
            if (string.IsNullOrEmpty(resourceAudience))
            {
                // This throws NullReferenceException when resourceID matches no row, because
                // GetOAuthResource returns null. The "resource" value is read from the stored
                // resource values, since GetOAuthResource does not fill AuthorizationValues.
                OAuthResource resource = GetOAuthResource(resourceID);
                // Looks up the value stored for the fixed parameter name resource under the
                // resource's name.
                OAuthResourceValueEx resourceValue = GetOAuthResourceValue(resource.ResourceName, "resource");
                // When that value exists its AuthorizationValue becomes the audience; otherwise an
                // empty string is sent, so a resource with no such value is removed with an empty
                // audience.
                if (resourceValue != null)
                {
                    audience = resourceValue.AuthorizationValue;
                }
                else
                    audience = string.Empty;
            }
            
            if (_sqlConnection != null)
            {
                lock (_sqlConnection)
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = _sqlConnection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[Authorization].[RemoveOAuthAppOnlyToken]";
                        cmd.Parameters.Clear();
                        // The resource id and the resolved audience together identify the app-only
                        // token to remove.
                        cmd.Parameters.AddWithValue("@ResourceID", resourceID);
                        cmd.Parameters.AddWithValue("@ResourceAudience", audience);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            else
                throw new Exception("HostServer DB not connected..");
            return true;
        }

        /// <summary>
        /// Removes all app only oauth tokens by resourceid.
        /// </summary>
        /// <param name="resourceID">The resource ID.</param>
        /// <returns></returns>
        public bool RemoveOAuthAppOnlyTokens(Guid resourceID)
        {
                    if (_sqlConnection != null)
                    {
                        lock (_sqlConnection)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = _sqlConnection;
                                cmd.CommandType = CommandType.StoredProcedure;
                                // Only the resource id is sent, so every app-only token of the
                                // resource is targeted regardless of audience.
                                cmd.CommandText = "[Authorization].[RemoveOAuthAppOnlyTokens]";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@ResourceID", resourceID);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                        throw new Exception("HostServer DB not connected..");
            return true;
        }

        #endregion
        #region Other Utility functions

        /// <summary>
        /// hosted service calls this when authorization code is received..
        /// </summary>
        /// <param name="authCode">authorization code</param>
        /// <param name="state">oauth state</param>
        public void DoOAuthTokenExchange(string authCode, string state)
        {
            // Forwards the code and state unchanged; without a hosted OAuth service the call
            // returns and no exchange happens.
            if (_oAuthService != null)
            {
                _oAuthService.DoOAuthTokenExchange(authCode, state);
            }
        }
        #endregion
        /// <summary>
        /// Gets the share point high trust issuer id.
        /// </summary>
        /// <returns></returns>
        public string GetSharePointHighTrustIssuerId()
        {
            // Reads a host server configuration value through the security manager captured in
            // Init; the key is passed with its square brackets as written.
            return _securityManager.GetHostServerConfigurationValue(@"[SHAREPOINT_HIGHTRUST_ISSUER_ID]");
        }

        /// <summary>
        /// Gets the host server token endpoint.
        /// </summary>
        /// <returns></returns>
        public string GetHostServerTokenEndpoint()
        {
            // Same configuration lookup for the token endpoint; both lookups need Init to have
            // run, since the security manager reference is set only there.
            return _securityManager.GetHostServerConfigurationValue(@"[HOSTSERVER_TOKEN_ENDPOINT]");
        }
        #region Admin Window

        /// <summary>
        /// Verifies the admin user and will throw UnauthorizedAccessException if user doesn't have permission to perform an action
        /// </summary>
        internal void VerifyAdminUser()
        {
            // Starts false, so any failure in the lookup below leaves the caller treated as a
            // non-admin.
            bool IsAdminUser = false;
            // Stays empty when there is no session cookie or the credential lookup fails, so the
            // denial message then names no user.
            string userName = "";
            try {

                // Uses the session manager's current cookie, not the key stored by
                // RegisterSession; an empty cookie skips the check and leads to denial.
                string sessionCookie = _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie;
                if (!string.IsNullOrEmpty(sessionCookie))
                {
                    // The fully qualified name of the session's primary credentials is what the
                    // admin check receives.
                    userName = _securityManager.GetSessionPrimaryCredentials(sessionCookie).FullyQualifiedName.FQN;
                    // Passing IntPtr.Zero reverts the thread to the process identity for the
                    // marshaled call, and disposing the context restores the previous identity
                    // afterwards.
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        // Calls the host's singleton method by name with the user name and session
                        // cookie; the result is unboxed to bool, so a reply of another type throws
                        // and is handled by the catch below.
                        IsAdminUser = (bool)_serverMarshaling.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { userName }, sessionCookie);
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and swallowed; denial then follows from IsAdminUser
                // still being false.
                if (_logger != null)
                    _logger.LogMessage(GetType().FullName, 
                (long)OAuthServiceError.AdminWindowError, 
                new string[] { exc.Message }
                );
            }
            // Reached both for a user who is not an admin and for any failure above, and throws in
            // both cases, so callers only continue when the check returned true.
            if (!IsAdminUser)
            {
                // The message template comes from the resources with the user name inserted, and
                // the same text is logged and thrown.
                string errMessage = string.Format(Resources.ErrorAdminRight, userName);
                if (_logger != null)
                    _logger.LogMessage(
                    GetType().FullName,
                    (long)OAuthServiceError.AdminWindowError,
                    new string[] { errMessage }
                    );
                throw new UnauthorizedAccessException(errMessage);
            }
        }
        #endregion
    }
}
