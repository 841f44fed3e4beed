using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using SourceCode.Data.Configuration;
using SourceCode.Data.Logging;
using SourceCode.Data.Sql;
using SourceCode.Net.TransientFaultRecovery;
using SourceCode.Data.Properties;

namespace SourceCode.Data
{
    /// <summary>
    /// Provides access to a data source, typically a SQL database.
    /// </summary>
    public sealed class Dac : IDisposable
    {
        /// <summary>
        /// Holds any failure from the static constructor. Each instance constructor rethrows it, so
        /// a bad policy configuration surfaces on every construction rather than as a
        /// TypeInitializationException at first type use.
        /// </summary>
        private static readonly Exception _cctorException;

        /// <summary>
        /// Policies keyed by provider type plus the configured connection string value. Looked up
        /// using the connection string name in GetPolicyElement.
        /// </summary>
        private static readonly Dictionary<Tuple<RuntimeTypeHandle, string>, PolicyConfigurationElement> _policiesByConnectionString;

        /// <summary>
        /// One fallback policy per provider type, used when no connection-specific policy matches.
        /// </summary>
        private static readonly Dictionary<RuntimeTypeHandle, PolicyConfigurationElement> _defaultPolicies;

        internal static readonly IDataLoggingProvider Logging = new DataLoggingProvider();

        private bool _isDisposed;

        /// <summary>
        /// Used when neither the settings nor the policy element supply a positive timeout.
        /// </summary>
        public const int DefaultCommandTimeoutSeconds = 60;

        /// <summary>
        /// Gets a value indicating whether the current transaction, if any, is transactional.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the current transaction is transactional;
        /// otherwise, <see langword="false"/>.
        /// </value>
        private bool IsTransactional
        {
            get
            {
                TransactionFrame currentFrame = TransactionFrame.Current;
                return currentFrame != null && currentFrame.IsTransactional;
            }
        }

        /// <summary>
        /// Gets the current database connection.
        /// </summary>
        /// <value>The current database connection.</value>
        internal WeakReference CurrentConnection { get; private set; }

        /// <summary>
        /// A list of open connections that must be closed on disposal.
        /// </summary>
        private readonly List<ReliableDbConnection> _connections;

        /// <summary>
        /// Private backing field for all settings.
        /// </summary>
        private DacSettings _settings;

        /// <summary>
        /// Opened once per instance at the end of the constructor and closed in Dispose.
        /// </summary>
        private ActivityScope _loggingScope;

        #region Public Properties

        /// <summary>
        /// Gets or sets the command timeout for commands on this instance.
        /// </summary>
        /// <value>The timeout, in seconds. If set to <c>0</c>, command execution has no time limit.</value>
        public int CommandTimeout
        {
            get { return _settings.CommandTimeout; }
            set { _settings.CommandTimeout = value; }
        }

