namespace SourceCode.Data
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Xml;
    using SourceCode.Data.Logging;
    using SourceCode.Net.TransientFaultRecovery;

    /// <summary>
    /// Wraps a provider connection so that opening it and running commands on it are retried on transient failures.
    /// </summary>
    internal sealed class ReliableDbConnection : IDbConnection
    {
        private readonly IDbConnection _underlyingConnection;
        private readonly RetryPolicy _connectionRetryPolicy;
        private readonly RetryPolicy _commandRetryPolicy;
        private readonly RetryPolicy _failoverPolicy;

        /// <summary>
        /// The result of a command that returns no rows.
        /// </summary>
        internal struct NonQueryResult
        {
            public int RecordsAffected;
        }

        internal ReliableDbConnection(IDataAccessProvider provider, string connectionString, RetryPolicy connectionRetryPolicy, RetryPolicy commandRetryPolicy, RetryPolicy failoverPolicy, RetryPolicy transactionRetryPolicy, bool useThreadUserForConnection, bool keepOpen)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException("connectionString");

            this.DataAccessProvider = provider;
            this.ConnectionString = connectionString;
            this.TransactionRetryPolicy = transactionRetryPolicy;
            this.KeepOpen = keepOpen;
            _connectionRetryPolicy = connectionRetryPolicy;
            _commandRetryPolicy = commandRetryPolicy;
            _failoverPolicy = failoverPolicy;

            // The thread user replaces the login of the connection string: the credentials are dropped
            // and the connection authenticates as whoever the thread runs as.
            if (useThreadUserForConnection)
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                foreach (string key in new[] { "User ID", "UID", "User", "Password", "PWD" })
                    builder.Remove(key);
                builder["Integrated Security"] = true;
                connectionString = builder.ConnectionString;
            }

            _underlyingConnection = provider.AcquireConnection(connectionString);
        }

        /// <summary>
        /// Gets the provider that created the underlying connection.
        /// </summary>
        public IDataAccessProvider DataAccessProvider { get; private set; }

        /// <summary>
        /// Gets the retry policy that decides whether a transaction on this connection is run again.
        /// </summary>
        public RetryPolicy TransactionRetryPolicy { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the connection stays open between calls.
        /// </summary>
        public bool KeepOpen { get; private set; }

        /// <summary>
        /// Gets the connection string this connection was made for, as the caller gave it.
        /// </summary>
        public string ConnectionString { get; private set; }

        string IDbConnection.ConnectionString
        {
            get { return this.ConnectionString; }
            set { throw new NotSupportedException(); }
        }

        public int ConnectionTimeout
        {
            get { return _underlyingConnection.ConnectionTimeout; }
        }

        public string Database
        {
            get { return _underlyingConnection.Database; }
        }

        public ConnectionState State
        {
            get { return _underlyingConnection.State; }
        }

        /// <summary>
        /// Opens the connection, retrying through the failover and connection policies, and tells the current transaction frame.
        /// </summary>
        public void Open()
        {
            if (this.State == ConnectionState.Open)
                return;

            using (Dac.Logging.ConnectionOpenStart())
            {
                Dac.Logging.ExecuteAction(_failoverPolicy, () =>
                    Dac.Logging.ExecuteAction(_connectionRetryPolicy, () =>
                    {
                        // A broken connection has to be closed before it can be opened again.
                        if (_underlyingConnection.State != ConnectionState.Closed)
                            _underlyingConnection.Close();
                        _underlyingConnection.Open();
                    }));
            }

            TransactionFrame.NotifyConnection(this);
        }

        public void Close()
        {
            _underlyingConnection.Close();
        }

        public void ChangeDatabase(string databaseName)
        {
            _underlyingConnection.ChangeDatabase(databaseName);
        }

        /// <summary>
        /// Begins a database transaction on this connection, opening it first if needed.
        /// </summary>
        public ReliableDbTransaction BeginTransaction()
        {
            this.Open();
            return new ReliableDbTransaction(this, _underlyingConnection.BeginTransaction());
        }

        IDbTransaction IDbConnection.BeginTransaction()
        {
            return this.BeginTransaction();
        }

        IDbTransaction IDbConnection.BeginTransaction(IsolationLevel il)
        {
            this.Open();
            return new ReliableDbTransaction(this, _underlyingConnection.BeginTransaction(il));
        }

        /// <summary>
        /// Creates a command bound to this connection and to the current frame's transaction, if any.
        /// </summary>
        public ReliableDbCommand CreateCommand()
        {
            return new ReliableDbCommand(this, _underlyingConnection.CreateCommand())
            {
                Transaction = TransactionFrame.GetTransaction(this.ConnectionString)
            };
        }

        IDbCommand IDbConnection.CreateCommand()
        {
            return this.CreateCommand();
        }

        /// <summary>
        /// Executes a command that returns no rows.
        /// </summary>
        /// <returns>The number of rows affected.</returns>
        public int ExecuteCommand(ReliableDbCommand command)
        {
            return this.ExecuteCommand<NonQueryResult>(command).RecordsAffected;
        }

        public T ExecuteCommand<T>(ReliableDbCommand command)
        {
            return this.ExecuteCommand<T>(command, CommandBehavior.Default);
        }

        /// <summary>
        /// Executes <paramref name="command"/> under the command retry policy and returns its result as <typeparamref name="T"/>:
        /// <see cref="NonQueryResult"/>, <see cref="ReliableDbDataReader"/>, <see cref="DataSet"/>, <see cref="object"/> (scalar),
        /// or a <see cref="XmlReader"/>, <see cref="TextReader"/> or <see cref="Stream"/> over the first column of the results.
        /// </summary>
        public T ExecuteCommand<T>(ReliableDbCommand command, CommandBehavior behavior)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            Type type = typeof(T);
            ActivityScope scope;
            if (type == typeof(NonQueryResult))
                scope = Dac.Logging.QueryNonQueryStart(command.CommandText);
            else if (type == typeof(ReliableDbDataReader))
                scope = Dac.Logging.QueryReaderStart(command.CommandText);
            else if (type == typeof(DataSet))
                scope = Dac.Logging.QueryDataSetStart(command.CommandText);
            else if (type == typeof(XmlReader))
                scope = Dac.Logging.QueryXmlReaderStart(command.CommandText);
            else if (type == typeof(TextReader))
                scope = Dac.Logging.QueryTextReaderStart(command.CommandText);
            else if (type == typeof(Stream))
                scope = Dac.Logging.QueryStreamStart(command.CommandText);
            else if (type == typeof(object))
                scope = Dac.Logging.QueryScalarStart(command.CommandText);
            else
                throw new NotSupportedException(type.FullName);

            using (scope)
            {
                return Dac.Logging.ExecuteAction(_commandRetryPolicy, () =>
                {
                    this.Open();
                    command.PreExecute();
                    return (T)this.Execute(type, command, behavior);
                });
            }
        }

        private object Execute(Type type, ReliableDbCommand command, CommandBehavior behavior)
        {
            IDbCommand underlyingCommand = command.UnderlyingCommand;
            object result;

            if (type == typeof(ReliableDbDataReader))
                return new ReliableDbDataReader(this, underlyingCommand.ExecuteReader(behavior));
            if (type == typeof(XmlReader))
                return XmlReader.Create(new ReliableDbStreamReader(0, underlyingCommand.ExecuteReader(behavior), false), new XmlReaderSettings { CloseInput = true, ConformanceLevel = ConformanceLevel.Fragment });
            if (type == typeof(TextReader))
                return new ReliableDbStreamReader(0, underlyingCommand.ExecuteReader(behavior), false);
            if (type == typeof(Stream))
                return new ReliableDbStream(0, underlyingCommand.ExecuteReader(behavior), false);

            if (type == typeof(NonQueryResult))
            {
                result = new NonQueryResult { RecordsAffected = underlyingCommand.ExecuteNonQuery() };
            }
            else if (type == typeof(DataSet))
            {
                DataSet dataSet = new DataSet { Locale = System.Globalization.CultureInfo.InvariantCulture };
                using (IDataReader reader = underlyingCommand.ExecuteReader(behavior))
                    new ReaderAdapter().Fill(dataSet, reader);
                result = dataSet;
            }
            else
            {
                result = underlyingCommand.ExecuteScalar();
            }

            this.DataAccessProvider.CompleteCommand(underlyingCommand);
            return result;
        }

        /// <summary>
        /// Runs <paramref name="action"/> on the open underlying connection under the command retry policy. The action returns
        /// <see langword="true"/> when it ran outside a transaction; the connection is then closed unless it is kept open.
        /// </summary>
        public void ExecuteDelegate(Func<IDbConnection, bool> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            bool outsideTransaction = Dac.Logging.ExecuteAction(_commandRetryPolicy, () =>
            {
                this.Open();
                return action(_underlyingConnection);
            });

            if (outsideTransaction && !this.KeepOpen)
                this.Close();
        }

        public void Dispose()
        {
            _underlyingConnection.Dispose();
        }

        /// <summary>
        /// Fills a data set from a reader, one table per result set, named as a data adapter names them.
        /// </summary>
        private sealed class ReaderAdapter : DataAdapter
        {
            public void Fill(DataSet dataSet, IDataReader reader)
            {
                this.Fill(dataSet, "Table", reader, 0, 0);
            }
        }
    }
}
