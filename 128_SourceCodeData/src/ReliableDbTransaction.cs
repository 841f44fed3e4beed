namespace SourceCode.Data
{
    using System;
    using System.Data;

    /// <summary>
    /// Wraps a provider transaction begun on a <see cref="ReliableDbConnection"/>.
    /// </summary>
    internal sealed class ReliableDbTransaction : IDbTransaction
    {
        private readonly IDbTransaction _underlyingTransaction;

        internal ReliableDbTransaction(ReliableDbConnection connection, IDbTransaction underlyingTransaction)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            if (underlyingTransaction == null)
                throw new ArgumentNullException("underlyingTransaction");

            this.Connection = connection;
            _underlyingTransaction = underlyingTransaction;
        }

        /// <summary>
        /// Gets the connection the transaction was begun on.
        /// </summary>
        public ReliableDbConnection Connection { get; private set; }

        IDbConnection IDbTransaction.Connection
        {
            get { return this.Connection; }
        }

        public IsolationLevel IsolationLevel
        {
            get { return _underlyingTransaction.IsolationLevel; }
        }

        /// <summary>
        /// Retrieves the provider transaction, to bind provider commands to it.
        /// </summary>
        internal IDbTransaction GetUnderlyingTransaction()
        {
            return _underlyingTransaction;
        }

        public void Commit()
        {
            _underlyingTransaction.Commit();
            Dac.Logging.TransactionCommit();
        }

        public void Rollback()
        {
            // A transaction the server has already ended (a deadlock victim, for one) has no connection
            // left and nothing to roll back.
            if (_underlyingTransaction.Connection == null)
                return;

            _underlyingTransaction.Rollback();
            Dac.Logging.TransactionRollback();
        }

        public void Dispose()
        {
            _underlyingTransaction.Dispose();
        }
    }
}
