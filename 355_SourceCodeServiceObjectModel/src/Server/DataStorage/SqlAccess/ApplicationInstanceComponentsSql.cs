/*
 * Wraps the database commands for application instance component rows as static calls, each
 * passing a command name and named parameters to DatabaseUtility on a connection and transaction
 * the caller supplies and still owns. Insert returns the scalar result as an int, Update and the
 * Delete variants return nothing, and the Select variants hand back an open SqlDataReader. No
 * state is kept between calls, so several calls can share one transaction and commit or roll back
 * together.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
	public sealed class ApplicationInstanceComponentsSql
	{
		/// <summary>
		/// Fixed positions 0 to 7 in the same order as the Insert and Update arguments; any code
		/// reading rows by these numbers depends on the commands returning columns in exactly this
		/// order.
		/// </summary>
		public const int ID = 0;

		public const int HostID = 1;

		public const int ApplicationInstanceID = 2;

		public const int DestinationID = 3;

		public const int CodebaseComponentID = 4;

		public const int Description = 5;

		public const int ChangeDate = 6;

		public const int LastModifiedBy = 7;

		/// <summary>
		/// The private constructor together with sealed means the class is never instantiated or
		/// subclassed; every member is static.
		/// </summary>
		private ApplicationInstanceComponentsSql()
		{
		}

		/// <summary>
		/// The caller supplies every value except the key; nothing is checked here, so range and
		/// reference rules are left to the database.
		/// </summary>
		public static int Insert(int hostID, int applicationInstanceID, int destinationID, int codebaseComponentID, string description, System.DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
		{
			// The scalar result passes through Convert.ToInt32, so a null result becomes 0 and a
			// DBNull result throws InvalidCastException. A changeDate before 1753 does not fit the
			// SqlDbType.DateTime inferred for a DateTime value and fails when sent.
			return Convert.ToInt32(DatabaseUtility.ExecuteScalar(connection, transaction, "ApplicationInstanceComponentsInsert", new SqlParameter("@HostID", hostID), new SqlParameter("@ApplicationInstanceID", applicationInstanceID), new SqlParameter("@DestinationID", destinationID), new SqlParameter("@CodebaseComponentID", codebaseComponentID), new SqlParameter("@Description", description), new SqlParameter("@ChangeDate", changeDate), new SqlParameter("@LastModifiedBy", lastModifiedBy)));
		}

		/// <summary>
		/// Sends every column at once with the row key, so a caller that wants to change one field
		/// must first read the others and pass them back unchanged.
		/// </summary>
		public static void Update(int iD, int hostID, int applicationInstanceID, int destinationID, int codebaseComponentID, string description, System.DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(
				connection, 
				transaction,
				"ApplicationInstanceComponentsUpdate", 
				new SqlParameter("@ID", iD), 
				new SqlParameter("@HostID", hostID), 
				new SqlParameter("@ApplicationInstanceID", applicationInstanceID), 
				new SqlParameter("@DestinationID", destinationID), 
				new SqlParameter("@CodebaseComponentID", codebaseComponentID), 
				new SqlParameter("@Description", description), 
				new SqlParameter("@ChangeDate", changeDate), 
				new SqlParameter("@LastModifiedBy", lastModifiedBy));
		}

		/// <summary>
		/// Removes by key alone; the effect on a missing key is decided by the command, since
		/// nothing is returned here.
		/// </summary>
		public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationInstanceComponentsDelete", new SqlParameter("@ID", iD));
		}

		/// <summary>
		/// Deletes by the application instance reference, the same key
		/// SelectByApplicationInstanceID filters on.
		/// </summary>
		public static void DeleteByApplicationInstanceID(int applicationInstanceID, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationInstanceComponentsDeleteByApplicationInstanceID", new SqlParameter("@ApplicationInstanceID", applicationInstanceID));
		}

		public static void DeleteByDestinationID(int destinationID, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationInstanceComponentsDeleteByDestinationID", new SqlParameter("@DestinationID", destinationID));
		}

		public static void DeleteByCodebaseComponentID(int codebaseComponentID, SqlConnection connection, SqlTransaction transaction)
		{
			DatabaseUtility.ExecuteNonQuery(connection, transaction,"ApplicationInstanceComponentsDeleteByCodebaseComponentID", new SqlParameter("@CodebaseComponentID", codebaseComponentID));
		}

		/// <summary>
		/// The returned reader keeps the connection busy until it is closed, so the caller should
		/// dispose it before sending another command on the same connection.
		/// </summary>
		public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceComponentsSelect", new SqlParameter("@ID", iD));
		}

		/// <summary>
		/// Takes no filter parameter, so whatever the command returns comes back unfiltered.
		/// </summary>
		public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceComponentsSelectAll");
		}

		/// <summary>
		/// Each SelectBy method here sends the same parameter name as its matching DeleteBy method,
		/// so a row set can be read before it is removed.
		/// </summary>
		public static SqlDataReader SelectByApplicationInstanceID(int applicationInstanceID, SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceComponentsSelectByApplicationInstanceID", new SqlParameter("@ApplicationInstanceID", applicationInstanceID));
		}

		public static SqlDataReader SelectByDestinationID(int destinationID, SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceComponentsSelectByDestinationID", new SqlParameter("@DestinationID", destinationID));
		}

		public static SqlDataReader SelectByCodebaseComponentID(int codebaseComponentID, SqlConnection connection, SqlTransaction transaction)
		{
			return DatabaseUtility.ExecuteReader(connection, transaction, "ApplicationInstanceComponentsSelectByCodebaseComponentID", new SqlParameter("@CodebaseComponentID", codebaseComponentID));
		}
	}
}
