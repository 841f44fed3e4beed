namespace SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess
{
  using System.Configuration;
  using System.Data;
  using System.Data.SqlClient;

  /// <summary>
  /// Utility class with the main responsibility of executing queries.
  /// </summary>
  public sealed class DatabaseUtility
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseUtility"/> class.
    /// </summary>
    private DatabaseUtility()
    {
    }

    /// <summary>
    /// Gets the connection string.
    /// </summary>
    /// <returns>The connection string.</returns>
    public static string GetConnectionString()
    {
      // Returns null when the key is absent. A connection built from it fails only when it is
      // opened.
      return ConfigurationSettings.AppSettings["ConnectionString"];
    }

    /// <summary>
    /// Gets the SqlConnection to the database based on the config file.
    /// </summary>
    /// <returns>The database connection.</returns>
    public static SqlConnection GetConnection()
    {
      // The connection is returned unopened; the Execute methods open and close it per call.
      return new SqlConnection(GetConnectionString());
    }

    /// <summary>
    /// Gets the connection.
    /// </summary>
    /// <param name="open">if set to <c>true</c> [open].</param>
    /// <returns>The database connection</returns>
    public static SqlConnection GetConnection(bool open)
    {
      SqlConnection c = new SqlConnection(GetConnectionString());

      if (open)
      {
        // An open connection must be closed or disposed by the caller; the Execute methods will
        // then leave it open.
        c.Open();
      }

      return c;
    }

    /// <summary>
    /// Executes the non query without parameters.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <param name="commandText">The command text.</param>
    public static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string commandText)
    {
      // The state is captured before opening, so the method closes only a connection it opened
      // itself.
      ConnectionState state = connection.State;

      using (SqlCommand command = new SqlCommand())
      {
        command.Connection = connection;
        command.CommandText = commandText;
        command.CommandType = CommandType.StoredProcedure;
        // A transaction must belong to this connection. Passing null runs the command without one.
        command.Transaction = transaction;

        if (state == ConnectionState.Closed)
        {
          connection.Open();
        }

        try
        {
          command.ExecuteNonQuery();
        }
        finally
        {
          if (state == ConnectionState.Closed)
          {
            // Closing here restores the caller's closed state even when the command throws.
            connection.Close();
          }
        }
      }
    }

    /// <summary>
    /// Executes the non query.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <param name="commandText">The command text.</param>
    /// <param name="parameters">The parameters.</param>
    public static void ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, string commandText, params SqlParameter[] parameters)
    {
      ConnectionState state = connection.State;

      using (SqlCommand command = new SqlCommand())
      {
        command.Connection = connection;
        command.CommandText = commandText;
        command.CommandType = CommandType.StoredProcedure;
        command.Transaction = transaction;

        foreach (SqlParameter p in parameters)
        {
          // A SqlParameter belongs to only one command's collection, so the same parameter
          // instances cannot be reused in another call.
          command.Parameters.Add(p);
        }

        if (state == ConnectionState.Closed)
        {
          connection.Open();
        }

        try
        {
          command.ExecuteNonQuery();
        }
        finally
        {
          // A connection that was open on entry stays open for the caller's later commands.
          if (state == ConnectionState.Closed)
          {
            connection.Close();
          }
        }
      }
    }

    /// <summary>
    /// Executes the reader without parameters.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <param name="commandText">The command text.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader ExecuteReader(SqlConnection connection, SqlTransaction transaction, string commandText)
    {
      ConnectionState state = connection.State;

      using (SqlCommand command = new SqlCommand())
      {
        command.Connection = connection;
        command.CommandText = commandText;
        command.CommandType = CommandType.StoredProcedure;
        command.Transaction = transaction;

        if (state == ConnectionState.Closed)
        {
          connection.Open();
          // The reader outlives the method, so the connection cannot be closed here.
          // CloseConnection closes it when the reader is closed.
          return command.ExecuteReader(CommandBehavior.CloseConnection);
        }
        else
        {
          // The connection was open on entry, so closing the reader leaves it open, and the caller
          // keeps ownership.
          return command.ExecuteReader();
        }
      }
    }

    /// <summary>
    /// Executes the reader.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <param name="commandText">The command text.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>A data reader.</returns>
    public static SqlDataReader ExecuteReader(SqlConnection connection, SqlTransaction transaction, string commandText, params SqlParameter[] parameters)
    {
      ConnectionState state = connection.State;

      using (SqlCommand command = new SqlCommand())
      {
        command.Connection = connection;
        command.CommandText = commandText;
        command.CommandType = CommandType.StoredProcedure;
        command.Transaction = transaction;

        foreach (SqlParameter p in parameters)
        {
          command.Parameters.Add(p);
        }

        if (state == ConnectionState.Closed)
        {
          connection.Open();
          // Disposing the command does not close the returned reader. The connection closes when
          // the reader closes.
          return command.ExecuteReader(CommandBehavior.CloseConnection);
        }
        else
        {
          // On an already open connection the caller must close the reader before issuing another
          // command.
          return command.ExecuteReader();
        }
      }
    }

    /// <summary>
    /// Executes the scalar without parameters.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <param name="commandText">The command text.</param>
    /// <returns>An object.</returns>
    public static object ExecuteScalar(SqlConnection connection, SqlTransaction transaction, string commandText)
    {
      ConnectionState state = connection.State;

      using (SqlCommand command = new SqlCommand())
      {
        command.Connection = connection;
        command.CommandText = commandText;
        command.CommandType = CommandType.StoredProcedure;
        command.Transaction = transaction;

        if (state == ConnectionState.Closed)
        {
          connection.Open();
        }

        try
        {
          // Returns null when there is no row and DBNull.Value when the first column is NULL.
          return command.ExecuteScalar();
        }
        finally
        {
          if (state == ConnectionState.Closed)
          {
            connection.Close();
          }
        }
      }
    }

    /// <summary>
    /// Executes the scalar.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="transaction">The transaction.</param>
    /// <param name="commandText">The command text.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>An object.</returns>
    public static object ExecuteScalar(SqlConnection connection, SqlTransaction transaction, string commandText, params SqlParameter[] parameters)
    {
      ConnectionState state = connection.State;

      using (SqlCommand command = new SqlCommand())
      {
        command.Connection = connection;
        command.CommandText = commandText;
        command.CommandType = CommandType.StoredProcedure;
        command.Transaction = transaction;

        foreach (SqlParameter p in parameters)
        {
          command.Parameters.Add(p);
        }

        if (state == ConnectionState.Closed)
        {
          connection.Open();
        }

        try
        {
          // Returns null when there is no row and DBNull.Value when the first column is NULL.
          // Extra rows and columns are ignored.
          return command.ExecuteScalar();
        }
        finally
        {
          if (state == ConnectionState.Closed)
          {
            // The connection is closed only if it was closed on entry, even when the scalar call
            // throws.
            connection.Close();
          }
        }
      }
    }
  }
}
