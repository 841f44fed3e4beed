/*
 * Keeps a client-side copy of environment settings data: templates with their environment
 * instances, field types, plugin types and the fields of each environment. The data is fetched
 * from an EnvironmentSettingsServer as byte archives and rebuilt into local collections. The
 * server object is created lazily, by ChangeServerConnection, InitializeSettingsServer or the
 * EnvironmentSettingsServer getter, from the stored connection string, and a shared _serverOffline
 * flag set on socket errors stops later initialization. InitializeSettingsManager refills
 * whichever collections are empty and then picks a current environment. Refresh connects if
 * needed, reinitializes, reloads every environment's fields and disconnects again, and field types
 * must be loaded before any fields, since each field is cloned from its type's field instance
 * looked up by id.
 */
namespace SourceCode.EnvironmentSettings.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Net.Sockets;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Security.UserRoleManager.Client;
    using SourceCode.Serialization;

    /// <summary>
    /// The Environment Settings Manager used to access Environment Settings methods such as initilization, refreshing and connecting to the server.
    /// </summary>
    [Serializable]
    public class EnvironmentSettingsManager : EnvironmentContainerObject
    {
        #region Class Level Members

        /// <summary>
        /// Raw user name given to the constructor or the CurrentUserName setter; the
        /// CurrentUserName getter reads it to build the formatted name and never returns it
        /// directly.
        /// </summary>
        private string _userName;
        /// <summary>
        /// Label fetched from the role manager server the first time the formatted user name is
        /// built, and passed with the raw name to FormatItemName.
        /// </summary>
        private string _defaultLabel;
        /// <summary>
        /// Cached result of formatting the user name; while it holds a non-empty value the getter
        /// returns it without asking the role manager server again, and Dispose resets it to empty.
        /// </summary>
        private string _formattedName;
        /// <summary>
        /// Id of the selected environment; CurrentEnvironment resolves it against the templates on
        /// every read, and it is written by ChangeEnvironment, the CurrentEnvironment setter and
        /// deserialization, becoming empty when the setter receives null.
        /// </summary>
        private string _currentEnvironmentId;
        /// <summary>
        /// Starts as an empty string; the ConnectionString setter stores a value before checking
        /// its format, and ChangeServerConnection overwrites it in its finally block whatever the
        /// outcome.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// Filled by InitializeFieldTypes with the FieldType of the first field type the server
        /// returns, or by the property setter and deserialization.
        /// </summary>
        private string _defaultFieldType;
        /// <summary>
        /// Becomes true once InitializeSettingsManager gets past its offline check, and is set back
        /// to false by ConnectToServer whenever ChangeServerConnection reports an online server.
        /// </summary>
        private bool _hasInitialized;
        /// <summary>
        /// Set on a SocketException from the Connection getter, ChangeServerConnection or
        /// InitializeSettingsServer, and cleared when the server reports Online; while set,
        /// ConnectionState reports Closed and InitializeSettingsManager returns at once.
        /// </summary>
        private bool _serverOffline;
        /// <summary>
        /// True only when this class opened _connection itself in the Connection getter; it decides
        /// whether the Connection setter closes and Dispose disposes the current connection, so
        /// connections supplied from outside are left alone.
        /// </summary>
        private bool _closeConnection;
        /// <summary>
        /// Connection shared by the role manager server and the settings server; the Connection
        /// getter opens one on demand from the stored connection string.
        /// </summary>
        private BaseAPIConnection _connection;
        /// <summary>
        /// Created on first use by RoleManagerServer with the current Connection; the Connection
        /// setter forwards any new connection to it once it exists.
        /// </summary>
        private UserRoleManagerServer _userRoleManagerServer;
        /// <summary>
        /// Single server object all data requests go through; several methods read the field
        /// directly and others go through the property, which may create it or reconnect it.
        /// </summary>
        private EnvironmentSettingsServer _environmentSettingsServer;
        /// <summary>
        /// Field types loaded from the server; the property creates an empty collection on first
        /// read, while InitializeSettingsManager checks the raw field so that checking does not
        /// create it.
        /// </summary>
        private EnvironmentFieldTypeCollection _environmentFieldTypes;
        private EnvironmentPluginTypeCollection _environmentPluginTypes;
        private EnvironmentTemplateCollection _environmentTemplates;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentSettingsManager"/> class.
        /// The Environment Settings Manager used to access Environment Settings methods such as initilization, refreshing and connecting to the server.
        /// </summary>
        /// <param name="connectToServer">
        /// Whether to connect to the server or not.
        /// </param>
        public EnvironmentSettingsManager(bool connectToServer)
            : this(EnvironmentSettingsHelper.GetLoggedInUser(), connectToServer, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentSettingsManager"/> class.
        /// The Environment Settings Manager used to access Environment Settings methods such as initilization, refreshing and connecting to the server.
        /// </summary>
        /// <param name="connectToServer">
        /// Whether to connect to the server or not.
        /// </param>
        /// <param name="useCache">Whether to use cache or not.</param>
        public EnvironmentSettingsManager(bool connectToServer, bool useCache)
            : this(EnvironmentSettingsHelper.GetLoggedInUser(), connectToServer, useCache)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentSettingsManager"/> class.
        /// The Environment Settings Manager used to access Environment Settings methods such as initilization, refreshing and connecting to the server.
        /// </summary>
        /// <param name="currentUserName">
        /// The current user name.
        /// </param>
        /// <param name="connectToServer">
        /// Whether to connect to the server or not.
        /// </param>
        public EnvironmentSettingsManager(string currentUserName, bool connectToServer)
            : this(currentUserName, connectToServer, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentSettingsManager"/> class.
        /// The Environment Settings Manager used to access Environment Settings methods such as initilization, refreshing and connecting to the server.
        /// </summary>
        /// <param name="currentUserName">
        /// The current user name.
        /// </param>
        /// <param name="connectToServer">
        /// Whether to connect to the server or not.
        /// </param>
        /// <param name="useCache">Whether to use cache or not.</param>
        public EnvironmentSettingsManager(string currentUserName, bool connectToServer, bool useCache)
        {
            // No server call happens here; the connectToServer and useCache arguments of the
            // chaining constructors end here, and the server, connection and collections are all
            // created later on first use.
            _hasInitialized = false;
            _connectionString = string.Empty;
            _userName = currentUserName;
        }

        /// <summary>
        /// Uses the <see cref="SerializationInfo"/>  GetValue method to deserialize the <see cref="EnvironmentSettingsManager"/>.
        /// </summary>
        /// <param name="si">
        /// <see cref="SerializationInfo"/> representing the serialized data.
        /// </param>
        /// <param name="context">
        /// <see cref="StreamingContext"/> representing the source and destination of the serilization stream.
        /// </param>
        protected EnvironmentSettingsManager(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
            // The keys read here have to match the ones GetObjectData writes; the user name,
            // flags, connection and server objects are not part of the stored data, so after
            // deserialization they keep their defaults and are rebuilt lazily.
            _connectionString = si.GetString("ConnectionString");
            _defaultFieldType = si.GetString("DefaultFieldType");
            _currentEnvironmentId = si.GetString("CurrentEnvironmentId");
            // The as casts give null when the stored value has another type, in which case the
            // lazy property getters create an empty collection on the next read.
            _environmentTemplates = si.GetValue("EnvironmentTemplates", typeof(EnvironmentTemplateCollection)) as EnvironmentTemplateCollection;
            _environmentFieldTypes = si.GetValue("EnvironmentFieldTypes", typeof(EnvironmentFieldTypeCollection)) as EnvironmentFieldTypeCollection;
            _environmentPluginTypes = si.GetValue("EnvironmentPluginTypes", typeof(EnvironmentPluginTypeCollection)) as EnvironmentPluginTypeCollection;
        }
        #endregion

        #region Public members

        /// <summary>
        /// Gets a value indicating whether this instance has initialized with environment settings.
        /// </summary>
        /// <value><c>true</c> if this instance has initialized; otherwise, <c>false</c>.</value>
        public bool HasInitialized
        {
            // Stays false after construction and after a connection change until
            // InitializeSettingsManager runs past its offline check, even if no server object
            // could be created.
            get { return _hasInitialized; }
        }

        /// <summary>
        /// Gets Environment Field Types.
        /// </summary>
        public EnvironmentFieldTypeCollection EnvironmentFieldTypes
        {
            get
            {
                // Created on demand with this manager as its owner, so callers of the property
                // never receive null even before the server has been asked for field types.
                if (_environmentFieldTypes == null)
                {
                    _environmentFieldTypes = new EnvironmentFieldTypeCollection(this);
                }

                return _environmentFieldTypes;
            }

            // Only code in the same assembly can replace the collection; the lazy getter recreates
            // an empty one if null is assigned.
            internal set
            {
                _environmentFieldTypes = value;
            }
        }

        /// <summary>
        /// Gets Environment Plugin Types.
        /// </summary>
        public EnvironmentPluginTypeCollection EnvironmentPluginTypes
        {
            get
            {
                // Same lazy pattern as the field types: an empty collection owned by this manager
                // is created on first read.
                if (_environmentPluginTypes == null)
                {
                    _environmentPluginTypes = new EnvironmentPluginTypeCollection(this);
                }

                return _environmentPluginTypes;
            }

            internal set
            {
                _environmentPluginTypes = value;
            }
        }

        private string CurrentEnvironmentId
        {
            get
            {
                return _currentEnvironmentId;
            }

            set
            {
                _currentEnvironmentId = value;
            }
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        /// <exception cref="System.FormatException"></exception>
        public string ConnectionString
        {
            // The value is stored before it is validated, so a badly formatted string remains in
            // _connectionString even though the setter then throws.
            set
            {
                _connectionString = value;

                // The builder object is discarded; constructing it only parses the string, and any
                // exception it raises is replaced by a FormatException with the resource message,
                // losing the original exception.
                try
                {
                    ////Aim here is to do a validation on formatting only so need to initilize and connect
                    ////with the server at a later period.
                    var cstring = new SCConnectionStringBuilder(value);
                }
                catch
                {
                    throw new FormatException(Properties.Resources.errorConnectionStringFormat);
                }
            }

            // Returns the stored string as set, including a string that failed the format check,
            // or the empty string the constructor assigns.
            get
            {
                return _connectionString;
            }
        }

        /// <summary>
        /// Gets or sets the connection.
        /// </summary>
        /// <value>
        /// The connection.
        /// </value>
        public BaseAPIConnection Connection
        {
            // Replacing the connection closes the previous one only when this class opened it; a
            // connection handed in from outside is just dropped, and the new one is marked as not
            // owned.
            set
            {
                if (_closeConnection && _connection != null)
                {
                    _connection.Close();
                    _connection = null;
                }

                _closeConnection = false;
                _connection = value;

                // Both servers are pointed at the same new connection if they already exist;
                // servers created later pick up the connection through their own paths.
                if (_userRoleManagerServer != null)
                {
                    _userRoleManagerServer.Connection = value;
                }

                if (_environmentSettingsServer != null)
                {
                    _environmentSettingsServer.Connection = value;
                }
            }

            get
            {
                // Opens a connection lazily through BaseAPI using the stored connection string; a
                // SocketException marks the server offline before it propagates to the caller.
                if (_connection == null)
                {
                    try
                    {
                        BaseAPI baseConnection = new BaseAPI();
                        baseConnection.CreateConnection();
                        baseConnection.Connection.Open(_connectionString);
                        // Marks the connection as owned so that a later Connection assignment
                        // closes it and Dispose disposes it.
                        _closeConnection = true;
                        _connection = baseConnection.Connection;
                    }
                    catch (SocketException e)
                    {
                        _serverOffline = true;
                        throw e;
                    }
                }

                return _connection;
            }
        }

        /// <summary>
        /// Gets or sets the default type of the field.
        /// </summary>
        /// <value>
        /// The type of the default field.
        /// </value>
        public string DefaultFieldType
        {
            set
            {
                _defaultFieldType = value;
            }

            get
            {
                return _defaultFieldType;
            }
        }

        /// <summary>
        /// Gets or sets the name of the current user.
        /// </summary>
        /// <value>
        /// The name of the current user.
        /// </value>
        public string CurrentUserName
        {
            set
            {
                _userName = value;
            }

            get
            {
                // The first read needs RoleManagerServer, which assigns Connection, so reading the
                // user name may open a connection and may throw a SocketException; later reads
                // return the cached string.
                if (string.IsNullOrEmpty(_formattedName))
                {
                    _defaultLabel = RoleManagerServer.GetDefaultLabelName();
                    _formattedName = RoleManagerServer.FormatItemName(_userName, _defaultLabel);
                }

                return _formattedName;
            }
        }

        /// <summary>
        /// Gets the environment settings server.
        /// </summary>
        /// <value>
        /// The environment settings server.
        /// </value>
        internal EnvironmentSettingsServer EnvironmentSettingsServer
        {
            get
            {
                // With no server yet, one is created only when a connection string is set;
                // otherwise null is returned, and callers such as ConnectionState treat that as
                // Closed.
                if (_environmentSettingsServer == null)
                {
                    if (!string.IsNullOrEmpty(ConnectionString))
                    {
                        _environmentSettingsServer = new EnvironmentSettingsServer(ConnectionString);
                    }
                }
                else
                {
                    // An existing server is reconnected only when it reports itself Online but is
                    // not connected; a server whose state is Closed or HasErrors is returned as is
                    // without reconnecting.
                    var isConnected = _environmentSettingsServer.IsConnected;
                    var stateOnline = _environmentSettingsServer.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online;

                    if (isConnected == false && stateOnline == true)
                    {
                        _environmentSettingsServer.Connect();
                    }
                }

                return _environmentSettingsServer;
            }

            set
            {
                _environmentSettingsServer = value;
            }
        }

        /// <summary>
        /// Gets the connection state.
        /// </summary>
        /// <value>
        /// The connection state.
        /// </value>
        public EnvironmentSettingsHelper.ConnectionState ConnectionState
        {
            get
            {
                // Closed is reported when the offline flag is set or no server can be created; the
                // server property is read twice, and each read may create or reconnect the server.
                return (!_serverOffline && 
                    this.EnvironmentSettingsServer != null)
                    ? this.EnvironmentSettingsServer.ConnectionState 
                    : EnvironmentSettingsHelper.ConnectionState.Closed;
            }

            internal set 
            {
                // Writes the state through the EnvironmentSettingsServer getter, so the lazy
                // creation and reconnect rules of that getter apply before the state is changed.
                EnvironmentSettingsServer.ConnectionState = value; 
            }
        }

        /// <summary>
        /// Gets the environment templates.
        /// </summary>
        /// <value>
        /// The environment templates.
        /// </value>
        public EnvironmentTemplateCollection EnvironmentTemplates
        {
            get
            {
                if (_environmentTemplates == null)
                {
                    _environmentTemplates = new EnvironmentTemplateCollection(this);
                }

                return _environmentTemplates;
            }

            internal set
            {
                _environmentTemplates = value;
            }
        }

        /// <summary>
        /// Gets the current environment.
        /// </summary>
        /// <value>
        /// The current environment.
        /// </value>
        public EnvironmentInstance CurrentEnvironment
        {
            get
            {
                // Only the id is kept, so the instance is looked up again on each read, and a
                // stale or unknown id yields null.
                EnvironmentInstance currentEnvironment = null;

                // The raw field is checked so that reading the current environment does not create
                // an empty template collection; with no templates the result is null.
                if (_environmentTemplates != null)
                {
                    currentEnvironment = _environmentTemplates.FindEnvironment(_currentEnvironmentId);
                }

                return currentEnvironment;
            }

            internal set
            {
                // Null clears the selection to an empty string rather than null, which
                // InitializeCurrentEnvironment then treats as no current environment.
                if (value == null)
                {
                    _currentEnvironmentId = string.Empty;
                    return;
                }

                // Only the id of the assigned instance is kept; the instance itself is not stored.
                _currentEnvironmentId = value.EnvironmentId;
            }
        }

        /// <summary>
        /// Gets the current template.
        /// </summary>
        /// <value>
        /// The current template.
        /// </value>
        public EnvironmentTemplate CurrentTemplate
        {
            get
            {
                // Derived from the current environment each time; with no resolvable current
                // environment the template is null.
                EnvironmentInstance currentEnvironment = CurrentEnvironment;
                EnvironmentTemplate currentTemplate = null;

                if (currentEnvironment != null)
                {
                    currentTemplate = currentEnvironment.EnvironmentTemplate;
                }

                return currentTemplate;
            }
        }

        /// <summary>
        /// Gets the contained list.
        /// </summary>
        /// <value>
        /// The contained list.
        /// </value>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Returns the raw field without lazy creation, so the base class gets null until
                // templates were created, loaded or deserialized.
                return _environmentTemplates;
            }
        }

        private UserRoleManagerServer RoleManagerServer
        {
            get 
            {
                // The role manager server is created on first use and given Connection, which may
                // open a new owned connection if none exists yet.
                if (_userRoleManagerServer == null)
                {
                    var serverOuRs = new UserRoleManagerServer();
                    serverOuRs.Connection = Connection;
                    _userRoleManagerServer = serverOuRs;
                }

                return _userRoleManagerServer; 
            }
        }

        /// <summary>
        /// Determines whether the user is authorised to perform a certain action on a particular object.
        /// </summary>
        /// <param name="permissionType">
        /// Type of the permission.
        /// </param>
        /// <param name="objectId">
        /// The in-scope object id.
        /// </param>
        /// <returns>
        /// Whether the user is authorised or not.
        /// </returns>
        internal bool IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes permissionType, string objectId)
        {
            // The rethrow passes any failure from the server check or from building the user name
            // straight to the caller.
            try
            {
                // Returns false without contacting the server when the state is not Online;
                // otherwise asks the server with the formatted user name, which may itself need
                // the role manager server.
                return (ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online) ? this.EnvironmentSettingsServer.IsAuthorised(permissionType, objectId, CurrentUserName) : false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Determines whether the user is authorised to perform read or modify on a particular object.
        /// </summary>
        /// <param name="objectId">
        /// The in-scope object id.
        /// </param>
        /// <returns>
        /// Whether the user is authorised or not.
        /// </returns>
        internal bool IsAuthorised(string objectId)
        {
            // Any exception from either permission check is passed on unchanged to the caller.
            try
            {
                // Two server requests are made in turn; for example a user with read-only
                // permission but no modify permission gets true, and false is returned only when
                // both checks fail or the state is not Online.
                bool isReadOnly = IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_ReadOnly, objectId);
                bool isModified = IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify, objectId);

                return isReadOnly || isModified;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Connects to server.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public void ConnectToServer(string connectionString)
        {
            ////The connection server string has changed from its old value. There should
            ////only be one instance of a Server which directly interacts with the API.
            if (ChangeServerConnection(connectionString))
            {
                ////We want to refresh our data.
                _hasInitialized = false;
            }
        }

        /// <summary>
        /// Connects to the server.
        /// </summary>
        public void ConnectToServer()
        {
            ////The connection server string has changed from its old value. There should
            ////only be one instance of a Server which directly interacts with the API.
            if (ChangeServerConnection(_connectionString))
            {
                ////We want to refresh our data.
                _hasInitialized = false;
            }
        }

        /// <summary>
        /// Disconnects from the server if connected.
        /// </summary>
        public void Disconnect()
        {
            ////Only disconnect if we have an object
            ////Else we should not auto reconnect but only when asked to.
            if (_environmentSettingsServer != null &&
                _environmentSettingsServer.Connection != null &&
                _environmentSettingsServer.Connection.IsConnected)
            {
                // Disconnects only when a server exists and its connection is open; otherwise
                // nothing changes, including the reported state, and no server is created.
                _environmentSettingsServer.Disconnect();
                // The state is written through the ConnectionState setter, which goes through the
                // EnvironmentSettingsServer getter.
                ConnectionState = EnvironmentSettingsHelper.ConnectionState.Closed;
            }
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            // Remembers whether the state was already Online on entry, so that a connection opened
            // only for this refresh is closed again at the end.
            bool connectedToServer = true;

            //// Ensure connections are online - re-initialize all needed.
            if (ConnectionState != EnvironmentSettingsHelper.ConnectionState.Online)
            {
                connectedToServer = false;
                // Uses the stored connection string; when it is empty, ChangeServerConnection
                // returns false and nothing is connected.
                ConnectToServer();
            }

            // Only collections that are empty are fetched again here, so existing templates and
            // types are kept; the loop below reloads the fields of every environment.
            InitializeSettingsManager();

            ////Populate the environment fields and workflow variables.
            ////Though not the most efficient way to do this, it is the most effective.
            foreach (EnvironmentTemplate template in EnvironmentTemplates)
            {
                // One server request is made per environment, and each call clears and refills
                // that environment's fields, or leaves them unchanged if the state is not Online.
                foreach (EnvironmentInstance environment in template.Environments)
                {
                    GetEnvironmentFields(environment);
                }
            }

            if (connectedToServer == false)
            {
                // Disconnects again only when the refresh had to connect, restoring the state it
                // found.
                Disconnect();
            }
        }

        /// <summary>
        /// Changes the environment.
        /// </summary>
        /// <param name="environmentId">The environment id.</param>
        /// <returns>Whether changed or not.</returns>
        public bool ChangeEnvironment(string environmentId)
        {
            // The id is stored without checking that any template holds it; an unknown id makes
            // CurrentEnvironment return null, and the method returns true in every case.
            _currentEnvironmentId = environmentId;
            return true;
        }
        #endregion

        #region Server

        /// <summary>
        /// Returns true when a server ends up Online; ConnectToServer uses that result to clear
        /// _hasInitialized, which happens even when the same connection was already online and
        /// nothing was reconnected.
        /// </summary>
        private bool ChangeServerConnection(string connectionString)
        {
            // Local result, updated by the same-connection check and by the finally block, unless
            // the method returns before reaching its final return.
            bool serverConnected = false;

            // On an early return the finally block still runs, so even a null or empty argument is
            // written to _connectionString and the false result is kept.
            try
            {
                // Nothing is connected for a null or empty string, and the method reports false to
                // its caller.
                if (string.IsNullOrEmpty(connectionString))
                {
                    return false;
                }

                ////We are checking if it is a different server connection
                ////Must a new EnvironmentSettingsSettings object must be created.
                bool isSameConn = _connectionString.Equals(connectionString, StringComparison.InvariantCultureIgnoreCase);
                // The comparison with the stored string ignores case; for example the same string
                // in another letter case counts as the same connection.
                if (_environmentSettingsServer != null)
                {
                    serverConnected = _environmentSettingsServer.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online;
                    // An existing server on the same connection that is Online while the offline
                    // flag is clear is left untouched and true is returned.
                    if (isSameConn && serverConnected && !_serverOffline)
                    {
                        return serverConnected;
                    }
                }

                ////Whether server is online or not doesn't matter. We do not yet know if the calling connection
                ////is any different from the one which is already open due to us checking only a few lines above.
                if (_environmentSettingsServer == null)
                {
                    // A new server is created when none exists, whether or not the connection
                    // string differs from the stored one.
                    _environmentSettingsServer = new EnvironmentSettingsServer(connectionString);
                }
                else
                {
                    // An existing server is pointed at the new string and reconnected, including
                    // the case of the same string on a server that is not Online.
                    _environmentSettingsServer.ConnectionString = connectionString;
                    _environmentSettingsServer.Connect();
                }
            }
            catch (SocketException)
            {
                // A socket failure marks the server offline before the original exception is
                // rethrown with its stack intact.
                _serverOffline = true;
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs after the catch blocks, so if the server still reports Online after a
                // socket error the offline flag set there is cleared again.
                if (_environmentSettingsServer != null && _environmentSettingsServer.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                {
                    _serverOffline = false;
                    serverConnected = true;
                }

                // The stored connection string is updated in every outcome, including thrown
                // exceptions and the empty-argument return.
                _connectionString = connectionString;
            }

            return serverConnected;
        }
        #endregion


        #region Data miners

        private void InitializePluginTypes()
        {
            // Does nothing unless the server reports Online; reading the property may create the
            // server first, and the check would fail if none can be created.
            if (this.EnvironmentSettingsServer.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
            {
                // Collection events are suspended while the whole collection is cleared and
                // rebuilt, and resumed once every record has been added.
                DisableEvents();

                ////1. Remove all from existing environment templates
                int prevCount = EnvironmentPluginTypes.Count;
                // The count is captured before the loop because each removal shrinks the
                // collection; for three items, index zero is removed three times.
                for (int index = 0; index < prevCount; index++)
                {
                    EnvironmentPluginTypes.RemoveAt(0, true);
                }

                ////2. Get all environments from Server and create Template and Instances
                byte[] serialized = _environmentSettingsServer.GetEnvironmentPluginTypes();
                // A null archive marks the server state HasErrors and leaves the plugin type
                // collection empty.
                if (serialized == null)
                {
                    this.EnvironmentSettingsServer.ConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                    return;
                }

                // The values are read in sequence, so the read order below must match the order in
                // which the server writes each record.
                ArchiveX environmentArchive = new ArchiveX(serialized);
                // The leading boolean of the archive is read and discarded so that the count that
                // follows is read from the right place.
                environmentArchive.GetBool();

                int countOfFields = environmentArchive.GetInt32();

                // Each record holds five strings: id, name, event name, instance type and
                // description, read in that order.
                for (int index = 0; index < countOfFields; index++)
                {
                    string pluginTypeId = environmentArchive.GetString();
                    string pluginTypeName = environmentArchive.GetString();
                    string eventName = environmentArchive.GetString();
                    string serializedInstanceType = environmentArchive.GetString();
                    string pluginTypeDescription = environmentArchive.GetString();

                    // The constructor takes the event name last, so the argument order differs
                    // from the order in which the values were read.
                    EnvironmentPluginType pluginType = new EnvironmentPluginType(pluginTypeId, pluginTypeName, serializedInstanceType, pluginTypeDescription, eventName);
                    // The field is non-null here because the EnvironmentPluginTypes getter used
                    // during clearing creates the collection if needed.
                    _environmentPluginTypes.Add(pluginType, true);
                }

                EnableEvents();
            }
        }

        private void InitializeFieldTypes()
        {
            // Same Online guard as for plugin types; when the state is not Online the existing
            // field types are kept untouched.
            if (this.EnvironmentSettingsServer.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
            {
                DisableEvents();

                ////1. Remove all from existing environment templates
                int prevCount = EnvironmentFieldTypes.Count;
                // Removes from the front a fixed number of times, using the count taken before any
                // item is removed.
                for (int index = 0; index < prevCount; index++)
                {
                    EnvironmentFieldTypes.RemoveAt(0, true);
                }

                ////2. Get all environments from Server and create Template and Instances
                byte[] serialized = _environmentSettingsServer.GetEnvironmentFieldTypes();
                // A null archive marks the server state HasErrors, leaving the field type
                // collection empty and the default field type unchanged.
                if (serialized == null)
                {
                    this.EnvironmentSettingsServer.ConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                    return;
                }

                ArchiveX environmentArchive = new ArchiveX(serialized);
                // The leading boolean is skipped so the record count is read next.
                environmentArchive.GetBool();

                int countOfFields = environmentArchive.GetInt32();
                // Counts the records added so far; only the first record in the archive sets the
                // default field type.
                int counter = 0;
                // Each record holds six strings followed by a boolean for internal encryption,
                // read in this order.
                for (int index = 0; index < countOfFields; index++)
                {
                    string fieldTypeId = environmentArchive.GetString();
                    string fieldTypeName = environmentArchive.GetString();
                    string fieldDescription = environmentArchive.GetString();
                    // The server sends the type name before its assembly.
                    string serializedInstanceType = environmentArchive.GetString();
                    string serializedInstanceValue = environmentArchive.GetString();
                    string rendererType = environmentArchive.GetString();
                    bool requiresInternalEncryption = environmentArchive.GetBool();

                    EnvironmentFieldType fieldType = new EnvironmentFieldType(fieldTypeId, fieldTypeName, fieldDescription, serializedInstanceType, serializedInstanceValue, rendererType, requiresInternalEncryption);

                    // The field is non-null because the EnvironmentFieldTypes getter used during
                    // clearing creates it.
                    _environmentFieldTypes.Add(fieldType, true);
                    // For example with records for types A, B and C in that order, the default
                    // field type becomes A's FieldType; with zero records the previous default
                    // stays.
                    if (counter == 0)
                    {
                        _defaultFieldType = fieldType.FieldType;
                    }

                    counter++;
                }

                EnableEvents();
            }
        }

        private void InitializeSettingsServer()
        {
            // Creates a server only when none exists and a connection string is stored; an
            // existing server is kept as it is.
            try
            {
                bool isConnStringNull = string.IsNullOrEmpty(_connectionString);

                if (_environmentSettingsServer == null && !isConnStringNull)
                {
                    _environmentSettingsServer = new EnvironmentSettingsServer(_connectionString);
                    // The offline flag is only cleared here, never set, so a server that comes up
                    // in another state leaves the flag as it was.
                    if (_environmentSettingsServer.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        _serverOffline = false;
                    }
                }
            }
            catch (SocketException eSocket)
            {
                // A socket failure while creating the server marks it offline before the exception
                // is rethrown.
                _serverOffline = true;
                throw eSocket;
            }
            catch (Exception e)
            {
                // Any other exception is passed on to the caller after leaving the offline flag
                // unchanged.
                throw e;
            }
        }

        private void InitializeCurrentEnvironment()
        {
            // Picks a current environment only when none resolves; an id that still matches an
            // environment is kept.
            if (CurrentEnvironment == null)
            {
                ////Something went wrong in obtaining the current environment.
                var currEnvTemplate = EnvironmentTemplates.DefaultTemplate;

                // Falls back to the first template when none is marked default; with no templates
                // at all nothing is selected.
                if (currEnvTemplate == null && EnvironmentTemplates.Count > 0)
                {
                    currEnvTemplate = EnvironmentTemplates[0];
                }

                // For example a template without a default environment but with environments X and
                // Y selects X; a template with no environments leaves the current environment
                // null.
                if (currEnvTemplate != null)
                {
                    if (currEnvTemplate.DefaultEnvironment == null)
                    {
                        if (currEnvTemplate.Environments.Count > 0)
                        {
                            CurrentEnvironment = currEnvTemplate.Environments[0];
                        }
                    }
                    else
                    {
                        CurrentEnvironment = currEnvTemplate.DefaultEnvironment;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the settings manager.
        /// </summary>
        public void InitializeSettingsManager()
        {
            // While the server is marked offline nothing is loaded and _hasInitialized stays as it
            // was.
            if (_serverOffline)
            {
                return;
            }

            // Creates the server from the stored connection string if needed, which may throw a
            // SocketException and set the offline flag.
            InitializeSettingsServer();

            // With no connection string there is no server, so all loading is skipped but the
            // manager is still marked as initialized below.
            if (this.EnvironmentSettingsServer != null)
            {
                // The flag is true when there are no templates; templates are fetched only when
                // the collection is empty.
                bool isTemplatesAvailable = EnvironmentTemplates.Count <= 0;

                if (isTemplatesAvailable)
                {
                    // Connects with the stored string before fetching when the state is not
                    // Online.
                    if (isTemplatesAvailable && ConnectionState != EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        ConnectToServer();
                    }

                    // Builds the templates and their environment instances from the server's
                    // environment data.
                    InitializeEnvironments();
                }

                // True when the field types were never created or are empty; reading the field
                // avoids creating an empty collection just to check it.
                bool isFieldTypesAvailable = _environmentFieldTypes == null || !(_environmentFieldTypes.Count > 0);

                if (isFieldTypesAvailable)
                {
                    if (isFieldTypesAvailable && ConnectionState != EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        ConnectToServer();
                    }

                    // Field types are loaded before InitializeCurrentEnvironment and the field
                    // loading below, which look up each field's type by id.
                    InitializeFieldTypes();
                }

                // Same check for plugin types, again on the raw field so no empty collection is
                // created.
                bool isPluginTypesAvailable = _environmentPluginTypes == null || !(_environmentPluginTypes.Count > 0);
                if (isPluginTypesAvailable)
                {
                    if (isPluginTypesAvailable && ConnectionState != EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        ConnectToServer();
                    }

                    InitializePluginTypes();
                }

                // Runs after templates are loaded so the default template and environment can be
                // found.
                InitializeCurrentEnvironment();
            }

            // Marked initialized whenever the offline check passed, even if no server existed or
            // some loading returned early.
            _hasInitialized = true;

            // Loads fields only for the current environment and only when it has none; other
            // environments are filled by Refresh or explicit calls.
            if (this.EnvironmentSettingsServer != null &&
                CurrentEnvironment != null &&
                CurrentEnvironment.EnvironmentFields.Count <= 0)
            {
                GetEnvironmentFields(CurrentEnvironment);
            }
        }

        /// <summary>
        /// Initializes the settings manager.
        /// </summary>
        /// <param name="connectToServer">Whether to connect to the server or not.</param>
        public void InitializeSettingsManager(bool connectToServer)
        {
            try
            {
                // The existing server is dropped so that InitializeSettingsManager builds a new
                // one from the stored connection string.
                if (_environmentSettingsServer != null)
                {
                    // The shared connection is detached first so the manager's own connection is
                    // not left attached to the disposed server.
                    if (_environmentSettingsServer.Connection == _connection)
                    {
                        _environmentSettingsServer.Connection = null;
                    }

                    _environmentSettingsServer.Dispose();
                }

                _environmentSettingsServer = null;

                // Collections are not cleared here, so only empty collections are fetched again
                // through the new server.
                InitializeSettingsManager();
            }
            catch (Exception e)
            {
                // Any exception from disposing or reinitializing is passed on to the caller.
                throw e;
            }
        }

        /// <summary>
        /// Gets the plugin type.
        /// </summary>
        /// <param name="pluginTypeId">The plugin type id.</param>
        /// <returns>
        /// The plugin type.
        /// </returns>
        internal EnvironmentPluginType GetPluginType(string pluginTypeId)
        {
            try
            {
                EnvironmentPluginType retVal = null;

                // Linear search in load order; the first plugin type whose id equals the argument
                // is returned, comparing with ordinal, case-sensitive string equality.
                foreach (EnvironmentPluginType tmpPluginType in EnvironmentPluginTypes)
                {
                    if (tmpPluginType.PluginTypeId.Equals(pluginTypeId))
                    {
                        retVal = tmpPluginType;
                        break;
                    }
                }

                // Null when no plugin type matches; reading EnvironmentPluginTypes creates an
                // empty collection first if none exists, which also gives null.
                return retVal;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private bool InitializeEnvironments()
        {
            try
            {
                // Returns true without changing anything when the state is not Online.
                if (ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                {
                    // Events are suspended while all templates are removed and rebuilt from the
                    // archive.
                    DisableEvents();

                    ////1. Remove all from existing environment templates
                    int prevCount = EnvironmentTemplates.Count;
                    // The count is taken before removal because each RemoveAt shrinks the
                    // collection.
                    for (int index = 0; index < prevCount; index++)
                    {
                        EnvironmentTemplates.RemoveAt(0, true);
                    }

                    ////2. Get all environments from Server and create Template and Instances
                    byte[] serialized = _environmentSettingsServer.GetEnvironmentData(CurrentUserName);

                    // A null archive sets the state to HasErrors and returns false with the
                    // templates already cleared.
                    if (serialized == null)
                    {
                        this.EnvironmentSettingsServer.ConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                        return false;
                    }

                    ArchiveX envArchive = new ArchiveX(serialized);
                    // The leading boolean is skipped before the record count.
                    envArchive.GetBool();

                    // Each record pairs one environment with its template, so a template appears
                    // once per environment it holds.
                    int countOfTemplates = envArchive.GetInt32();

                    for (int index = 0; index < countOfTemplates; index++)
                    {
                        //// Environment Instance Related

                        ////Environment Instance
                        bool instanceIsReadOnly = envArchive.GetBool();
                        // Environment values come first in each record, then the template values,
                        // each group ending with owner, creator and modifier names.
                        string environmentId = envArchive.GetString();
                        string environmentName = envArchive.GetString();
                        string environmentDescription = envArchive.GetString();
                        bool environmentIsDefault = envArchive.GetBool();
                        DateTime environmentDateCreated = envArchive.GetDateTime();
                        DateTime environmentDateModified = envArchive.GetDateTime();

                        ////Named Item Specific
                        string instanceOwnerName = envArchive.GetString();
                        string instanceCreatedBy = envArchive.GetString();
                        string instanceModifiedBy = envArchive.GetString();

                        //// Environment Template Related

                        //// Environment Template
                        bool templateIsReadOnly = envArchive.GetBool();
                        string templateId = envArchive.GetString();
                        string templateName = envArchive.GetString();
                        string templateDescription = envArchive.GetString();
                        bool templateIsDefault = envArchive.GetBool();
                        DateTime templateDateCreated = envArchive.GetDateTime();
                        DateTime templateDateModified = envArchive.GetDateTime();

                        //// Named Item Specific
                        string templateOwnerName = envArchive.GetString();
                        string templateCreatedBy = envArchive.GetString();
                        string templateModifiedBy = envArchive.GetString();

                        ////Create an Environment Template
                        EnvironmentTemplate template = null;

                        // Templates are matched by name; the first record for a name creates the
                        // template with all its metadata.
                        if (EnvironmentTemplates.GetItemByName(templateName) == null)
                        {
                            template = new EnvironmentTemplate(templateId, templateName, templateDescription);
                            template.ReadOnly = templateIsReadOnly;
                            template.IsDefaultTemplate = templateIsDefault;
                            template.ModifyTime = templateDateModified;
                            template.CreateTime = templateDateCreated;
                            template.CreatedBy = templateCreatedBy;
                            template.ModifiedBy = templateModifiedBy;
                            template.OwnerFullName = templateOwnerName;
                            EnvironmentTemplates.Add(template, true);
                        }
                        else
                        {
                            // Later records for the same name update only default, read-only,
                            // modify time and modifier; id, description, creation data and owner
                            // from the first record are kept.
                            template = EnvironmentTemplates.GetItemByName(templateName);
                            template.IsDefaultTemplate = templateIsDefault;
                            template.ReadOnly = templateIsReadOnly;
                            template.ModifyTime = templateDateModified;
                            template.ModifiedBy = templateModifiedBy;
                        }

                        ////Create an Instance
                        bool isEmptyName = string.IsNullOrEmpty(environmentName);
                        // A record with an empty environment name only contributes its template;
                        // an environment name already present in that template is skipped as a
                        // duplicate.
                        bool instanceExists = isEmptyName || template.Environments.GetItemByName(environmentName) != null;
                        if (!isEmptyName && !instanceExists)
                        {
                            EnvironmentInstance environmentInstance = new EnvironmentInstance(environmentId, environmentName, environmentDescription);
                            environmentInstance.ReadOnly = instanceIsReadOnly;
                            environmentInstance.IsDefaultEnvironment = environmentIsDefault;
                            environmentInstance.ModifyTime = environmentDateModified;
                            environmentInstance.CreateTime = environmentDateCreated;
                            environmentInstance.CreatedBy = instanceCreatedBy;
                            environmentInstance.ModifiedBy = instanceModifiedBy;
                            environmentInstance.OwnerFullName = instanceOwnerName;

                            // The template's events are suspended only for the single add of the
                            // new instance.
                            template.DisableEvents();
                            template.Environments.Add(environmentInstance, true);
                            template.EnableEvents();
                        }
                    }

                    // Manager events resume only after every record has been processed.
                    EnableEvents();
                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure marks the server state HasErrors through the field before the
                // exception is rethrown.
                _environmentSettingsServer.ConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                throw e;
            }
        }

        /// <summary>
        /// Gets the Template Fields from the Backend.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns>Whether the fields were obtainable.</returns>
        public bool GetTemplateFields(EnvironmentTemplate template)
        {
            try
            {
                // A null template returns false without touching the server.
                if (template == null)
                {
                    return false;
                }

                // When the state is not Online the template is left untouched and true is still
                // returned.
                if (ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                {
                    template.DisableEvents();
                    // The template is linked to this manager before its fields are rebuilt.
                    template.EnvironmentSettingsManager = this;

                    ////1. Remove all from existing environment templates
                    int prevCount = template.TemplateFields.Count;
                    // All existing template fields are removed from the front using the count
                    // taken before removal.
                    for (int index = 0; index < prevCount; index++)
                    {
                        template.TemplateFields.RemoveAt(0, true);
                    }

                    ////2. Get all environments from Server and create Template and Instances
                    string environmentInstanceId = string.Empty;
                    // An empty instance id is passed, so the request carries only the template id.
                    byte[] serialized = this.EnvironmentSettingsServer.GetTemplateFields(template.TemplateId, environmentInstanceId);

                    // A null archive sets HasErrors and returns false with the template's fields
                    // already cleared.
                    if (serialized == null)
                    {
                        this.EnvironmentSettingsServer.ConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                        return false;
                    }

                    ArchiveX environmentArchive = new ArchiveX(serialized);
                    // The leading boolean is skipped before the field count.
                    environmentArchive.GetBool();

                    int countOfFields = environmentArchive.GetInt32();

                    // Each record holds id, name, description, value and type id, two dates,
                    // owner, creator, modifier and a default flag, read in that order.
                    for (int index = 0; index < countOfFields; index++)
                    {
                        //// Environment Field Instance

                        ////Environment Field Instance
                        string environmentFieldId = environmentArchive.GetString();
                        string environmentFieldName = environmentArchive.GetString();
                        string environmentFieldDescription = environmentArchive.GetString();
                        string environmentFieldValue = environmentArchive.GetString();

                        string envFieldTypeId = environmentArchive.GetString();

                        DateTime environmentFieldDateCreated = environmentArchive.GetDateTime();
                        DateTime environmentFieldDateModified = environmentArchive.GetDateTime();

                        ////Named Item Specific
                        string environmentFieldOwnerName = environmentArchive.GetString();
                        string environmentFieldCreatedBy = environmentArchive.GetString();
                        string environmentFieldModifiedBy = environmentArchive.GetString();
                        bool fieldIsDefault = environmentArchive.GetBool();

                        ////Create an Envornment Field
                        EnvironmentFieldType mainFieldType =
                            EnvironmentFieldTypes.GetItemById(envFieldTypeId);

                        if (mainFieldType != null && mainFieldType != null)
                        {
                            // A type whose field instance is not an EnvironmentField is also
                            // skipped.
                            EnvironmentField fieldTmplt =
                            mainFieldType.FieldInstance as EnvironmentField;

                            if (fieldTmplt != null)
                            {
                                // Each field is built from a clone of its type's field instance
                                // and then given the record's metadata.
                                EnvironmentField environmentField = fieldTmplt.Clone<EnvironmentField>();

                                ////Create an EF
                                environmentField.FieldId = environmentFieldId;
                                environmentField.FieldName = environmentFieldName;
                                environmentField.FieldDescription = environmentFieldDescription;
                                environmentField.IsDefaultField = fieldIsDefault;

                                environmentField.CreateTime = environmentFieldDateCreated;
                                environmentField.CreatedBy = environmentFieldCreatedBy;

                                environmentField.ModifyTime = environmentFieldDateModified;
                                environmentField.ModifiedBy = environmentFieldModifiedBy;

                                environmentField.OwnerFullName = environmentFieldOwnerName;
                                // Template fields get an empty value; the value read from the
                                // archive is not applied.
                                environmentField.Value = string.Empty;
                                // The type id is taken from the looked-up type rather than the raw
                                // string read from the record.
                                environmentField.FieldTypeId = mainFieldType.FieldTypeId;

                                template.TemplateFields.Add(environmentField, true);
                            }
                        }
                    }

                    // Events resume only once all fields have been added to the template.
                    template.EnableEvents();
                }

                return true;
            }
            catch (Exception e)
            {
                // The error state is set through the EnvironmentSettingsServer getter before the
                // exception is rethrown.
                this.EnvironmentSettingsServer.ConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                throw e;
            }
        }

        /// <summary>
        /// Gets the Environment Fields from the Backend.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <returns>Whether the environment fields were obtainable.</returns>
        public bool GetEnvironmentFields(EnvironmentInstance environment)
        {
            try
            {
                // A null environment returns false without contacting the server.
                if (environment == null)
                {
                    return false;
                }

                // When the state is not Online the existing fields stay and true is returned.
                if (ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                {
                    environment.DisableEvents();
                    // The manager is set on the environment's template before the fields are
                    // rebuilt.
                    environment.EnvironmentTemplate.EnvironmentSettingsManager = this;

                    ////1. Remove all from existing environment templates
                    int prevCount = environment.EnvironmentFields.Count;
                    // All existing fields are cleared from the front using the count taken before
                    // removal.
                    for (int index = 0; index < prevCount; index++)
                    {
                        environment.EnvironmentFields.RemoveAt(0, true);
                    }

                    ////2. Get all environments from Server and create Template and Instances
                    string environmentFieldTypeId = string.Empty;
                    // An empty field type id is sent, the same argument GetTypedEnvironmentFields
                    // uses when it clears every field.
                    byte[] serialized = 
                        this.EnvironmentSettingsServer.GetEnvironmentFields(
                            environment.EnvironmentId, 
                            environmentFieldTypeId);

                    // A null archive sets HasErrors and returns false, leaving the environment
                    // with no fields.
                    if (serialized == null)
                    {
                        this.EnvironmentSettingsServer.ConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                        return false;
                    }

                    var environmentArchive = new 
                        ArchiveX(serialized);
                    
                    // The leading boolean is skipped before the field count.
                    environmentArchive.GetBool();

                    int countOfFields = environmentArchive.GetInt32();

                    // Records here carry an environment instance id and a tenant id between the
                    // value and the type id; both are read so later values line up, and neither is
                    // used.
                    for (int index = 0; index < countOfFields; index++)
                    {
                        //// Environment Field Instance

                        ////Environment Field Instance
                        string environmentFieldId = 
                            environmentArchive.GetString();
                        string environmentFieldName = environmentArchive.GetString();
                        string environmentFieldDescription = 
                            environmentArchive.GetString();
                    
                        ////Non XRef fields flows to be of TEXT Type
                        string environmentFieldValue = 
                            environmentArchive.GetString();
                        string environmentInstanceId = 
                            environmentArchive.GetString();
                        string tenantId = environmentArchive.GetString();
                        string envFieldTypeId = environmentArchive
                            .GetString();
                    
                        DateTime environmentFieldDateCreated = 
                            environmentArchive.GetDateTime();
                        DateTime environmentFieldDateModified = 
                            environmentArchive.GetDateTime();

                        ////Named Item Specific
                        string environmentFieldOwnerName = 
                            environmentArchive.GetString();
                        string environmentFieldCreatedBy = 
                            environmentArchive.GetString();
                        string environmentFieldModifiedBy = 
                            environmentArchive.GetString();
                        bool fieldIsDefault = 
                            environmentArchive.GetBool();

                        ////Create an Envornment Field
                        EnvironmentFieldType mainFieldType =
                            EnvironmentFieldTypes.GetItemById(envFieldTypeId);
                    
                        if (mainFieldType != null && 
                            mainFieldType != null)
                        {
                            EnvironmentField fieldTmplt =
                                mainFieldType.FieldInstance as EnvironmentField;

                            // Types whose field instance is not an EnvironmentField produce no
                            // field.
                            if (fieldTmplt != null)
                            {
                                EnvironmentField environmentField = fieldTmplt.Clone<EnvironmentField>();

                                ////Create an EF
                                environmentField.FieldId = environmentFieldId;
                                environmentField.FieldName = environmentFieldName;
                                environmentField.FieldDescription = environmentFieldDescription;
                                environmentField.IsDefaultField = fieldIsDefault;

                                environmentField.CreateTime = environmentFieldDateCreated;
                                environmentField.CreatedBy = environmentFieldCreatedBy;
                            
                                environmentField.ModifyTime = environmentFieldDateModified;
                                environmentField.ModifiedBy = environmentFieldModifiedBy;

                                environmentField.OwnerFullName = environmentFieldOwnerName;
                                // Unlike template fields, environment fields keep the value read
                                // from the archive.
                                environmentField.Value = environmentFieldValue;
                                environmentField.FieldTypeId = mainFieldType.FieldTypeId;

                                environment.EnvironmentFields.Add(environmentField, true);
                            }
                        }
                    }

                    // Events resume only after every field has been added.
                    environment.EnableEvents();
                }

                return true;
            }
            catch (Exception e)
            {
                // The error state is set through the server property before rethrowing.
                this.EnvironmentSettingsServer.ConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                throw e;
            }
        }

        /// <summary>
        /// Gets the typed environment fields.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <param name="fieldType">Type of the field.</param>
        /// <returns>Whether Fields Obtained.</returns>
        public bool GetTypedEnvironmentFields(EnvironmentInstance environment, string fieldType)
        {
            try
            {
                // A null environment returns false without any server request.
                if (environment == null)
                {
                    return false;
                }

                if (ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                {
                    environment.DisableEvents();

                    ////1. Remove all from existing environment templates
                    string environmentFieldTypeId = string.Empty;

                    // The argument is a field type name, resolved to its id; an empty name or one
                    // with no matching type leaves the id empty.
                    if (!string.IsNullOrEmpty(fieldType))
                    {
                        EnvironmentFieldType envFieldType = EnvironmentFieldTypes.GetItemByName(fieldType);

                        if (envFieldType != null)
                        {
                            environmentFieldTypeId = envFieldType.FieldTypeId;
                        }
                    }

                    // With no resolved type id every field is removed, so the call acts like a
                    // full reload.
                    if (string.IsNullOrEmpty(environmentFieldTypeId))
                    {
                        int prevCount = environment.EnvironmentFields.Count;
                        for (int index = 0; index < prevCount; index++)
                        {
                            environment.EnvironmentFields.RemoveAt(0, true);
                        }
                    }
                    else
                    {
                        // Matching fields are gathered into a separate list first so the
                        // collection is not changed while it is being enumerated.
                        List<EnvironmentField> removeEntities = new List<EnvironmentField>();
                        foreach (EnvironmentField field in environment.EnvironmentFields)
                        {
                            // Compares type ids ignoring case; for example fields A and C of type
                            // T1 and B of type T2, with T1 requested, lose A and C and keep B.
                            if (field.FieldTypeId.Equals(environmentFieldTypeId, StringComparison.InvariantCultureIgnoreCase))
                            {
                                ////Remove only From the MAIN Collection
                                removeEntities.Add(field);
                            }
                        }

                        foreach (EnvironmentField envField in removeEntities)
                        {
                            environment.EnvironmentFields.Remove(envField, true);
                        }
                    }

                    ////2. Get all environments from Server and create Template and Instances
                    byte[] serialized = this.EnvironmentSettingsServer.GetEnvironmentFields(environment.EnvironmentId, environmentFieldTypeId);

                    // A null archive sets HasErrors and returns false after the matching fields
                    // were already removed.
                    if (serialized == null)
                    {
                        this.EnvironmentSettingsServer.ConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                        return false;
                    }

                    ArchiveX environmentArchive = new ArchiveX(serialized);
                    // The leading boolean is skipped before the field count.
                    environmentArchive.GetBool();

                    int countOfFields = environmentArchive.GetInt32();

                    // Same record layout as GetEnvironmentFields, including the unused instance
                    // and tenant ids read to keep later values aligned.
                    for (int index = 0; index < countOfFields; index++)
                    {
                        //// Environment Field Instance

                        ////Environment Field Instance
                        string environmentFieldId = environmentArchive.GetString();
                        string environmentFieldName = environmentArchive.GetString();
                        string environmentFieldDescription = environmentArchive.GetString();
                        string environmentFieldValue = environmentArchive.GetString();
                        string environmentInstanceId = environmentArchive.GetString();
                        string tenantId = environmentArchive.GetString();
                        string envFieldTypeId = environmentArchive.GetString();
                        DateTime environmentFieldDateCreated = environmentArchive.GetDateTime();
                        DateTime environmentFieldDateModified = environmentArchive.GetDateTime();

                        ////Named Item Specific
                        string environmentFieldOwnerName = environmentArchive.GetString();
                        string environmentFieldCreatedBy = environmentArchive.GetString();
                        string environmentFieldModifiedBy = environmentArchive.GetString();
                        bool fieldIsDefault = environmentArchive.GetBool();

                        ////Create an Envornment Field
                        EnvironmentFieldType mainFieldType =
                            EnvironmentFieldTypes.GetItemById(envFieldTypeId);

                        // Records with an unknown type id are consumed without adding a field.
                        if (mainFieldType != null && mainFieldType != null)
                        {
                            // The new field is cloned from the type's field instance, then given
                            // the record's metadata and value.
                            EnvironmentField environmentField = (mainFieldType.FieldInstance as EnvironmentField).Clone<EnvironmentField>();

                            ////Create an EF
                            environmentField.FieldId = environmentFieldId;
                            environmentField.FieldName = environmentFieldName;
                            environmentField.FieldDescription = environmentFieldDescription;
                            environmentField.IsDefaultField = fieldIsDefault;
                            environmentField.CreateTime = environmentFieldDateCreated;
                            environmentField.CreatedBy = environmentFieldCreatedBy;
                            environmentField.ModifyTime = environmentFieldDateModified;
                            environmentField.ModifiedBy = environmentFieldModifiedBy;
                            environmentField.OwnerFullName = environmentFieldOwnerName;
                            environmentField.Value = environmentFieldValue;
                            environmentField.FieldTypeId = mainFieldType.FieldTypeId;

                            // Fields are appended to the environment after the kept fields of
                            // other types.
                            environment.EnvironmentFields.Add(environmentField, true);
                        }
                    }

                    // Events resume once the typed fields have been added.
                    environment.EnableEvents();
                }

                return true;
            }
            catch (Exception e)
            {
                // The error state is set through the server property before rethrowing.
                this.EnvironmentSettingsServer.ConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                throw e;
            }
        }

        /// <summary>
        /// Gets the default environment field by name.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>
        /// The field.
        /// </returns>
        public string GetDefaultEnvironmentFieldByName(string fieldName)
        {
            // Passes the name straight to the server, without the Online check the other loaders
            // make; the getter may create or reconnect the server first.
            return this.EnvironmentSettingsServer.GetDefaultEnvironmentFieldByName(fieldName);
        }
        #endregion

        #region Serializable
        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            // Server objects, the connection and the collections are released only when disposing;
            // the fields below are reset in both cases.
            if (disposing)
            {
                ////Dispose.
                if (_environmentSettingsServer != null)
                {
                    // The shared connection is detached before the server is disposed, so
                    // disposing the server is not handed the manager's connection.
                    if (_environmentSettingsServer.Connection == _connection)
                    {
                        _environmentSettingsServer.Connection = null;
                    }

                    _environmentSettingsServer.Dispose();
                }

                if (_userRoleManagerServer != null)
                {
                    // After detaching, the conditional calls below dispose only a connection the
                    // role manager holds other than the shared one; if it shared this manager's
                    // connection, nothing is disposed there.
                    if (_userRoleManagerServer.Connection == _connection)
                    {
                        _userRoleManagerServer.Connection = null;
                    }

                    _userRoleManagerServer?.Connection?.Dispose();
                }

                // The shared connection is disposed only when this class opened it; a connection
                // supplied from outside is left to its owner.
                if (_closeConnection && _connection != null)
                {
                    _connection.Dispose();
                    _connection = null;
                }

                if (_environmentFieldTypes != null)
                {
                    // Each item is disposed and then removed from the front, using the count taken
                    // before the loop.
                    int fieldTypesCount = _environmentFieldTypes.Count;
                    for (int index = 0; index < fieldTypesCount; index++)
                    {
                        _environmentFieldTypes[0].Dispose();
                        _environmentFieldTypes.RemoveAt(0, true);
                    }
                }

                if (_environmentPluginTypes != null)
                {
                    int pluginTypesCount = _environmentPluginTypes.Count;
                    for (int index = 0; index < pluginTypesCount; index++)
                    {
                        _environmentPluginTypes[0].Dispose();
                        _environmentPluginTypes.RemoveAt(0, true);
                    }
                }

                if (_environmentTemplates != null)
                {
                    int templatesCount = _environmentTemplates.Count;
                    for (int index = 0; index < templatesCount; index++)
                    {
                        _environmentTemplates[0].Dispose();
                        _environmentTemplates.RemoveAt(0, true);
                    }
                }
            }

            // String fields are reset to empty whether or not managed resources were released.
            _userName = string.Empty;
            _defaultLabel = string.Empty;
            _formattedName = string.Empty;
            _currentEnvironmentId = string.Empty;
            _connectionString = string.Empty;
            _defaultFieldType = string.Empty;

            // References are dropped so later property reads would create new, empty objects.
            _userRoleManagerServer = null;
            _environmentSettingsServer = null;
            _environmentFieldTypes = null;
            _environmentPluginTypes = null;
            _environmentTemplates = null;

            // The base class finishes disposal after this class has released its own state.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Uses the <see cref="SerializationInfo" />  AddValue method to serialize the <see cref="EnvironmentSettingsManager" />.
        /// </summary>
        /// <param name="info">
        /// <see cref="SerializationInfo" /> representing the data and its type.
        /// </param>
        /// <param name="context">
        /// <see cref="StreamingContext" /> representing the source and destination of the serilization stream.
        /// </param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, matching the deserialization constructor, which
            // calls the base constructor before reading these keys.
            base.GetObjectData(info, context);

            // The key names must stay identical to those read by the deserialization constructor.
            info.AddValue("ConnectionString", _connectionString);
            info.AddValue("DefaultFieldType", _defaultFieldType);
            info.AddValue("CurrentEnvironmentId", _currentEnvironmentId);
            // The property getters are used, so collections that were never loaded are written as
            // empty collections and come back non-null after deserialization.
            info.AddValue("EnvironmentTemplates", this.EnvironmentTemplates);
            info.AddValue("EnvironmentFieldTypes", this.EnvironmentFieldTypes);
            info.AddValue("EnvironmentPluginTypes", this.EnvironmentPluginTypes);
        }
        #endregion
    }
}
