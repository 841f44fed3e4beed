using System;
using SourceCode.Data.Properties;
using SourceCode.Data.Logging;

namespace SourceCode.Data
{
	/// <summary>
	/// A block of code that shares connections and transactions on the current thread. Frames nest:
	/// each one opened becomes <see cref="Current"/> until it is disposed.
	/// </summary>
	internal abstract class TransactionFrame : IReliableDbTransaction
	{
		[ThreadStatic]
		private static TransactionFrame _current;

		private readonly ActivityScope _activityScope;
		private bool _isDisposed;

		/// <summary>
		/// Gets the innermost open frame on this thread, or <see langword="null"/>.
		/// </summary>
		public static TransactionFrame Current
		{
			get { return _current; }
		}

		/// <summary>
		/// Gets the frame that was current when this one was opened.
		/// </summary>
		public TransactionFrame Previous { get; private set; }

		public abstract bool IsTransactional { get; }

		public abstract bool ShouldRetry { get; }

		protected TransactionFrame(ActivityScope activityScope)
		{
			_activityScope = activityScope;
			Previous = _current;
			_current = this;
		}

		/// <summary>
		/// Opens a frame with the semantic of <paramref name="option"/>; <paramref name="factory"/> creates the
		/// connections a new transactional frame needs.
		/// </summary>
		public static IReliableDbTransaction Open(AmbientTransactionOption option, Func<string, ReliableDbConnection> factory)
		{
			ActivityScope scope = Dac.Logging.TransactionStart(option);
			switch (option)
			{
				case AmbientTransactionOption.Required:
					// Joins the transaction of an enclosing frame, which then has to be a real one.
					TransactionalTransactionFrame parent = _current as TransactionalTransactionFrame ?? (_current as NestedTransactionFrame)?.Parent;
					if (parent != null)
						return new NestedTransactionFrame(scope, parent.MakeRequired());
					return new TransactionalTransactionFrame(scope, factory, false);
				case AmbientTransactionOption.RequiresNew:
					return new TransactionalTransactionFrame(scope, factory, false);
				case AmbientTransactionOption.Suppress:
					return new NonTransactionalTransactionFrame(scope);
				default:
					// No database transaction is begun; connections enlist in the CLR ambient transaction, if any.
					return new TransactionalTransactionFrame(scope, factory, true);
			}
		}

		/// <summary>
		/// Gets the connection the current frame holds for <paramref name="connectionString"/>, or <see langword="null"/>.
		/// </summary>
		public static ReliableDbConnection GetConnection(string connectionString)
		{
			return _current == null ? null : _current.OnGetConnection(connectionString);
		}

		/// <summary>
		/// Tells the current frame, if any, that <paramref name="connection"/> is open.
		/// </summary>
		public static void NotifyConnection(ReliableDbConnection connection)
		{
			if (_current != null)
				_current.OnNotifyConnection(connection);
		}

		/// <summary>
		/// Gets the transaction of the current transactional frame for <paramref name="connectionString"/>, or <see langword="null"/>.
		/// </summary>
		public static ReliableDbTransaction GetTransaction(string connectionString)
		{
			return _current == null || !_current.IsTransactional ? null : _current.OnGetTransaction(connectionString);
		}

		public abstract bool ShouldRethrowException(Exception exception);

		public abstract void Commit();

		public abstract void OnNotifyConnection(ReliableDbConnection connection);

		public abstract ReliableDbConnection OnGetConnection(string connectionString);

		public abstract ReliableDbTransaction OnGetTransaction(string connectionString);

		public void Dispose()
		{
			if (_isDisposed)
				return;

			_isDisposed = true;
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closes the frame, making <see cref="Previous"/> current again.
		/// </summary>
		/// <param name="disposing">Whether or not the object is disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_current != this)
					throw new InvalidOperationException(Resources.Data_IncorrectlyNestedScoped);

				_current = Previous;
				if (_activityScope != null)
					_activityScope.Dispose();
			}
		}
	}
}
