namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
  using System;
  using System.Data.SqlClient;

  ///<summary>
  /// A class for running the connector metadata queries.
  ///</summary>
  public sealed class ConnectorsMetaDataSql
  {
    #region Select Indexes

    /// <summary>
    /// The ID index value
    /// </summary>
    public const int ID = 0;

    /// <summary>
    /// The Host identifier
    /// </summary>
    public const int HostID = 1;

    /// <summary>
    /// The connector identifier
    /// </summary>
    public const int ConnectorID = 2;

    /// <summary>
    /// The key name
    /// </summary>
    public const int KeyName = 3;

    /// <summary>
    /// The key type
    /// </summary>
    public const int KeyType = 4;

    /// <summary>
    /// The change date
    /// </summary>
    public const int ChangeDate = 5;

    /// <summary>
    /// The last modified by
    /// </summary>
    public const int LastModifiedBy = 6;

    /// <summary>
    /// The description
    /// </summary>
    public const int Description = 7;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectorsMetaDataSql"/> class.
    /// </summary>
    private ConnectorsMetaDataSql()
    {
    }

    /// <summary>
    /// Runs the insert query.
    /// </summary>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="connectorID">The connector identifier.</param>
    /// <param name="keyName">Name of the key.</param>
    /// <param name="keyType">Type of the key.</param>
    /// <param name="changeDate">The change date.</param>
    /// <param name="lastModifiedBy">The last modified by.</param>
    /// <param name="description">The description.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>The scalar result of the query as an integer.</returns>
    public static int Insert(int hostID, int connectorID, string keyName, string keyType, DateTime changeDate, string lastModifiedBy, string description, SqlConnection connection, SqlTransaction transaction)
    {
      // Returns the first column of the first row the procedure selects. Parameter order follows
      // the method signature, but only the names must match the procedure.
      return Convert.ToInt32(DatabaseUtility.ExecuteScalar(
        connection,
        transaction,
        "ConnectorsMetaDataInsert",
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@ConnectorID", connectorID),
        new SqlParameter("@KeyName", keyName),
        new SqlParameter("@KeyType", keyType),
        new SqlParameter("@ChangeDate", changeDate),
        new SqlParameter("@LastModifiedBy", lastModifiedBy),
        new SqlParameter("@Description", description)));
    }

    /// <summary>
    /// Runs the update query.
    /// </summary>
    /// <param name="iD">The primary key value.</param>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="connectorID">The connector identifier.</param>
    /// <param name="keyName">Name of the key.</param>
    /// <param name="keyType">Type of the key.</param>
    /// <param name="changeDate">The change date.</param>
    /// <param name="lastModifiedBy">The last modified by.</param>
    /// <param name="description">The description.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void Update(int iD, int hostID, int connectorID, string keyName, string keyType, DateTime changeDate, string lastModifiedBy, string description, SqlConnection connection, SqlTransaction transaction)
    {
      // Every column is rewritten from the arguments, so callers must pass current values for
      // fields they do not mean to change.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ConnectorsMetaDataUpdate",
        new SqlParameter("@ID", iD),
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@ConnectorID", connectorID),
        new SqlParameter("@KeyName", keyName),
        new SqlParameter("@KeyType", keyType),
        new SqlParameter("@ChangeDate", changeDate),
        new SqlParameter("@LastModifiedBy", lastModifiedBy),
        new SqlParameter("@Description", description));
    }

    /// <summary>
    /// Runs the delete query.
    /// </summary>
    /// <param name="iD">The primary key value.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction)
    {
      // A closed connection is opened only for this call and closed afterwards, even on failure.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ConnectorsMetaDataDelete",
        new SqlParameter("@ID", iD));
    }

    /// <summary>
    /// Runs the Delete by ConnectorID query.
    /// </summary>
    /// <param name="connectorID">The connector identifier.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void DeleteByConnectorID(int connectorID, SqlConnection connection, SqlTransaction transaction)
    {
      // Removes all metadata keys of one connector. Run this in the same transaction as
      // ConnectorsDelete to keep the two steps together.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ConnectorsMetaDataDeleteByConnectorID",
        new SqlParameter("@ConnectorID", connectorID));
    }

    /// <summary>
    /// Runs the select by primary key query.
    /// </summary>
    /// <param name="iD">The primary key value.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction)
    {
      // Read columns with the constants above; note that LastModifiedBy (6) comes before
      // Description (7) in this table.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "ConnectorsMetaDataSelect",
        new SqlParameter("@ID", iD));
    }

    /// <summary>
    /// Runs the select all query.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction)
    {
      // The caller must dispose the reader.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "ConnectorsMetaDataSelectAll");
    }
    /// <summary>
    /// Runs the select by Connector ID query.
    /// </summary>
    /// <param name="connectorID">The connector identifier.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader SelectByConnectorID(int connectorID, SqlConnection connection, SqlTransaction transaction)
    {
      // Returns an empty reader when the connector has no metadata.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "ConnectorsMetaDataSelectByConnectorID",
        new SqlParameter("@ConnectorID", connectorID));
    }
  }
}
