/*
 * Writes workflow audit and change records into an ArchiveX buffer and pushes rights and log data
 * to SQL Server. Each Log* record method appends a leading byte code followed by a fixed sequence
 * of fields, so a reader must consume fields in exactly the order written here. LogCreate then
 * hands the buffer's bytes, with the process instance ID and the server ID, to a stored procedure,
 * retrying up to three times on SqlException. SaveProcRights parses a rights list from an archive,
 * compares it with the stored rights, and writes changes, removals and follow-up updates in one
 * transaction while holding the class's writer lock. CreateLogRights and SaveLogRights write
 * single rights rows through a log connection and a caller-supplied connection respectively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SourceCode.KO;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.KO.Eventing;

internal partial class K2Sql : K2SqlShared
{
	/// <summary>
	/// For each data field, writes one record per audit-trail entry in trail order: byte 42, slot
	/// ID, field name, user, location, value and date. A slot with no data fields writes nothing.
	/// </summary>
	internal static void LogAISDAudit(SourceCode.KO.Slot slot, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		SourceCode.KO.DataField datafield;
		
		FieldAuditEntry fae;
		
		int i;
		
		if (slot.m_DataFields.Count > 0)
		{
			var enumerator1 = slot.m_DataFields.GetEnumerator();
			try
			{
				while (enumerator1.MoveNext())
				{
					datafield = (SourceCode.KO.DataField)enumerator1.Current;
					i = 0;
					while (i < datafield.m_FieldAuditTrail.Count)
					{
						fae = datafield.m_FieldAuditTrail[i];
						ar.AddByte(Convert.ToByte(42));
						ar.AddInt32(slot.m_ID);
						ar.AddString(datafield.m_Name);
						ar.AddString(fae.m_User);
						ar.AddString(fae.m_Location);
						ar.AddString(fae.m_Value);
						ar.AddDateTime(fae.m_Date);
						i = i + 1;
					}
					// Clearing after writing stops a second call from writing the same entries
					// again; from here on those entries exist only in the archive.
					datafield.m_FieldAuditTrail.Clear();
				}
			}
			finally
			{
				// Mirrors what foreach does: the enumerator is disposed only if it implements
				// IDisposable, and even when writing to the archive throws midway.
				var disposable1 = enumerator1 as IDisposable;
				if (object.ReferenceEquals(disposable1, null) == false)
				{
					disposable1.Dispose();
				}
			}
		}
	}
	
	
	/// <summary>
	/// Writes a full record for every XML field regardless of its modified flag: byte 43, field ID,
	/// slot ID, name and value. LogAISXSave reuses the same layout for fields that were never
	/// serialized.
	/// </summary>
	internal static void LogAISXCreate(SourceCode.KO.Slot slot, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		SourceCode.KO.XmlField xmlfield1;
		
		if (slot.m_XmlFields.Count > 0)
		{
			var enumerator1 = slot.m_XmlFields.GetEnumerator();
			try
			{
				while (enumerator1.MoveNext())
				{
					xmlfield1 = (SourceCode.KO.XmlField)enumerator1.Current;
					ar.AddByte(Convert.ToByte(43));
					ar.AddInt32(xmlfield1.m_ID);
					ar.AddInt32(slot.m_ID);
					ar.AddString(xmlfield1.m_Name);
					ar.AddString(xmlfield1.m_Value);
				}
			}
			finally
			{
				var disposable1 = enumerator1 as IDisposable;
				if (object.ReferenceEquals(disposable1, null) == false)
				{
					disposable1.Dispose();
				}
			}
		}
	}
	
	
	/// <summary>
	/// Writes nothing unless the collection reports a change. Modified fields get the short byte-44
	/// record (ID and value only), unmodified fields not yet serialized get the full byte-43
	/// record, and serialized unchanged fields are skipped. Example: A modified, B new and
	/// unserialized, C unchanged and serialized gives 44 for A, 43 for B, nothing for C.
	/// </summary>
	internal static void LogAISXSave(SourceCode.KO.Slot slot, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		SourceCode.KO.XmlField xmlfield1;
		
		if ((slot.m_XmlFields.Count > 0) && (slot.m_XmlFields.IsModified() == true))
		{
			var enumerator1 = slot.m_XmlFields.GetEnumerator();
			try
			{
				while (enumerator1.MoveNext())
				{
					xmlfield1 = (SourceCode.KO.XmlField)enumerator1.Current;
					// The modified test runs first, so a field that is both modified and
					// unserialized gets the short 44 record, not the full 43 one.
					if (xmlfield1.m_Modified == true)
					{
						ar.AddByte(Convert.ToByte(44));
						ar.AddInt32(xmlfield1.m_ID);
						ar.AddString(xmlfield1.m_Value);
					}
					else if (xmlfield1.m_Serialized == false)
					{
						ar.AddByte(Convert.ToByte(43));
						ar.AddInt32(xmlfield1.m_ID);
						ar.AddInt32(slot.m_ID);
						ar.AddString(xmlfield1.m_Name);
						ar.AddString(xmlfield1.m_Value);
					}
				}
			}
			finally
			{
				var disposable1 = enumerator1 as IDisposable;
				if (object.ReferenceEquals(disposable1, null) == false)
				{
					disposable1.Dispose();
				}
			}
		}
	}
	
	
	/// <summary>
	/// Same traversal as LogAISDAudit but over XML fields, and each record starts with byte 45.
	/// Each field's trail is cleared after being written.
	/// </summary>
	internal static void LogAISXAudit(SourceCode.KO.Slot slot, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		SourceCode.KO.XmlField xmlfield;
		
		FieldAuditEntry fae;
		
		int i;
		
		if (slot.m_XmlFields.Count > 0)
		{
			var enumerator1 = slot.m_XmlFields.GetEnumerator();
			try
			{
				while (enumerator1.MoveNext())
				{
					xmlfield = (SourceCode.KO.XmlField)enumerator1.Current;
					i = 0;
					while (i < xmlfield.m_FieldAuditTrail.Count)
					{
						fae = xmlfield.m_FieldAuditTrail[i];
						ar.AddByte(Convert.ToByte(45));
						ar.AddInt32(slot.m_ID);
						ar.AddString(xmlfield.m_Name);
						ar.AddString(fae.m_User);
						ar.AddString(fae.m_Location);
						ar.AddString(fae.m_Value);
						ar.AddDateTime(fae.m_Date);
						i = i + 1;
					}
					xmlfield.m_FieldAuditTrail.Clear();
				}
			}
			finally
			{
				var disposable1 = enumerator1 as IDisposable;
				if (object.ReferenceEquals(disposable1, null) == false)
				{
					disposable1.Dispose();
				}
			}
		}
	}
	
	/// <summary>
	/// Writes each process audit entry as byte 25, user, date and description; no process instance
	/// ID goes into the record. Unlike the field audit methods, this one leaves the trail intact.
	/// </summary>
	internal static void LogProcAuditCreate(SourceCode.KO.ProcessInstance pi, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		ProcAuditEntry pae;
		
		int i;
		
		i = 0;
		// The count check guards the do-while, which would otherwise index entry 0 of an empty
		// trail.
		if (0 < pi._ProcAuditTrail.Count)
		{
			do
			{
				pae = pi._ProcAuditTrail[i];
				ar.AddByte(Convert.ToByte(25));
				ar.AddString(pae.m_User);
				ar.AddDateTime(pae.m_Date);
				ar.AddString(pae.m_Description);
				i = i + 1;
				
			}
			while (i < pi._ProcAuditTrail.Count);
		}
	}
	
	
	/// <summary>
	/// Builds the same byte-25 record as the trail overload from loose arguments. Only user, date
	/// and description are written; pid is not.
	/// </summary>
	internal static void LogProcAuditCreate(int pid, string user, DateTime date, string descr, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		ar.AddByte(Convert.ToByte(25));
		ar.AddString(user);
		ar.AddDateTime(date);
		ar.AddString(descr);
	}
	
	
	/// <summary>
	/// Same layout as the trail overload below: byte 26, activity instance ID, user, date,
	/// description.
	/// </summary>
	internal static void LogActAuditCreate(int aid, string user, DateTime date, string descr, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		ar.AddByte(Convert.ToByte(26));
		ar.AddInt32(aid);
		ar.AddString(user);
		ar.AddDateTime(date);
		ar.AddString(descr);
	}
	
	
	/// <summary>
	/// Walks the activity audit trail in order, one byte-26 record per entry, without clearing it.
	/// The guarded do-while writes nothing for an empty trail.
	/// </summary>
	internal static void LogActAuditCreate(SourceCode.KO.ProcessInstance pi, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		ActAuditEntry aae;
		
		int i;
		
		i = 0;
		if (0 < pi._ActAuditTrail.Count)
		{
			do
			{
				aae = pi._ActAuditTrail[i];
				ar.AddByte(Convert.ToByte(26));
				ar.AddInt32(aae.m_ActInstID);
				ar.AddString(aae.m_User);
				ar.AddDateTime(aae.m_Date);
				ar.AddString(aae.m_Description);
				i = i + 1;
			}
			while (i < pi._ActAuditTrail.Count);
		}
	}
	
	
	/// <summary>
	/// Byte 27 followed by source process instance, source event instance, destination server and
	/// port, and destination process instance.
	/// </summary>
	internal static void LogIPCCreate(IPC ipc, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		ar.AddByte(Convert.ToByte(27));
		ar.AddInt32(ipc.m_SrcProcInstID);
		ar.AddInt32(ipc.m_SrcEventInstID);
		ar.AddString(ipc.m_DstServer);
		ar.AddInt32(ipc.m_DstPort);
		ar.AddInt32(ipc.m_DstProcInstID);
	}
	
	
	/// <summary>
	/// The save record omits the destination server and port, so only the three IDs follow byte
	/// 27's sibling code 28.
	/// </summary>
	internal static void LogIPCSave(IPC ipc, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		ar.AddByte(Convert.ToByte(28));
		ar.AddInt32(ipc.m_SrcProcInstID);
		ar.AddInt32(ipc.m_SrcEventInstID);
		ar.AddInt32(ipc.m_DstProcInstID);
	}
	
	
	/// <summary>
	/// Raises the rights-added event only when header details are found for the process, activity
	/// destination and destination. The byte-49 worklist save record with status 0 is written in
	/// both cases.
	/// </summary>
	internal static void LogWorklistAdd(int piid, SourceCode.KO.ActivityInstanceDestination aid, SourceCode.KO.Destination dest, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		WorklistItemInstanceContext wac;
		
		ClientEventContext cac;
		
		WorklistItemContext wi = GetWorklistHeaderDetails(piid, aid.m_ID, dest);
		if (object.ReferenceEquals(wi, null) == false)
		{
			wac = new WorklistItemInstanceContext(wi);
			
			// The client event context wraps the event instance found by the ID that the worklist
			// context carries. It is attached to wac before the event so handlers can reach it.
			cac = new SourceCode.KO.ClientEventContext(aid.m_EventInsts.Find(wac.EventInstID));

			wac.m_clienteventcontext = cac;

			ActionRightsEvents.ActionInstanceRightsAddedEvent(wac);
			
			
			// Both contexts are disposed as soon as the event call returns, so anything a handler
			// kept from them outlives their disposal.
			if (wac != null)
				wac.Dispose();
			if (cac != null)
				cac.Dispose();
		}
		
		// piid is passed through, but LogWorklistSave writes only aidid, destination and status.
		LogWorklistSave(piid, aid.m_ID, dest, 0, ar);
	}
	
	
	/// <summary>
	/// Same flow as the overload above, but the event receives the plain header context with no
	/// client event context attached.
	/// </summary>
	internal static void LogWorklistAdd(int piid, int aidid, SourceCode.KO.Destination dest, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		WorklistItemContext wi = GetWorklistHeaderDetails(piid, aidid, dest);
		if (object.ReferenceEquals(wi, null) == false)
		{
			ActionRightsEvents.ActionInstanceRightsAddedEvent(wi);
		}

		LogWorklistSave(piid, aidid, dest, 0, ar);
	}
	
	
	/// <summary>
	/// Raises the rights-removed event when header details exist, then writes byte 51, the activity
	/// destination ID, the destination name and its type as an int. Unlike the add path, no save
	/// record follows.
	/// </summary>
	internal static void LogWorklistItemRemove(int piid, int aidid, SourceCode.KO.Destination dest, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		WorklistItemContext wi = GetWorklistHeaderDetails(piid, aidid, dest);
		if (object.ReferenceEquals(wi, null) == false)
		{
			ActionRightsEvents.OnActionInstanceRightsRemovedEvent(wi);
		}
		
		ar.AddByte(Convert.ToByte(51));
		ar.AddInt32(aidid);
		ar.AddString(dest.Name);
		ar.AddInt32(Convert.ToInt32(dest.Type));
	}
	
	
	/// <summary>
	/// Writes byte 52 with only the activity instance destination's ID, with no destination name or
	/// type.
	/// </summary>
	internal static void LogWorklistRemove(SourceCode.KO.ActivityInstanceDestination aid, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		ar.AddByte(Convert.ToByte(52));
		ar.AddInt32(aid.ID);
	}
	
	
	/// <summary>
	/// Record layout: byte 49, activity destination ID, destination name, destination type cast to
	/// int, status. The add paths pass 0 as status.
	/// </summary>
	internal static void LogWorklistSave(int piid, int aidid, SourceCode.KO.Destination dest, int status, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		ar.AddByte(Convert.ToByte(49));
		ar.AddInt32(aidid);
		ar.AddString(dest.Name);
		ar.AddInt32(Convert.ToInt32(dest.Type));
		ar.AddInt32(status);
	}
	
	/// <summary>
	/// Writes byte 54 with only aidid; piid is not written.
	/// </summary>
	internal static void LogWorklistExpireAll(int piid, int aidid, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		
		ar.AddByte(Convert.ToByte(54));
		ar.AddInt32(aidid);
	}
	
	
	/// <summary>
	/// Runs the log-create procedure on the caller's connection and optional transaction, passing
	/// the full archive buffer as one binary parameter. The command is disposed here, but the
	/// connection and transaction remain the caller's to close.
	/// </summary>
	internal static void LogCreate(System.Data.SqlClient.SqlConnection cn, SqlTransaction st, int piid, SourceCode.Workflow.Runtime.ArchiveX arlog)
	{
		SqlCommand cm;
		
		cm = null;
		try
		{
			cm = CreateCommand("[Server].[kLogCreate]", cn, st);
			cm.Parameters.AddWithValue("@ProcInstID", piid);
			cm.Parameters.AddWithValue("@LogData", SqlDbType.Image).Value = arlog.GetBytes();
			cm.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
			
			int iRes = ExecuteScalar(cm);
		}
		finally
		{
			if (cm != null)
				cm.Dispose();
		}
	}
	
	
	/// <summary>
	/// Opens a fresh connection for each attempt and runs LogCreate with no explicit transaction.
	/// Trace: try 1 throws SqlException, which is logged, then WaitRandom(1) and the finally
	/// cleanup run and the loop repeats; on try 3 the failure goes to ThrowLogMessage and the loop
	/// breaks. Any exception other than SqlException leaves after the finally cleanup, without a
	/// retry.
	/// </summary>
	internal static void LogCreate(int piid, SourceCode.Workflow.Runtime.ArchiveX arlog)
	{
		SqlConnection cn;
		
		SqlCommand cm;
		
		string[] saErrors;

			string[] saInserts;

			int iTry;

			int iTryMax;

			string sSource;
			
		iTry = 0;
		sSource = "K2Sql.LogCreate";
		cn = null;
		cm = null;
		iTryMax = 3;
		while (true)
		{
			iTry = iTry + 1;
			try
			{
				// Repeats the finally block's cleanup, so every attempt starts from a new
				// connection rather than one left by an earlier try.
				CloseConnection(cn);
				if ((object.ReferenceEquals(cm, null) == false))
				{
					cm.Dispose();
					cm = null;
				}
				if ((object.ReferenceEquals(cn, null) == false))
				{
					cn.Dispose();
					cn = null;
				}
				
				cn = OpenConnection();
				
				LogCreate(cn, null, piid, arlog);
				
				break;
			}
			catch (System.Data.SqlClient.SqlException ex)
			{
				
				saInserts = new string[1];
				
				saInserts[0] = ex.Message.ToString();

				// Every failed attempt is logged, including the ones that will be retried.
				K2Server.GetLogger().LogExceptionMsg(sSource, 1, saInserts, ex);
				
				if (iTry >= iTryMax)
				{
					
					saErrors = new string[1];
					
					saErrors[0] = ex.Message.ToString();
					
					K2Server.GetLogger().ThrowLogMessage(sSource, 24129, saErrors);
					
					break;
				}
				// Pauses before the next attempt, passing the attempt number.
				WaitRandom(iTry);
				
			}
			finally
			{
				CloseConnection(cn); // force closure
				if ((object.ReferenceEquals(cm, null) == false))
				{
					cm.Dispose();
					cm = null;
				}
				if ((object.ReferenceEquals(cn, null) == false))
				{
					cn.Dispose();
					cn = null;
				}
				
			}
		}
	}
	
	
	/// <summary>
	/// One byte-57 record per comment: a zero Int32, FQN, author, timestamp, message. An empty
	/// collection writes nothing.
	/// </summary>
	internal static void LogProcInstCommentCreate(SourceCode.KO.ProcessInstance pi, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		WorkflowComment comment1;
		
		DateTime date1;
		
		var enumerator1 = pi.m_Comments.GetEnumerator();
		try
		{
			while (enumerator1.MoveNext())
			{
				comment1 = (WorkflowComment)enumerator1.Current;
				ar.AddByte(Convert.ToByte(57));
				ar.AddInt32(0);
				ar.AddString(comment1.FQN);
				ar.AddString(comment1.CreatedBy);
				// The timestamp is taken from the local clock when each record is written, not
				// from the comment, so comments in one call can differ by a few ticks.
				date1 = DateTime.Now;
				ar.AddDateTime(date1);
				ar.AddString(comment1.Message);
			}
		}
		finally
		{
			var disposable1 = enumerator1 as IDisposable;
			if (object.ReferenceEquals(disposable1, null) == false)
			{
				disposable1.Dispose();
			}
		}
	}
	
	
	/// <summary>
	/// Same header as comments but with byte 58 and the file name. A bool flag follows; only when
	/// it is true does a byte array come next, so a reader must test the flag before reading.
	/// Example: one attachment with a file gives …, name, true, bytes; one without gives …, name,
	/// false.
	/// </summary>
	internal static void LogProcInstAttachmentCreate(SourceCode.KO.ProcessInstance pi, SourceCode.Workflow.Runtime.ArchiveX ar)
	{
		WorkflowAttachment attachment1;
		
		DateTime date1;
		
		var enumerator1 = pi.m_Attachments.GetEnumerator();
		try
		{
			while (enumerator1.MoveNext())
			{
				attachment1 = (WorkflowAttachment)enumerator1.Current;
				ar.AddByte(Convert.ToByte(58));
				ar.AddInt32(0);
				ar.AddString(attachment1.FQN);
				ar.AddString(attachment1.CreatedBy);
				date1 = DateTime.Now;
				ar.AddDateTime(date1);
				ar.AddString(attachment1.FileName);
				// GetFile is only tested for null here; the bytes themselves come from
				// ReadBytesFromStream.
				if (object.ReferenceEquals(attachment1.GetFile(), null) == false)
				{
					ar.AddBool(true);
					ar.AddByteArray(attachment1.ReadBytesFromStream());
				}
				else
				{
					ar.AddBool(false);
				}
			}
		}
		finally
		{
			var disposable1 = enumerator1 as IDisposable;
			if (object.ReferenceEquals(disposable1, null) == false)
			{
				disposable1.Dispose();
			}
		}
	}
	
	
	/// <summary>
	/// Writes one rights row through the log connection, trying up to three times on SqlException.
	/// Each attempt disposes what the last one left and reopens the connection.
	/// </summary>
	internal static void CreateLogRights(string user, int psid, bool admin, bool start, bool view, bool viewpart, bool serverevent)
	{
		SqlCommand cm;
		
		SqlConnection cn;

		string[] saErrors;

			string[] saInserts;

			int iTry;

			int iTryMax;

			string sSource;
			
		iTry = 0;
		sSource = "K2Sql.CreateLogRights";
		cn = null;
		cm = null;
		iTryMax = 3;
		while (true)
		{
			iTry = iTry + 1;
			try
			{
				if ((object.ReferenceEquals(cm, null) == false))
				{
					cm.Dispose();
					cm = null;
				}
				if ((object.ReferenceEquals(cn, null) == false))
				{
					cn.Dispose();
					cn = null;
				}
				
				cn = OpenLogConnection();
				
				cm = CreateCommand("[ServerLog].[kProcRightsCreate]", cn);
				cm.Parameters.AddWithValue("@ProcSetID", psid);
				cm.Parameters.AddWithValue("@User", user);
				cm.Parameters.AddWithValue("@Admin", admin);
				cm.Parameters.AddWithValue("@Start", start);
				cm.Parameters.AddWithValue("@View", view);
				cm.Parameters.AddWithValue("@ViewPart", viewpart);
				cm.Parameters.AddWithValue("@ServerEvent", serverevent);
				cm.ExecuteNonQuery();
				
				break;
			}
			catch (System.Data.SqlClient.SqlException ex)
			{
				
				saInserts = new string[1];
				
				saInserts[0] = ex.Message.ToString();

				K2Server.GetLogger().LogExceptionMsg(sSource, 1, saInserts, ex);
				
				if (iTry >= iTryMax)
				{
					
					saErrors = new string[1];
					
					saErrors[0] = ex.Message.ToString();
					
					K2Server.GetLogger().ThrowLogMessage(sSource, 24129, saErrors);
					break;
				}
				// Between attempts this calls TestLogConnection rather than WaitRandom, so the
				// shown code adds no delay before the retry.
				TestLogConnection();
				
			}
			finally
			{
				CloseConnection(cn); // force closure
				if ((object.ReferenceEquals(cm, null) == false))
				{
					cm.Dispose();
					cm = null;
				}
				if ((object.ReferenceEquals(cn, null) == false))
				{
					cn.Dispose();
					cn = null;
				}
				
			}
		}
	}
	/// <summary>
	/// Brings stored process rights in line with a list read from ar, using one transaction per
	/// attempt and retrying up to three times on SqlException. type 0 or 1 groups the list by one
	/// process set, with users or groups as keys; type 2 or 3 groups it by one user or group, with
	/// process set IDs as keys. Differing entries are saved, stale ones are optionally removed, and
	/// each touched process set gets SaveAsyncProcRights. The upper-cased name of every user or
	/// group changed is added to cache.
	/// </summary>
	internal static void SaveProcRights(byte type, ref SourceCode.Workflow.Runtime.ArchiveX ar, ref System.Collections.Hashtable cache, bool remove)
	{
		bool bHeadList;

		int i;

		int iProcSet;

		int iRemoveProcSet;

		int iCount;

		GroupBy grp;

		IdentityPermissionType idType;

		IdentityPermissionType rightType;

		string sSource;

		int iTry;

		int iTryMax;

		string sFqn;

		Rights right;

		SqlConnection cn;

		string[] saErrors;

		SqlCommand cm;

		SqlException ex;

		bool bCommitTrans;

		string[] saInserts;

		FQName fqn;

		string sUserGroup;

		Rights hrl;

		RightsList rl;

		FQName fqnUser;
		
		RightsList allrl;
		
		IDictionaryEnumerator en;
		
		Dictionary<string, int> removes;
		
		string userOrGroup;
		
		List<int> procsets;
		
		SqlTransaction trans;
		
		System.Threading.LockCookie cookie;
		
		grp = default(GroupBy);
		idType = default(IdentityPermissionType);
		try
		{
			// UpgradeToWriterLock returns a cookie. The inner finally passes it to
			// DowngradeFromWriterLock to return to a reader lock, which the outer finally then
			// releases, so the upgrade and release always pair up.
			m_Lock.AcquireReaderLock(System.Threading.Timeout.Infinite);
			cookie = m_Lock.UpgradeToWriterLock(System.Threading.Timeout.Infinite);
			try
			{
				iTryMax = 3;
				sSource = "K2Sql::SaveProcRights";
				iTry = 0;
				cn = null;
				trans = null;
				cm = null;
				bCommitTrans = true;
				// The archive is read once, before the retry loop: a retry works from the same list
				// and does not read on from where the failed try stopped.
				// From archive version 19 on, the payload starts with an entry count and
				// each entry carries its own type byte ("head list"). Older archives hold
				// one list of a single type that runs to the end of the archive.
				if (ar.Version >= 19)
				{
					iCount = ar.GetInt32();
				}
				else
				{
					iCount = 1;
				}
				
				bHeadList = ar.Version < 19 ? false : true;
				
				iProcSet = 0;
				sUserGroup = string.Empty;
				
				// The header after the optional count holds either a process set ID (types 0, 1)
				// or a name (types 2, 3). A name for type 2 is always resolved to its fully
				// qualified form.
				switch (type)
				{
					case 0:
						iProcSet = ar.GetInt32();
						grp = GroupBy.ByProcSet;
						idType = IdentityPermissionType.User;
						break;
					case 1:
						iProcSet = ar.GetInt32();
						grp = GroupBy.ByProcSet;
						idType = IdentityPermissionType.Group;
						break;
					case 2:
						fqn = K2Server.m_SecurityManager.GetFullyQualifiedName(ar.GetString());
						sUserGroup = fqn.FQN;
						grp = GroupBy.ByUser;
						idType = IdentityPermissionType.User;
						break;
					case 3:
						sFqn = ar.GetString();
						// For type 3, Everyone in any letter case becomes the literal "Everyone"
						// instead of going through the security manager.
						if (string.Equals(sFqn , "Everyone", StringComparison.OrdinalIgnoreCase))
						{
							sUserGroup = "Everyone";
						}
						else
						{
							fqn = K2Server.m_SecurityManager.GetFullyQualifiedName(sFqn);
							sUserGroup = fqn.FQN;
						}
						grp = GroupBy.ByUser;
						idType = IdentityPermissionType.Group;
						break;
				}
				
				// Holds the desired rights parsed from the archive; it is built once and reused
				// unchanged by every retry.
				allrl = new RightsList();
				
				// Head list: each entry is a key, five flags and a type byte. Example: version 19,
				// type 0, count 2 reads a process set ID, then twice a name, five bools and a
				// byte.
				if (bHeadList == true)
				{
					i = 0;
					while (i < iCount)
					{
						if (grp == GroupBy.ByProcSet)
						{
							// Everyone is normalized to one spelling so it matches the stored key;
							// any other name is resolved to its fully qualified form.
							sUserGroup = ar.GetString();
							if (string.Equals(sUserGroup , "Everyone", StringComparison.OrdinalIgnoreCase))
							{
								sUserGroup = "Everyone";
							}
							else
							{
								fqnUser = K2Server.m_SecurityManager.GetFullyQualifiedName(sUserGroup);
								sUserGroup = fqnUser.FQN;
							}
							
							// C# evaluates arguments left to right, so the five flags and the type
							// byte are read in archive order.
							allrl.AddMerge(sUserGroup, ar.GetBool(), ar.GetBool(), ar.GetBool(), ar.GetBool(), ar.GetBool(), ar.GetByte());
						}
						else if (grp == GroupBy.ByUser)
						{
							allrl.AddMerge(ar.GetInt32(), ar.GetBool(), ar.GetBool(), ar.GetBool(), ar.GetBool(), ar.GetBool(), ar.GetByte());
						}
						
						i = i + 1;
					}
				}
				else
				{
					// The old format has no count and no per-entry type, so entries are read until
					// the archive position reaches its size. Every name is resolved, Everyone
					// included.
					while (ar.Position < ar.Size)
					{
						if (grp == GroupBy.ByProcSet)
						{
							fqnUser = K2Server.m_SecurityManager.GetFullyQualifiedName(ar.GetString());
							allrl.Add(fqnUser.FQN, ar.GetBool(), ar.GetBool(), ar.GetBool(), ar.GetBool(), ar.GetBool());
						}
						else if (grp == GroupBy.ByUser)
						{
							allrl.Add(ar.GetInt32(), ar.GetBool(), ar.GetBool(), ar.GetBool(), ar.GetBool(), ar.GetBool());
						}
					}
				}
				
				// Each attempt reloads the stored rights inside its own transaction, so a retry
				// compares against the database as it then stands.
				while (true)
				{
					iTry = iTry + 1;
					// Cleared at the start of every attempt so only the success path, which sets
					// it just before break, leads to a commit.
					bCommitTrans = false;
					try
					{
						CloseConnection(cn);
						if ((object.ReferenceEquals(cm, null) == false))
						{
							cm.Dispose();
							cm = null;
						}
						if ((object.ReferenceEquals(trans, null) == false))
						{
							trans.Dispose();
							trans = null;
						}
						if ((object.ReferenceEquals(cn, null) == false))
						{
							cn.Dispose();
							cn = null;
						}
						
						cn = OpenConnection();
						
						trans = BeginTransaction(cn);
						
						rl = null;
						
						// Head-list mode compares against user and group rights merged into one
						// list (the group side merged with byte 1). The old format compares only
						// against the list that matches idType.
						if (grp == GroupBy.ByProcSet)
						{
							if (bHeadList)
							{
								rl = GetProcUserRightList(iProcSet);
								rl.Merge(GetProcGroupRightList(iProcSet) , (byte)1);
							}
							else if (idType == IdentityPermissionType.User)
							{
								rl = GetProcUserRightList(iProcSet);
							}
							else
							{
								rl = GetProcGroupRightList(iProcSet);
							}
						}
						else if (bHeadList)
						{
							rl = GetUserProcRightList(sUserGroup);
							rl.Merge(GetGroupProcRightList(sUserGroup) , (byte) 1);
						}
						else if (idType == IdentityPermissionType.User)
						{
							rl = GetUserProcRightList(sUserGroup);
						}
						else
						{
							rl = GetGroupProcRightList(sUserGroup);
						}
						
						en = allrl.GetEnumerator();
						
						// Collects the process set IDs touched in by-user mode, so that
						// SaveAsyncProcRights runs once per process set.
						procsets = new List<int>(new List<int>());
						
						if (object.ReferenceEquals(en, null) == false)
						{
							while (en.MoveNext())
							{
								right = (Rights)en.Value;
								hrl = rl.GetRights(en.Key);
								
								// Only entries that Compare reports as different from the stored
								// rights are written; identical entries cause no database call.
								if (right.Compare(hrl) == false)
								{
									if (grp == GroupBy.ByProcSet)
									{
										// Only the key that varies is overwritten: the name in
										// by-process-set mode, the process set ID in by-user mode.
										// The other one keeps the value parsed from the header.
										sUserGroup = (string)en.Key;
									}
									else if (grp == GroupBy.ByUser)
									{
										iProcSet = (int)en.Key;
										if (procsets.Contains(iProcSet) == false)
										{
											procsets.Add(iProcSet);
										}
									}
									
									// A head-list entry carries its own type, so one list can mix
									// users and groups; the old format applies idType to every
									// entry.
									if (bHeadList)
									{
										rightType = (IdentityPermissionType)right.m_Type;
									}
									else
									{
										rightType = idType;
									}
									
									if (rightType == IdentityPermissionType.User)
									{
										SaveUserProcRights(sUserGroup, iProcSet, right.m_Admin, right.m_Start, right.m_View, right.m_ViewPart, right.m_ServerEvent , cn , trans);
									}
									else if (rightType == IdentityPermissionType.Group)
									{
										SaveGroupProcRights(sUserGroup, iProcSet, right.m_Admin, right.m_Start, right.m_View, right.m_ViewPart, right.m_ServerEvent , cn , trans);
									}
									
									// The cache is used as a set of upper-cased names whose values
									// are all null; the Contains check avoids the duplicate-key
									// exception Hashtable.Add would raise.
									userOrGroup = sUserGroup.ToUpperInvariant();
									if (cache.Contains(userOrGroup) == false)
									{
										cache.Add(userOrGroup, null);
									}
								}
							}
						}
						
						// Example: old format, stored {A, B}, new {A}: B is removed under idType.
						// Head list, stored {A, B}, new has B with all five flags false: B is
						// removed under its own type. A stored key missing from a head list is
						// kept.
						if (remove == true)
						{
							removes = new Dictionary<string, int>();
							
							en = rl.GetEnumerator();
							
							if (object.ReferenceEquals(en, null) == false)
							{
								while (en.MoveNext())
								{
									right = allrl.GetRights(en.Key);
									if (object.ReferenceEquals(right, null))
									{
										if (!bHeadList)
											removes.Add(en.Key.ToString(), (int)idType);
									}
									else if (bHeadList && (right.m_Admin == false && right.m_Start == false && right.m_View == false
										&& right.m_ViewPart == false && right.m_ServerEvent == false))
									{
										removes.Add(en.Key.ToString(), (int)right.m_Type);
									}
								}
							}
							
							// By process set, the whole removal set goes to RemoveProcRights with
							// an empty name. By user, each key is a process set ID that is parsed
							// back and removed under idType, not under the type stored as the
							// dictionary value.
							if (grp == GroupBy.ByProcSet)
							{
								RemoveProcRights(iProcSet, string.Empty, removes, ref cache, cn, trans);
							}
							else if (grp == GroupBy.ByUser)
							{
								foreach (string key in removes.Keys)
								{
									iRemoveProcSet = int.Parse(key);
									if (procsets.Contains(iRemoveProcSet) == false)
									{
										procsets.Add(iRemoveProcSet);
									}
									
									if (idType == IdentityPermissionType.User)
									{
										RemoveUserProcRights(sUserGroup, iRemoveProcSet, cn, trans);
									}
									else
									{
										RemoveGroupProcRights(sUserGroup, iRemoveProcSet, cn, trans);
									}
									
									userOrGroup = sUserGroup.ToUpperInvariant();
									if (cache.Contains(userOrGroup) == false)
									{
										cache.Add(userOrGroup, null);
									}
								}
							}
							
							removes.Clear();
							removes = null;
						}
						
						// By process set, only the one header process set gets the follow-up; by
						// user, every process set saved or removed above gets it.
						if (grp == GroupBy.ByProcSet)
						{
							SaveAsyncProcRights(iProcSet, cn, trans);
						}
						else
						{
							foreach (int procset in procsets)
							{
								SaveAsyncProcRights(procset, cn, trans);
							}
						}
						// Set just before break, so the finally block commits only when the whole
						// attempt succeeded.
						bCommitTrans = true;
						break;
					}
					catch (System.Data.SqlClient.SqlException ex1)
					{
						// The attempt's work is rolled back before logging, so a retry starts from
						// the committed state. After the third failure the error goes to
						// ThrowLogMessage and the loop breaks.
						ex = ex1;
						bCommitTrans = false;
						RollbackTransaction(trans);
						
						saInserts = new string[1];
						
						saInserts[0] = ex.Message.ToString();
						
						K2Server.GetLogger().LogExceptionMsg(sSource, 1, saInserts, ex);
						
						if (iTry >= iTryMax)
						{
							
							saErrors = new string[1];
							
							saErrors[0] = ex.Message.ToString();
							
							K2Server.GetLogger().ThrowLogMessage(sSource, 24129, saErrors);
							break;
						}
						WaitRandom(iTry);
						
					}
					finally
					{
						// The commit happens in finally, so a successful break commits. A non-SQL
						// exception reaches this point with bCommitTrans false, so nothing is committed.
						if (bCommitTrans)
						{
							CommitTransaction(trans);
						}
						CloseConnection(cn); // force closure
						if ((object.ReferenceEquals(cm, null) == false))
						{
							cm.Dispose();
							cm = null;
						}
						if ((object.ReferenceEquals(trans, null) == false))
						{
							trans.Dispose();
							trans = null;
						}
						if ((object.ReferenceEquals(cn, null) == false))
						{
							cn.Dispose();
							cn = null;
						}
						
					}
				}
			}
			finally
			{
				// Runs even when an exception escapes the retry loop, so the writer lock is never
				// left held.
				m_Lock.DowngradeFromWriterLock(ref cookie);
			}
		}
		finally
		{
			m_Lock.ReleaseReaderLock();
		}
	}
	
	
	/// <summary>
	/// Writes one rights row with the same parameters as CreateLogRights, but through the save
	/// procedure on the caller's connection and transaction, with no retry. The caller owns commit
	/// and close.
	/// </summary>
	internal static void SaveLogRights(string user, int psid, bool admin, bool start, bool view, bool viewpart, bool serverevent, SqlConnection cn, SqlTransaction trans)
	{
		SqlCommand cm;
		
		cm = null;
		try
		{
			cm = CreateCommand("[ServerLog].[kProcRightsSave]", cn, trans);
			cm.Parameters.AddWithValue("@ProcSetID", psid);
			cm.Parameters.AddWithValue("@User", user);
			cm.Parameters.AddWithValue("@Admin", admin);
			cm.Parameters.AddWithValue("@Start", start);
			cm.Parameters.AddWithValue("@View", view);
			cm.Parameters.AddWithValue("@ViewPart", viewpart);
			cm.Parameters.AddWithValue("@ServerEvent", serverevent);
			cm.ExecuteNonQuery();
		}
		finally
		{
			if (cm != null)
				cm.Dispose();
		}
	}
}
