/*
 * Wraps SQL Server access for the worklist. Init sets static connection strings that feed
 * OpenConnection and OpenLogConnection. Those two switch the thread to the process identity before
 * opening, and CloseConnection ends that impersonation. Each lookup method opens a fresh
 * connection per attempt and runs a stored procedure or query. On SqlException it retries up to
 * three times with a random back-off, and it disposes reader, command and connection in finally.
 * GetOriginator falls back to the log database when the main lookup yields no string, while
 * TestConnection and TestLogConnection probe with SELECT 0 and flip the shared online flags,
 * logging only when a flag changes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Threading;

using SourceCode.Logging;
using SourceCode.Workflow.Runtime;

public class K2SqlWorklist
{
    /// <summary>
    /// Seconds applied to every command built by CreateCommand; 600 gives each stored procedure up
    /// to ten minutes before SqlClient times it out.
    /// </summary>
    internal static int m_CommandTimeout = 600;

    internal static string m_Con = null;			// the normal DB connection string
    internal static string m_LogCon = null;			// the log DB connection string
    /// <summary>
    /// Set by Init and TestConnection; TestConnection logs the offline message only when this flips
    /// from true to false.
    /// </summary>
    internal static bool m_Online = false;			// used to check if the DB was up or not
    internal static bool m_LogOnline = false;		// used to check if the Log DB was up or not

    /// <summary>
    /// Stores both connection strings and marks both databases online without contacting either;
    /// only a later failed probe in TestConnection or TestLogConnection turns a flag off.
    /// </summary>
    internal static void Init(string	con,
                              string	logcon)
    {
        m_Con = con;
        m_Online = true;
        m_LogCon = logcon;
        m_LogOnline = true;
    }

    /// <summary>
    /// On success, impersonation of the process identity stays active on this thread for the
    /// connection's lifetime. CloseConnection is what reverts it, so each successful open must be
    /// paired with CloseConnection on the same thread.
    /// </summary>
    internal static SqlConnection OpenConnection()
    {
        Exception error = null;
        SqlConnection conn = null;

        try
        {
            // Started before the connection is created so the open runs under the process identity
            // rather than the calling thread's.
            ImpersonateServerBegin();

            conn = new SqlConnection(m_Con);
            conn.Open();
        }
        catch (Exception e)
        {
            error = e;

            // A failed open leaves nothing for CloseConnection to close, so impersonation is
            // undone here instead of being left on the thread.
            ImpersonateServerRevert();

            // Two entries are written: a warning carrying the exception, then an error-coded
            // message handed to ThrowLogMessage.
            K2WorklistServer.GetLogger().LogExceptionMsg("K2Sql.OpenConnection", (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message }, error);
            K2WorklistServer.GetLogger().ThrowLogMessage("K2Sql.OpenConnection", (int)LogErrorCodes.B64_ERRCODE_ERROR_DATABASE, new string[] { error.Message.ToString() });
        }

        return conn;
    }

    /// <summary>
    /// Same steps as OpenConnection against the log database string, with the same impersonation
    /// pairing with CloseConnection.
    /// </summary>
    internal static SqlConnection OpenLogConnection()
    {
        Exception error = null;
        SqlConnection conn = null;

        try
        {
            ImpersonateServerBegin();

            conn = new SqlConnection(m_LogCon);
            conn.Open();
        }
        catch (Exception e)
        {
            error = e;

            ImpersonateServerRevert();

            K2WorklistServer.GetLogger().LogExceptionMsg("K2Sql.OpenLogConnection", (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message }, error);
            K2WorklistServer.GetLogger().ThrowLogMessage("K2Sql.OpenLogConnection", (int)LogErrorCodes.B64_ERRCODE_ERROR_DATABASE, new string[] { error.Message.ToString() });
        }

        return conn;
    }

    /// <summary>
    /// Accepts null and already-closed connections, and close errors are logged and swallowed. The
    /// finally block reverts this thread's impersonation even when cn is null, which is how callers
    /// end the impersonation started by the open methods.
    /// </summary>
    internal static void CloseConnection(SqlConnection cn)
    {
        Exception error = null;

        try
        {
            if (cn != null)
            {
                if (cn.State == ConnectionState.Open)
                {
                    cn.Close();
                }
            }
        }
        catch (Exception e)
        {
            error = e;

            K2WorklistServer.GetLogger().LogExceptionMsg("K2Sql.CloseConnection", (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message }, error);
        }
        finally
        {
            if (K2WorklistServer.m_ServerImpersonationContext != null)
            {
                K2WorklistServer.m_ServerImpersonationContext.Undo();
                IDisposable obj = K2WorklistServer.m_ServerImpersonationContext as IDisposable;
                if (obj != null)
                {
                    obj.Dispose();
                }
                K2WorklistServer.m_ServerImpersonationContext = null;
            }
        }
    }

    /// <summary>
    /// Uses ReadCommitted isolation; any failure is logged and rethrown to the caller.
    /// </summary>
    internal static SqlTransaction BeginTransaction(SqlConnection cn)
    {
        try
        {
            return cn.BeginTransaction(IsolationLevel.ReadCommitted);
        }
        catch (Exception error)
        {
            K2WorklistServer.GetLogger().LogExceptionMsg("K2Sql.BeginTransaction", (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message.ToString() }, error);
            throw error;
        }
    }

    /// <summary>
    /// A null transaction is a no-op; commit failures are logged and rethrown.
    /// </summary>
    internal static void CommitTransaction(SqlTransaction st)
    {
        try
        {
            if (st != null)
            {
                st.Commit();
            }
        }
        catch (Exception error)
        {
            K2WorklistServer.GetLogger().LogExceptionMsg("K2Sql.CommitTransaction", (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message.ToString() }, error);
            throw error;
        }
    }

    /// <summary>
    /// A null transaction is a no-op; unlike CommitTransaction, rollback failures are only logged,
    /// so a rollback inside a caller's error handling does not raise a second exception.
    /// </summary>
    internal static void RollbackTransaction(SqlTransaction st)
    {
        try
        {
            if (st != null)
            {
                st.Rollback();
            }
        }
        catch(Exception error)
        {
            K2WorklistServer.GetLogger().LogExceptionMsg("K2Sql.RollbackTransaction", (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message.ToString() }, error);
        }
    }

    /// <summary>
    /// All three overloads set CommandType.StoredProcedure, so sql must be a procedure name.
    /// Callers passing a query must switch to CommandType.Text afterwards, as GetLogOriginator
    /// does.
    /// </summary>
    internal static SqlCommand CreateCommand(string sql, SqlConnection cn, SqlTransaction st)
    {
        SqlCommand cd = cn.CreateCommand();

        cd.CommandText = sql;
        cd.CommandTimeout = m_CommandTimeout;
        cd.CommandType = CommandType.StoredProcedure;
        // SqlClient refuses to execute a command on a connection with a pending transaction unless
        // the command's Transaction is that transaction.
        cd.Transaction = st;

        return cd;
    }

    internal static SqlCommand CreateCommand(string sql, SqlConnection cn)
    {
        SqlCommand cd = cn.CreateCommand();

        cd.CommandText = sql;
        cd.CommandTimeout = m_CommandTimeout;
        cd.CommandType = CommandType.StoredProcedure;

        return cd;
    }

    /// <summary>
    /// Returns a command with no connection and no text; the caller must set both before executing.
    /// </summary>
    internal static SqlCommand CreateCommand()
    {
        SqlCommand cd = new SqlCommand();

        cd.CommandTimeout = m_CommandTimeout;
        cd.CommandType = CommandType.StoredProcedure;

        return cd;
    }

    /// <summary>
    /// Convert.ToInt32 accepts any IConvertible scalar, so a bigint or decimal result is narrowed,
    /// and a value outside the int range throws OverflowException.
    /// </summary>
    internal static int ExecuteScalar(SqlCommand cd)
    {
        object result = cd.ExecuteScalar();

        // A null result, meaning no rows, or a DBNull result maps to 0.
        if (result != null && result != DBNull.Value)
        {
            return System.Convert.ToInt32(result);
        }
        return 0;
    }

    /// <summary>
    /// Only a null result (no rows) yields null; any other value, DBNull included, goes through
    /// Convert.ToString.
    /// </summary>
    internal static string ExecuteScalarString(SqlCommand cd)
    {
        object result = cd.ExecuteScalar();

        if (result != null)
        {
            return System.Convert.ToString(result);
        }
        return null;
    }

    /// <summary>
    /// Reads the column through GetImage and wraps the bytes; a NULL or empty column hands ArchiveX
    /// a null array.
    /// </summary>
    internal static ArchiveX GetArchiveX(SqlDataReader dr, int index)
    {
        return new ArchiveX(GetImage(dr, index));
    }

    /// <summary>
    /// Returns null for a NULL or zero-length column. Otherwise it first queries the length, then
    /// copies the bytes in chunks of at most 0x80000 (524,288), advancing by the count each call
    /// reports. For a 1,200,000-byte value the loop reads 524,288, then 524,288, then 151,424
    /// bytes.
    /// </summary>
    internal static byte[] GetImage(SqlDataReader dr, int index)
    {
        int num;
        int fieldOffset;
        byte[] buffer = null;
        Exception error = null;

        try
        {
            if (dr.IsDBNull(index))
            {
                return buffer;
            }

            // With a null buffer GetBytes copies nothing and returns the field's total length.
            fieldOffset = (int) dr.GetBytes(index, 0, null, 0, 0);
            if (fieldOffset > int.MaxValue)
            {
                return buffer;
            }
            if (fieldOffset > 0)
            {
                buffer = new byte[fieldOffset];
                // Each call continues from the current offset, which suits readers opened with
                // SequentialAccess such as LoadBinaryFieldOnDemand's.
                for (num = 0; num < fieldOffset; num += (int) dr.GetBytes(index, num, buffer, num, Math.Min(0x80000, fieldOffset - num)))
                {
                }
            }
        }
        catch (Exception sqle)
        {
            error = sqle;
            // Any read failure, including one partway through the chunks, is passed with its
            // exception to ThrowLogMessage.
            K2WorklistServer.GetLogger().ThrowLogMessage("K2Sql.GetImage", (int)LogErrorCodes.B64_ERRCODE_ERROR_DATABASE, new string[] { error.Message }, error);
        }
        
        return buffer;
    }

    /// <summary>
    /// Blocks the calling thread until a SELECT 0 succeeds on the main database or m_bRunning turns
    /// false, retrying every 10 seconds. The offline message is logged only on the
    /// online-to-offline transition, so a long outage produces one entry. On success m_Online is
    /// set back to true and break leaves the loop, still running finally.
    /// </summary>
    internal static void TestConnection()
    {
        SqlConnection	cn		= null;
        SqlCommand		cd		= null;
        
        while (K2WorklistServer.m_bRunning)
        {
            cn = null;
            cd = null;
            
            try
            {
                cn = OpenConnection();

                cd = new SqlCommand("SELECT 0", cn);
                cd.CommandType = CommandType.Text;
                cd.ExecuteNonQuery();

                m_Online = true;

                break;
            }
            catch (Exception)
            {
                if (m_Online)
                {
                    m_Online = false;
                    K2WorklistServer.GetLogger().LogMessage("K2Sql.TestConnection", (int)LogErrorCodes.B64_ERRCODE_INFO_DATABASE_OFFLINE, null);
                }

                // Pause between probes; finally, which closes and disposes this attempt's objects,
                // runs only after the sleep ends.
                Thread.Sleep(10000);
            }
            finally
            {
                // Runs even when cn is null, so this thread's impersonation is always reverted
                // after each probe.
                CloseConnection(cn);

                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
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
    /// Makes a single probe of the log database with no retry or sleep; GetLogOriginator calls it
    /// between attempts. A SqlException logs only on the online-to-offline transition, while any
    /// other exception always sets the flag false and logs with the exception attached.
    /// </summary>
    internal static void TestLogConnection()
    {
        SqlConnection	cn		= null;
        SqlCommand		cd		= null;
        Exception		error	= null;
        SqlException	sqle	= null;

        if (K2WorklistServer.m_bRunning)
        {
            cn = null;
            cd = null;
            
            try
            {
                cn = OpenLogConnection();

                cd = new SqlCommand("SELECT 0", cn);
                cd.CommandType = CommandType.Text;
                cd.ExecuteNonQuery();

                m_LogOnline = true;
            }
            catch (SqlException sqlex)
            {
                sqle = sqlex;

                if (m_LogOnline)
                {
                    m_LogOnline = false;
                    K2WorklistServer.GetLogger().LogMessage("K2Sql.TestLogConnection", (int)LogErrorCodes.B64_ERRCODE_ERROR_DATABASE, new string[] { sqle.Message } );
                }
            }
            catch(Exception e)
            {
                error = e;
                
                m_LogOnline = false;
                K2WorklistServer.GetLogger().LogExceptionMsg("K2Sql.TestLogConnection", (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message }, error);
            }
            finally
            {
                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }

                CloseConnection(cn);

                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }
            }
        }       
    }

    /// <summary>
    /// Ends any impersonation still recorded for this thread before starting a new one, so contexts
    /// never stack. Impersonate with a zero token reverts the thread to the process identity, so
    /// connections open under the service's own account.
    /// </summary>
    internal static void ImpersonateServerBegin()
    {
        if (K2WorklistServer.m_ServerImpersonationContext != null)
        {
            K2WorklistServer.m_ServerImpersonationContext.Undo();
            IDisposable disposable = K2WorklistServer.m_ServerImpersonationContext as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            K2WorklistServer.m_ServerImpersonationContext = null;
        }
        K2WorklistServer.m_ServerImpersonationContext = WindowsIdentity.Impersonate(new IntPtr(0));
    }

    /// <summary>
    /// Same teardown as CloseConnection's finally: undo, dispose, then clear the thread-static
    /// field so a repeated call does nothing.
    /// </summary>
    internal static void ImpersonateServerRevert()
    {
        if (K2WorklistServer.m_ServerImpersonationContext != null)
        {
            K2WorklistServer.m_ServerImpersonationContext.Undo();
            IDisposable disposable = K2WorklistServer.m_ServerImpersonationContext as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            K2WorklistServer.m_ServerImpersonationContext = null;
        }
    }

    /// <summary>
    /// Looks up the originator with kOriginator, retrying up to three times on SqlException with
    /// WaitRandom back-off; other exceptions propagate without retry. A string result returns at
    /// once, with finally still closing the connection. A null or non-string result, or leaving the
    /// loop after the third failure, falls through to GetLogOriginator.
    /// </summary>
    internal static string GetOriginator(int pid)
    {
        SqlConnection	cn		= null;
        SqlCommand		cd		= null;
        SqlException	error	= null;
        int				errors	= 0;
        string			method	= "K2Sql.GetOriginator";
        int				maxretry= 3;

        do
        {
            errors++;

            try
            {
                // finally has already nulled these, so at this point CloseConnection only reverts
                // any impersonation still on the thread.
                CloseConnection(cn);

                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }

                cn = OpenConnection();
                cd = CreateCommand("[Server].[kOriginator]", cn);
                cd.Parameters.AddWithValue("@ProcInstID", pid);
                // as string turns DBNull and non-string values into null, which takes the break to
                // the log lookup.
                string s = cd.ExecuteScalar() as string;
                if (s != null)
                {
                    return s;
                }
                else
                {
                    break;
                }
            }
            catch (SqlException sqle)
            {
                error = sqle;

                K2WorklistServer.GetLogger().LogExceptionMsg(method, (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message.ToString() }, error);

                if (errors >= maxretry)
                {
                    K2WorklistServer.GetLogger().ThrowLogMessage(method, (int)LogErrorCodes.B64_ERRCODE_ERROR_DATABASE, new string[] { error.Message.ToString() });
                    break;
                }
                
                // errors is 1 or 2 here, so the pause is 1 second after the first failure and 2 or
                // 3 seconds after the second.
                WaitRandom(errors);
            }
            finally
            {
                CloseConnection(cn);

                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }
            }
        }
        while (true);

        return GetLogOriginator(pid);
    }
        
    /// <summary>
    /// Reads the originator straight from the log database's ProcInst table with a text query under
    /// NOLOCK, so uncommitted rows can be seen. Between failed attempts it reprobes the log
    /// database with TestLogConnection instead of sleeping. After the third SqlException the loop
    /// breaks and string.Empty is returned, unlike the null of a missing row.
    /// </summary>
    internal static string GetLogOriginator(int pid)
    {
        SqlConnection	cn		= null;
        SqlCommand		cd		= null;
        SqlException	error	= null;
        int				errors	= 0;
        string			method	= "K2Sql.GetLogOriginator";

        do 
        {
            errors++;

            try
            {
                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }

                cn = OpenLogConnection();
                cd = CreateCommand("SELECT Originator FROM [ServerLog].[ProcInst] WITH (NOLOCK) WHERE ID = @ProcInstID", cn);
                // CreateCommand sets StoredProcedure; switched to Text because the string is a
                // query, not a procedure name.
                cd.CommandType = CommandType.Text;
                cd.Parameters.AddWithValue("@ProcInstID", pid);
                // A DBNull result or a missing row returns null.
                return cd.ExecuteScalar() as string;
            }
            catch(SqlException sqle)
            {
                error = sqle;

                K2WorklistServer.GetLogger().LogExceptionMsg(method, (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message.ToString() }, error);

                if (errors >= 3)
                {
                    K2WorklistServer.GetLogger().ThrowLogMessage(method, (int)LogErrorCodes.B64_ERRCODE_ERROR_DATABASE, new string[] { error.Message.ToString() });
                    break;
                }
                
                TestLogConnection();
            }
            finally
            {
                CloseConnection(cn);

                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }
            }
        }
        while (true);

        return string.Empty;
    }

    /// <summary>
    /// Resolves a process name and version to an id via kProcID, using the same three-try loop with
    /// WaitRandom back-off as GetOriginator; a missing row or NULL gives 0 through ExecuteScalar.
    /// </summary>
    internal static int GetProcID(string Name, int Version)
    {
        SqlConnection	cn		= null;
        SqlCommand		cd		= null;
        int				ret		= 0;
        SqlException	error	= null;
        int				errors	= 0;
        string			method	= "K2Sql.GetProcID";
        int				maxretry= 3;

        do
        {
            errors++;

            try
            {
                CloseConnection(cn);

                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }

                cn = OpenConnection();
                cd = CreateCommand("[Server].[kProcID]", cn);
                cd.Parameters.AddWithValue("@ProcName", Name);
                cd.Parameters.AddWithValue("@Ver", Version);
                ret = ExecuteScalar(cd);

                break;
            }
            catch (SqlException sqle)
            {
                error = sqle;

                K2WorklistServer.GetLogger().LogExceptionMsg(method, (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message.ToString() }, error);

                if (errors >= maxretry)
                {
                    K2WorklistServer.GetLogger().ThrowLogMessage(method, (int)LogErrorCodes.B64_ERRCODE_ERROR_DATABASE, new string[] { error.Message.ToString() });
                    break;
                }
                
                WaitRandom(errors);
            }
            finally
            {
                CloseConnection(cn);

                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }
            }
        }
        while (true);
          
        // ret keeps 0 when the loop leaves after the third failure.
        return ret;
    }

    internal static int GetProcIDLatest(int ProcInstID)
    {
        SqlConnection	cn		= null;
        SqlCommand		cd		= null;
        int				ret		= 0;
        SqlException	error	= null;
        int				errors	= 0;
        string			method	= "K2Sql.GetProcIDLatest";
        int				maxretry= 3;

        do
        {
            errors++;

            try
            {
                CloseConnection(cn);

                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }

                cn = OpenConnection();
                cd = CreateCommand("[Server].[kProcIDLatest]", cn);
                cd.Parameters.AddWithValue("@ErrorID", ProcInstID);
                ret = ExecuteScalar(cd);

                break;
            }
            catch (SqlException sqle)
            {
                error = sqle;

                K2WorklistServer.GetLogger().LogExceptionMsg(method, (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message.ToString() }, error);

                if (errors >= maxretry)
                {
                    K2WorklistServer.GetLogger().ThrowLogMessage(method, (int)LogErrorCodes.B64_ERRCODE_ERROR_DATABASE, new string[] { error.Message.ToString() });
                    break;
                }
                
                WaitRandom(errors);
            }
            finally
            {
                CloseConnection(cn);

                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }
            }
        }
        while (true);
          
        return ret;
    }

    /// <summary>
    /// Fetches one field's binary value with kFieldOnDemand, reading column 0 of the first row
    /// through GetImage; no row gives null. The same procedure serves LoadStringFieldOnDemand,
    /// which reads column 1 instead.
    /// </summary>
    internal static byte[] LoadBinaryFieldOnDemand(int pid, int fid)
    {
        SqlConnection	cn		= null;
        SqlCommand		cd		= null;
        SqlDataReader	dr		= null;
        SqlException	error	= null;
        int				errors	= 0;
        string			method	= "K2Sql.LoadBinaryFieldOnDemand";
        int				maxretry= 3;
        
        do
        {
            errors++;
            
            try
            {
                CloseConnection(cn);

                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }

                cn = OpenConnection();
                cd = CreateCommand("[Server].[kFieldOnDemand]", cn);
                cd.Parameters.AddWithValue("@ProcInstID", pid);
                cd.Parameters.AddWithValue("@ID", fid);
                // SequentialAccess streams the column instead of buffering the whole row, matching
                // GetImage's chunked reads; columns must then be read in order.
                dr = cd.ExecuteReader(CommandBehavior.SequentialAccess);
                if (dr.Read())
                {
                    return GetImage(dr, 0);
                }
                else
                {
                    return null;
                }
            }
            catch (SqlException sqle)
            {
                error = sqle;

                K2WorklistServer.GetLogger().LogExceptionMsg(method, (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message.ToString() }, error);
                
                if (errors >= maxretry)
                {
                    K2WorklistServer.GetLogger().ThrowLogMessage(method, (int)LogErrorCodes.B64_ERRCODE_ERROR_DATABASE, new string[] { error.Message.ToString() });
                    break;
                }
                
                WaitRandom(errors);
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
                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }
            }
        }
        while (true);

        return null;
    }

    /// <summary>
    /// Same procedure and retry loop as LoadBinaryFieldOnDemand, but reads column 1 as a string
    /// with default buffering; a NULL value and a missing row both return null.
    /// </summary>
    internal static string LoadStringFieldOnDemand(int pid, int fid)
    {
        SqlConnection	cn		= null;
        SqlCommand		cd		= null;
        SqlDataReader	dr		= null;
        SqlException	error	= null;
        int				errors	= 0;
        string			method	= "K2Sql.LoadStringFieldOnDemand";
        int				maxretry= 3;
        
        do
        {
            errors++;
            
            try
            {
                CloseConnection(cn);

                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }

                cn = OpenConnection();
                cd = CreateCommand("[Server].[kFieldOnDemand]", cn);
                cd.Parameters.AddWithValue("@ProcInstID", pid);
                cd.Parameters.AddWithValue("@ID", fid);
                dr = cd.ExecuteReader();
                if (dr.Read())
                {
                    if (dr.IsDBNull(1))
                    {
                        return null;
                    }
                    else
                    {
                        return dr.GetString(1);
                    }
                }
                else
                {
                    return null;

                }
            }
            catch (SqlException sqle)
            {
                error = sqle;

                K2WorklistServer.GetLogger().LogExceptionMsg(method, (int)LogErrorCodes.B64_ERRCODE_WARN_DATABASE_OFFLINE, new string[] { error.Message.ToString() }, error);
                
                if (errors >= maxretry)
                {
                    K2WorklistServer.GetLogger().ThrowLogMessage(method, (int)LogErrorCodes.B64_ERRCODE_ERROR_DATABASE, new string[] { error.Message.ToString() });
                    break;
                }
                
                WaitRandom(errors);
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
                if (cd != null)
                {
                    cd.Dispose();
                    cd = null;
                }
                if (cn != null)
                {
                    cn.Dispose();
                    cn = null;
                }
            }
        }
        while (true);
        
        return null;
    }

    /// <summary>
    /// Sleeps a random whole number of seconds in [retry, 2*retry), since Next excludes its upper
    /// bound: retry 1 always waits 1 second, retry 2 waits 2 or 3 seconds.
    /// </summary>
    internal static void WaitRandom(int retry)
    {
        Random rnd = new Random();
        int nSec = rnd.Next(retry, retry << 1) * 1000;

        Thread.Sleep(nSec);
    }

}
