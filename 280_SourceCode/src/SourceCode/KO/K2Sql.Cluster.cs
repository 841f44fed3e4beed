/*
 * Runs the cluster and server-configuration stored procedures of the K2Sql partial class, each
 * inside the same retry loop. Every attempt first disposes whatever an earlier attempt left open,
 * then opens a new connection, runs one [Server] procedure and leaves the loop on success. A
 * SqlException is logged, transactional calls roll back, and WaitRandom(retry) runs before the
 * next attempt; once MAXRETRY is reached the message goes to ThrowLogMessage and the loop ends.
 * Results come back as return values or, for LoadServerSettings, as K2Server static fields.
 * Several methods send K2Server.m_ServerID, which LoadServerSettings fills from the kServer row.
 * LogProcInstCreate only appends a record to an ArchiveX and does not touch the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Specialized;

using System.Diagnostics;
using System.IdentityModel.Selectors;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using SourceCode.Logging;
using SourceCode.Workflow;
using SourceCode.Workflow.Runtime;

using SourceCode.KO;
    internal partial class K2Sql : K2SqlShared
    {
        /// <summary>
        /// Writes one IPC audit row through kIPCAuditCreate without a transaction, stamping it with
        /// this server's m_ServerID and the calling thread's name; nothing is returned, so a final
        /// failure reaches the caller only through ThrowLogMessage.
        /// </summary>
        internal static void CreateIPCAudit(int ipcId, int srcProcInstId, int srcEventInstId, DateTime date, string location, string description)
        {
            // retry counts attempts from 1, so with MAXRETRY 3 attempts 1 and 2 wait through
            // WaitRandom after failing and attempt 3 goes to ThrowLogMessage.
            int retry = 0;
            SqlException sde = null;
            const int MAXRETRY = 3;
            const string methodName = "K2Sql.CreateIPCAudit";

            SqlConnection conn = null;
            SqlCommand cmd = null;
            try
            {
                while (true)
                {
                    retry++;
                    try
                    {
                        // This cleanup at the top of each attempt releases what a failed earlier
                        // attempt left open; on the first pass all three are still null.
                        CloseConnection(conn);
                        if (cmd != null) { cmd.Dispose(); cmd = null; }
                        if (conn != null) { conn.Dispose(); conn = null; }
                        conn = OpenConnection();
                        cmd = CreateCommand("[Server].[kIPCAuditCreate]", conn);
                        cmd.Parameters.AddWithValue("@IPCId", ipcId);
                        cmd.Parameters.AddWithValue("@SrcProcInstId", srcProcInstId);
                        cmd.Parameters.AddWithValue("@SrcEventInstId", srcEventInstId);
                        cmd.Parameters.AddWithValue("@Date", date);
                        cmd.Parameters.AddWithValue("@Location", location);
                        cmd.Parameters.AddWithValue("@ServerId", K2Server.m_ServerID);
                        cmd.Parameters.AddWithValue("@ThreadName", Thread.CurrentThread.Name);
                        cmd.Parameters.AddWithValue("@Descr", description);

                        cmd.ExecuteNonQuery();

                        break;
                    }
                    catch (SqlException ex)
                    {
                        sde = ex;
                        // Every failure is logged, including those followed by a successful retry.
                        K2Server.GetLogger().LogExceptionMsg(methodName, (long)LogNumber.EXCEPTION, new[] { sde.Message }, sde);
                        if (retry >= MAXRETRY)
                        {
                            K2Server.GetLogger().ThrowLogMessage(methodName, (long)LogNumber.ERR_BUG, new[] { sde.Message });
                            // The break ends the loop if ThrowLogMessage returns instead of
                            // throwing, so the finally block still runs.
                            break;
                        }
                        // WaitRandom receives the attempt number, so the pause can depend on how
                        // many attempts have failed so far.
                        WaitRandom(retry);
                    }
                }
            }
            finally
            {
                // The finally block repeats the per-attempt cleanup, so the connection and command
                // are released on success, after the last retry and on any non-SQL exception.
                CloseConnection(conn);
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }

        /// <summary>
        /// Reads the cluster state for this server from kCluster inside a transaction. Column 0 of
        /// the first result set sets clustered, true when it is greater than 0, and each row of the
        /// second result set becomes an ArchiveX built from its image column, so two rows give a
        /// list of two archives. If the first result set has no row, clustered keeps the value the
        /// caller passed in.
        /// </summary>
        internal static ArrayList Cluster(ref bool clustered)
        {
            SqlDataReader dr = null;
            SqlException sde = null;
            int retry = 0;
            const int MAXRETRY = 3;
            const string methodName = "K2Sql.Cluster";

            SqlConnection conn = null;
            SqlTransaction trans = null;
            SqlCommand cmd = null;

            // isCommit tells the finally block whether to commit; any SqlException or other
            // exception sets it false.
            bool isCommit = true;

            ArrayList list = new ArrayList();

            try
            {
                while (true)
                {
                    retry++;
                    // It is reset on every attempt because a failed attempt set it false; without
                    // the reset a retry that succeeds would never be committed.
                    isCommit = true;
                    try
                    {
                        CloseConnection(conn);
                        if (dr != null) { dr.Dispose(); dr = null; }
                        if (cmd != null) { cmd.Dispose(); cmd = null; }
                        if (trans != null) { trans.Dispose(); trans = null; }
                        if (conn != null) { conn.Dispose(); conn = null; }

                        conn = OpenConnection();
                        trans = BeginTransaction(conn);
                        cmd = CreateCommand("[Server].[kCluster]", conn, trans);
                        // Cleared on every attempt so archives read before a failure are not
                        // returned twice.
                        list.Clear();
                        cmd.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                        // SequentialAccess requires columns to be read in order, which holds
                        // because only column 0 is read in each result set.
                        dr = cmd.ExecuteReader(CommandBehavior.SequentialAccess);

                        if (dr.Read())
                        {
                            clustered = dr.GetInt32(0) > 0 ? true : false;
                        }

                        // NextResult moves to the second result set; if there is none, the list
                        // stays empty.
                        if (dr.NextResult())
                            while (dr.Read())
                            {
                                list.Add(new ArchiveX(GetImage(dr, 0)));
                            }


                        break;
                    }
                    catch (SqlException ex)
                    {
                        sde = ex;
                        // The reader is closed before the rollback because the connection cannot
                        // run other commands while a reader is still open on it.
                        if (dr != null) { dr.Close(); }
                        isCommit = false;
                        RollbackTransaction(trans);
                        K2Server.GetLogger().LogExceptionMsg(methodName, (long)LogNumber.EXCEPTION, new[] { sde.Message }, sde);
                        if (retry >= MAXRETRY)
                        {
                            K2Server.GetLogger().ThrowLogMessage(methodName, (long)LogNumber.ERR_BUG, new[] { sde.Message });
                            break;
                        }
                        WaitRandom(retry);
                    }
                }

            }
            catch
            {
                // Any exception other than SqlException skips the commit and is rethrown unchanged
                // after the finally block has run.
                isCommit = false;
                throw;
            }
            finally
            {
                // The reader is closed before CommitTransaction for the same reason as in the
                // catch block. After a successful attempt the commit completes the transaction;
                // after the last retry isCommit is already false.
                if (dr != null) { dr.Close(); }
                if (isCommit)
                    CommitTransaction(trans);
                CloseConnection(conn);
                if (dr != null) { dr.Dispose(); dr = null; }
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (trans != null) { trans.Dispose(); trans = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
            // The list is empty when the second result set had no rows, or when every attempt
            // failed and ThrowLogMessage returned.
            return list;
        }

        internal static void ClusterBroadcast(int sid, byte[] bytes)
        {
            int retry = 0;
            SqlException sde = null;
            const int MAXRETRY = 3;
            const string methodName = "K2Sql.ClusterBroadcast";

            SqlConnection conn = null;
            SqlTransaction trans = null;
            SqlCommand cmd = null;
            bool isCommit = true;

            try
            {
                while (true)
                {
                    retry++;
                    isCommit = true;
                    try
                    {
                        CloseConnection(conn);
                        if (cmd != null) { cmd.Dispose(); cmd = null; }
                        if (trans != null) { trans.Dispose(); trans = null; }
                        if (conn != null) { conn.Dispose(); conn = null; }

                        conn = OpenConnection();
                        trans = BeginTransaction(conn);
                        cmd = CreateCommand("[Server].[kClusterBroadcast]", conn, trans);
                        cmd.Parameters.AddWithValue("@ServerID", sid);
                        // AddWithValue receives SqlDbType.Image as its value argument, and the
                        // assignment on the same line replaces that value with bytes, so the
                        // parameter carries the byte array.
                        cmd.Parameters.AddWithValue("@Message", SqlDbType.Image).Value = bytes;

                        cmd.ExecuteNonQuery();

                        break;
                    }
                    catch (SqlException ex)
                    {
                        sde = ex;
                        // Setting isCommit false keeps the finally block from committing a
                        // transaction that has just been rolled back.
                        isCommit = false;
                        RollbackTransaction(trans);
                        K2Server.GetLogger().LogExceptionMsg(methodName, (long)LogNumber.EXCEPTION, new[] { sde.Message }, sde);
                        if (retry >= MAXRETRY)
                        {
                            K2Server.GetLogger().ThrowLogMessage(methodName, (long)LogNumber.ERR_BUG, new[] { sde.Message });
                            break;
                        }
                        WaitRandom(retry);
                    }
                }
            }
            finally
            {
                // Commit runs only when the last attempt succeeded; after the last retry isCommit
                // is still false from the catch block.
                if (isCommit)
                    CommitTransaction(trans);
                CloseConnection(conn);
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (trans != null) { trans.Dispose(); trans = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }

        /// <summary>
        /// Asks the database to take over work from cluster server sid once it has been down for
        /// serverDownTimeout. Each process instance ID returned is queued for EvlaRix.RunProcess
        /// on this server's worker pool.
        /// </summary>
        internal static void ClusterDown(int sid, int serverDownTimeout)
        {
            SqlDataReader dr = null;
            int retry = 0;
            SqlException sde = null;
            const int MAXRETRY = 3;
            const string methodName = "K2Sql.ClusterDown";

            SqlConnection conn = null;
            SqlCommand cmd = null;

            try
            {
                while (true)
                {
                    retry++;
                    try
                    {
                        CloseConnection(conn);
                        if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                        if (cmd != null) { cmd.Dispose(); cmd = null; }
                        if (conn != null) { conn.Dispose(); conn = null; }

                        conn = OpenConnection();
                        cmd = CreateCommand("[Server].[kClusterDown]", conn);
                        // Two server IDs are passed: this server as @ServerID and the server that
                        // is down as @ClusterServerID, along with the timeout the caller supplies.
                        cmd.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                        cmd.Parameters.AddWithValue("@ClusterServerID", sid);
                        cmd.Parameters.AddWithValue("@ServerDownTimeout", serverDownTimeout);
                        dr = cmd.ExecuteReader();

                        // Column 0 of each row is a process instance ID, passed to the worker pool
                        // as the WaitCallback state; RunProcess runs later on pool threads, not
                        // inside this loop.
                        while (dr.Read())
                        {
                            K2Server.m_WorkerThreadPool.QueueUserWorkItem(new WaitCallback(EvlaRix.RunProcess),
                                                                          dr.GetInt32(0));
                        }
                        // Both checks run once with the current local time, after all rows are
                        // queued and only when the attempt reaches this point; a SqlException from
                        // either one is handled like any other failure in this attempt.
                        K2DestQueue.Check(DateTime.Now);
                        K2Async.Check(DateTime.Now);
                        break;
                    }
                    catch (SqlException ex)
                    {
                        // Instances queued before a failure stay queued while the next attempt
                        // runs the procedure again.
                        sde = ex;
                        K2Server.GetLogger().LogExceptionMsg(methodName, (long)LogNumber.EXCEPTION, new[] { sde.Message }, sde);
                        if (retry >= MAXRETRY)
                        {
                            K2Server.GetLogger().ThrowLogMessage(methodName, (long)LogNumber.ERR_BUG, new[] { sde.Message });
                            break;
                        }
                        WaitRandom(retry);
                    }
                }
            }
            finally
            {
                CloseConnection(conn);
                if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }

        /// <summary>
        /// Returns column 0 of the first row kClusterRunning gives for server sid, or 0 when no row
        /// comes back or when every attempt fails and ThrowLogMessage returns.
        /// </summary>
        internal static int CheckClusterRunning(int sid)
        {
            int ret = 0;
            SqlDataReader dr = null;
            int retry = 0;
            SqlException sde = null;
            const int MAXRETRY = 3;
            const string methodName = "K2Sql.CheckClusterRunning";

            SqlConnection conn = null;
            SqlCommand cmd = null;

            try
            {
                while (true)
                {
                    retry++;
                    try
                    {
                        CloseConnection(conn);
                        if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                        if (cmd != null) { cmd.Dispose(); cmd = null; }
                        if (conn != null) { conn.Dispose(); conn = null; }

                        conn = OpenConnection();
                        cmd = CreateCommand("[Server].[kClusterRunning]", conn);
                        cmd.Parameters.AddWithValue("@ServerID", sid);
                        dr = cmd.ExecuteReader();

                        if (dr.Read())
                        {
                            ret = dr.GetInt32(0);
                        }
                        break;
                    }
                    catch (SqlException ex)
                    {
                        sde = ex;
                        K2Server.GetLogger().LogExceptionMsg(methodName, (long)LogNumber.EXCEPTION, new[] { sde.Message }, sde);
                        if (retry >= MAXRETRY)
                        {
                            K2Server.GetLogger().ThrowLogMessage(methodName, (long)LogNumber.ERR_BUG, new[] { sde.Message });
                            break;
                        }
                        WaitRandom(retry);
                    }
                }
            }
            finally
            {
                CloseConnection(conn);
                if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
            return ret;
        }

        internal static void CreateClusterAsync(int sid, byte[] bytes, int asyncid)
        {
            int retry = 0;
            SqlException sde = null;
            const int MAXRETRY = 3;
            const string methodName = "K2Sql.CreateClusterAsync";

            SqlConnection conn = null;
            SqlTransaction trans = null;
            SqlCommand cmd = null;
            bool isCommit = true;

            try
            {
                while (true)
                {
                    retry++;
                    isCommit = true;
                    try
                    {
                        CloseConnection(conn);
                        if (cmd != null) { cmd.Dispose(); cmd = null; }
                        if (trans != null) { trans.Dispose(); trans = null; }
                        if (conn != null) { conn.Dispose(); conn = null; }

                        conn = OpenConnection();
                        trans = BeginTransaction(conn);
                        cmd = CreateCommand("[Server].[kClusterAsyncCreate]", conn, trans);
                        cmd.Parameters.AddWithValue("@ServerID", sid);
                        cmd.Parameters.AddWithValue("@AsyncID", asyncid);
                        cmd.Parameters.AddWithValue("@Message", SqlDbType.Image).Value = bytes;

                        cmd.ExecuteNonQuery();

                        break;
                    }
                    catch (SqlException ex)
                    {
                        sde = ex;
                        isCommit = false;
                        RollbackTransaction(trans);
                        K2Server.GetLogger().LogExceptionMsg(methodName, (long)LogNumber.EXCEPTION, new[] { sde.Message }, sde);
                        if (retry >= MAXRETRY)
                        {
                            K2Server.GetLogger().ThrowLogMessage(methodName, (long)LogNumber.ERR_BUG, new[] { sde.Message });
                            break;
                        }
                        WaitRandom(retry);
                    }
                }

            }
            finally
            {
                // Commit happens only after a successful attempt; a rolled-back attempt leaves
                // isCommit false.
                if (isCommit)
                    CommitTransaction(trans);
                CloseConnection(conn);
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (trans != null) { trans.Dispose(); trans = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }

        }

        /// <summary>
        /// Uses the same transactional retry pattern as ClusterBroadcast, calling
        /// kClusterMessageCreate to store bytes for server sid.
        /// </summary>
        internal static void CreateClusterMessage(int sid, byte[] bytes)
        {
            int retry = 0;
            SqlException sde = null;
            const int MAXRETRY = 3;
            const string methodName = "K2Sql.CreateClusterMessage";

            SqlConnection conn = null;
            SqlTransaction trans = null;
            SqlCommand cmd = null;
            bool isCommit = true;

            try
            {
                while (true)
                {
                    retry++;
                    isCommit = true;
                    try
                    {
                        CloseConnection(conn);
                        if (cmd != null) { cmd.Dispose(); cmd = null; }
                        if (trans != null) { trans.Dispose(); trans = null; }
                        if (conn != null) { conn.Dispose(); conn = null; }

                        conn = OpenConnection();
                        trans = BeginTransaction(conn);
                        cmd = CreateCommand("[Server].[kClusterMessageCreate]", conn, trans);
                        cmd.Parameters.AddWithValue("@ServerID", sid);
                        cmd.Parameters.AddWithValue("@Message", SqlDbType.Image).Value = bytes;

                        cmd.ExecuteNonQuery();

                        break;
                    }
                    catch (SqlException ex)
                    {
                        sde = ex;
                        isCommit = false;
                        RollbackTransaction(trans);
                        K2Server.GetLogger().LogExceptionMsg(methodName, (long)LogNumber.EXCEPTION, new[] { sde.Message }, sde);
                        if (retry >= MAXRETRY)
                        {
                            K2Server.GetLogger().ThrowLogMessage(methodName, (long)LogNumber.ERR_BUG, new[] { sde.Message });
                            break;
                        }
                        WaitRandom(retry);
                    }
                }
            }
            finally
            {
                if (isCommit)
                    CommitTransaction(trans);
                CloseConnection(conn);
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (trans != null) { trans.Dispose(); trans = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }

        /// <summary>
        /// Builds a Hashtable from the rows kClusterServers returns for this server, keyed by the
        /// boxed int server ID; each value is a K2ClusterServer holding name, port and connection
        /// string.
        /// </summary>
        internal static Hashtable GetClusterServers()
        {
            SqlDataReader dr = null;
            K2ClusterServer ks = null;

            int retry = 0;
            SqlException sde = null;
            const int MAXRETRY = 3;
            const string methodName = "K2Sql.GetClusterServers";
            Hashtable hash = new Hashtable();
            SqlConnection conn = null;
            SqlCommand cmd = null;

            try
            {
                while (true)
                {
                    retry++;
                    try
                    {
                        CloseConnection(conn);
                        if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                        if (cmd != null) { cmd.Dispose(); cmd = null; }
                        if (conn != null) { conn.Dispose(); conn = null; }


                        conn = OpenConnection();
                        cmd = CreateCommand("[Server].[kClusterServers]", conn);
                        cmd.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                        dr = cmd.ExecuteReader();

                        // Cleared on every attempt so rows read before a failure are not added
                        // again, which would make Hashtable.Add throw.
                        hash.Clear();
                        while (dr.Read())
                        {
                            ks = new K2ClusterServer();
                            ks.m_ID = dr.GetInt32(0);
                            // GetString throws on a NULL column, so every row needs a non-null
                            // name and connection string.
                            ks.m_Name = dr.GetString(1);
                            ks.m_Port = dr.GetInt32(2);
                            ks.m_ConStr = dr.GetString(3);

                            // Add throws ArgumentException if the same ID appears twice; that is
                            // not a SqlException, so it leaves the retry loop and reaches the
                            // caller.
                            hash.Add(ks.m_ID, ks);
                        }
                        break;
                    }
                    catch (SqlException ex)
                    {
                        sde = ex;
                        K2Server.GetLogger().LogExceptionMsg(methodName, (long)LogNumber.EXCEPTION, new[] { sde.Message }, sde);
                        if (retry >= MAXRETRY)
                        {
                            K2Server.GetLogger().ThrowLogMessage(methodName, (long)LogNumber.ERR_BUG, new[] { sde.Message });
                            break;
                        }
                        WaitRandom(retry);
                    }
                }
            }
            finally
            {
                CloseConnection(conn);
                if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
            return hash;
        }

        /// <summary>
        /// Loads this server's identity and settings by name from kServer into K2Server static
        /// fields. Returns false when the first result set has no row, leaving those fields
        /// untouched; otherwise it returns true, even when every attempt failed and ThrowLogMessage
        /// returned.
        /// </summary>
        internal static bool LoadServerSettings(string name)
        {
            SqlDataReader dr = null;
            StringDictionary hash = null;

            int retry = 0;
            SqlException sde = null;
            const int MAXRETRY = 3;
            const string methodName = "K2Sql.LoadServerSettings";

            SqlConnection conn = null;
            SqlCommand cmd = null;

            try
            {
                while (true)
                {
                    retry++;
                    try
                    {
                        CloseConnection(conn);
                        if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                        if (cmd != null) { cmd.Dispose(); cmd = null; }
                        if (conn != null) { conn.Dispose(); conn = null; }

                        conn = OpenConnection();
                        cmd = CreateCommand("[Server].[kServer]", conn);
                        cmd.Parameters.AddWithValue("@Name", name);
                        dr = cmd.ExecuteReader();

                        // A return inside the try still runs the finally block, so the reader and
                        // connection are released on this path too.
                        if (!dr.Read())
                            return false;

                        K2Server.m_ServerID = dr.GetInt32(0);
                        K2Server.m_Port = dr.GetInt32(1);
                        // Column 2 of the first row is not read.
                        K2Server.m_ProcessorConfig = dr.GetInt32(3);

                        // The second result set is a list of name/value pairs; if it is missing,
                        // hash stays empty and every lookup below falls back as described.
                        dr.NextResult();

                        hash = new StringDictionary();
                        while (dr.Read())
                        {
                            // Names are upper-cased before they are added, and StringDictionary
                            // also compares keys without regard to case, so mixed-case lookups
                            // such as "EnableIPCAudit" still match. A duplicate name makes Add
                            // throw ArgumentException, which escapes the retry loop.
                            hash.Add(dr.GetString(0).ToUpper(), dr.GetString(1));
                        }
                        // A missing key returns null, and string.Compare(null, "True", true) is
                        // non-zero, so an absent boolean setting reads as false; "true" or "TRUE"
                        // read as true.
                        K2Server.m_Anonymous = (string.Compare(hash["ANONYMOUS"], "True", true) == 0) ? true : false;
                        // Convert.ToInt32(null) returns 0, so a missing retry count or interval
                        // becomes 0; non-numeric text throws FormatException, which the retry
                        // handling does not catch.
                        K2Server.m_IPCRetryCount = Convert.ToInt32(hash["IPCRETRYCOUNT"]);
                        K2Server.m_IPCRetryInterval = Convert.ToInt32(hash["IPCRETRYINTERVAL"]);
                        K2Server.m_UMAssembly = hash["UMASSEMBLY"];
                        K2Server.m_UMData = hash["UMDATA"];
                        K2Server.m_UMName = hash["UMNAME"];
                        // The native user manager flag is true when UMNAME equals "k2" or "aad",
                        // ignoring case; the second compare runs only if the first did not match.
                        K2Server.m_NativeUserManager = (string.Compare(K2Server.m_UMName, "k2", true) == 0) ? true : false;
                        if (K2Server.m_NativeUserManager == false)
                            K2Server.m_NativeUserManager = (string.Compare(K2Server.m_UMName, "aad", true) == 0) ? true : false;
                        K2Server.m_UMType = hash["UMTYPE"];
                        K2Server.m_Version = hash["VERSION"];
                        K2Server.m_bManagedUserForWorklist = (string.Compare(hash["MANAGEDUSERS"], "True", true) == 0) ? true : false;
                        K2Server.m_bManagedGroupForWorklist = (string.Compare(hash["MANAGEDGROUPS"], "True", true) == 0) ? true : false;
                        K2Server.m_NLBName = hash["NLBNAME"];
                        K2Server.m_IPCAudit = (string.Compare(hash["EnableIPCAudit"], "True", true) == 0) ? true : false;
                        // TryParse fails on null or non-numeric text, and the default of 10
                        // process instances applies.
                        if (!Int32.TryParse(hash["ProcSet.DefaultProcInstCount"], out K2Server.m_DefaultProcInstCount))
                            K2Server.m_DefaultProcInstCount = 10;

                        // timespan serves both the process and the activity timespan; each
                        // TryParse or default overwrites it before it is used.
                        long timespan;
                        if (!Int64.TryParse(hash["ProcSet.DefaultProcInstTimespan"], out timespan))
                            timespan = 600000000L;
                        K2Server.m_DefaultProcInstTimespan = TimeSpan.FromTicks(timespan);

                        // The activity defaults are 1000 instances and 36000000000 ticks, which is
                        // 3600 seconds, or one hour.
                        if (!Int32.TryParse(hash["ProcSet.DefaultActInstCount"], out K2Server.m_DefaultActInstCount))
                            K2Server.m_DefaultActInstCount = 1000;
                        if (!Int64.TryParse(hash["ProcSet.DefaultActInstTimespan"], out timespan))
                            timespan = 36000000000L;
                        K2Server.m_DefaultActInstTimespan = TimeSpan.FromTicks(timespan);


                        break;
                    }
                    catch (SqlException ex)
                    {
                        sde = ex;
                        K2Server.GetLogger().LogExceptionMsg(methodName, (long)LogNumber.EXCEPTION, new[] { sde.Message }, sde);
                        if (retry >= MAXRETRY)
                        {
                            K2Server.GetLogger().ThrowLogMessage(methodName, (long)LogNumber.ERR_BUG, new[] { sde.Message });
                            break;
                        }
                        WaitRandom(retry);
                    }
                }
            }
            finally
            {
                CloseConnection(conn);
                if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
            return true;
        }

        /// <summary>
        /// Writes the port, licence key and processor configuration for this server through
        /// kServerSave.
        /// </summary>
        internal static void SaveServerInfo(int port, string lk, int cpucfg)
        {
            int retry = 0;
            SqlException sde = null;
            // MAXRETRY 1 allows a single attempt: the first SqlException is logged and passed
            // straight to ThrowLogMessage, and WaitRandom is never reached.
            const int MAXRETRY = 1;
            const string methodName = "K2Sql.SaveServerInfo";

            SqlConnection conn = null;
            SqlCommand cmd = null;

            try
            {
                while (true)
                {
                    retry++;
                    try
                    {
                        CloseConnection(conn);
                        if (cmd != null) { cmd.Dispose(); cmd = null; }
                        if (conn != null) { conn.Dispose(); conn = null; }

                        conn = OpenConnection();
                        cmd = CreateCommand("[Server].[kServerSave]", conn);
                        cmd.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                        cmd.Parameters.AddWithValue("@Port", port);
                        cmd.Parameters.AddWithValue("@LicenseKey", lk);
                        cmd.Parameters.AddWithValue("@Processor", cpucfg);

                        cmd.ExecuteNonQuery();

                        break;
                    }
                    catch (SqlException ex)
                    {
                        sde = ex;
                        K2Server.GetLogger().LogExceptionMsg(methodName, (long)LogNumber.EXCEPTION, new[] { sde.Message }, sde);
                        if (retry >= MAXRETRY)
                        {
                            K2Server.GetLogger().ThrowLogMessage(methodName, (long)LogNumber.ERR_BUG, new[] { sde.Message });
                            break;
                        }
                        WaitRandom(retry);
                    }
                }
            }
            finally
            {
                CloseConnection(conn);
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }

        /// <summary>
        /// Appends a process-instance creation record to ar as a fixed sequence: a LogType tag
        /// byte, then the process ID, status, start date, originator, priority, expected duration,
        /// folio, delegation flag, delegate and process set ID. Whatever reads this record must
        /// read the fields in this order.
        /// </summary>
        internal static void LogProcInstCreate(ProcessInstance pi, ArchiveX ar)
        {
            ar.AddByte((byte)LogType.ProcInstCreate);
            ar.AddInt32(pi.m_Process.m_ID);
            ar.AddByte((byte)pi.m_Status);
            ar.AddDateTime(pi.m_StartDate);
            ar.AddString(pi.m_Originator.FQN);
            ar.AddInt32(pi.m_Priority);
            ar.AddInt32(pi.m_ExpectedDuration);
            ar.AddString(pi.m_Folio);
            ar.AddBool(pi.m_Delegated);
            // An empty string is written when the instance is not delegated, so the record always
            // has the same fields, and m_DelegateUser is read only for delegated instances.
            string u = pi.m_Delegated ? pi.m_DelegateUser.FQN : string.Empty;
            ar.AddString(u);
            ar.AddInt32(pi.Process.m_ProcSetID);
        }
    }
