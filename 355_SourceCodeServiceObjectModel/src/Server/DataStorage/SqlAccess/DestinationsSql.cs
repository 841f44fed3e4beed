/*
 * Reads and writes destination rows, each linked to a host and a destination class and flagged by
 * ShareWithOthers. Each method hands a fixed command name, the caller's connection and
 * transaction, and named SqlParameter objects to DatabaseUtility. Insert returns the scalar result
 * converted to int. Update and the deletes return nothing. The select forms return SqlDataReader
 * objects read with the ordinal constants. Bulk removal and filtered reads are keyed only by
 * destination class ID.
 */
using SourceCode.ServiceObjectModel.Server;
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
    #region DestinationsSql

    public sealed class DestinationsSql
    {
        // private constructor
        private DestinationsSql()
        {
        }

        // column indexes
        public const int ID = 0;
        /// <summary>
        /// As with the other column constants, these ordinals stay valid only while the select
        /// commands return columns in this order.
        /// </summary>
        public const int HostID = 1;
        public const int DestinationClassID = 2;
        public const int DestinationName = 3;
        public const int Description = 4;
        public const int ChangeDate = 5;
        public const int LastModifiedBy = 6;
        /// <summary>
        /// Insert and Update each declare a parameter with this same name, which hides this
        /// constant inside those methods.
        /// </summary>
        public const int ShareWithOthers = 7;

        // static methods
        public static int Insert(
            int hostID, 
			int destinationClassID, 
			string destinationName, 
			string description, 
			DateTime changeDate, 
			string lastModifiedBy,
            Int32 ShareWithOthers, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            // Inside Insert, ShareWithOthers refers to the Int32 parameter, not the column
            // constant of the same name. Renaming the parameter without renaming its use here
            // would silently send the ordinal 7 instead of the caller's value. The scalar is
            // converted with Convert.ToInt32, so a null gives 0 and an out-of-range value throws
            // OverflowException.
            return Convert.ToInt32(
                DatabaseUtility.ExecuteScalar(
                    connection, transaction, "DestinationsInsert",
                    new SqlParameter("@HostID", hostID),
					new SqlParameter("@DestinationClassID", destinationClassID),
					new SqlParameter("@DestinationName", destinationName),
					new SqlParameter("@Description", description),
					new SqlParameter("@ChangeDate", changeDate),
					new SqlParameter("@LastModifiedBy", lastModifiedBy),
					new SqlParameter("@ShareWithOthers", ShareWithOthers)));
        }

        /// <summary>
        /// Update declares int ShareWithOthers where Insert declares Int32. Both are System.Int32,
        /// so SqlClient infers Int either way, and the parameter again hides the constant.
        /// </summary>
        public static void Update(
			int iD, 
			int hostID, 
			int destinationClassID, 
			string destinationName, 
			string description, 
			DateTime changeDate, 
			string lastModifiedBy, 
			int ShareWithOthers,
            SqlConnection connection, 
			SqlTransaction transaction)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationsUpdate",
                new SqlParameter("@ID", iD),
				new SqlParameter("@HostID", hostID),
				new SqlParameter("@DestinationClassID", destinationClassID),
				new SqlParameter("@DestinationName", destinationName),
				new SqlParameter("@Description", description),
				new SqlParameter("@ChangeDate", changeDate),
				new SqlParameter("@LastModifiedBy", lastModifiedBy),
				new SqlParameter("@ShareWithOthers", ShareWithOthers));
        }

        public static void Delete(
			int iD, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationsDelete",
                new SqlParameter("@ID", iD));
        }

        public static void DeleteByDestinationClassID(
			int destinationClassID, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            // Only the destination class ID is sent. The method returns nothing, so any
            // affected-row count never reaches the caller.
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationsDeleteByDestinationClassID",
                new SqlParameter("@DestinationClassID", destinationClassID));
        }

        public static SqlDataReader Select(
            int iD, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            // The caller owns the returned reader and must dispose it; an open reader blocks other
            // commands on the connection unless MARS is enabled.
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationsSelect",
                new SqlParameter("@ID", iD));
        }

        public static SqlDataReader SelectAll(
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationsSelectAll");
        }

        public static SqlDataReader SelectByDestinationClassID(
            int destinationClassID, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationsSelectByDestinationClassID",
                new SqlParameter("@DestinationClassID", destinationClassID));
        }
    }
    #endregion
}  
