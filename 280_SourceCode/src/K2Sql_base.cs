/*
 * Saves a process instance and everything hanging off it to SQL Server in one transaction per
 * attempt. SaveProcInst opens a connection and transaction and passes one fresh ArchiveX buffer to
 * many Log* calls for the instance, its activity instances, slots, lines, destinations, events,
 * escalations and audits. It writes field sets with SaveFields and SaveFieldsOnDemand, and calls
 * SaveIPC, SaveWorklist, SaveServerList, SaveAsync and SaveProcInstDestQueues on the same
 * connection and transaction. It then hands the buffer bytes to kProcInstSave or kProcInstFinish,
 * chosen by status, and commits. A failure rolls back and retries up to three attempts, while
 * CreateAsyncItem uses its own connection so it can write even after a rollback.
 */
using Microsoft.SqlServer.Server;
using SourceCode.KO;
using SourceCode.Workflow.Runtime;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

internal partial class K2Sql : K2SqlShared
{
    /// <summary>
    /// Writes the instance's pending IPC send, IPC return and IPC removals through the caller's
    /// connection and transaction. There is no catch here, so any SQL error goes up to
    /// SaveProcInst, which rolls back everything written in that attempt.
    /// </summary>
    internal static void SaveIPC(SqlConnection cn, SqlTransaction st, ProcessInstance pi)
    {
        SqlCommand sqlCommand;
        // A null _IPC means no outgoing IPC, and an already serialized one is not written again,
        // so only a new send reaches kIPCCreate.
        if (pi._IPC != null)
        {
            IPC ipc = pi._IPC;
            if (!ipc.m_Serialized)
            {
                sqlCommand = null;
                try
                {
                    sqlCommand = K2SqlShared.CreateCommand("[Server].[kIPCCreate]", cn, st);
                    sqlCommand.Parameters.AddWithValue("@Name", ipc.m_Name);
                    sqlCommand.Parameters.AddWithValue("@SrcProcID", pi.m_Process.m_ID);
                    sqlCommand.Parameters.AddWithValue("@SrcProcInstID", ipc.m_SrcProcInstID);
                    sqlCommand.Parameters.AddWithValue("@SrcEventInstID", ipc.m_SrcEventInstID);
                    sqlCommand.Parameters.AddWithValue("@DstGuid", ipc.m_DstGuid);
                    sqlCommand.Parameters.AddWithValue("@DstUser", ipc.m_DstUser);
                    sqlCommand.Parameters.AddWithValue("@DstServer", ipc.m_DstServer);
                    sqlCommand.Parameters.AddWithValue("@DstPort", ipc.m_DstPort);
                    sqlCommand.Parameters.AddWithValue("@DstConStr", ipc.m_DstConStr);
                    sqlCommand.Parameters.AddWithValue("@DstProc", ipc.m_DstProcess);
                    sqlCommand.Parameters.AddWithValue("@DstFolio", ipc.m_DstFolio);
                    sqlCommand.Parameters.AddWithValue("@DstSync", ipc.m_DstSync);
                    // Both field sets go over as byte arrays from GetBytes, which replace the
                    // parameter's initial value.
                    sqlCommand.Parameters.AddWithValue("@OutFields", SqlDbType.Binary).Value = ipc.m_OutFields.GetBytes();
                    sqlCommand.Parameters.AddWithValue("@InFields", SqlDbType.Binary).Value = ipc.m_InFields.GetBytes();
                    sqlCommand.Parameters.AddWithValue("@Status", ipc.m_Status);
                    sqlCommand.Parameters.AddWithValue("@Type", IPCType.IPCSend);
                    sqlCommand.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                    sqlCommand.Parameters.AddWithValue("@TerminateOption", ipc.TerminateOption);
                    // The scalar result of kIPCCreate becomes the IPC's ID, so later code sees the
                    // stored row's ID.
                    ipc.m_ID = K2SqlShared.ExecuteScalar(sqlCommand);
                }
                finally
                {
                    sqlCommand?.Dispose();
                }
            }
        }
        if (pi._IPCReturn != null)
        {
            IPCReturn iPCReturn = pi._IPCReturn;
            // The destination instance ID is set before the serialized check so both the create
            // and the save branch use this instance's ID.
            iPCReturn.m_DstProcInstID = pi.m_ID;
            // A new return is created with status Received. An already stored return is written
            // only when m_Modified is set, and then with status Ready and type IPCReturn. A
            // stored, unmodified return causes no command.
            if (!iPCReturn.m_Serialized)
            {
                SqlCommand sqlCommand2 = null;
                try
                {
                    sqlCommand2 = K2SqlShared.CreateCommand("[Server].[kIPCReturnCreate]", cn, st);
                    sqlCommand2.Parameters.AddWithValue("@DstProcInstID", pi.m_ID);
                    sqlCommand2.Parameters.AddWithValue("@DstGuid", iPCReturn.m_DstGuid);
                    sqlCommand2.Parameters.AddWithValue("@DstProcID", pi.m_Process.m_ID);
                    sqlCommand2.Parameters.AddWithValue("@DstFolio", pi.m_Folio);
                    sqlCommand2.Parameters.AddWithValue("@DstUser", iPCReturn.m_DstUser);
                    sqlCommand2.Parameters.AddWithValue("@SrcServer", iPCReturn.m_SrcServer);
                    sqlCommand2.Parameters.AddWithValue("@SrcPort", iPCReturn.m_SrcPort);
                    sqlCommand2.Parameters.AddWithValue("@SrcProcInstID", iPCReturn.m_SrcProcInstID);
                    sqlCommand2.Parameters.AddWithValue("@SrcEventInstID", iPCReturn.m_SrcEventInstID);
                    sqlCommand2.Parameters.AddWithValue("@InFields", SqlDbType.Image).Value = iPCReturn.m_InFields.GetBytes();
                    sqlCommand2.Parameters.AddWithValue("@Status", IPCReturnStatus.Received);
                    sqlCommand2.ExecuteNonQuery();
                }
                finally
                {
                    sqlCommand2?.Dispose();
                }
            }
            else if (iPCReturn.m_Modified)
            {
                SqlCommand sqlCommand3 = null;
                try
                {
                    sqlCommand3 = K2SqlShared.CreateCommand("[Server].[kIPCReturnSave]", cn, st);
                    sqlCommand3.Parameters.AddWithValue("@DstProcInstID", iPCReturn.m_DstProcInstID);
                    sqlCommand3.Parameters.AddWithValue("@DstFolio", iPCReturn.m_DstFolio);
                    sqlCommand3.Parameters.AddWithValue("@InFields", SqlDbType.Image).Value = iPCReturn.m_InFields.GetBytes();
                    sqlCommand3.Parameters.AddWithValue("@Status", IPCReturnStatus.Ready);
                    sqlCommand3.Parameters.AddWithValue("@Type", IPCType.IPCReturn);
                    sqlCommand3.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                    sqlCommand3.ExecuteNonQuery();
                }
                finally
                {
                    sqlCommand3?.Dispose();
                }
            }
        }
        // Zero in _RemoveIPC means no IPC removal is pending, and any other value is passed as the
        // ID to kIPCRemoveStart together with this server's ID.
        if (pi._RemoveIPC != 0)
        {
            SqlCommand sqlCommand4 = null;
            try
            {
                sqlCommand4 = K2SqlShared.CreateCommand("[Server].[kIPCRemoveStart]", cn, st);
                sqlCommand4.Parameters.AddWithValue("@ID", pi._RemoveIPC);
                sqlCommand4.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                sqlCommand4.ExecuteNonQuery();
            }
            finally
            {
                sqlCommand4?.Dispose();
            }
        }
        // One kIPCEventRemove call is made per listed event instance ID, each on a new command
        // that is disposed before the next. An empty list makes no calls.
        if (pi._RemoveIPCEventInsts != null)
        {
            for (int i = 0; i < pi._RemoveIPCEventInsts.Count; i++)
            {
                int num = pi._RemoveIPCEventInsts[i];
                sqlCommand = null;
                try
                {
                    sqlCommand = K2SqlShared.CreateCommand("[Server].[kIPCEventRemove]", cn, st);
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    sqlCommand.Parameters.AddWithValue("@SrcProcInstID", pi.ID);
                    sqlCommand.Parameters.AddWithValue("@SrcEvtInstID", num);
                    K2SqlShared.ExecuteScalar(sqlCommand);
                }
                finally
                {
                    sqlCommand?.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Builds and stores one save of the whole process instance, retrying the full attempt on
    /// failure. Each attempt gets a new connection, transaction and ArchiveX buffer, and the
    /// finally block releases them. The state collection is created once, outside the loop, and is
    /// disposed only when the loop ends.
    /// </summary>
    internal static void SaveProcInst(ProcessInstance pi)
    {
        // Declared outside the loop so the finally block can dispose whichever buffer the current
        // attempt created.
        ArchiveX archiveX = null;
        // num is the maximum number of attempts and num2 counts failed ones. With 3, the third
        // failure stops the loop instead of waiting and retrying.
        int num = 3;
        int num2 = 0;
        using (ProcInstStateCollection procInstStateCollection = new ProcInstStateCollection())
        {
            while (true)
            {
                SqlConnection sqlConnection = null;
                SqlTransaction sqlTransaction = null;
                try
                {
                    sqlConnection = K2SqlShared.OpenConnection();
                    sqlTransaction = K2SqlShared.BeginTransaction(sqlConnection);
                    archiveX = new ArchiveX();
                    // Every ArchiveX in this method gets AddVersion(31) before any entry is logged
                    // into it.
                    archiveX.AddVersion(31);
                    LogProcInstSave(pi, archiveX);
                    // The revision entry is logged once per change of executing process. The flag
                    // is cleared only once the save is stored, so a retry logs it again in its
                    // fresh buffer.
                    if (pi.m_ProcIDUpdated)
                    {
                        LogProcInstRevision(pi.m_ExecutingProcID, archiveX);
                    }
                    // The PID and PIX save and audit calls for the instance itself come before any
                    // child item.
                    LogPIDSave(pi, archiveX);
                    LogPIXSave(pi, archiveX);
                    LogPIDAudit(pi, archiveX);
                    LogPIXAudit(pi, archiveX);
                    WorkflowComments unsavedComments = pi.m_UnsavedComments;
                    // Comments and attachments are logged only when the pending collection exists
                    // and has at least one entry.
                    if (unsavedComments != null && unsavedComments.Count > 0)
                    {
                        LogProcInstCommentCreate(pi, archiveX);
                    }
                    WorkflowAttachments unsavedAttachments = pi.m_UnsavedAttachments;
                    if (unsavedAttachments != null && unsavedAttachments.Count > 0)
                    {
                        LogProcInstAttachmentCreate(pi, archiveX);
                    }
                    // Field rows are written only if either field set reports a change. The code 1
                    // passed here is used for every process-instance field call in this method.
                    if (pi.m_DataFields.IsModified() || pi.m_XmlFields.IsModified())
                    {
                        SaveFields(sqlConnection, sqlTransaction, 1, create: false, pi.m_ID, pi._FieldID, pi.m_DataFields, pi.m_XmlFields);
                    }
                    // On-demand fields are skipped once the instance is Completed or Terminated,
                    // matching the later switch from kProcInstSave to kProcInstFinish.
                    if (pi.Status != ProcInstStatus.Completed && pi.Status != ProcInstStatus.Terminated)
                    {
                        SaveFieldsOnDemand(sqlConnection, sqlTransaction, create: false, pi.m_ID, pi.m_DataFields, pi.m_XmlFields);
                    }
                    // Each activity instance is handled in three steps: create it or save its
                    // changes, possibly collect its archived state, and then remove its live row
                    // if that state was collected.
                    foreach (ActivityInstance i in pi.m_ActInsts)
                    {
                        // A new activity instance gets a create entry and create-mode field
                        // writes. Its slots are not visited here, since the slot loop below runs
                        // only for instances that are already serialized.
                        if (!i.m_Serialized)
                        {
                            LogActInstCreate(i, archiveX);
                            SaveFields(sqlConnection, sqlTransaction, 2, create: true, pi.m_ID, i.m_FieldID, i.m_DataFields, i.m_XmlFields);
                            SaveFieldsOnDemand(sqlConnection, sqlTransaction, create: true, pi.m_ID, i.m_DataFields, i.m_XmlFields);
                            LogAIDCreate(i, archiveX);
                            LogAIXCreate(i, archiveX);
                        }
                        else
                        {
                            // Only the activity instance entry itself depends on m_Modified. The
                            // AID and AIX save and audit calls run for every serialized instance,
                            // and on-demand fields are always written.
                            if (i.m_Modified)
                            {
                                LogActInstSave(i, archiveX);
                            }
                            LogAIDSave(i, archiveX);
                            LogAIXSave(i, archiveX);
                            LogAIDAudit(i, archiveX);
                            LogAIXAudit(i, archiveX);
                            if (i.m_DataFields.IsModified() || i.m_XmlFields.IsModified())
                            {
                                SaveFields(sqlConnection, sqlTransaction, 2, create: false, pi.m_ID, i.m_FieldID, i.m_DataFields, i.m_XmlFields);
                            }
                            SaveFieldsOnDemand(sqlConnection, sqlTransaction, create: false, pi.m_ID, i.m_DataFields, i.m_XmlFields);
                            for (int j = 0; j < i.WorklistSlots.Count; j++)
                            {
                                Slot slot = i.WorklistSlots[j];
                                // A new slot is created with field code 4 and its AISD and AISX
                                // create entries. The continue skips the save and audit steps,
                                // which apply only to slots already stored.
                                if (!slot.m_Serialized)
                                {
                                    LogActInstSlotCreate(slot, archiveX);
                                    SaveFields(sqlConnection, sqlTransaction, 4, create: true, pi.ID, slot.m_FieldID, slot.m_DataFields, slot.m_XmlFields);
                                    SaveFieldsOnDemand(sqlConnection, sqlTransaction, create: true, pi.ID, slot.m_DataFields, slot.m_XmlFields);
                                    LogAISDCreate(slot, archiveX);
                                    LogAISXCreate(slot, archiveX);
                                    continue;
                                }
                                if (slot.m_Modified)
                                {
                                    LogActInstSlotSave(slot, archiveX);
                                }
                                LogAISDSave(slot, archiveX);
                                LogAISXSave(slot, archiveX);
                                LogAISDAudit(slot, archiveX);
                                LogAISXAudit(slot, archiveX);
                                if (slot.m_DataFields.IsModified() || slot.m_XmlFields.IsModified())
                                {
                                    SaveFields(sqlConnection, sqlTransaction, 4, create: false, pi.ID, slot.m_FieldID, slot.m_DataFields, slot.m_XmlFields);
                                }
                                SaveFieldsOnDemand(sqlConnection, sqlTransaction, create: false, pi.ID, slot.m_DataFields, slot.m_XmlFields);
                            }
                        }

                        // An instance that must keep its state is never archived or removed, so
                        // the rest of this iteration is skipped for it.
                        if (i.MustKeepState)
                        {
                            continue;
                        }
                        ProcInstStateItem procInstStateItem = null;
                        // When the instance is not yet archived, each start line instance and then
                        // the activity itself is marked Archived and saved into its own small
                        // ArchiveX, version 31. Each of those is added to the collection as a Line
                        // or Activity item. procInstStateItem ends up holding the activity's item.
                        if (!i.Archived)
                        {
                            SourceCode.KO.LineInstances startLineInsts = i.m_StartLineInsts;
                            if (startLineInsts.Count >= 1)
                            {
                                foreach (SourceCode.KO.LineInstance item in startLineInsts)
                                {
                                    ArchiveX archiveX2 = new ArchiveX();
                                    archiveX2.AddVersion(31);
                                    item.Archived = true;
                                    // Update and Reset are called on each per-item buffer after
                                    // Save and before it is stored in the state item. The main
                                    // buffer later follows the same order.
                                    item.Save(archiveX2);
                                    archiveX2.Update();
                                    archiveX2.Reset();
                                    procInstStateItem = new ProcInstStateItem(item.m_ID, ItemStateType.Line, item.Line.m_ID, archiveX2);
                                    procInstStateCollection.Add(procInstStateItem);
                                }
                            }
                            ArchiveX archiveX3 = new ArchiveX();
                            archiveX3.AddVersion(31);
                            i.Archived = true;
                            i.Save(archiveX3);
                            archiveX3.Update();
                            archiveX3.Reset();
                            procInstStateItem = new ProcInstStateItem(i.ID, ItemStateType.Activity, i.Activity.m_ID, archiveX3);
                            procInstStateCollection.Add(procInstStateItem);
                        }
                        // If nothing was added in this pass, an item with an empty ArchiveX is
                        // built only as a lookup key for this activity instance.
                        if (procInstStateItem == null)
                        {
                            procInstStateItem = new ProcInstStateItem(i.ID, ItemStateType.Activity, i.Activity.m_ID, new ArchiveX());
                        }
                        // The live activity row is removed only when the collection holds a
                        // matching item as judged by ContainsObject. An instance archived in this
                        // pass always matches, because its own item was just added.
                        if (!procInstStateCollection.ContainsObject(procInstStateItem))
                        {
                            continue;
                        }
                        SqlCommand sqlCommand = null;
                        try
                        {
                            sqlCommand = K2SqlShared.CreateCommand("[Server].[kActInstRemove]", sqlConnection, sqlTransaction);
                            sqlCommand.CommandType = CommandType.StoredProcedure;
                            sqlCommand.Parameters.AddWithValue("@ProcInstID", pi.ID);
                            sqlCommand.Parameters.AddWithValue("@ActInstID", i.m_ID);
                            sqlCommand.Parameters.AddWithValue("@ActInstFieldID", i.m_FieldID);
                            K2SqlShared.ExecuteScalar(sqlCommand);
                        }
                        finally
                        {
                            sqlCommand?.Dispose();
                        }
                    }
                    // A line instance gets a create entry when new, a save entry only when already
                    // stored and modified, and nothing otherwise.
                    foreach (SourceCode.KO.LineInstance current in pi.m_LineInsts)
                    {
                        if (!current.m_Serialized)
                        {
                            LogLineInstCreate(current, archiveX);
                        }
                        else if (current.m_Modified)
                        {
                            LogLineInstSave(current, archiveX);
                        }
                    }
                    // Destinations follow the activity pattern, using field code 3 for their field
                    // writes, AIDD and AIDX entries, and a save entry only when IsModified is
                    // true.
                    foreach (ActivityInstanceDestination current2 in pi.m_ActInstDests)
                    {
                        if (!current2.IsSerialized())
                        {
                            LogActInstDestCreate(current2, archiveX);
                            SaveFields(sqlConnection, sqlTransaction, 3, create: true, pi.m_ID, current2.m_FieldID, current2.m_DataFields, current2.m_XmlFields);
                            SaveFieldsOnDemand(sqlConnection, sqlTransaction, create: true, pi.m_ID, current2.m_DataFields, current2.m_XmlFields);
                            LogAIDDCreate(current2, archiveX);
                            LogAIDXCreate(current2, archiveX);
                        }
                        else
                        {
                            if (current2.IsModified())
                            {
                                LogActInstDestSave(current2, archiveX);
                            }
                            LogAIDDSave(current2, archiveX);
                            LogAIDXSave(current2, archiveX);
                            LogAIDDAudit(current2, archiveX);
                            LogAIDXAudit(current2, archiveX);
                            if (current2.m_DataFields.IsModified() || current2.m_XmlFields.IsModified())
                            {
                                SaveFields(sqlConnection, sqlTransaction, 3, create: false, pi.m_ID, current2.m_FieldID, current2.m_DataFields, current2.m_XmlFields);
                            }
                            SaveFieldsOnDemand(sqlConnection, sqlTransaction, create: false, pi.m_ID, current2.m_DataFields, current2.m_XmlFields);
                        }
                        // A lookup key for the destination's activity instance decides removal.
                        // The destination row goes only if that activity's state is in the
                        // collection and the activity is not required to keep state.
                        ProcInstStateItem obj = new ProcInstStateItem(current2.m_ActInst.ID, ItemStateType.Activity, current2.m_ActInst.Activity.m_ID, new ArchiveX());
                        if (procInstStateCollection.ContainsObject(obj) && !current2.m_ActInst.MustKeepState)
                        {
                            SqlCommand sqlCommand2 = null;
                            try
                            {
                                sqlCommand2 = K2SqlShared.CreateCommand("[Server].[kActInstDestRemove]", sqlConnection, sqlTransaction);
                                sqlCommand2.CommandType = CommandType.StoredProcedure;
                                sqlCommand2.Parameters.AddWithValue("@ProcInstID", pi.ID);
                                sqlCommand2.Parameters.AddWithValue("@ActInstDestID", current2.m_FieldID);
                                K2SqlShared.ExecuteScalar(sqlCommand2);
                            }
                            finally
                            {
                                sqlCommand2?.Dispose();
                            }
                        }
                    }
                    // Event instances are logged the same way as line instances: a create entry
                    // when new, a save entry when modified.
                    foreach (EventInstance current3 in pi.m_EventInsts)
                    {
                        if (!current3.m_Serialized)
                        {
                            LogEventInstCreate(current3, archiveX);
                        }
                        else if (current3.m_Modified)
                        {
                            LogEventInstSave(current3, archiveX);
                        }
                    }
                    // These helpers write their own rows on the same connection and transaction,
                    // so a failure in any of them rolls back the whole attempt, including field
                    // writes made above.
                    SaveIPC(sqlConnection, sqlTransaction, pi);
                    SaveWorklist(sqlConnection, sqlTransaction, pi);
                    SaveServerList(sqlConnection, sqlTransaction, pi);
                    SaveAsync(sqlConnection, sqlTransaction, pi);
                    SaveProcInstDestQueues(sqlConnection, sqlTransaction, pi);
                    // Escalation logs and process and activity audit entries are the last
                    // additions to the buffer before it is finalized.
                    LogEscInstCreate(pi._EscalationLog, archiveX);
                    LogProcEscInstCreate(pi._ProcessEscalationLog, archiveX);
                    LogEventEscInstCreate(pi._EventEscalationLog, archiveX);
                    LogProcAuditCreate(pi, archiveX);
                    LogActAuditCreate(pi, archiveX);
                    // After Update and Reset, the buffer's bytes are what both the save and the
                    // finish procedures receive as @LogData.
                    archiveX.Update();
                    archiveX.Reset();
                    // An unfinished instance stores its full state bytes, status, priority,
                    // expected duration, folio, version, executing process ID and collected item
                    // states. A Completed or Terminated instance sends only its log data to
                    // kProcInstFinish.
                    if (pi.Status != ProcInstStatus.Completed && pi.Status != ProcInstStatus.Terminated)
                    {
                        SqlCommand sqlCommand3 = null;
                        try
                        {
                            sqlCommand3 = K2SqlShared.CreateCommand("[Server].[kProcInstSave]", sqlConnection, sqlTransaction);
                            sqlCommand3.CommandType = CommandType.StoredProcedure;
                            sqlCommand3.Parameters.AddWithValue("@ProcInstID", pi.ID);
                            sqlCommand3.Parameters.AddWithValue("@Status", pi.m_Status);
                            sqlCommand3.Parameters.AddWithValue("@Priority", pi.Priority);
                            sqlCommand3.Parameters.AddWithValue("@ExpectedDuration", pi.ExpectedDuration);
                            sqlCommand3.Parameters.AddWithValue("@Folio", pi.Folio);
                            sqlCommand3.Parameters.AddWithValue("@State", SqlDbType.Image).Value = pi.GetBytes();
                            sqlCommand3.Parameters.AddWithValue("@LogData", SqlDbType.Image).Value = archiveX.GetBytes();
                            sqlCommand3.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                            sqlCommand3.Parameters.AddWithValue("@Version", pi._Version);
                            sqlCommand3.Parameters.AddWithValue("@ExecutingProcID", pi.m_ExecutingProcID);
                            IEnumerable<SqlDataRecord> enumerable = null;
                            // The table-valued parameter is null when no item state was collected.
                            // Otherwise it holds one record per collected line or activity item,
                            // typed as Server.ProcInstItemStateType.
                            enumerable = ((procInstStateCollection.Count <= 0) ? null : procInstStateCollection.CreateDataRecords());
                            SqlParameter sqlParameter = sqlCommand3.Parameters.AddWithValue("@ItemStates", enumerable);
                            sqlParameter.SqlDbType = SqlDbType.Structured;
                            sqlParameter.TypeName = "Server.ProcInstItemStateType";
                            K2SqlShared.ExecuteScalar(sqlCommand3);
                        }
                        finally
                        {
                            sqlCommand3?.Dispose();
                        }
                    }
                    else
                    {
                        SqlCommand sqlCommand4 = null;
                        try
                        {
                            sqlCommand4 = K2SqlShared.CreateCommand("[Server].[kProcInstFinish]", sqlConnection, sqlTransaction);
                            sqlCommand4.CommandType = CommandType.StoredProcedure;
                            sqlCommand4.Parameters.AddWithValue("@ProcInstID", pi.ID);
                            sqlCommand4.Parameters.AddWithValue("@LogData", SqlDbType.Image).Value = archiveX.GetBytes();
                            sqlCommand4.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                            K2SqlShared.ExecuteScalar(sqlCommand4);
                        }
                        finally
                        {
                            sqlCommand4?.Dispose();
                        }
                    }
                    if (sqlTransaction != null)
                    {
                        K2SqlShared.CommitTransaction(sqlTransaction);
                    }
                    // Clearing the flag only after commit ensures a failed attempt logs the
                    // revision entry again on retry.
                    pi.m_ProcIDUpdated = false;
                    break;
                }
                catch (Exception ex)
                {
                    // The transaction is rolled back, disposed and nulled here, so the finally
                    // block does not dispose it a second time.
                    if (sqlTransaction != null)
                    {
                        K2SqlShared.RollbackTransaction(sqlTransaction);
                        ((IDisposable)sqlTransaction).Dispose();
                        sqlTransaction = null;
                    }
                    K2SqlShared.TestConnection();
                    // Before counting a failure, the matching check runs: CheckProcInstVersion for
                    // an unfinished instance and CheckProcInstFinish for a finished one. If it
                    // returns true, the loop ends as on success and the revision flag is cleared
                    // without another attempt.
                    if (pi.Status != ProcInstStatus.Completed && pi.Status != ProcInstStatus.Terminated)
                    {
                        if (CheckProcInstVersion(pi))
                        {
                            pi.m_ProcIDUpdated = false;
                            break;
                        }
                    }
                    else if (CheckProcInstFinish(pi))
                    {
                        pi.m_ProcIDUpdated = false;
                        break;
                    }
                    num2++;
                    // On the third counted failure the exception is logged with code 1. If the
                    // instance is still Running, a RunProcInst async item is scheduled for 20
                    // seconds ahead and the async checker is pointed at 30 seconds ahead, before
                    // the 24129 message is raised.
                    if (num2 == num)
                    {
                        string[] array = new string[1] {ex.Message
                        };
                        K2Server.GetLogger().LogExceptionMsg("K2Sql.SaveProcInst", 1L, array, ex);
                        if (pi.Status == ProcInstStatus.Running)
                        {
                            DateTime now = DateTime.Now;
                            DateTime dateTime = now.AddSeconds(20.0);
                            // CreateAsyncItem opens its own connection, because this instance's
                            // transaction has already been rolled back at this point.
                            CreateAsyncItem(new K2AsyncItem(pi.m_ID, 0, SourceCode.Workflow.Client.AsyncType.RunProcInst, dateTime));
                            now = DateTime.Now;
                            K2Async.Check(now.AddSeconds(30.0));
                        }
                        array = new string[1] { ex.Message
                        };
                        K2Server.GetLogger().ThrowLogMessage("K2Sql.SaveProcInst", 24129L, array);
                        // This break ends the loop only if ThrowLogMessage returns.
                        break;
                    }
                    // Before a retry the wait is scaled by the failure count, so the first retry
                    // passes 1 and the second passes 2.
                    K2SqlShared.WaitRandom(num2);
                }
                finally
                {
                    // The transaction is still non-null here only on the success path, where it
                    // has been committed. The connection is closed and disposed and the buffer
                    // released after every attempt, so the next attempt starts fresh.
                    if (sqlTransaction != null)
                    {
                        ((IDisposable)sqlTransaction).Dispose();
                        sqlTransaction = null;
                    }
                    K2SqlShared.CloseConnection(sqlConnection);
                    if (sqlConnection != null)
                    {
                        ((IDisposable)sqlConnection).Dispose();
                        sqlConnection = null;
                    }
                    archiveX?.Dispose();
                    archiveX = null;
                }
            }
        }
    }

    /// <summary>
    /// Inserts one async item through kAsyncCreate on its own connection with no transaction, so
    /// the row persists regardless of any outer rollback. It tries up to three times, and only
    /// SqlException is retried.
    /// </summary>
    internal static void CreateAsyncItem(K2AsyncItem item)
    {
        SqlCommand sqlCommand = null;
        SqlConnection sqlConnection = null;
        int num = 0;
        string text = "K2Sql.CreateAsyncItem";
        int num2 = 3;
        sqlConnection = null;
        sqlCommand = null;
        while (true)
        {
            // num counts attempts starting at 1. For example, a first failure waits with 1, a
            // second waits with 2, and a third raises the 24129 message.
            num++;
            try
            {
                // Each attempt first releases any command and connection left from before, then
                // opens a new connection.
                K2SqlShared.CloseConnection(sqlConnection);
                sqlCommand?.Dispose();
                sqlCommand = null;
                sqlConnection?.Dispose();
                sqlConnection = null;
                sqlConnection = K2SqlShared.OpenConnection();
                sqlCommand = K2SqlShared.CreateCommand("[Server].[kAsyncCreate]", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@ProcInstID", item.m_ProcInstID);
                sqlCommand.Parameters.AddWithValue("@ItemID", item.m_ItemID);
                sqlCommand.Parameters.AddWithValue("@Type", item.m_Type);
                sqlCommand.Parameters.AddWithValue("@Date", item.m_Date);
                sqlCommand.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                string[] array = new string[1] {ex.Message
                };
                K2Server.GetLogger().LogExceptionMsg(text, 1L, array, ex);
                // Every SqlException is logged. Once the third attempt has failed, the message is
                // raised and the loop ends if that call returns.
                if (num >= num2)
                {
                    array = new string[1] { ex.Message
                    };
                    K2Server.GetLogger().ThrowLogMessage(text, 24129L, array);
                    break;
                }
                K2SqlShared.WaitRandom(num);
                // The finally block runs before this continue, so the failed attempt's connection
                // is closed before the next attempt opens one.
                continue;
            }
            finally
            {
                K2SqlShared.CloseConnection(sqlConnection);
                if (sqlCommand != null)
                {
                    ((IDisposable)sqlCommand).Dispose();
                    sqlCommand = null;
                }
                if (sqlConnection != null)
                {
                    ((IDisposable)sqlConnection).Dispose();
                    sqlConnection = null;
                }
            }
            // Reached after a successful ExecuteNonQuery and its finally block, ending the loop
            // after one insert.
            break;
        }
    }

    /// <summary>
    /// Applies queue membership changes to the database: one kProcInstDestQueueCreate call per
    /// added queue ID, then one kProcInstDestQueueRemove call per removed ID, all in the caller's
    /// transaction. Empty lists make no calls.
    /// </summary>
    internal static void SaveProcInstDestQueues(SqlConnection cn, SqlTransaction st, ProcessInstance pi)
    {
        IntList added = pi._DestQueues.m_Added;
        for (int i = 0; i < added.Count; i++)
        {
            SqlCommand sqlCommand = null;
            try
            {
                sqlCommand = K2SqlShared.CreateCommand("[Server].[kProcInstDestQueueCreate]", cn, st);
                sqlCommand.Parameters.AddWithValue("@ProcInstID", pi.m_ID);
                sqlCommand.Parameters.AddWithValue("@QueueID", added[i]);
                sqlCommand.ExecuteNonQuery();
                // The continue inside try still runs the finally block, so each command is
                // disposed before the next is created.
                continue;
            }
            finally
            {
                sqlCommand?.Dispose();
            }
        }
        IntList removed = pi._DestQueues.m_Removed;
        for (int j = 0; j < removed.Count; j++)
        {
            SqlCommand sqlCommand2 = null;
            try
            {
                sqlCommand2 = K2SqlShared.CreateCommand("[Server].[kProcInstDestQueueRemove]", cn, st);
                sqlCommand2.Parameters.AddWithValue("@ProcInstID", pi.m_ID);
                sqlCommand2.Parameters.AddWithValue("@QueueID", removed[j]);
                sqlCommand2.ExecuteNonQuery();
                continue;
            }
            finally
            {
                sqlCommand2?.Dispose();
            }
        }
    }

    /// <summary>
    /// Creates one kServerItemCreate row per server list entry, then removes rows for each event
    /// instance in m_RemoveEventInsts. Creates run before removes, and both run in the caller's
    /// transaction.
    /// </summary>
    internal static void SaveServerList(SqlConnection cn, SqlTransaction st, ProcessInstance pi)
    {
        foreach (ServerItem item in pi._ServerList)
        {
            SqlCommand sqlCommand = null;
            try
            {
                sqlCommand = K2SqlShared.CreateCommand("[Server].[kServerItemCreate]", cn, st);
                sqlCommand.Parameters.AddWithValue("@ProcInstID", pi.m_ID);
                sqlCommand.Parameters.AddWithValue("@ActInstDestID", item.m_ActInstDestID);
                sqlCommand.Parameters.AddWithValue("@EventInstID", item.m_EventInstID);
                sqlCommand.Parameters.AddWithValue("@ProcInstFieldID", item.m_ProcInstFieldID);
                sqlCommand.Parameters.AddWithValue("@ActInstDestFieldID", item.m_ActInstDestFieldID);
                sqlCommand.Parameters.AddWithValue("@ActInstFieldID", item.m_ActInstFieldID);
                // The entry's m_VerifyCredentials value is stored with the item as @Verify.
                sqlCommand.Parameters.AddWithValue("@Verify", item.m_VerifyCredentials);
                sqlCommand.ExecuteNonQuery();
            }
            finally
            {
                sqlCommand?.Dispose();
            }
        }
        foreach (EventInstance removeEventInst in pi._ServerList.m_RemoveEventInsts)
        {
            SqlCommand sqlCommand2 = null;
            try
            {
                sqlCommand2 = K2SqlShared.CreateCommand("[Server].[kServerItemRemove]", cn, st);
                sqlCommand2.Parameters.AddWithValue("@ProcInstID", pi.ID);
                // Removal is keyed by process instance and event instance ID only, so one call can
                // affect every server item row stored for that event instance.
                sqlCommand2.Parameters.AddWithValue("@EventInstID", removeEventInst.ID);
                sqlCommand2.ExecuteNonQuery();
            }
            finally
            {
                sqlCommand2?.Dispose();
            }
        }
    }
}
