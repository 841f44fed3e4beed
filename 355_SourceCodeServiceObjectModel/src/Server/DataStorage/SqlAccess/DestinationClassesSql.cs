/*
 * Wraps the database commands for destination classes. Each static method packs its arguments into
 * SqlParameter objects and passes them, with the caller's connection and transaction, to
 * DatabaseUtility under a fixed command name. Writes go through Insert, Update and the three
 * delete forms. Reads come back as SqlDataReader objects that the caller walks using the ordinal
 * constants. No state is kept here: the caller supplies the connection, chooses the transaction
 * and owns every reader it gets back.
 */
using SourceCode.ServiceObjectModel.Server;
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
    #region DestinationClassesSql

    /// <summary>
    /// Sealed, with only a private constructor, so the type can be neither created nor subclassed;
    /// it only holds static members.
    /// </summary>
    public sealed class DestinationClassesSql
    {
        // private constructor
        private DestinationClassesSql()
        {
        }

        // column indexes
        public const int ID = 0;
        /// <summary>
        /// These ordinals read the right fields only if the select commands return columns in
        /// exactly this order. Reordering either side shifts every reader call that uses them.
        /// </summary>
        public const int HostID = 1;
        public const int DestinationClassName = 2;
        public const int ConnectorID = 3;
        public const int Description = 4;
        public const int ChangeDate = 5;
        public const int LastModifiedBy = 6;

        // static methods
        public static int Insert(
            int hostID, 
			string destinationClassName, 
			int connectorID, 
			string description, 
			DateTime changeDate, 
			string lastModifiedBy, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            // The scalar from the insert command goes through Convert.ToInt32. A boxed long 7
            // becomes 7 and a null becomes 0. A DBNull throws InvalidCastException, and a value
            // above Int32.MaxValue throws OverflowException.
            return Convert.ToInt32(
                DatabaseUtility.ExecuteScalar(
                    connection, transaction, "DestinationClassesInsert",
                    new SqlParameter("@HostID", hostID),
					new SqlParameter("@DestinationClassName", destinationClassName),
					new SqlParameter("@ConnectorID", connectorID),
					new SqlParameter("@Description", description),
					new SqlParameter("@ChangeDate", changeDate),
					new SqlParameter("@LastModifiedBy", lastModifiedBy)));
        }

        /// <summary>
        /// Sends every column together with the ID in one call; this class has no form that writes
        /// only some fields.
        /// </summary>
        public static void Update(
			int iD, 
			int hostID, 
			string destinationClassName, 
			int connectorID, 
			string description, 
			DateTime changeDate, 
			string lastModifiedBy,
            SqlConnection connection, 
			SqlTransaction transaction)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationClassesUpdate",
                new SqlParameter("@ID", iD),
				new SqlParameter("@HostID", hostID),
				new SqlParameter("@DestinationClassName", destinationClassName),
				new SqlParameter("@ConnectorID", connectorID),
				new SqlParameter("@Description", description),
				new SqlParameter("@ChangeDate", changeDate),
				new SqlParameter("@LastModifiedBy", lastModifiedBy));
        }

        public static void Delete(
			int iD, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            // Whatever ExecuteNonQuery yields is discarded, so none of the delete methods reports
            // an affected-row count to its caller.
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationClassesDelete",
                new SqlParameter("@ID", iD));
        }

        public static void DeleteByConnectorID(
			int connectorID, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationClassesDeleteByConnectorID",
                new SqlParameter("@ConnectorID", connectorID));
        }

        public static void DeleteByHostID(
			int hostID, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationClassesDeleteByHostID",
                new SqlParameter("@HostID", hostID));
        }

        /// <summary>
        /// The caller owns the returned reader and should dispose it. While a SqlDataReader is
        /// open, its connection cannot run another command unless MARS is enabled, so finish
        /// reading before the next call on the same connection.
        /// </summary>
        public static SqlDataReader Select(
            int iD, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationClassesSelect",
                new SqlParameter("@ID", iD));
        }

        public static SqlDataReader SelectAll(
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationClassesSelectAll");
        }

        public static SqlDataReader SelectByConnectorID(
            int connectorID, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationClassesSelectByConnectorID",
                new SqlParameter("@ConnectorID", connectorID));
        }

        /// <summary>
        /// Reads are offered by ID, by connector ID, by host ID and unfiltered; each form sends at
        /// most one parameter.
        /// </summary>
        public static SqlDataReader SelectByHostID(
			int hostID, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationClassesSelectByHostID",
                new SqlParameter("@HostID", hostID));
        }
    }
    #endregion
}  
