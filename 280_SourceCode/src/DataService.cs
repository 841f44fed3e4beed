/*
 * Implements IDataService as the workflow server's data-access layer. Most methods pass their
 * arguments straight to the matching static K2Sql call. The process-set threshold, server
 * threshold and worklist header methods work differently: each opens its own Dac through
 * CreateDac, using the provider held in m_Provider and the "WorkflowServerDB" connection, and
 * calls a stored procedure in the [Server] schema. A SqlException from any of these is turned into
 * logger message 24129 carrying the SQL error text. The trailing `return false` or `return null`
 * after such a block runs only if the logger call returns instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;

using SourceCode.Data;
using SourceCode.KO;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using SourceCode.Data.Sql;
using WorkflowAttachment = SourceCode.KO.WorkflowAttachment;
using WorkflowComment = SourceCode.KO.WorkflowComment;

internal class DataService : IDataService
{
  private SourceCode.Data.IDataAccessProvider m_Provider;

  internal DataService()
  {
    // The parameterless constructor always uses the default SQL provider; the other constructor
    // lets callers supply a different IDataAccessProvider.
    m_Provider = SqlDataAccessProvider.Default;
  }

  internal DataService(SourceCode.Data.IDataAccessProvider provider)
  {
    // A null provider is rejected here so that CreateDac is never handed a null provider.
    if (provider == null) {
      throw new ArgumentNullException("provider");
    }
    m_Provider = provider;
  }

  public virtual bool HasUserParticipatedInProcInst(int ProcInstID, string userName)
  {
    return K2Sql.HasUserParticipatedInProcInst(ProcInstID, userName);
  }

  public virtual int GetPSIDFromPIID(int piid)
  {
    return K2Sql.GetPSIDFromPIID(piid);
  }

  public virtual string ViewProcInst(int procInstId, ViewData viewData)
  {
    return K2Sql.ViewProcInst(procInstId, viewData);
  }

  public virtual void CreateRunAsEntry(ValueType ObjectUID, ValueType UserUID, int ProcID)
  {
    K2Sql.CreateRunAsEntry(ObjectUID, UserUID, ProcID);
  }

  public virtual void DeleteRunAsEntry(ValueType ObjectUID, int ProcID)
  {
    K2Sql.DeleteRunAsEntry(ObjectUID, ProcID);
  }

  public virtual void RemoveProcess(int procid, bool adunload)
  {
    K2Sql.RemoveProcess(procid, adunload);
  }

  public virtual SourceCode.KO.Process GetProcess(int ProcID)
  {
    return K2Sql.GetProcess(ProcID);
  }

  public virtual void ClusterBroadcast(int ServerID, ArchiveX ar)
  {
    // The archive is flattened with GetBytes before the broadcast, so `ar` must not be null.
    K2Sql.ClusterBroadcast(ServerID, ar.GetBytes());
  }

  public virtual SourceCode.KO.ProcessInstance LoadProcInstFromDB(int piid)
  {
    return K2Sql.LoadProcInstFromDB(piid);
  }

  public virtual int GetProcInstServerId(int piid)
  {
    return K2Sql.GetProcInstServerId(piid);
  }

  public virtual void OpenWorklistItem(
      string sn,
      string platform,
      bool alloc,
      bool ignorestatus,
      SourceCode.KO.User openuser,
      string groups,
      string sharer,
      out int result,
      out SourceCode.Workflow.Client.WorklistItem wi)
  {
    // Only the platform is normalised: null becomes an empty string. Every other argument,
    // including a null group or sharer string, is passed on unchanged, and both out values come
    // from K2Sql.
    string _platform = platform ?? string.Empty;
    K2Sql.OpenWorklistItem(sn
        , _platform
        , alloc
        , ignorestatus
        , openuser
        , groups
        , sharer
        , out result
        , out wi
    );
  }

  public virtual WorkflowComment AddComment(int procInstId, int actInstDestId, string fqn, string createdBy, DateTime createdDate, string message)
  {
    return K2Sql.AddComment(procInstId, actInstDestId, fqn, createdBy, createdDate, message);
  }

  public virtual WorkflowAttachment AddAttachment(int procInstId, int actInstDestId, string fqn, string createdBy, DateTime createdDate, string fileName, byte[] content)
  {
    return K2Sql.AddAttachment(procInstId, actInstDestId, fqn, createdBy, createdDate, fileName, content);
  }

  public virtual WorkflowComments GetComments(int procInstId, int actInstDestId)
  {
    return K2Sql.GetComments(procInstId, actInstDestId);
  }

  public virtual WorkflowAttachments GetAttachments(int procInstId, int actInstDestId, bool includeFile)
  {
    return K2Sql.GetAttachments(procInstId, actInstDestId, includeFile);
  }

  public virtual WorkflowAttachment GetAttachment(int id, bool includeFile)
  {
    return K2Sql.GetAttachment(id, includeFile);
  }

  public virtual WorkflowAttachment UploadAttachmentContent(int attachmentId, byte[] content, string fqn)
  {
    return K2Sql.UploadAttachmentContent(attachmentId, content, fqn);
  }

  public virtual ProcInstStateCollection LoadProcInstItemTypeState(int procInstID, IEnumerable<int> excludeItemIds, ItemStateType itemType)
  {
    return K2Sql.LoadProcInstItemTypeState(procInstID, excludeItemIds, itemType);
  }

  public virtual bool SetProcSetThreshold(int psid, IProcSetThreshold threshold)
  {
    if (threshold == null) {
      // A null threshold raises ArgumentOutOfRangeException rather than ArgumentNullException, so
      // callers that catch by exception type must allow for this.
      throw new ArgumentOutOfRangeException("threshold");
    }
    using (var d = this.CreateDac()) {
      try {
        // Durations are stored as tick counts; for example, a 1-minute window is sent as
        // 600,000,000. The procedure's scalar result is mapped to a success flag: 0 gives true and
        // any other value gives false.
        return d.ExecuteScalar<int>(
          "[Server].[kSetProcSetConfig]",
          "ProcSetID", psid,
          "ProcInstCount", threshold.ProcInstCountLimit,
          "ProcInstTimespan", threshold.ProcInstCountDuration.Ticks,
          "ActInstCount", threshold.ActInstCountLimit,
          "ActInstTimespan", threshold.ActInstCountDuration.Ticks
          ) == 0 ? true : false;
      }
      catch (SqlException ex) {
        string[] args = new string[1];
        args[0] = ex.Message.ToString();
        K2Server.GetLogger().ThrowLogMessage("DataService.SetProcSetThreshold", 24129, args, ex);
      }
    }
    return false;
  }

  public virtual IProcSetThreshold GetProcSetThreshold(int psid)
  {
    IDataReader r = null;
    using (var d = this.CreateDac()) {
      try {
        r = d.ExecuteReader(
          "[Server].[kGetProcSetConfig]",
          "ProcSetID", psid
          );
        // Column 0 is not read. A NULL in column 1 means no threshold is stored for this process
        // set, and the method returns null. Otherwise columns 1 to 4 hold the two counts as Int32
        // and the two durations as Int64 ticks.
        if (r.Read()) {
          if (r.IsDBNull(1)) {
            return null;
          }
          else {
            var piCount = r.GetInt32(1);
            var piTimespan = TimeSpan.FromTicks(r.GetInt64(2));
            var aiCount = r.GetInt32(3);
            var aiTimespan = TimeSpan.FromTicks(r.GetInt64(4));
            // The ProcSetThreshold constructor rejects any count or duration that is zero or less.
            // A stored zero therefore raises ArgumentOutOfRangeException here, and the
            // SqlException handler below does not catch it.
            return new ProcSetThreshold(piCount, piTimespan, aiCount, aiTimespan, false);
          }
        }
        else {
          // When the procedure returns no row at all, the process set ID is reported through
          // message 28089.
          var args = new string[1];
          args[0] = psid.ToString();
          K2Server.GetLogger().ThrowLogMessage("DataService.GetProcSetThreshold", 28089, args);
        }
      }
      catch (SqlException ex) {
        string[] args = new string[1];
        args[0] = ex.Message.ToString();
        K2Server.GetLogger().ThrowLogMessage("DataService.GetProcSetThreshold", 24129, args, ex);
      }
      finally {
        // The reader is disposed in the finally block, before the using block disposes the Dac
        // that produced it.
        if (r != null) {
          r.Dispose();
        }
      }
    }
    return null;
  }

  public virtual void ClearProcSetThreshold(int psid)
  {
    using (var d = this.CreateDac()) {
      try {
        d.ExecuteNonQuery(
          "[Server].[kClearProcSetConfig]",
          "ProcSetID", psid
          );
      }
      catch (SqlException ex) {
        string[] args = new string[1];
        args[0] = ex.Message.ToString();
        K2Server.GetLogger().ThrowLogMessage("DataService.ClearProcSetThreshold", 24129, args, ex);
      }
    }
  }

  public virtual void SetServerThreshold(IProcSetThreshold threshold)
  {
    if (threshold == null) {
      throw new ArgumentOutOfRangeException("threshold");
    }
    // The four values are saved as name/value strings, with durations written as tick counts; for
    // example, a 1-hour window becomes "36000000000". Dictionary.Add throws on a duplicate key, so
    // each setting name must appear only once.
    var a = new Dictionary<string, string>();
    a.Add("ProcSet.DefaultProcInstCount", threshold.ProcInstCountLimit.ToString());
    a.Add("ProcSet.DefaultProcInstTimespan", threshold.ProcInstCountDuration.Ticks.ToString());
    a.Add("ProcSet.DefaultActInstCount", threshold.ActInstCountLimit.ToString());
    a.Add("ProcSet.DefaultActInstTimespan", threshold.ActInstCountDuration.Ticks.ToString());
    var b = new ServerSettingArray(a);
    using (var d = this.CreateDac()) {
      try {
        d.ExecuteNonQuery(
          "[Server].[kServerSettingsSave]",
          "Settings", b
          );
      }
      catch (SqlException ex) {
        string[] args = new string[1];
        args[0] = ex.Message.ToString();
        K2Server.GetLogger().ThrowLogMessage("DataService.SetServerThreshold", 24129, args, ex);
      }
    }
  }

  public virtual IWorklistItemContextBase GetWorklistBaseData(int piid, int aidid)
  {
    IDataReader r = null;
    using (var d = this.CreateDac()) {
      try {
        r = d.ExecuteReader(
          "[Server].[kGetWorklistHeaderBaseDetails]",
          "ProcInstID", piid,
          "ActInstDestID", aidid
          );
        // The result stays null when the header query returns no row, and the event-action result
        // set is read only when a header row exists.
        IWorklistItemContextBase result = null;
        if (r.Read()) {
          var procName = r.GetString(0);
          var procFolio = r.GetString(1);
          var actName = r.GetString(2);
          result = new WorklistItemContextBase(procName, procFolio, actName);
          // The second result set lists the event actions, one per row: name, metadata and whether
          // the action is batchable. Each action is appended to the new context in the order the
          // rows arrive.
          if (r.NextResult()) {
            while (r.Read()) {
              var n = r.GetString(0);
              var md = r.GetString(1);
              var b = r.GetBoolean(2);
              var ea = new EventAction();
              ea.m_Name = n;
              ea.m_MetaData = md;
              ea.m_Batchable = b;
              ((WorklistItemContextBase)result).EventActions.Add(ea);
            }
          }
        }
        return result;
      }
      catch (SqlException ex) {
        string[] args = new string[1];
        args[0] = ex.Message.ToString();
        K2Server.GetLogger().ThrowLogMessage("DataService.GetWorklistBaseData", 24129, args, ex);
      }
      finally {
        if (r != null) {
          r.Dispose();
        }
      }
    }
    return null;
  }

  internal Dac CreateDac()
  {
    try {
      // A new Dac is built on every call, so each calling method owns its connection object and
      // releases it through its own using block.
      var s = new DacSettings(m_Provider, "WorkflowServerDB");
      s.UseThreadUserForConnection = false;
      return s.Create();
    }
    catch (Exception ex) {
      // A creation failure is logged twice under "K2Sql.OpenConnection": first as an exception
      // entry with code 1, then as message 24129. Null is returned only if that second call
      // returns instead of throwing.
      string[] args = new string[1];
      args[0] = ex.Message;
      K2Server.GetLogger().LogExceptionMsg("K2Sql.OpenConnection", 1, args, ex);
      args = new string[1];
      args[0] = ex.Message.ToString();
      K2Server.GetLogger().ThrowLogMessage("K2Sql.OpenConnection", 24129, args);
    }
    return null;
  }
}
