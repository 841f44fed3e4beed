/*
 * Runs the database commands for application instance method rows, each a static call that hands a
 * command name and named parameters to DatabaseUtility along with the caller's connection and
 * transaction. Insert converts the scalar result to an int, Update and Delete return nothing, and
 * the Select calls return an open SqlDataReader. The only grouping key besides the row ID is the
 * application instance module reference, used both to delete and to select a set of rows.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
	public sealed class ApplicationInstanceMethodsSql
	{
		/// <summary>
		/// Positions 0 to 8 follow the Insert argument order, with ID first; rows read by these
		/// numbers assume the commands return columns in this order.
		/// </summary>
		public const int ID = 0;

		public const int HostID = 1;

		public const int DestinationID = 2;

		public const int MethodName = 3;

		public const int ApplicationInstanceModuleID = 4;

		public const int AccessEnabled = 5;

		public const int Description = 6;

		public const int ChangeDate = 7;

		public const int LastModifiedBy = 8;

		/// <summary>
		/// Private so no instance can be made; every member is static.
		/// </summary>
		private ApplicationInstanceMethodsSql()
		{
		}

		/// <summary>
		/// accessEnabled is a byte rather than a bool, so the value is passed to SqlParameter as a
		/// byte and whatever range it allows is left for the database to enforce.
		/// </summary>
		public static int Insert(int hostID, int destinationID, string MethodName, int applicationInstanceModuleID, byte accessEnabled, string description, System.DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
		{
			// A null scalar comes back as 0 through Convert.ToInt32, while DBNull throws
			// InvalidCastException.
			return Convert.ToInt32(DatabaseUtility.ExecuteScalar(connection, transaction, "ApplicationInstanceMethodsInsert", new SqlParameter("@HostID", hostID), new SqlParameter("@DestinationID", destinationID), new SqlParameter("@MethodName", MethodName), new SqlParameter("@ApplicationInstanceModuleID", applicationInstanceModuleID), new SqlParameter("@AccessEnabled", accessEnabled), new SqlParameter("@Description", description), new SqlParameter("@ChangeDate", changeDate), new SqlParameter("@LastModifiedBy", lastModifiedBy)));
		}

		/// <summary>
		/// Overwrites every column of the row with the given ID; fields the caller leaves at
		/// default values are written as those defaults.
		/// </summary>
		public static void Update(int iD, int hostID, int destinationID, string MethodName, int applicationInstanceModuleID, byte accessEnabled, string description, System.DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(
				connection, 
				transaction,
				"ApplicationInstanceMethodsUpdate", 
				new SqlParameter("@ID", iD), 
				new SqlParameter("@HostID", hostID), 
				new SqlParameter("@DestinationID", destinationID), 
				new SqlParameter("@MethodName", MethodName), 
				new SqlParameter("@ApplicationInstanceModuleID", applicationInstanceModuleID), 
				new SqlParameter("@AccessEnabled", accessEnabled), 
				new SqlParameter("@Description", description), 
				new SqlParameter("@ChangeDate", changeDate), 
				new SqlParameter("@LastModifiedBy", lastModifiedBy));
		}

		/// <summary>
		/// Deletes only by ID and does not report whether a row matched.
		/// </summary>
		public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationInstanceMethodsDelete", new SqlParameter("@ID", iD));
		}

		/// <summary>
		/// Removes every row the command matches for this module reference in one call.
		/// </summary>
		public static void DeleteByApplicationInstanceModuleID(int applicationInstanceModuleID, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationInstanceMethodsDeleteByApplicationInstanceModuleID", new SqlParameter("@ApplicationInstanceModuleID", applicationInstanceModuleID));
		}

		/// <summary>
		/// The caller owns the returned reader and must close it to free the connection.
		/// </summary>
		public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceMethodsSelect", new SqlParameter("@ID", iD));
		}

		public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceMethodsSelectAll");
		}

		/// <summary>
		/// Filters on the same module reference as DeleteByApplicationInstanceModuleID.
		/// </summary>
		public static SqlDataReader SelectByApplicationInstanceModuleID(int applicationInstanceModuleID, SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceMethodsSelectByApplicationInstanceModuleID", new SqlParameter("@ApplicationInstanceModuleID", applicationInstanceModuleID));
		}
	}
}
