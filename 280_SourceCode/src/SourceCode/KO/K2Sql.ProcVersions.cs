/*
 * Runs the server's process-version database calls and a few related in-memory steps. The calls
 * include saving the default version, listing and deleting versions and their instances, and
 * reading activity, event and process-set data. Every database method follows the same pattern: a
 * while loop counts attempts in t, opens a fresh connection, runs one stored procedure and breaks
 * on success. On SqlException it logs the error and waits via WaitRandom before retrying, or
 * reports through ThrowLogMessage once t reaches m_MaxRetry. The layer helpers and RemoveProcess
 * instead work on a loaded Process object and the process manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Threading;
using SourceCode.Logging;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;
using SourceCode.Threading;

using SourceCode.KO;
using Process = SourceCode.KO.Process;
using PropertyList = SourceCode.KO.PropertyList;
using Eventing = SourceCode.KO.Eventing;
  internal partial class K2Sql : K2SqlShared
  {
    /// <summary>
    /// Stores the named process's default version through kProcVerDefaultSave. m_MaxRetry is 1, so
    /// there is one attempt only: the first SqlException makes t equal 1, which meets the limit and
    /// goes straight to ThrowLogMessage without waiting.
    /// </summary>
    internal static void SaveProcVerDefault(String fullname, int procid, String username)
    {
      SqlCommand cmd = null;
      SqlConnection conn = null;

      int t = 0;
      const String _method = "K2Sql.SaveProcVerDefault";
      int m_MaxRetry = 1;

      while (true)
      {
        t++; //The long transaction counter for sqlexception
        try
        {
          // Clears any connection or command left by an earlier attempt before opening new ones.
          // The finally block below already does the same after every pass.
          CloseConnection(conn);
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (conn != null) { conn.Dispose(); conn = null; }

          //Get open connection
          conn = K2SqlShared.OpenConnection();

          cmd = K2SqlShared.CreateCommand("[Server].[kProcVerDefaultSave]", conn);
          cmd.Parameters.AddWithValue("@FullName", fullname);
          cmd.Parameters.AddWithValue("@ProcVerID", procid);
          cmd.Parameters.AddWithValue("@UserName", username);

          cmd.ExecuteNonQuery();
          break;
        }
        catch (SqlException ex)
        {
          K2Server.GetLogger().LogExceptionMsg(_method, CoreExceptionMessages.DatabaseMessage, new string[] { ex.Message.ToString() }, ex);
          if (t >= m_MaxRetry)
          {
            K2Server.GetLogger().ThrowLogMessage(_method, SecurityExceptionMessages.UnhandledException, new string[] { ex.Message.ToString() });
            break;
          }
          else
            WaitRandom(t);
        }
        finally
        {
          // The finally block also runs on break, so the connection is closed and disposed on both
          // success and failure. Only SqlException is caught; any other exception propagates after
          // this cleanup.
          CloseConnection(conn);
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (conn != null) { conn.Dispose(); conn = null; }
        }
      }
    }

    /// <summary>
    /// Records the default version in the shared m_ProcVerDefault map, keyed by the upper-cased
    /// name. With this key "MyProc" and "myproc" land on one entry.
    /// </summary>
    internal static void SaveProcVerDefaultCache(String fullname, int procid)
    {
      String xfullname = fullname.ToUpper();

      // Locks on the map object itself, so other code touching m_ProcVerDefault must lock the same
      // object for this to exclude it.
      Monitor.Enter(m_ProcVerDefault);
      try
      {
        // Removing before adding means a name that is already present is replaced instead of
        // colliding with Add.
        m_ProcVerDefault.Remove(xfullname);
        m_ProcVerDefault.Add(xfullname, procid);
      }
      finally
      {
        Monitor.Exit(m_ProcVerDefault);
      }
    }

    /// <summary>
    /// Builds one assembly per layer of the process from the source held by its K2_2003Extender
    /// entries. Each entry is then rewritten to point at the compiled class.
    /// </summary>
    internal static void CompileLayers(Process proc)
    {
      foreach (KeyValuePair<String, Layer> p in proc.m_Layers)
      {
        K2Comp comp = new K2Comp();
        int procid = proc.m_ID;
        // Output path example: with m_ID 12 and layer key "Default", the file is
        // WorkingFolder\Proc12\K2_Default.dll.
        String procpath = K2Server.m_WorkingFolder + @"\Proc" + procid.ToString();

        String name = "K2_" + p.Key;

        comp.Init(proc.m_Language, procpath + @"\" + name + ".dll");
        bool found = false;

        foreach (KeyValuePair<Guid, LayerEntry> l in p.Value)
        {
          // The extender name is matched case-insensitively. Entries with any other extender are
          // left untouched and are not added to the compiler.
          if (string.Compare(l.Value.m_ExtenderName, "K2_2003Extender", true) == 0)
          {
            found = true;
            // The "N" format gives the GUID as 32 hex digits with no hyphens, which keeps the
            // class name a valid identifier.
            String classname = "K2_" + l.Value.m_Guid.ToString("N");
            comp.AddClass(classname, l.Value.m_ExtenderData);
            // The entry's source text is replaced by "assemblyname,classname", for example
            // "K2_Default,K2_<32 hex digits>". This rewrite happens before Compile runs.
            l.Value.m_ExtenderData = name + "," + classname;
          }
        }

        // References, imports and compilation are only applied when the layer had at least one
        // matching entry, so layers without such entries produce no DLL.
        if (found)
        {
          foreach (String t in p.Value.m_References)
            comp.AddReference(t);

          foreach (String t in p.Value.m_Imports)
            comp.AddImport(t);

          comp.Compile();
        }
      }
    }

    /// <summary>
    /// Flattens layer inheritance by walking each layer's parent chain and copying in every
    /// ancestor entry whose GUID the layer lacks. The layer's own entries therefore take precedence
    /// over inherited ones. Every m_Parent name must be a key in m_Layers, or the indexer fails.
    /// </summary>
    internal static void MergeLayers(Process proc)
    {
      foreach (KeyValuePair<String, Layer> p in proc.m_Layers)
      {
        while (p.Value.m_Parent.Length > 0)
        {
          Layer l = proc.m_Layers[p.Value.m_Parent];

          foreach (KeyValuePair<Guid, LayerEntry> kvp in l)
          {
            Guid g = kvp.Key;
            if (p.Value.ContainsKey(g) == false)
              p.Value[kvp.Key] = kvp.Value;
          }

          // Moves one step up the chain. The loop ends when the parent name is empty, so
          // afterwards each layer's m_Parent is empty. Example: for C with parent B and B with
          // parent A, C first takes B's missing entries, then A's.
          p.Value.m_Parent = l.m_Parent;
        }
      }
    }

    /// <summary>
    /// Returns the IDs from the first column of every row of kProcVersionsGet, read inside a
    /// transaction. The transaction is committed when the read succeeds and rolled back on
    /// SqlException. Up to three attempts are made.
    /// </summary>
    internal static List<int> GetProcVersions(String procName, int version)
    {
      SqlCommand cmd = null;
      SqlConnection conn = null;
      SqlDataReader reader = null;
      SqlTransaction tran = null;

      int t = 0;
      List<int> ids = new List<int>();
      const String _method = "K2Sql.GetProcVersions";
      int m_MaxRetry = 3;

      bool waserror = true;
      while (true)
      {
        t++; //The long transaction counter for sqlexception
        try
        {
          CloseConnection(conn);
          if (reader != null) { reader.Dispose(); reader = null; }
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (tran != null) { tran.Dispose(); tran = null; }
          if (conn != null) { conn.Dispose(); conn = null; }

          //Get open connection
          conn = K2SqlShared.OpenConnection();

          //Start Transaction
          tran = K2SqlShared.BeginTransaction(conn);

          cmd = K2SqlShared.CreateCommand("[Server].[kProcVersionsGet]", conn, tran);
          cmd.Parameters.AddWithValue("@ProcName", procName);
          cmd.Parameters.AddWithValue("@Ver", version);

          // SequentialAccess streams columns in order. That suits a single integer read per row.
          reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);

          // Emptied on each attempt so rows read before a failure are not duplicated by the retry.
          ids.Clear();
          while (reader.Read())
            ids.Add(reader.GetInt32(0));

          break;
        }
        catch (SqlException ex)
        {
          if (reader != null) reader.Close();
          // Clearing waserror stops the finally block from committing a transaction that has just
          // been rolled back.
          waserror = false;
          RollbackTransaction(tran);
          K2Server.GetLogger().LogExceptionMsg(_method, CoreExceptionMessages.DatabaseMessage, new string[] { ex.Message.ToString() }, ex);
          if (t >= m_MaxRetry)
          {
            K2Server.GetLogger().ThrowLogMessage(_method, SecurityExceptionMessages.UnhandledException, new string[] { ex.Message.ToString() });
            break;
          }
          else
            WaitRandom(t);
        }
        finally
        {
          // The reader is closed before committing so the connection has no open result set when
          // the commit runs.
          if (reader != null) reader.Close();
          if (waserror == true)
            CommitTransaction(tran);

          CloseConnection(conn);
          if (reader != null) { reader.Dispose(); reader = null; }
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (tran != null) { tran.Dispose(); tran = null; }
          if (conn != null) { conn.Dispose(); conn = null; }
        }
      }

      return ids;
    }
    internal static int DeleteProcVersions(string processName, int version, [MarshalAs(UnmanagedType.U1)]bool deleteLog)
    {
      SqlCommand cmd = null;
      SqlConnection conn = null;
      SqlTransaction tran = null;

      int t = 0;
      int rows = 0;
      const String _method = "K2Sql.DeleteProcVersions";
      int m_MaxRetry = 3;

      SqlParameter PSD = null;
      SqlException error = null;
      bool waserror = true;
      while (true)
      {
        t++; //The long transaction counter for sqlexception
        // Reset on each attempt, so a success after an earlier failed attempt is still committed
        // in finally.
        waserror = true;
        try
        {
          CloseConnection(conn);
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (tran != null) { tran.Dispose(); tran = null; }
          if (conn != null) { conn.Dispose(); conn = null; }

          //Get open connection
          conn = K2SqlShared.OpenConnection();

          //Start Transaction
          tran = K2SqlShared.BeginTransaction(conn);
          // GetProcVersions opens its own connection and transaction, so the ID list is read
          // outside this method's transaction.
          List<int> ids = GetProcVersions(processName, version);
          foreach (int procid in ids)
          {
            cmd = K2SqlShared.CreateCommand("[Server].[kProcDelete]", conn, tran);
            cmd.Parameters.AddWithValue("@ProcId", procid);
            cmd.Parameters.AddWithValue("@ServerId", K2Server.m_ServerID);

            ArchiveX log = null;
            // When deleteLog is set, the archive built by LogProcDelete is serialized and sent as
            // @LogData. Otherwise that parameter is not added at all.
            if (deleteLog)
            {
              log = new ArchiveX();
              K2Sql.LogProcDelete(procid, log);
              log.Update();
              cmd.Parameters.AddWithValue("@LogData", log.GetBytes());
            }
            PSD = cmd.Parameters.Add("@ProcSetDeleted", SqlDbType.Int); //Not null when the procset was deleted as well
            PSD.Direction = ParameterDirection.Output;

            cmd.ExecuteNonQuery();

            SqlInt32 sqlPD = (SqlInt32)PSD.SqlValue;
            Eventing.ProcessEvents.OnProcessDefinitionDeletedEvent(processName, procid);
            if (!sqlPD.IsNull)
            {
              Eventing.ProcessEvents.OnProcessDeletedEvent(processName);
              // Returning from inside try still runs the finally block, which commits because
              // waserror is still true. Any remaining IDs in the list are not processed.
              return sqlPD.Value;
            }
          }
          break;
        }
        catch (SqlException ex)
        {
          error = ex;
          waserror = false;
          RollbackTransaction(tran);
          K2Server.GetLogger().LogExceptionMsg(_method, CoreExceptionMessages.DatabaseMessage, new string[] { ex.Message.ToString() }, ex);
          if (t >= m_MaxRetry)
          {
            K2Server.GetLogger().ThrowLogMessage(_method, SecurityExceptionMessages.UnhandledException, new string[] { ex.Message.ToString() });
            break;
          }
          else
            WaitRandom(t);
        }
        finally
        {
          if (waserror == true)
            CommitTransaction(tran);

          CloseConnection(conn);
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (tran != null) { tran.Dispose(); tran = null; }
          if (conn != null) { conn.Dispose(); conn = null; }
        }
      }
      // Reached when no deletion reported the process set as removed, or after retries are
      // exhausted and ThrowLogMessage returns.
      return -1;
    }

    /// <summary>
    /// Deletes the instances of each listed process version through kProcInstVersionDelete in one
    /// transaction. Each call carries an archive of those instances built by
    /// LogProcInstancesDelete, and an instances-deleted event is raised per ID. An empty list just
    /// opens and commits an empty transaction.
    /// </summary>
    internal static void DeleteProcInstanceVersions(List<int> procIDs, string processName, int version)
    {
      SqlCommand cmd = null;
      SqlConnection conn = null;
      SqlTransaction tran = null;
      ArchiveX log = null;

      int t = 0;
      const String _method = "K2Sql.DeleteProcInstVersions";
      int m_MaxRetry = 3;

      SqlException error = null;
      bool waserror = true;
      try
      {
        while (true)
        {
          t++;
          waserror = true;
          try
          {
            CloseConnection(conn);
            if (cmd != null) { cmd.Dispose(); cmd = null; }
            if (tran != null) { tran.Dispose(); tran = null; }
            if (conn != null) { conn.Dispose(); conn = null; }

            //Get open connection
            conn = K2SqlShared.OpenConnection();

            //Start Transaction
            tran = K2SqlShared.BeginTransaction(conn);
            foreach (int procid in procIDs)
            {
              cmd = K2SqlShared.CreateCommand("[Server].[kProcInstVersionDelete]", conn, tran);
              cmd.Parameters.AddWithValue("@ProcId", procid);

              // A new archive is created for every ID, so each call sends only that version's
              // instance data.
              log = new ArchiveX();
              LogProcInstancesDelete(procid, log);
              log.Update();

              cmd.Parameters.AddWithValue("@LogData", log.GetBytes());
              cmd.Parameters.AddWithValue("@ServerId", K2Server.m_ServerID);

              cmd.ExecuteNonQuery();

              // The event is raised right after each call, before the transaction is committed in
              // finally.
              Eventing.ProcessEvents.OnProcessInstancesDeletedEvent(processName, procid);
            }

            break;
          }
          catch (SqlException ex)
          {
            error = ex;
            waserror = false;
            RollbackTransaction(tran);
            K2Server.GetLogger().LogExceptionMsg(_method, CoreExceptionMessages.DatabaseMessage, new string[] { ex.Message.ToString() }, ex);
            if (t >= m_MaxRetry)
            {
              K2Server.GetLogger().ThrowLogMessage(_method, SecurityExceptionMessages.UnhandledException, new string[] { ex.Message.ToString() });
              break;
            }
            else
              WaitRandom(t);
          }
          finally
          {
            if (waserror == true)
              CommitTransaction(tran);

            CloseConnection(conn);
            if (cmd != null) { cmd.Dispose(); cmd = null; }
            if (tran != null) { tran.Dispose(); tran = null; }
            if (conn != null) { conn.Dispose(); conn = null; }
          }
        }
      }
      finally
      {
        // The outer finally disposes whatever archive log refers to when the method exits,
        // including after the retry loop ends through ThrowLogMessage.
        if (log != null) { log.Dispose(); }
      }
    }

    /// <summary>
    /// Unloads a loaded process definition through the process manager's lock session. When
    /// adunload is true and the unload succeeds, the process's app domain is also unloaded. A null
    /// session from AcquireLock means nothing is done.
    /// </summary>
    internal static void RemoveProcess(int procid, [MarshalAs(UnmanagedType.U1)]bool adunload)
    {
      ProcessLockSession ls = (ProcessLockSession)K2Server.m_ProcManager.AcquireLock(procid, null, false);
      if (ls != null)
      {
        try
        {
          // A session that exists but holds no lock is logged, then reported through
          // ThrowLogMessage with the same message and process ID.
          if (ls.IsLocked == false)
          {
            K2Server.GetLogger().LogMessage("K2Sql.RemoveProcess", ProcessExceptionMessages.CouldNotLockProcess, new string[] { procid.ToString() });
            K2Server.GetLogger().ThrowLogMessage("K2Sql.RemoveProcess", ProcessExceptionMessages.CouldNotLockProcess, new string[] { procid.ToString() });
          }

          SourceCode.KO.Process p = ls.LockedItem as SourceCode.KO.Process;
          if (ls.UnloadItem() == true)
          {
            if (adunload == true)
              K2Server.AppDomainUnload(procid);
          }
        }
        finally
        {
          // The lock is released before disposal, and this runs whether the unload succeeded or
          // threw.
          ls.Unlock(false);
          if (ls != null) ls.Dispose();
        }
      }
    }

    /// <summary>
    /// Overload that removes the process without unloading its app domain.
    /// </summary>
    internal static void RemoveProcess(int procid)
    {
      RemoveProcess(procid, false);
    }

    /// <summary>
    /// Renders process definition PID through the registered view chosen by GetViewName. The view
    /// receives the stored view definition and a copy of the caller's properties. An unknown view
    /// name goes to ThrowLogMessage; a registered but null view gives an empty string.
    /// </summary>
    internal static String ViewProc(int PID, ViewData viewData)
    {
      string viewname = GetViewName(viewData);
      if (K2Server.m_ProcessViews.ContainsKey(viewname) == false)
        K2Server.GetLogger().ThrowLogMessage("K2Sql::ViewProcInst", 1, new string[] { Global.m_RM.GetString("ProcessViewNotFound") });

      IK2View view = K2Server.m_ProcessViews[viewname];
      if (view != null)
      {
        PropertyList props = null;
        // A null viewData passes null properties to the view rather than an empty list.
        if (viewData != null)
        {
          props = new PropertyList();
          foreach (KeyValuePair<string, string> de in viewData.Properties)
          {
            props[de.Key] = de.Value;
          }
        }
        return view.RenderProcessDefinition(PID, GetProcViewDef(PID, viewname), props, K2Server.GetLogger());
      }
      return string.Empty;
    }

    /// <summary>
    /// Returns the name for activity aid as the text form of kActGetName's scalar result. The
    /// return happens from inside try, so the finally cleanup still runs. It returns null only if
    /// retries run out and ThrowLogMessage returns.
    /// </summary>
    internal static String GetActName(int aid)
    {
      SqlConnection conn = null;
      SqlCommand cmd = null;
      int t = 0;
      string[] pm;
      const string _method = "K2Sql.GetActName";
      const int m_MaxRetry = 3;

      while (true)
      {
        t++;
        try
        {
          CloseConnection(conn);
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (conn != null) { conn.Dispose(); conn = null; }

          conn = K2SqlShared.OpenConnection();

          cmd = K2SqlShared.CreateCommand("[Server].[kActGetName]", conn);
          cmd.Parameters.AddWithValue("@ActID", aid);

          String name = cmd.ExecuteScalar().ToString();
          return name;
        }
        catch (SqlException ex)
        {
          pm = new string[] { ex.Message.ToString() };
          K2Server.GetLogger().LogExceptionMsg(_method, CoreExceptionMessages.DatabaseMessage, pm, ex);
          if (t >= m_MaxRetry)
          {
            K2Server.GetLogger().ThrowLogMessage(_method, SecurityExceptionMessages.UnhandledException, new string[] { ex.Message.ToString() });
            break;
          }
          else
            WaitRandom(t);
        }
        finally
        {
          CloseConnection(conn);
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (conn != null) { conn.Dispose(); conn = null; }
        }
      }
      return null;
    }

    /// <summary>
    /// Fills EventName and ActivityName from the first row of kEventGetName, taking column 0 and
    /// column 1. When no row comes back, both ref arguments keep the values the caller passed in.
    /// </summary>
    internal static void GetEventName(int id, ref String EventName, ref String ActivityName)
    {
      SqlConnection conn = null;
      SqlCommand cmd = null;
      SqlDataReader reader = null;
      int t = 0;
      string[] pm;
      const string _method = "K2Sql.GetEventName";
      const int m_MaxRetry = 3;

      while (true)
      {
        t++;
        try
        {
          CloseConnection(conn);
          // The reader is closed and disposed before its connection, so a retry starts with no
          // open result set.
          if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (conn != null) { conn.Dispose(); conn = null; }

          conn = K2SqlShared.OpenConnection();

          cmd = K2SqlShared.CreateCommand("[Server].[kEventGetName]", conn);
          cmd.Parameters.AddWithValue("@ID", id);

          reader = cmd.ExecuteReader();
          if (reader.Read())
          {
            EventName = reader.GetString(0);
            ActivityName = reader.GetString(1);
          }
          break;
        }
        catch (SqlException ex)
        {
          pm = new string[] { ex.Message.ToString() };
          K2Server.GetLogger().LogExceptionMsg(_method, CoreExceptionMessages.DatabaseMessage, pm, ex);
          if (t >= m_MaxRetry)
          {
            K2Server.GetLogger().ThrowLogMessage(_method, SecurityExceptionMessages.UnhandledException, new string[] { ex.Message.ToString() });
            break;
          }
          else
            WaitRandom(t);
        }
        finally
        {
          CloseConnection(conn);
          if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (conn != null) { conn.Dispose(); conn = null; }
        }
      }
    }

    //Retrieve ProcSet data for a given identity and process
    internal static SourceCode.Workflow.Client.Process GetProcSet(int id, string process, ProcRights requiredRights)
    {
      SqlDataReader reader = null;
      SqlCommand cmd = null;
      SqlConnection conn = null;
      int t = 0;
      string[] pm;
      SourceCode.Workflow.Client.Process p = null;
      const string _method = "K2Sql.GetProcessSet";
      const int m_MaxRetry = 3;

      while (true)
      {
        t++;
        try
        {
          CloseConnection(conn);
          if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (conn != null) { conn.Dispose(); conn = null; }

          // Uses the log-database connection, unlike the other methods here, which use the main
          // server connection.
          conn = K2SqlShared.OpenLogConnection();

          cmd = K2SqlShared.CreateCommand("[ServerLog].[kGetProcSet]", conn);
          cmd.Parameters.AddWithValue("@IdentityID", id);
          cmd.Parameters.AddWithValue("@Process", process);
          cmd.Parameters.AddWithValue("@RequiredRights", (short)requiredRights);

          reader = cmd.ExecuteReader();
          while (reader.Read())
          {
            p = new SourceCode.Workflow.Client.Process(reader.GetInt32(0), reader.GetInt32(1), reader.GetString(2), reader.GetString(3), reader.GetString(4));
          }
          break;
        }
        catch (SqlException ex)
        {
          pm = new string[] { ex.Message.ToString() };
          K2Server.GetLogger().LogExceptionMsg(_method, CoreExceptionMessages.DatabaseMessage, pm, ex);
          if (t >= m_MaxRetry)
          {
            K2Server.GetLogger().ThrowLogMessage(_method, SecurityExceptionMessages.UnhandledException, pm);
            break;
          }
          else
          {
            // Instead of a random wait, a failed attempt calls TestLogConnection before the next
            // try.
            K2SqlShared.TestLogConnection();
          }
        }
        finally
        {
          CloseConnection(conn);
          if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (conn != null) { conn.Dispose(); conn = null; }
        }
      }
      return p;
    }

    //Retrieve list of procsets for a given user and/or label
    internal static List<SourceCode.Workflow.Client.Process> GetProcSets(String user, String label, ProcRights rights)
    {
      SqlDataReader reader = null;
      SqlCommand cmd = null;
      SqlConnection conn = null;
      List<SourceCode.Workflow.Client.Process> p = new List<SourceCode.Workflow.Client.Process>();

      int t = 0;
      const string _method = "K2Sql.GetProcessSets";
      const int m_MaxRetry = 3;
      while (true)
      {
        t++;
        try
        {
          CloseConnection(conn);
          if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (conn != null) { conn.Dispose(); conn = null; }

          conn = K2SqlShared.OpenConnection();

          cmd = K2SqlShared.CreateCommand("[Server].[kGetProcSets]", conn);
          cmd.Parameters.AddWithValue("@Name", user);
          cmd.Parameters.AddWithValue("@Label", label);
          cmd.Parameters.AddWithValue("@Rights", (short)rights);

          reader = cmd.ExecuteReader();
          // Emptied on each attempt so a retry after a partial read does not repeat entries.
          p.Clear();
          while (reader.Read())
          {
            SourceCode.Workflow.Client.Process proc = new SourceCode.Workflow.Client.Process(reader.GetInt32(0), reader.GetInt32(1), reader.GetString(2), reader.GetString(3), reader.GetString(4));
            p.Add(proc);
          }
          break;
        }
        catch (SqlException ex)
        {
          string[] pm = new string[] { ex.Message.ToString() };
          K2Server.GetLogger().LogExceptionMsg(_method, CoreExceptionMessages.DatabaseMessage, pm, ex);
          if (t >= m_MaxRetry)
          {
            K2Server.GetLogger().ThrowLogMessage(_method, SecurityExceptionMessages.UnhandledException, new string[] { ex.Message.ToString() });
            break;
          }
          else
            WaitRandom(t);
        }
        finally
        {
          CloseConnection(conn);
          if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
          if (cmd != null) { cmd.Dispose(); cmd = null; }
          if (conn != null) { conn.Dispose(); conn = null; }
        }
      }
      // An empty list is returned when no rows match, and also if retries run out and
      // ThrowLogMessage returns.
      return p;
    }
  }
