using System;
using SourceCode.Data.Logging;

namespace SourceCode.Data
{
	/// <summary>
	/// A frame that keeps its work out of any enclosing transaction: each call gets its own connection and no transaction.
	/// </summary>
	internal sealed class NonTransactionalTransactionFrame : TransactionFrame
	{
		public override bool IsTransactional
		{
			get { return false; }
		}

		public override bool ShouldRetry
		{
			get { return false; }
		}

		public NonTransactionalTransactionFrame(ActivityScope activityScope) : base(activityScope)
		{
		}

		public override bool ShouldRethrowException(Exception exception)
		{
			Dac.Logging.PermanentFailure(exception.Message);
			return true;
		}

		public override void Commit()
		{
		}

		public override void OnNotifyConnection(ReliableDbConnection connection)
		{
		}

		public override ReliableDbConnection OnGetConnection(string connectionString)
		{
			return null;
		}

		public override ReliableDbTransaction OnGetTransaction(string connectionString)
		{
			return null;
		}
	}
}
