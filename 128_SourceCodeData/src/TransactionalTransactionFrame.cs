using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using SourceCode.Data.Logging;
using SourceCode.Data.Properties;

namespace SourceCode.Data
{
	/// <summary>
	/// A block of code that defines the scope of a Transaction
	/// </summary>
	internal sealed class TransactionalTransactionFrame : TransactionFrame
	{
		private readonly Dictionary<string, ConnectionSet> _transactionInfo;
		private readonly List<Func<Exception, bool>> _retryPolicies;
		private bool _isCommitted;
		private bool _isFailed;
		private bool _shouldRetry;
		private readonly Func<string, ReliableDbConnection> _factory;

		/// <summary>
		/// Gets a value indicating whether the <see cref="TransactionalTransactionFrame"/> is optional.
		/// </summary>
		public bool IsOptional { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the <see cref="TransactionalTransactionFrame"/> is transactional.
		/// </summary>
		public override bool IsTransactional
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Reading this property clears the flag, so each retry signal can be consumed only once; a
		/// second read returns false until ShouldRethrowException sets it again.
		/// </summary>
		public override bool ShouldRetry
		{
			get
			{
				try
				{
					return _shouldRetry;
				}
				finally
				{
					_shouldRetry = false;
				}
			}
		}

		public TransactionalTransactionFrame(ActivityScope activityScope, Func<string, ReliableDbConnection> factory, bool optional) : base(activityScope)
		{
			_transactionInfo = new Dictionary<string, ConnectionSet>();
			_retryPolicies = new List<Func<Exception, bool>>();
			_factory = factory;
			IsOptional = optional;
		}

		/// <summary>
		/// Makes the <see cref="TransactionalTransactionFrame"/> not optional.
		/// </summary>
		public TransactionalTransactionFrame MakeRequired()
		{
			IsOptional = false;
			return this;
		}

		/// <summary>
		/// Marks this "transaction" as committed.
		/// </summary>
		public override void Commit()
		{
			if (_isFailed && !IsOptional)
				throw new TransactionAbortedException(Resources.Transaction_NestedTransactionFailed);
			_isCommitted = true;
		}

		/// <summary>
		/// Marks this "transaction" as failed.
		/// </summary>
		public void Fail()
		{
			_isFailed = true;
			_isCommitted = false;
		}

		/// <summary>
		/// Called when the <see cref="OrmActionAttribute" /> traps an exception.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>
		/// True if the exception should be re-thrown; false if it shouldn't.
		/// </returns>
		public override bool ShouldRethrowException(Exception exception)
		{
			_shouldRetry = false;
			// An optional frame that has a parent always rethrows, leaving retry decisions to an
			// enclosing frame.
			if (IsOptional && Previous != null)
				return true;
			foreach (Func<Exception, Boolean> decision in _retryPolicies)
			{
				// The first policy that accepts the exception wins; the break below stops any
				// later policy from running.
				if (decision(exception))
				{
					_shouldRetry = true;
					// The retry runs in fresh transactions, so a failure of the rolled-back attempt
					// no longer counts.
					_isFailed = false;
					foreach (ConnectionSet connectionSet in _transactionInfo.Values)
						foreach (ReliableDbConnection conn in connectionSet.Keys)
						{
							try
							{
								// Every connection is rolled back and disposed, including entries
								// whose transaction is null; one failure is suppressed so the rest
								// still get cleaned up.
								connectionSet[conn].Rollback();
								connectionSet[conn].Dispose();
							}
							catch (Exception e)
							{
								e.Suppress("Don't prevent other objects from being disposed.");
							}
						}

					foreach (ConnectionSet connectionSet in _transactionInfo.Values)
						foreach (KeyValuePair<ReliableDbConnection, ReliableDbTransaction> pair in connectionSet.ToList())
						{
							// Only connections that held a transaction get a fresh one, so the
							// retried work runs in the same transactional shape.
							if (pair.Value != null)
								connectionSet[pair.Key] = pair.Key.BeginTransaction();
						}

					break;
				}
			}

			if (_shouldRetry)
				Dac.Logging.TransientFailure(exception.Message);
			else
				Dac.Logging.PermanentFailure(exception.Message);

			return !_shouldRetry;
		}

		/// <summary>
		/// Notify the scope on a connection being open.
		/// </summary>
		/// <param name="connection">The connection.</param>
		public override void OnNotifyConnection(ReliableDbConnection connection)
		{
			ConnectionSet connectionSet;
			var newConnection = false;
			if (connection.State != ConnectionState.Open)
				connection.Open();
			// Connections are grouped by connection string; newConnection is true for a new string
			// or a new instance under a known string.
			if (newConnection = !_transactionInfo.TryGetValue(connection.ConnectionString, out connectionSet))
				_transactionInfo.Add(connection.ConnectionString, connectionSet = new ConnectionSet(connection));
			else if (newConnection = !connectionSet.ContainsKey(connection))
				connectionSet.Add(connection, null);

			// An optional frame records the connection without a transaction, so its work is not
			// enlisted.
			if (!IsOptional && connectionSet[connection] == null)
				connectionSet[connection] = connection.BeginTransaction();

			// Each distinct connection adds its retry policy once, so reopening a known connection
			// does not add duplicates.
			if (newConnection)
				_retryPolicies.Add(connection.TransactionRetryPolicy.GetShouldRetry());
		}

		public override ReliableDbConnection OnGetConnection(string connectionString)
		{
			ConnectionSet connections;
			if (!_transactionInfo.TryGetValue(connectionString, out connections)) return _factory(connectionString);
			return connections.First;
		}

		public override ReliableDbTransaction OnGetTransaction(string connectionString)
		{
			// Throws KeyNotFoundException unless a connection for this string was first announced
			// through OnNotifyConnection.
			ConnectionSet connections = _transactionInfo[connectionString];
			if (connections.FirstTransaction == null && !IsOptional)
				connections.FirstTransaction = connections.First.BeginTransaction();
			return connections.FirstTransaction;
		}

		/// <summary>
		/// Performs the <see cref="TransactionFrame.Dispose(bool)"/> operation.
		/// </summary>
		/// <param name="disposing">Whether or not the object is disposing.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				List<KeyValuePair<ReliableDbConnection, ReliableDbTransaction>> openTransactions =
					_transactionInfo.
						SelectMany(x => x.Value).
						Where(x => x.Value != null).
						ToList();

				if (openTransactions.Any())
				{
					// All connections are opened before any commit or rollback, so an open failure
					// happens before any transaction has been finished.
					foreach (KeyValuePair<ReliableDbConnection, ReliableDbTransaction> pair in openTransactions)
						pair.Key.Open();

					foreach (KeyValuePair<ReliableDbConnection, ReliableDbTransaction> pair in openTransactions)
					{
						// A single Fail anywhere forces rollback even if Commit was called later.
						if (_isCommitted && !_isFailed)
							pair.Value.Commit();
						else
							pair.Value.Rollback();
						pair.Value.Dispose();
					}
				}
			}

			base.Dispose(disposing);
		}

		private class ConnectionSet : Dictionary<ReliableDbConnection, ReliableDbTransaction>
		{
			public readonly ReliableDbConnection First;

			public ReliableDbTransaction FirstTransaction
			{
				get
				{
					// First is always present as a key because the constructor stores it with a
					// null transaction.
					return this[First];
				}
				set
				{
					this[First] = value;
				}
			}

			public ConnectionSet(ReliableDbConnection first)
			{
				First = first;
				this[First] = null;
			}
		}
	}
}
