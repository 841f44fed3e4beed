/*
 * Handles cluster rows through static calls that hand DatabaseUtility a command name, named
 * parameters and the caller's connection and transaction. Insert returns the new scalar as an int,
 * Update and Delete return nothing, and Select and SelectAll return open SqlDataReaders. Unlike
 * the other classes, it has no grouped delete or select, so every change targets a single ID.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
	public sealed class ClusterSql
	{
		/// <summary>
		/// Positions 0 to 5 in Insert argument order; HostID is last here, unlike the classes where
		/// it directly follows ID.
		/// </summary>
		public const int ID = 0;

		public const int Name = 1;

		public const int ChangeDate = 2;

		public const int LastModifiedBy = 3;

		public const int Description = 4;

		public const int HostID = 5;

		private ClusterSql()
		{
		}

		/// <summary>
		/// The HostID parameter shares its name with the HostID constant, so inside the method it
		/// refers to the argument value, not to position 5.
		/// </summary>
		public static int Insert(string name, System.DateTime changeDate, string lastModifiedBy, string description, int HostID, SqlConnection connection, SqlTransaction transaction)
		{
			// A null scalar becomes 0 and DBNull throws InvalidCastException during the
			// conversion.
			return Convert.ToInt32(DatabaseUtility.ExecuteScalar(connection, transaction, "ClusterInsert", new SqlParameter("@Name", name), new SqlParameter("@ChangeDate", changeDate), new SqlParameter("@LastModifiedBy", lastModifiedBy), new SqlParameter("@Description", description), new SqlParameter("@HostID", HostID)));
		}

		/// <summary>
		/// Overwrites name, description, host and audit fields together for the given iD.
		/// </summary>
		public static void Update(int iD, string name, System.DateTime changeDate, string lastModifiedBy, string description, int HostID, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(
				connection, 
				transaction,
				"ClusterUpdate", 
				new SqlParameter("@ID", iD), 
				new SqlParameter("@Name", name), 
				new SqlParameter("@ChangeDate", changeDate), 
				new SqlParameter("@LastModifiedBy", lastModifiedBy), 
				new SqlParameter("@Description", description), 
				new SqlParameter("@HostID", HostID));
		}

		public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ClusterDelete", new SqlParameter("@ID", iD));
		}

		public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			// The reader holds the connection until the caller closes it.
			return DatabaseUtility.ExecuteReader(connection, transaction, "ClusterSelect", new SqlParameter("@ID", iD));
		}

		public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ClusterSelectAll");
		}
	}
}
