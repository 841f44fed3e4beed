/*
 * Reads and updates workflow data in SQL Server through stored procedures in the [Server] schema.
 * The data covers action rights on a process instance, worklist header details and their event
 * actions, allocated users, process-admin checks and procedure ids, plus a pass that adds a
 * default domain to user names that have none. Most methods open their own connection on each
 * attempt, catch SqlException, log it, wait through WaitRandom and retry up to a fixed count
 * before handing the message to ThrowLogMessage. The GetWorklistHeaderDetails overloads instead
 * all lead to one method that works on a caller's connection and transaction and passes its
 * command back through a ref parameter. CheckMultiDomain drives the MD* methods, each of which
 * rewrites one row on a separate connection.
 */
using SourceCode.KO;
using SourceCode.KO.Eventing;
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;

#nullable disable
internal partial class K2Sql : K2SqlShared
{
  /// <summary>
  /// The U1 marshalling passes the bool to native callers as a single byte. The result combines two
  /// result sets. The first row of the first set grants when its column 1 is true. Then each row of
  /// the second set grants on column 1, but a true column 2 forces false and stops the scan. For
  /// example, rows (true, false) then (false, true) give false, even if the first set granted.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool HasActionRights(
    int piid,
    int aidid,
    string ActionName,
    string Actioner,
    string Groups,
    string Sharer)
  {
    // Stays false when no row grants. It is also what gets returned if every attempt fails and
    // ThrowLogMessage returns.
    bool hasRights = false;
    int attempt = 0;
    const int maxAttempts = 3;
    const string source = "K2Sql.HasActionRights";
    SqlConnection cn = null;
    SqlCommand cd = null;
    SqlDataReader reader = null;
    // Each pass opens a fresh connection and command. Only a SqlException leads to another pass;
    // any other exception leaves the method after the finally block has run.
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        cd = K2SqlShared.CreateCommand("[Server].[kActionActInstRightsGet]", cn);
        cd.Parameters.AddWithValue("@ProcInstID", (object) piid);
        cd.Parameters.AddWithValue("@ActInstDestID", (object) aidid);
        // A null or empty action name is sent as "%" rather than as null or empty.
        cd.Parameters.AddWithValue("@ActionName", !string.IsNullOrEmpty(ActionName) ? (object) ActionName : (object) "%");
        cd.Parameters.AddWithValue("@ActionerName", (object) Actioner);
        cd.Parameters.AddWithValue("@GroupNames", (object) Groups);
        // A null sharer is sent as an empty string, while Actioner and Groups are passed exactly
        // as given.
        cd.Parameters.AddWithValue("@SharerName", Sharer != null ? (object) Sharer : (object) string.Empty);
        reader = cd.ExecuteReader();
        if (reader.Read())
        {
          // Only column 1 of the first row is used; column 0 and any further rows of this set are
          // not read.
          if (reader.GetBoolean(1))
            hasRights = true;
        }
        // Moves to the second result set whatever the first one held, so the per-row rules are
        // applied even when the first set was empty.
        reader.NextResult();
        while (reader.Read())
        {
          bool granted = reader.GetBoolean(1);
          // A deny column overrides any grant seen before it, and the break stops later rows from
          // granting again.
          if (reader.GetBoolean(2))
          {
            hasRights = false;
            break;
          }
          if (granted)
            hasRights = true;
        }
        break;
      }
      catch (SqlException ex)
      {
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        // After the third failure the message goes to ThrowLogMessage. The break keeps the loop
        // from starting a fourth pass if that call returns.
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        // Waits by an amount tied to the attempt number before the next pass reopens everything.
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        // Runs after success, after a caught error before the retry, and when an uncaught
        // exception leaves the method.
        K2SqlShared.CloseConnection(cn);
        if (reader != null)
        {
          reader.Close();
          ((IDisposable) reader).Dispose();
          // Setting each object to null matters on retry. If OpenConnection or CreateCommand
          // throws in the next pass, this block would otherwise dispose objects from the earlier
          // pass a second time.
          reader = null;
        }
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
    return hasRights;
  }

  /// <summary>
  /// Works on the caller's connection and optional transaction and does no retry, so any exception
  /// reaches the caller. A command already in cd is disposed and replaced, and the new command is
  /// left in cd for the caller to reuse or dispose. Returns null when the procedure yields no
  /// header row.
  /// </summary>
  internal static WorklistItemContext GetWorklistHeaderDetails(
    SqlConnection cn,
    SqlTransaction st,
    int ProcInstID,
    int ActInstDestID,
    SourceCode.KO.Destinations dests,
    ref SqlCommand cd)
  {
    // Releases the caller's previous command before cd is overwritten, so it is not left
    // undisposed.
    if (cd != null)
    {
      ((IDisposable) cd).Dispose();
      cd = null;
    }
    WorklistItemContext worklistHeaderDetails = null;
    SqlDataReader reader = null;
    try
    {
      cd = K2SqlShared.CreateCommand("[Server].[kGetWorklistHeaderDetails]", cn, st);
      cd.Parameters.AddWithValue("@ProcInstID", (object) ProcInstID);
      cd.Parameters.AddWithValue("@ActInstDestID", (object) ActInstDestID);
      reader = cd.ExecuteReader();
      if (reader.Read())
      {
        worklistHeaderDetails = new WorklistItemContext();
        // The destinations are stored as passed in; they are not read from the database.
        worklistHeaderDetails.m_dests = dests;
        worklistHeaderDetails.m_serialnumber = reader.GetString(0);
        worklistHeaderDetails.m_procinstid = reader.GetInt32(1);
        worklistHeaderDetails.m_processname = reader.GetString(2);
        worklistHeaderDetails.m_processfolder = reader.GetString(3);
        worklistHeaderDetails.m_processfullname = reader.GetString(4);
        worklistHeaderDetails.m_actinstid = reader.GetInt32(5);
        worklistHeaderDetails.m_actname = reader.GetString(6);
        worklistHeaderDetails.m_eventinstid = reader.GetInt32(7);
        worklistHeaderDetails.m_eventname = reader.GetString(8);
        worklistHeaderDetails.m_platform = reader.GetString(9);
        worklistHeaderDetails.m_data = reader.GetString(10);
        worklistHeaderDetails.m_folio = reader.GetString(11);
        // Columns are read by fixed position, and 12 and 14 to 16 are skipped. The order must
        // match the procedure's select list.
        worklistHeaderDetails.m_procid = reader.GetInt32(13);
        worklistHeaderDetails.m_instructionField = reader.GetString(17);
        // Event actions come from an optional second result set. Without one, EventActions stays
        // as the constructor leaves it.
        if (reader.NextResult())
        {
          while (reader.Read())
          {
            EventAction eventAction = new EventAction();
            eventAction.m_Name = reader.GetString(0);
            eventAction.m_MetaData = reader.GetString(1);
            eventAction.m_Batchable = reader.GetBoolean(2);
            worklistHeaderDetails.EventActions.Add(eventAction);
          }
        }
      }
    }
    finally
    {
      // Only the reader is released here; cd stays with the caller, who owns it through the ref
      // parameter.
      if (reader != null)
      {
        reader.Close();
        ((IDisposable) reader).Dispose();
      }
    }
    return worklistHeaderDetails;
  }

  /// <summary>
  /// Wraps the single destination in a one-element Destinations collection and delegates, keeping
  /// the caller's connection, transaction and command handling.
  /// </summary>
  internal static WorklistItemContext GetWorklistHeaderDetails(
    SqlConnection cn,
    SqlTransaction st,
    int ProcInstID,
    int ActInstDestID,
    Destination dest,
    ref SqlCommand cd)
  {
    SourceCode.KO.Destinations dests = new SourceCode.KO.Destinations();
    dests.Add(dest);
    return K2Sql.GetWorklistHeaderDetails(cn, st, ProcInstID, ActInstDestID, dests, ref cd);
  }

  /// <summary>
  /// Reads the header on a connection of its own, outside any transaction.
  /// </summary>
  internal static WorklistItemContext GetWorklistHeaderDetails(
    int ProcInstID,
    int ActInstDestID,
    SourceCode.KO.Destinations dests)
  {
    SqlConnection cn = null;
    // cd starts null so the delegate has nothing to dispose. It then receives the command the
    // delegate creates, so this method can dispose it.
    SqlCommand cd = null;
    try
    {
      cn = K2SqlShared.OpenConnection();
      return K2Sql.GetWorklistHeaderDetails(cn, null, ProcInstID, ActInstDestID, dests, ref cd);
    }
    finally
    {
      if (cd != null)
        ((IDisposable) cd).Dispose();
      // The command is disposed before the connection is closed and disposed. This happens whether
      // the read returns a context, returns null or throws.
      K2SqlShared.CloseConnection(cn);
      if (cn != null)
        ((IDisposable) cn).Dispose();
    }
  }

  /// <summary>
  /// Single-destination form of the own-connection overload, built the same way as the
  /// transaction-aware one.
  /// </summary>
  internal static WorklistItemContext GetWorklistHeaderDetails(
    int ProcInstID,
    int ActInstDestID,
    Destination dest)
  {
    SourceCode.KO.Destinations dests = new SourceCode.KO.Destinations();
    dests.Add(dest);
    return K2Sql.GetWorklistHeaderDetails(ProcInstID, ActInstDestID, dests);
  }

  /// <summary>
  /// Reads inside an explicit transaction that is committed on success and rolled back on
  /// SqlException. Because maxAttempts is 1, the first failure goes straight to ThrowLogMessage and
  /// WaitRandom is never reached. Returns 0 when the procedure yields no row.
  /// </summary>
  internal static int GetActInstDestIDFromSlotID(int slotid)
  {
    int fromSlotId = 0;
    int attempt = 0;
    const int maxAttempts = 1;
    const string source = "K2Sql.GetActInstDestIDFromSlotID";
    SqlConnection cn = null;
    SqlTransaction st = null;
    SqlCommand cd = null;
    SqlDataReader reader = null;
    // Cleared on error so the finally block does not commit a transaction that has already been
    // rolled back.
    bool commit = true;
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        st = K2SqlShared.BeginTransaction(cn);
        cd = K2SqlShared.CreateCommand("[Server].[kGetActInstDestIDFromSlotID]", cn, st);
        cd.Parameters.AddWithValue("@ID", (object) slotid);
        reader = cd.ExecuteReader();
        if (reader.Read())
          fromSlotId = reader.GetInt32(0);
        break;
      }
      catch (SqlException ex)
      {
        // The reader is closed before the rollback so the rollback does not run while the reader
        // still holds the connection.
        if (reader != null)
          reader.Close();
        commit = false;
        K2SqlShared.RollbackTransaction(st);
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        // Closing the reader comes before the commit, for the same reason as in the catch block.
        if (reader != null)
          reader.Close();
        if (commit)
          K2SqlShared.CommitTransaction(st);
        K2SqlShared.CloseConnection(cn);
        if (reader != null)
        {
          ((IDisposable) reader).Dispose();
          reader = null;
        }
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (st != null)
        {
          ((IDisposable) st).Dispose();
          st = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
    return fromSlotId;
  }

  internal static string GetWorklistItemAllocatedUser(
    int ProcInstID,
    int ActInstDestID,
    string userName)
  {
    string worklistItemAllocatedUser = null;
    int attempt = 0;
    const int maxAttempts = 3;
    const string source = "K2Sql.GetWorklistItemAllocatedUser";
    SqlConnection cn = null;
    SqlCommand cd = null;
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        cd = K2SqlShared.CreateCommand("[Server].[kWorklistItemGetAllocatedUser]", cn);
        SqlInt32 emptyId = new SqlInt32(0);
        cd.Parameters.AddWithValue("@ID", (object) emptyId);
        cd.Parameters.AddWithValue("@ProcInstID", (object) ProcInstID);
        cd.Parameters.AddWithValue("@ActInstDestID", (object) ActInstDestID);
        cd.Parameters.AddWithValue("@UserName", (object) userName);
        worklistItemAllocatedUser = K2SqlShared.ExecuteScalarString(cd);
        break;
      }
      catch (SqlException ex)
      {
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        K2SqlShared.CloseConnection(cn);
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
    return worklistItemAllocatedUser;
  }

  /// <summary>
  /// Uses the same procedure as the overload above, but names the item only by its id. No process
  /// instance, destination or user name is sent.
  /// </summary>
  internal static string GetWorklistItemAllocatedUser(int wiid)
  {
    string worklistItemAllocatedUser = null;
    int attempt = 0;
    const int maxAttempts = 3;
    const string source = "K2Sql.GetWorklistItemAllocatedUser";
    SqlConnection cn = null;
    SqlCommand cd = null;
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        cd = K2SqlShared.CreateCommand("[Server].[kWorklistItemGetAllocatedUser]", cn);
        cd.Parameters.AddWithValue("@ID", (object) wiid);
        worklistItemAllocatedUser = K2SqlShared.ExecuteScalarString(cd);
        break;
      }
      catch (SqlException ex)
      {
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        K2SqlShared.CloseConnection(cn);
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
    return worklistItemAllocatedUser;
  }

  /// <summary>
  /// Returns false when ExecuteScalar finds no row, since it returns null then. Otherwise the first
  /// column goes through Convert.ToBoolean, so a bit of 1 or any nonzero number gives true.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool VerifyProcAdminForSlot(int slotid, string userfqn)
  {
    bool actualResult = false;
    int attempt = 0;
    const int maxAttempts = 3;
    const string source = "K2Sql.VerifyProcAdminForSlot";
    SqlConnection cn = null;
    SqlCommand cd = null;
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        cd = K2SqlShared.CreateCommand("[Server].[kVerifyProcAdminForSlot]", cn);
        cd.Parameters.AddWithValue("@SlotId", (object) slotid);
        cd.Parameters.AddWithValue("@UserFqn", (object) userfqn);
        object obj = cd.ExecuteScalar();
        if (obj != null)
          actualResult = Convert.ToBoolean(obj);
        break;
      }
      catch (SqlException ex)
      {
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        K2SqlShared.CloseConnection(cn);
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
    return actualResult;
  }

  /// <summary>
  /// Runs a domain rewrite pass. If the first result set of uMultiDomain has any row, the method
  /// ends with nothing changed. Otherwise four sets follow, with user names for process sets,
  /// destination queues, worklist entries and the server. Each name without a backslash, such as
  /// "jdoe" but not "DOM\jdoe", is rewritten by the matching MD* method. uXMulti runs only after
  /// all four sets have been read.
  /// </summary>
  internal static void CheckMultiDomain()
  {
    int attempt = 0;
    const int maxAttempts = 3;
    const string source = "K2Sql.CheckMultiDomain";
    SqlConnection cn = null;
    SqlCommand cd = null;
    SqlDataReader reader = null;
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        cd = K2SqlShared.CreateCommand("[Server].[uMultiDomain]", cn);
        reader = cd.ExecuteReader();
        // Breaking here still runs the finally block, so resources are released and uXMulti is
        // never called.
        if (reader.Read())
          break;
        reader.NextResult();
        while (reader.Read())
        {
          int procSetId = reader.GetInt32(0);
          string procUser = reader.GetString(1);
          // A backslash marks a name that already has a domain part, so only bare names are passed
          // on.
          if (procUser.IndexOf('\\') == -1)
            K2Sql.MDProcUser(procSetId, procUser);
        }
        reader.NextResult();
        while (reader.Read())
        {
          int queueId = reader.GetInt32(0);
          string queueUser = reader.GetString(1);
          if (queueUser.IndexOf('\\') == -1)
            K2Sql.MDDestQueueUser(queueId, queueUser);
        }
        reader.NextResult();
        while (reader.Read())
        {
          int worklistId = reader.GetInt32(0);
          string worklistUser = reader.GetString(1);
          if (worklistUser.IndexOf('\\') == -1)
            K2Sql.MDWorklist(worklistId, worklistUser);
        }
        reader.NextResult();
        while (reader.Read())
        {
          string serverUser = reader.GetString(0);
          if (serverUser.IndexOf('\\') == -1)
            K2Sql.MDServerUser(serverUser);
        }
        // The reader must be closed before another command runs on cn, because an open reader
        // holds the connection unless MARS is enabled.
        reader.Close();
        cd = K2SqlShared.CreateCommand("[Server].[uXMulti]", cn);
        // Reached only when every result set was read and every rewrite call returned.
        cd.ExecuteNonQuery();
        break;
      }
      catch (SqlException ex)
      {
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        // A retry starts over from uMultiDomain and reads all four sets again on a new connection.
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        K2SqlShared.CloseConnection(cn);
        if (reader != null)
        {
          reader.Close();
          ((IDisposable) reader).Dispose();
          reader = null;
        }
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
  }

  /// <summary>
  /// OldUser identifies the row and NewUser is the value built from it by Module1.AddDefaultDomain. The sibling
  /// methods below use the same pattern.
  /// </summary>
  internal static void MDDestQueueUser(int qid, string user)
  {
    // Each attempt sends the same old and new values, so a retry repeats exactly the same update.
    int attempt = 0;
    const int maxAttempts = 3;
    const string source = "K2Sql.MDDestQueueUser";
    SqlConnection cn = null;
    SqlCommand cd = null;
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        cd = K2SqlShared.CreateCommand("[Server].[uDestQueueUser]", cn);
        cd.Parameters.AddWithValue("@QueueID", (object) qid);
        cd.Parameters.AddWithValue("@OldUser", (object) user);
        cd.Parameters.AddWithValue("@NewUser", (object) Module1.AddDefaultDomain(user));
        cd.ExecuteNonQuery();
        break;
      }
      catch (SqlException ex)
      {
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        K2SqlShared.CloseConnection(cn);
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
  }

  /// <summary>
  /// Same pattern as MDDestQueueUser, but the row is chosen by process set id through uProcUser.
  /// </summary>
  internal static void MDProcUser(int psid, string user)
  {
    int attempt = 0;
    const int maxAttempts = 3;
    const string source = "K2Sql.MDProcUser";
    SqlConnection cn = null;
    SqlCommand cd = null;
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        cd = K2SqlShared.CreateCommand("[Server].[uProcUser]", cn);
        cd.Parameters.AddWithValue("@ProcSetID", (object) psid);
        cd.Parameters.AddWithValue("@OldUser", (object) user);
        cd.Parameters.AddWithValue("@NewUser", (object) Module1.AddDefaultDomain(user));
        cd.ExecuteNonQuery();
        break;
      }
      catch (SqlException ex)
      {
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        K2SqlShared.CloseConnection(cn);
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
  }

  /// <summary>
  /// Server-level variant that sends no id, so the old name alone identifies the rows uServerUser
  /// changes.
  /// </summary>
  internal static void MDServerUser(string user)
  {
    int attempt = 0;
    const int maxAttempts = 3;
    const string source = "K2Sql.MDServerUser";
    SqlConnection cn = null;
    SqlCommand cd = null;
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        cd = K2SqlShared.CreateCommand("[Server].[uServerUser]", cn);
        cd.Parameters.AddWithValue("@OldUser", (object) user);
        cd.Parameters.AddWithValue("@NewUser", (object) Module1.AddDefaultDomain(user));
        cd.ExecuteNonQuery();
        break;
      }
      catch (SqlException ex)
      {
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        K2SqlShared.CloseConnection(cn);
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
  }

  internal static void MDWorklist(int id, string user)
  {
    int attempt = 0;
    const int maxAttempts = 3;
    const string source = "K2Sql.MDWorklist";
    SqlConnection cn = null;
    SqlCommand cd = null;
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        cd = K2SqlShared.CreateCommand("[Server].[uWorklist]", cn);
        cd.Parameters.AddWithValue("@ID", (object) id);
        cd.Parameters.AddWithValue("@User", (object) Module1.AddDefaultDomain(user));
        cd.ExecuteNonQuery();
        break;
      }
      catch (SqlException ex)
      {
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        K2SqlShared.CloseConnection(cn);
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
  }

  internal static int GetProcIDFromPIID(int piid, [MarshalAs(UnmanagedType.U1)] bool execProcID)
  {
    int fromPIID = 0;
    int attempt = 0;
    const int maxAttempts = 3;
    const string source = "K2Sql.GetIPCIdFromPIID";
    SqlConnection cn = null;
    SqlCommand cd = null;
    while (true)
    {
      ++attempt;
      try
      {
        cn = K2SqlShared.OpenConnection();
        cd = K2SqlShared.CreateCommand("[Server].[kProcIDFromPIID]", cn);
        cd.Parameters.AddWithValue("@PIID", (object) piid);
        cd.Parameters.AddWithValue("@ExecProcID", (object) execProcID);
        fromPIID = K2SqlShared.ExecuteScalar(cd);
        break;
      }
      catch (SqlException ex)
      {
        string[] messages = new string[1]
        {
          ex.Message.ToString()
        };
        K2Server.GetLogger().LogExceptionMsg(source, 1L, messages, (Exception) ex);
        if (attempt >= maxAttempts)
        {
          K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[1]
          {
            ex.Message.ToString()
          });
          break;
        }
        K2SqlShared.WaitRandom(attempt);
      }
      finally
      {
        K2SqlShared.CloseConnection(cn);
        if (cd != null)
        {
          ((IDisposable) cd).Dispose();
          cd = null;
        }
        if (cn != null)
        {
          ((IDisposable) cn).Dispose();
          cn = null;
        }
      }
    }
    return fromPIID;
  }
}
