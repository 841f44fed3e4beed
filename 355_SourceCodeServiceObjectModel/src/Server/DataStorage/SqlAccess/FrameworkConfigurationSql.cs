/*
 * Keeps framework configuration rows keyed by ID and server ID, and also records and fetches a
 * version string per server. Every method sends a fixed command name, the caller's connection and
 * a transaction that defaults to null, plus named SqlParameter objects, to DatabaseUtility. Insert
 * converts the command's scalar result to int. The select and version-read methods return
 * SqlDataReader objects that the caller must read and dispose.
 */
using SourceCode.ServiceObjectModel.Server;
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
    #region FrameworkConfigurationSql

    /// <summary>
    /// Static members only; the private constructor stops any instance from being made.
    /// </summary>
    public sealed class FrameworkConfigurationSql
    {
        // private constructor
        private FrameworkConfigurationSql()
        {
        }

        // column indexes
        public const int ID = 0;
        /// <summary>
        /// ServerID fills the slot that HostID holds in the other configuration tables; the deletes
        /// and filtered reads of this class key on it.
        /// </summary>
        public const int ServerID = 1;
        public const int TCPPort = 2;
        public const int DefaultLanguage = 3;
        public const int ProtocollingEnabled = 4;
        public const int DefaultDestination = 5;
        public const int Description = 6;
        public const int ChangeDate = 7;
        public const int LastModifiedBy = 8;

        // static methods
        public static int Insert(
            int serverID, 
			long tCPPort, 
			string defaultLanguage, 
			byte protocollingEnabled, 
			int defaultDestination, 
			string description, 
			DateTime changeDate, 
			string lastModifiedBy, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // The long tCPPort is sent as BigInt and the byte protocollingEnabled as TinyInt,
            // range 0 to 255. The int defaultDestination is sent as Int. A null scalar converts to
            // 0, and a DBNull or out-of-range value throws.
            return Convert.ToInt32(
                DatabaseUtility.ExecuteScalar(
                    connection, transaction, "FrameworkConfigurationInsert",
                    new SqlParameter("@ServerID", serverID),
					new SqlParameter("@TCPPort", tCPPort),
					new SqlParameter("@DefaultLanguage", defaultLanguage),
					new SqlParameter("@ProtocollingEnabled", protocollingEnabled),
					new SqlParameter("@DefaultDestination", defaultDestination),
					new SqlParameter("@Description", description),
					new SqlParameter("@ChangeDate", changeDate),
					new SqlParameter("@LastModifiedBy", lastModifiedBy)));
        }

        public static void Update(
			int iD, 
			int serverID, 
			long tCPPort, 
			string defaultLanguage, 
			byte protocollingEnabled, 
			int defaultDestination, 
			string description, 
			DateTime changeDate, 
			string lastModifiedBy, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // Every column is resent with the ID. serverID and defaultDestination are both int, so
            // swapping them compiles and writes the wrong values.
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "FrameworkConfigurationUpdate",
                new SqlParameter("@ID", iD),
				new SqlParameter("@ServerID", serverID),
				new SqlParameter("@TCPPort", tCPPort),
				new SqlParameter("@DefaultLanguage", defaultLanguage),
				new SqlParameter("@ProtocollingEnabled", protocollingEnabled),
				new SqlParameter("@DefaultDestination", defaultDestination),
				new SqlParameter("@Description", description),
				new SqlParameter("@ChangeDate", changeDate),
				new SqlParameter("@LastModifiedBy", lastModifiedBy));
        }

        public static void Delete(
			int iD, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "FrameworkConfigurationDelete",
                new SqlParameter("@ID", iD));
        }

        public static void DeleteByServerID(
			int serverID, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // Sends only the server ID, and returns no count of what was removed.
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "FrameworkConfigurationDeleteByServerID",
                new SqlParameter("@ServerID", serverID));
        }

        public static SqlDataReader Select(
            int iD, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // The reader is the caller's to close; an open reader keeps its connection from
            // running other commands unless MARS is enabled.
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "FrameworkConfigurationSelect",
                new SqlParameter("@ID", iD));
        }

        public static SqlDataReader SelectAll(
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "FrameworkConfigurationSelectAll");
        }

        public static SqlDataReader SelectByServerID(
            int serverID, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "FrameworkConfigurationSelectByServerID",
                new SqlParameter("@ServerID", serverID));
        }


        public static void SetCurrentVersion(int serverID, string Version,
			SqlConnection connection,
			SqlTransaction transaction = null)
        {
            // Sends the server ID and the version string, keyed by server. A null Version gives a
            // parameter whose Value is null, which SqlClient treats as not supplied rather than as
            // SQL NULL. Nothing is returned to confirm that a row was written.
            DatabaseUtility.ExecuteNonQuery(connection, transaction,
                "FrameworkConfigurationSetCurrentVersion",
                new SqlParameter("@ServerID", serverID),
                new SqlParameter("@Version", Version));
        }

        public static SqlDataReader GetCurrentVersion(
            int serverID,
			SqlConnection connection,
			SqlTransaction transaction = null)
        {
            // Returns a reader rather than a string, so the caller must advance it and pull the
            // value out. None of the column constants names a version column, so that value must
            // be read by the caller's own ordinal or column name.
            return DatabaseUtility.ExecuteReader(connection, transaction,
                "FrameworkConfigurationGetCurrentVersion",
                new SqlParameter("@ServerID", serverID));

        }
    }
    #endregion
}  
