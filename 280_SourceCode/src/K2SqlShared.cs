/*
 * Static helpers that run lookups against two SQL Server databases: a main one, reached through
 * stored procedures in the Server schema, and a log one, reached through the ServerLog schema.
 * Init sets both connection strings. Each lookup opens a fresh connection with OpenConnection or
 * OpenLogConnection, which first switch the thread to the process identity, and ends it with
 * CloseConnection, which reverts that switch, so this pairing must bracket every use. Lookups
 * retry up to three times on SqlException, logging each failure and then either waiting a
 * randomized backoff or probing the log database between tries. TestConnection and
 * TestLogConnection keep the online flags and log only online-to-offline transitions.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Threading;

/// <summary>
/// Summary description for K2Sql
/// </summary>
public class K2SqlShared
{
    #region Private Statics
    /// <summary>
    /// Timeout in seconds that every CreateCommand overload applies; 600 gives each command ten
    /// minutes before SqlClient cancels it.
    /// </summary>
    internal static int m_CommandTimeout = 600;
    /// <summary>
    /// Connection string for the main database, used by OpenConnection; null until Init runs.
    /// </summary>
    internal static string m_Con = null;
    /// <summary>
    /// Connection string for the log database, used by OpenLogConnection; null until Init runs.
    /// </summary>
    internal static string m_LogCon = null;
    /// <summary>
    /// True while the main database is believed reachable; TestConnection clears it on the first
    /// failure and logs only that transition, then sets it again once a probe succeeds.
    /// </summary>
    internal static bool m_Online = false;
    /// <summary>
    /// Same role as m_Online for the log database, kept by TestLogConnection.
    /// </summary>
    internal static bool m_LogOnline = false;
    #endregion

    #region GetOriginator
    /// <summary>
    /// Gets the originator.
    /// </summary>
    /// <param name="pid">The pid.</param>
    /// <returns></returns>
    internal static string GetOriginator(int pid)
    {
        // Looks up the originator of process instance pid through the kOriginator procedure,
        // trying up to three times on SqlException. If the main database gives no string, or the
        // tries run out, the lookup moves on to the log database through GetLogOriginator.
        SqlConnection cn = null;
        SqlCommand cd = null;
        int tryLoop = 0;
        string str = "K2Sql.GetOriginator";
        int maxTryLoop = 3;
        while (true)
        {
            tryLoop++;

            try
            {
                // On the first pass cn is still null, but CloseConnection also reverts any
                // leftover impersonation, so each try starts from the thread's own identity before
                // OpenConnection switches it again.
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

                // OpenConnection leaves the thread impersonating the process account;
                // CloseConnection in the finally block undoes it.
                cn = OpenConnection();

                cd = CreateCommand("[Server].[kOriginator]", cn);

                SqlParameter sqlParameter_Pid = cd.Parameters.AddWithValue("@ProcInstID", pid);

                // The as-cast turns a DBNull, a missing row or a non-string value into null, which
                // ends the loop and leads to the log lookup rather than to a retry.
                string Originator = cd.ExecuteScalar() as string;
                if (Originator != null)
                {
                    return Originator;
                }
                break;
            }
            catch (SqlException e)
            {
                // Every SqlException is logged with code 1 before the retry decision is made.
                K2Server.GetLogger().LogExceptionMsg(str, 1L, new string[]
        {
          e.Message.ToString()
        }, e);
                // With maxTryLoop at 3, tries 1 and 2 wait and retry, and the third failure is
                // reported through ThrowLogMessage with code 24129; if control comes back, the
                // break sends it on to the log lookup.
                if (tryLoop >= maxTryLoop)
                {
                    K2Server.GetLogger().ThrowLogMessage(str, 24129L, new string[]
          {
            e.Message.ToString()
          });
                    break;
                }

                // The backoff grows with the try count: 1 second after the first failure and 2 or
                // 3 seconds after the second; see WaitRandom.
                WaitRandom(tryLoop);
            }
            finally
            {
                // Runs on return as well as on retry, so the command and connection are released
                // and the impersonation reverted however the try ends; nulling them keeps the next
                // pass's cleanup from disposing them twice.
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
    #endregion

    #region GetLogOriginator
    /// <summary>
    /// Gets the log originator.
    /// </summary>
    /// <param name="pid">The pid.</param>
    /// <returns></returns>
    internal static string GetLogOriginator(int pid)
    {
        // Reads the originator of process instance pid straight from the ServerLog.ProcInst table
        // of the log database, trying up to three times. Unlike the main-database lookups it does
        // not sleep between tries; it probes the log database with TestLogConnection, which also
        // updates m_LogOnline.
        SqlCommand cd = null;
        SqlConnection cn = null;
        SqlException ex = null;
        int tryLoop = 0;
        string str = "K2Sql.GetLogOriginator";
        while (true)
        {
            tryLoop++;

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

                // Plain SQL with NOLOCK, a read that does not wait behind writers on ProcInst.
                // CreateCommand presets StoredProcedure, so the next line must reset the command
                // type to Text.
                cd = CreateCommand("SELECT Originator FROM [ServerLog].[ProcInst] WITH (NOLOCK) WHERE ID = @ProcInstID", cn);
                cd.CommandType = CommandType.Text;

                SqlParameter sqlParameter_Pid = cd.Parameters.AddWithValue("@ProcInstID", pid);

                // A DBNull result or no row gives null.
                string Originator = cd.ExecuteScalar() as string;

                // Returns null when no string came back; the finally block still runs and releases
                // the connection.
                return Originator;
            }
            catch (SqlException e_1)
            {
                ex = e_1;

                K2Server.GetLogger().LogExceptionMsg(str, 1L, new string[]
        {
          ex.Message.ToString()
        }, ex);
                // The third failure is reported through ThrowLogMessage; if control comes back,
                // the method returns string.Empty, which callers can tell apart from the null of a
                // missing row.
                if(tryLoop >= 3)
                {

                    K2Server.GetLogger().ThrowLogMessage(str, 24129L, new string[]
          {
            ex.Message.ToString()
          });
                    break;
                }

                // A single probe of the log database takes the place of the backoff wait used by
                // the other lookups.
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
            continue;
        }
        return string.Empty;
    }
    #endregion

    #region GetProcID
    /// <summary>
    /// Gets the proc ID.
    /// </summary>
    /// <param name="Name">The name.</param>
    /// <param name="Version">The version.</param>
    /// <returns></returns>
    internal static int GetProcID(string Name, int Version)
    {
        // Resolves the ID of process definition Name at Version through the kProcID procedure,
        // retrying as GetOriginator does. It returns 0 when the procedure yields no value or every
        // try failed, because ExecuteScalar maps null and DBNull to 0 and procID keeps its initial
        // value.
        SqlCommand cd = null;
        SqlConnection cn = null;
        int tryLoop = 0;
        string str = "K2Sql.GetProcID";
        int maxTryLoop = 3;
        int procID = 0;
        while (true)
        {
            tryLoop++;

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

                SqlParameter sqlParameter_Name = cd.Parameters.AddWithValue("@ProcName", Name);
                SqlParameter sqlParameter_Ver = cd.Parameters.AddWithValue("@Ver", Version);

                // A result of 0 still counts as success here, so the loop ends without a retry.
                procID = ExecuteScalar(cd);
                break;
            }
            catch (SqlException e)
            {
                K2Server.GetLogger().LogExceptionMsg(str, 1L, new string[]
        {
          e.Message.ToString()
        }, e);
                if (tryLoop >= maxTryLoop)
                {
                    K2Server.GetLogger().ThrowLogMessage(str, 24129L, new string[]
          {
            e.Message.ToString()
          });
                    break;
                }

                WaitRandom(tryLoop);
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

        return procID;
    }
    #endregion

    #region GetProcIDLatest
    /// <summary>
    /// Gets the latest proc ID, which is the 
    /// proc id of the procinst before it was 
    /// modified.
    /// </summary>
    /// <param name="ProcInstID">The proc inst ID.</param>
    /// <returns></returns>
    internal static int GetProcIDLatest(int ProcInstID)
    {
        // Gets a process ID through kProcIDLatest for the given process instance, with the same
        // three-try retry and backoff as GetProcID and the same 0 result for no value or exhausted
        // tries.
        SqlConnection cn = null;
        SqlCommand cd = null;
        int tryLoop = 0;
        string str = "K2Sql.GetProcIDLatest";
        int maxTryLoop = 3;
        int procID = 0;
        while (true)
        {
            tryLoop++;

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

                // The procedure's parameter is named @ErrorID, and the process-instance ID is
                // bound to it under that name.
                SqlParameter procInstID = cd.Parameters.AddWithValue("@ErrorID", ProcInstID);

                procID = ExecuteScalar(cd);
                break;
            }
            catch (SqlException e)
            {
                K2Server.GetLogger().LogExceptionMsg(str, 1L, new string[]
        {
          e.Message.ToString()
        }, e);
                if (tryLoop >= maxTryLoop)
                {
                    K2Server.GetLogger().ThrowLogMessage(str, 24129L, new string[]
          {
            e.Message.ToString()
          });
                    break;
                }

                WaitRandom(tryLoop);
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

        return procID;
    }
    #endregion

    #region Init
    /// <summary>
    /// Inits the specified con.
    /// </summary>
    /// <param name="con">The con.</param>
    /// <param name="logcon">The logcon.</param>
    internal static void Init(string con, string logcon)
    {
        // Marks both databases online without opening a connection, so the first real failure is
        // what TestConnection or TestLogConnection reports as a transition to offline.
        m_Con = con;
        m_Online = true;

        m_LogCon = logcon;
        m_LogOnline = true;
    }
    #endregion

    #region OpenConnection
    /// <summary>
    /// Opens the connection.
    /// </summary>
    /// <returns></returns>
    internal static SqlConnection OpenConnection()
    {
        // Opens a new connection to the main database under the process identity. The caller owns
        // the result and must pass it to CloseConnection, which also ends the impersonation begun
        // here.
        Exception exception = null;

        SqlConnection cn = null;

        try
        {
            // Begins before the SqlConnection is built, so an integrated-security login uses the
            // process account rather than any identity the calling thread was impersonating.
            ImpersonateServerBegin();

            cn = new SqlConnection(m_Con);

            cn.Open();
        }
        catch(Exception e)
        {
            exception = e;

            // Reverts before logging so the thread does not stay on the process identity while the
            // failure is reported.
            ImpersonateServerRevert();

            K2Server.GetLogger().LogExceptionMsg("K2Sql.OpenConnection", 1L, new string[]
      {
        e.Message
      }, e);
            // The failure is logged first with code 1 and the full exception, then reported
            // through ThrowLogMessage with code 24129 and only the message.
            K2Server.GetLogger().ThrowLogMessage("K2Sql.OpenConnection", 24129L, new string[]
      {
        e.Message.ToString()
      });
        }

        return cn;
    }
    #endregion

    #region OpenLogConnection
    /// <summary>
    /// Opens the log connection.
    /// </summary>
    /// <returns></returns>
    internal static SqlConnection OpenLogConnection()
    {
        // Follows the same steps as OpenConnection against m_LogCon, with the same impersonation
        // pairing and error reporting under its own source name.
        Exception exception = null;

        SqlConnection logcn = null;

        try
        {
            ImpersonateServerBegin();

            logcn = new SqlConnection(m_LogCon);

            logcn.Open();
        }
        catch(Exception e)
        {
            exception = e;

            ImpersonateServerRevert();

            K2Server.GetLogger().LogExceptionMsg("K2Sql.OpenLogConnection", 1L, new string[]
      {
        e.Message
      }, e);
            K2Server.GetLogger().ThrowLogMessage("K2Sql.OpenLogConnection", 24129L, new string[]
      {
        e.Message.ToString()
      });
        }

        return logcn;
    }
    #endregion

    #region CloseConnection
    /// <summary>
    /// Closes the connection.
    /// </summary>
    /// <param name="cn">The cn.</param>
    internal static void CloseConnection(SqlConnection cn)
    {
        // Closes cn only if it is non-null and open, and logs any close error with code 1 without
        // rethrowing. In every case the finally block reverts the impersonation begun by
        // OpenConnection or OpenLogConnection. Because it accepts null, the retry loops can call
        // it at the top of each try.
        try
        {
            try
            {
                if (cn != null && cn.State == System.Data.ConnectionState.Open)
                {
                    cn.Close();
                }
            }
            catch (Exception e)
            {
                K2Server.GetLogger().LogExceptionMsg("K2Sql.CloseConnection", 1L, new string[]
                {
                  e.Message
                }, e);
            }
        }
        finally
        {
            ImpersonateServerRevert();
        }
    }
    #endregion

    #region BeginTransaction
    /// <summary>
    /// Begins the transaction.
    /// </summary>
    /// <param name="cn">The cn.</param>
    /// <returns></returns>
    internal static SqlTransaction BeginTransaction(SqlConnection cn)
    {
        // Starts a ReadCommitted transaction on an open cn; failures are logged with code 1 and
        // rethrown to the caller.
        SqlTransaction s;
        try
        {
            s = cn.BeginTransaction(IsolationLevel.ReadCommitted);
        }
        catch(Exception e)
        {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.BeginTransaction", 1L, new string[]
      {
        e.Message
      }, e);
            throw e;
        }
        return s;
    }
    #endregion

    #region CommitTransaction
    /// <summary>
    /// Commits the transaction.
    /// </summary>
    /// <param name="st">The st.</param>
    internal static void CommitTransaction(SqlTransaction st)
    {
        // A null transaction is a no-op; commit errors are logged and rethrown, so the caller
        // decides whether to roll back.
        try
        {
            if (st != null)
            {
                st.Commit();
            }
        }
        catch (Exception ex)
        {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.CommitTransaction", 1L, new string[]
            {
                ex.Message
            }, ex);
            throw ex;
        }
    }
    #endregion

    #region RollbackTransaction
    /// <summary>
    /// Rollbacks the transaction.
    /// </summary>
    /// <param name="st">The st.</param>
    internal static void RollbackTransaction(SqlTransaction st)
    {
        // A null transaction is a no-op. Rollback errors are only logged, so when this is called
        // from an error path, the caller's original exception is the one that propagates.
        try
        {
            if (st != null)
            {
                st.Rollback();
            }
        }
        catch (Exception ex)
        {
            K2Server.GetLogger().LogExceptionMsg("K2Sql.RollbackTransaction", 1L, new string[]
            {
                ex.Message
            }, ex);
        }
    }
    #endregion

    #region CreateCommand
    /// <summary>
    /// Builds a stored-procedure command on cn enlisted in st; SqlClient requires the transaction
    /// when cn has one open, and st may be null otherwise.
    /// </summary>
    internal static SqlCommand CreateCommand(string sql, SqlConnection cn, SqlTransaction st)
    {
        SqlCommand cd = cn.CreateCommand();
        cd.CommandText = sql;
        cd.CommandTimeout = m_CommandTimeout;
        cd.CommandType = CommandType.StoredProcedure;
        cd.Transaction = st;

        return cd;
    }

    /// <summary>
    /// Same as the overload above but with no transaction; callers that pass plain SQL, as
    /// GetLogOriginator does, must change CommandType afterwards.
    /// </summary>
    internal static SqlCommand CreateCommand(string sql, SqlConnection cn)
    {
        SqlCommand cd = cn.CreateCommand();
        cd.CommandText = sql;
        cd.CommandTimeout = m_CommandTimeout;
        cd.CommandType = CommandType.StoredProcedure;

        return cd;
    }

    /// <summary>
    /// Has no connection or command text yet; the caller must set both before executing.
    /// </summary>
    internal static SqlCommand CreateCommand()
    {
        SqlCommand cd = new SqlCommand();
        cd.CommandTimeout = m_CommandTimeout;
        cd.CommandType = CommandType.StoredProcedure;
        return cd;
    }
    #endregion

    #region ExecuteScalar
    /// <summary>
    /// Executes the scalar.
    /// </summary>
    /// <param name="cd">The cd.</param>
    /// <returns></returns>
    internal static int ExecuteScalar(SqlCommand cd)
    {
        // Returns the first column of the first row as an int. For example, a procedure selecting
        // 42 gives 42, while one selecting NULL or returning no rows gives 0, so callers see a
        // stored 0 and a missing value alike.
        object o = cd.ExecuteScalar();

        // A DBNull result or a missing row gives 0.
        if (o != null && o != DBNull.Value)
        {
            return Convert.ToInt32(o);
        }

        return 0;
    }
    #endregion

    #region ExecuteScalarString
    /// <summary>
    /// Executes the scalar string.
    /// </summary>
    /// <param name="cd">The cd.</param>
    /// <returns></returns>
    internal static string ExecuteScalarString(SqlCommand cd)
    {
        // Unlike ExecuteScalar, this checks only for null: no row gives null, while a NULL column
        // arrives as DBNull and Convert.ToString turns it into an empty string.
        object o = cd.ExecuteScalar();

        if (o != null)
        {
            return Convert.ToString(o);
        }

        return null;
    }
    #endregion

    #region GetArchiveX
    /// <summary>
    /// Gets the archive X.
    /// </summary>
    /// <param name="dr">The dr.</param>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    internal static SourceCode.Workflow.Runtime.ArchiveX GetArchiveX(SqlDataReader dr, int index)
    {
        // Wraps the bytes of column index, read through GetImage, in an ArchiveX; a NULL or empty
        // column reaches the constructor as null.
        return new SourceCode.Workflow.Runtime.ArchiveX(GetImage(dr, index));
    }
    #endregion

    #region GetImage
    /// <summary>
    /// Gets the image.
    /// </summary>
    /// <param name="dr">The dr.</param>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    internal static byte[] GetImage(SqlDataReader dr, int index)
    {
        // Reads a whole binary column into a new array; NULL and zero-length columns both give
        // null. Works with readers opened with SequentialAccess, as in LoadBinaryFieldOnDemand.
        byte[] ba = null;

        try
        {
            if (dr.IsDBNull(index))
            {
                return null;
            }

            // GetBytes with a null buffer returns the field's total length instead of copying
            // data.
            int size = (int)dr.GetBytes(index, 0, null, 0, 0);

            if ((long)size > int.MaxValue)
            {
                return null;
            }

            if (size > 0)
            {
                ba = new byte[size];

                int read = 0;

                // Copies in chunks of at most 512 KB (524,288 bytes). For example, a
                // 1,200,000-byte field takes reads of 524,288, 524,288 and 151,424 bytes, each at
                // the running offset held in read.
                while (read < size)
                {
                    read += (int)dr.GetBytes(index, read, ba, (int)read, Math.Min(512 * 1024, size - read));
                }
            }
        }
        catch(Exception e)
        {
            // Any read error is reported through ThrowLogMessage with code 24129, with the
            // exception passed along.
            K2Server.GetLogger().ThrowLogMessage("K2Sql.GetImage", 24129L, new string[]
        {
          e.Message
        }, e);
        }

        return ba;
    }
    #endregion

    #region TestConnection
    /// <summary>
    /// Tests the connection.
    /// </summary>
    internal static void TestConnection()
    {
        // Blocks the calling thread until a trivial SELECT 0 succeeds on the main database or
        // K2Server.m_bRunning turns false, retrying every 10 seconds.
        SqlConnection cn = null;
        SqlCommand cd = null;

        while (K2Server.m_bRunning)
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
                return;
            }
            catch (Exception ex)
            {
                // Only the online-to-offline transition is logged (message 24107), so a long
                // outage yields one entry rather than one every 10 seconds.
                if (m_Online)
                {
                    m_Online = false;
                    K2Server.GetLogger().LogMessage("K2Sql.TestConnection", 24107L, null);
                }

                Thread.Sleep(10000);
            }
            finally
            {
                // Runs after each attempt, so every retry opens a fresh connection and starts with
                // the impersonation reverted.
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
    #endregion

    #region TestLogConnection
    /// <summary>
    /// Tests the log connection.
    /// </summary>
    internal static void TestLogConnection()
    {
        // Makes one probe of the log database rather than looping, and only while
        // K2Server.m_bRunning is true. It updates m_LogOnline, and both catch blocks only log, so
        // a failed probe does not propagate to callers such as GetLogOriginator.
        SqlConnection cn = null;
        SqlCommand cd = null;
        Exception exception = null;
        SqlException exception_1 = null;

        if(K2Server.m_bRunning)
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
            catch(SqlException e)
            {
                exception_1 = e;
                // A SqlException is logged (code 24129) only on the transition from online, the
                // same one-entry-per-outage rule that TestConnection keeps.
                if(m_LogOnline)
                {
                    m_LogOnline = false;

                    K2Server.GetLogger().LogMessage("K2Sql.TestLogConnection", 24129L, new string[]
            {
              exception_1.Message
            });
                }
            }
            catch(Exception e_1)
            {
                exception = e_1;
                // Any other exception marks the log database offline and is logged with code 1
                // every time.
                m_LogOnline = false;

                K2Server.GetLogger().LogExceptionMsg("K2Sql.TestLogConnection", 1L, new string[]
        {
          exception.Message
        }, exception);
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
    #endregion

    #region ImpersonateServerBegin
    /// <summary>
    /// Impersonates the server begin.
    /// </summary>
    internal static void ImpersonateServerBegin()
    {
        // Reverting first means K2Server.m_ServerImpersonationContext holds at most one context,
        // so a repeated begin undoes the earlier context instead of dropping it.
        ImpersonateServerRevert();

        // Impersonating IntPtr.Zero drops any impersonation on the thread so it runs as the
        // process account; the returned context is kept for ImpersonateServerRevert.
        K2Server.m_ServerImpersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero);
    }
    #endregion

    #region ImpersonateServerRevert
    /// <summary>
    /// Impersonates the server revert.
    /// </summary>
    internal static void ImpersonateServerRevert()
    {
        // Undoes and disposes the stored context, then clears the field, so later calls do nothing
        // until ImpersonateServerBegin runs again.
        if(K2Server.m_ServerImpersonationContext != null)
        {
            K2Server.m_ServerImpersonationContext.Undo();

            IDisposable _temp = K2Server.m_ServerImpersonationContext;
            if(_temp != null)
                _temp.Dispose();

            K2Server.m_ServerImpersonationContext = null;
        }
    }
    #endregion

    #region LoadBinaryFieldOnDemand
    /// <summary>
    /// Loads the binary field on demand.
    /// </summary>
    /// <param name="pid">The pid.</param>
    /// <param name="fid">The fid.</param>
    internal static byte[] LoadBinaryFieldOnDemand(int pid, int fid)
    {
        // Fetches the binary field fid of process instance pid through the kFieldOnDemand
        // procedure, with the same three-try retry and backoff as the other main-database lookups.
        // A null result means no row, a NULL or empty value, or exhausted tries.
        SqlDataReader dr = null;
        SqlCommand cd = null;
        SqlConnection cn = null;
        int tryLoop = 0;
        string str = "K2Sql.LoadBinaryFieldOnDemand";
        int maxTryLoop = 3;
        

        while (true)
        {
            tryLoop++;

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

                SqlParameter sqlParameter_pid = cd.Parameters.AddWithValue("@ProcInstID", pid);
                SqlParameter sqlParameter_fid = cd.Parameters.AddWithValue("@ID", fid);

                // SequentialAccess streams the column instead of buffering the whole row, which
                // suits large values that GetImage then copies in chunks.
                dr = cd.ExecuteReader(CommandBehavior.SequentialAccess);

                if (dr.Read())
                {
                    byte[] data = GetImage(dr, 0);
                    return data;
                }

                byte[] _data = null;
                return _data;
            }
            catch (SqlException e)
            {
                K2Server.GetLogger().LogExceptionMsg(str, 1L, new string[]{e.Message.ToString()}, e);
                if (tryLoop >= maxTryLoop)
                {
                    K2Server.GetLogger().ThrowLogMessage(str, 24129L, new string[]{e.Message.ToString()});
                    break;
                }

                WaitRandom(tryLoop);
            }
            finally
            {
                // Releases the reader, command and connection whether the try returned or failed,
                // and nulls them so the next try's cleanup skips them.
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

        return null;
    }
    #endregion

    #region LoadStringFieldOnDemand
    /// <summary>
    /// Loads the string field on demand.
    /// </summary>
    /// <param name="pid">The pid.</param>
    /// <param name="fid">The fid.</param>
    internal static string LoadStringFieldOnDemand(int pid, int fid)
    {
        // Uses the same kFieldOnDemand procedure and retry scheme as LoadBinaryFieldOnDemand, but
        // reads the value as a string from column 1 instead of as bytes from column 0.
        SqlDataReader dr = null;
        SqlCommand cd = null;
        SqlConnection cn = null;
        int tryLoop = 0;
        string str = "K2Sql.LoadStringFieldOnDemand";
        int maxTryLoop = 3;


        while (true)
        {
            tryLoop++;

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

                SqlParameter sqlParameter_pid = cd.Parameters.AddWithValue("@ProcInstID", pid);
                SqlParameter sqlParameter_fid = cd.Parameters.AddWithValue("@ID", fid);

                // A default reader buffers the row, so column 1 can be read without first reading
                // column 0.
                dr = cd.ExecuteReader();

                if (dr.Read())
                {
                    // A NULL column gives null; no row also gives null, as does running out of
                    // tries.
                    string text = dr.IsDBNull(1) ? null : dr.GetString(1);
                    return text;
                }

                string text2 = null;
                return text2;
            }
            catch (SqlException e)
            {
                K2Server.GetLogger().LogExceptionMsg(str, 1L, new string[]{e.Message.ToString()}, e);
                if (tryLoop >= maxTryLoop)
                {
                    K2Server.GetLogger().ThrowLogMessage(str, 24129L, new string[]{e.Message.ToString()});
                    break;
                }

                WaitRandom(tryLoop);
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

        return null;
    }
    #endregion

    #region WaitRandom
    /// <summary>
    /// Waits the random.
    /// </summary>
    /// <param name="retry">The retry.</param>
    internal static void WaitRandom(int retry)
    {
        // Sleeps a whole number of seconds from retry up to retry*2-1, because Random.Next
        // excludes its upper bound. For example, retry 1 always waits 1 second, and retry 2 waits
        // 2 or 3 seconds.
        Thread.Sleep(new System.Random().Next(retry, retry * 2) * 1000);
    }
    #endregion
}
