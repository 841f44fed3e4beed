namespace SourceCode.Data
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Data.Common;
	using System.Transactions;
	using System.Xml;
	using SourceCode.Data.Logging;
	using SourceCode.Net.TransientFaultRecovery;

	/// <summary>
	/// Reliable ADO.NET provider.
	/// </summary>
	/// <remarks>
	/// The methods are named with SQL vernacular, and the pattern is 'Verb(sourceType, returnType)'.
	/// </remarks>
	public interface IDataAccessProvider : IDisposable
	{
		/// <summary>
		/// Acquires a database connection.
		/// </summary>
		/// <param name="connectionString">The connection string name.</param>
		/// <returns>The database connection.</returns>
		IDbConnection AcquireConnection(string connectionString);

		/// <summary>
		/// Creates a database parameter.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="type">The type.</param>
		/// <param name="subtypeName">Name of the subtype (when the <paramref name="type"/> is ReliableDbType.Object).</param>
		/// <returns>The database parameter.</returns>
		IDbDataParameter CreateDbDataParameter(string name, ReliableDbType type, string subtypeName);

		/// <summary>
		/// Creates a database parameter.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <returns>The database parameter.</returns>
		IDbDataParameter CreateDbDataParameter(IDbDataParameter parameter);

		/// <summary>Completes the command, adding any output parameters to their respective source parameters.</summary>
		/// <param name="command">The completed command.</param>
		void CompleteCommand(IDbCommand command);

		/// <summary>Copies the data rows using the provided options.</summary>
		/// <param name="connection">The database connection.</param>
		/// <param name="transaction">The database transaction.</param>
		/// <param name="options">The data row copy options.</param>
		/// <exception cref="ArgumentNullException"><paramref name="connection"/> is <see langword="null" />. <paramref name="options" /> is <see langword="null" />.</exception>
		/// <exception cref="NotImplementedException">The target <paramref name="connection"/> is not a <see langword="SqlConnection" />.</exception>
		/// <exception cref="SourceCode.Data.ReliableDbException">
		/// A problem was encountered and a ReliableDbException was thrown as a result. A typical reason for this is when the column collation does not match due to the BYTE ordering.
		/// </exception>
		/// <exception cref="SqlException">
		/// BulkInsert array to SQL SNAC error 902005
		/// or
		/// Invalid DateTime format
		/// or
		/// copying decimal type
		/// </exception>
		void CopyRows(IDbConnection connection, IDbTransaction transaction, RowCopyInfo options);

		/// <summary>Creates the default retry policy using the provider's understanding of transient exceptions and resource failovers.</summary>
		/// <param name="type">The policy type.</param>
		/// <returns>The retry policy.</returns>
		RetryPolicy CreateDefaultRetryPolicy(RetryPolicyType type);

		/// <summary>Coerces the <paramref name="value"/> to the database <paramref name="type" />.</summary>
		/// <param name="value">The value.</param>
		/// <param name="typeHint">The type hint.</param>
		/// <param name="type">The reliable database type.</param>
		/// <param name="subtype">The database subtype name.</param>
		/// <returns>The coerced value.</returns>
		object CoerceToDbValue(object value, Type typeHint, out ReliableDbType type, out string subtype);

		/// <summary>Coerces the <paramref name="value"/> from the database type to the requested CLR type.</summary>
		/// <typeparam name="T">The return type.</typeparam>
		/// <param name="value">The value.</param>
		/// <returns>The coerced value.</returns>
		T CoerceFromDbValue<T>(object value);

		/// <summary>
		/// Returns false when the provider does not translate the given DbException. The out result
		/// is only meaningful when the method returns true.
		/// </summary>
		bool TryTransformException(DbException exception, out Exception result);
	}

	/// <summary>Describes a ADO.NET data transport exception.</summary>
	public interface IDataExceptionFactory
	{
		/// <summary>Creates the exception from the inner exception and the contextual detail.</summary>
		/// <param name="innerException">The inner exception.</param>
		/// <param name="detail">The detail.</param>
		/// <returns>The reliable exception.</returns>
		Exception CreateException(Exception innerException, IEnumerable<string> detail);
	}

	/// <summary>Transforms a database parameter into a reliable database parameter.</summary>
	public interface IDbDataParameterSetup
	{
		/// <summary>Sets the DataAccessProvider.</summary>
		IDataAccessProvider DataAccessProvider { set; }

		/// <summary>Setups the specified parameter.</summary>
		/// <param name="parameter">The parameter.</param>
		void SetupParameter(IDbDataParameter parameter);

		/// <summary>Gets the type of the parameter.</summary>
		/// <param name="type">The type.</param>
		/// <param name="subtype">The subtype, when the type is <see cref="ReliableDbType.Object"/></param>
		void GetParameterType(out ReliableDbType type, out string subtype);
	}

	/// <summary>Represents a reliable ADO.NET transaction scope that will automatically retry if its parent connection fails in the event of a transient failure.</summary>
	public interface IReliableDbTransaction : IDisposable
	{
		/// <summary>Indicates whether the transaction should retry the operation.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldRetry { get; }

		/// <summary>Indicates whether the base exception should be re-thrown by the user.</summary>
		/// <param name="exception">The encapsulated exception.</param>
		/// <returns><see langword="true"/> if the encapsulated exception should be allowed to be unwrapped; otherwise, <see langword="false"/>.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldRethrowException(Exception exception);

		/// <summary>Commits this instance.</summary>
		void Commit();
	}

	/// <summary>Specifies the type of data in the ADO.NET domain.</summary>
	public enum ReliableDbType
	{
		/// <summary>Abstracts the <see cref="SqlDbType.Binary"/>.</summary>
		Binary = 1,

		/// <summary>Abstracts the <see cref="SqlDbType.TinyInt"/>.</summary>
		Byte = 2,

		/// <summary>Abstracts the <see cref="SqlDbType.Bit"/>.</summary>
		Boolean = 3,

		/// <summary>Abstracts the <see cref="SqlDbType.NChar"/>.</summary>
		Char = 4,

		/// <summary>Abstracts the <see cref="SqlDbType.Date"/>.</summary>
		Date = 5,

		/// <summary>Abstracts the <see cref="SqlDbType.DateTime"/>.</summary>
		DateTime = 6,

		/// <summary>Abstracts the <see cref="SqlDbType.Decimal"/>.</summary>
		Decimal = 7,

		/// <summary>Abstracts the <see cref="SqlDbType.Float"/>.</summary>
		Double = 8,

		/// <summary>Abstracts the <see cref="SqlDbType.UniqueIdentifier"/>.</summary>
		Guid = 9,

		/// <summary>Abstracts the <see cref="SqlDbType.SmallInt"/>.</summary>
		Int16 = 10,

		/// <summary>Abstracts the <see cref="SqlDbType.Int"/>.</summary>
		Int32 = 11,

		/// <summary>Abstracts the <see cref="SqlDbType.BigInt"/>.</summary>
		Int64 = 12,

		/// <summary>Abstracts the <see cref="SqlDbType.Variant"/>.</summary>
		Object = 13,

		/// <summary>An 8-bit signed integer.</summary>
		SByte = 14,

		/// <summary>Abstracts the <see cref="SqlDbType.Real"/>.</summary>
		Single = 15,

		/// <summary>Abstracts the <see cref="SqlDbType.NVarChar"/>.</summary>
		String = 16,

		/// <summary>A 16-bit unsigned integer.</summary>
		UInt16 = 18,

		/// <summary>A 32-bit unsigned integer.</summary>
		UInt32 = 19,

		/// <summary>A 64-bit unsigned integer.</summary>
		UInt64 = 20,

		/// <summary>Abstracts the <see cref="SqlDbType.NText"/>.</summary>
		StringFixedLength = 23,

		/// <summary>Abstracts the <see cref="SqlDbType.Xml"/>.</summary>
		Xml = 25,

		/// <summary>Abstracts the <see cref="SqlDbType.DateTime2"/>.</summary>
		DateTime2 = 26,

		/// <summary>Abstracts the <see cref="SqlDbType.DateTimeOffset"/>.</summary>
		DateTimeOffset = 27,

		/// <summary>Abstracts the <see cref="SqlDbType.Time"/>.</summary>
		Time = 28,

		/// <summary>The array type</summary>
		Array = 30,

		/// <summary>The DBNull type</summary>
		DBNull = 31
	}

	/// <summary>Indicates the retry policy type (Connection, Command, Transaction etc).</summary>
	public enum RetryPolicyType
	{
		/// <summary>Used to retry open reliable connections.</summary>
		Connection,

		/// <summary>Used to retry execute reliable commands.</summary>
		Command,

		/// <summary>Used to retry commit reliable transactions.</summary>
		Transaction,

		/// <summary>Used to retry open secondary reliable connections upon failover.</summary>
		ConnectionFailover
	}

	/// <summary>Provides options to configure an instance of the <see cref="IDataAccessProvider.CopyRows"/> method.</summary>
	/// <remarks><seealso cref="SqlBulkCopyOptions"/></remarks>
	[Flags]
	public enum RowCopyOptions
	{
		/// <summary>Use default options for all operations.</summary>
		None = 0,

		/// <summary>Preserve source identity values. When not specified, identity values are assigned by the destination.</summary>
		KeepIdentity = 1,

		/// <summary>Check constraints while data is being inserted. By default, constraints are not checked.</summary>
		CheckConstraints = 2,

		/// <summary>Obtain a bulk update lock for the duration of the bulk copy operation. When not specified, row locks are used.</summary>
		TableLock = 4,

		/// <summary>Preserve null values in the destination table regardless of the settings for default values. When not specified, null values are replaced by default values where applicable.</summary>
		KeepNulls = 8,

		/// <summary>When specified, cause the server to fire the insert triggers for the rows being inserted into the database.</summary>
		FireTriggers = 16,

		/// <summary>When specified, each batch of the bulk-copy operation will occur within a transaction. If you indicate this option and also provide a <see cref="T:System.Data.SqlClient.SqlTransaction" /> object to the constructor, a <see cref="T:System.ArgumentException" /> occurs.</summary>
		UseInternalTransaction = 32
	}

	/// <summary>Specifies the type of transaction used by the SQL data provider.</summary>
	public enum TransactionType
	{
		/// <summary>A temporary transaction scope.</summary>
		Required,

		/// <summary>A temporary transaction scope that does not respect the parent's transaction.</summary>
		Suppress,

		/// <summary>A temporary transaction scope that does not respect the parent's transaction.</summary>
		RequiresNew
	}
}
