/*
 * Writes and reads the link rows between clusters and servers through DatabaseUtility, with the
 * connection and transaction supplied by the caller. These rows have no ID of their own: Insert
 * returns nothing, and Delete and Select take no key, so their scope is set entirely by the
 * commands they name.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
	public sealed class ClusterServersSql
	{
		/// <summary>
		/// Positions 0 to 4 follow the Insert arguments, with ClusterID last rather than first.
		/// </summary>
		public const int ClusterName = 0;

		public const int ServerID = 1;

		public const int ChangeDate = 2;

		public const int LastModifiedBy = 3;

		public const int ClusterID = 4;

		private ClusterServersSql()
		{
		}

		/// <summary>
		/// Runs as a non-query, so no generated key is returned, unlike the Insert methods of the
		/// other classes.
		/// </summary>
		public static void Insert(string clusterName, int serverID, System.DateTime changeDate, string lastModifiedBy, int ClusterID, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(
				connection, 
				transaction,
				"ClusterServersInsert", 
				new SqlParameter("@ClusterName", clusterName), 
				new SqlParameter("@ServerID", serverID), 
				new SqlParameter("@ChangeDate", changeDate), 
				new SqlParameter("@LastModifiedBy", lastModifiedBy), new SqlParameter("@ClusterID", ClusterID));
		}

		/// <summary>
		/// Sends no parameters, so which rows go is decided by the command alone.
		/// </summary>
		public static void Delete(SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ClusterServersDelete");
		}

		public static SqlDataReader Select(SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ClusterServersSelect");
		}

		public static SqlDataReader SelectClusterID(int iD,SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ClusterServersSelectHostID", new SqlParameter("@ServerID", iD));
		}
	}
}
