/*
 * Handles application instance module rows through static wrappers that pass a command name, named
 * parameters and the caller's connection and transaction to DatabaseUtility. Insert returns the
 * converted scalar, Update and Delete run without a result, and the Select calls return an open
 * SqlDataReader. Rows are grouped by application instance component, the reference that
 * DeleteByApplicationInstanceComponentID and SelectByApplicationInstanceComponentID share, while
 * each method row points back to a module through its own module reference.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
	public sealed class ApplicationInstanceModulesSql
	{
		/// <summary>
		/// Positions 0 to 8 match the Insert argument order after ID; code that reads columns by
		/// these numbers breaks if the commands reorder their output.
		/// </summary>
		public const int ID = 0;

		public const int HostID = 1;

		public const int DestinationID = 2;

		public const int ModuleName = 3;

		public const int ApplicationInstanceComponentID = 4;

		public const int AccessEnabled = 5;

		public const int Description = 6;

		public const int ChangeDate = 7;

		public const int LastModifiedBy = 8;

		/// <summary>
		/// Blocks instantiation; the class is used only through its static methods.
		/// </summary>
		private ApplicationInstanceModulesSql()
		{
		}

		/// <summary>
		/// The ModuleName parameter shares its name with the ModuleName constant, so inside this
		/// method the name refers to the string argument, not to position 3.
		/// </summary>
		public static int Insert(int hostID, int destinationID, string ModuleName, int applicationInstanceComponentID, byte accessEnabled, string description, System.DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
		{
			// Convert.ToInt32 gives 0 for a null scalar and throws on DBNull, so a 0 here does not
			// by itself show that a row was written.
			return Convert.ToInt32(DatabaseUtility.ExecuteScalar(connection, transaction, "ApplicationInstanceModulesInsert", new SqlParameter("@HostID", hostID), new SqlParameter("@DestinationID", destinationID), new SqlParameter("@ModuleName", ModuleName), new SqlParameter("@ApplicationInstanceComponentID", applicationInstanceComponentID), new SqlParameter("@AccessEnabled", accessEnabled), new SqlParameter("@Description", description), new SqlParameter("@ChangeDate", changeDate), new SqlParameter("@LastModifiedBy", lastModifiedBy)));
		}

		/// <summary>
		/// Sends all nine columns with the key, replacing the whole row rather than a chosen field.
		/// </summary>
		public static void Update(int iD, int hostID, int destinationID, string ModuleName, int applicationInstanceComponentID, byte accessEnabled, string description, System.DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(
				connection, 
				transaction,
				"ApplicationInstanceModulesUpdate", 
				new SqlParameter("@ID", iD), 
				new SqlParameter("@HostID", hostID), 
				new SqlParameter("@DestinationID", destinationID), 
				new SqlParameter("@ModuleName", ModuleName), 
				new SqlParameter("@ApplicationInstanceComponentID", applicationInstanceComponentID), 
				new SqlParameter("@AccessEnabled", accessEnabled), 
				new SqlParameter("@Description", description), 
				new SqlParameter("@ChangeDate", changeDate), 
				new SqlParameter("@LastModifiedBy", lastModifiedBy));
		}

		public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationInstanceModulesDelete", new SqlParameter("@ID", iD));
		}

		public static void DeleteByApplicationInstanceComponentID(int applicationInstanceComponentID, SqlConnection connection, SqlTransaction transaction)
		{
			// Deletes every module row for one component in a single call.
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationInstanceModulesDeleteByApplicationInstanceComponentID", new SqlParameter("@ApplicationInstanceComponentID", applicationInstanceComponentID));
		}

		public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			// The returned reader stays open on the caller's connection until disposed.
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceModulesSelect", new SqlParameter("@ID", iD));
		}

		public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceModulesSelectAll");
		}

		public static SqlDataReader SelectByApplicationInstanceComponentID(int applicationInstanceComponentID, SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceModulesSelectByApplicationInstanceComponentID", new SqlParameter("@ApplicationInstanceComponentID", applicationInstanceComponentID));
		}
	}
}
