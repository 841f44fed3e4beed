namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
  using System;
  using System.Data.SqlClient;

  ///<summary>
  /// A class for running the connector queries.
  ///</summary>
  public sealed class ConnectorsSql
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
    /// Name of the connector
    /// </summary>
    public const int ConnectorName = 2;

    /// <summary>
    /// The connector path
    /// </summary>
    public const int ConnectorPath = 3;

    /// <summary>
    /// The company information
    /// </summary>
    public const int CompanyInformation = 4;

    /// <summary>
    /// The description
    /// </summary>
    public const int Description = 5;

    /// <summary>
    /// The change date
    /// </summary>
    public const int ChangeDate = 6;

    /// <summary>
    /// The last modified by
    /// </summary>
    public const int LastModifiedBy = 7;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectorsSql"/> class.
    /// </summary>
    private ConnectorsSql()
    {
    }

    /// <summary>
    /// Runs the insert query.
    /// </summary>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="connectorName">Name of the connector.</param>
    /// <param name="connectorPath">The connector path.</param>
    /// <param name="companyInformation">The company information.</param>
    /// <param name="description">The description.</param>
    /// <param name="changeDate">The change date.</param>
    /// <param name="lastModifiedBy">The last modified by.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>The scalar result of the query as an integer.</returns>
    public static int Insert(int hostID, string connectorName, string connectorPath, string companyInformation, string description, DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction = null)
    {
      // Returns the first column of the first row the procedure selects. A DBNull result throws
      // InvalidCastException.
      return Convert.ToInt32(DatabaseUtility.ExecuteScalar(
        connection,
        transaction,
        "ConnectorsInsert",
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@ConnectorName", connectorName),
        new SqlParameter("@ConnectorPath", connectorPath),
        new SqlParameter("@CompanyInformation", companyInformation),
        new SqlParameter("@Description", description),
        new SqlParameter("@ChangeDate", changeDate),
        new SqlParameter("@LastModifiedBy", lastModifiedBy)));
    }

    /// <summary>
    /// Runs the update query.
    /// </summary>
    /// <param name="iD">The primary key value.</param>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="connectorName">Name of the connector.</param>
    /// <param name="connectorPath">The connector path.</param>
    /// <param name="companyInformation">The company information.</param>
    /// <param name="description">The description.</param>
    /// <param name="changeDate">The change date.</param>
    /// <param name="lastModifiedBy">The last modified by.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void Update(int iD, int hostID, string connectorName, string connectorPath, string companyInformation, string description, DateTime changeDate, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction = null)
    {
      // Every column is rewritten, so callers pass the current values of fields they keep.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ConnectorsUpdate",
        new SqlParameter("@ID", iD),
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@ConnectorName", connectorName),
        new SqlParameter("@ConnectorPath", connectorPath),
        new SqlParameter("@CompanyInformation", companyInformation),
        new SqlParameter("@Description", description),
        new SqlParameter("@ChangeDate", changeDate),
        new SqlParameter("@LastModifiedBy", lastModifiedBy));
    }

    /// <summary>
    /// Runs the delete query.
    /// </summary>
    /// <param name="iD">The primary key value.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction = null)
    {
      // A closed connection is opened only for this call and closed afterwards.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ConnectorsDelete",
        new SqlParameter("@ID", iD));
    }

    /// <summary>
    /// Runs the Delete by HostID query.
    /// </summary>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void DeleteByHostID(int hostID, SqlConnection connection, SqlTransaction transaction = null)
    {
      // Removes every connector of the host. Metadata rows for those connectors are not touched
      // here.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ConnectorsDeleteByHostID",
        new SqlParameter("@HostID", hostID));
    }

    /// <summary>
    /// Runs the select by primary key query.
    /// </summary>
    /// <param name="iD">The primary key value.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader Select(int iD, SqlConnection connection, SqlTransaction transaction = null)
    {
      // Read columns with the constants above; Description (5) comes before ChangeDate (6) in this
      // table.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "ConnectorsSelect",
        new SqlParameter("@ID", iD));
    }

    /// <summary>
    /// Runs the select all query.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader SelectAll(SqlConnection connection, SqlTransaction transaction = null)
    {
      // The caller must dispose the reader.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "ConnectorsSelectAll");
    }
    /// <summary>
    /// Runs the select by Host ID query.
    /// </summary>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader SelectByHostID(int hostID, SqlConnection connection, SqlTransaction transaction = null)
    {
      // Returns an empty reader when the host has no connectors.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "ConnectorsSelectByHostID",
        new SqlParameter("@HostID", hostID));
    }
  }
}
