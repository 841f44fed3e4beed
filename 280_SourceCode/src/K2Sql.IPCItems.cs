using System;
using System.Data;
using System.Data.SqlClient;
using SourceCode.KO;
using SourceCode.Logging;

/// <summary>
/// This class encapsulates all SQL that is required for the IPC mechanism to function.
/// <para>This class contains all SQL for both the 3.2 protocol, and also for the legacy protocol.</para>
/// </summary>
internal partial class K2Sql : K2SqlShared
{	
	/// <summary>
	/// Removes the given IPC from the persistent store.
	/// <para>Related to the 3.2 Async Protocol</para>
	/// </summary>
	/// <param name="id">IPCID of the request to remove</param>
	internal static void RemoveIPC(int id)
	{
		string tag = "K2Sql.RemoveIPC";
		int retryCounter = 0;
		int maxRetries = 3; // Potential deadlock possibility, retry 3 times.
		SqlConnection cnn = null;
		SqlCommand cmd = null;
		SqlTransaction trans = null;
		bool doCommit = true;
		
		// Each pass opens a fresh connection and transaction, so a retry never reuses state left
		// by a failed attempt. The loop ends on success or, after the third failure, by logging
		// the error and throwing.
		while(true)
		{
			retryCounter++;
			doCommit = true;
			try
			{
				// Leftover cleanup from a previous attempt. The finally block already nulls these
				// fields, so on a retry they are normally null and this does nothing.
				CloseConnection(cnn);
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
				cnn = OpenConnection();
				trans = BeginTransaction(cnn);

				cmd = CreateCommand("[Server].[kIPCRemove]", cnn, trans);
				cmd.Parameters.AddWithValue("@ID", id);
				cmd.ExecuteNonQuery();
				// The break still runs the finally block, and that is where the commit happens.
				// Success is therefore decided only after ExecuteNonQuery returns without
				// throwing.
				break;
			}
			catch(SqlException ex)
			{
				// Clearing the flag before rollback stops the finally block from committing a
				// transaction that has just been rolled back.
				doCommit = false;
				RollbackTransaction(trans);

				K2Server.GetLogger().LogExceptionMsg(tag, 1, new string[] {ex.Message}, ex);
				// retryCounter is incremented at the top of each pass, so with maxRetries = 3 the
				// procedure runs at most three times. Attempts 1 and 2 wait and retry, and attempt
				// 3 throws.
				if(retryCounter >= maxRetries)
				{
					// ThrowLogMessage is expected to throw, and the finally block still closes and
					// disposes everything. The break after it only runs if that call returns.
					K2Server.GetLogger().ThrowLogMessage(tag, 24129, new string[]{ex.Message});
					break;
				}
				else
				{
					// The back-off receives the attempt number, so the wait can vary by attempt.
					// The random spread helps keep two deadlocked callers from colliding again on
					// the same schedule.
					WaitRandom(retryCounter);
				}
			}
			finally
			{
				// The commit only happens on a successful pass. When a SqlException is caught,
				// doCommit was already cleared, so a failed attempt never commits.
				if(doCommit)
				{
					CommitTransaction(trans);
				}
				CloseConnection(cnn);
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
			}
		}
	}