        /// <summary>
        /// Gets or sets the connection string to use. If it is empty, the connection string from <see cref="ConnectionStringName"/> is used.
        /// If <see cref="UseThreadUserForConnection" /> is <see langword="true" />, user information in the connection string is ignored and each user
        /// has its own connection.
        /// </summary>
        /// <value>The connection string to use, or blank to use the connection string from <see cref="ConnectionStringName"/>.</value>
        public string ConnectionString
        {
            get { return _settings.ConnectionString; }
            set { _settings.ConnectionString= value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="IDataAccessProvider"/> instance to use, or <see langword="null" /> to create a <see cref="SqlDataAccessProvider"/> instance as necessary.
        /// </summary>
        /// <value>The <see cref="IDataAccessProvider" /> instance to use.</value>
        public IDataAccessProvider DataAccessProvider
        {
            get { return _settings.DataAccessProvider; }
            set { _settings.DataAccessProvider = value; }
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Builds the policy lookup tables once from configuration. Duplicate keys, or a provider
        /// type that cannot be loaded, make Add or GetType throw. The throw is captured instead of
        /// escaping.
        /// </summary>
        static Dac()
        {
            try
            {
                _policiesByConnectionString = new Dictionary<Tuple<RuntimeTypeHandle, string>, PolicyConfigurationElement>();
                _defaultPolicies = new Dictionary<RuntimeTypeHandle, PolicyConfigurationElement>();

                foreach (PolicyConfigurationElement element in DataConfigurationSection.Instance.Policies.Cast<PolicyConfigurationElement>())
                {
                    // GetType with throwOnError true makes an unknown provider type name fail here
                    // rather than leaving a missing policy.
                    RuntimeTypeHandle providerType = Type.GetType(element.Provider, true).TypeHandle;

                    if (string.IsNullOrEmpty(element.ConnectionString))
                        _defaultPolicies.Add(providerType, element);
                    else
                        _policiesByConnectionString.Add(Tuple.Create(providerType, element.ConnectionString), element);
                }
            }
            catch (Exception ex)
            {
                _cctorException = ex;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dac"/> class.
        /// </summary>
        /// <param name="connectionStringName">The name of a connection string in the configuration file.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="connectionStringName"/> is <see langword="null"/> or an empty string.</exception>
        /// <exception cref="System.TypeInitializationException">The type initializer failed.</exception>
        public Dac(string connectionStringName)
            : this(new DacSettings(connectionStringName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dac"/> class.
        /// </summary>
        /// <param name="provider">The <see cref="IDataAccessProvider"/> instance to use, or <see langword="null" /> to create one based on the specified provider in the relevant connection string element.</param>
        /// <param name="connectionStringName">The name of a connection string in the configuration file.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="connectionStringName"/> is <see langword="null"/> or an empty string.</exception>
        /// <exception cref="System.TypeInitializationException">The type initializer failed.</exception>
        public Dac(IDataAccessProvider provider, string connectionStringName)
            : this(new DacSettings(provider, connectionStringName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dac"/> class.
        /// </summary>
        /// <param name="settings">The settings used to initialize the <see cref="Dac"/>.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="settings" /> is <see langword="null" />.</exception>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">The connection string to use could not be retrieved, either because the string names section is not correct, <paramref name="settings" /> is invalid,
        /// or there is no data configuration section and the ConnectionString property is empty.</exception>
        /// <exception cref="System.TypeInitializationException">The type initializer failed.</exception>
        public Dac(DacSettings settings)
        {
            // Rethrows the stored configuration failure, so no instance is built with half-filled
            // policy tables.
            if (_cctorException != null)
                throw _cctorException;

            if (settings == null)
                throw new ArgumentNullException("settings");

            _connections = new List<ReliableDbConnection>();
            _settings = settings;

            // A null provider falls back to the shared SQL provider before the policy lookup,
            // which keys on the provider's type.
            if (_settings.DataAccessProvider == null)
                _settings.DataAccessProvider = SqlDataAccessProvider.Default;

            // An explicit connection string wins. Otherwise it is resolved from the named
            // configuration entry, and a missing or empty entry is reported as a configuration
            // error.
            if (string.IsNullOrEmpty(_settings.ConnectionString))
            {
                if (string.IsNullOrEmpty(_settings.ConnectionStringName))
                    throw new ArgumentNullException("settings.ConnectionString");

                if (ConfigurationManager.ConnectionStrings[_settings.ConnectionStringName] == null)
                    throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, Resources.Configuration_ConnectionStringNotFound, _settings.ConnectionStringName));
                _settings.ConnectionString = ConfigurationManager.ConnectionStrings[_settings.ConnectionStringName].ConnectionString;
                if (string.IsNullOrEmpty(_settings.ConnectionString))
                    throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, Resources.Configuration_ConnectionStringEmpty, _settings.ConnectionStringName));
            }

            // Resolved after the provider and connection string are set, because the lookup
            // depends on both.
            PolicyConfigurationElement policyElement = this.GetPolicyElement();

            // Only policies the caller left null are filled. Each comes from the policy element if
            // one matched, or else from the provider's defaults.
            if (_settings.CommandRetryPolicy == null)
                _settings.CommandRetryPolicy = this.GetPolicy(policyElement, RetryPolicyType.Command);
            if (_settings.ConnectionRetryPolicy == null)
                _settings.ConnectionRetryPolicy = this.GetPolicy(policyElement, RetryPolicyType.Connection);
            if (_settings.TransactionRetryPolicy == null)
                _settings.TransactionRetryPolicy = this.GetPolicy(policyElement, RetryPolicyType.Transaction);
            if (_settings.ConnectionFailoverPolicy == null)
                _settings.ConnectionFailoverPolicy = this.GetPolicy(policyElement, RetryPolicyType.ConnectionFailover);

            // A zero or negative timeout is replaced: from the policy element when it has an
            // Execution section, otherwise with 60 seconds. A fractional TotalSeconds is truncated
            // by the int cast.
            if (_settings.CommandTimeout <= 0)
                settings.CommandTimeout = (policyElement == null || policyElement.Execution == null) ? DefaultCommandTimeoutSeconds : (int)policyElement.Execution.CommandTimeout.TotalSeconds;

            // With KeepOpen the connection opens eagerly, so connection failures surface at
            // construction. CreateConnection registers it in _connections, and Dispose closes it
            // there.
            if (_settings.KeepOpen)
                GetConnection().Open();

            if(_loggingScope != null)
            {
                // This should never happen, but we got a CA2000, so we might as well make sure.
                System.Diagnostics.Debugger.Break();
            }

            // Connections created without a configuration name log under the name "Unknown".
            _loggingScope = Logging.DacScopeStart(_settings.DataAccessProvider.GetType().Name, _settings.UseThreadUserForConnection, string.IsNullOrEmpty(_settings.ConnectionStringName)? "Unknown": _settings.ConnectionStringName);
        }

        /// <summary>
        /// A matched configuration element takes precedence over the provider's built-in retry
        /// defaults.
        /// </summary>
        private RetryPolicy GetPolicy(PolicyConfigurationElement element, RetryPolicyType type)
        {
            if (element != null)
                return element.GetPolicy(type);

            return _settings.DataAccessProvider.CreateDefaultRetryPolicy(type);
        }

        /// <summary>
        /// A policy tied to the connection string name is tried first, then the provider-wide
        /// default. Returns null when neither exists.
        /// </summary>
        private PolicyConfigurationElement GetPolicyElement()
        {
            RuntimeTypeHandle providerType = Type.GetTypeHandle(_settings.DataAccessProvider);
            PolicyConfigurationElement policyElement = null;

            // If a connection string name is specified, look for a policy element specific to it; otherwise use the provider's default policy element.
            if (!string.IsNullOrEmpty(_settings.ConnectionStringName) && _policiesByConnectionString.TryGetValue(Tuple.Create(providerType, _settings.ConnectionStringName), out policyElement))
                return policyElement;

            _defaultPolicies.TryGetValue(providerType, out policyElement);
            return policyElement;
        }

        #endregion Constructors

        /// <summary>
        /// Creates a command that runs on this instance, in its transaction when one is open.
        /// </summary>
        public DacClient.DacCommand CreateCommand(string query = null, CommandType commandType = CommandType.Text)
        {
            return new DacClient.DacCommand(this, query, commandType);
        }

        #region Dispose

        /// <summary>
        /// Releases all resources used by an instance of the <see cref="Dac"/> class.
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls are ignored. The flag is set before disposal work, so the
            // Execute methods that check it reject calls from then on.
            if (_isDisposed)
                return;

            _isDisposed= true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the current instance of the <see cref="Dac"/> class.
        /// </summary>
        /// <param name="disposing">A value indicating whether the object is disposing.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The logging scope is disposed after all tracked connections, even if disposing a
                // connection throws.
                using (_loggingScope)
                {
                    foreach (ReliableDbConnection connection in _connections)
                        connection.Dispose();

                    // Clearing drops the references so disposed connections are never disposed a
                    // second time.
                    _connections.Clear();
                }
            }
        }

        #endregion Dispose

        #region Connection methods

        /// <summary>
        /// Gets a connection to this instance's database, creating one if necessary.
        /// </summary>
        /// <returns>An open database connection.</returns>
        internal ReliableDbConnection GetConnection()
        {
            // A connection already enlisted in the ambient transaction frame for this connection
            // string is reused. Only without one is a connection created.
            return TransactionFrame.GetConnection(ConnectionString) ?? CreateConnection(ConnectionString);
        }

        /// <summary>
        /// Creates a connection to this instance's database.
        /// </summary>
        /// <param name="connectionString">The connection string to use.</param>
        /// <returns>A connection to this instance's database.</returns>
        private ReliableDbConnection CreateConnection(string connectionString)
        {
            ReliableDbConnection connection;

            // With KeepOpen, a still-open connection from the previous call is reused. The weak
            // reference lets a connection nobody holds be collected rather than kept alive by this
            // field.
            if (_settings.KeepOpen && this.CurrentConnection != null && this.CurrentConnection.Target != null && ((ReliableDbConnection)this.CurrentConnection.Target).State == ConnectionState.Open)
            {
                ReliableDbConnection currentConnection = (ReliableDbConnection)this.CurrentConnection.Target;
                // The Contains check keeps the list free of duplicates, so each connection is
                // disposed once.
                if (!_connections.Contains(currentConnection))
                    _connections.Add(currentConnection);

                TransactionFrame.NotifyConnection(currentConnection);
                return currentConnection;
            }

            connection= new ReliableDbConnection(this.DataAccessProvider, connectionString, _settings.ConnectionRetryPolicy, _settings.CommandRetryPolicy, _settings.ConnectionFailoverPolicy, _settings.TransactionRetryPolicy, _settings.UseThreadUserForConnection, _settings.KeepOpen);

            // Transactional and KeepOpen connections are tracked and opened here, because the
            // per-call methods do not dispose them. Other connections are owned by the calling
            // method.
            if (this.IsTransactional || _settings.KeepOpen)
            {
                _connections.Add(connection);
                connection.Open();
            }

            this.CurrentConnection = new WeakReference(connection);
            return connection;
        }

        #endregion Connection methods

        /// <exception cref="System.ObjectDisposedException">The instance has been disposed.</exception>
        public int ExecuteNonQuery(CommandType commandType, string commandText, IEnumerable<object> parameters)
        {
            if (_isDisposed)
                throw new ObjectDisposedException("Dac");

            ReliableDbConnection connection = this.GetConnection();
            // Only connections the caller does not share are disposed after the call.
            // Transactional or KeepOpen connections stay open for later work, and a null using
            // target is allowed.
            using (this.IsTransactional || _settings.KeepOpen ? null : connection)
            using (ReliableDbCommand command = connection.CreateCommand())
            {
                command.CommandText = commandText;
                command.CommandType = commandType;
                command.CommandTimeout = this.CommandTimeout;
                this.AddParameters(parameters, command);
                return connection.ExecuteCommand(command);
            }
        }

        /// <exception cref="System.ObjectDisposedException">The instance has been disposed.</exception>
        public object ExecuteScalar(CommandType commandType, string commandText, IEnumerable<object> parameters)
        {
            if (_isDisposed)
                throw new ObjectDisposedException("Dac");

            ReliableDbConnection connection = this.GetConnection();
            using (this.IsTransactional || _settings.KeepOpen ? null : connection)
            using (ReliableDbCommand command = connection.CreateCommand())
            {
                command.CommandText = commandText;
                command.CommandType = commandType;
                command.CommandTimeout = this.CommandTimeout;
                this.AddParameters(parameters, command);
                return command.ExecuteScalar();
            }
        }

        public DataSet ExecuteDataSet(CommandType commandType, string commandText, IEnumerable<object> parameters)
        {
            if (_isDisposed)
                throw new ObjectDisposedException("Dac");

            ReliableDbConnection connection = this.GetConnection();
            using (this.IsTransactional || _settings.KeepOpen ? null : connection)
            using (ReliableDbCommand command = connection.CreateCommand())
            {
                command.CommandText = commandText;
                command.CommandType = commandType;
                command.CommandTimeout = this.CommandTimeout;
                this.AddParameters(parameters, command);
                return command.ExecuteDataSet(CommandBehavior.Default);
            }
        }

        public DataTable ExecuteDataTable(CommandType commandType, string commandText, IEnumerable<object> parameters)
        {
            if (_isDisposed)
                throw new ObjectDisposedException("Dac");

            // Invariant locale keeps sorting and parsing in the loaded table independent of the
            // thread culture.
            DataTable dataTable = new DataTable();
            dataTable.Locale = CultureInfo.InvariantCulture;

            ReliableDbConnection connection = this.GetConnection();
            using (this.IsTransactional || _settings.KeepOpen ? null : connection)
            using (ReliableDbCommand command = connection.CreateCommand())
            {
                command.CommandText = commandText;
                command.CommandType = commandType;
                command.CommandTimeout = this.CommandTimeout;
                this.AddParameters(parameters, command);
                using (var reader = command.ExecuteReader())
                    dataTable.Load(reader);
            }

            return dataTable;
        }

        public IDataReader ExecuteReader(CommandBehavior commandBehavior, CommandType commandType, string commandText, IEnumerable<object> parameters)
        {
            if (_isDisposed)
                throw new ObjectDisposedException("Dac");

            // Disposing the command at return leaves the returned reader usable. Outside a
            // transaction, CloseConnection makes closing the reader close the connection, which
            // nothing else here closes.
            var reader = this.GetConnection().CreateCommand();
            using (reader)
            {
                reader.CommandText = commandText;
                reader.CommandType = commandType;
                reader.CommandTimeout = this.CommandTimeout;
                this.AddParameters(parameters, reader);
                return reader.ExecuteReader(this.IsTransactional ? commandBehavior : commandBehavior | CommandBehavior.CloseConnection);
            }
        }

        public XmlReader ExecuteXmlReader(CommandType commandType, string commandText, IEnumerable<object> parameters)
        {
            ReliableDbConnection connection = this.GetConnection();
            using (ReliableDbCommand command = connection.CreateCommand())
            {
                command.CommandText = commandText;
                command.CommandType = commandType;
                command.CommandTimeout = this.CommandTimeout;
                this.AddParameters(parameters, command);
                // The returned reader owns the connection outside a transaction, so the connection
                // is not disposed here. The caller must dispose the reader.
                return connection.ExecuteCommand<XmlReader>(command, this.IsTransactional ? CommandBehavior.Default : CommandBehavior.CloseConnection);
            }
        }

        public TextReader ExecuteTextReader(CommandType commandType, string commandText, IEnumerable<object> parameters)
        {
            ReliableDbConnection connection = this.GetConnection();
            using (ReliableDbCommand command = connection.CreateCommand())
            {
                command.CommandText = commandText;
                command.CommandType = commandType;
                command.CommandTimeout = this.CommandTimeout;
                this.AddParameters(parameters, command);
                return connection.ExecuteCommand<TextReader>(command, this.IsTransactional ? CommandBehavior.Default : CommandBehavior.CloseConnection);
            }
        }

        public Stream ExecuteStream(CommandType commandType, string commandText, IEnumerable<object> parameters)
        {
            ReliableDbConnection connection = this.GetConnection();
            using (ReliableDbCommand command = connection.CreateCommand())
            {
                command.CommandText = commandText;
                command.CommandType = commandType;
                command.CommandTimeout = this.CommandTimeout;
                this.AddParameters(parameters, command);
                return connection.ExecuteCommand<Stream>(command, this.IsTransactional ? CommandBehavior.Default : CommandBehavior.CloseConnection);
            }
        }

        public void CopyRows(RowCopyInfo options)
        {
            ReliableDbConnection connection = this.GetConnection();
            // The delegate's result tells ExecuteDelegate whether the work ran outside a
            // transaction (true) or inside the ambient one (false).
            connection.ExecuteDelegate(c =>
            {
                // The copy joins the ambient transaction for this connection string when one
                // exists. Otherwise it runs with no transaction.
                var transaction = TransactionFrame.GetTransaction(connection.ConnectionString);
                
                if (transaction == null)
                {
                    this.DataAccessProvider.CopyRows(c, null, options);
                    return true;
                }
                
                this.DataAccessProvider.CopyRows(c, transaction.GetUnderlyingTransaction(), options);
                return false;
            });
        }

        internal void AddParameters(IEnumerable<object> parameters, ReliableDbCommand command)
        {
            IList<object> paramList;
            IEnumerable<object> nestedParameters;
            if (parameters == null)
                return;

            // Unwraps single-element lists that only wrap another sequence. For example, a call
            // passing one array through params reaches here as [[...]], and the loop reduces it to
            // the inner list. A lone IDbDataParameter is never unwrapped.
            while (!(parameters is IDbDataParameter) && (paramList = parameters as IList<object>) != null && paramList.Count == 1 && !(paramList[0] is IDbDataParameter) && (nestedParameters = paramList[0] as IEnumerable<object>) != null)
                parameters = nestedParameters;

            using (IEnumerator<object> enumerator = parameters.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IDbDataParameter dbParameter = enumerator.Current as IDbDataParameter;
                    // Plain values come in name/value pairs. A non-string where a name is expected
                    // throws ArgumentNullException, and a name with no following value throws
                    // ArgumentOutOfRangeException.
                    if (dbParameter == null)
                    {
                        string name = enumerator.Current as string;
                        if (name == null)
                            throw new ArgumentNullException("parameters");

                        if (!enumerator.MoveNext())
                            throw new ArgumentOutOfRangeException("parameters");

                        object parameter = enumerator.Current;
                        // In this section, parameter is of any value including DBNull.Value, or a IDbDataParameterSetup instance.
                        IDbDataParameterSetup setup = parameter as IDbDataParameterSetup;
                        ReliableDbType dbType;
                        string defaultPhysicalType;

                        // A setup object picks its own type and configures the parameter. It needs
                        // the provider assigned first, to resolve types.
                        if (setup != null)
                        {
                            setup.DataAccessProvider = this.DataAccessProvider;
                            setup.GetParameterType(out dbType, out defaultPhysicalType);
                            dbParameter = this.DataAccessProvider.CreateDbDataParameter(name, dbType, defaultPhysicalType);
                            setup.SetupParameter(dbParameter);
                        }
                        else if (parameter == null || Convert.IsDBNull(parameter))
                        {
                            dbParameter = this.DataAccessProvider.CreateDbDataParameter(name, ReliableDbType.DBNull, null);
                            dbParameter.Value = DBNull.Value;
                        }
                        else
                        {
                            parameter = this.DataAccessProvider.CoerceToDbValue(parameter, null, out dbType, out defaultPhysicalType);
                            dbParameter = this.DataAccessProvider.CreateDbDataParameter(name, dbType, defaultPhysicalType);
                            dbParameter.Value = parameter;
                        }
                    }
                    else
                    {
                        // Caller-supplied parameters are recreated through the provider rather
                        // than added directly.
                        dbParameter = this.DataAccessProvider.CreateDbDataParameter(dbParameter);
                    }

                    command.Parameters.Add(dbParameter);
                }
            }
        }

        public void ExecuteInTransaction(Action<IReliableDbTransaction> unitOfWork)
        {
            this.ExecuteInTransaction(AmbientTransactionOption.Default, unitOfWork);
        }

        public void ExecuteInTransaction(AmbientTransactionOption option, Action<IReliableDbTransaction> unitOfWork)
        {
            if (unitOfWork == null)
                throw new ArgumentNullException("unitOfWork");

            // Runs the unit of work until the transaction stops asking for a retry. Exceptions the
            // transaction considers retryable are swallowed, and the loop repeats. Others
            // propagate and dispose the transaction.
            using (IReliableDbTransaction transaction= this.ExecuteInTransaction(option))
                do
                {
                    try
                    {
                        unitOfWork(transaction);
                    }
                    catch (Exception ex) when (!transaction.ShouldRethrowException(ex))
                    {
                        ex.Suppress("Will be retried.");
                    }
                } while (transaction.ShouldRetry);
        }

        public IReliableDbTransaction ExecuteInTransaction(AmbientTransactionOption option)
        {
            // CreateConnection is passed directly, so a new frame gets its own connection rather
            // than one from an existing frame.
            return TransactionFrame.Open(option, CreateConnection);
        }

        public int ExecuteNonQuery(string storedProcedureName, params object[] parameters)
        {
            return this.ExecuteNonQuery(storedProcedureName, (IEnumerable<object>)parameters);
        }

        public int ExecuteNonQuery(string storedProcedureName, IEnumerable<object> parameters)
        {
            return this.ExecuteNonQuery(CommandType.StoredProcedure, storedProcedureName, parameters);
        }

        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameters)
        {
            return this.ExecuteDataSet(CommandType.StoredProcedure, storedProcedureName, parameters);
        }

        public DataTable ExecuteDataTable(string storedProcedureName, params object[] parameters)
        {
            return this.ExecuteDataTable(CommandType.StoredProcedure, storedProcedureName, parameters);
        }

        public object ExecuteScalar(string storedProcedureName, params object[] parameters)
        {
            return this.ExecuteScalar(CommandType.StoredProcedure, storedProcedureName, parameters);
        }

        public T ExecuteScalar<T>(string storedProcedureName, params object[] parameters)
        {
            return ExecuteScalar<T>(CommandType.StoredProcedure, storedProcedureName, parameters);
        }

        public T ExecuteScalar<T>(string storedProcedureName, IEnumerable<object> parameters)
        {
            return ExecuteScalar<T>(CommandType.StoredProcedure, storedProcedureName, parameters);
        }

        public T ExecuteScalar<T>(CommandType commandType, string queryText, params object[] parameters)
        {
            return ExecuteScalar<T>(commandType, queryText, (IEnumerable<object>)parameters);
        }

        public T ExecuteScalar<T>(CommandType commandType, string queryText, IEnumerable<object> parameters)
        {
            var result = ExecuteScalar(commandType, queryText, parameters);
            // Null and DBNull both yield default(T), so a missing value in a non-nullable T reads
            // as 0 or false.
            if (result == null || Convert.IsDBNull(result))
                return default(T);

            return this.DataAccessProvider.CoerceFromDbValue<T>(result);
        }

        public IDataReader ExecuteReader(string storedProcedureName, params object[] parameters)
        {
            return this.ExecuteReader(storedProcedureName, (IEnumerable<object>)parameters);
        }

        public IDataReader ExecuteReader(string storedProcedureName, IEnumerable<object> parameters)
        {
            return this.ExecuteReader(CommandType.StoredProcedure, storedProcedureName, parameters);
        }

        public IDataReader ExecuteReader(CommandType commandType, string commandText, IEnumerable<object> parameters)
        {
            return this.ExecuteReader(CommandBehavior.Default, commandType, commandText, parameters);
        }

        public XmlReader ExecuteXmlReader(string storedProcedureName, params object[] parameters)
        {
            return this.ExecuteXmlReader(CommandType.StoredProcedure, storedProcedureName, parameters);
        }

        public TextReader ExecuteTextReader(string storedProcedureName, params object[] parameters)
        {
            return this.ExecuteTextReader(CommandType.StoredProcedure, storedProcedureName, parameters);
        }

        public Stream ExecuteStream(string storedProcedureName, params object[] parameters)
        {
            return this.ExecuteStream(CommandType.StoredProcedure, storedProcedureName, parameters);
        }

        public int ExecuteNonQuery(CommandType commandType, string commandText, params object[] parameters)
        {
            return ExecuteNonQuery(commandType, commandText, (IEnumerable<object>) parameters);
        }

        public IDataReader ExecuteReader(CommandType commandType, string commandText, params object[] parameters)
        {
            return ExecuteReader(commandType, commandText, (IEnumerable<object>) parameters);
        }

        public DataSet ExecuteDataSet(CommandType commandType, string commandText, params object[] parameters)
        {
            return ExecuteDataSet(commandType, commandText, (IEnumerable<object>) parameters);
        }

        public DataTable ExecuteDataTable(CommandType commandType, string commandText, params object[] parameters)
        {
            return ExecuteDataTable(commandType, commandText, (IEnumerable<object>) parameters);
        }

        public object ExecuteScalar(CommandType commandType, string commandText, params object[] parameters)
        {
            return ExecuteScalar(commandType, commandText, (IEnumerable<object>) parameters);
        }

        public Stream ExecuteStream(CommandType commandType, string commandText, params object[] parameters)
        {
            return ExecuteStream(commandType, commandText, (IEnumerable<object>) parameters);
        }

        public TextReader ExecuteTextReader(CommandType commandType, string commandText, params object[] parameters)
        {
            return ExecuteTextReader(commandType, commandText, (IEnumerable<object>) parameters);
        }

        public XmlReader ExecuteXmlReader(CommandType commandType, string commandText, params object[] parameters)
        {
            return ExecuteXmlReader(commandType, commandText, (IEnumerable<object>) parameters);
        }
    }

