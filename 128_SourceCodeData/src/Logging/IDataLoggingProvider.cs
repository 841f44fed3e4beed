namespace SourceCode.Data.Logging
{
	/// <summary>Defines a provider for logging procedural data access events.</summary>
	public interface IDataLoggingProvider
	{
		/// <summary>Raised when preparing to open a data connection.</summary>
		/// <param name="connectionType">Specifies the SqlConnection or DacConnection.</param>
		/// <param name="useThreadUserForConnection">Specifies whether to use the thread user for the connection, which indicates whether the connection user is Authenticated, Impersonated or the Service User when building-up an execution context.  Failure to provide the execution context will result in a user envelope reset exception.</param>
		/// <param name="connectionStringName">The configured connection string name.</param>
		ActivityScope DacScopeStart(string connectionType, bool useThreadUserForConnection, string connectionStringName);

		/// <summary>Raised when disposing a data connection.</summary>
		/// <param name="scope">The scope.</param>
		void DacScopeStop(ActivityScope scope);

		/// <summary>Raised on entering a reliable data operation.</summary>
		ActivityScope TransientLoopStart();

		/// <summary>Raised on disposing a reliable data operation.</summary>
		/// <param name="scope">The scope.</param>
		void TransientLoopStop(ActivityScope scope);

		/// <summary>Raised when experiencing a transient failure condition.</summary>
		/// <param name="exception">The exception.</param>
		void TransientFailure(string exception);

		/// <summary>Raised when experiencing a permanent failure condition.</summary>
		/// <param name="exception">The exception.</param>
		void PermanentFailure(string exception);

		/// <summary>Raised when opening a database connection.</summary>
		ActivityScope ConnectionOpenStart();

		/// <summary>Raised when closing a database connection.</summary>
		/// <param name="scope">The scope.</param>
		void ConnectionOpenStop(ActivityScope scope);

		/// <summary>Raised when querying data into a data set.</summary>
		/// <param name="query">The query.</param>
		ActivityScope QueryDataSetStart(string query);

		/// <summary>Raised when finishing querying data into a data set.</summary>
		/// <param name="scope">The scope.</param>
		void QueryDataSetStop(ActivityScope scope);

		/// <summary>Raised when querying a nonquery.</summary>
		/// <param name="query">The query.</param>
		ActivityScope QueryNonQueryStart(string query);

		/// <summary>Raised when finishing querying a nonquery.</summary>
		/// <param name="scope">The scope.</param>
		void QueryNonQueryStop(ActivityScope scope);

		/// <summary>Raised when querying into a data reader.</summary>
		/// <param name="query">The query.</param>
		ActivityScope QueryReaderStart(string query);

		/// <summary>Raised when finishing querying into a data reader.</summary>
		/// <param name="scope">The scope.</param>
		void QueryReaderStop(ActivityScope scope);

		/// <summary>Raised when querying for a scalar value.</summary>
		/// <param name="query">The query.</param>
		ActivityScope QueryScalarStart(string query);

		/// <summary>Raised when finishing querying for a scalar value.</summary>
		/// <param name="scope">The scope.</param>
		void QueryScalarStop(ActivityScope scope);

		/// <summary>Raised when querying into a stream.</summary>
		/// <param name="query">The query.</param>
		ActivityScope QueryStreamStart(string query);

		/// <summary>Raised when finishing querying into a stream.</summary>
		/// <param name="scope">The scope.</param>
		void QueryStreamStop(ActivityScope scope);

		/// <summary>Raised when querying into a text reader.</summary>
		/// <param name="query">The query.</param>
		ActivityScope QueryTextReaderStart(string query);

		/// <summary>Raised when finishing querying into a text reader.</summary>
		/// <param name="scope">The scope.</param>
		void QueryTextReaderStop(ActivityScope scope);

		/// <summary>Raised when querying into an xml reader.</summary>
		/// <param name="query">The query.</param>
		ActivityScope QueryXmlReaderStart(string query);

		/// <summary>Raised when finishing querying into an xml reader.</summary>
		/// <param name="scope">The scope.</param>
		void QueryXmlReaderStop(ActivityScope scope);

		/// <summary>Raised when opening a database transaction.</summary>
		/// <param name="transactionOption">The transaction option.</param>
		ActivityScope TransactionStart(AmbientTransactionOption transactionOption);

		/// <summary>Raised when closing a database transaction.</summary>
		/// <param name="scope">The scope.</param>
		void TransactionStop(ActivityScope scope);

		/// <summary>Raised when committing a database transaction.</summary>
		void TransactionCommit();

		/// <summary>Raised when rolling back a transaction committing a database transaction.</summary>
		void TransactionRollback();
	}
}