	/// <summary>
	/// Gets the next IPC item required for the async background worker thread.
	/// <para>This function scans for the next item either at the front of the queue, or the next item after the item passed.</para>
	/// <para>Related to the 3.2 Async Protocol</para>
	/// </summary>
	/// <param name="cur">Current IPC that has been processed, this function will get the next IPC to process.</param>
	/// <returns>An IPC item for the background worker to process.</returns>
	internal static K2IPCItem GetNextIPCItem(K2IPCItem cur)
	{
		string tag = "K2Sql.GetNextIPCItem";
		int retryCounter = 0;
		int maxRetries = 3; // Potential deadlock possibility, retry 3 times.
		SqlConnection cnn = null;
		SqlCommand cmd = null;
		SqlTransaction trans = null;
		SqlDataReader reader = null;
		SqlException sqlEx = null;
		bool doCommit = true;

		int ipcID;
		K2IPCItem knext = null;
		DateTime origin;

		// This follows the same retry pattern as RemoveIPC. On success knext holds the item read,
		// and it stays null when no row comes back or the row carries ID 0.
		while(true)
		{
			retryCounter++;
			doCommit = true;
			try
			{	
				CloseConnection(cnn);
				if(reader != null)
				{
					reader.Dispose();
					reader = null;
				}
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
				cnn = OpenConnection();
				trans = BeginTransaction(cnn);

				cmd = CreateCommand("[Server].[kIPCAsync]", cnn, trans);
				cmd.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
				// A null cur is sent as item ID 0 and type 0. That asks the procedure for the item
				// at the front of the queue rather than the one after cur.
				cmd.Parameters.AddWithValue("@CurItemID", cur != null ? cur.m_ItemID : 0);
				cmd.Parameters.AddWithValue("@CurType", cur != null ? (int)cur.m_Type : 0 );
				// SingleRow means only the first row of the result is read. Column order is fixed:
				// 0 is the IPC ID, 1 the type, 2 the origin date, and 3 the retries, passed as the
				// fourth constructor argument.
				reader = cmd.ExecuteReader(CommandBehavior.SingleRow);
				if(reader.Read())
				{
					ipcID = reader.GetInt32(0);
					// An ID of 0 in the row means no next item, so knext stays null and null is
					// returned just as when there is no row.
					if(ipcID != 0)
					{						
						origin = reader.GetDateTime(2);

						knext = new K2IPCItem(ipcID, (IPCType)reader.GetInt32(1), origin, reader.GetInt32(3));
					}
				}
				break;						
			}
			catch(SqlException ex)
			{
				// sqlEx is only assigned here; it is not read afterwards.
				sqlEx = ex;
				if(reader != null)
				{
					// The reader must be closed before rollback because a connection with an open
					// reader cannot run other commands on the same transaction.
					reader.Close();
				}

				doCommit = false;
				RollbackTransaction(trans);

				K2Server.GetLogger().LogExceptionMsg(tag, 1, new string[] {ex.Message}, ex);
				if(retryCounter >= maxRetries)
				{
					K2Server.GetLogger().ThrowLogMessage(tag, 24129, new string[]{ex.Message});
					break;
				}
				else
				{
					WaitRandom(retryCounter);
				}
			}
			finally
			{
				// The reader is closed before commit for the same reason. Commit fails while a
				// reader is still open on the connection.
				if(reader != null)
				{
					reader.Close();
				}

				if(doCommit)
				{
					CommitTransaction(trans);
				}
			
				CloseConnection(cnn);

				if(reader != null)
				{
					reader.Dispose();
					reader = null;
				}
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
			}
		}
		return knext;
	}



