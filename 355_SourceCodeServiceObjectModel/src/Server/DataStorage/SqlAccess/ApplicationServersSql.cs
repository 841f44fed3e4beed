/*
 * Stores application server rows through static calls that pass a command name and named
 * parameters, with the caller's connection and transaction, to DatabaseUtility. Insert returns the
 * converted scalar, Update and Delete return nothing, and the Select calls return open
 * SqlDataReaders. Servers are grouped under a host reference, which is also the key for
 * DeleteByHostID and SelectByHostID.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
	public sealed class ApplicationServersSql
	{
		/// <summary>
		/// Positions 0 to 6 in Insert argument order, with ID first.
		/// </summary>
		public const int ID = 0;

		public const int HostID = 1;

		public const int ApplicationServerName = 2;

		public const int Description = 3;

		public const int AccessEnabled = 4;

		public const int ChangeDate = 5;

		public const int LastModifiedBy = 6;

		/// <summary>
		/// Makes the class static-only.
		/// </summary>
		private ApplicationServersSql()
		{
		}

		public static int Insert(int hostID, string applicationServerName, string description, byte accessEnabled, System.DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
		{
			// changeDate is inferred as SqlDbType.DateTime, so a DateTime.MinValue argument fails
			// when sent, since that type starts at 1753.
			return Convert.ToInt32(DatabaseUtility.ExecuteScalar(connection, transaction, "ApplicationServersInsert", new SqlParameter("@HostID", hostID), new SqlParameter("@ApplicationServerName", applicationServerName), new SqlParameter("@Description", description), new SqlParameter("@AccessEnabled", accessEnabled), new SqlParameter("@ChangeDate", changeDate), new SqlParameter("@LastModifiedBy", lastModifiedBy)));
		}

		/// <summary>
		/// All columns are written along with the key; the caller passes the full row state.
		/// </summary>
		public static void Update(int iD, int hostID, string applicationServerName, string description, byte accessEnabled, System.DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(
				connection, 
				transaction,
				"ApplicationServersUpdate", 
				new SqlParameter("@ID", iD), 
				new SqlParameter("@HostID", hostID), 
				new SqlParameter("@ApplicationServerName", applicationServerName), 
				new SqlParameter("@Description", description), 
				new SqlParameter("@AccessEnabled", accessEnabled), 
				new SqlParameter("@ChangeDate", changeDate), 
				new SqlParameter("@LastModifiedBy", lastModifiedBy));
		}

		public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationServersDelete", new SqlParameter("@ID", iD));
		}

		public static void DeleteByHostID(int hostID, SqlConnection connection, SqlTransaction transaction)
		{
			// Removes every server row for one host in one call.
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationServersDeleteByHostID", new SqlParameter("@HostID", hostID));
		}

		public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationServersSelect", new SqlParameter("@ID", iD));
		}

		public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationServersSelectAll");
		}

		public static SqlDataReader SelectByHostID(int hostID, SqlConnection connection, SqlTransaction transaction)
		{
			// Returns an open reader that the caller must close.
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationServersSelectByHostID", new SqlParameter("@HostID", hostID));
		}
	}
}
