/*
 * Static wrappers for the Servers named commands, built like the other SqlAccess classes: each
 * method wraps its arguments in SqlParameter objects and hands them, with the caller's connection
 * and optional transaction, to DatabaseUtility. Besides the insert, update, delete and select
 * calls, two extra readers run commands under a ClusterServers prefix.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
	public sealed class ServersSql
	{
		/// <summary>
		/// Positions 0 to 4 in Update's parameter order; ChangeDate sits second here, ahead of
		/// LastModifiedBy and Description.
		/// </summary>
		public const int ID = 0;
        public const int Hostname = 1;
		public const int ChangeDate = 2;
        public const int LastModifiedBy = 3;
        public const int Description = 4;

		private ServersSql(){}

        /// <summary>
        /// changeDate infers SqlDbType.DateTime, whose range is narrower than .NET DateTime, so a
        /// value such as DateTime.MinValue is rejected by SqlClient instead of being stored.
        /// </summary>
        public static int Insert(string hostname, DateTime changeDate, string lastModifiedBy, string description, SqlConnection connection, SqlTransaction transaction = null)
        {
            return Convert.ToInt32(DatabaseUtility.ExecuteScalar(connection, transaction, "ServersInsert", 
                new SqlParameter("@Hostname", hostname), 
                new SqlParameter("@ChangeDate", changeDate), 
                new SqlParameter("@LastModifiedBy", lastModifiedBy), 
                new SqlParameter("@Description", description)
            ));
        }

        public static void Update(int iD, string hostname, DateTime changeDate, string lastModifiedBy, string description, SqlConnection connection, SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(connection, transaction, "ServersUpdate", 
                new SqlParameter("@ID", iD), 
                new SqlParameter("@Hostname", hostname), 
                new SqlParameter("@ChangeDate", changeDate), 
                new SqlParameter("@LastModifiedBy", lastModifiedBy), 
                new SqlParameter("@Description", description)
            );
        }

        public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(connection, transaction, "ServersDelete", 
                new SqlParameter("@ID", iD)
            );
        }

        public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(connection, transaction, "ServersSelect", 
                new SqlParameter("@ID", iD)
            );
        }

        public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(connection, transaction, "ServersSelectAll");
        }

        /// <summary>
        /// Runs ClusterServersSelectAvailable with no parameters; the returned reader is left for
        /// the caller to dispose.
        /// </summary>
        public static SqlDataReader SelectAllAvailable(SqlConnection connection, SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(connection, transaction, "ClusterServersSelectAvailable");
        }

        /// <summary>
        /// Differs from SelectAllAvailable only in the command name it runs.
        /// </summary>
        public static SqlDataReader SelectAllAssigned(SqlConnection connection, SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(connection, transaction, "ClusterServersSelectAssigned");
        }
    }
}
