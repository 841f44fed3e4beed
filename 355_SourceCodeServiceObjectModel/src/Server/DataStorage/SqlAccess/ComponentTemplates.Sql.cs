namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
  using System;
  using System.Data.SqlClient;

  ///<summary>
  /// A class for running the component template queries.
  ///</summary>
  public sealed class ComponentTemplatesSql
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
    /// The GUID
    /// </summary>
    public const int GUID = 2;

    /// <summary>
    /// The filename
    /// </summary>
    public const int Filename = 3;

    /// <summary>
    /// The metadata
    /// </summary>
    public const int Metadata = 4;

    /// <summary>
    /// The change date
    /// </summary>
    public const int ChangeDate = 5;

    /// <summary>
    /// The description
    /// </summary>
    public const int Description = 6;

    /// <summary>
    /// The last modified by
    /// </summary>
    public const int LastModifiedBy = 7;

    /// <summary>
    /// The lock indicator
    /// </summary>
    public const int LockIndicator = 8;

    /// <summary>
    /// The proxy modified
    /// </summary>
    public const int ProxyModified = 9;

    /// <summary>
    /// The remoting modified
    /// </summary>
    public const int RemotingModified = 10;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentTemplatesSql"/> class.
    /// </summary>
    private ComponentTemplatesSql()
    {
    }

    /// <summary>
    /// Runs the insert query.
    /// </summary>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="GUID">The GUID.</param>
    /// <param name="filename">The filename.</param>
    /// <param name="metadata">The metadata.</param>
    /// <param name="changeDate">The change date.</param>
    /// <param name="description">The description.</param>
    /// <param name="lastModifiedBy">The last modified by.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>The scalar result of the query as an integer.</returns>
    public static int Insert(int hostID, string GUID, string filename, byte[] metadata, DateTime changeDate, string description, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
    {
      // Returns the first column of the first row the procedure selects, converted to int. A null
      // metadata array is not sent, so the procedure's default applies.
      return Convert.ToInt32(DatabaseUtility.ExecuteScalar(
        connection,
        transaction,
        "ComponentTemplateInsert",
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@GUID", GUID),
        new SqlParameter("@Filename", filename),
        new SqlParameter("@Metadata", metadata),
        new SqlParameter("@ChangeDate", changeDate),
        new SqlParameter("@Description", description),
        new SqlParameter("@LastModifiedBy", lastModifiedBy)));
    }
    /// <summary>
    /// Runs the set lock indicator query.
    /// </summary>
    /// <param name="iD">The i D.</param>
    /// <param name="LockIndicator">The lock indicator.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void SetLockIndicator(int iD, int LockIndicator, SqlConnection connection, SqlTransaction transaction)
    {
      // The integer is passed through as given; this method gives no meaning to any particular
      // value.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ComponentTemplateSetLockIndicator",
        new SqlParameter("@ID", iD),
        new SqlParameter("@LockIndicator", LockIndicator));
    }

    /// <summary>
    /// Resets the flag.
    /// </summary>
    /// <param name="ComponentID">The component ID.</param>
    /// <param name="serverID">The server ID.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void ResetRemotingFlag(int ComponentID, int serverID, SqlConnection connection, SqlTransaction transaction)
    {

      // The procedure's parameter is named @serverID, while SelectModifiedByHostID uses @ServerID.
      // SQL Server parameter-name matching depends on the server collation.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ComponentTemplateResetRemotingFlag",
         new SqlParameter("@ComponentID", ComponentID),
                 new SqlParameter("@serverID", serverID));
    }

    /// <summary>
    /// Resets the flag.
    /// </summary>
    /// <param name="ComponentID">The component ID.</param>
    /// <param name="serverID">The server ID.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void ResetProxyFlag(int ComponentID, int serverID, SqlConnection connection, SqlTransaction transaction)
    {
      // This clears the same kind of flag that Update sets with ComponentTemplateCreateProxyFlag,
      // for one component and server.
      DatabaseUtility.ExecuteNonQuery(
     connection,
     transaction,
     "ComponentTemplateResetProxyFlag",
      new SqlParameter("@ComponentID", ComponentID),
              new SqlParameter("@serverID", serverID));


    }
    /// <summary>
    /// Runs the update query.
    /// </summary>
    /// <param name="iD">The primary key value.</param>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="GUID">The GUID.</param>
    /// <param name="filename">The filename.</param>
    /// <param name="metadata">The metadata.</param>
    /// <param name="changeDate">The change date.</param>
    /// <param name="description">The description.</param>
    /// <param name="lastModifiedBy">The last modified by.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void Update(int iD, int hostID, string GUID, string filename, byte[] metadata, DateTime changeDate, string description, string lastModifiedBy, SqlConnection connection, SqlTransaction transaction)
    {
      // The row update runs first, then both change flags are created. Without a transaction, a
      // failure part-way leaves the row updated but not flagged.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ComponentTemplateUpdate",
        new SqlParameter("@ID", iD),
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@GUID", GUID),
        new SqlParameter("@Filename", filename),
        new SqlParameter("@Metadata", metadata),
        new SqlParameter("@ChangeDate", changeDate),
        new SqlParameter("@Description", description),
        new SqlParameter("@LastModifiedBy", lastModifiedBy));

      // Each of these calls opens and closes a closed connection separately, so only a shared
      // transaction makes the three steps atomic.
      DatabaseUtility.ExecuteNonQuery(
      connection,
      transaction,
      "ComponentTemplateCreateProxyFlag", new SqlParameter("@ComponentID", iD));
      // The remoting flag is created alongside the proxy flag, so each can later be reset on its
      // own.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ComponentTemplateCreateRemotingFlag", new SqlParameter("@ComponentID", iD));
    }
    /// <summary>
    /// Runs the delete query.
    /// </summary>
    /// <param name="iD">The primary key value.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    public static void Delete(int iD, SqlConnection connection, SqlTransaction transaction)
    {
      // A closed connection is opened only for this call and closed afterwards.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ComponentTemplateDelete",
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
      // Removes every template for the host in a single procedure call.
      DatabaseUtility.ExecuteNonQuery(
        connection,
        transaction,
        "ComponentTemplateDeleteByHostID",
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
      // Read columns with the Select Indexes constants, from ID 0 to RemotingModified 10.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "ComponentTemplateSelect",
        new SqlParameter("@ID", iD));
    }

    /// <summary>
    /// Runs the select by ID query.
    /// </summary>
    /// <param name="hostID">The host identifier.</param>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader SelectByHostID(int hostID, SqlConnection connection, SqlTransaction transaction)
    {
      // Returns an empty reader when the host has no templates.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "ComponentTemplateSelectByHostID",
        new SqlParameter("@HostID", hostID));
    }

    /// <summary>
    /// Returns the templates for the host that the procedure treats as modified for the given
    /// server. This pairs with the flags that Update creates.
    /// </summary>
    public static SqlDataReader SelectModifiedByHostID(int hostID, int serverID, SqlConnection connection, SqlTransaction transaction)
    {
      // If the connection was closed on entry, closing the reader also closes the connection.
      return DatabaseUtility.ExecuteReader(
        connection,
        transaction,
        "ComponentTemplateSelectModifiedByHostID",
        new SqlParameter("@HostID", hostID),
        new SqlParameter("@ServerID", serverID));
    }


  }
}
