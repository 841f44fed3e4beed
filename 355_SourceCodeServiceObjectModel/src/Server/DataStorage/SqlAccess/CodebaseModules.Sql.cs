namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
  using System;
  using System.Data.SqlClient;

  ///<summary>
  /// A class for running the codebase module queries.
  ///</summary>
  public sealed class CodebaseModulesSql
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
    /// The component identifier
    /// </summary>
    public const int ComponentID = 3;

    /// <summary>
    /// The name
    /// </summary>
    public const int Name = 4;

    /// <summary>
    /// The binary
    /// </summary>
    public const int Binary = 5;

    /// <summary>
    /// The GUID
    /// </summary>
    public const int GUID = 6;

    /// <summary>
    /// The change date
    /// </summary>
    public const int ChangeDate = 7;

    /// <summary>
    /// The description
    /// </summary>
    public const int Description = 8;

    /// <summary>
    /// The last modified by
    /// </summary>
    public const int LastModifiedBy = 9;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="CodebaseModulesSql"/> class.
    /// </summary>
    private CodebaseModulesSql()
    {
    }

    /// <summary>
    /// Runs the insert query.
    /// </summary>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="destinationID">The destination identifier.</param>
    /// <param name="componentID">The component identifier.</param>
    /// <param name="name">The name.</param>
    /// <param name="binary">The binary.</param>
    /// <param name="gUID">The gUID.</param>
    /// <param name="changeDate">The change date.</param>
    /// <param name="description">The description.</param>
    /// <param name="lastModifiedBy">The last modified by.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>The scalar result of the query as an integer.</returns>
    public static int Insert(int hostID, int destinationID, int componentID, string name, byte[] binary, string gUID, DateTime changeDate, string description, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
    {
      // Returns the first column of the first row the procedure selects, converted to int. A
      // DBNull result throws rather than giving 0.
      return Convert.ToInt32(DatabaseUtility.ExecuteScalar(
        connection,
        transaction,
        "CodebaseModulesInsert",
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@DestinationID", destinationID),
        new SqlParameter("@ComponentID", componentID),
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
    /// <param name="componentID">The component identifier.</param>
    /// <param name="name">The name.</param>
    /// <param name="binary">The binary.</param>
    /// <param name="gUID">The gUID.</param>
    /// <param name="changeDate">The change date.</param>
    /// <param name="description">The description.</param>
    /// <param name="lastModifiedBy">The last modified by.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void Update(int iD, int hostID, int destinationID, int componentID, string name, byte[] binary, string gUID, DateTime changeDate, string description, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
    {
      // Every column is rewritten, so callers must pass the current values of any fields they do
      // not mean to change.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "CodebaseModulesUpdate",
        new SqlParameter("@ID", iD),
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@DestinationID", destinationID),
        new SqlParameter("@ComponentID", componentID),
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
      // A closed connection is opened only for this call and closed afterwards, even on failure.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "CodebaseModulesDelete",
        new SqlParameter("@ID", iD));
    }

    /// <summary>
    /// Runs the Delete by ComponentID query.
    /// </summary>
    /// <param name="componentID">The component identifier.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void DeleteByComponentID(int componentID, SqlConnection connection, SqlTransaction transaction)
    {
      // Removes all modules of one component. To keep parent and child deletes together, run this
      // in the same transaction as the component delete.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "CodebaseModulesDeleteByComponentID",
        new SqlParameter("@ComponentID", componentID));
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
      // Read columns with the constants above. If the connection was closed on entry, closing the
      // reader also closes the connection.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "CodebaseModulesSelect",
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
      // The caller must dispose the reader, because it may be the only thing keeping the
      // connection open.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "CodebaseModulesSelectAll");
    }
    /// <summary>
    /// Runs the select by Component ID query.
    /// </summary>
    /// <param name="componentID">The component identifier.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader SelectByComponentID(int componentID, SqlConnection connection, SqlTransaction transaction)
    {
      // Returns an empty reader when the component has no modules.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "CodebaseModulesSelectByComponentID",
        new SqlParameter("@ComponentID", componentID));
    }
  }
}
