/*
 * Turns changes to workflow runtime state into records appended to an ArchiveX. The state covered
 * is process, activity, destination, slot, event, escalation and line instances, plus their data
 * and XML fields. Each record starts with a LogType byte, and the fields that follow are written
 * in a fixed order, so the sequence of Add calls is the record's format. The Create methods write
 * every field of a collection. The Save methods write only changed fields, or a full Create record
 * for a field not yet serialized. The Audit methods write every pending audit entry and then empty
 * that trail. LogActInstAudit is the exception: it writes straight to the log database with a
 * retried stored-procedure call.
 */
using System;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using SourceCode.Workflow.Runtime;
using SourceCode.KO;
	internal partial class K2Sql : K2SqlShared
	{
		#region Procs. Inst.
		/// <summary>
		/// Records status, priority, expected duration and folio, with a single date whose meaning
		/// depends on the status.
		/// </summary>
		internal static void LogProcInstSave(ProcessInstance pi, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.ProcInstSave);
			ar.AddByte((byte) pi.m_Status);
			// A Completed or Terminated instance logs its finish date; any other status, such as
			// Active, logs its start date.
			ar.AddDateTime( (pi.m_Status == ProcInstStatus.Completed  ||  pi.m_Status == ProcInstStatus.Terminated) ? pi.m_FinishDate : pi.m_StartDate);
			ar.AddInt32(pi.m_Priority);
			ar.AddInt32(pi.m_ExpectedDuration);
			ar.AddString(pi.m_Folio);
		}

		/// <summary>
		/// The record holds only the executing process id; no instance id or date is written.
		/// </summary>
		internal static void LogProcInstRevision(int executingProcId, ArchiveX ar) 
		{
			ar.AddByte((byte) LogType.ProcInstRevision);
			ar.AddInt32(executingProcId);
		}

		/// <summary>
		/// Writes just the type byte and the new status byte; pid does not appear in the record.
		/// </summary>
		internal static void LogProcInstStatusSave(Int32 pid, ProcInstStatus status, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.ProcInstStatusSave);
			ar.AddByte((byte) status);
		}
		
		/// <summary>
		/// The MarshalAs attribute marshals the bool as one byte when called through interop; it
		/// does not change what is written here.
		/// </summary>
		internal static void LogProcInstDelete(Int32 pid, [MarshalAs(UnmanagedType.U1)]bool deletelog, ArchiveX ar)
		{
			// When the log is to be deleted, a remove record with no extra fields is written.
			if (deletelog == true)
				ar.AddByte( (byte) LogType.ProcInstRemove );
			else
			{
				// Otherwise the instance is kept and a status record marking it Terminated is
				// written, in the same layout LogProcInstStatusSave produces.
				ar.AddByte( (byte) LogType.ProcInstStatusSave);
				ar.AddByte( (byte) ProcInstStatus.Terminated);
			}
		}
		/// <summary>
		/// Unlike the instance records above, this record carries the process id itself.
		/// </summary>
		internal static void LogProcDelete(Int32 pid, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.ProcRemove);
			ar.AddInt32(pid);
		}
		internal static void LogProcInstancesDelete(Int32 pid, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.ProcInstancesDelete);
			ar.AddInt32(pid);
		}
		
		#endregion

		#region Activity Inst.

		/// <summary>
		/// Writes the audit row directly through [ServerLog].[lActInstAuditCreate] rather than into
		/// an archive, making up to three attempts.
		/// </summary>
		internal static void LogActInstAudit(int pid, int aid, string user, DateTime date, string descr)
		{
				#region retry like end audit
				// Counts attempts; it is incremented before each try, so the third failure sees 3.
				int retrycount = 0;
				while (true)
				{
					retrycount++;
					// These are declared inside the loop, so each attempt starts with fresh nulls
					// and opens its own connection.
					SqlConnection cn = null;
					SqlCommand cmd = null;
					try
					{
						if (cmd != null)
						{
							cmd.Dispose();
							cmd = null;
						}
						if (cn != null)
						{
							cn.Dispose();
							cn = null;
						}
						cn = K2SqlShared.OpenLogConnection();
						cmd = K2SqlShared.CreateCommand("[ServerLog].[lActInstAuditCreate]", cn);
						cmd.Parameters.AddWithValue("@ProcInstID", (object)  pid);
						cmd.Parameters.AddWithValue("@ActInstID", (object)  aid);
						cmd.Parameters.AddWithValue("@User", (object) user);
						cmd.Parameters.AddWithValue("@Date", (object)  date);
						cmd.Parameters.AddWithValue("@Descr", (object)  descr);
						// A successful execute leaves the loop at once; the finally block still
						// closes and disposes the connection and command.
						cmd.ExecuteNonQuery();
						break;
					}
					catch (SqlException e)
					{
						// Every SqlException is logged with code 1 before the retry decision is
						// made.
						string [] opts2 = new string[1] { e.Message.ToString() };
                        K2Server.GetLogger().LogExceptionMsg("K2Sql.LogActInstAudit", 1, opts2, e);
						// After three failures the error is raised as message 24129; if that call
						// returns, the break ends the loop. For example, failures on attempts 1
						// and 2 each test the connection and retry, and a failure on attempt 3
						// raises the message.
						if (retrycount >= 3)
						{
							string [] opts = new string[1] { e.Message.ToString() };
							K2Server.GetLogger().ThrowLogMessage("K2Sql.LogActInstAudit", 24129, opts);
							break;
						}
						else
							K2SqlShared.TestLogConnection();
					}
					finally
					{
						// Runs on success, on retry and when a non-SQL exception escapes, so no
						// attempt leaves a connection open.
						K2SqlShared.CloseConnection(cn);
						if (cmd != null)
						{
							cmd.Dispose();
							cmd = null;
						}
						if (cn != null)
						{
							cn.Dispose();
							cn = null;
						}
					}
				}
				#endregion
		}

		/// <summary>
		/// A full record: ids, status, start date, slot count, priority, duration, and four rule
		/// results of one byte each.
		/// </summary>
		internal static void LogActInstCreate(ActivityInstance ai, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.ActInstCreate);
			ar.AddInt32(ai.m_ID);
			ar.AddInt32(ai.m_Activity.m_ID);
			ar.AddByte((byte) ai.m_Status);
			ar.AddDateTime(ai.m_StartDate);
			ar.AddInt32(ai.m_Slots);
			ar.AddInt32(ai.m_Priority);
			ar.AddInt32(ai.m_ExpectedDuration);
			ar.AddByte((byte) ai.m_PrecRuleResult);
			ar.AddByte((byte) ai.m_StartRuleResult);
			ar.AddByte((byte) ai.m_DestRuleResult);
			ar.AddByte((byte) ai.m_FinishRuleResult);
		}

		/// <summary>
		/// Unlike the create record, this omits the activity definition id and writes the finish
		/// date in place of the start date.
		/// </summary>
		internal static void LogActInstSave(ActivityInstance ai, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.ActInstSave);
			ar.AddInt32(ai.m_ID);
			ar.AddByte((byte) ai.m_Status);
			ar.AddDateTime(ai.m_FinishDate);
			ar.AddInt32(ai.m_Slots);
			ar.AddInt32(ai.m_Priority);
			ar.AddInt32(ai.m_ExpectedDuration);
			ar.AddByte((byte) ai.m_PrecRuleResult);
			ar.AddByte((byte) ai.m_StartRuleResult);
			ar.AddByte((byte) ai.m_DestRuleResult);
			ar.AddByte((byte) ai.m_FinishRuleResult);
		}

		/// <summary>
		/// Ties the destination to its activity instance through m_ActInst; the destination name
		/// comes from GetDestinationName rather than a stored field.
		/// </summary>
		internal static void LogActInstDestCreate(ActivityInstanceDestination aid, ArchiveX ar)
		{	
			ar.AddByte((byte) LogType.ActInstDestCreate);
			ar.AddInt32(aid.m_ID);
			ar.AddInt32(aid.m_ActInst.m_ID);
			ar.AddString(aid.GetDestinationName());
			ar.AddByte((byte) aid.m_Status);
			ar.AddDateTime(aid.m_StartDate);
			ar.AddDateTime(aid.m_FinishDate);
			ar.AddByte((byte) aid.SucceedingRuleResult);
		}

		/// <summary>
		/// Omits the parent activity instance id and the start date, which the create record
		/// already holds.
		/// </summary>
		internal static void LogActInstDestSave(ActivityInstanceDestination aid, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.ActInstDestSave);
			ar.AddInt32(aid.m_ID);
			ar.AddString(aid.GetDestinationName());
			ar.AddByte((byte) aid.m_Status);
			ar.AddDateTime(aid.m_FinishDate);
			ar.AddByte((byte) aid.SucceedingRuleResult);
		}

		/// <summary>
		/// The user is stored by its FQN string; the assigned date is written last, after the final
		/// action.
		/// </summary>
		internal static void LogActInstSlotCreate(Slot slot, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.ActInstSlotCreate);
			ar.AddInt32(slot.m_ID);
			ar.AddInt32(slot.m_ActInst.m_ID);
			ar.AddString(slot.User.FQN);
			ar.AddByte((byte) slot.m_Status);
			ar.AddDateTime(slot.m_CreateDate);
			ar.AddDateTime(slot.m_CompleteDate);
			ar.AddByte((byte) slot.m_SucceedingRuleResult);
			ar.AddString(slot.m_FinalAction);
			ar.AddDateTime(slot.m_AssignedDate);
		}

		/// <summary>
		/// Same as the create record without the parent id and the create date.
		/// </summary>
		internal static void LogActInstSlotSave(Slot slot, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.ActInstSlotSave);
			ar.AddInt32(slot.m_ID);
			ar.AddString(slot.User.FQN);
			ar.AddByte((byte) slot.m_Status);
			ar.AddDateTime(slot.m_CompleteDate);
			ar.AddByte((byte) slot.m_SucceedingRuleResult);
			ar.AddString(slot.m_FinalAction);
			ar.AddDateTime(slot.m_AssignedDate);
		}
		

		/// <summary>
		/// Links the event instance to its destination instance and to its event definition.
		/// </summary>
		internal static void LogEventInstCreate(EventInstance ei, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.EventInstCreate);
			ar.AddInt32(ei.m_ID);
			ar.AddInt32(ei.m_ActInstDest.m_ID);
			ar.AddInt32(ei.m_Event.m_ID);
			ar.AddByte((byte) ei.m_Status);
			ar.AddDateTime(ei.m_StartDate);
			ar.AddDateTime(ei.m_FinishDate);
			ar.AddInt32(ei.m_Priority);
			ar.AddInt32(ei.m_ExpectedDuration);
		}
		/// <summary>
		/// Ends with the event list type byte, which the create record does not carry.
		/// </summary>
		internal static void LogEventInstSave(EventInstance ei, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.EventInstSave);
			ar.AddInt32(ei.m_ID);
			ar.AddByte((byte) ei.m_Status);
			ar.AddDateTime(ei.m_FinishDate);
			ar.AddInt32(ei.m_Priority);
			ar.AddInt32(ei.m_ExpectedDuration);
			ar.AddByte((byte)ei.m_EventListType); 
		}

		/// <summary>
		/// Writes one record per log entry, each repeating the type byte; an empty log writes
		/// nothing.
		/// </summary>
		internal static void LogEscInstCreate(EscalationLog log, ArchiveX ar)
		{
			for (int i = 0; i < log.Count; i ++)
			{
				EscalationLogEntry e = log[i];
				ar.AddByte((byte) LogType.EscInstCreate);
				ar.AddInt32(e.m_ActInstID);
				ar.AddInt32(e.m_EscID);
				ar.AddDateTime(e.m_ExecDate);
			}
		}

		/// <summary>
		/// Entries carry no instance id, only the escalation id and execution date.
		/// </summary>
		internal static void LogProcEscInstCreate(ProcessEscalationLog log, ArchiveX ar)
		{
			for (int i=0; i<log.Count; i++)
			{
				ProcessEscalationLogEntry e = log[i];
				ar.AddByte((byte) LogType.ProcEscInstCreate);
				ar.AddInt32(e.m_EscID);
				ar.AddDateTime(e.m_ExecDate);
			}
		}

		/// <summary>
		/// Each record names the event instance it belongs to, before the escalation id.
		/// </summary>
		internal static void LogEventEscInstCreate(EventEscalationLog log, ArchiveX ar)
		{
			for (int i = 0; i < log.Count; i ++)
			{
				EventEscalationLogEntry e = log[i];
				ar.AddByte((byte) LogType.EventEscInstCreate);
				ar.AddInt32(e.m_EventInstID);
				ar.AddInt32(e.m_EscID);
				ar.AddDateTime(e.m_ExecDate);
			}
		}
		#endregion

		#region Line Inst.
		/// <summary>
		/// Records the line definition and the activity instance the line starts from; the result
		/// is one byte.
		/// </summary>
		internal static void LogLineInstCreate(LineInstance li, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.LineInstCreate);
			ar.AddInt32(li.m_ID);
			ar.AddInt32(li.m_Line.m_ID);
			ar.AddInt32(li.StartActivityInstance.m_ID);
			ar.AddByte((byte) li.m_Result);
		}
		/// <summary>
		/// The result is written here as a four-byte Int32, unlike the single byte in the create
		/// record.
		/// </summary>
		internal static void LogLineInstSave(LineInstance li, ArchiveX ar)
		{
			ar.AddByte((byte) LogType.LineInstSave);
			ar.AddInt32(li.m_ID);
			// Stays 0 when the line has no finish activity instance yet, so a record is still
			// written.
			Int32 aiid = 0;
			ActivityInstance lfai = li.FinishActivityInstance;
			if (lfai != null)
				aiid = lfai.m_ID;
			ar.AddInt32(aiid);
			ar.AddInt32( (int) li.m_Result);
		}
		#endregion

		/// <summary>
		/// One record per process data field, holding id, name and the value as a string.
		/// </summary>
		internal static void LogPIDCreate(ProcessInstance pi, ArchiveX ar)
		{
			if (pi.m_DataFields.Count > 0)
				foreach (DataField df in pi.m_DataFields)
				{
					ar.AddByte((byte) LogType.PIDCreate);
					ar.AddInt32(df.m_ID);
					ar.AddString(df.m_Name);
					ar.AddString(df.GetValueAsString());
				}
		}

		/// <summary>
		/// Writes nothing unless the collection reports a modification. A modified field gets a
		/// short record with id and value. An unmodified field that was never serialized gets a
		/// full create record. An unmodified, serialized field is skipped. For example, with fields
		/// A modified, B unserialized and C serialized, the output is PIDSave(A), then
		/// PIDCreate(B).
		/// </summary>
		internal static void LogPIDSave(ProcessInstance pi, ArchiveX ar)
		{
			if (pi.m_DataFields.Count > 0)
				if (pi.m_DataFields.IsModified())
					foreach (DataField df in pi.m_DataFields)
						if (df.m_Modified == true)
						{
							ar.AddByte((byte) LogType.PIDSave);
							ar.AddInt32(df.m_ID);
							ar.AddString(df.GetValueAsString());
						}
						else
						{
							if (df.m_Serialized == false)
							{
								ar.AddByte((byte) LogType.PIDCreate);
								ar.AddInt32(df.m_ID);
								ar.AddString(df.m_Name);
								ar.AddString(df.GetValueAsString());
							}
						}
		}

		/// <summary>
		/// Writes one record per audit entry, identifying the field by name rather than id, then
		/// clears that field's trail.
		/// </summary>
		internal static void LogPIDAudit(ProcessInstance pi, ArchiveX ar)
		{
			if (pi.m_DataFields.Count > 0)
			{
				foreach (DataField df in pi.m_DataFields)
				{
					for (int i = 0; i < df.m_FieldAuditTrail.Count; i ++)
					{
						FieldAuditEntry fae = df.m_FieldAuditTrail[i];
						ar.AddByte((byte) LogType.PIDAudit);
						ar.AddString(df.m_Name );
						ar.AddString(fae.m_User);
						ar.AddString(fae.m_Location);
						ar.AddString(fae.m_Value);
						ar.AddDateTime(fae.m_Date);
					}
					// Clearing after writing means a later call does not emit the same entries
					// again.
					df.m_FieldAuditTrail.Clear();
				}
			}
		}

		/// <summary>
		/// XML values are written directly as strings, without the GetValueAsString conversion used
		/// for data fields.
		/// </summary>
		internal static void LogPIXCreate(ProcessInstance pi, ArchiveX ar)
		{
			if (pi.m_XmlFields.Count > 0)
				foreach (XmlField xf in pi.m_XmlFields)
				{
					ar.AddByte((byte) LogType.PIXCreate);
					ar.AddInt32(xf.m_ID);
					ar.AddString(xf.m_Name);
					ar.AddString(xf.m_Value);
				}
		}
		/// <summary>
		/// Same selection rules as LogPIDSave, applied to the process XML fields.
		/// </summary>
		internal static void LogPIXSave(ProcessInstance pi, ArchiveX ar)
		{
			if (pi.m_XmlFields.Count > 0)
				if (pi.m_XmlFields.IsModified())
					foreach (XmlField xf in pi.m_XmlFields)
						if (xf.m_Modified == true)
						{
							ar.AddByte((byte) LogType.PIXSave);
							ar.AddInt32(xf.m_ID);
							ar.AddString(xf.m_Value);
						}
						else
						{
							if (xf.m_Serialized == false)
							{
								ar.AddByte((byte) LogType.PIXCreate);
								ar.AddInt32(xf.m_ID);
								ar.AddString(xf.m_Name);
								ar.AddString(xf.m_Value);
							}
						}
		}
		/// <summary>
		/// Same as LogPIDAudit for XML fields, and each field's trail is cleared after its entries
		/// are written.
		/// </summary>
		internal static void LogPIXAudit(ProcessInstance pi, ArchiveX ar)
		{
			if (pi.m_XmlFields.Count > 0)
			{
				foreach (XmlField xf in pi.m_XmlFields)
				{
					for (int i = 0; i < xf.m_FieldAuditTrail.Count; i ++)
					{
						FieldAuditEntry fae = xf.m_FieldAuditTrail[i];
						ar.AddByte((byte) LogType.PIXAudit);
						ar.AddString(xf.m_Name );
						ar.AddString(fae.m_User);
						ar.AddString(fae.m_Location);
						ar.AddString(fae.m_Value);
						ar.AddDateTime(fae.m_Date);
					}
					xf.m_FieldAuditTrail.Clear();
				}
			}
		}

		/// <summary>
		/// Activity data records insert the activity instance id after the field id, since field
		/// ids alone do not name their owner here.
		/// </summary>
		internal static void LogAIDCreate(ActivityInstance ai, ArchiveX ar)
		{
			if (ai.m_DataFields.Count > 0)
				foreach (DataField df in ai.m_DataFields)
				{
					ar.AddByte((byte) LogType.AIDCreate);
					ar.AddInt32(df.m_ID);
					ar.AddInt32(ai.m_ID);
					ar.AddString(df.m_Name);
					ar.AddString(df.GetValueAsString());
				}
		}

		/// <summary>
		/// Same rules as LogPIDSave; only the create fallback carries the activity instance id,
		/// while the save record holds field id and value.
		/// </summary>
		internal static void LogAIDSave(ActivityInstance ai, ArchiveX ar)
		{
			if (ai.m_DataFields.Count > 0)
				if (ai.m_DataFields.IsModified())
					foreach (DataField df in ai.m_DataFields)
						if (df.m_Modified == true)
						{
							ar.AddByte((byte) LogType.AIDSave);
							ar.AddInt32(df.m_ID);
							ar.AddString(df.GetValueAsString());
						}
						else
						{
							if (df.m_Serialized == false)
							{
								ar.AddByte((byte) LogType.AIDCreate);
								ar.AddInt32(df.m_ID);
								ar.AddInt32(ai.m_ID);
								ar.AddString(df.m_Name);
								ar.AddString(df.GetValueAsString());
							}
						}
		}
		/// <summary>
		/// Each audit record starts with the activity instance id before the field name.
		/// </summary>
		internal static void LogAIDAudit(ActivityInstance ai, ArchiveX ar)
		{
			if (ai.m_DataFields.Count > 0)
			{
				foreach (DataField df in ai.m_DataFields)
				{
					for (int i = 0; i < df.m_FieldAuditTrail.Count; i ++)
					{
						FieldAuditEntry fae = df.m_FieldAuditTrail[i];
						ar.AddByte((byte) LogType.AIDAudit);
						ar.AddInt32(ai.m_ID);
						ar.AddString(df.m_Name );
						ar.AddString(fae.m_User);
						ar.AddString(fae.m_Location);
						ar.AddString(fae.m_Value);
						ar.AddDateTime(fae.m_Date);
					}
					df.m_FieldAuditTrail.Clear();
				}
			}
		}

		/// <summary>
		/// XML counterpart of LogAIDCreate, with the owner id after the field id.
		/// </summary>
		internal static void LogAIXCreate(ActivityInstance ai, ArchiveX ar)
		{
			if (ai.m_XmlFields.Count > 0)
				foreach (XmlField xf in ai.m_XmlFields)
				{
					ar.AddByte((byte) LogType.AIXCreate);
					ar.AddInt32(xf.m_ID);
					ar.AddInt32(ai.m_ID);
					ar.AddString(xf.m_Name);
					ar.AddString(xf.m_Value);
				}
		}
		/// <summary>
		/// Mirrors LogAIDSave for XML fields.
		/// </summary>
		internal static void LogAIXSave(ActivityInstance ai, ArchiveX ar)
		{
			if (ai.m_XmlFields.Count > 0)
				if (ai.m_XmlFields.IsModified())
					foreach (XmlField xf in ai.m_XmlFields)
						if (xf.m_Modified == true)
						{
							ar.AddByte((byte) LogType.AIXSave);
							ar.AddInt32(xf.m_ID);
							ar.AddString(xf.m_Value);
						}
						else
						{
							if (xf.m_Serialized == false)
							{
								ar.AddByte((byte) LogType.AIXCreate);
								ar.AddInt32(xf.m_ID);
								ar.AddInt32(ai.m_ID);
								ar.AddString(xf.m_Name);
								ar.AddString(xf.m_Value);
							}
						}
		}
		/// <summary>
		/// Clears each XML field's trail once its entries are written.
		/// </summary>
		internal static void LogAIXAudit(ActivityInstance ai, ArchiveX ar)
		{
			if (ai.m_XmlFields.Count > 0)
			{
				foreach (XmlField xf in ai.m_XmlFields)
				{
					for (int i = 0; i < xf.m_FieldAuditTrail.Count; i ++)
					{
						FieldAuditEntry fae = xf.m_FieldAuditTrail[i];
						ar.AddByte((byte) LogType.AIXAudit);
						ar.AddInt32(ai.m_ID);
						ar.AddString(xf.m_Name );
						ar.AddString(fae.m_User);
						ar.AddString(fae.m_Location);
						ar.AddString(fae.m_Value);
						ar.AddDateTime(fae.m_Date);
					}
					xf.m_FieldAuditTrail.Clear();
				}
			}
		}

		/// <summary>
		/// Destination data records carry the destination instance id as the owner.
		/// </summary>
		internal static void LogAIDDCreate(ActivityInstanceDestination aid, ArchiveX ar)
		{
			if (aid.m_DataFields.Count > 0)
				foreach (DataField df in aid.m_DataFields)
				{
					ar.AddByte((byte) LogType.AIDDCreate);
					ar.AddInt32(df.m_ID);
					ar.AddInt32(aid.m_ID);
					ar.AddString(df.m_Name);
					ar.AddString(df.GetValueAsString());
				}
		}

		/// <summary>
		/// Same save and create-fallback rules as the other data field methods, keyed to the
		/// destination.
		/// </summary>
		internal static void LogAIDDSave(ActivityInstanceDestination aid, ArchiveX ar)
		{
			if (aid.m_DataFields.Count > 0)
				if (aid.m_DataFields.IsModified())
					foreach (DataField df in aid.m_DataFields)
						if (df.m_Modified == true)
						{
							ar.AddByte((byte) LogType.AIDDSave);
							ar.AddInt32(df.m_ID);
							ar.AddString(df.GetValueAsString());
						}
						else
						{
							if (df.m_Serialized == false)
							{
								ar.AddByte((byte) LogType.AIDDCreate);
								ar.AddInt32(df.m_ID);
								ar.AddInt32(aid.m_ID);
								ar.AddString(df.m_Name);
								ar.AddString(df.GetValueAsString());
							}
						}
		}
		/// <summary>
		/// Writes one record per audit entry of each destination data field, then clears that
		/// field's trail.
		/// </summary>
		internal static void LogAIDDAudit(ActivityInstanceDestination aid, ArchiveX ar)
		{
			if (aid.m_DataFields.Count > 0)
			{
				foreach (DataField df in aid.m_DataFields)
				{
					for (int i = 0; i < df.m_FieldAuditTrail.Count; i ++)
					{
						FieldAuditEntry fae = df.m_FieldAuditTrail[i];
						ar.AddByte((byte) LogType.AIDDAudit);
						ar.AddInt32(aid.m_ID);
						ar.AddString(df.m_Name );
						ar.AddString(fae.m_User);
						ar.AddString(fae.m_Location);
						ar.AddString(fae.m_Value);
						ar.AddDateTime(fae.m_Date);
					}
					df.m_FieldAuditTrail.Clear();
				}
			}
		}

		/// <summary>
		/// XML fields of a destination, with the owner id after the field id.
		/// </summary>
		internal static void LogAIDXCreate(ActivityInstanceDestination aid, ArchiveX ar)
		{
			if (aid.m_XmlFields.Count > 0)
				foreach (XmlField xf in aid.m_XmlFields)
				{
					ar.AddByte((byte) LogType.AIDXCreate);
					ar.AddInt32(xf.m_ID);
					ar.AddInt32(aid.m_ID);
					ar.AddString(xf.m_Name);
					ar.AddString(xf.m_Value);
				}
		}
		/// <summary>
		/// Follows the modified-or-unserialized rule used above for the destination's XML fields.
		/// </summary>
		internal static void LogAIDXSave(ActivityInstanceDestination aid, ArchiveX ar)
		{
			if (aid.m_XmlFields.Count > 0)
				if (aid.m_XmlFields.IsModified())
					foreach (XmlField xf in aid.m_XmlFields)
						if (xf.m_Modified == true)
						{
							ar.AddByte((byte) LogType.AIDXSave);
							ar.AddInt32(xf.m_ID);
							ar.AddString(xf.m_Value);
						}
						else
						{
							if (xf.m_Serialized == false)
							{
								ar.AddByte((byte) LogType.AIDXCreate);
								ar.AddInt32(xf.m_ID);
								ar.AddInt32(aid.m_ID);
								ar.AddString(xf.m_Name);
								ar.AddString(xf.m_Value);
							}
						}
		}
		/// <summary>
		/// Each record begins with the destination instance id; the trails are emptied afterwards.
		/// </summary>
		internal static void LogAIDXAudit(ActivityInstanceDestination aid, ArchiveX ar)
		{
			if (aid.m_XmlFields.Count > 0)
			{
				foreach (XmlField xf in aid.m_XmlFields)
				{
					for (int i = 0; i < xf.m_FieldAuditTrail.Count; i ++)
					{
						FieldAuditEntry fae = xf.m_FieldAuditTrail[i];
						ar.AddByte((byte) LogType.AIDXAudit);
						ar.AddInt32(aid.m_ID);
						ar.AddString(xf.m_Name );
						ar.AddString(fae.m_User);
						ar.AddString(fae.m_Location);
						ar.AddString(fae.m_Value);
						ar.AddDateTime(fae.m_Date);
					}
					xf.m_FieldAuditTrail.Clear();
				}
			}
		}

		/// <summary>
		/// Slot data records carry the slot id as the owner.
		/// </summary>
		internal static void LogAISDCreate(Slot slot, ArchiveX ar)
		{
			if (slot.m_DataFields.Count > 0)
				foreach (DataField df in slot.m_DataFields)
				{
					ar.AddByte((byte) LogType.AISDCreate);
					ar.AddInt32(df.m_ID);
					ar.AddInt32(slot.m_ID);
					ar.AddString(df.m_Name);
					ar.AddString(df.GetValueAsString());
				}
		}

		/// <summary>
		/// Applies the same modified-or-unserialized rule to the slot's data fields; no XML or
		/// audit records are written for slots here.
		/// </summary>
		internal static void LogAISDSave(Slot slot, ArchiveX ar)
		{
			if (slot.m_DataFields.Count > 0)
				if (slot.m_DataFields.IsModified())
					foreach (DataField df in slot.m_DataFields)
						if (df.m_Modified == true)
						{
							ar.AddByte((byte) LogType.AISDSave);
							ar.AddInt32(df.m_ID);
							ar.AddString(df.GetValueAsString());
						}
						else
						{
							if (df.m_Serialized == false)
							{
								ar.AddByte((byte) LogType.AISDCreate);
								ar.AddInt32(df.m_ID);
								ar.AddInt32(slot.m_ID);
								ar.AddString(df.m_Name);
								ar.AddString(df.GetValueAsString());
							}
						}
		}
	}
