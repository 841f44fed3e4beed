/*
 * Runs stored procedures in the [Server] schema for async items and IPC records. Each method opens
 * its own connection for one procedure call and releases everything in a finally block after every
 * attempt. All methods share one shape: a while loop counts attempts in loop and catches only
 * SqlException. A caught error is logged with code 1, WaitRandom runs between attempts, and once
 * loop reaches max_loop the error goes to ThrowLogMessage with code 24129 and the loop stops. The
 * methods that write IPC errors, finish a send or read an async removal also open a transaction,
 * rolling it back in the catch and committing it in finally only when that attempt did not fail.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SourceCode.KO;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;

internal partial class K2Sql : K2SqlShared
{
	#region Async

	/// <summary>
	/// Runs kAsyncInit once for this server's ID, taken from K2Server.m_ServerID, and retries on
	/// SqlException; nothing is returned, so callers learn of a final failure only through the
	/// logger.
	/// </summary>
	internal static void InitK2Async()
	{
		SqlConnection cn = null;
		SqlCommand cm = null;
		// Holds the most recent SqlException so both log calls in the catch report the same error.
		SqlException sqlex = null;

		int loop = 0;
		// With max_loop at 3, failed attempts 1 and 2 call WaitRandom(1) and WaitRandom(2), and a
		// third failure takes the final branch, so the procedure runs at most three times.
		int max_loop = 3;
		string methodName = "K2Sql.InitK2Async";

		while (true)
		{
			loop++;
			try
			{
				// Releases objects left by an earlier attempt before opening a new connection; the
				// finally block normally clears them already, and on the first pass cn is still
				// null when CloseConnection receives it.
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

				// Open Connection and Create Command
				cn = OpenConnection();
				cm = CreateCommand("[Server].[kAsyncInit]", cn);
				cm.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);

				// Call procedure
				cm.ExecuteNonQuery();

				// If there is no errors during processing break
				break;
			}
			catch (SqlException exSql)
			{
				sqlex = exSql;
				K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
				// loop is incremented at the top of each pass, so here it equals the number of
				// attempts made, including the one that just failed.
				if (loop >= max_loop)
				{
					// Log more information about Error and exit
					K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
					// Leaving the loop also ends the method, but the finally block still runs
					// first and releases the connection.
					break;
				}
				else
				{
					// Wait a random period of time before trying again
					WaitRandom(loop);
				}
			}
			finally
			{
				// Runs after every attempt, whether it succeeded, will retry, or threw something
				// other than SqlException, which is not caught and leaves the method after this
				// cleanup.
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
	}

	/// <summary>
	/// Looks up one async item by process instance ID, item ID and type through kAsyncGetItem and
	/// returns it, or null when no row comes back, the first column is 0, or the attempts end in
	/// failure and ThrowLogMessage returns.
	/// </summary>
	internal static K2AsyncItem GetAsyncItem(int piid, int iid, AsyncType type)
	{
		SqlConnection cn = null;
		SqlCommand cm = null;
		SqlException sqlex = null;
		SqlDataReader dr = null;
		K2AsyncItem item = null;

		int loop = 0;
		int max_loop = 3;
		string methodName = "K2Sql.GetAsyncItem";

		while (true)
		{
			loop++;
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

				// Open Connection and Create Command
				cn = OpenConnection();
				cm = CreateCommand("[Server].[kAsyncGetItem]", cn);
				cm.Parameters.AddWithValue("@ProcInstID", piid);
				cm.Parameters.AddWithValue("@ItemID", iid);
				// The type goes out as its int value but comes back through GetByte on column 3,
				// so the procedure must return that column as a single byte.
				cm.Parameters.AddWithValue("@Type", (int)type);

				// Call procedure
				dr = cm.ExecuteReader(CommandBehavior.SingleRow);

				// Read in current row
				if (dr.Read() == true)
				{
					int id = dr.GetInt32(0);
					// An ID of 0 means no item: a returned row (0, ...) leaves item null, just as
					// an empty result does.
					if (id != 0)
					{
						// We have data
						item = new K2AsyncItem();
						item.m_ID = id;
						item.m_ProcInstID = dr.GetInt32(1);
						item.m_ItemID = dr.GetInt32(2);
						item.m_Type = (AsyncType)dr.GetByte(3);
						// GetDateTime throws on a NULL column, so the procedure must supply a date
						// whenever the ID is non-zero.
						DateTime dt = dr.GetDateTime(4);
						item.m_Date = dt;
					}
				}

				// If there is no errors during processing break
				break;
			}
			catch (SqlException exSql)
			{
				sqlex = exSql;
				K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
				if (loop >= max_loop)
				{
					// Log more information about Error and exit
					K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
					break;
				}
				else
				{
					// Wait a random period of time before trying again
					WaitRandom(loop);
				}
			}
			finally
			{
				CloseConnection(cn);
				// The reader is closed and disposed before the command and the connection it reads
				// through.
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

		// item stays null unless an attempt reached the non-zero ID branch.
		return item;
	}

	#endregion

	#region IPC

	/// <summary>
	/// Same single-procedure retry flow as InitK2Async, but it runs kIPCInit for
	/// K2Server.m_ServerID.
	/// </summary>
	internal static void InitK2IPC()
	{
		SqlConnection cn = null;
		SqlCommand cm = null;
		SqlException sqlex = null;

		int loop = 0;
		int max_loop = 3;
		string methodName = "K2Sql.InitK2IPC";

		while (true)
		{
			loop++;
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

				// Open Connection and Create Command
				cn = OpenConnection();
				cm = CreateCommand("[Server].[kIPCInit]", cn);
				cm.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);

				// Call procedure
				cm.ExecuteNonQuery();

				// If there is no errors during processing break
				break;
			}
			catch (SqlException exSql)
			{
				sqlex = exSql;
				K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
				if (loop >= max_loop)
				{
					// Log more information about Error and exit
					K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
					break;
				}
				else
				{
					// Wait a random period of time before trying again
					WaitRandom(loop);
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
	}

	/// <summary>
	/// Sends ipc.m_DstGuid to kIPCProcessCreatedCheck and returns the int result, or 0 if every
	/// attempt fails and ThrowLogMessage returns; ipc must not be null because its field is read
	/// directly.
	/// </summary>
	internal static int CheckIPCCreated(IPC ipc)
	{
		SqlConnection cn = null;
		SqlCommand cm = null;
		SqlException sqlex = null;

		int ret = 0;
		int loop = 0;
		int max_loop = 3;
		string methodName = "K2Sql.CheckIPCCreated";

		while (true)
		{
			loop++;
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

				// Open Connection and Create Command
				cn = OpenConnection();
				cm = CreateCommand("[Server].[kIPCProcessCreatedCheck]", cn);
				cm.Parameters.AddWithValue("@ProcGuid", ipc.m_DstGuid);
				// This ExecuteScalar is a static helper reached from this class, not the
				// SqlCommand method, and its result is assigned straight to ret.
				ret = 	ExecuteScalar(cm);

				// If there is no errors during processing break
				break;
			}
			catch (SqlException exSql)
			{
				sqlex = exSql;
				K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
				if (loop >= max_loop)
				{
					// Log more information about Error and exit
					K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
					// Returning from inside the catch still runs the finally block, so the
					// connection is released before 0 reaches the caller.
					return 0;
				}
				else
				{
					// Wait a random period of time before trying again
					WaitRandom(loop);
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

		return ret;
	}

	/// <summary>
	/// Writes an error record for destination process instance pid through kIPCReturnErrorCreate
	/// inside a transaction, stamped with the current local time.
	/// </summary>
	internal static void CreateIPCReturnError(int pid, IPCType type, IPCContextType ctxt, string descr, string stackTrace)
	{
		SqlConnection cn = null;
		SqlTransaction tx = null;
		SqlCommand cm = null;
		SqlException sqlex = null;

		int loop = 0;
		int max_loop = 3;
		string methodName = "K2Sql.CreateIPCReturnError";
		// Decides in finally whether this attempt's transaction commits; it is reset to true at
		// the start of each attempt, so a failed attempt 1 does not stop attempt 2 from
		// committing.
		bool isCommit = true;

		while (true)
		{
			loop++;
			try
			{
				isCommit = true;
				CloseConnection(cn);
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (tx != null)
				{
					tx.Dispose();
					tx = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				// Open Connection, Begin Transaction and Create Command
				cn = OpenConnection();
				tx = BeginTransaction(cn);
				// Binding the command to tx places the procedure's writes in the transaction that
				// finally commits or the catch rolls back.
				cm = CreateCommand("[Server].[kIPCReturnErrorCreate]", cn, tx);
				cm.Parameters.AddWithValue("@DstProcInstID", pid);
				cm.Parameters.AddWithValue("@Type", type);
				cm.Parameters.AddWithValue("@Context", ctxt);
				cm.Parameters.AddWithValue("@Descr", descr);
				// Taken on every attempt, so a retried write carries the time of the retry rather
				// than that of the first try.
				DateTime dt = DateTime.Now;
				cm.Parameters.AddWithValue("@Date", dt);
				cm.Parameters.AddWithValue("@StackTrace", stackTrace);

				// Call procedure
				cm.ExecuteNonQuery();

				// If there is no errors during processing break
				break;
			}
			catch (SqlException exSql)
			{
				// Setting isCommit to false before rolling back keeps the finally block from
				// committing the same transaction this attempt just undid.
				isCommit = false;
				RollbackTransaction(tx);
				sqlex = exSql;
				K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
				if (loop >= max_loop)
				{
					// Log more information about Error and exit
					K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
					break;
				}
				else
				{
					// Wait a random period of time before trying again
					WaitRandom(loop);
				}
			}
			finally
			{
				// Commits before CloseConnection because a transaction can only finish while its
				// connection is open; after a successful break isCommit is still true here.
				if (isCommit)
				{
					CommitTransaction(tx);
				}
				CloseConnection(cn);
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (tx != null)
				{
					tx.Dispose();
					tx = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}
	}

	internal static void CreateIPCError(int id, IPCType type, IPCContextType ctxt, string descr, string stackTrace)
	{
		SqlConnection cn = null;
		SqlTransaction tx = null;
		SqlCommand cm = null;
		SqlException sqlex = null;

		int loop = 0;
		int max_loop = 3;
		string methodName = "K2Sql.CreateIPCError";
		bool isCommit = true;

		while (true)
		{
			loop++;
			try
			{
				isCommit = true;
				CloseConnection(cn);
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (tx != null)
				{
					tx.Dispose();
					tx = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				// Open Connection, Begin Transaction and Create Command
				cn = OpenConnection();
				tx = BeginTransaction(cn);
				cm = CreateCommand("[Server].[kIPCErrorCreate]", cn, tx);
				cm.Parameters.AddWithValue("@ID", id);
				cm.Parameters.AddWithValue("@Type", type);
				cm.Parameters.AddWithValue("@Context", ctxt);
				cm.Parameters.AddWithValue("@Descr", descr);
				DateTime dt = DateTime.Now;
				cm.Parameters.AddWithValue("@Date", dt);
				cm.Parameters.AddWithValue("@StackTrace", stackTrace);

				// Call procedure
				cm.ExecuteNonQuery();

				// If there is no errors during processing break
				break;
			}
			catch (SqlException exSql)
			{
				isCommit = false;
				RollbackTransaction(tx);
				sqlex = exSql;
				K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
				if (loop >= max_loop)
				{
					// Log more information about Error and exit
					K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
					break;
				}
				else
				{
					// Wait a random period of time before trying again
					WaitRandom(loop);
				}
			}
			finally
			{
				if (isCommit)
				{
					CommitTransaction(tx);
				}
				CloseConnection(cn);
				if (cm != null)
				{
					cm.Dispose();
					cm = null;
				}
				if (tx != null)
				{
					tx.Dispose();
					tx = null;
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
	/// Builds an ArchiveX log describing the send of ipc, then runs kIPCSendFinish in a transaction
	/// with the IPC's IDs, destination user, current time, the log bytes and this server's ID.
	/// </summary>
	internal static void FinishIPCSend(IPC ipc)
	{
		SqlConnection cn = null;
		SqlTransaction tx = null;
		SqlCommand cm = null;
		SqlException sqlex = null;

		int loop = 0;
		int max_loop = 3;
		string methodName = "K2Sql.FinishIPCSend";
		bool isCommit = true;

                // Declared outside the outer try so the outer finally can dispose it whether the
                // loop ends normally or an exception escapes.
                ArchiveX log = null;

                try
                {
                        log = new ArchiveX();

                        // The log is filled once, before any attempt, so every retry sends bytes
                        // from the same log without calling LogIPCCreate again.
                        LogIPCCreate(ipc, log);
                        log.Update();
                        log.Reset();


                        while (true)
			{
				loop++;
				try
				{
					isCommit = true;
					CloseConnection(cn);
					if (cm != null)
					{
						cm.Dispose();
						cm = null;
					}
					if (tx != null)
					{
						tx.Dispose();
						tx = null;
					}
					if (cn != null)
					{
						cn.Dispose();
						cn = null;
					}

					// Open Connection, Begin Transaction and Create Command
					cn = OpenConnection();
					tx = BeginTransaction(cn);
					cm = CreateCommand("[Server].[kIPCSendFinish]", cn, tx);
					cm.Parameters.AddWithValue("@ID", ipc.m_ID);
					cm.Parameters.AddWithValue("@SrcProcInstID", ipc.m_SrcProcInstID);
					cm.Parameters.AddWithValue("@DstProcInstID", ipc.m_DstProcInstID);
					cm.Parameters.AddWithValue("@DstUser", ipc.m_DstUser);
					DateTime dt = DateTime.Now;
					cm.Parameters.AddWithValue("@Date", dt);
                                        // The parameter is created with SqlDbType.Image as its
                                        // value, and the assignment then replaces that with the
                                        // log's bytes, which is what @LogData receives.
                                        cm.Parameters.AddWithValue("@LogData", SqlDbType.Image).Value = log.GetBytes();
                                        cm.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);

                                        // Call procedure
                                        cm.ExecuteNonQuery();

					// If there is no errors during processing break
					break;
				}
				catch (SqlException exSql)
				{
					isCommit = false;
					RollbackTransaction(tx);
					sqlex = exSql;
					K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
					if (loop >= max_loop)
					{
						// Log more information about Error and exit
						K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
						break;
					}
					else
					{
						// Wait a random period of time before trying again
						WaitRandom(loop);
					}
				}
				finally
				{
					if (isCommit)
					{
						CommitTransaction(tx);
					}
					CloseConnection(cn);
					if (cm != null)
					{
						cm.Dispose();
						cm = null;
					}
					if (tx != null)
					{
						tx.Dispose();
						tx = null;
					}
					if (cn != null)
					{
						cn.Dispose();
						cn = null;
					}
				}
			}
		}
		finally
		{
			// Runs even when the loop throws; log is null here only if the ArchiveX constructor
			// itself threw.
			if (log != null)
			{
				log.Dispose();
			}
		}
	}

	/// <summary>
	/// Runs kIPCReturnFinish for destination process instance pid without a transaction, for at
	/// most three attempts.
	/// </summary>
	internal static void FinishIPCReturn(int pid)
	{
		SqlConnection cn = null;
		SqlCommand cm = null;
		SqlException sqlex = null;

		int loop = 0;
		int max_loop = 3;
		string methodName = "K2Sql.FinishIPCReturn";

		while (true)
		{
			loop++;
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

				// Open Connection and Create Command
				cn = OpenConnection();
				cm = CreateCommand("[Server].[kIPCReturnFinish]", cn);
				cm.Parameters.AddWithValue("@DstProcInstID", pid);

				// Call procedure
				cm.ExecuteNonQuery();

				// If there is no errors during processing break
				break;
			}
			catch (SqlException exSql)
			{
				sqlex = exSql;
				K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
				if (loop >= max_loop)
				{
					// Log more information about Error and exit
					K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
					break;
				}
				else
				{
					// Wait a random period of time before trying again
					WaitRandom(loop);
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
	}

	/// <summary>
	/// Runs kIPCRemoveStart for item id and this server's ID with a single attempt.
	/// </summary>
	internal static void StartIPCRemove(int id)
	{
		SqlConnection cn = null;
		SqlCommand cm = null;
		SqlException sqlex = null;

		int loop = 0;
		// A max_loop of 1 sends the first SqlException straight to the final branch: it is logged
		// twice, WaitRandom is never called and nothing is retried.
		int max_loop = 1;
		string methodName = "K2Sql.StartIPCRemove";

		while (true)
		{
			loop++;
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

				// Open Connection and Create Command
				cn = OpenConnection();
				cm = CreateCommand("[Server].[kIPCRemoveStart]", cn);
				cm.Parameters.AddWithValue("@ID", id);
				cm.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);

				// Call procedure
				cm.ExecuteNonQuery();

				// If there is no errors during processing break
				break;
			}
			catch (SqlException exSql)
			{
				sqlex = exSql;
				K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
				if (loop >= max_loop)
				{
					// Log more information about Error and exit
					K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
					break;
				}
				else
				{
					// Wait a random period of time before trying again
					WaitRandom(loop);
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
	}

	/// <summary>
	/// Runs kIPCTerminateStart for id with the current local time, with the same single attempt as
	/// StartIPCRemove.
	/// </summary>
	internal static void StartIPCTerminate(int id)
	{
		SqlConnection cn = null;
		SqlCommand cm = null;
		SqlException sqlex = null;

		int loop = 0;
		int max_loop = 1;
		string methodName = "K2Sql.StartIPCRemove";

		while (true)
		{
			loop++;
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

				// Open Connection and Create Command
				cn = OpenConnection();
				cm = CreateCommand("[Server].[kIPCTerminateStart]", cn);
				cm.Parameters.AddWithValue("@ID", id);
				DateTime dt = DateTime.Now;
				cm.Parameters.AddWithValue("@Date", dt);

				// Call procedure
				cm.ExecuteNonQuery();

				// If there is no errors during processing break
				break;
			}
			catch (SqlException exSql)
			{
				sqlex = exSql;
				K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
				if (loop >= max_loop)
				{
					// Log more information about Error and exit
					K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
					break;
				}
				else
				{
					// Wait a random period of time before trying again
					WaitRandom(loop);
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
	}

	/// <summary>
	/// Reads one row from kIPCAsyncRemove for item id inside a transaction and rebuilds an IPC from
	/// it; returns null when no row comes back or the attempts end in failure.
	/// </summary>
	internal static IPC GetIPCAsyncRemove(int id)
	{
		SqlConnection cn = null;
		SqlTransaction tx = null;
		SqlCommand cm = null;
		SqlException sqlex = null;
		SqlDataReader dr = null;
		IPC ipc = null;

		int loop = 0;
		int max_loop = 3;
		string methodName = "K2Sql.GetIPCAsyncRemove";
		bool isCommit = true;

		while (true)
		{
			loop++;
			try
			{
				isCommit = true;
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
				if (tx != null)
				{
					tx.Dispose();
					tx = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				// Open Connection, Begin Transaction and Create Command
				cn = OpenConnection();
				tx = BeginTransaction(cn);
				cm = CreateCommand("[Server].[kIPCAsyncRemove]", cn, tx);
				cm.Parameters.AddWithValue("@ItemID", id);

				// Call procedure
				dr = cm.ExecuteReader(CommandBehavior.SingleRow);

				// Read in current row
				if (dr.Read() == true)
				{
					// Only the destination fields, status and terminate option come from the row;
					// m_ID is the id passed in, and other fields keep what new IPC() gives them.
					ipc = new IPC();
					ipc.m_ID = id;
					ipc.m_DstProcInstID = dr.GetInt32(0);
					ipc.m_DstServer = dr.GetString(1);
					ipc.m_DstPort = dr.GetInt32(2);
					ipc.m_DstConStr = dr.GetString(3);
					ipc.m_DstSync = dr.GetBoolean(4);
					// Columns 5 and 6 are read with GetByte, so the procedure must return them as
					// single bytes for the casts to IPCStatus and IPCTerminateOption.
					ipc.m_Status = (IPCStatus)dr.GetByte(5);
					ipc.m_Serialized = true;	// Mark as Serialized
					ipc.TerminateOption = (IPCTerminateOption)dr.GetByte(6);
				}

				// If there is no errors during processing break
				break;
			}
			catch (SqlException exSql)
			{
				// The reader is closed before the rollback because SqlClient does not let a
				// transaction finish while a data reader is still open on its connection.
				if (dr != null) { dr.Close(); }
				isCommit = false;
				RollbackTransaction(tx);
				sqlex = exSql;
				K2Server.GetLogger().LogExceptionMsg(methodName, 1, new string[] { sqlex.Message.ToString() }, sqlex);
				if (loop >= max_loop)
				{
					// Log more information about Error and exit
					K2Server.GetLogger().ThrowLogMessage(methodName, 24129, new string[] { sqlex.Message.ToString() });
					break;
				}
				else
				{
					// Wait a random period of time before trying again
					WaitRandom(loop);
				}
			}
			finally
			{
				// Closed before the commit for the same reason; the later Close in the cleanup
				// repeats the call on an already closed reader, which SqlDataReader accepts.
				if (dr != null) { dr.Close(); }
				if (isCommit)
				{
					CommitTransaction(tx);
				}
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
				if (tx != null)
				{
					tx.Dispose();
					tx = null;
				}
				if (cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}

		return ipc;
	}

	#endregion
}
