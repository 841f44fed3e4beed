/*
 * Opens connections to a main database and a separate log database, runs stored procedures against
 * them, and reads lookups and on-demand field values with retries. OpenConnection and
 * OpenLogConnection switch the thread to the process identity through a context held in
 * K2LogServer.m_ServerImpersonationContext. CloseConnection undoes that context, so each opened
 * connection needs a matching CloseConnection on the same path. The lookup methods share one
 * pattern: open, build a command with CreateCommand, and execute. On SqlException they log, pause
 * or re-test the log database, and retry, calling ThrowLogMessage after the third failed attempt.
 * GetOriginator falls back to GetLogOriginator when the main database gives no string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using System.Security.Principal;

using SourceCode.Workflow;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;
using SourceCode.Logging;

/// <summary>
/// Every member is static and reads the same connection strings, online flags and K2LogServer
/// impersonation slot, so all callers in the process see the same state.
/// </summary>
public class K2SqlShared
{
    /// <summary>
    /// Applied by every CreateCommand overload; SqlCommand.CommandTimeout is in seconds, so 600
    /// allows ten minutes per command.
    /// </summary>
    internal static int m_CommandTimeout = 600;

	/// <summary>
	/// Connection strings for the main database (m_Con) and the log database (m_LogCon); both stay
	/// null until Init runs, and the open methods pass them to SqlConnection as they are.
	/// </summary>
	internal static string m_Con = null;
    internal static string m_LogCon = null;

    /// <summary>
    /// Availability flags: Init sets both true, and the test methods clear them on a failed probe
    /// and set them again on success; the true-to-false change is what limits outage logging to one
    /// message.
    /// </summary>
    internal static bool m_Online = false;
    internal static bool m_LogOnline = false;

	/// <summary>
	/// Must run before any open method; it stores both strings without validating them and marks
	/// both databases online without contacting them.
	/// </summary>
	internal static void Init(string con, string logcon)
    {
		m_Con = con;
        m_Online = true;

        m_LogCon = logcon;
        m_LogOnline = true;
    }

    /// <summary>
    /// Returns an open connection to the main database, running as the process identity; the caller
    /// owns it and must pass it to CloseConnection and dispose it, which also ends the
    /// impersonation started here.
    /// </summary>
    internal static SqlConnection OpenConnection()
    {
        // This code leaves open the possibility for invalid connections
        // being returned to the pool since it merely returns an opened  
        // connection, instead of returning an opened and verified 
        // connection.

        Exception ex = null;
        SqlConnection cn = null;
        String[] strArr;

        try
        {
            // ImpersonateServerBegin first undoes any context already in the shared slot, so the
            // slot holds at most one context at a time.
            K2SqlShared.ImpersonateServerBegin();

            cn = new SqlConnection(m_Con);
            cn.Open();
        }
        catch (Exception e)
        {
            ex = e;
            // On failure the impersonation is dropped here, because no connection reaches the
            // caller to be closed later.
            K2SqlShared.ImpersonateServerRevert();

            strArr = new String[1];
            strArr[0] = ex.Message;
            K2LogServer.GetLogger().LogExceptionMsg("K2Sql.OpenConnection", 1, strArr, ex);
            strArr = new String[] { ex.Message.ToString() };
            K2LogServer.GetLogger().ThrowLogMessage("K2Sql.OpenConnection", 24129, strArr);
        }
        return cn;
    }

    /// <summary>
    /// Same steps as OpenConnection but against m_LogCon and the same impersonation slot, so it
    /// also needs a matching CloseConnection.
    /// </summary>
    internal static SqlConnection OpenLogConnection()
    {
        Exception ex = null;
        SqlConnection cn = null;
        String[] strArr;

        try
        {
            K2SqlShared.ImpersonateServerBegin();

            cn = new SqlConnection(m_LogCon);
            cn.Open();
        }
        catch (Exception e)
        {
            ex = e;
            K2SqlShared.ImpersonateServerRevert();

            strArr = new String[1];
            strArr[0] = ex.Message;
            K2LogServer.GetLogger().LogExceptionMsg("K2Sql.OpenLogConnection", 1, strArr, ex);
            strArr = new String[]{ex.Message.ToString()};
            K2LogServer.GetLogger().ThrowLogMessage("K2Sql.OpenLogConnection", 24129, strArr);
        }
        return cn;
    }

    /// <summary>
    /// Accepts null and already closed connections; a close failure is logged and not rethrown, so
    /// finally blocks can call it unconditionally.
    /// </summary>
    internal static void CloseConnection(SqlConnection cn)
    {
        Exception ex = null;

        String[] strArr;

        try
        {
            if ((cn != null))
            {
                if ((cn.State == System.Data.ConnectionState.Open))
                {
                    cn.Close();
                }
            }
        }
        catch (Exception e)
        {
            ex = e;
            strArr = new String[1];
            strArr[0] = ex.Message;
            K2LogServer.GetLogger().LogExceptionMsg("K2Sql.CloseConnection", 1, strArr, ex);
        }
        finally
        {
            // Runs whether or not the close succeeded and even when cn is null, so a call with
            // null still clears an impersonation left by an open; undo, dispose and null leave the
            // slot empty for the next ImpersonateServerBegin.
            if ((K2LogServer.m_ServerImpersonationContext != null))
            {
                K2LogServer.m_ServerImpersonationContext.Undo();

                if (K2LogServer.m_ServerImpersonationContext != null)
                    K2LogServer.m_ServerImpersonationContext.Dispose();

                K2LogServer.m_ServerImpersonationContext = null;
            }
        }
    }

    /// <summary>
    /// Starts a ReadCommitted transaction on an already open connection; a failure is logged and
    /// the original exception is rethrown unchanged.
    /// </summary>
    internal static SqlTransaction BeginTransaction(SqlConnection cn)
    {
        String[] strArr;
        SqlTransaction tr;

        try
        {
            tr = cn.BeginTransaction(IsolationLevel.ReadCommitted);
        }
        catch (Exception e)
        {
            strArr = new String[1];
            strArr[0] = e.Message;
            K2LogServer.GetLogger().LogExceptionMsg("K2Sql.BeginTransaction", 1, strArr, e);
            throw;
        }
        return tr;
    }

    /// <summary>
    /// A null transaction does nothing, so callers can commit whether or not they began one; a
    /// commit failure is logged and rethrown so the caller can still roll back.
    /// </summary>
    internal static void CommitTransaction(SqlTransaction st)
    {
        try
        {
            if ((st != null))
            {
                st.Commit();
            }
        }
        catch (Exception e)
        {
            String[] strArr;

            strArr = new String[1];
            strArr[0] = e.Message;
            K2LogServer.GetLogger().LogExceptionMsg("K2Sql.CommitTransaction", 1, strArr, e);
            throw;
        }
    }

    /// <summary>
    /// Accepts null like commit, but a rollback failure is logged and not rethrown, so calling it
    /// from an error handler does not replace the exception being handled.
    /// </summary>
    internal static void RollbackTransaction(SqlTransaction st)
    {
        try
        {
            if ((st != null))
            {
                st.Rollback();
            }
        }
        catch (Exception e)
        {
            String[] strArr;

            strArr = new String[1];
            strArr[0] = e.Message;
            K2LogServer.GetLogger().LogExceptionMsg("K2Sql.RollbackTransaction", 1, strArr, e);
        }
    }

    /// <summary>
    /// Every overload marks the command as a stored procedure with the shared timeout; callers
    /// sending plain SQL text must reset CommandType afterward, as GetLogOriginator does.
    /// </summary>
    internal static SqlCommand CreateCommand(String sql, SqlConnection cn, SqlTransaction st)
    {
        SqlCommand cd = cn.CreateCommand();

        cd.CommandText = sql;
        cd.CommandTimeout = m_CommandTimeout;
        cd.CommandType = CommandType.StoredProcedure;
        cd.Transaction = st;
        return cd;
    }

    /// <summary>
    /// Leaves Transaction unset, so on a connection with a pending local transaction the command
    /// must be given that transaction before it executes.
    /// </summary>
    internal static SqlCommand CreateCommand(String sql, SqlConnection cn)
    {
        SqlCommand cd = cn.CreateCommand();

        cd.CommandText = sql;
        cd.CommandTimeout = m_CommandTimeout;
        cd.CommandType = CommandType.StoredProcedure;
        return cd;
    }

    /// <summary>
    /// Has no connection or text yet; the caller must set Connection and CommandText before
    /// executing.
    /// </summary>
    internal static SqlCommand CreateCommand()
    {
        SqlCommand cd = new SqlCommand();
        cd.CommandTimeout = m_CommandTimeout;
        cd.CommandType = CommandType.StoredProcedure;
        return cd;
    }

    /// <summary>
    /// A null result gives 0. A DBNull result gives 0 as well.
    /// </summary>
    internal static int ExecuteScalar(SqlCommand cd)
    {
        object o = cd.ExecuteScalar();

        if ((o != null) && o != DBNull.Value)
        {
            // Convert.ToInt32 accepts other numeric types, so a bigint 42 becomes 42, but a value
            // outside the int range throws OverflowException to the caller.
            return (int)Convert.ToInt32(o);
        }
        return 0;
    }

    /// <summary>
    /// Only a null result maps to null; a DBNull result goes through Convert.ToString and comes
    /// back as a string, not as null.
    /// </summary>
    internal static String ExecuteScalarString(SqlCommand cd)
    {
        object o = cd.ExecuteScalar();

        if ((o != null))
        {
            return (String)Convert.ToString(o);
        }
        return null;
    }

    /// <summary>
    /// The bytes come from GetImage, so a database null or a zero-length value reaches the ArchiveX
    /// constructor as a null array.
    /// </summary>
    internal static ArchiveX GetArchiveX(SqlDataReader dr, int index)
    {
        return new ArchiveX(GetImage(dr, index));
    }

    /// <summary>
    /// Returns the whole binary value of one column, or null for a database null and for a zero
    /// length, since no array is allocated then; read errors go to ThrowLogMessage with the
    /// exception.
    /// </summary>
    internal static byte[] GetImage(SqlDataReader dr, int index)
    {
        int l;
        byte[] result = null;

        string[] strArr;
        // Upper bound on the bytes requested per GetBytes call, so large values are copied in
        // bounded chunks.
        int nReadSize = 524288;

        try
        {
            // The null check has to come first; the following GetBytes call with a null buffer
            // returns the total length of the value instead of copying.
            if (dr.IsDBNull(index))
            {
                return result; // null
            }

            // Get the total length of the data                                    
            l = (int)dr.GetBytes(index, 0, null, 0, 0);

            // We can't deal with this size now
            if (l > int.MaxValue)
            {
                return result; // null
            }

            // Assuming no errors, we now have the full buffer
            if (l > 0)
            {
                // Allocate space for the image
                result = new byte[l];

                // Fill the binary data
                int offset = 0;
                // The loop advances by the count each GetBytes call actually returns; if each call
                // fills its request, a length of 1,200,000 is read as 524,288, then 524,288, then
                // 151,424 bytes.
                while (offset < l)
                {
                    offset += (int)dr.GetBytes(index, offset, result, offset, Math.Min(nReadSize, l - offset));
                }
            }
        }
        catch (Exception e)
        {
            strArr = new String[1];
            strArr[0] = e.Message;
            K2LogServer.GetLogger().ThrowLogMessage("K2Sql.GetImage", 24129, strArr, e);
        }
        return result;
    }

    /// <summary>
    /// Blocks until the main database answers a trivial SELECT or K2LogServer.m_bRunning turns
    /// false, trying again every ten seconds; on success it sets m_Online and breaks out, and the
    /// finally still runs.
    /// </summary>
    internal static void TestConnection()
    {
        SqlCommand cmd = null;

        while (K2LogServer.m_bRunning)
        {
            SqlConnection cn = null;
            cmd = null;

            try
            {
                cn = OpenConnection();
                cmd = new SqlCommand("SELECT 0", cn);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
                m_Online = true;
                break;
            }
            catch (Exception)
            {
                // Only the first failure after being online is logged, so a long outage produces
                // one message and not one every ten seconds.
                if (m_Online)
                {
                    m_Online = false;
                    K2LogServer.GetLogger().LogMessage("K2Sql.TestConnection", 24107, null);
                }
                // The sleep happens inside the catch, so the failed connection is closed by the
                // finally only after the pause, and m_bRunning is checked again after that.
                Thread.Sleep(10000);
            }
            finally
            {
                // CloseConnection also ends the impersonation begun by OpenConnection, including
                // when the open failed and cn is null.
                CloseConnection(cn);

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
    }

    /// <summary>
    /// Makes a single probe of the log database, not a loop; it updates m_LogOnline and catches
    /// every exception from the probe, which lets GetLogOriginator call it between attempts.
    /// </summary>
    internal static void TestLogConnection()
    {
        SqlCommand cmd = null;
        SqlException sqleLog = null;
        Exception ex = null;
        String[] strArr;

        if (K2LogServer.m_bRunning)
        {
            SqlConnection cn = null;
            cmd = null;

            try
            {
                cn = OpenLogConnection();
                cmd = new SqlCommand("SELECT 0", cn);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
                m_LogOnline = true;
            }
            catch (SqlException sqle)
            {
                sqleLog = sqle;
                // A SqlException is logged only on the online-to-offline change, while any other
                // exception is logged every time and always clears the flag.
                if (m_LogOnline)
                {
                    m_LogOnline = false;
                    strArr = new String[1];
                    strArr[0] = sqleLog.Message;
                    K2LogServer.GetLogger().LogMessage("K2Sql.TestLogConnection", 24129, strArr);
                }
            }
            catch (Exception e)
            {
                ex = e;
                m_LogOnline = false;
                strArr = new String[1];
                strArr[0] = ex.Message;
                K2LogServer.GetLogger().LogExceptionMsg("K2Sql.TestLogConnection", 1, strArr, ex);
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                    cmd = null;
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
    /// Replaces any context already in the slot; Impersonate(IntPtr.Zero) reverts the thread to the
    /// process identity, so database access runs as the process account rather than as any identity
    /// the thread was impersonating.
    /// </summary>
    internal static void ImpersonateServerBegin()
    {
        if ((K2LogServer.m_ServerImpersonationContext != null))
        {
            K2LogServer.m_ServerImpersonationContext.Undo();
            if (K2LogServer.m_ServerImpersonationContext != null)
                K2LogServer.m_ServerImpersonationContext.Dispose();
            K2LogServer.m_ServerImpersonationContext = null;
        }
        K2LogServer.m_ServerImpersonationContext = (WindowsIdentity.Impersonate(IntPtr.Zero));
    }

    /// <summary>
    /// Does nothing when the slot is empty; otherwise Undo restores the identity the thread had
    /// before ImpersonateServerBegin, and the slot is cleared.
    /// </summary>
    internal static void ImpersonateServerRevert()
    {
        if ((K2LogServer.m_ServerImpersonationContext != null))
        {
            K2LogServer.m_ServerImpersonationContext.Undo();
            if (K2LogServer.m_ServerImpersonationContext != null)
                K2LogServer.m_ServerImpersonationContext.Dispose();
            K2LogServer.m_ServerImpersonationContext = null;
        }
    }

    /// <summary>
    /// Looks up the originator of a process instance in the main database, with up to three
    /// attempts and random pauses between them; when no string comes back it asks the log database
    /// through GetLogOriginator instead.
    /// </summary>
    internal static string GetOriginator(int pid)
    {
        String[] strArr;
        const int cRetryMAX = 3;
        const String cProc = "K2Sql.GetOriginator";
        
        SqlConnection cn = null;
        SqlCommand cd = null;
        int nRetry = 0;
        while(true)
        {
            ++nRetry;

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
                cd = CreateCommand("[Server].[kOriginator]", cn);
                cd.Parameters.AddWithValue("@ProcInstID", (object)pid);

                // The as cast turns null, DBNull and any non-string result into null, and every
                // one of these leads to the log database fallback below the loop.
                string rv = (cd.ExecuteScalar() as string);
                if (rv != null)
                {
                    return rv;
                }
                // break leaves the loop only after the finally below has released the command, the
                // connection and the impersonation.
                break;
            }
            catch (SqlException e)
            {
                strArr = new String[1];
                strArr[0] = e.Message.ToString();
                K2LogServer.GetLogger().LogExceptionMsg(cProc, 1, strArr, e);

                // nRetry counts attempts from 1, so failures on attempts 1 and 2 pause through
                // WaitRandom, and the third failure ends the loop.
                if (nRetry >= cRetryMAX)
                {
                    strArr = new String[1];
                    strArr[0] = e.Message.ToString();
                    K2LogServer.GetLogger().ThrowLogMessage(cProc, 24129, strArr);
                    break;
                }
                else
                {
                    WaitRandom(nRetry);
                }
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
        return GetLogOriginator(pid);
    }

    /// <summary>
    /// Reads the originator straight from the log database with plain SQL; instead of a timed
    /// pause, a failed attempt before the third is followed by TestLogConnection, which refreshes
    /// m_LogOnline.
    /// </summary>
    internal static string GetLogOriginator(int pid)
    {
        SqlException sqle = null;

        int nRetry = 0;
        String[] strArr;
        const String cProc = "K2Sql.GetLogOriginator";
        SqlConnection cn = null;
        SqlCommand cd = null;
        while (true)
        {
            ++nRetry;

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
                // WITH (NOLOCK) reads without taking shared locks, so the value can come from data
                // not yet committed.
                cd = CreateCommand("SELECT Originator FROM [ServerLog].[ProcInst] WITH (NOLOCK) WHERE ID = @ProcInstID", cn);
                // CreateCommand marks commands as stored procedures, so this reset is required for
                // the SELECT text to run.
                cd.CommandType = CommandType.Text;
                cd.Parameters.AddWithValue("@ProcInstID", (object)pid);

                // A database null or a missing row gives null.
                string retvalue = cd.ExecuteScalar() as string;

                return retvalue;
            }
            catch (SqlException e)
            {
                sqle = e;
                strArr = new String[1];
                strArr[0] = sqle.Message.ToString();
                K2LogServer.GetLogger().LogExceptionMsg(cProc, 1, strArr, e);

                if (nRetry >= 3)
                {
                    strArr = new String[]{sqle.Message.ToString()};
                    K2LogServer.GetLogger().ThrowLogMessage(cProc, 24129, strArr);
                    break;
                }
                else
                {
                    TestLogConnection();
                }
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
        // Reached only through the break after the third failed attempt; a missing row or a
        // database null instead returns null from inside the loop.
        return string.Empty;
    }

    /// <summary>
    /// Resolves a process name and version to an ID through a stored procedure; no row or a
    /// database null gives 0 through ExecuteScalar, and 0 also remains after three failed attempts.
    /// </summary>
    internal static int GetProcID(String Name, int Version)
    {
        String[] strArr;
        const int cRetryMAX = 3;
        const String cProc = "K2Sql.GetProcID";

        int pid = 0;
        int nRetry = 0;

        SqlConnection cn = null;
        SqlCommand cd = null;
        while (true)
        {
            ++nRetry;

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
                cd.Parameters.AddWithValue("@ProcName", (object)Name);
                cd.Parameters.AddWithValue("@Ver", (object)Version);
                pid = ExecuteScalar(cd);
                break;
            }
            catch (SqlException e)
            {
                strArr = new String[1];
                strArr[0] = e.Message.ToString();
                K2LogServer.GetLogger().LogExceptionMsg(cProc, 1, strArr, e);

                if (nRetry >= cRetryMAX)
                {
                    strArr = new String[1];
                    strArr[0] = e.Message.ToString();
                    K2LogServer.GetLogger().ThrowLogMessage(cProc, 24129, strArr);
                    break;
                }
                else
                {
                    WaitRandom(nRetry);
                    // continue still runs the finally, so the next attempt begins with no
                    // connection or command left over.
                    continue;
                }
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
        return pid;
    }

    internal static int GetProcIDLatest(int ProcInstID)
    {
        String[] strArr;
        const int cRetryMAX = 3;
        const String cProc = "K2Sql.GetProcIDLatest";

        int pid = 0;
        int nRetry = 0;

        SqlConnection cn = null;
        SqlCommand cd = null;
        while (true)
        {
            ++nRetry;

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
                cd.Parameters.AddWithValue("@ErrorID", (object)ProcInstID);
                pid = ExecuteScalar(cd);
                break;
            }
            catch (SqlException e)
            {
                strArr = new String[1];
                strArr[0] = e.Message.ToString();
                K2LogServer.GetLogger().LogExceptionMsg(cProc, 1, strArr, e);

                if (nRetry >= cRetryMAX)
                {
                    strArr = new String[1];
                    strArr[0] = e.Message.ToString();
                    K2LogServer.GetLogger().ThrowLogMessage(cProc, 24129, strArr);
                    break;
                }
                else
                {
                    WaitRandom(nRetry);
                }
            }
            finally
            {

                CloseConnection(cn);

                if ((cd != null))
                {
                    cd.Dispose();
                    cd = null;
                }
                if ((cn != null))
                {
                    cn.Dispose();
                    cn = null;
                }
            }
        }
        return pid;
    }

    /// <summary>
    /// Fetches one binary field of a process instance by instance ID and field ID, returning null
    /// when no row comes back or the value is a database null; the retry and pause steps match
    /// GetOriginator.
    /// </summary>
    internal static byte[] LoadBinaryFieldOnDemand(int pid, int fid)
    {
        SqlDataReader dr = null;
        SqlCommand cd = null;
        String[] strArr;
        const int cRetryMAX = 3;
        const String cProc = "K2Sql.LoadBinaryFieldOnDemand";
        SqlConnection cn = null;
        int nRetry = 0;
        while (true)
        {
            ++nRetry;

            try
            {
                CloseConnection(cn);
                if ((dr != null))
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
                cd.Parameters.AddWithValue("@ProcInstID", (object)pid);
                cd.Parameters.AddWithValue("@ID", (object)fid);

                // SequentialAccess streams the row instead of buffering it, which suits GetImage's
                // chunked reads of column 0; columns must then be read in order, and only the
                // first column is read here.
                dr = cd.ExecuteReader(CommandBehavior.SequentialAccess);
                if (dr.Read())
                {
                    // Returning from inside try still runs the finally, which closes the reader,
                    // the connection and the impersonation only after GetImage has copied the
                    // bytes.
                    return GetImage(dr, 0);
                }
                else
                {
                    return null;
                }
            }
            catch (SqlException e)
            {
                strArr = new String[1];
                strArr[0] = e.Message.ToString();
                K2LogServer.GetLogger().LogExceptionMsg(cProc, 1, strArr, e);

                if (nRetry >= cRetryMAX)
                {
                    strArr = new String[1];
                    strArr[0] = e.Message.ToString();
                    K2LogServer.GetLogger().ThrowLogMessage(cProc, 24129, strArr);
                    break;
                }
                else
                {
                    WaitRandom(nRetry);
                }
            }
            finally
            {
                CloseConnection(cn);

                if ((dr != null))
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
                if ((cn != null))
                {
                    cn.Dispose();
                    cn = null;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Calls the same procedure as LoadBinaryFieldOnDemand but reads the string in column 1, giving
    /// null for no row or a database null.
    /// </summary>
    internal static String LoadStringFieldOnDemand(int pid, int fid)
    {
        SqlDataReader dr = null;
        SqlCommand cd = null;
        String[] strArr;
        const int cRetryMAX = 3;
        const String cProc = "K2Sql.LoadStringFieldOnDemand";
        SqlConnection cn = null;
        int nRetry = 0;
        while (true)
        {
            ++nRetry;

            try
            {
                CloseConnection(cn);
                if ((dr != null))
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
                if ((cn != null))
                {
                    cn.Dispose();
                    cn = null;
                }

                cn = OpenConnection();
                cd = CreateCommand("[Server].[kFieldOnDemand]", cn);
                cd.Parameters.AddWithValue("@ProcInstID", (object)pid);
                cd.Parameters.AddWithValue("@ID", (object)fid);

                // A default reader is used here, so column 1 can be read directly without first
                // passing column 0.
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
            catch (SqlException e)
            {
                strArr = new String[1];
                strArr[0] = e.Message.ToString();
                K2LogServer.GetLogger().LogExceptionMsg(cProc, 1, strArr, e);

                if (nRetry >= cRetryMAX)
                {
                    strArr = new String[1];
                    strArr[0] = e.Message.ToString();
                    K2LogServer.GetLogger().ThrowLogMessage(cProc, 24129, strArr);
                    break;
                }
                else
                {
                    WaitRandom(nRetry);
                }
            }
            finally
            {
                CloseConnection(cn);

                if ((dr != null))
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

                if ((cn != null))
                {
                    cn.Dispose();
                    cn = null;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Pauses for a random whole number of seconds from retry up to but not including twice retry:
    /// 1 second after the first failure, then 2 or 3 seconds after the second.
    /// </summary>
    internal static void WaitRandom(int retry)
    {
        Thread.Sleep(new Random().Next(retry, retry * 2) * 1000);
    }
}
