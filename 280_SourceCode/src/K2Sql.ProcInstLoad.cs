/*
 * Reads and writes process-instance records through SQL stored procedures for the partial K2Sql
 * class. Most database methods follow one pattern: open a fresh connection, run one procedure, and
 * on a SqlException log it and retry up to three attempts, with WaitRandom or a log-connection
 * check between tries. A finally block closes and disposes the reader, command and connection on
 * every pass. CreateProcInst first builds an ArchiveX payload, then writes the instance to the
 * server database and a matching row to the log database under two transactions committed in that
 * order. OpenProcessInstance rebuilds a client-side instance from one row and overlays field
 * definitions, while LoadProcInst goes through the process-instance manager's lock instead of SQL.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using SourceCode.Data;
using SourceCode.Logging;
using SourceCode.KO;
using SourceCode.Workflow;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using SourceCode.Threading;

internal partial class K2Sql : K2SqlShared
{
	/// <summary>
	/// Returns the scalar from [Server].[kPIIDFromErrId] for errid, and piid stays 0 until a call
	/// succeeds. retries is incremented before each try, so with MAX_TRIES of 3 the first and
	/// second SqlException lead to WaitRandom(1) and WaitRandom(2), and the third reaches
	/// ThrowLogMessage with code 24129.
	/// </summary>
	internal static int GetPIIDFromErrId(int errid)
	{
		int piid = 0;
		int retries = 0;
		int MAX_TRIES = 3;
		string source = "K2Sql.GetPIIDFromErrId";

		SqlConnection cn = null;
		SqlCommand cm = null;

		while (true)
		{
			retries++;
			try
			{
				CloseConnection(cn);

				cn = OpenConnection();

				cm = CreateCommand("[Server].[kPIIDFromErrId]", cn);
				cm.Parameters.AddWithValue("@ID", errid);

				piid = ExecuteScalar(cm);
				break;
			}
			catch (SqlException e)
			{
				// Every failed attempt is logged with code 1 before the retry decision, so
				// failures that a later retry recovers from still leave a log entry.
				K2Server.GetLogger().LogExceptionMsg(source, 1L, new string[]
					{ 
						e.Message.ToString()
					}, e);

				if (retries >= MAX_TRIES)
				{
					K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[]
						{ 
							e.Message.ToString()
						});
				}
				else
				{
					WaitRandom(retries);				
				}
			}
			finally
			{
				// This runs after success, after a failed attempt and on the break, so each
				// attempt releases its command and connection before the next one opens.
				CloseConnection(cn);
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}

		return piid;
	}

	/// <summary>
	/// Reads from the log database through OpenLogConnection rather than the server database.
	/// Between failed attempts it calls TestLogConnection instead of WaitRandom.
	/// </summary>
	internal static int GetPSIDFromPIID(int piid)
	{
		int psid = 0;
		int retries = 0;
		int MAX_TRIES = 3;
		string source = "K2Sql.GetPSIDFromPIID";

		SqlConnection cn = null;
		SqlCommand cm = null;

		while (true)
		{
			retries++;
			try
			{
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
				cn = OpenLogConnection();

				cm = CreateCommand("[ServerLog].[kPSIDFromPIID]", cn);
				cm.Parameters.AddWithValue("@PIID", piid);
				psid = ExecuteScalar(cm);
				break;
			}
			catch (SqlException e)
			{
				K2Server.GetLogger().LogExceptionMsg(source, 1L, new string[]
					{ 
						e.Message.ToString()
					}, e);

				if (retries >= MAX_TRIES)
				{
					K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[]
						{ 
							e.Message.ToString()
						});
				}
				else
				{
					TestLogConnection();
				}
			}
			finally
			{
				CloseConnection(cn);
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}

		return psid;
	}

	/// <summary>
	/// Same lookup and retry handling as GetPSIDFromPIID, but keyed by process id through
	/// [ServerLog].[kPSIDFromPID].
	/// </summary>
	internal static int GetPSIDFromPID(int pid)
	{
		int psid = 0;
		int retries = 0;
		int MAX_TRIES = 3;
		string source = "K2Sql.GetPSIDFromPID";

		SqlConnection cn = null;
		SqlCommand cm = null;

		while (true)
		{
			retries++;
			try
			{
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
				cn = OpenLogConnection();

				cm = CreateCommand("[ServerLog].[kPSIDFromPID]", cn);
				cm.Parameters.AddWithValue("@PID", pid);
				psid = ExecuteScalar(cm);
				break;
			}
			catch (SqlException e)
			{
				K2Server.GetLogger().LogExceptionMsg(source, 1L, new string[]
					{ 
						e.Message.ToString()
					}, e);

				if (retries >= MAX_TRIES)
				{
					K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[]
						{ 
							e.Message.ToString()
						});
				}
				else
				{
					TestLogConnection();
				}
			}
			finally
			{
				CloseConnection(cn);
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}

		return psid;
	}

	/// <summary>
	/// Returns the first-column ids of instances whose server id is K2Server.m_ServerID and whose
	/// status is Running. An empty list means the procedure returned no rows.
	/// </summary>
	internal static List<int> GetRunningProcInsts()
	{
		List<int> piids = new List<int>();
		int retries = 0;
		int MAX_TRIES = 3;
		string source = "K2Sql.GetRunningProcInsts";

		SqlConnection cn = null;
		SqlCommand cm = null;
		SqlDataReader dr = null;

		while (true)
		{
			retries++;
			try
			{
				CloseConnection(cn);

				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();

				cm = CreateCommand("[Server].[kProcInstRunning]", cn);
				cm.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
				cm.Parameters.AddWithValue("@Status", ProcInstStatus.Running);

				dr = cm.ExecuteReader();

				// Clearing here matters on retry: if an earlier attempt added some ids and then
				// failed mid-read, those ids would otherwise be added twice.
				piids.Clear();
				while (dr.Read())
				{
					piids.Add(dr.GetInt32(0));
				}

				break;
			}
			catch (SqlException e)
			{
				K2Server.GetLogger().LogExceptionMsg(source, 1L, new string[]
					{ 
						e.Message.ToString()
					}, e);

				if (retries >= MAX_TRIES)
				{
					K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[]
						{ 
							e.Message.ToString()
						});
				}
				else
				{
					WaitRandom(retries);
				}
			}
			finally
			{
				CloseConnection(cn);
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}

		return piids;
	}

	internal static bool CreateProcInst(SourceCode.KO.ProcessInstance pi)
	{
		int retries = 0;
		int MAX_TRIES = 3;
		string source = "K2Sql.CreateProcInst";

		string delegatedBy = null;
		SqlCommand cm;
		SqlDataReader dr;
		SqlConnection cn;
		SqlConnection cnLog;
		SqlTransaction tr;
		SqlTransaction trLog;
		ArchiveX ax = null;
		Exception lastException = null;
		try
		{
			// ax is stamped with version 31 and then filled by the Log* calls. Because
			// m_ActInsts[0] is read, the instance must already hold at least one activity
			// instance.
			ax = new ArchiveX();
			ax.AddVersion(31);

			LogPIDCreate(pi, ax);
			LogPIXCreate(pi, ax);
			LogActInstCreate(pi.m_ActInsts[0], ax);
			LogProcAuditCreate(pi, ax);
			// Audit records are appended only when the data or xml fields report changes, and
			// comment or attachment records only when unsaved items exist.
			if (pi.m_DataFields.IsModified())
			{
				LogPIDAudit(pi, ax);
			}
			if (pi.m_XmlFields.IsModified())
			{
				LogPIXAudit(pi, ax);
			}

			WorkflowComments unsavedComments = pi.m_UnsavedComments;
			if (unsavedComments != null && unsavedComments.Count > 0)
			{
				LogProcInstCommentCreate(pi, ax);
			}

			WorkflowAttachments unsavedAttachments = pi.m_UnsavedAttachments;
			if (unsavedAttachments != null && unsavedAttachments.Count > 0)
			{
				LogProcInstAttachmentCreate(pi, ax);
			}

			ax.Update();
			ax.Reset();

			// Each attempt opens its own server and log connections with a ReadCommitted
			// transaction on each, so a failure before the commits rolls back the work on both
			// databases.
			while (true)
			{
				cn = null;
				cnLog = null;

				tr = null;
				trLog = null;
				dr = null;
				cm = null;
				try
				{					
					cn = OpenConnection();
					cnLog = OpenLogConnection();

					tr = cn.BeginTransaction(IsolationLevel.ReadCommitted);
					trLog = cnLog.BeginTransaction(IsolationLevel.ReadCommitted);

					cm = CreateCommand("[Server].[kProcInstCreate]", cn, tr);

					cm.Parameters.AddWithValue("@ProcID", pi.m_Process.m_ID);
					cm.Parameters.AddWithValue("@Status", pi.m_Status);
					cm.Parameters.AddWithValue("@StartDate", pi.m_StartDate);
					cm.Parameters.AddWithValue("@Originator", pi.m_Originator.FQN);
					cm.Parameters.AddWithValue("@Priority", pi.m_Priority);
					cm.Parameters.AddWithValue("@ExpectedDuration", pi.m_ExpectedDuration);
					cm.Parameters.AddWithValue("@Folio", pi.Folio);
					// For the Image parameters, the .Value assignment replaces the SqlDbType enum
					// passed to AddWithValue with the serialized bytes.
					cm.Parameters.AddWithValue("@State", SqlDbType.Image).Value = pi.GetBytes();
					cm.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
					cm.Parameters.AddWithValue("@Guid", pi.m_Guid);
					cm.Parameters.AddWithValue("@FieldID", pi._FieldID);
					cm.Parameters.AddWithValue("@Data", SqlDbType.Image).Value = (pi.m_DataFields.GetBytes());
					cm.Parameters.AddWithValue("@Xml", SqlDbType.Image).Value = (pi.m_XmlFields.GetBytes());
					cm.Parameters.AddWithValue("@LogData", SqlDbType.Image).Value = (ax.GetBytes());
					cm.Parameters.AddWithValue("@Delegated", pi.m_Delegated);
					if (pi.m_Delegated)
					{
						delegatedBy = pi.m_DelegateUser.FQN;
					}
					else
					{
						delegatedBy = string.Empty;
					}
					cm.Parameters.AddWithValue("@DelegatedBy", delegatedBy);

					// The procedure returns the new instance id in column 0. Only when a row comes
					// back are the ids set and the field, async and IPC data saved on the same
					// transaction. The reader is closed first because a SqlConnection without MARS
					// cannot run another command while a reader is open.
					dr = cm.ExecuteReader(CommandBehavior.SingleRow);
					if (dr.Read())
					{
						pi.m_ID = dr.GetInt32(0);
						pi.m_ExecutingProcID = pi.m_Process.m_ID;
						dr.Close();
						dr.Dispose();
						dr = null;

						SaveFieldsOnDemand(cn, tr, true, pi.m_ID, pi.m_DataFields, pi.m_XmlFields);
						SaveAsync(cn, tr, pi);
						SaveIPC(cn, tr, pi);
					}

					// The log row reuses pi.m_ID from the insert above. Here @Status is cast to
					// byte and @ProcSetID is taken from the process.
					cm = CreateCommand("[ServerLog].[lProcInstCreate]", cnLog, trLog);

					cm.Parameters.AddWithValue("@ID", pi.m_ID);
					cm.Parameters.AddWithValue("@ProcID", pi.m_Process.m_ID);
					cm.Parameters.AddWithValue("@Status", (byte)pi.m_Status);
					cm.Parameters.AddWithValue("@StartDate", pi.m_StartDate);
					cm.Parameters.AddWithValue("@Originator", pi.m_Originator.FQN);
					cm.Parameters.AddWithValue("@Priority", pi.m_Priority);
					cm.Parameters.AddWithValue("@ExpectedDuration", pi.m_ExpectedDuration);
					cm.Parameters.AddWithValue("@Folio", SqlDbType.NVarChar).Value = pi.m_Folio;
					cm.Parameters.AddWithValue("@Delegated", pi.m_Delegated);
					if (pi.m_Delegated)
					{
						cm.Parameters.AddWithValue("@DelegatedBy", pi.m_DelegateUser.FQN);
					}
					else
					{
						cm.Parameters.AddWithValue("@DelegatedBy", "");
					}
					cm.Parameters.AddWithValue("@ProcSetID", pi.Process.m_ProcSetID);
					cm.ExecuteNonQuery();

					// The server transaction commits first, then the log transaction, and only
					// after both does the loop exit.
					CommitTransaction(tr);
					CommitTransaction(trLog);
					break;
				}
				catch (Exception e)
				{
					// Catches any exception, not only SqlException, so a failure in the Save
					// helpers or a commit is also retried. Everything is rolled back and released
					// before TestConnection and CheckProcInstCreate run.
					lastException = e;
					if (dr != null)
					{
						dr.Close();
						dr.Dispose();
						dr = null;
					}
					if (tr != null)
					{
						RollbackTransaction(tr);
						tr.Dispose();
						tr = null;
					}
					if (trLog != null)
					{
						RollbackTransaction(trLog);
						trLog.Dispose();
						trLog = null;
					}
					if (cn != null)
					{
						CloseConnection(cn);
						cn.Dispose();
						cn = null;
					}
					if (cnLog != null)
					{
						CloseConnection(cnLog);
						cnLog.Dispose();
						cnLog = null;
					}

					TestConnection();
					
					// A nonzero result from CheckProcInstCreate is stored in pi.m_ID before the
					// next attempt. Zero leaves m_ID unchanged.
					int num2 = CheckProcInstCreate(pi);
					if (num2 != 0)
					{
						pi.m_ID = num2;
					}

					// Here retries counts failures and is compared with ==, so failures 1 and 2
					// wait WaitRandom(1) and WaitRandom(2). The third logs the exception with code
					// 24129 and passes it to ThrowLogMessage.
					retries++;
					if (retries == MAX_TRIES)
					{
						K2Server.GetLogger().LogExceptionMsg(source, 24129L, new string[]
							{ 
								lastException.Message
							}, lastException);

						K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[]
							{ 
								lastException.Message.ToString()
							});
					}
					else
					{
						WaitRandom(retries);
					}
				}
				finally
				{
					if (cm != null)
					{
						cm.Dispose();
						cm = null;
					}
					if (dr != null)
					{
						dr.Close();
						dr.Dispose();
						dr = null;
					}
					if (tr != null)
					{
						tr.Dispose();
						tr = null;
					}
					if (trLog != null)
					{
						trLog.Dispose();
						trLog = null;
					}
					if (cn != null)
					{
						CloseConnection(cn);
						cn.Dispose();
						cn = null;
					}
					if (cnLog != null)
					{
						CloseConnection(cnLog);
						cnLog.Dispose();
						cnLog = null;
					}
				}
			}
		}
		finally
		{
			// ax is disposed whether the loop ends by success or leaves through an exception.
			if (ax != null)
			{
				ax.Dispose();
			}
		}

		return true;
	}

	/// <summary>
	/// Loads stored data and xml field bytes for id fid within instance pi.m_ID. type 1 to 4
	/// selects one of four [Server] procedures. When no row is returned, data and xml are left
	/// untouched.
	/// </summary>
	internal static void LoadFields(SourceCode.KO.ProcessInstance pi, int type, int fid, SourceCode.KO.DataFields data, SourceCode.KO.XmlFields xml)
	{
		int retries = 0;
		int MAX_TRIES = 3;
		string source = "K2Sql.LoadFields";

		string cmd = null;
		switch (type)
		{
			case 1:
				cmd = "[Server].[kFieldProcInst]";
				break;
			case 2:
				cmd = "[Server].[kFieldActInst]";
				break;
			case 3:
				cmd = "[Server].[kFieldActInstDest]";
				break;
			case 4:
				cmd = "[Server].[kFieldSlot]";
				break;
		}

		SqlConnection cn = null;
		SqlCommand cm = null;
		SqlDataReader dr = null;
		while (true)
		{
			retries++;
			try
			{
				CloseConnection(cn);

				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();

				cm = CreateCommand(cmd, cn);
				cm.Parameters.AddWithValue("@ProcInstID", pi.m_ID);
				cm.Parameters.AddWithValue("@ID", fid);

				// SequentialAccess requires columns to be read in ascending order, so column 0
				// must be read before column 1 and the two LoadBytes calls must stay in this
				// order.
				dr = cm.ExecuteReader(CommandBehavior.SequentialAccess);
				if (dr.Read())
				{
					data.LoadBytes(pi, GetImage(dr, 0));
					xml.LoadBytes(pi, GetImage(dr, 1));
				}
				break;
			}
			catch (SqlException e)
			{
				K2Server.GetLogger().LogExceptionMsg(source, 1L, new string[]
					{ 
						e.Message.ToString()
					}, e);

				if (retries >= MAX_TRIES)
				{
					K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[]
						{ 
							e.Message.ToString()
						});
				}
				else
				{
					WaitRandom(retries);
				}
			}
			finally
			{
				CloseConnection(cn);
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}
	}

	/// <summary>
	/// Copies metadata, category and the hidden flag from each definition onto the data field of
	/// the same name. Definitions with no matching field are skipped, and fields with no definition
	/// keep their values.
	/// </summary>
	internal static void LoadDataDef(SourceCode.Workflow.Client.DataFields dfs, DataFieldDefinitions defs)
	{
		foreach (DataFieldDefinition dataFieldDefinition in defs)
		{
			if (dfs.GetItem(dataFieldDefinition.Name) != null)
			{
				var dataField = dfs[dataFieldDefinition.Name];
				dataField.m_MetaData = dataFieldDefinition.m_MetaData;
				dataField.m_Category = dataFieldDefinition.m_Category;
				dataField.m_Hidden = dataFieldDefinition.m_Hidden;
			}
		}
	}

	/// <summary>
	/// Same name-matched copy as LoadDataDef, but for xml fields, and it also carries the schema
	/// and XSL.
	/// </summary>
	internal static void LoadXmlDef(SourceCode.Workflow.Client.XmlFields xfs, XmlFieldDefinitions defs)
	{
		foreach (XmlFieldDefinition xmlFieldDefinition in defs)
		{
			if (xfs.GetItem(xmlFieldDefinition.Name) != null)
			{
				var xmlField = xfs[xmlFieldDefinition.Name];
				xmlField.m_MetaData = xmlFieldDefinition.m_MetaData;
				xmlField.m_Schema = xmlFieldDefinition.m_Schema;
				xmlField.m_Xsl = xmlFieldDefinition.m_Xsl;
				xmlField.m_Category = xmlFieldDefinition.m_Category;
				xmlField.m_Hidden = xmlFieldDefinition.m_Hidden;
			}
		}
	}

	internal static void SyncDataDef(SourceCode.Workflow.Client.DataFields dfs, DataFieldDefinitions defs, SourceCode.Workflow.Client.ProcessInstance pi, sbyte ver)
	{
	}

	internal static void SyncXmlDef(SourceCode.Workflow.Client.XmlFields xfs, XmlFieldDefinitions defs, SourceCode.Workflow.Client.ProcessInstance pi, sbyte ver)
	{
	}

	/// <summary>
	/// Obtains the instance through K2Server.m_ProcInstManager.AcquireLock and casts the result to
	/// ProcInstLockSession.
	/// </summary>
	internal static SourceCode.Threading.ProcInstLockSession LoadProcInst(int piid)
	{
		return (SourceCode.Threading.ProcInstLockSession)K2Server.m_ProcInstManager.AcquireLock(new ProcInstLockItemData(piid));
	}

	/// <summary>
	/// Overload for callers that already hold a ProcInstLockItemData.
	/// </summary>
	internal static SourceCode.Threading.ProcInstLockSession LoadProcInst(ProcInstLockItemData procInstData)
	{
		return (SourceCode.Threading.ProcInstLockSession)K2Server.m_ProcInstManager.AcquireLock(procInstData);
	}

	/// <summary>
	/// Returns directly from inside the try, and the finally block still releases the command and
	/// connection. The 0 at the end is reached only through the break after the third failure.
	/// </summary>
	internal static int GetProcInstServerId(int piid)
	{
		int retries = 0;
		int MAX_TRIES = 3;
		string source = "K2Sql.GetProcInstServerId";

		SqlConnection cn = null;
		SqlCommand cm = null;

		while (true)
		{
			retries++;
			try
			{
				CloseConnection(cn);

				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();

				cm = CreateCommand("[Server].[kProcInstServerID]", cn);
				cm.Parameters.AddWithValue("@ProcInstID", piid);

				return ExecuteScalar(cm);
			}
			catch (SqlException e)
			{
				K2Server.GetLogger().LogExceptionMsg(source, 1L, new string[]
					{ 
						e.Message.ToString()
					}, e);

				if (retries >= MAX_TRIES)
				{
					K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[]
						{ 
							e.Message.ToString()
						});
					break;
				}
				else
				{
					WaitRandom(retries);
				}
			}
			finally
			{
				CloseConnection(cn);
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}

		return 0;
	}

	/// <summary>
	/// Builds a client-side ProcessInstance for id pid from [Server].[kProcInstOpen]. Name, folder,
	/// description and metadata are copied from the process returned by GetProcess for column 0.
	/// Returns null when no row is found, and that return still passes through the finally block.
	/// </summary>
	internal static SourceCode.Workflow.Client.ProcessInstance OpenProcessInstance(int pid)
	{
		int retries = 0;
		int MAX_TRIES = 3;
		string source = "K2Sql::OpenProcessInstance";

		SourceCode.Workflow.Client.ProcessInstance pi = new SourceCode.Workflow.Client.ProcessInstance(null);
		SqlConnection cn = null;
		SqlCommand cm = null;
		SqlDataReader dr = null;

		while (true)
		{
			retries++;
			try
			{
				CloseConnection(cn);

				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();

				cm = CreateCommand("[Server].[kProcInstOpen]", cn);
				cm.Parameters.AddWithValue("@ID", pid);

				// With SequentialAccess, columns 0 through 9 must be read in the ascending order
				// used below. Reading an earlier column after a later one is not allowed.
				dr = cm.ExecuteReader(CommandBehavior.SequentialAccess);
				if (!dr.Read())
				{
					return null;
				}

				SourceCode.KO.Process p = GetProcess(dr.GetInt32(0));

				pi.m_ID = pid;
				pi.m_ProcID = p.m_ID;
				pi.m_Name = p.m_Name;
				pi.m_FullName = p.m_FullName;
				pi.m_Folder = p.m_Folder;
				pi.m_Description = p.m_Description;
				pi.m_MetaData = p.m_MetaData;

				pi.m_Status = (SourceCode.Workflow.Client.ProcessInstance.Status)dr.GetByte(1);

				DateTime startDate = dr.GetDateTime(2);

				pi.m_StartDate = startDate;
				pi.m_Originator = new SourceCode.Workflow.Client.User();
				pi.m_Originator.m_FQN = dr.GetString(3);
				
				pi.m_Priority = dr.GetInt32(4);
				pi.m_ExpectedDuration = dr.GetInt32(5);
				pi.m_Folio = dr.GetString(6);
				Guid guid = dr.GetGuid(7);
				pi.m_Guid = guid;

				// Stored values are loaded first, and then the process definitions overlay
				// metadata onto fields of matching names. The definition calls only touch fields
				// that exist after LoadDB.
				pi.DataFields.LoadDB(GetImage(dr, 8));
				LoadDataDef(pi.DataFields, p.m_DataFieldDefs);

				pi.XmlFields.LoadDB(GetImage(dr, 9));
				LoadXmlDef(pi.XmlFields, p.m_XmlFieldDefs);

				break;
			}
			catch (SqlException e)
			{
				K2Server.GetLogger().LogExceptionMsg(source, 1L, new string[]
					{ 
						e.Message.ToString()
					}, e);

				if (retries >= MAX_TRIES)
				{
					K2Server.GetLogger().ThrowLogMessage(source, 24129L, new string[]
						{ 
							e.Message.ToString()
						});
				}
				else
				{
					WaitRandom(retries);
				}
			}
			finally
			{
				CloseConnection(cn);
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}

		return pi;
	}
}
