namespace SourceCode.Data
{
    using System;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Represents an SQL statement or stored procedure that is compatible with the <see
    /// cref="ReliableDbConnection"/> that instantiated it.
    /// </summary>
    /// <remarks>
    /// Commands are not resilient to error and the connection is assumed net-reliable at the time of execution, but commands are
    /// retry-resilient on the basis of being executed without user errors.
    /// </remarks>
    internal sealed class ReliableDbCommand : IDbCommand
    {
        /// <summary>
        /// <c>true</c> to indicate that the object has already been disposed; otherwise <c>false</c>.
        /// </summary>
        private bool _disposed;
        private IDbCommand _underlyingCommand;
        private ReliableDbTransaction _transaction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReliableDbCommand"/> class around an open connection.
        /// </summary>
        internal ReliableDbCommand(ReliableDbConnection connection, IDbCommand underlyingCommand)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (underlyingCommand == null)
            {
                throw new ArgumentNullException("underlyingCommand");
            }

            Connection = connection;
            _underlyingCommand = underlyingCommand;
        }

        /// <summary>
        /// Operations to perform on the contained connector command just before issuing a command.
        /// </summary>
        internal void PreExecute()
        {
            // Bind the underlying command to the underlying transaction
            // before each execution.
            if (_transaction != null)
            {
                _underlyingCommand.Transaction = _transaction.GetUnderlyingTransaction();
            }

            // Looking for any DbArrayValue containers, for which we need to
            // reset the row enumerator just before outgoing data transmission
            foreach (var param in this.Parameters.OfType<IDbDataParameter>().Select(x => x.Value).OfType<DbArrayValue.DataReader>())
            {
                param.Reset();
            }
        }

        #region IDbCommand Members

        /// <summary>
        /// <note type="implement">
        /// Implements ReliableDbCommand.Cancel().
        /// </note>
        /// </summary>
        public void Cancel()
        {
            this.UnderlyingCommand.Cancel();
        }

        /// <summary>
        /// Retrieves the <see cref="IDbCommand"/> that was used to construct this instance and therefore underlies this instance.
        /// </summary>
        internal IDbCommand UnderlyingCommand
        {
            get { return _underlyingCommand; }
        }

        /// <summary>
        /// <note type="implement">Implements ReliableDbCommand.CommandText.</note>
        /// </summary>
        public string CommandText
        {
            get { return this.UnderlyingCommand.CommandText; }
            set { this.UnderlyingCommand.CommandText = value; }
        }

        /// <summary>
        /// <note type="implement">Implements ReliableDbCommand.CommandTimeout.</note>
        /// </summary>
        public int CommandTimeout
        {
            get { return this.UnderlyingCommand.CommandTimeout; }
            set { this.UnderlyingCommand.CommandTimeout = value; }
        }

        /// <summary>
        /// <note type="implement">Implements ReliableDbCommand.CommandType.</note>
        /// </summary>
        public CommandType CommandType
        {
            get { return this.UnderlyingCommand.CommandType; }
            set { this.UnderlyingCommand.CommandType = value; }
        }

        /// <summary>
        /// Gets the <see cref="ReliableDbConnection"/> used by this instance.
        /// </summary>
        internal ReliableDbConnection Connection { get; private set; }

        IDbConnection System.Data.IDbCommand.Connection
        {
            get { return Connection; }
            // A command stays bound to the connection that made it.
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// <note type="implement">Implements ReliableDbCommand.CreateParameter().</note>
        /// </summary>
        public IDbDataParameter CreateParameter()
        {
            return this.UnderlyingCommand.CreateParameter();
        }

        /// <summary>
        /// <note type="implement">Implements ReliableDbCommand.ExecuteNonQuery().</note>
        /// </summary>
        public int ExecuteNonQuery()
        {
            // Runs through the connection so that it can retry, which calls PreExecute again each
            // time.
            var result = this.Connection.ExecuteCommand<ReliableDbConnection.NonQueryResult>(this);

            return result.RecordsAffected;
        }

        /// <summary>
        /// Waits for a query to produce an open reader.
        /// </summary>
        /// <returns>The open reader reading from the stream of bytes returned from the database.</returns>
        public ReliableDbDataReader ExecuteReader()
        {
            return this.ExecuteReader(CommandBehavior.Default);
        }

        /// <summary>
        /// <note type="implement">Implements ReliableDbCommand.ExecuteReader(CommandBehavior).</note>
        /// </summary>
        public ReliableDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return this.Connection.ExecuteCommand<ReliableDbDataReader>(this, behavior);
        }

        /// <summary>
        /// Waits for a query to finish and returns a data set containing results.
        /// </summary>
        /// <param name="behavior">Determines the behavior of the connection while the command runs.</param>
        /// <returns>The data set containing the results.</returns>
        public DataSet ExecuteDataSet(CommandBehavior behavior)
        {
            return this.Connection.ExecuteCommand<DataSet>(this, behavior);
        }

        IDataReader IDbCommand.ExecuteReader()
        {
            return ExecuteReader();
        }

        IDataReader IDbCommand.ExecuteReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }

        /// <summary>
        /// <note type="implement">Implements ReliableDbCommand.ExecuteScalar().</note>
        /// </summary>
        public object ExecuteScalar()
        {
            return this.Connection.ExecuteCommand<object>(this);
        }

        /// <summary>
        /// Gets the collection of parameters that this SQL statement or stored procedure uses.
        /// </summary>
        public IDataParameterCollection Parameters
        {
            get { return this.UnderlyingCommand.Parameters; }
        }

        /// <summary>
        /// <note type="implement">Implements ReliableDbCommand.Prepare().</note>
        /// </summary>
        public void Prepare()
        {
            this.UnderlyingCommand.Prepare();
        }

        /// <summary>
        /// Gets or sets the current <see cref="ReliableDbTransaction"/> that the command will join when executed.
        /// </summary>
        /// <returns>
        /// The current <see cref="ReliableDbTransaction"/>. When set, an open transaction will cause all future executions to be
        /// performed within it.
        /// </returns>
        public ReliableDbTransaction Transaction
        {
            get { return _transaction; }
            set { _transaction = value; }
        }

        /// <summary>
        /// <note type="implement">Implements ReliableDbCommand.Transaction.</note>
        /// </summary>
        IDbTransaction IDbCommand.Transaction
        {
            get { return Transaction; }
            // Anything other than a ReliableDbTransaction throws InvalidCastException.
            set { Transaction = (ReliableDbTransaction)value; }
        }

        /// <summary>
        /// <note type="implement">Implements ReliableDbCommand.UpdatedRowSource.</note>
        /// </summary>
        public UpdateRowSource UpdatedRowSource
        {
            get { return this.UnderlyingCommand.UpdatedRowSource; }
            set { this.UnderlyingCommand.UpdatedRowSource = value; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the underlying command.
        /// </summary>
        public void Dispose()
        {
            // Disposing again does nothing, since the underlying command is disposed only once.
            if (!_disposed)
            {
                _disposed = true;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _underlyingCommand.Dispose();
            }
        }

        #endregion
    }
}
