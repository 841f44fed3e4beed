/*
 * Reads and writes application instance rows through static calls that give DatabaseUtility a
 * command name, named parameters and the caller's connection and transaction. Insert returns the
 * converted scalar, Update and Delete return nothing, and Select, SelectAll and
 * SelectByApplicationServerID return open SqlDataReaders. Instances are grouped under an
 * application server reference, which is also the key for the bulk delete.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
	public sealed class ApplicationInstancesSql
	{
		/// <summary>
		/// Positions 0 to 7; Description comes before ApplicationInstanceName, matching the Insert
		/// and Update arguments but not the order used by the server and module classes.
		/// </summary>
		public const int ID = 0;

		public const int HostID = 1;

		public const int ApplicationServerID = 2;

		public const int Description = 3;

		public const int ApplicationInstanceName = 4;

		public const int AccessEnabled = 5;

		public const int ChangeDate = 6;

		public const int LastModifiedBy = 7;

		/// <summary>
		/// Private and unused, so the class serves only as a container of static methods.
		/// </summary>
		private ApplicationInstancesSql()
		{
		}

		/// <summary>
		/// description and applicationInstanceName are both strings next to each other, so swapping
		/// them compiles without warning and stores each value in the other column.
		/// </summary>
		public static int Insert(int hostID, int applicationServerID, string description, string applicationInstanceName, byte accessEnabled, System.DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
		{
			// A DBNull scalar makes Convert.ToInt32 throw; a null scalar yields 0.
			return Convert.ToInt32(DatabaseUtility.ExecuteScalar(connection, transaction, "ApplicationInstancesInsert", new SqlParameter("@HostID", hostID), new SqlParameter("@ApplicationServerID", applicationServerID), new SqlParameter("@Description", description), new SqlParameter("@ApplicationInstanceName", applicationInstanceName), new SqlParameter("@AccessEnabled", accessEnabled), new SqlParameter("@ChangeDate", changeDate), new SqlParameter("@LastModifiedBy", lastModifiedBy)));
		}

		/// <summary>
		/// Replaces every column of the row given by iD in one call.
		/// </summary>
		public static void Update(int iD, int hostID, int applicationServerID, string description, string applicationInstanceName, byte accessEnabled, System.DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(
				connection, 
				transaction,
				"ApplicationInstancesUpdate", 
				new SqlParameter("@ID", iD), 
				new SqlParameter("@HostID", hostID), 
				new SqlParameter("@ApplicationServerID", applicationServerID), 
				new SqlParameter("@Description", description), 
				new SqlParameter("@ApplicationInstanceName", applicationInstanceName), 
				new SqlParameter("@AccessEnabled", accessEnabled), 
				new SqlParameter("@ChangeDate", changeDate), 
				new SqlParameter("@LastModifiedBy", lastModifiedBy));
		}

		public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationInstancesDelete", new SqlParameter("@ID", iD));
		}

		public static void DeleteByApplicationServerID(int applicationServerID, SqlConnection connection, SqlTransaction transaction)
		{
			// Removes all instances for one application server in one call; the effect on rows
			// that refer to these instances is left to the command.
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationInstancesDeleteByApplicationServerID", new SqlParameter("@ApplicationServerID", applicationServerID));
		}

		public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstancesSelect", new SqlParameter("@ID", iD));
		}

		public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstancesSelectAll");
		}

		public static SqlDataReader SelectByApplicationServerID(int applicationServerID, SqlConnection connection, SqlTransaction transaction)
		{
			// The caller must dispose the reader before running other commands on the same
			// connection.
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstancesSelectByApplicationServerID", new SqlParameter("@ApplicationServerID", applicationServerID));
		}
	}
}
