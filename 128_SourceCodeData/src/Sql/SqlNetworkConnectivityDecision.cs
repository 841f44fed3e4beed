using System;
using System.Data.SqlClient;
using SourceCode.Net.TransientFaultRecovery;

namespace SourceCode.Data.Sql
{
	/// <summary>
	/// Returns the default <see cref="RetryDecision"/> for Microsoft SQL Server.
	/// <para>Checks for error: 11001</para>
	/// </summary>
	public class SqlNetworkConnectivityDecision : RetryDecision
	{
		/// <summary>
		///<para>Initializes a new instance of the <see cref="SqlNetworkConnectivityDecision"/> class.</para>
		/// </summary>
		public SqlNetworkConnectivityDecision()
		{}
		/// <summary>
		///<para>Initializes a new instance of the <see cref="SqlNetworkConnectivityDecision"/> class.</para>
		/// </summary>
		public SqlNetworkConnectivityDecision(String name) : base(name)
		{}

		/// <summary>
		/// When overridden by a derived class, returns a value which can be used
		/// to determine whether or not an exception is transient.
		/// </summary>
		/// <param name="ex">The exception value to be checked.</param>
		/// <returns>
		/// <see langword="true"/> if the <paramref name="ex"/> is a transient exception; <see langword="false"/> otherwise.
		/// </returns>
		public override Boolean IsTransientFailure(Exception ex)
		{
			// Null, non-SQL exceptions and other error numbers all count as permanent, so only a
			// SqlException with Number 11001 is retried.
			if (ex != null)
			{
				var sqlEx = ex as SqlException;
				if (sqlEx != null)
				{
					int error = sqlEx.Number;
					if (error == 11001)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
