namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
  using System;
  using System.Data.SqlClient;

  ///<summary>
  /// A class for running the codebase component queries.
  ///</summary>
  public sealed class CodebaseComponentsSql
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
    /// The destination identifier
    /// </summary>
    public const int DestinationID = 2;

    /// <summary>
    /// The name
    /// </summary>
    public const int Name = 3;

    /// <summary>
    /// The binary
    /// </summary>
    public const int Binary = 4;

    /// <summary>
    /// The GUID
    /// </summary>
    public const int GUID = 5;

    /// <summary>
    /// The change date
    /// </summary>
    public const int ChangeDate = 6;

    /// <summary>
    /// The description
    /// </summary>
    public const int Description = 7;

    /// <summary>
    /// The last modified by
    /// </summary>
    public const int LastModifiedBy = 8;
    #endregion

    #region SelectMetaData Indexes

    /// <summary>
    /// The metadata index
    /// </summary>
    public const int Metadata = 0;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="CodebaseComponentsSql"/> class.
    /// </summary>
    private CodebaseComponentsSql()
    {
    }

    /// <summary>
    /// Runs the get metadata query.
    /// </summary>
    /// <param name="iD">The parameter to pass to the query.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader GetMetadata(int iD, SqlConnection connection, SqlTransaction transaction)
    {
      // The reader is positioned before the first row. If the connection was closed on entry,
      // closing the reader also closes the connection; otherwise the caller still owns the open
      // connection.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "CodebaseComponentsGetMetadata",
       new SqlParameter("@ID", iD));
    }

    /// <summary>
    /// set metadata query.
    /// </summary>
    /// <param name="iD">The parameter to pass to the query.</param>
    /// <param name="Metadata">The Metadata.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void SetMetadata(int iD, byte[] Metadata, SqlConnection connection, SqlTransaction transaction)
    {
      // Whatever scalar the procedure returns is discarded. The connection is restored to the
      // state it was in on entry.
      DatabaseUtility.ExecuteScalar(
        connection,
        transaction,
        "CodebaseComponentsSetMetadata",
       new SqlParameter("@ID", iD),
       new SqlParameter("@Metadata", Metadata));
    }

    /// <summary>
    /// Runs the insert query.
    /// </summary>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="destinationID">The destination identifier.</param>
    /// <param name="name">The name.</param>
    /// <param name="binary">The binary.</param>
    /// <param name="gUID">The gUID.</param>
    /// <param name="changeDate">The change date.</param>
    /// <param name="description">The description.</param>
    /// <param name="lastModifiedBy">The last modified by.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>The scalar result of the query as an integer.</returns>
    public static int Insert(int hostID, int destinationID, string name, byte[] binary, string gUID, DateTime changeDate, string description, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
    {
      // Returns the first column of the first row the procedure selects. A missing result gives 0
      // through Convert.ToInt32, while a DBNull result throws InvalidCastException.
      return Convert.ToInt32(DatabaseUtility.ExecuteScalar(
        connection,
        transaction,
        "CodebaseComponentsInsert",
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@DestinationID", destinationID),
        new SqlParameter("@Name", name),
        new SqlParameter("@Binary", binary),
        new SqlParameter("@GUID", gUID),
        new SqlParameter("@ChangeDate", changeDate),
        new SqlParameter("@Description", description),
        new SqlParameter("@LastModifiedBy", lastModifiedBy)));
    }

    /// <summary>
    /// Runs the update query.
    /// </summary>
    /// <param name="iD">The primary key value.</param>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="destinationID">The destination identifier.</param>
    /// <param name="name">The name.</param>
    /// <param name="binary">The binary.</param>
    /// <param name="gUID">The gUID.</param>
    /// <param name="changeDate">The change date.</param>
    /// <param name="description">The description.</param>
    /// <param name="lastModifiedBy">The last modified by.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void Update(int iD, int hostID, int destinationID, string name, byte[] binary, string gUID, DateTime changeDate, string description, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
    {
      // Parameter names must match the procedure's declared names, but their order does not matter
      // because the command type is StoredProcedure.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "CodebaseComponentsUpdate",
        new SqlParameter("@ID", iD),
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@DestinationID", destinationID),
        new SqlParameter("@Name", name),
        new SqlParameter("@Binary", binary),
        new SqlParameter("@GUID", gUID),
        new SqlParameter("@ChangeDate", changeDate),
        new SqlParameter("@Description", description),
        new SqlParameter("@LastModifiedBy", lastModifiedBy));
    }

    /// <summary>
    /// Runs the delete query.
    /// </summary>
    /// <param name="iD">The primary key value.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction)
    {
      // If the connection was closed on entry, it is opened just for this call and closed again,
      // even when the call throws.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "CodebaseComponentsDelete",
        new SqlParameter("@ID", iD));
    }

    /// <summary>
    /// Runs the Delete by HostID query.
    /// </summary>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void DeleteByHostID(int hostID, SqlConnection connection, SqlTransaction transaction)
    {
      // Removes every component row for the host in a single procedure call. No row count is
      // returned, so deleting zero rows is not reported.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "CodebaseComponentsDeleteByHostID",
        new SqlParameter("@HostID", hostID));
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
      // Read columns with the Select Indexes constants above; their order must follow the
      // procedure's column list.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "CodebaseComponentsSelect",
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
      // With an open connection and no CloseConnection flag, the caller must dispose the reader
      // before running another command on the same connection.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "CodebaseComponentsSelectAll");
    }
    /// <summary>
    /// Runs the select by Host ID query.
    /// </summary>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader SelectByHostID(int hostID, SqlConnection connection, SqlTransaction transaction)
    {
      // Returns an empty reader, not null, when the host has no components.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "CodebaseComponentsSelectByHostID",
        new SqlParameter("@HostID", hostID));
    }
  }
}
