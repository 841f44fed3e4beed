/*
 * Calls SQL Server stored procedures for workflow server bookkeeping: IPC error repair, run-as
 * credential entries, server settings, and workflow comments and attachments. Each method follows
 * one pattern: it opens its own connection through K2SqlShared, runs one procedure, and disposes
 * reader, command, transaction and connection in a finally block. A SqlException is logged with
 * LogExceptionMsg and either retried or passed to ThrowLogMessage with code 24129 once the attempt
 * limit is reached. Server-database methods wait with WaitRandom between attempts, while
 * log-database methods call TestLogConnection. Comments and attachments share the lProcInstComment
 * procedures, told apart by @IsAttachment, and both are mapped from rows by column position.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using SourceCode.KO;
using SourceCode.Logging;

  internal partial class K2Sql : K2SqlShared
  {
    /// <summary>
    /// Runs [Server].[kIPCErrorRepair] inside a transaction for entry id, passing the destination
    /// server, port, connection string, procedure and the current time. It tries up to three times
    /// on SqlException.
    /// </summary>
    internal static void RepairIPCError(int id, string server, int port, string constr, string proc)
    {
      // num counts attempts. It is incremented before each try, so the first attempt runs with num
      // 1 and the limit check compares against the attempt just made.
      int num = 0;
      SqlConnection sqlConnection = null;
      SqlTransaction sqlTransaction = null;
      SqlCommand sqlCommand = null;
      // flag tells the finally block whether to commit. It is reset to true on each pass and set
      // false only when a SqlException was caught, whose handler has already rolled back.
      bool flag = true;
      while (true)
      {
        num++;
        flag = true;
        try
        {
          try
          {
            // Releases whatever a previous pass left before opening fresh objects, so each attempt
            // runs on a new connection, transaction and command. They are released in the reverse
            // of creation order: command, transaction, then connection.
            K2SqlShared.CloseConnection(sqlConnection);
            if (sqlCommand != null)
            {
              sqlCommand.Dispose();
              sqlCommand = null;
            }
            if (sqlTransaction != null)
            {
              sqlTransaction.Dispose();
              sqlTransaction = null;
            }
            if (sqlConnection != null)
            {
              sqlConnection.Dispose();
              sqlConnection = null;
            }
            sqlConnection = K2SqlShared.OpenConnection();
            sqlTransaction = K2SqlShared.BeginTransaction(sqlConnection);
            // The command is bound to both the connection and the transaction, so ExecuteNonQuery
            // runs inside the transaction. Its effect is kept only by the CommitTransaction call
            // in finally.
            sqlCommand = K2SqlShared.CreateCommand("[Server].[kIPCErrorRepair]", sqlConnection, sqlTransaction);
            sqlCommand.Parameters.AddWithValue("@ID", id);
            sqlCommand.Parameters.AddWithValue("@DstServer", server);
            sqlCommand.Parameters.AddWithValue("@DstPort", port);
            sqlCommand.Parameters.AddWithValue("@DstConStr", constr);
            sqlCommand.Parameters.AddWithValue("@DstProc", proc);
            // The timestamp is DateTime.Now, local server time, taken fresh on each attempt; the
            // comment methods further down store UTC instead.
            DateTime now = DateTime.Now;
            sqlCommand.Parameters.AddWithValue("@Date", now);
            sqlCommand.ExecuteNonQuery();
            // break leaves the loop with flag still true, and the finally block runs on the way
            // out and commits.
            break;
          }
          catch (SqlException ex)
          {
            flag = false;
            // The rollback happens before logging, and the finally block then skips the commit
            // because flag is false.
            K2SqlShared.RollbackTransaction(sqlTransaction);
            K2Server.GetLogger().LogExceptionMsg("K2Sql.RepairIPCError", 1L, new string[]
            {
              ex.Message.ToString()
            }, ex);
            // With num 1 or 2 the method waits and loops again. On the third failure (num 3) the
            // error goes to ThrowLogMessage with code 24129 and the loop is left.
            if (num >= 3)
            {
              K2Server.GetLogger().ThrowLogMessage("K2Sql.RepairIPCError", 24129L, new string[]
              {
                ex.Message.ToString()
              });
              break;
            }
            // WaitRandom receives the attempt number before the next pass: 1 after the first
            // failure and 2 after the second.
            K2SqlShared.WaitRandom(num);
          }
        }
        finally
        {
          // This block runs on every pass, after a successful break and after each caught failure,
          // so all objects are disposed before a retry creates new ones.
          if (flag)
          {
            K2SqlShared.CommitTransaction(sqlTransaction);
          }
          K2SqlShared.CloseConnection(sqlConnection);
          if (sqlCommand != null)
          {
            sqlCommand.Dispose();
            sqlCommand = null;
          }
          if (sqlTransaction != null)
          {
            sqlTransaction.Dispose();
            sqlTransaction = null;
          }
          if (sqlConnection != null)
          {
            sqlConnection.Dispose();
            sqlConnection = null;
          }
        }
      }
    }

    /// <summary>
    /// Same transaction and three-attempt retry as RepairIPCError, but it calls
    /// [Server].[kIPCReturnErrorRepair] with the source server and port for entry id, and sends no
    /// connection string or procedure.
    /// </summary>
    internal static void RepairIPCReturnError(int id, string server, int port)
    {
      int num = 0;
      SqlConnection sqlConnection = null;
      SqlTransaction sqlTransaction = null;
      SqlCommand sqlCommand = null;
      bool flag = true;
      while (true)
      {
        num++;
        flag = true;
        try
        {
          try
          {
            K2SqlShared.CloseConnection(sqlConnection);
            if (sqlCommand != null)
            {
              sqlCommand.Dispose();
              sqlCommand = null;
            }
            if (sqlTransaction != null)
            {
              sqlTransaction.Dispose();
              sqlTransaction = null;
            }
            if (sqlConnection != null)
            {
              sqlConnection.Dispose();
              sqlConnection = null;
            }
            sqlConnection = K2SqlShared.OpenConnection();
            sqlTransaction = K2SqlShared.BeginTransaction(sqlConnection);
            sqlCommand = K2SqlShared.CreateCommand("[Server].[kIPCReturnErrorRepair]", sqlConnection, sqlTransaction);
            sqlCommand.Parameters.AddWithValue("@ID", id);
            sqlCommand.Parameters.AddWithValue("@SrcServer", server);
            sqlCommand.Parameters.AddWithValue("@SrcPort", port);
            DateTime now = DateTime.Now;
            sqlCommand.Parameters.AddWithValue("@Date", now);
            sqlCommand.ExecuteNonQuery();
            break;
          }
          catch (SqlException ex)
          {
            flag = false;
            K2SqlShared.RollbackTransaction(sqlTransaction);
            K2Server.GetLogger().LogExceptionMsg("K2Sql.RepairIPCError", 1L, new string[]
            {
              ex.Message.ToString()
            }, ex);
            // Three attempts as in RepairIPCError: it waits after failures 1 and 2 and reports
            // code 24129 after failure 3.
            if (num >= 3)
            {
              K2Server.GetLogger().ThrowLogMessage("K2Sql.RepairIPCError", 24129L, new string[]
              {
                ex.Message.ToString()
              });
              break;
            }
            K2SqlShared.WaitRandom(num);
          }
        }
        finally
        {
          if (flag)
          {
            K2SqlShared.CommitTransaction(sqlTransaction);
          }
          K2SqlShared.CloseConnection(sqlConnection);
          if (sqlCommand != null)
          {
            sqlCommand.Dispose();
            sqlCommand = null;
          }
          if (sqlTransaction != null)
          {
            sqlTransaction.Dispose();
            sqlTransaction = null;
          }
          if (sqlConnection != null)
          {
            sqlConnection.Dispose();
            sqlConnection = null;
          }
        }
      }
    }

    /// <summary>
    /// Runs [Server].[kRunAsSet] to link the object ObjectUID to the credential UserUID for process
    /// proc. AddWithValue infers each parameter type from the runtime type of the boxed value, so a
    /// Guid is sent as uniqueidentifier and an int as int.
    /// </summary>
    internal static void CreateRunAsEntry(ValueType ObjectUID, ValueType UserUID, int proc)
    {
      int num = 0;
      SqlConnection sqlConnection = null;
      SqlCommand sqlCommand = null;
      while (true)
      {
        num++;
        try
        {
          try
          {
            K2SqlShared.CloseConnection(sqlConnection);
            if (sqlCommand != null)
            {
              sqlCommand.Dispose();
              sqlCommand = null;
            }
            if (sqlConnection != null)
            {
              sqlConnection.Dispose();
              sqlConnection = null;
            }
            sqlConnection = K2SqlShared.OpenConnection();
            // The two-argument CreateCommand overload binds the command to the connection only; no
            // transaction is opened, committed or rolled back by this method.
            sqlCommand = K2SqlShared.CreateCommand("[Server].[kRunAsSet]", sqlConnection);
            sqlCommand.Parameters.AddWithValue("@ObjectGuid", ObjectUID);
            sqlCommand.Parameters.AddWithValue("@CredentialID", UserUID);
            sqlCommand.Parameters.AddWithValue("@ProcID", proc);
            sqlCommand.ExecuteNonQuery();
            break;
          }
          catch (SqlException ex)
          {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.CreateRunAsEntry", 1L, new string[]
            {
              ex.Message.ToString()
            }, ex);
            // num is already 1 on the first pass, so the first SqlException reaches this branch.
            // This method therefore makes a single attempt and then reports code 24129.
            if (num >= 1)
            {
              K2Server.GetLogger().ThrowLogMessage("K2Sql.CreateRunAsEntry", 24129L, new string[]
              {
                ex.Message.ToString()
              });
              break;
            }
            K2SqlShared.WaitRandom(num);
          }
        }
        finally
        {
          // Cleanup here covers only the command and the connection, because there is no
          // transaction to end.
          K2SqlShared.CloseConnection(sqlConnection);
          if (sqlCommand != null)
          {
            sqlCommand.Dispose();
            sqlCommand = null;
          }
          if (sqlConnection != null)
          {
            sqlConnection.Dispose();
            sqlConnection = null;
          }
        }
      }
    }

    /// <summary>
    /// Runs [Server].[kRunAsDelete] for ObjectUID and process proc, with the same single attempt,
    /// no transaction and the same cleanup as CreateRunAsEntry.
    /// </summary>
    internal static void DeleteRunAsEntry(ValueType ObjectUID, int proc)
    {
      int num = 0;
      SqlConnection sqlConnection = null;
      SqlCommand sqlCommand = null;
      while (true)
      {
        num++;
        try
        {
          try
          {
            K2SqlShared.CloseConnection(sqlConnection);
            if (sqlCommand != null)
            {
              sqlCommand.Dispose();
              sqlCommand = null;
            }
            if (sqlConnection != null)
            {
              sqlConnection.Dispose();
              sqlConnection = null;
            }
            sqlConnection = K2SqlShared.OpenConnection();
            sqlCommand = K2SqlShared.CreateCommand("[Server].[kRunAsDelete]", sqlConnection);
            sqlCommand.Parameters.AddWithValue("@ObjectGuid", ObjectUID);
            sqlCommand.Parameters.AddWithValue("@ProcID", proc);
            sqlCommand.ExecuteNonQuery();
            break;
          }
          catch (SqlException ex)
          {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.DeleteRunAsEntry", 1L, new string[]
            {
              ex.Message.ToString()
            }, ex);
            if (num >= 1)
            {
              K2Server.GetLogger().ThrowLogMessage("K2Sql.DeleteRunAsEntry", 24129L, new string[]
              {
                ex.Message.ToString()
              });
              break;
            }
            K2SqlShared.WaitRandom(num);
          }
        }
        finally
        {
          K2SqlShared.CloseConnection(sqlConnection);
          if (sqlCommand != null)
          {
            sqlCommand.Dispose();
            sqlCommand = null;
          }
          if (sqlConnection != null)
          {
            sqlConnection.Dispose();
            sqlConnection = null;
          }
        }
      }
    }

    /// <summary>
    /// Reads one server setting by name through [Server].[kServerSettingGet] with ExecuteScalar.
    /// ExecuteScalar yields the first column of the first row, null when there are no rows, and
    /// DBNull.Value when that cell is NULL, so callers must handle both empty results.
    /// </summary>
    internal static object ServerSettingGet(string name)
    {
      int num = 0;
      SqlConnection sqlConnection = null;
      SqlCommand sqlCommand = null;
      while (true)
      {
        num++;
        try
        {
          try
          {
            K2SqlShared.CloseConnection(sqlConnection);
            if (sqlCommand != null)
            {
              sqlCommand.Dispose();
              sqlCommand = null;
            }
            if (sqlConnection != null)
            {
              sqlConnection.Dispose();
              sqlConnection = null;
            }
            sqlConnection = K2SqlShared.OpenConnection();
            sqlCommand = K2SqlShared.CreateCommand("[Server].[kServerSettingGet]", sqlConnection);
            sqlCommand.Parameters.AddWithValue("@Name", name);
            // Returning from inside the try still runs the finally block, so the connection and
            // command are disposed after the scalar value has been read.
            return sqlCommand.ExecuteScalar();
          }
          catch (SqlException ex)
          {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.RemoveServerUser", 1L, new string[]
            {
              ex.Message.ToString()
            }, ex);
            // Single attempt, as in the run-as methods: the first SqlException is reported with
            // code 24129.
            if (num >= 1)
            {
              K2Server.GetLogger().ThrowLogMessage("K2Sql.RemoveServerUser", 24129L, new string[]
              {
                ex.Message.ToString()
              });
              break;
            }
            K2SqlShared.WaitRandom(num);
          }
        }
        finally
        {
          K2SqlShared.CloseConnection(sqlConnection);
          if (sqlCommand != null)
          {
            sqlCommand.Dispose();
            sqlCommand = null;
          }
          if (sqlConnection != null)
          {
            sqlConnection.Dispose();
            sqlConnection = null;
          }
        }
      }
      // Reached only when the loop was left through the failure branch and ThrowLogMessage
      // returned. The caller then gets null, the same as for a setting with no row.
      return null;
    }

    /// <summary>
    /// Inserts a comment for process instance procInstId and activity destination actInstDestId
    /// through [ServerLog].[lProcInstCommentCreate] on the log database. It returns the row the
    /// procedure sends back, mapped by ReadWorkflowComment.
    /// </summary>
    internal static WorkflowComment AddComment(int procInstId, int actInstDestId, string fqn, string createdBy, DateTime createdDate, string message)
    {
      int num = 0;
      // Stays null unless the reader yields a row. It is also null if the last attempt failed and
      // ThrowLogMessage returned.
      WorkflowComment workflowComment = null;
      SqlConnection sqlConnection = null;
      SqlCommand sqlCommand = null;
      SqlDataReader sqlDataReader = null;
      while (true)
      {
        num++;
        try
        {
          try
          {
            K2SqlShared.CloseConnection(sqlConnection);
            // The reader is closed before the command and the connection because an open reader
            // keeps the connection busy.
            if (sqlDataReader != null)
            {
              sqlDataReader.Close();
              sqlDataReader.Dispose();
              sqlDataReader = null;
            }
            if (sqlCommand != null)
            {
              sqlCommand.Dispose();
              sqlCommand = null;
            }
            if (sqlConnection != null)
            {
              sqlConnection.Dispose();
              sqlConnection = null;
            }
            // Uses OpenLogConnection, not OpenConnection; each comment and attachment method below
            // works against the log database and calls TestLogConnection between retries instead
            // of WaitRandom.
            sqlConnection = K2SqlShared.OpenLogConnection();
            sqlCommand = K2SqlShared.CreateCommand("[ServerLog].[lProcInstCommentCreate]", sqlConnection);
            sqlCommand.Parameters.AddWithValue("@ProcInstID", procInstId);
            sqlCommand.Parameters.AddWithValue("@ActInstDestID", actInstDestId);
            sqlCommand.Parameters.AddWithValue("@FQN", fqn);
            sqlCommand.Parameters.AddWithValue("@CreatedBy", createdBy);
            // Dates are stored in UTC. ToUniversalTime converts Local and Unspecified values from
            // the machine's zone and leaves Utc values unchanged; for example, 10:00 local at
            // UTC+2 is sent as 08:00.
            DateTime utcDateTime = createdDate.ToUniversalTime();
            sqlCommand.Parameters.AddWithValue("@CreatedDate", utcDateTime);
            sqlCommand.Parameters.AddWithValue("@Comment", message);
            // Comments and attachments share one procedure. @IsAttachment false marks this row as
            // a plain comment whose text travels in @Comment.
            sqlCommand.Parameters.AddWithValue("@IsAttachment", false);
            sqlDataReader = sqlCommand.ExecuteReader();
            // Only the first returned row is mapped; any further rows are ignored.
            if (sqlDataReader.Read())
            {
              workflowComment = new WorkflowComment();
              K2Sql.ReadWorkflowComment(workflowComment, sqlDataReader);
            }
            break;
          }
          catch (SqlException ex)
          {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.AddComment", 1L, new string[]
            {
              ex.Message.ToString()
            }, ex);
            // Up to three attempts. After failures 1 and 2 the log connection is tested and the
            // insert is run again; after failure 3 the error is reported with code 24129.
            if (num >= 3)
            {
              K2Server.GetLogger().ThrowLogMessage("K2Sql.AddComment", 24129L, new string[]
              {
                ex.Message.ToString()
              });
              break;
            }
            // TestLogConnection runs between attempts in place of the random wait used by the
            // server-database methods.
            K2SqlShared.TestLogConnection();
          }
        }
        finally
        {
          K2SqlShared.CloseConnection(sqlConnection);
          if (sqlDataReader != null)
          {
            sqlDataReader.Close();
            sqlDataReader.Dispose();
            sqlDataReader = null;
          }
          if (sqlCommand != null)
          {
            sqlCommand.Dispose();
            sqlCommand = null;
          }
          if (sqlConnection != null)
          {
            sqlConnection.Dispose();
            sqlConnection = null;
          }
        }
      }
      return workflowComment;
    }

    internal static WorkflowAttachment AddAttachment(int procInstId, int actInstDestId, string fqn, string createdBy, DateTime createdDate, string fileName, byte[] content)
    {
      int num = 0;
      WorkflowAttachment workflowAttachment = null;
      SqlConnection sqlConnection = null;
      SqlCommand sqlCommand = null;
      SqlDataReader sqlDataReader = null;
      while (true)
      {
        num++;
        try
        {
          try
          {
            K2SqlShared.CloseConnection(sqlConnection);
            if (sqlDataReader != null)
            {
              sqlDataReader.Close();
              sqlDataReader.Dispose();
              sqlDataReader = null;
            }
            if (sqlCommand != null)
            {
              sqlCommand.Dispose();
              sqlCommand = null;
            }
            if (sqlConnection != null)
            {
              sqlConnection.Dispose();
              sqlConnection = null;
            }
            sqlConnection = K2SqlShared.OpenLogConnection();
            sqlCommand = K2SqlShared.CreateCommand("[ServerLog].[lProcInstCommentCreate]", sqlConnection);
            sqlCommand.Parameters.AddWithValue("@ProcInstID", procInstId);
            sqlCommand.Parameters.AddWithValue("@ActInstDestID", actInstDestId);
            sqlCommand.Parameters.AddWithValue("@FQN", fqn);
            sqlCommand.Parameters.AddWithValue("@CreatedBy", createdBy);
            DateTime utcDateTime = createdDate.ToUniversalTime();
            sqlCommand.Parameters.AddWithValue("@CreatedDate", utcDateTime);
            sqlCommand.Parameters.AddWithValue("@Comment", fileName);
            sqlCommand.Parameters.AddWithValue("@IsAttachment", true);
            // When content is null, the @Content parameter is left off the command entirely rather
            // than sent as a NULL value.
            if (content != null)
            {
              sqlCommand.Parameters.AddWithValue("@Content", content);
            }
            sqlDataReader = sqlCommand.ExecuteReader();
            if (sqlDataReader.Read())
            {
              workflowAttachment = new WorkflowAttachment();
              // With includeFile false, _file is left unset and the attachment is marked as not
              // loaded, even though content was just sent.
              K2Sql.ReadWorkflowAttachment(workflowAttachment, sqlDataReader, false);
            }
            break;
          }
          catch (SqlException ex)
          {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.AddComment", 1L, new string[]
            {
              ex.Message.ToString()
            }, ex);
            if (num >= 3)
            {
              K2Server.GetLogger().ThrowLogMessage("K2Sql.AddComment", 24129L, new string[]
              {
                ex.Message.ToString()
              });
              break;
            }
            K2SqlShared.TestLogConnection();
          }
        }
        finally
        {
          K2SqlShared.CloseConnection(sqlConnection);
          if (sqlDataReader != null)
          {
            sqlDataReader.Close();
            sqlDataReader.Dispose();
            sqlDataReader = null;
          }
          if (sqlCommand != null)
          {
            sqlCommand.Dispose();
            sqlCommand = null;
          }
          if (sqlConnection != null)
          {
            sqlConnection.Dispose();
            sqlConnection = null;
          }
        }
      }
      return workflowAttachment;
    }

    internal static WorkflowComments GetComments(int procInstId, int actInstDestId)
    {
      int num = 0;
      WorkflowComments workflowComments = new WorkflowComments();
      SqlConnection sqlConnection = null;
      SqlCommand sqlCommand = null;
      SqlDataReader sqlDataReader = null;
      while (true)
      {
        num++;
        try
        {
          try
          {
            K2SqlShared.CloseConnection(sqlConnection);
            if (sqlDataReader != null)
            {
              sqlDataReader.Close();
              sqlDataReader.Dispose();
              sqlDataReader = null;
            }
            if (sqlCommand != null)
            {
              sqlCommand.Dispose();
              sqlCommand = null;
            }
            if (sqlConnection != null)
            {
              sqlConnection.Dispose();
              sqlConnection = null;
            }
            sqlConnection = K2SqlShared.OpenLogConnection();
            sqlCommand = K2SqlShared.CreateCommand("[ServerLog].[lProcInstCommentList]", sqlConnection);
            sqlCommand.Parameters.AddWithValue("@ProcInstID", procInstId);
            // An actInstDestId of 0 or below leaves @ActInstDestID off the command, so the
            // procedure is called without it. A value of 1 or above is passed on.
            if (actInstDestId >= 1)
            {
              sqlCommand.Parameters.AddWithValue("@ActInstDestID", actInstDestId);
            }
            sqlCommand.Parameters.AddWithValue("@IsAttachment", false);
            sqlDataReader = sqlCommand.ExecuteReader();
            // Clearing on each pass matters on retries: if an earlier pass failed partway through
            // reading, the rows it had already added would otherwise appear twice.
            workflowComments.Clear();
            while (sqlDataReader.Read())
            {
              WorkflowComment workflowComment = new WorkflowComment();
              K2Sql.ReadWorkflowComment(workflowComment, sqlDataReader);
              workflowComments.Add(workflowComment);
            }
            break;
          }
          catch (SqlException ex)
          {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.GetComments", 1L, new string[]
            {
              ex.Message.ToString()
            }, ex);
            if (num >= 3)
            {
              K2Server.GetLogger().ThrowLogMessage("K2Sql.GetComments", 24129L, new string[]
              {
                ex.Message.ToString()
              });
              break;
            }
            K2SqlShared.TestLogConnection();
          }
        }
        finally
        {
          K2SqlShared.CloseConnection(sqlConnection);
          if (sqlDataReader != null)
          {
            sqlDataReader.Close();
            sqlDataReader.Dispose();
            sqlDataReader = null;
          }
          if (sqlCommand != null)
          {
            sqlCommand.Dispose();
            sqlCommand = null;
          }
          if (sqlConnection != null)
          {
            sqlConnection.Dispose();
            sqlConnection = null;
          }
        }
      }
      return workflowComments;
    }

    internal static WorkflowAttachments GetAttachments(int procInstId, int actInstDestId, bool includeFile)
    {
      int num = 0;
      WorkflowAttachments workflowAttachments = new WorkflowAttachments();
      SqlConnection sqlConnection = null;
      SqlCommand sqlCommand = null;
      SqlDataReader sqlDataReader = null;
      while (true)
      {
        num++;
        try
        {
          try
          {
            K2SqlShared.CloseConnection(sqlConnection);
            if (sqlDataReader != null)
            {
              sqlDataReader.Close();
              sqlDataReader.Dispose();
              sqlDataReader = null;
            }
            if (sqlCommand != null)
            {
              sqlCommand.Dispose();
              sqlCommand = null;
            }
            if (sqlConnection != null)
            {
              sqlConnection.Dispose();
              sqlConnection = null;
            }
            sqlConnection = K2SqlShared.OpenLogConnection();
            sqlCommand = K2SqlShared.CreateCommand("[ServerLog].[lProcInstCommentList]", sqlConnection);
            sqlCommand.Parameters.AddWithValue("@ProcInstID", procInstId);
            // Same rule as GetComments: values below 1 omit the activity destination parameter.
            if (actInstDestId >= 1)
            {
              sqlCommand.Parameters.AddWithValue("@ActInstDestID", actInstDestId);
            }
            sqlCommand.Parameters.AddWithValue("@IsAttachment", true);
            sqlCommand.Parameters.AddWithValue("@includeFile", includeFile);
            sqlDataReader = sqlCommand.ExecuteReader();
            // Cleared on each pass for the same retry reason as in GetComments.
            workflowAttachments.Clear();
            while (sqlDataReader.Read())
            {
              WorkflowAttachment workflowAttachment = new WorkflowAttachment();
              K2Sql.ReadWorkflowAttachment(workflowAttachment, sqlDataReader, includeFile);
              workflowAttachments.Add(workflowAttachment);
            }
            break;
          }
          catch (SqlException ex)
          {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.GetAttachments", 1L, new string[]
            {
              ex.Message.ToString()
            }, ex);
            if (num >= 3)
            {
              K2Server.GetLogger().ThrowLogMessage("K2Sql.GetAttachments", 24129L, new string[]
              {
                ex.Message.ToString()
              });
              break;
            }
            K2SqlShared.TestLogConnection();
          }
        }
        finally
        {
          K2SqlShared.CloseConnection(sqlConnection);
          if (sqlDataReader != null)
          {
            sqlDataReader.Close();
            sqlDataReader.Dispose();
            sqlDataReader = null;
          }
          if (sqlCommand != null)
          {
            sqlCommand.Dispose();
            sqlCommand = null;
          }
          if (sqlConnection != null)
          {
            sqlConnection.Dispose();
            sqlConnection = null;
          }
        }
      }
      return workflowAttachments;
    }

    /// <summary>
    /// Fetches one attachment by id through [ServerLog].[lProcInstCommentGet], with or without its
    /// file bytes. It returns null when no row comes back.
    /// </summary>
    internal static WorkflowAttachment GetAttachment(int id, bool includeFile)
    {
      int num = 0;
      WorkflowAttachment workflowAttachment = null;
      SqlConnection sqlConnection = null;
      SqlCommand sqlCommand = null;
      SqlDataReader sqlDataReader = null;
      while (true)
      {
        num++;
        try
        {
          try
          {
            K2SqlShared.CloseConnection(sqlConnection);
            if (sqlDataReader != null)
            {
              sqlDataReader.Close();
              sqlDataReader.Dispose();
              sqlDataReader = null;
            }
            if (sqlCommand != null)
            {
              sqlCommand.Dispose();
              sqlCommand = null;
            }
            if (sqlConnection != null)
            {
              sqlConnection.Dispose();
              sqlConnection = null;
            }
            sqlConnection = K2SqlShared.OpenLogConnection();
            sqlCommand = K2SqlShared.CreateCommand("[ServerLog].[lProcInstCommentGet]", sqlConnection);
            sqlCommand.Parameters.AddWithValue("@ID", id);
            sqlCommand.Parameters.AddWithValue("@IsAttachment", true);
            sqlCommand.Parameters.AddWithValue("@includeFile", includeFile);
            sqlDataReader = sqlCommand.ExecuteReader();
            // This is a while loop rather than a single read, so if several rows are returned,
            // each one replaces the previous object and the last row wins.
            while (sqlDataReader.Read())
            {
              workflowAttachment = new WorkflowAttachment();
              K2Sql.ReadWorkflowAttachment(workflowAttachment, sqlDataReader, includeFile);
            }
            break;
          }
          catch (SqlException ex)
          {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.GetAttachment", 1L, new string[]
            {
              ex.Message.ToString()
            }, ex);
            if (num >= 3)
            {
              K2Server.GetLogger().ThrowLogMessage("K2Sql.GetAttachment", 24129L, new string[]
              {
                ex.Message.ToString()
              });
              break;
            }
            K2SqlShared.TestLogConnection();
          }
        }
        finally
        {
          K2SqlShared.CloseConnection(sqlConnection);
          if (sqlDataReader != null)
          {
            sqlDataReader.Close();
            sqlDataReader.Dispose();
            sqlDataReader = null;
          }
          if (sqlCommand != null)
          {
            sqlCommand.Dispose();
            sqlCommand = null;
          }
          if (sqlConnection != null)
          {
            sqlConnection.Dispose();
            sqlConnection = null;
          }
        }
      }
      return workflowAttachment;
    }

    /// <summary>
    /// Maps the current reader row onto comment by fixed column position: 0 id, 1 FQN, 2 creator, 3
    /// creation date, 4 process instance, 5 activity destination, 6 text. The procedures feeding it
    /// must keep this column order, and a NULL in any of these columns makes its typed getter
    /// throw.
    /// </summary>
    internal static void ReadWorkflowComment(WorkflowComment comment, SqlDataReader dr)
    {
      comment.Id = dr.GetInt32(0);
      comment.FQN = dr.GetString(1);
      comment.CreatedBy = dr.GetString(2);
      // The date read back carries no kind. SpecifyKind tags it as UTC without shifting the value,
      // which matches the ToUniversalTime conversion done on insert.
      DateTime dateTime = DateTime.SpecifyKind(dr.GetDateTime(3), DateTimeKind.Utc);
      comment.CreatedDate = dateTime;
      comment.ProcInstId = dr.GetInt32(4);
      comment.ActInstDestId = dr.GetInt32(5);
      comment.Message = dr.GetString(6);
    }

    /// <summary>
    /// Maps a reader row onto attachment using the same columns 0 to 5 as ReadWorkflowComment, with
    /// column 6 as the file name, 7 as the size and 8 as the file bytes.
    /// </summary>
    internal static void ReadWorkflowAttachment(WorkflowAttachment attachment, SqlDataReader dr, bool includeFile)
    {
      attachment.Id = dr.GetInt32(0);
      attachment.FQN = dr.GetString(1);
      attachment.CreatedBy = dr.GetString(2);
      DateTime dateTime = DateTime.SpecifyKind(dr.GetDateTime(3), DateTimeKind.Utc);
      attachment.CreatedDate = dateTime;
      attachment.ProcInstId = dr.GetInt32(4);
      attachment.ActInstDestId = dr.GetInt32(5);
      attachment.FileName = dr.GetString(6);
      // Column 7 is read as a 64-bit value and narrowed to int. In the default unchecked context,
      // a size above 2,147,483,647 would wrap instead of throwing.
      attachment.FileSize = (int)dr.GetInt64(7);
      // Bytes are read only when the caller asked for the file and column 8 is not NULL; otherwise
      // _file is left as it was.
      if (includeFile && !dr.IsDBNull(8))
      {
        attachment._file = new MemoryStream(K2SqlShared.GetImage(dr, 8));
      }
      // _loaded records whether file content was requested, not whether any arrived: it is true
      // even when column 8 was NULL and _file was not set.
      attachment._loaded = includeFile;
    }
  }
