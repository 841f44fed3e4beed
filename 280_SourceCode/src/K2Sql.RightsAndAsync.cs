/*
 * Reads and writes rights and asynchronous queue rows through stored procedures, as static members
 * of K2Sql. Most methods open their own connection, run one procedure, and wrap this in a retry
 * loop. A SqlException is logged, and once the attempt limit is reached ThrowLogMessage is called
 * with code 24129. Between tries, methods on the log connection call TestLogConnection and methods
 * on the server connection call WaitRandom. SaveUsersToLog, SaveAsyncProcRights and AsyncExists
 * have no retry loop; SaveUsersToLog and SaveAsyncProcRights run on the caller's connection and
 * transaction. SaveAsyncProcRights records each psid in the shared m_AsyncItems list, which
 * UpdateLogUsers empties after rewriting log rights and removing a queue entry.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SourceCode.Workflow.Client;
using System.Collections;


internal partial class K2Sql : K2SqlShared
{
	/// <summary>
	/// Returns the rights rows that [ServerLog].[kProcRightsLoad] yields for user, making up to 3
	/// attempts. Any exception other than SqlException leaves the loop at once, after the finally
	/// block has released the reader, command and connection.
	/// </summary>
	static internal RightsList GetLogProcRightList(string user)
	{
		SqlConnection cn = null;
		RightsList rl = new RightsList();

        int attempts = 0;		
		string source = "K2Sql.GetLogProcRightList";
        SqlCommand cmd = null;
        SqlDataReader rdr = null;

        while(true)
	    {
    		attempts++;

		    try
		    {
			    // The finally block disposes and nulls cn, cmd and rdr after every pass, so on
			    // each pass as written this cleanup finds them already null; it only matters if
			    // the finally block changes.
			    CloseConnection(cn);

			    if(rdr != null)
			    {
				    rdr.Close();
				    rdr.Dispose();
				    rdr = null;
			    }

			    if(cmd != null)
			    {
				    cmd.Dispose();
				    cmd = null;
			    }

			    if(cn != null)
			    {
				    cn.Dispose();
				    cn = null;
			    }

			    cn = OpenLogConnection();		
			
			    cmd = CreateCommand("[ServerLog].[kProcRightsLoad]", cn);
			    cmd.Parameters.AddWithValue("@User", user);

			    rdr = cmd.ExecuteReader();

			    while(rdr.Read())
			    {
				    // Column 0 must be an int and columns 1 to 5 booleans, passed to
				    // RightsList.Add in that order; a row with other types throws here.
				    rl.Add(rdr.GetInt32(0), rdr.GetBoolean(1), rdr.GetBoolean(2), rdr.GetBoolean(3), rdr.GetBoolean(4), rdr.GetBoolean(5));
			    }

			    // Leaving through break still runs the finally block before rl is returned.
			    break;
		    }
		    catch (SqlException se)
		    {
			    string[] details1 = new string[1] {se.Message.ToString()};
			    K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

			    // With a limit of 3: pass 1 fails and attempts is 1, so TestLogConnection runs and
			    // the loop repeats; pass 2 gives 2; pass 3 gives 3 >= 3, so ThrowLogMessage is
			    // called.
			    if(attempts >= 3)
			    {
				    string[] details2 = new string[1] {se.Message.ToString()};
				    K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
				    // This break is reached only if ThrowLogMessage returns; whatever rl holds is
				    // then returned.
				    break;
			    }

			    // No delay is taken here, unlike the WaitRandom calls on the server connection;
			    // the log connection is tested before the next pass.
			    TestLogConnection();
		    }
		    finally
		    {
			    // Runs after success, after each caught failure and when any other exception
			    // escapes, so no reader, command or connection outlives a pass.
			    CloseConnection(cn);	

			    if(rdr != null)
			    {
				    rdr.Close();
				    rdr.Dispose();
				    rdr = null;
			    }

			    if(cmd != null)
			    {
				    cmd.Dispose();
				    cmd = null;
			    }

			    if(cn != null)
			    {
				    cn.Dispose();
				    cn = null;
			    }
		    }
	    }

		return rl;
	}

	/// <summary>
	/// Loads server-level rights from [Server].[kServerUsers], giving column 0 as a string and
	/// columns 1 to 3 as booleans to AddServerRights.
	/// </summary>
	static internal ServerRightsList GetServerRightsList()
	{
		SqlConnection cn = null;
		ServerRightsList srl = new ServerRightsList();

		int attempts = 0;		
		string source = "K2Sql.GetServerRightsList";
		// With maxAttempts 1, the first SqlException already meets attempts >= maxAttempts, so
		// there is no second pass and the WaitRandom call below is not reached.
		const int maxAttempts = 1;
		SqlCommand cmd = null;
		SqlDataReader rdr = null;

		while(true)
		{
    		attempts++;

			try
			{
				CloseConnection(cn);

				if(rdr != null)
				{
					rdr.Close();
					rdr.Dispose();
					rdr = null;
				}

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();		
			
				cmd = CreateCommand("[Server].[kServerUsers]", cn);

				rdr = cmd.ExecuteReader();

				while(rdr.Read())
				{
					srl.AddServerRights(rdr.GetString(0), rdr.GetBoolean(1), rdr.GetBoolean(2), rdr.GetBoolean(3));
				}

				break;
			}
			catch (SqlException se)
			{
				string[] details1 = new string[1] {se.Message.ToString()};
				K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

				if(attempts >= maxAttempts)
				{
					string[] details2 = new string[1] {se.Message.ToString()};
					K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
					break;
				}

				WaitRandom(attempts);
			}
			finally
			{
				CloseConnection(cn);			

				if(rdr != null)
				{
					rdr.Close();
					rdr.Dispose();
					rdr = null;
				}

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}

		return srl;
	}

	static internal void SaveServerUser(string user, bool admin, bool exp, bool imp)
	{
		SqlConnection cn = null;
		SqlCommand cmd = null;

		int attempts = 0;		
		string source = "K2Sql.SaveServerUser";
		const int maxAttempts = 1;

		while(true)
		{
    		attempts++;

			try
			{
				CloseConnection(cn);

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();		
			
				cmd = CreateCommand("[Server].[kServerUserSave]", cn);
				cmd.Parameters.AddWithValue("@User", user);
				cmd.Parameters.AddWithValue("@Admin", admin);
				cmd.Parameters.AddWithValue("@Export", exp);
				cmd.Parameters.AddWithValue("@Impersonate", imp);
				cmd.ExecuteNonQuery();

				break;
			}
			catch (SqlException se)
			{
				string[] details1 = new string[1] {se.Message.ToString()};
				K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

				if(attempts >= maxAttempts)
				{
					string[] details2 = new string[1] {se.Message.ToString()};
					K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
					break;
				}

				WaitRandom(attempts);
			}
			finally
			{
				CloseConnection(cn);			

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}
	}

	/// <summary>
	/// Removes user through [Server].[kServerUserRemove], using the same single-attempt loop as
	/// SaveServerUser.
	/// </summary>
	static internal void RemoveServerUser(string user)
	{
		SqlConnection cn = null;
		SqlCommand cmd = null;

		int attempts = 0;		
		string source = "K2Sql.RemoveServerUser";
		const int maxAttempts = 1;

		while(true)
		{
    		attempts++;

			try
			{
				CloseConnection(cn);

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();		
			
				cmd = CreateCommand("[Server].[kServerUserRemove]", cn);
				cmd.Parameters.AddWithValue("@User", user);
				cmd.ExecuteNonQuery();

				break;
			}
			catch (SqlException se)
			{
				string[] details1 = new string[1] {se.Message.ToString()};
				K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

				if(attempts >= maxAttempts)
				{
					string[] details2 = new string[1] {se.Message.ToString()};
					K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
					break;
				}

				WaitRandom(attempts);
			}
			finally
			{
				CloseConnection(cn);			

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}
	}

	/// <summary>
	/// Asks [ServerLog].[kHasUserParticipatedInProcInst] whether userName took part in process
	/// instance ProcInstID, making up to 3 attempts with TestLogConnection between them. A nonzero
	/// result from the ExecuteScalar helper gives true and zero gives false.
	/// </summary>
	static internal bool HasUserParticipatedInProcInst(int ProcInstID, string userName)
				{
		SqlConnection cn = null;

		int attempts = 0;		
		string source = "K2Sql.HasUserParticipatedInProcInst";
        SqlCommand cmd = null;

        while(true)
	    {
    		attempts++;

		    try
		    {
			    if(cmd != null)
			    {
				    cmd.Dispose();
				    cmd = null;
			    }

			    if(cn != null)
			    {
				    cn.Dispose();
				    cn = null;
			    }

			    cn = OpenLogConnection();		
			
			    cmd = CreateCommand("[ServerLog].[kHasUserParticipatedInProcInst]", cn);
			    cmd.Parameters.AddWithValue("@ProcInstID", ProcInstID);
			    cmd.Parameters.AddWithValue("@UserName", userName);

				// Returning from inside try still runs the finally block, so the connection and
				// command are released before the value reaches the caller.
				return (ExecuteScalar(cmd) != 0)? true : false;
		    }
		    catch (SqlException se)
		    {
			    string[] details1 = new string[1] {se.Message.ToString()};
			    K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

			    if(attempts >= 3)
			    {
				    string[] details2 = new string[1] {se.Message.ToString()};
				    K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
				    break;
			    }

			    TestLogConnection();
		    }
		    finally
		    {
			    CloseConnection(cn);	

			    if(cmd != null)
			    {
				    cmd.Dispose();
				    cmd = null;
			    }

			    if(cn != null)
			    {
				    cn.Dispose();
				    cn = null;
			    }
		    }
	    }

		// Reached only through the break after the third SqlException, if ThrowLogMessage returns.
		return false;
	}

	/// <summary>
	/// Rewrites the log rights for psid. User and group rights are loaded, folded through AddMerge
	/// into fresh lists, and each entry is written on the caller's cn and st. Nothing is committed
	/// here; the owner of st commits or rolls back, as UpdateLogUsers does.
	/// </summary>
	static internal void SaveUsersToLog(int psid, SqlConnection cn, SqlTransaction st)
	{
		try
		{
			RightsList pUserRights = K2Sql.GetProcUserRightList(psid);
			RightsList pGroupRights = K2Sql.GetProcGroupRightList(psid);

			RightsList userRights = new RightsList();
			RightsList groupRights = new RightsList();

			// MERGE USER RIGHTS
			IDictionaryEnumerator directUEnum = pUserRights.GetEnumerator();
				
			if(directUEnum != null)
			{
				while(directUEnum.MoveNext())
				{
					string key = (string)directUEnum.Key;
					Rights val = (Rights)directUEnum.Value;

					// Keys are cast to string and values to Rights. An entry of another type
					// raises InvalidCastException, which the catch below passes to RaiseException.
					userRights.AddMerge(key, val.m_Admin, val.m_Start, val.m_View, (bool)(val.m_ViewPart), val.m_ServerEvent);
				}					
			}

			IDictionaryEnumerator indirectUEnum = pGroupRights.GetEnumerator();
				
			if(indirectUEnum != null)
			{
				while(indirectUEnum.MoveNext())
				{
					string key = (string)indirectUEnum.Key;
					Rights val = (Rights)indirectUEnum.Value;

					groupRights.AddMerge(key, val.m_Admin, val.m_Start, val.m_View, (bool)(val.m_ViewPart), val.m_ServerEvent);
				}					
			}

			// SAVE DIRECT

			IDictionaryEnumerator directEnum = userRights.GetEnumerator();

			if(directEnum != null)
			{
				while(directEnum.MoveNext())
				{
					string key = (string)directEnum.Key;
					Rights right = (Rights)directEnum.Value;

					// Direct user rights go to SaveLogRights and merged group rights to
					// SaveGroupLogRights, both inside the caller's transaction st.
					K2Sql.SaveLogRights(key, psid, right.m_Admin, right.m_Start, right.m_View, right.m_ViewPart, right.m_ServerEvent, cn, st);
				}					
			}

			// SAVE INDIRECT

			IDictionaryEnumerator indirectEnum = groupRights.GetEnumerator();

			if(indirectEnum != null)
			{
				while(indirectEnum.MoveNext())
				{
					string key = (string)indirectEnum.Key;
					Rights right = (Rights)indirectEnum.Value;

					K2Sql.SaveGroupLogRights(key, psid, right.m_Admin, right.m_Start, right.m_View, right.m_ViewPart, right.m_ServerEvent, cn, st);
				}					
			}				
		}
		catch (System.Exception ex)
		{
			// Every exception, including a SqlException, is passed to RaiseException under the
			// name "EvlaRix.SaveUsersToLog" instead of being left to propagate from here.
			K2Server.RaiseException("EvlaRix.SaveUsersToLog", ex);
		}
		finally
		{
		}
	}

	/// <summary>
	/// Rebuilds the log rights for psid and removes queue entry asyncid, making up to 3 attempts
	/// with TestLogConnection between them. The transaction is committed in the finally block only
	/// when the pass raised no SqlException.
	/// </summary>
	static internal void UpdateLogUsers(int asyncid, int psid)
	{
		SqlConnection cn = null;
		SqlTransaction st = null;
		SqlCommand cmd = null;

		int attempts = 0;		
		SqlException exception = null;
		bool commit = true;

		string source = "K2Sql::UpdateLogUsers";
		
		while(true)
		{
    		attempts++;
			// commit is reset on each pass, so a rollback on an earlier pass does not block the
			// commit of a later pass that succeeds.
			commit = true;

			try
			{
				CloseConnection(cn);

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(st != null)
				{
					st.Dispose();
					st = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenLogConnection();
				// st is begun on the log connection and handed to SaveUsersToLog, so those rights
				// writes are committed or rolled back as one unit.
				st = BeginTransaction(cn);

				K2Sql.RemoveLogRights(null, psid);
				K2Sql.SaveUsersToLog(psid, cn, st);

				RemoveAsync(asyncid, st);							
				// Clears the whole shared m_AsyncItems list, not just psid, so every psid recorded
				// by SaveAsyncProcRights is dropped after one successful update.
				m_AsyncItems.Clear();

				break;
			}
			catch (SqlException se)
			{
				exception = se;
                // Setting commit to false before the rollback stops the finally block from
                // committing a transaction that has been rolled back.
                commit = false;
                RollbackTransaction(st);

				string[] details1 = new string[1] {se.Message.ToString()};
				K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

				if(attempts >= 3)
				{
					string[] details2 = new string[1] {se.Message.ToString()};
					K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
					break;
				}

				TestLogConnection();
			}
			finally
			{
				if(commit)
				{
					CommitTransaction(st);
				}

				CloseConnection(cn);				

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(st != null)
				{
					st.Dispose();
					st = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}
	}		

	/// <summary>
	/// Deletes the queue row keyed by process instance, item and type (sent as its int value)
	/// through [Server].[kAsyncRemove], making up to 3 attempts with WaitRandom between them. Its
	/// log source is "K2Sql.RemoveAsyncItem", the same as RemoveAsyncItem, so log entries from both
	/// share one name.
	/// </summary>
	static internal void RemoveAsync(int piid, int iid, AsyncType type)
	{
		SqlConnection cn = null;
		SqlCommand cmd = null;

		int attempts = 0;		
		string source = "K2Sql.RemoveAsyncItem";
		const int maxAttempts = 3;
		
		while(true)
		{
    		attempts++;

			try
			{
				CloseConnection(cn);

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();			
			
				cmd = CreateCommand("[Server].[kAsyncRemove]", cn);
				cmd.Parameters.AddWithValue("@ProcInstID", piid);
				cmd.Parameters.AddWithValue("@ItemID", iid);
				cmd.Parameters.AddWithValue("@Type", (int)type);
				cmd.ExecuteNonQuery();

				break;
			}
			catch (SqlException se)
			{
				string[] details1 = new string[1] {se.Message.ToString()};
				K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

				if(attempts >= maxAttempts)
				{
					string[] details2 = new string[1] {se.Message.ToString()};
					K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
					break;
				}

				WaitRandom(attempts);
			}
			finally
			{
				CloseConnection(cn);		

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}
	}

	/// <summary>
	/// Deletes the queue row with id asyncid in its own connection and transaction ntx, which the
	/// finally block commits when no SqlException occurred. As maxAttempts is 1, a failure is not
	/// retried.
	/// </summary>
	static internal void RemoveAsync(int asyncid, SqlTransaction st)
	{
		SqlConnection cn = null;
		SqlTransaction ntx = null;
		SqlCommand cmd = null;
		
		int attempts = 0;		
		bool commit = true;

		string source = "K2Sql::RemoveAsync";
		const int maxAttempts = 1;

		while(true)
		{
    		attempts++;

			try
			{
				CloseConnection(cn);

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(ntx != null)
				{
					ntx.Dispose();
					ntx = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();			
				ntx = BeginTransaction(cn);

				// ntx is passed to CreateCommand because ADO.NET will not execute a command on a
				// connection with a pending local transaction unless the command carries that
				// transaction.
				cmd = CreateCommand("[Server].[kAsyncRemove]", cn, ntx);
				cmd.Parameters.AddWithValue("@ID", asyncid);
				cmd.ExecuteNonQuery();

				break;
			}
			catch (SqlException se)
			{
                // commit is set to false before the rollback so the finally block does not try to
                // commit ntx.
                commit = false;
                RollbackTransaction(ntx);

				string[] details1 = new string[1] {se.Message.ToString()};
				K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

				if(attempts >= maxAttempts)
				{
					string[] details2 = new string[1] {se.Message.ToString()};
					K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
					break;
				}

				WaitRandom(attempts);
			}
			finally
			{
				if(commit)
				{
					CommitTransaction(ntx);
				}

				CloseConnection(cn);		

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(ntx != null)
				{
					ntx.Dispose();
					ntx = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}
	}

	/// <summary>
	/// Queues a proc-rights job for psid inside the caller's transaction, with ProcInstID 0, ItemID
	/// psid, Type ProcRights and the local DateTime.Now. psid is added to m_AsyncItems before the
	/// command runs, and the Contains check keeps it from being listed twice. There is no retry: a
	/// failure propagates after cmd is disposed.
	/// </summary>
	static internal void SaveAsyncProcRights(int psid, SqlConnection cn, SqlTransaction st)
	{
		if(!m_AsyncItems.Contains(psid))
		{
			m_AsyncItems.Add(psid);
		}

		SqlCommand cmd = null;

		try
		{
			cmd = CreateCommand("[Server].[kAsyncRightsCreate]", cn, st);
			cmd.Parameters.AddWithValue("@ProcInstID", 0);
			cmd.Parameters.AddWithValue("@ItemID", psid);
			cmd.Parameters.AddWithValue("@Type", AsyncType.ProcRights);
			DateTime asyncDate = System.DateTime.Now;
			cmd.Parameters.AddWithValue("@Date", asyncDate);

			cmd.ExecuteNonQuery();
		}
		finally
		{
			if(cmd != null)
			{
					cmd.Dispose();
				cmd = null;
			}
		}
	}
		
	/// <summary>
	/// Checks for a queue row with the same three keys that SaveAsyncProcRights writes, in the
	/// caller's transaction. ExecuteScalar returns null only when there is no row and DBNull.Value
	/// for a NULL first column, so any returned row gives true.
	/// </summary>
	static internal bool AsyncExists(int psid, SqlConnection cn, SqlTransaction st)
	{
		SqlCommand cmd = null;
		
		try
		{
			cmd = CreateCommand("[Server].[kAsyncExists]", cn, st);
			cmd.Parameters.AddWithValue("@ProcInstID", 0);
			cmd.Parameters.AddWithValue("@ItemID", psid);
			cmd.Parameters.AddWithValue("@Type", AsyncType.ProcRights);

			return (cmd.ExecuteScalar() != null);
		}
		finally
		{
			if(cmd != null)
			{
				cmd.Dispose();
				cmd = null;
			}
		}
	}

	/// <summary>
	/// Fetches the next queue item for this server by running [Server].[kAsync] with
	/// K2Server.m_ServerID inside a transaction and reading at most one row. Returns null when
	/// there is no row, when the id is 0, or after the third failure if ThrowLogMessage returns.
	/// </summary>
	static internal K2AsyncItem GetNextAsyncItem()
	{
		SqlConnection cn = null;
		SqlTransaction st = null;
		SqlCommand cmd = null;
		SqlDataReader rdr = null;
		K2AsyncItem item = null;

		int attempts = 0;		
		SqlException exception = null;
		bool commit = true;

		string source = "K2Sql.GetNextAsyncItem";
		const int maxAttempts = 3;

		while(true)
		{
    		attempts++;
			commit = true;

			try
			{
				CloseConnection(cn);

				if(rdr != null)
				{	
					rdr.Close();
					rdr.Dispose();
					rdr = null;
				}				

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(st != null)
				{
					st.Dispose();
					st = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();
				st = BeginTransaction(cn);

				cmd = CreateCommand("[Server].[kAsync]", cn, st);
				cmd.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);

				rdr = cmd.ExecuteReader(CommandBehavior.SingleRow);

				if(rdr.Read()) 
				{
					int id = rdr.GetInt32(0);

					// An id of 0 means no item; for example, a row whose first column is 0 leaves
					// item null.
					if(id != 0)
					{
						item = new K2AsyncItem();
						item.m_ID = id;
						item.m_ProcInstID = rdr.GetInt32(1);  
						item.m_ItemID = rdr.GetInt32(2);
						// Columns 1 to 4 hold the process instance id, the item id, the type as an
						// int cast to AsyncType, and the queue date.
						item.m_Type = (AsyncType)rdr.GetInt32(3);
						DateTime asyncDate = rdr.GetDateTime(4);
						item.m_Date = asyncDate;
					}        
				} 

				break;
			}
			catch (SqlException se)
			{
				exception = se;

				// The reader is closed before the rollback, since SqlClient rejects transaction
				// calls on a connection that still has an open DataReader.
				if(rdr != null)
				{	
					rdr.Close();
				}
				
				// commit is set to false so the finally block does not commit after this rollback;
				// the next pass sets it back to true.
				commit = false;

                RollbackTransaction(st);

				string[] details1 = new string[1] {se.Message.ToString()};
				K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

				if(attempts >= maxAttempts)
				{
					string[] details2 = new string[1] {se.Message.ToString()};
					K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
					break;
				}

				WaitRandom(attempts);
			}
			finally
			{
				// Closing the reader before CommitTransaction is required, because SqlClient will
				// not commit while a DataReader on the same connection is open.
				if(rdr != null)
				{	
					rdr.Close();
				}
				
				if(commit)
				{
					CommitTransaction(st);
				}

				CloseConnection(cn);			

				if(rdr != null)
				{	
					rdr.Dispose();
					rdr = null;
				}				

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(st != null)
				{
					st.Dispose();
					st = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}

		return item;
	}

	/// <summary>
	/// Deletes the queue row with id asyncid through [Server].[kAsyncRemove], without a
	/// transaction, making up to 3 attempts with WaitRandom between them.
	/// </summary>
	static internal void RemoveAsyncItem(int asyncid)
	{
		SqlConnection cn = null;
		SqlCommand cmd = null;

		int attempts = 0;		
		string source = "K2Sql.RemoveAsyncItem";
		const int maxAttempts = 3;
		
		while(true)
		{
    		attempts++;

			try
			{
				CloseConnection(cn);

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();			
			
				cmd = CreateCommand("[Server].[kAsyncRemove]", cn);
				cmd.Parameters.AddWithValue("@ID", asyncid);
				cmd.ExecuteNonQuery();

				break;
			}
			catch (SqlException se)
			{
				string[] details1 = new string[1] {se.Message.ToString()};
				K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

				if(attempts >= maxAttempts)
				{
					string[] details2 = new string[1] {se.Message.ToString()};
					K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
					break;
				}

				WaitRandom(attempts);
			}
			finally
			{
				CloseConnection(cn);		

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}
	}

	/// <summary>
	/// Runs [Server].[kAsyncReset] for queue id iid, making up to 3 attempts with WaitRandom
	/// between them; the reset itself is left to that procedure.
	/// </summary>
	static internal void ResetAsyncItem(int iid)
	{
		SqlConnection cn = null;
		SqlCommand cmd = null;

		int attempts = 0;		
		string source = "K2Sql.ResetAsyncItem";
		const int maxAttempts = 3;
		
		while(true)
		{
    		attempts++;

			try
			{
				CloseConnection(cn);

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}

				cn = OpenConnection();			
			
				cmd = CreateCommand("[Server].[kAsyncReset]", cn);
				cmd.Parameters.AddWithValue("@ID", iid);
				cmd.ExecuteNonQuery();

				break;
			}
			catch (SqlException se)
			{
				string[] details1 = new string[1] {se.Message.ToString()};
				K2Server.GetLogger().LogExceptionMsg(source, 1, details1, se);

				if(attempts >= maxAttempts)
				{
					string[] details2 = new string[1] {se.Message.ToString()};
					K2Server.GetLogger().ThrowLogMessage(source, 24129, details2);
					break;
				}

				WaitRandom(attempts);
			}
			finally
			{
				CloseConnection(cn);		

				if(cmd != null)
				{
					cmd.Dispose();
					cmd = null;
				}

				if(cn != null)
				{
					cn.Dispose();
					cn = null;
				}
			}
		}
	}
}
