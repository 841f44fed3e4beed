/*
 * Stores and reads destination settings, whose rows carry a host ID, a connector metadata ID, a
 * destination ID and a key value. Every method forwards the caller's connection and transaction,
 * plus named SqlParameter objects, to DatabaseUtility. Inserts return an int converted from the
 * command's scalar result. Reads return SqlDataReader objects that callers index with the ordinal
 * constants. Deletes can target one ID, a connector metadata ID or a destination ID, and no method
 * reports how many rows were affected.
 */
using SourceCode.ServiceObjectModel.Server;
using System;
using System.Data.SqlClient;

namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
    #region DestinationSettingsSql

    /// <summary>
    /// Only static members and a private constructor, so no instance of this type is ever created.
    /// </summary>
    public sealed class DestinationSettingsSql
    {
        // private constructor
        private DestinationSettingsSql()
        {
        }

        // column indexes
        public const int ID = 0;
        /// <summary>
        /// The ordinals follow the result columns, not the meaning of the fields: DestinationID is
        /// 6 and Description is 7, after ChangeDate at 4 and LastModifiedBy at 5.
        /// </summary>
        public const int HostID = 1;
        public const int ConnectorMetaDataID = 2;
        public const int KeyValue = 3;
        public const int ChangeDate = 4;
        public const int LastModifiedBy = 5;
        public const int DestinationID = 6;
        public const int Description = 7;

        // static methods
        public static int Insert(
            int hostID, 
			int connectorMetaDataID, 
			string keyValue, 
			DateTime changeDate, 
			string lastModifiedBy, 
			int destinationID, 
			string description, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            // keyValue, lastModifiedBy and description are strings, so SqlClient infers NVarChar
            // for them. A null string gives a parameter whose Value is null, which SqlClient
            // treats as not supplied rather than as SQL NULL. For a null DBNull result,
            // Convert.ToInt32 throws, while a plain null yields 0.
            return Convert.ToInt32(
                DatabaseUtility.ExecuteScalar(
                    connection, transaction, "DestinationSettingsInsert",
                    new SqlParameter("@HostID", hostID),
					new SqlParameter("@ConnectorMetaDataID", connectorMetaDataID),
					new SqlParameter("@KeyValue", keyValue),
					new SqlParameter("@ChangeDate", changeDate),
					new SqlParameter("@LastModifiedBy", lastModifiedBy),
					new SqlParameter("@DestinationID", destinationID),
					new SqlParameter("@Description", description)));
        }

        /// <summary>
        /// hostID, connectorMetaDataID and destinationID are all int. Swapping two of them at a
        /// call site still compiles and writes the wrong keys, so callers must keep this order.
        /// </summary>
        public static void Update(
			int iD, 
			int hostID, 
			int connectorMetaDataID, 
			string keyValue, 
			DateTime changeDate, 
			string lastModifiedBy, 
			int destinationID, 
			string description, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationSettingsUpdate",
                new SqlParameter("@ID", iD),
				new SqlParameter("@HostID", hostID),
				new SqlParameter("@ConnectorMetaDataID", connectorMetaDataID),
				new SqlParameter("@KeyValue", keyValue),
				new SqlParameter("@ChangeDate", changeDate),
				new SqlParameter("@LastModifiedBy", lastModifiedBy),
				new SqlParameter("@DestinationID", destinationID),
				new SqlParameter("@Description", description));
        }

        public static void Delete(
			int iD, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationSettingsDelete",
                new SqlParameter("@ID", iD));
        }

        public static void DeleteByConnectorMetaDataID(
			int connectorMetaDataID, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            // Only the connector metadata ID is sent. Which rows go is decided by the named
            // command, and the count is not returned.
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationSettingsDeleteByConnectorMetaDataID",
                new SqlParameter("@ConnectorMetaDataID", connectorMetaDataID));
        }

        public static void DeleteByDestinationID(
			int destinationID, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            DatabaseUtility.ExecuteNonQuery(
                connection, transaction, "DestinationSettingsDeleteByDestinationID",
                new SqlParameter("@DestinationID", destinationID));
        }

        public static SqlDataReader Select(
            int iD, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            // The returned reader belongs to the caller, who must close it before reusing the
            // connection for another command, unless MARS is enabled.
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationSettingsSelect",
                new SqlParameter("@ID", iD));
        }

        public static SqlDataReader SelectAll(
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationSettingsSelectAll");
        }

        /// <summary>
        /// The filtered reads mirror the filtered deletes: one form by connector metadata ID and
        /// one by destination ID.
        /// </summary>
        public static SqlDataReader SelectByConnectorMetaDataID(
            int connectorMetaDataID, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationSettingsSelectByConnectorMetaDataID",
                new SqlParameter("@ConnectorMetaDataID", connectorMetaDataID));
        }

        public static SqlDataReader SelectByDestinationID(
			int destinationID, 
			SqlConnection connection, 
			SqlTransaction transaction)
        {
            return DatabaseUtility.ExecuteReader(
                connection, transaction, "DestinationSettingsSelectByDestinationID",
                new SqlParameter("@DestinationID", destinationID));
        }
    }
    #endregion
}  
