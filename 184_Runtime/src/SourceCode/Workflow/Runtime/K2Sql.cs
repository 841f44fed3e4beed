/*
 * Runs the server's logging stored procedures against SQL Server. Each static method wraps one
 * call in the same loop: clear leftovers, open a connection through the K2SqlShared helpers, run
 * the procedure and break out on success. A SqlException is logged and the attempt is repeated
 * after WaitRandom (TestLogConnection in Log) until three attempts have failed, when
 * ThrowLogMessage is called with message 24129. Every attempt's finally block closes and disposes
 * what it opened, committing first in the two methods that use a transaction when no SqlException
 * was caught. Log replays a batch of commands taken from an archive in one transaction and then
 * calls RemoveLog for its queue entry.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Security;

using SourceCode.Logging;
 
namespace SourceCode.Workflow.Runtime
{
  internal class K2Sql : K2SqlShared
  {
    /// <summary>
    /// Calls kLogServerInit for serverID inside a transaction; the commit is not issued here but in
    /// the finally block, after the successful break.
    /// </summary>
    public static void LogServerInit(int serverID)
    {
      SqlConnection connection = null;
      SqlTransaction transaction = null;
      SqlCommand command = null;
      int retryCount = 0;
      string[] tagGroups;
      string[] extraParams_Message;
      bool doCommit = true;
      int MaxAttempts = 3;
            
      // base for logging
      string scope = "K2Sql.LogServerInit";

      do
      {
        retryCount = retryCount + 1;
        // Reset at the start of each attempt so that a rollback in an earlier attempt does not
        // stop a later successful attempt from committing.
        doCommit = true;

        try
        {
          try
          {

            // Cleanup of objects from an earlier attempt; the finally block of each attempt
            // already disposes them and sets them to null before the loop comes back here.
            CloseConnection(connection);
            
            if (command != null)
            {
              command.Dispose();
              command = null;
            }

            if (transaction != null)
            {
              transaction.Dispose();
              transaction = null;
            }

            if (connection != null)
            {
              connection.Dispose();
              connection = null;
            }

            connection = OpenConnection();           
            transaction = BeginTransaction(connection);
            // The command is created with the transaction so the procedure runs inside it and is
            // undone by RollbackTransaction on failure.
            command = CreateCommand("[Server].[kLogServerInit]", connection, transaction);

            command.Parameters.AddWithValue("@ServerID", serverID);
            
            command.ExecuteNonQuery();
            // Leaving the loop still runs the finally block, which commits because doCommit is
            // still true on this path.
            break;
          }
          catch (SqlException sqlException)
          {
            doCommit = false;
            // doCommit is cleared before the rollback so the finally block does not also try to
            // commit the same transaction.
            RollbackTransaction(transaction);
            //log the exception
            extraParams_Message = new string[] { sqlException.Message.ToString() };
            K2LogServer.GetLogger().LogExceptionMsg(scope, 1, extraParams_Message, sqlException);
            // Worked trace: failures with retryCount 1 and 2 go to WaitRandom(1) and
            // WaitRandom(2), and the third failure reaches this branch, so the procedure is run at
            // most three times.
            if (retryCount >= MaxAttempts)
            {
              tagGroups = new string[] { sqlException.Message.ToString() };
              //Log as ERROR and throw exception
              K2LogServer.GetLogger().ThrowLogMessage(scope, 24129, tagGroups);
              // If ThrowLogMessage returns instead of throwing, this break ends the loop with
              // nothing committed.
              break;
            }
            else
              WaitRandom(retryCount);
          }
        }
        finally
        {
          if (doCommit)
            CommitTransaction(transaction);

          CloseConnection(connection);
          
          if (command != null)
          {
            command.Dispose();
            command = null;
          }

          if (transaction != null)
          {
            transaction.Dispose();
            transaction = null;
          }

          if (connection != null)
          {
            connection.Dispose();
            connection = null;
          }        
        }
      }
      while (true);
    }

    /// <summary>
    /// Returns the Int32 in the first column of each row that kLogProcInsts yields for this server,
    /// batch and count. No transaction is opened, so a failed attempt has nothing to roll back.
    /// </summary>
    public static List<Int32> GetLogProcInsts(int serverid, int batchid, int count)
    {
      List<Int32> list = new List<int>();
      int retryCount = 0;
      string[] tagGroups;
      string[] extraParams_Message;
      int MaxAttempts = 3;
      // base for logging
      string scope = "K2Sql.GetProcInsts";

      SqlConnection connection = null;
      SqlCommand command = null;
      SqlDataReader reader = null;

      do
      {
        retryCount = retryCount + 1;

        try
        {
          try
          {
            CloseConnection(connection);

            if (reader != null)
            {
              reader.Close();
              reader.Dispose();
              reader = null;
            }                 

            if (command != null)
            {
              command.Dispose();
              command = null;
            }

            if (connection != null)
            {
              connection.Dispose();
              connection = null;
            }

            connection = OpenConnection();

            command = CreateCommand("[Server].[kLogProcInsts]", connection);

            command.Parameters.AddWithValue("@ServerID", serverid);
            command.Parameters.AddWithValue("@BatchID", batchid);
            command.Parameters.AddWithValue("@Count", count);

            // The reader is kept in the outer variable so the finally block can close and dispose
            // it whether or not the read loop finished.
            reader = command.ExecuteReader();

            // IDs added before a failed read are cleared so that a retry starts from an empty list.
            list.Clear();
            while (reader.Read())
              list.Add(reader.GetInt32(0));

            break;
          }
          catch (SqlException sqlException)
          {
            //log the exception
            extraParams_Message = new string[] { sqlException.Message.ToString() };
            K2LogServer.GetLogger().LogExceptionMsg(scope, 1, extraParams_Message, sqlException);
            if (retryCount >= MaxAttempts)
            {
              tagGroups = new string[] { sqlException.Message.ToString() };
              //Log as ERROR and throw exception
              K2LogServer.GetLogger().ThrowLogMessage(scope, 24129, tagGroups);
              // If ThrowLogMessage returns, the method goes on to return whatever the list holds
              // at that point.
              break;
            }
            else
              WaitRandom(retryCount);
          }
        }
        finally
        {
          CloseConnection(connection);

          if (reader != null)
          {
            reader.Close();
            reader.Dispose();
            reader = null;
          }        

          if (command != null)
          {
            command.Dispose();
            command = null;
          }

          if (connection != null)
          {
            connection.Dispose();
            connection = null;
          }
        }
      }
      while (true);

      return list;
    }

    /// <summary>
    /// Builds one LogItem per row of kLogProcInst for process instance pid: column 0 becomes m_ID
    /// and the value GetImage reads from column 1 is passed to a new ArchiveX.
    /// </summary>
    public static List<LogItem> GetProcInst(int pid, int count)
    {
      List<LogItem> items = new List<LogItem>();
      int retryCount = 0;
      string[] tagGroups;
      string[] extraParams_Message;
      int MaxAttempts = 3;
      // base for logging
      string scope = "K2Sql.GetProcInst";

      SqlConnection connection = null;
      SqlCommand command = null;
      SqlDataReader reader = null;

      do
      {
        retryCount = retryCount + 1;

        try
        {
          try
          {               
            CloseConnection(connection);
            
            if (reader != null)
            {
              reader.Close();
              reader.Dispose();
              reader = null;
            }          

            if (command != null)
            {
              command.Dispose();
              command = null;
            }

            if (connection != null)
            {
              connection.Dispose();
              connection = null;
            }

            connection = OpenConnection();

            command = CreateCommand("[Server].[kLogProcInst]", connection);

            command.Parameters.AddWithValue("@ProcInstID", pid);
            command.Parameters.AddWithValue("@Count", count);

            // SequentialAccess requires the columns of a row to be read in ascending order, so
            // m_ID (column 0) must be read before GetImage reads column 1; swapping the two
            // assignments would make the read fail.
            reader = command.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);

            // Items added before a failed read are cleared so that a retry starts from an empty
            // list.
            items.Clear();
            while (reader.Read())
            {
              LogItem item = new LogItem();
              item.m_ID = reader.GetInt32(0);
              item.m_Ar = new ArchiveX(GetImage(reader, 1));

              items.Add(item);
            }

            break;
          }
          catch (SqlException sqlException)
          {
            //log the exception
            extraParams_Message = new string[] { sqlException.Message.ToString() };
            K2LogServer.GetLogger().LogExceptionMsg(scope, 1, extraParams_Message, sqlException);
            if (retryCount >= MaxAttempts)
            {
              tagGroups = new string[] { sqlException.Message.ToString() };
              //Log as ERROR and throw exception
              K2LogServer.GetLogger().ThrowLogMessage(scope, 24129, tagGroups);
              break;
            }
            else
              WaitRandom(retryCount);
          }
        }
        finally
        {
          CloseConnection(connection);

          if (reader != null)
          {
            reader.Close();
            reader.Dispose();
            reader = null;
          }       

          if (command != null)
          {
            command.Dispose();
            command = null;
          }

          if (connection != null)
          {
            connection.Dispose();
            connection = null;
          }
        }
      }
      while (true);

      return items;
    }

    /// <summary>
    /// Runs kLogProcInstRemove for one process instance ID with no transaction, using the same
    /// three-attempt retry as the other methods.
    /// </summary>
    public static void RemoveProcInst(int pid)
    {
      SqlConnection connection = null;
      SqlCommand command = null;
      int retryCount = 0;
      string[] tagGroups;
      string[] extraParams_Message;
      int MaxAttempts = 3;
      // base for logging
      string scope = "K2Sql.RemoveProcInst";

      do
      {
        retryCount = retryCount + 1;

        try
        {
          try
          {
            CloseConnection(connection);
            
            if (command != null)
            {
              command.Dispose();
              command = null;
            }

            if (connection != null)
            {
              connection.Dispose();
              connection = null;
            }

            connection = OpenConnection();
            command = CreateCommand("[Server].[kLogProcInstRemove]", connection);

            command.Parameters.AddWithValue("@ProcInstID", pid);

            command.ExecuteNonQuery();

            break;
          }
          catch (SqlException sqlException)
          {
            //log the exception
            extraParams_Message = new string[] { sqlException.Message.ToString() };
            K2LogServer.GetLogger().LogExceptionMsg(scope, 1, extraParams_Message, sqlException);
            if (retryCount >= MaxAttempts)
            {
              tagGroups = new string[] { sqlException.Message.ToString() };
              //Log as ERROR and throw exception
              K2LogServer.GetLogger().ThrowLogMessage(scope, 24129, tagGroups);
              break;
            }
            else
              WaitRandom(retryCount);
          }
        }
        finally
        {
          CloseConnection(connection);

          if (command != null)
          {
            command.Dispose();
            command = null;
          }

          if (connection != null)
          {
            connection.Dispose();
            connection = null;
          }
        }
      }
      while (true);
    }

    /// <summary>
    /// Runs kLogRemove for one queued log entry; Log calls it once its batch loop has ended.
    /// Messages from here are logged under the scope K2Sql.RemoveServerLog.
    /// </summary>
    public static void RemoveLog(int id)
    {
      SqlConnection connection = null;
      SqlCommand command = null;
      int retryCount = 0;
      string[] tagGroups;
      string[] extraParams_Message;
      int MaxAttempts = 3;
      // base for logging
      string scope = "K2Sql.RemoveServerLog";

      do
      {
        retryCount = retryCount + 1;

        try
        {
          try
          {
            CloseConnection(connection);
            
            if (command != null)
            {
              command.Dispose();
              command = null;
            }

            if (connection != null)
            {
              connection.Dispose();
              connection = null;
            }

            connection = OpenConnection();

            command = CreateCommand("[Server].[kLogRemove]", connection);

            command.Parameters.AddWithValue("@ID", id);

            command.ExecuteNonQuery();

            break;
          }
          catch (SqlException sqlException)
          {
            //log the exception
            extraParams_Message = new string[] { sqlException.Message.ToString() };
            K2LogServer.GetLogger().LogExceptionMsg(scope, 1, extraParams_Message, sqlException);
            if (retryCount >= MaxAttempts)
            {
              tagGroups = new string[] { sqlException.Message.ToString() };
              //Log as ERROR and throw exception
              K2LogServer.GetLogger().ThrowLogMessage(scope, 24129, tagGroups);
              break;
            }
            else
              WaitRandom(retryCount);
          }
        }
        finally
        {
          CloseConnection(connection);

          if (command != null)
          {
            command.Dispose();
            command = null;
          }

          if (connection != null)
          {
            connection.Dispose();
            connection = null;
          }
        }
      }
      while (true);
    }

    /// <summary>
    /// Runs, in one transaction on the connection from OpenLogConnection, the commands that
    /// ExtractLogCommands builds from ar for process instance pid, then removes queue entry id.
    /// </summary>
    public static void Log(int id, int pid, ArchiveX ar)
    {
      // Reset and GetVersion are called on ar before it is handed to ExtractLogCommands; the value
      // GetVersion returns is not kept.
      ar.Reset();
      ar.GetVersion();
      SqlConnection connection = null;
      SqlTransaction transaction = null;
      SqlCommand command = null;
      Exception firstException = null;
      List<LogAction> list = ExtractLogCommands(pid, ar);
      // With id 0, a null list or an empty list, no command runs and RemoveLog is not called.
      if(id != 0 && list != null && list.Count > 0)
      {
        int retryCount = 0;
        string[] tagGroups;
        string[] extraParams_Message;
        bool doCommit = true;
        int MaxAttempts = 3;
        // base for logging
        string scope = "K2Sql.Log";
        do
        {
          retryCount = retryCount + 1;
          doCommit = true;
          try
          {
            try
            {
              CloseConnection(connection);

              if (command != null)
              {
                command.Dispose();
                command = null;
              }
              if (transaction != null)
              {
                transaction.Dispose();
                transaction = null;
              }

              if (connection != null)
              {
                connection.Dispose();
                connection = null;
              }
              connection = OpenLogConnection();
              transaction = BeginTransaction(connection);           
              // Cleared for each attempt so that a failure recorded in an earlier attempt does not
              // block the commands of the next one.
              firstException = null;

              foreach (LogAction item in list)
              {
                command = item.Command;

                // Entries without a command are skipped and do not count as failures.
                if (command == null)
                  continue;

                // Once a command has failed, each remaining command is only disposed, never
                // executed, so no statement runs in the transaction after the first failure.
                if (firstException != null)
                {
                  command.Dispose();
                  continue;
                }

                try
                {                              
                    // Every command is bound to this attempt's connection and transaction, so the
                    // whole batch commits or rolls back as one unit.
                    command.Connection = connection;
                    command.Transaction = transaction;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                  // The exception is held rather than thrown so that the loop still reaches and
                  // disposes every remaining command.
                  firstException = ex;
                }
                finally
                {
                  if (command != null)
                    command.Dispose();                  
                }
              }

              // Rethrown here so that a SqlException reaches the rollback and retry handler below.
              // Any other exception type is rolled back by the handler after it and propagates
              // without a retry.
              if (firstException != null)
                throw firstException;

              break;
            }
            catch (SqlException sqlException)
            {
              doCommit = false;
              RollbackTransaction(transaction);
              //log the exception
              extraParams_Message = new string[] { sqlException.Message.ToString() };
              K2LogServer.GetLogger().LogExceptionMsg(scope, 1, extraParams_Message, sqlException);
              if (retryCount >= MaxAttempts)
              {
                tagGroups = new string[] { sqlException.Message.ToString() };
                //Log as ERROR and throw exception
                K2LogServer.GetLogger().ThrowLogMessage(scope, 24129, tagGroups);
                break;
              }
              else
                TestLogConnection();
            }
            catch
            {
              // Any exception other than SqlException rolls the transaction back and is rethrown
              // with no retry; doCommit is false, so the finally block skips the commit and
              // RemoveLog is never reached.
              doCommit = false;
              RollbackTransaction(transaction);
              throw;
            }
          }
          finally
          {            
            // Commits only when this attempt ended without a caught exception, which in practice
            // is the successful break.
            if (doCommit)
              CommitTransaction(transaction);
            
            CloseConnection(connection);

            if (command != null)
            {
              command.Dispose();
              command = null;
            }

            if (transaction != null)
            {
              transaction.Dispose();
              transaction = null;
            }

            if (connection != null)
            {
              connection.Dispose();
              connection = null;
            }
          }
        }
        while (true);

        // Remove the log from the queue - now everything here seemed to be happening successfully
        RemoveLog(id);
      }
    }
  }
}
