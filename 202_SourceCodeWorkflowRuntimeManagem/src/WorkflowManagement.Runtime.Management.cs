/*
 * Moves workflow log data into an archive database and back, driven by embedded SQL scripts run
 * over one SqlConnection per operation. Archive and Restore call internal workers that open the
 * connection, switch databases with USE, and check or create bookkeeping tables. The workers then
 * run split scripts inside transactions and roll back on failure. Progress is raised as Info
 * events carrying an index into the step-name arrays, and a flag set by CancelOperation is polled
 * between steps. Failures end in OnError, which raises Error and always throws; a cancelled run
 * raises Cancelled instead and leaves its info list null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections.Specialized;

using SourceCode.Data;
using SourceCode.Workflow.Management;
namespace SourceCode.Workflow.Runtime.Management
{
  public class ErrorEventArgs : EventArgs
  {
    private string _error;
    internal ErrorEventArgs(string error)
    {
      _error = error;
    }
    public string Error { get { return _error; } }
  }

  /// <summary>
  /// Carries only the numeric step index; the matching text can be read from ArchiveInfoList or
  /// RestoreInfoList.
  /// </summary>
  public class InfoEventArgs : EventArgs
  {
    private int _infoIndex;
    internal InfoEventArgs(int id)
    {
      _infoIndex = id;
    }
    public int InfoIndex { get { return _infoIndex; } }
  }

  [Serializable]
  public class WorkflowArchiving : IDisposable
  {
    /// <summary>
    /// Step names for Archive progress; Info indices point into this list. The static array is
    /// cloned per instance and per run because the instance copy gets replaced or nulled on
    /// failures.
    /// </summary>
    private static readonly string[] s_ArchiveSteps = new string[] {
      "Initialize Log Database",
      "Initialize Archive Database",
      "Dropping Indexes",
      "Update Design data",
      "Export ActInst",
      "Export ActInstAudit",
      "Export ActInstData",
      "Export ActInstDataAudit",
      "Export ActInstDest",
      "Export ActInstDestData",
      "Export ActInstDestDataAudit",
      "Export ActInstDestXml",
      "Export ActInstDestXmlAudit",
      "Export ActInstSlot",
      "Export ActInstSlotData",
      "Export ActInstSlotDataAudit",
      "Export ActInstSlotXml",
      "Export ActInstSlotXmlAudit",
      "Export ActInstXml",
      "Export ActInstXmlAudit",
      "Export EscInst",
      "Export EventEscInst",
      "Export EventInst",
      "Export IPC",
      "Export LineInst",
      "Export Participate",
      "Export ProcInstAudit",
      "Export ProcInstData",
      "Export ProcInstDataAudit",
      "Export ProcInstXml",
      "Export ProcInstXmlAudit",
      "Export ProcEscInst",
      "Export ProcInstRevision",
      "Export Worklist",
      "Export ProcInst",
      "Creating Indexes",
      "Running Workspace Scripts",
      "Archiving completed successfully"
    };
    private string[] m_ArchiveInfo = (string[])s_ArchiveSteps.Clone();
    /// <summary>
    /// Step names for Restore progress, cloned the same way as the archive steps.
    /// </summary>
    private static readonly string[] s_RestoreSteps = new string[] {
      "Verifying Log Database",
      "Verifying Archive Database",
      "Update _Archive Information",
      "Import ActInst",
      "Import ActInstAudit",
      "Import ActInstData",
      "Import ActInstDataAudit",
      "Import ActInstDest",
      "Import ActInstDestData",
      "Import ActInstDestDataAudit",
      "Import ActInstDestXml",
      "Import ActInstDestXmlAudit",
      "Import ActInstSlot",
      "Import ActInstSlotData",
      "Import ActInstSlotDataAudit",
      "Import ActInstSlotXml",
      "Import ActInstSlotXmlAudit",
      "Import ActInstXml",
      "Import ActInstXmlAudit",
      "Import EscInst",
      "Import EventInst",
      "Import EventEscInst",
      "Import IPC",
      "Import LineInst",
      "Import Participate",
      "Import ProcInstAudit",
      "Import ProcInstData",
      "Import ProcInstDataAudit",
      "Import ProcInstXml",
      "Import ProcInstXmlAudit",
      "Import ProcEscInst",
      "Import ProcInstRevision",
      "Import Worklist",
      "Import ProcInst",
      "Restore completed successfully"
    };
    private string[] m_RestoreInfo = (string[])s_RestoreSteps.Clone();
    private bool _cancel = false;
    /// <summary>
    /// Shared scratch pair. Slot 0 is overwritten with whatever the current step handles (user
    /// name, database name, command text or row count), and slot 1 holds the database user. OnError
    /// turns this pair into the info lists.
    /// </summary>
    private string[] Params = new string[] { "", "" };
    private enum Action : int { Archive, Restore };
    /// <summary>
    /// Seconds applied as CommandTimeout to every command; with the default 0, ADO.NET waits
    /// without limit.
    /// </summary>
    public int TimeOut { get; set; }
    private delegate void InternalArchiveDelegate(string conStr, string logDB, string archiveDB, DateTime fromDate, DateTime toDate);
    private delegate void InternalRestoreDelegate(string ConStr, string LogDB, string ArchiveDB, Guid ArchiveGuid);

    public event InfoEventHandler Info;

    public event EventHandler Cancelled;

    public event EventHandler Finish;

    public event ErrorEventHandler Error;

    /// <summary>
    /// Only runs when a handler is attached. The array lookup throws if the matching info array has
    /// been nulled or id exceeds its length, and the event passes only id.
    /// </summary>
    private void OnInfo(int id, Action SelectedAction)
    {
      if (Info != null)
      {
        string itemText = "";
        int i = id;
        switch (SelectedAction)
        {
          case Action.Archive:
            {
              itemText = m_ArchiveInfo.GetValue(i).ToString();
              break;
            }
          case Action.Restore:
            {
              itemText = m_RestoreInfo.GetValue(i).ToString();
              break;
            }
        }

        Info(this, new InfoEventArgs(id));
      }
    }

    private void OnCancelled()
    {
      if (Cancelled != null)
        Cancelled(this, null);
    }

    private void OnFinish()
    {
      if (Finish != null)
        Finish(this, null);
    }

    /// <summary>
    /// With a handler attached, both info lists are replaced by Params so they read error text and
    /// database user. It throws in every case, so no caller continues past it.
    /// </summary>
    private void OnError(string error)
    {
      if (Error != null)
      {
        Params[0] = error;
        m_ArchiveInfo = Params;
        m_RestoreInfo = Params;
        Error(this, new ErrorEventArgs(error));
      }
      throw new Exception(error);
    }

    private StringCollection SplitScript(string script)
    {
      // Batches are separated by a GO line with CRLF on both sides, matched case-sensitively. For
      // example, A + CRLF GO CRLF + B + CRLF GO CRLF splits into A, B and an empty tail, which the
      // loop below drops.
      string[] QueryText = Regex.Split(script, "\r\nGO\r\n");
      StringCollection results = new StringCollection();
      for (int i = 0; i < QueryText.GetLength(0); i++)
      {
        QueryText[i] = QueryText[i].Trim();
        if (QueryText[i].Length > 0)
        {
          results.Add(QueryText[i]);
        }
      }
      return results;
    }

    public string[] ArchiveInfoList
    {
      get { return m_ArchiveInfo; }
    }
    public string[] RestoreInfoList
    {
      get { return m_RestoreInfo; }
    }

    /// <summary>
    /// Runs each batch in order on the caller's command, sharing its connection, current database
    /// and transaction. Parameters are attached once for all batches, and the finally clears the
    /// whole collection, including any the caller added earlier.
    /// </summary>
    private void ExecuteScript(SqlCommand cd, string script, List<SqlParameter> parameters = null)
    {
      try
      {
        if (cd == null)
        {
          throw new ArgumentNullException(nameof(cd));
        }

        if (string.IsNullOrEmpty(script))
        {
          // This message is used whichever script was passed in.
          throw new Exception("Create archive script could not be found.");
        }

        if (parameters?.Count > 0)
        {
          cd.Parameters.AddRange(parameters.ToArray());
        }

        StringCollection cmd = SplitScript(script);
        for (int i = 0; i < cmd.Count; i++)
        {
          int Rows = 0;
          Params[0] = script;
          cd.CommandText = cmd[i];
          cd.CommandTimeout = TimeOut;
          Rows = cd.ExecuteNonQuery();
          Params[0] = Rows.ToString();
        }
      }
      catch (Exception ex)
      {
        // Any failure nulls both info lists before rethrowing.
        m_ArchiveInfo = null;
        m_RestoreInfo = null;
        throw ex;
      }
      finally
      {
        if (cd?.Parameters != null)
        {
          cd.Parameters.Clear();
        }
      }
    }

    public void CancelOperation()
    {
      _cancel = true;
    }

    /// <summary>
    /// Polled between steps. Throwing routes control to the worker's outer catch, which sees
    /// _cancel and raises Cancelled instead of Error.
    /// </summary>
    private void CheckCancel()
    {
      if (_cancel) throw new Exception("The operation was cancelled");
    }

    private void UseDB(SqlCommand cd, string db)
    {
      if (cd == null)
      {
        throw new ArgumentNullException(nameof(cd));
      }
      if (string.IsNullOrWhiteSpace(db))
      {
        throw new ArgumentNullException(nameof(db));
      }

      try
      {
        Params[0] = db;
        // Database names cannot be passed as parameters, so the name is bracket-quoted into the
        // text.
        cd.CommandText = "USE " + EscapeSqlColumnOrTableName(db);
        cd.ExecuteNonQuery();
      }
      catch
      {
        // Every failure, including a missing database, is reported with this one message.
        throw new Exception("There was an error connecting to " + db);
      }
    }

    /// <summary>
    /// Wraps the name in brackets and doubles closing brackets, e.g. a]b becomes [a]]b]; null or
    /// empty input comes back unchanged.
    /// </summary>
    internal static string EscapeSqlColumnOrTableName(string name)
    {
      if (!string.IsNullOrEmpty(name))
      {
        name = string.Format("[{0}]", name.Replace("]", "]]"));
      }

      return name;
    }

    /// <summary>
    /// Truncating both values to dates makes the range whole days.
    /// </summary>
    private void InternalArchive(string conStr, string logDB, string archiveDB, DateTime fromDate, DateTime toDate)
    {
      fromDate = fromDate.Date;
      toDate = toDate.Date;

      using (var cn = new SqlConnection(conStr))
      using (SqlCommand cd = cn.CreateCommand())
      {
        try
        {
          // Reset at the start of each run, so a cancel requested before the run starts is
          // discarded.
          _cancel = false;
          m_ArchiveInfo = (string[])s_ArchiveSteps.Clone();
          cd.CommandTimeout = TimeOut;
          string QueryText = null;

          try
          {
            Params[0] = Environment.UserName;
            cn.Open();
            Params[0] = cn.Database;
            Params[1] = GetDBUserName(cn.ConnectionString);
          }
          catch (Exception ex)
          {
            m_ArchiveInfo = null;
            throw new Exception(ex.Message);
          }

          UseDB(cd, logDB);
          cd.CommandText = "SELECT COUNT(1) FROM sysobjects WHERE name = '_ArchiveTo'";
          int exist = (int)cd.ExecuteScalar();
          cd.CommandText = "SELECT Value FROM _Setting WHERE Name = 'Guid'";

          string LogDbGuid = (string)cd.ExecuteScalar();
          List<SqlParameter> initParams = new List<SqlParameter>();
          // The log database is initialized only when it has neither a Guid setting nor an
          // _ArchiveTo object. The new Guid goes to InitLogDB.sql as a parameter and is later
          // stamped into the archive database.
          if (string.IsNullOrWhiteSpace(LogDbGuid) && exist == 0)
          {
            LogDbGuid = Guid.NewGuid().ToString();
            QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.InitLogDB.sql", typeof(WorkflowArchiving).Namespace));
            initParams.Add(new SqlParameter("@Guid", LogDbGuid));

            try
            {
              cd.Transaction = cn.BeginTransaction();
              ExecuteScript(cd, QueryText, initParams);
              cd.Transaction.Commit();
            }
            catch (Exception ex)
            {
              m_ArchiveInfo = null;
              if (cd.Transaction != null) cd.Transaction.Rollback();
              throw new Exception("The following error occured while initializing the Log Database: " + ex.Message.ToString());
            }
          }
          CheckCancel();
          OnInfo(0, Action.Archive);

          UseDB(cd, archiveDB);
          cd.CommandText = "SELECT COUNT(1) FROM sysobjects WHERE name = '_ArchiveFrom'";
          exist = (int)cd.ExecuteScalar();

          if (exist == 0)
          {
            QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.Create.sql", typeof(WorkflowArchiving).Namespace));
            if (string.IsNullOrEmpty(QueryText))
            {
              throw new Exception("Create archive script could not be found.");
            }

            // Textual substitution with single quotes doubled, so the script receives the Guid as
            // a literal.
            QueryText = QueryText.Replace("@Guid", LogDbGuid.Replace("'", "''"));

            try
            {
              cd.Transaction = cn.BeginTransaction();
              ExecuteScript(cd, QueryText);
              cd.Transaction.Commit();
            }
            catch (Exception ex)
            {
              m_ArchiveInfo = null;
              if (cd.Transaction != null) cd.Transaction.Rollback();
              throw new Exception("The following error occured while creating the Archive Database: " + ex.Message.ToString());
            }
          }
          else
          {
            cd.CommandText = "SELECT Value FROM _Setting WHERE Name = 'Guid'";
            string value = (string)cd.ExecuteScalar();
            // An existing archive database must carry the same Guid as the log database, compared
            // case-insensitively; an empty value is accepted.
            if (!string.IsNullOrWhiteSpace(value) && !string.Equals(LogDbGuid, value, StringComparison.OrdinalIgnoreCase))
            {
              throw new Exception("The Archive Database contains archives from another K2 Log Database. Operation cancelled.");
            }

            QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.AlterRestoreDB.sql", typeof(WorkflowArchiving).Namespace));

            try
            {
              cd.Transaction = cn.BeginTransaction();
              ExecuteScript(cd, QueryText);
              cd.Transaction.Commit();
            }
            catch (Exception ex)
            {
              if (cd.Transaction != null) cd.Transaction.Rollback();
              throw new Exception("The following error occured while alteringt the Archive Database: " + ex.Message.ToString());
            }
          }

          CheckCancel();

          OnInfo(1, Action.Archive);

          // Everything from here to the commit runs in one transaction, so a failure rolls back
          // the index drops, design data, export and info updates together.
          try
          {
            cd.Transaction = cn.BeginTransaction();
            UseDB(cd, archiveDB);
            //Dropping indexes startswith _ and tablenames starting with _
            StringCollection DropIndexes = new StringCollection();
            // The bracketed underscores match a literal underscore, selecting IX_ indexes on
            // tables whose names start with an underscore.
            cd.CommandText = "SELECT OBJECT_NAME(ID), Name FROM SYSINDEXES WHERE NAME LIKE 'IX[_]%' AND OBJECT_NAME(ID)LIKE '[_]%'";
            SqlDataReader reader = cd.ExecuteReader();
            while (reader.Read())
              DropIndexes.Add(string.Format("DROP INDEX {0}.{1}", EscapeSqlColumnOrTableName(reader.GetString(0)), EscapeSqlColumnOrTableName(reader.GetString(1))));

            // The reader must be closed before the same connection can run the DROP commands.
            reader.Close();
            for (int i = 0; i < DropIndexes.Count; i++)
            {
              cd.CommandText = DropIndexes[i];
              cd.ExecuteNonQuery();
            }

            OnInfo(2, Action.Archive);

            UseDB(cd, logDB);
            QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.DesignData.sql", typeof(WorkflowArchiving).Namespace));
            if (string.IsNullOrEmpty(QueryText))
            {
              throw new Exception("Design data archive script could not be found.");
            }

            QueryText = QueryText.Replace("@ArchiveDB", EscapeSqlColumnOrTableName(archiveDB));
            ExecuteScript(cd, QueryText);

            OnInfo(3, Action.Archive);

            Guid archiveGuid = Guid.NewGuid();
            // Registers this archive run and returns its identity value, which the export script
            // later receives as @ArchiveID.
            cd.CommandText = string.Format("INSERT {0}.._ArchiveFrom VALUES(@ArchiveGuid, @LogDB, GETDATE(), @FromDate, @ToDate, 0) SELECT @@IDENTITY", EscapeSqlColumnOrTableName(archiveDB));
            cd.Parameters.AddWithValue("@ArchiveGuid", archiveGuid);
            cd.Parameters.AddWithValue("@LogDB", logDB);
            cd.Parameters.AddWithValue("@FromDate", fromDate);
            cd.Parameters.AddWithValue("@ToDate", toDate);
            string ArchiveID = cd.ExecuteScalar().ToString();
            cd.Parameters.Clear();
            QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.Archive.sql", typeof(WorkflowArchiving).Namespace));
            if (string.IsNullOrEmpty(QueryText))
            {
              throw new Exception("Archive script could not be found.");
            }

            QueryText = QueryText.Replace("@ArchiveDB", EscapeSqlColumnOrTableName(archiveDB));
            cd.Parameters.Add(new SqlParameter("@ArchiveID", ArchiveID));
            cd.Parameters.Add(new SqlParameter("@FromDate", fromDate));
            // The export script gets the day after toDate, e.g. day D becomes midnight of D+1,
            // while _ArchiveFrom and the info script receive toDate itself.
            cd.Parameters.Add(new SqlParameter("@ToDate", toDate.AddDays(1)));
            // Batches are run here rather than through ExecuteScript so the parameters above stay
            // attached and progress can be raised per table.
            StringCollection cmd = SplitScript(QueryText);
            for (int i = 0; i < cmd.Count; i++)
            {
              cd.CommandText = cmd[i];
              cd.CommandTimeout = TimeOut;
              cd.ExecuteNonQuery();
              // Progress fires after every second batch: i = 1 reports step 4 (Export ActInst), i
              // = 3 reports step 5, and so on.
              if (i % 2 == 1)
              {
                CheckCancel();
                OnInfo(((i - 1) / 2) + 4, Action.Archive);
              }
            }

            cd.Parameters.Clear();

            //update info records
            QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.ArchiveInfo.sql", typeof(WorkflowArchiving).Namespace));
            if (string.IsNullOrEmpty(QueryText))
            {
              throw new Exception("Archive info script could not be found.");
            }

            List<SqlParameter> infoParams = new List<SqlParameter>();
            infoParams.Add(new SqlParameter("@ArchiveDB", archiveDB));
            infoParams.Add(new SqlParameter("@LogDB", logDB));
            infoParams.Add(new SqlParameter("@ArchiveGuid", archiveGuid));
            infoParams.Add(new SqlParameter("@FromDate", fromDate));
            infoParams.Add(new SqlParameter("@ToDate", toDate));
            ExecuteScript(cd, QueryText, infoParams);

            CheckCancel();

            UseDB(cd, archiveDB);
            ExecuteScript(cd, GetResourceString(string.Format("{0}.Archiving.Resources.Indexes.sql", typeof(WorkflowArchiving).Namespace)));

            OnInfo(34, Action.Archive);

            UseDB(cd, archiveDB);
            QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.Tbl.sql", typeof(WorkflowArchiving).Namespace));
            if (string.IsNullOrEmpty(QueryText))
            {
              throw new Exception("Table script could not be found.");
            }

            ExecuteScript(cd, QueryText);

            OnInfo(35, Action.Archive);

            CheckCancel();

            QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.SP.sql", typeof(WorkflowArchiving).Namespace));
            if (string.IsNullOrEmpty(QueryText))
            {
              throw new Exception("Stored Procedure script could not be found.");
            }

            ExecuteScript(cd, QueryText);

            // This single commit covers everything since the index drops; Finish is raised only
            // after it.
            cd.Transaction.Commit();
            OnFinish();
          }
          catch (Exception ex)
          {
            m_ArchiveInfo = null;
            if (cd.Transaction != null) cd.Transaction.Rollback();
            throw ex;
          }
        }
        catch (Exception ex)
        {
          m_ArchiveInfo = null;
          // A cancel ends quietly with Cancelled and a null info list, so Archive then returns
          // null. Any other error goes to OnError, which throws.
          if (_cancel)
            OnCancelled();
          else
            OnError(ex.Message.ToString());
        }
      }
    }

    /// <summary>
    /// Runs synchronously and returns the step list, or null after a cancel. On error the list is
    /// cleared and the exception propagates.
    /// </summary>
    internal string[] Archive(string conStr, string logDB, string archiveDB, DateTime fromDate, DateTime toDate)
    {
      try
      {
        InternalArchive(conStr, logDB, archiveDB, fromDate, toDate);
        return ArchiveInfoList;
      }
      catch (Exception ex)
      {
        m_ArchiveInfo = null;
        throw ex;
      }
    }

    /// <summary>
    /// Mirrors the archive flow: verify the Guid in both databases, alter the archive database,
    /// then import and update the log database in one transaction.
    /// </summary>
    private void InternalRestore(string conStr, string logDB, string archiveDB, Guid archiveGuid)
    {
      using (var cn = new SqlConnection(conStr))
      using (SqlCommand cd = cn.CreateCommand())
      {
        try
        {
          _cancel = false;
          m_RestoreInfo = (string[])s_RestoreSteps.Clone();
          cd.CommandTimeout = TimeOut;
          string QueryText = null;

          try
          {
            Params[0] = Environment.UserName;
            cn.Open();
            Params[0] = cn.Database;
            Params[1] = GetDBUserName(cn.ConnectionString);
          }
          catch
          {
            m_RestoreInfo = null;
            throw new Exception("Unable to connect to SQL Server");
          }

          UseDB(cd, logDB);
          cd.Parameters.AddWithValue("@ArchiveGuid", archiveGuid);
          // The Guid must be recorded in the log database's ArchiveTo table. If the query fails,
          // exist stays 0 and the not-found error follows.
          cd.CommandText = "SELECT COUNT(*) FROM [ServerLog].[ArchiveTo] WHERE [Guid] = @ArchiveGuid";
          int exist = 0;

          try
          {
            exist = (int)cd.ExecuteScalar();
          }
          catch
          {
            m_RestoreInfo = null;
          }

          cd.Parameters.Clear();
          if (exist == 0)
            throw new Exception("Unable to find the ArchiveGuid in " + logDB);

          CheckCancel();
          OnInfo(0, Action.Restore);

          UseDB(cd, archiveDB);
          cd.Parameters.AddWithValue("@ArchiveGuid", archiveGuid);
          cd.CommandText = "SELECT ID FROM [_ArchiveFrom] WHERE Guid = @ArchiveGuid";
          int id = 0;

          try
          {
            // With no matching row ExecuteScalar returns null and the unboxing cast throws. The
            // catch leaves id at 0, which triggers the not-found error below.
            id = (int)cd.ExecuteScalar();
          }
          catch
          {
            m_RestoreInfo = null;
          }

          cd.Parameters.Clear();

          if (id == 0)
            throw new Exception("Unable to find the ArchiveGuid in " + archiveDB);

          CheckCancel();

          OnInfo(1, Action.Restore);

          // AlterRestoreDB.sql commits in its own transaction before the import starts, so it
          // stays applied even if the import is rolled back.
          QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.AlterRestoreDB.sql", typeof(WorkflowArchiving).Namespace));

          try
          {
            cd.Transaction = cn.BeginTransaction();
            UseDB(cd, archiveDB);
            ExecuteScript(cd, QueryText);
            cd.Transaction.Commit();
          }
          catch (Exception ex)
          {
            if (cd.Transaction != null) cd.Transaction.Rollback();
            throw new Exception("The following error occured while altering the Archive Database: " + ex.Message.ToString());
          }

          try
          {
            cd.Transaction = cn.BeginTransaction();
            UseDB(cd, archiveDB);

            QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.Import.sql", typeof(WorkflowArchiving).Namespace));
            if (string.IsNullOrEmpty(QueryText))
            {
              throw new Exception("Restore script could not be found.");
            }

            //insert @LogDB to avoid cross server problems
            QueryText = QueryText.Replace("@LogDB", EscapeSqlColumnOrTableName(logDB));
            // Both parameters stay on the command for every import batch.
            cd.Parameters.AddWithValue("@ArchiveID", id);
            cd.Parameters.AddWithValue("@ArchiveGuid", archiveGuid);
            StringCollection cmd = SplitScript(QueryText);
            for (int i = 0; i < cmd.Count; i++)
            {
              cd.CommandText = cmd[i];
              Params[0] = cd.CommandText;
              cd.CommandTimeout = TimeOut;
              Params[0] = cd.ExecuteNonQuery().ToString();
              //yes this is correct! Update operation is worth 2 insert or delete ops.
              if (i % 2 == 1)
              {
                CheckCancel();
                // Same pairing as in archiving: i = 1 reports step 2, i = 3 step 3, and so on.
                OnInfo(((i - 1) / 2) + 2, Action.Restore);
              }
            }

            cd.Parameters.Clear();

            QueryText = GetResourceString(string.Format("{0}.Archiving.Resources.AlterLogDB.sql", typeof(WorkflowArchiving).Namespace));
            //insert @LogDB to avoid cross server problems
            QueryText = QueryText.Replace("@LogDB", EscapeSqlColumnOrTableName(logDB));
            // Executed as one command without splitting, so this script cannot use GO separators.
            cd.CommandText = QueryText;
            cd.CommandTimeout = TimeOut;
            Params[0] = cd.ExecuteNonQuery().ToString();
            // Commits the import and the log database change together.
            cd.Transaction.Commit();
            OnFinish();
          }
          catch (Exception ex)
          {
            m_RestoreInfo = null;
            if (cd.Transaction != null) cd.Transaction.Rollback();
            throw ex;
          }
        }
        catch (Exception ex)
        {
          m_RestoreInfo = null;
          if (_cancel)
            OnCancelled();
          else
            OnError(ex.Message.ToString());
        }
      }
    }

    /// <summary>
    /// On a cancel the returned list is already null; errors propagate from OnError.
    /// </summary>
    internal string[] Restore(string ConStr, string LogDB, string ArchiveDB, Guid ArchiveGuid)
    {
      InternalRestore(ConStr, LogDB, ArchiveDB, ArchiveGuid);
      return RestoreInfoList;
    }

    private string GetResourceString(string res)
    {
      // The name is the namespace plus Archiving.Resources plus the file name. A missing resource
      // gives a null stream, which the StreamReader constructor rejects.
      using (StreamReader sR = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(res)))
      {
        return sR.ReadToEnd();
      }
    }
    private string GetDBUserName(string ConnString)
    {
      // If the connection string contains sspi past its first character, the Windows account name
      // is returned. Otherwise the first segment starting with uid= or userid= (any case) gives
      // the text after its first '='. For example, Server=s;uid=app;pwd=p yields app, and no match
      // yields an empty string.
      if (ConnString.ToLower().IndexOf("sspi") > 0)
        return Environment.UserName.Trim();
      else
      {
        string[] parts = ConnString.Split(';');
        string ret = "";
        foreach (var part in parts)
        {
          if (part.ToLower().StartsWith("uid=") || part.ToLower().StartsWith("userid="))
          {
            ret = part.Split('=')[1].ToString();
            break;
          }
        }
        return ret;
      }
    }

    ~WorkflowArchiving()
    {

    }

    /// <summary>
    /// Detaches all handlers and clears the lists, so ArchiveInfoList and RestoreInfoList return
    /// null afterwards.
    /// </summary>
    public void Dispose()
    {
      Info = null;
      Cancelled = null;
      Finish = null;
      Error = null;
      Params = null;
      m_ArchiveInfo = null;
      m_RestoreInfo = null;
    }
  }
}
