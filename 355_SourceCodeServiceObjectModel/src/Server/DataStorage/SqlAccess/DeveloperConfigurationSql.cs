/*
 * Persists developer configuration rows keyed by ID and host ID: a Testcockpit TCP port, a default
 * namespace and project type, a BeautifyNames byte flag, and audit fields. Each method passes a
 * fixed command name and named SqlParameter objects to DatabaseUtility. Every method here gives
 * the transaction a default of null, so callers may omit it; what a null transaction means is left
 * to DatabaseUtility. Readers come back to the caller, who indexes them with the ordinal constants
 * and disposes them.
 */
using SourceCode.ServiceObjectModel.Server;
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
    #region DeveloperConfigurationSql

    /// <summary>
    /// A non-instantiable holder of static methods, because its only constructor is private.
    /// </summary>
    public sealed class DeveloperConfigurationSql
    {
        // private constructor
        private DeveloperConfigurationSql()
        {
        }

        // column indexes
        public const int ID = 0;
        public const int HostID = 1;
        /// <summary>
        /// Unlike the destination classes, LastModifiedBy here precedes ChangeDate, at ordinals 7
        /// and 8, and Insert and Update take their arguments in that same order.
        /// </summary>
        public const int TCPPortOfTestcockpit = 2;
        public const int DefaultNamespace = 3;
        public const int DefaultProjectType = 4;
        public const int BeautifyNames = 5;
        public const int Description = 6;
        public const int LastModifiedBy = 7;
        public const int ChangeDate = 8;

        // static methods
        public static int Insert(
            int hostID, 
			long tCPPortOfTestcockpit, 
			string defaultNamespace, 
			int defaultProjectType, 
			byte beautifyNames, 
			string description, 
			string lastModifiedBy, 
			DateTime changeDate, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // SqlClient infers parameter types from the values. The long port becomes BigInt, so
            // 8080L is sent as a 64-bit value. The byte flag becomes TinyInt, with a range of 0 to
            // 255. The int project type becomes Int. The scalar result is converted to int, so a
            // null gives 0 and a DBNull throws.
            return Convert.ToInt32(
                DatabaseUtility.ExecuteScalar(
                    connection, transaction, "DeveloperConfigurationInsert",
                    new SqlParameter("@HostID", hostID),
					new SqlParameter("@TCPPortOfTestcockpit", tCPPortOfTestcockpit),
					new SqlParameter("@DefaultNamespace", defaultNamespace),
					new SqlParameter("@DefaultProjectType", defaultProjectType),
					new SqlParameter("@BeautifyNames", beautifyNames),
					new SqlParameter("@Description", description),
					new SqlParameter("@LastModifiedBy", lastModifiedBy),
					new SqlParameter("@ChangeDate", changeDate)));
        }

        /// <summary>
        /// The ID picks the row, and all other columns are sent in the same call. hostID and
        /// defaultProjectType are both int, so swapping them compiles unnoticed.
        /// </summary>
        public static void Update(
			int iD, 
			int hostID, 
			long tCPPortOfTestcockpit, 
			string defaultNamespace, 
			int defaultProjectType, 
			byte beautifyNames, 
			string description, 
			string lastModifiedBy, 
			DateTime changeDate, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DeveloperConfigurationUpdate",
                new SqlParameter("@ID", iD),
				new SqlParameter("@HostID", hostID),
				new SqlParameter("@TCPPortOfTestcockpit", tCPPortOfTestcockpit),
				new SqlParameter("@DefaultNamespace", defaultNamespace),
				new SqlParameter("@DefaultProjectType", defaultProjectType),
				new SqlParameter("@BeautifyNames", beautifyNames),
				new SqlParameter("@Description", description),
				new SqlParameter("@LastModifiedBy", lastModifiedBy),
				new SqlParameter("@ChangeDate", changeDate));
        }

        public static void Delete(
			int iD, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // Whatever ExecuteNonQuery yields is dropped, so the caller learns nothing about how
            // many rows the delete affected.
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DeveloperConfigurationDelete",
                new SqlParameter("@ID", iD));
        }

        public static void DeleteByHostID(
			int hostID, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // Deletes by host ID send only that ID, and the named command decides which rows go.
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DeveloperConfigurationDeleteByHostID",
                new SqlParameter("@HostID", hostID));
        }

        public static SqlDataReader Select(
            int iD, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            // The returned SqlDataReader is owned by the caller and must be closed before the
            // connection runs another command, unless MARS is enabled.
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DeveloperConfigurationSelect",
                new SqlParameter("@ID", iD));
        }

        public static SqlDataReader SelectAll(
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DeveloperConfigurationSelectAll");
        }

        public static SqlDataReader SelectByHostID(
            int hostID, 
			SqlConnection connection, 
			SqlTransaction transaction = null)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DeveloperConfigurationSelectByHostID",
                new SqlParameter("@HostID", hostID));
        }
    }
    #endregion
}  
