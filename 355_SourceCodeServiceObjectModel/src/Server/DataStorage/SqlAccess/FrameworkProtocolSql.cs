/*
 * Static wrappers that run named framework protocol commands through DatabaseUtility, one method
 * per command. Each method packs its arguments into SqlParameter objects and forwards the caller's
 * connection and optional transaction unchanged, so several calls can share one transaction when
 * the caller passes the same one to each. Insert and RecordCount turn a scalar result into an int,
 * the Select methods hand back a SqlDataReader, and Update and the two deletes return nothing.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
	public sealed class FrameworkProtocolSql
	{
		/// <summary>
		/// Integer positions 0 to 7 that follow the same order as the Update parameters, from iD
		/// through description.
		/// </summary>
		public const int ID = 0;
        public const int HostID = 1;
        public const int ProtocolType = 2;
        public const int ProtocolHeader = 3;
        public const int ProtocolBinary = 4;
		public const int ChangeDate = 5;
        public const int LastModifiedBy = 6;
        public const int Description = 7;

		/// <summary>
		/// Private constructor, so the class cannot be instantiated from outside and is used only
		/// through its constants and static methods.
		/// </summary>
		private FrameworkProtocolSql(){}

        public static int RecordCount(SqlConnection connection, SqlTransaction transaction = null)
        {
            // Convert.ToInt32 accepts any convertible scalar, so a decimal 42 becomes 42; a DBNull
            // result throws InvalidCastException and a null object gives 0.
            return Convert.ToInt32(DatabaseUtility.ExecuteScalar(connection, transaction, "FrameworkProtocolCount"));
        }

        /// <summary>
        /// Returns the command's scalar result, converted as in RecordCount; a null string argument
        /// becomes a parameter whose Value is null, which SqlClient sends as not supplied rather
        /// than as SQL NULL.
        /// </summary>
        public static int Insert(int hostID, int protocolType, string protocolHeader, byte[] protocolBinary, DateTime changeDate, string lastModifiedBy, string description, SqlConnection connection, SqlTransaction transaction = null)
        {
            return Convert.ToInt32(DatabaseUtility.ExecuteScalar(connection, transaction, "FrameworkProtocolInsert", 
                new SqlParameter("@HostID", hostID), 
                new SqlParameter("@ProtocolType", protocolType), 
                new SqlParameter("@ProtocolHeader", protocolHeader), 
                new SqlParameter("@ProtocolBinary", protocolBinary), 
                new SqlParameter("@ChangeDate", changeDate), 
                new SqlParameter("@LastModifiedBy", lastModifiedBy), 
                new SqlParameter("@Description", description)
            ));
        }

        public static void Update(int iD, int hostID, int protocolType, string protocolHeader, byte[] protocolBinary, DateTime changeDate, string lastModifiedBy, string description, SqlConnection connection, SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(connection, transaction, "FrameworkProtocolUpdate", 
                new SqlParameter("@ID", iD), 
                new SqlParameter("@HostID", hostID), 
                new SqlParameter("@ProtocolType", protocolType), 
                new SqlParameter("@ProtocolHeader", protocolHeader), 
                new SqlParameter("@ProtocolBinary", protocolBinary), 
                new SqlParameter("@ChangeDate", changeDate), 
                new SqlParameter("@LastModifiedBy", lastModifiedBy), 
                new SqlParameter("@Description", description)
            );
        }

        public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(connection, transaction, "FrameworkProtocolDelete", 
                new SqlParameter("@ID", iD)
            );
        }

        public static void DeleteByHostID(int hostID, SqlConnection connection, SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(connection, transaction, "FrameworkProtocolDeleteByHostID", 
                new SqlParameter("@HostID", hostID)
            );
        }

        public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(connection, transaction, "FrameworkProtocolSelect", 
                new SqlParameter("@ID", iD)
            );
        }

        public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(connection, transaction, "FrameworkProtocolSelectAll");
        }

        public static SqlDataReader SelectByHostID(int hostID, SqlConnection connection, SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(connection, transaction, "FrameworkProtocolSelectByHostID", 
                new SqlParameter("@HostID", hostID)
            );
        }
    }
}
