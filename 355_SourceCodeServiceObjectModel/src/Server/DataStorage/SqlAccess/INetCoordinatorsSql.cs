/*
 * Static wrappers around the iNetCoordinators named commands, each forwarding its arguments as
 * SqlParameter objects, together with the caller's connection and optional transaction, to
 * DatabaseUtility. Insert converts the scalar result to an int, Update and the two deletes return
 * nothing, and the three Select methods return a SqlDataReader that is not disposed here, leaving
 * its lifetime to the caller. DeleteByHostID and SelectByHostID pass only @HostID, where Delete
 * and Select pass @ID.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
	public sealed class INetCoordinatorsSql
	{
		/// <summary>
		/// Positions 0 to 6, in the same order as the Update parameters; here Description comes
		/// before LastModifiedBy and ChangeDate, unlike in FrameworkProtocolSql.
		/// </summary>
		public const int ID = 0;
        public const int HostID = 1;
        public const int Servername = 2;
        public const int Serverport = 3;
        public const int Description = 4;
        public const int LastModifiedBy = 5;
		public const int ChangeDate = 6;

		private INetCoordinatorsSql(){}

        /// <summary>
        /// Servername is a string and serverport an int, so SqlClient infers NVarChar and Int for
        /// them; the scalar result becomes an int through Convert.ToInt32.
        /// </summary>
        public static int Insert(int hostID, string servername, int serverport, string description, string lastModifiedBy, DateTime changeDate, SqlConnection connection, SqlTransaction transaction = null)
        {
            return Convert.ToInt32(DatabaseUtility.ExecuteScalar(connection, transaction, "iNetCoordinatorsInsert", 
                new SqlParameter("@HostID", hostID), 
                new SqlParameter("@Servername", servername), 
                new SqlParameter("@Serverport", serverport), 
                new SqlParameter("@Description", description), 
                new SqlParameter("@LastModifiedBy", lastModifiedBy), 
                new SqlParameter("@ChangeDate", changeDate)
            ));
        }

        public static void Update(int iD, int hostID, string servername, int serverport, string description, string lastModifiedBy, DateTime changeDate, SqlConnection connection, SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(connection, transaction, "iNetCoordinatorsUpdate", 
                new SqlParameter("@ID", iD), 
                new SqlParameter("@HostID", hostID), 
                new SqlParameter("@Servername", servername), 
                new SqlParameter("@Serverport", serverport), 
                new SqlParameter("@Description", description), 
                new SqlParameter("@LastModifiedBy", lastModifiedBy), 
                new SqlParameter("@ChangeDate", changeDate)
            );
        }

        public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(connection, transaction, "iNetCoordinatorsDelete", 
                new SqlParameter("@ID", iD)
            );
        }

        public static void DeleteByHostID(int hostID, SqlConnection connection, SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(connection, transaction, "iNetCoordinatorsDeleteByHostID", 
                new SqlParameter("@HostID", hostID)
            );
        }

        public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(connection, transaction, "iNetCoordinatorsSelect", 
                new SqlParameter("@ID", iD)
            );
        }

        public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(connection, transaction, "iNetCoordinatorsSelectAll");
        }

        public static SqlDataReader SelectByHostID(int hostID, SqlConnection connection, SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(connection, transaction, "iNetCoordinatorsSelectByHostID", 
                new SqlParameter("@HostID", hostID)
            );
        }
    }
}