    /// <summary>
    /// Contains settings for a <see cref="Dac"/> instance.
    /// </summary>
    public sealed class DacSettings
    {
        /// <summary>
        /// Gets or sets the <see cref="IDataAccessProvider"/> to use, or <see langword="null" /> to create one based on the specified provider in the relevant connection string element.
        /// </summary>
        /// <value>The <see cref="IDataAccessProvider" /> to use.</value>
        public IDataAccessProvider DataAccessProvider { get; set; }

        /// <summary>
        /// Gets or sets the command timeout, in seconds.
        /// </summary>
        /// <value>The timeout, in seconds. If set to <c>0</c>, the default will be used.</value>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// Gets or sets the name of the connection string in the configuration file.
        /// </summary>
        /// <value>The name of the connection string in the configuration file.</value>
        public string ConnectionStringName { get; set; }

        /// <summary>
        /// Gets or sets the connection string to use. If it is empty, the connection string from <see cref="ConnectionStringName" /> is used.
        /// If <see cref="UseThreadUserForConnection" /> is <see langword="true" />, user information in the connection string is ignored and each user
        /// has its own connection.
        /// </summary>
        /// <value>The connection string to use, or <see langword="null" /> to use the connection string from <see cref="ConnectionStringName" />.</value>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the database connection is to remain open after every method call.
        /// </summary>
        /// <value>
        /// <see langword="true"/> to keep the connection open; otherwise, <see langword="false"/> to close the connection when it is not used.</value>
        public bool KeepOpen { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the specified user name and password are ignored and the current user is used to authenticate the connection when a connection is made for a thread.
        /// </summary>
        /// <value>
        /// <see langword="true"/> to use the thread login information in place of the login specified in the connection string when a connection is made for a thread;
        /// otherwise, <see langword="false"/>.</value>
        public bool UseThreadUserForConnection { get; set; }

        /// <summary>
        /// Gets or sets the retry policy to use when opening connections.
        /// </summary>
        public RetryPolicy ConnectionRetryPolicy { get; set; }

        /// <summary>
        /// Gets or sets the retry policy to use when executing commands.
        /// </summary>
        public RetryPolicy CommandRetryPolicy { get; set; }

        /// <summary>
        /// Gets or sets the retry policy that determines when a failover is necessary.
        /// </summary>
        public RetryPolicy ConnectionFailoverPolicy { get; set; }

        /// <summary>
        /// Gets or sets the retry policy to use when committing or rolling back a transaction.
        /// </summary>
        public RetryPolicy TransactionRetryPolicy { get; set; }

        /// <summary>
        /// Parameterless form for object-initializer use. The Dac constructor fills unset values.
        /// </summary>
        public DacSettings()
        {
        }

        public DacSettings(string connectionStringName)
            : this(null, connectionStringName)
        {
        }

        public DacSettings(IDataAccessProvider dataAccessProvider, string connectionStringName)
            : this()
        {
            this.DataAccessProvider = dataAccessProvider;
            this.ConnectionStringName = connectionStringName;
        }

        public Dac Create()
        {
            return new Dac(this);
        }
    }
}