	/// <summary>
	/// Gets an IPC item by ID, this function attempts to update the status of the given IPC Send to processing.
	/// <para>Related to the 3.2 Async Protocol</para>
	/// </summary>
	/// <param name="id">IPCID of the send to process</param>
	/// <returns>The sendable IPC to process.</returns>
	internal static IPC GetIPCSend(int id)
	{
		// ID 0 is treated as "no send" and returns null without touching the database.
		if (id == 0)
			return null;

		string tag = "K2Sql.GetIPCAsyncSend";
		int retryCounter = 0;
		int maxRetries = 3; // Potential deadlock possibility, retry 3 times.
		SqlConnection cnn = null;
		SqlCommand cmd = null;
		SqlTransaction trans = null;
		SqlDataReader reader = null;
		bool doCommit = true;
		
		// These variables have no initial value defined to enforce the data will always be read from DB.
		Guid dstGuid;

		// Create our required variables.
		IPC ipcReq = null;

		string sUser;
		while(true)
		{
			retryCounter++;
			doCommit = true;
			try
			{
				CloseConnection(cnn);
				if(reader != null)
				{
					reader.Dispose();
					reader = null;
				}
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
				cnn = OpenConnection();
				trans = BeginTransaction(cnn);

				cmd = CreateCommand("[Server].[kIPCAsyncSend]", cnn, trans);
				cmd.Parameters.AddWithValue("@ID", id);
				// SequentialAccess requires reading columns strictly in ascending order, which the
				// reads below follow from 0 to 14. Reordering them, or reading a column twice,
				// throws.
				reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
				if(reader.Read())
				{
					ipcReq = new IPC();
					ipcReq.m_ID = id;

					ipcReq.m_SrcProcInstID = reader.GetInt32(0);
					ipcReq.m_SrcEventInstID = reader.GetInt32(1);
					dstGuid = reader.GetGuid(2);
					ipcReq.m_DstGuid = dstGuid;
					ipcReq.m_DstProcInstID = reader.GetInt32(3);
					ipcReq.m_DstServer = reader.GetString(4);
					ipcReq.m_DstPort = reader.GetInt32(5);
					ipcReq.m_DstConStr = reader.GetString(6);
					ipcReq.m_DstProcess = reader.GetString(7);
					ipcReq.m_DstFolio = reader.GetString(8);
					ipcReq.m_DstSync = reader.GetBoolean(9);
					// Columns 10 and 11 are large serialized field sets for the output and input
					// fields. They are read through GetArchiveX so they can be streamed under
					// sequential access.
					ipcReq.m_OutFields.Load(GetArchiveX(reader, 10));
					ipcReq.m_InFields.Load(GetArchiveX(reader, 11));
					// Status and terminate option are stored as tinyint, so GetByte is required.
					// GetInt32 would throw on these columns.
					ipcReq.m_Status = (IPCStatus)reader.GetByte(12);
					// Column 13 is the only nullable column read here. A DBNull user becomes null;
					// every other GetString throws on DBNull.
					sUser = reader.IsDBNull(13) ? null : reader.GetString(13);
					ipcReq.m_DstUser = sUser;
					ipcReq.m_Serialized = true;
					ipcReq.TerminateOption = (IPCTerminateOption)reader.GetByte(14);
				}
				// When no row comes back, ipcReq stays null and the empty transaction is still
				// committed.
				break;
			}
			catch(SqlException ex)
			{
				if(reader != null)
				{
					reader.Close();
				}

				doCommit = false;
				RollbackTransaction(trans);

				K2Server.GetLogger().LogExceptionMsg(tag, 1, new string[] {ex.Message}, ex);
				if(retryCounter >= maxRetries)
				{
					K2Server.GetLogger().ThrowLogMessage(tag, 24129, new string[]{ex.Message});
					break;
				}
				else
				{
					WaitRandom(retryCounter);
				}
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}

				if(doCommit)
				{
					CommitTransaction(trans);
				}
			
				CloseConnection(cnn);

				if(reader != null)
				{
					reader.Dispose();
					reader = null;
				}
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
			}
		}
		return ipcReq;
	}

	/// <summary>
	/// Starts IPC Fetch for Async protocol
	/// <para>Related to the 3.2 Async Protocol</para>
	/// </summary>
	/// <param name="id">IPCID of the fetch to process</param>
	internal static IPC GetIPCAsyncFetch(int id)
	{
		string tag = "K2Sql.GetIPCAsyncFetch";
		int retryCounter = 0;
		int maxRetries = 3; // Potential deadlock possibility, retry 3 times.
		SqlConnection cnn = null;
		SqlCommand cmd = null;
		SqlTransaction trans = null;
		SqlDataReader reader = null;
		bool doCommit = true;

		// Create out required variables.
		IPC ipcReq = null;

		while(true)
		{
			retryCounter++;
			doCommit = true;
			try
			{
				CloseConnection(cnn);
				if(reader != null)
				{
					reader.Dispose();
					reader = null;
				}
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
				cnn = OpenConnection();
				trans = BeginTransaction(cnn);

				cmd = CreateCommand("[Server].[kIPCAsyncFetch]", cnn, trans);
				cmd.Parameters.AddWithValue("@ID", id);
				// Column order for a fetch differs from a send. Server, port and connection string
				// come first, with status and terminate option as bytes at 7 and 8.
				reader = cmd.ExecuteReader(CommandBehavior.SingleRow);
				if(reader.Read())
				{
					ipcReq = new IPC();
					ipcReq.m_ID = id;
					
					ipcReq.m_DstServer = reader.GetString(0);
					ipcReq.m_DstPort = reader.GetInt32(1);
					ipcReq.m_DstConStr = reader.GetString(2);
					ipcReq.m_DstProcInstID = reader.GetInt32(3);
					ipcReq.m_SrcProcInstID = reader.GetInt32(4);
					ipcReq.m_SrcEventInstID = reader.GetInt32(5);
					ipcReq.m_DstSync = reader.GetBoolean(6);
					ipcReq.m_Status = (IPCStatus)reader.GetByte(7);
					ipcReq.m_Serialized = true;
					ipcReq.TerminateOption = (IPCTerminateOption)reader.GetByte(8);
				}
				break;
			}
			catch(SqlException ex)
			{
				if(reader != null)
				{
					reader.Close();
				}

				doCommit = false;
				RollbackTransaction(trans);

				K2Server.GetLogger().LogExceptionMsg(tag, 1, new string[] {ex.Message}, ex);
				if(retryCounter >= maxRetries)
				{
					K2Server.GetLogger().ThrowLogMessage(tag, 24129, new string[]{ex.Message});
					break;
				}
				else
				{
					WaitRandom(retryCounter);
				}
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}

				if(doCommit)
				{
					CommitTransaction(trans);
				}
			
				CloseConnection(cnn);

				if(reader != null)
				{
					reader.Dispose();
					reader = null;
				}
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
			}
		}
		return ipcReq;
	}

	/// <summary>
	/// Starts an IPC Return for the async process.
	/// <para>Related to the 3.2 Async Protocol</para>
	/// </summary>
	/// <param name="pid">PID of the process to retrieve the return for.</param>
	/// <returns>The return object, or null is non-found</returns>
	internal static IPCReturn GetIPCReturn(int pid)
	{
		string tag = "K2Sql.GetIPCReturn";
		int retryCounter = 0;
		int maxRetries = 3; // Potential deadlock possibility, retry 3 times.
		SqlConnection cnn = null;
		SqlCommand cmd = null;
		SqlDataReader reader = null;

		// Create out required variables.
		IPCReturn ipcRet = null;
		// Unlike the asynchronous calls, this read runs without an explicit transaction, so there
		// is nothing to commit or roll back. A retry just reopens the connection.
		while(true)
		{
			retryCounter++;
			try
			{
				CloseConnection(cnn);
				if(reader != null)
				{
					// Close comes before Dispose so the connection is free before it is disposed
					// on the next attempt.
					reader.Close();
					reader.Dispose();
					reader = null;
				}
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
				cnn = OpenConnection();

				cmd = CreateCommand("[Server].[kIPCReturn]", cnn);
				cmd.Parameters.AddWithValue("@DstProcInstID", pid);
				// Sequential access fits column 6, the binary input fields read through GetImage,
				// which must be the last column read.
				reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
				if(reader.Read())
				{
					ipcRet = new IPCReturn();
					ipcRet.m_Serialized = true;
					ipcRet.m_DstProcInstID = pid;
					// Column 0 is read with GetString, so a NULL user here throws
					// InvalidCastException. That is not a SqlException, so it is not retried.
					ipcRet.m_DstUser = reader.GetString(0);
					ipcRet.m_DstFolio = reader.GetString(1);
					ipcRet.m_SrcServer = reader.GetString(2);
					ipcRet.m_SrcPort = reader.GetInt32(3);
					ipcRet.m_SrcProcInstID = reader.GetInt32(4);
					ipcRet.m_SrcEventInstID = reader.GetInt32(5);
					ipcRet.m_InFields.LoadBytes(GetImage(reader, 6));
					ipcRet.m_Serialized = true;
					// The object is marked as serialized and unmodified so that just loading it
					// does not count as a change.
					ipcRet.m_Modified = false;
				}

				break;
			}
			catch(SqlException ex)
			{
				K2Server.GetLogger().LogExceptionMsg(tag, 1, new string[] {ex.Message}, ex);
				if(retryCounter >= maxRetries)
				{
					K2Server.GetLogger().ThrowLogMessage(tag, 24129, new string[]{ex.Message});
					break;
				}
				else
				{
					WaitRandom(retryCounter);
				}
			}
			finally
			{
				CloseConnection(cnn);
				if(reader != null)
				{
					reader.Close();
					reader.Dispose();
					reader = null;
				}
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
			}
		}
		return ipcRet;
	}

	/// <summary>
	/// Starts IPC Async Return for the async process.
	/// <para>Related to the 3.2 Async Protocol</para>
	/// </summary>
	/// <param name="pid">PID of the process to retrieve the return for.</param>
	internal static IPCReturn GetIPCAsyncReturn(int pid)
	{
		string tag = "K2Sql.GetIPCAsyncReturn";
		int retryCounter = 0;
		int maxRetries = 3; // Potential deadlock possibility, retry 3 times.
		SqlConnection cnn = null;
		SqlCommand cmd = null;
		SqlTransaction trans = null;
		SqlDataReader reader = null;
		bool doCommit = true;

		// Create out required variables.
		IPCReturn ipcRet = null;

		while(true)
		{
			retryCounter++;
			doCommit = true;
			try
			{
				CloseConnection(cnn);
				if(reader != null)
				{
					reader.Dispose();
					reader = null;
				}
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
				cnn = OpenConnection();
				trans = BeginTransaction(cnn);

				cmd = CreateCommand("[Server].[kIPCAsyncReturn]", cnn, trans);
				cmd.Parameters.AddWithValue("@DstProcInstID", pid);
				reader = cmd.ExecuteReader(CommandBehavior.SingleRow);
				if(reader.Read())
				{
					ipcRet = new IPCReturn();
					ipcRet.m_DstProcInstID = pid;
					ipcRet.m_Serialized = true;
					ipcRet.m_SrcServer = reader.GetString(0);
					ipcRet.m_SrcPort = reader.GetInt32(1);
					ipcRet.m_SrcProcInstID = reader.GetInt32(2);
					ipcRet.m_SrcEventInstID = reader.GetInt32(3);
					// Return status is a byte mapped to IPCReturnStatus, not IPCStatus.
					ipcRet.m_Status = (IPCReturnStatus)reader.GetByte(4);
					ipcRet.m_Serialized = true;
					ipcRet.m_Modified = false;
				}
				break;				
			}
			catch(SqlException ex)
			{
				if(reader != null)
				{
					reader.Close();
				}

				doCommit = false;
				RollbackTransaction(trans);

				K2Server.GetLogger().LogExceptionMsg(tag, 1, new string[] {ex.Message}, ex);
				if(retryCounter >= maxRetries)
				{
					K2Server.GetLogger().ThrowLogMessage(tag, 24129, new string[]{ex.Message});
					break;
				}
				else
				{
					WaitRandom(retryCounter);
				}
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}

				if(doCommit)
				{
					CommitTransaction(trans);
				}
			
				CloseConnection(cnn);

				if(reader != null)
				{
					reader.Dispose();
					reader = null;
				}
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
			}
		}
		return ipcRet;
	}

	/// <summary>
	/// Removes the IPC Return for the async process.
	/// </summary>
	/// <param name="pid">PID of the process whose return is removed.</param>
	internal static void RemoveIPCReturn(int pid)
	{
		string tag = "K2Sql.RemoveIPCReturn";
		int retryCounter = 0;
		int maxRetries = 3; // Potential deadlock possibility, retry 3 times.
		SqlConnection cnn = null;
		SqlCommand cmd = null;

		while(true)
		{
			retryCounter++;
			try
			{
				CloseConnection(cnn);
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
				cnn = OpenConnection();

				// This is a single procedure call without an explicit transaction, so each retry
				// is a fresh autocommit call.
				cmd = CreateCommand("[Server].[kIPCReturnRemove]", cnn);
				cmd.Parameters.AddWithValue("@DstProcInstID", pid);
				cmd.ExecuteNonQuery();
				break;
			}
			catch(SqlException ex)
			{
				K2Server.GetLogger().LogExceptionMsg(tag, 1, new string[] {ex.Message}, ex);
				if(retryCounter >= maxRetries)
				{
					K2Server.GetLogger().ThrowLogMessage(tag, 24129, new string[]{ex.Message});
					break;
				}
				else
				{
					WaitRandom(retryCounter);
				}
			}
			finally
			{
				CloseConnection(cnn);
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
			}
		}
	}

	/// <summary>
	/// Updates the status and fetch destinatino information for the IPC with the given id.
	/// <para>Related to the 3.2 Async Protocol</para>
	/// </summary>
	/// <param name="pid">PID of the Source</param>
	/// <param name="eid">EID of the Source</param>
	/// <param name="dpid">PID of the Destination</param>
	/// <param name="status">Status of the IPC</param>
	internal static void StartIPCFetch(int pid, int eid, int dpid, IPCStatus status)
	{
		string tag = "K2Sql.StartIPCFetch";
		int retryCounter = 0;
		int maxRetries = 3; // Potential deadlock possibility, retry 3 times.
		SqlConnection cnn = null;
		SqlCommand cmd = null;
		SqlTransaction trans = null;
		bool doCommit = true;

		while(true)
		{
			retryCounter++;
			doCommit = true;
			try
			{
				CloseConnection(cnn);
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
				cnn = OpenConnection();
				trans = BeginTransaction(cnn);

				cmd = CreateCommand("[Server].[kIPCFetchStart]", cnn, trans);
				cmd.Parameters.AddWithValue("@SrcProcInstID", pid);
				cmd.Parameters.AddWithValue("@SrcEventInstID", eid);
				cmd.Parameters.AddWithValue("@DstProcInstID", dpid);
				// The enum is passed as-is through AddWithValue, which sends its underlying
				// integer value.
				cmd.Parameters.AddWithValue("@IPCStatus", status);
				cmd.ExecuteNonQuery();
				break;
			}
			catch(SqlException ex)
			{
				doCommit = false;
				RollbackTransaction(trans);

				K2Server.GetLogger().LogExceptionMsg(tag, 1, new string[] {ex.Message}, ex);
				if(retryCounter >= maxRetries)
				{
					K2Server.GetLogger().ThrowLogMessage(tag, 24129, new string[]{ex.Message});
					break;
				}
				else
				{
					WaitRandom(retryCounter);
				}
			}
			finally
			{
				if(doCommit)
				{
					CommitTransaction(trans);
				}
				
				CloseConnection(cnn);

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(trans != null)
				{
					trans.Dispose();
					trans = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
			}
		}
	}

	/// <summary>
	/// Modifies the status of the Ipc process with the given ID.
	/// <para>Related to the 3.2 Async Protocol</para>
	/// </summary>
	/// <param name="id">IPCID to modify</param>
	/// <param name="status">New status of the IPC Send</param>
	internal static void SaveIPCStatus(int id, IPCStatus status)
	{
		string tag = "K2Sql.SaveIPCStatus";
		int retryCounter = 0;
		int maxRetries = 3; // Potential deadlock possibility, retry 3 times.
		SqlConnection cnn = null;
		SqlCommand cmd = null;

		while(true)
		{
			retryCounter++;
			try
			{
				CloseConnection(cnn);
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
				cnn = OpenConnection();

				// The status is saved without an explicit transaction, so a failure part-way
				// through relies on the procedure's own atomicity.
				cmd = CreateCommand("[Server].[kIPCStatusSave]", cnn);
				cmd.Parameters.AddWithValue("@ID", id);
				cmd.Parameters.AddWithValue("@Status", status);
				cmd.ExecuteNonQuery();
				break;
			}
			catch(SqlException ex)
			{
				K2Server.GetLogger().LogExceptionMsg(tag, 1, new string[] {ex.Message}, ex);
				if(retryCounter >= maxRetries)
				{
					K2Server.GetLogger().ThrowLogMessage(tag, 24129, new string[]{ex.Message});
					break;
				}
				else
				{
					WaitRandom(retryCounter);
				}
			}
			finally
			{
				CloseConnection(cnn);

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
			}
		}
	}

	/// <summary>
	/// Modifies the retry information of the Ipc process with the given ID.
	/// <para>Related to the 3.2 Async Protocol</para>
	/// </summary>
	/// <param name="itemid">IPCItemID to modify</param>
	/// <param name="type">The current IPC type.</param>
	/// <param name="date">Original timestamp date</param>
	/// <param name="retries">Current retry counter</param>
	internal static void SaveIPCAsyncRetries(int itemid, IPCType type, DateTime date, int retries)
	{
		string tag = "K2Sql.SaveIPCRetries";
		int retryCounter = 0;
		int maxRetries = 3; // Potential deadlock possibility, retry 3 times.
		SqlConnection cnn = null;
		SqlCommand cmd = null;

		while(true)
		{
			retryCounter++;
			try
			{
				CloseConnection(cnn);
				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
				cnn = OpenConnection();

				// The item is identified by the combination of item ID, type and original date,
				// matching what GetNextIPCItem read. The retries value replaces the stored count.
				cmd = CreateCommand("[Server].[kIPCRetriesSave]", cnn);
				cmd.Parameters.AddWithValue("@ItemID", itemid);
				cmd.Parameters.AddWithValue("@Type", type);
				cmd.Parameters.AddWithValue("@Date", date);
				cmd.Parameters.AddWithValue("@Retries", retries);
				cmd.ExecuteNonQuery();
				break;
			}
			catch(SqlException ex)
			{
				K2Server.GetLogger().LogExceptionMsg(tag, 1, new string[] {ex.Message}, ex);
				if(retryCounter >= maxRetries)
				{
					K2Server.GetLogger().ThrowLogMessage(tag, 24129, new string[]{ex.Message});
					break;
				}
				else
				{
					WaitRandom(retryCounter);
				}
			}
			finally
			{
				CloseConnection(cnn);

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}
				if(cnn != null)
				{
					cnn.Dispose();
					cnn = null;
				}
			}
		}
	}
}
