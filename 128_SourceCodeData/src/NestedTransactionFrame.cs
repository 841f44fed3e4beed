using System;
using SourceCode.Data.Logging;

namespace SourceCode.Data
{
	/// <summary>
	/// A frame that takes part in the transaction of an enclosing <see cref="TransactionalTransactionFrame"/>.
	/// Closing it without a commit fails the enclosing transaction.
	/// </summary>
	internal sealed class NestedTransactionFrame : TransactionFrame
	{
		private bool _isCommitted;

		/// <summary>
		/// Gets the frame whose transaction this one takes part in.
		/// </summary>
		public TransactionalTransactionFrame Parent { get; private set; }

		public override bool IsTransactional
		{
			get { return true; }
		}

		/// <summary>
		/// Always false: only the enclosing frame can roll back and run the work again.
		/// </summary>
		public override bool ShouldRetry
		{
			get { return false; }
		}

		public NestedTransactionFrame(ActivityScope activityScope, TransactionalTransactionFrame parent) : base(activityScope)
		{
			Parent = parent;
		}

		public override bool ShouldRethrowException(Exception exception)
		{
			return true;
		}

		public override void Commit()
		{
			_isCommitted = true;
		}

		public override void OnNotifyConnection(ReliableDbConnection connection)
		{
			Parent.OnNotifyConnection(connection);
		}

		public override ReliableDbConnection OnGetConnection(string connectionString)
		{
			return Parent.OnGetConnection(connectionString);
		}

		public override ReliableDbTransaction OnGetTransaction(string connectionString)
		{
			return Parent.OnGetTransaction(connectionString);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !_isCommitted)
				Parent.Fail();

			base.Dispose(disposing);
		}
	}
}
