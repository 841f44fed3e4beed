/*
 * Static data-access helpers on K2Sql that run stored procedures for process instances. The
 * standalone methods open a fresh connection for each attempt and catch only SqlException,
 * retrying up to an attempt limit with WaitRandom between attempts, logging every failure and
 * passing the last one to ThrowLogMessage. ErrorProcInst instead retries on any exception and
 * calls CheckErrorProcInst to learn whether a failed write was stored anyway. ErrorProcInst and
 * RemoveProcInst first build an ArchiveX record and send its bytes as @LogData. SaveAsync,
 * SaveFields and SaveFieldsOnDemand run on a connection and transaction supplied by the caller and
 * do not retry.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using SourceCode.Workflow.Runtime;
using System.Runtime.InteropServices;

using SourceCode.KO;

internal partial class K2Sql : K2SqlShared
{
    // <summary>
    //  [Server].[kProcInstErrorCheck]
    // </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CheckErrorProcInst(SourceCode.KO.ProcessInstance pi)
    {

        // Asks [Server].[kProcInstErrorCheck] whether an error row exists for the instance and its
        // current error-log context; any scalar above zero gives true. ErrorProcInst calls this
        // after a failed write to decide whether the write landed.
        string source = "K2Sql.CheckErrorProcInst";
        int count = 0;
        SqlConnection cn = null;
        SqlCommand cm = null;
        // sleep holds the attempt limit, not a delay. With 3, attempts 1 and 2 call WaitRandom(1)
        // and WaitRandom(2) after a SqlException, and the third failure goes to ThrowLogMessage.
        int sleep = 3;

        while (true)
        {
            count++;
            try
            {
                // Releases anything left from an earlier attempt, so each attempt starts on a
                // newly opened connection.
                K2SqlShared.CloseConnection(cn);
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }

                cn = K2SqlShared.OpenConnection();
                cm = K2SqlShared.CreateCommand("[Server].[kProcInstErrorCheck]", cn);
                cm.Parameters.AddWithValue("@ProcInstID", pi.m_ID);
                cm.Parameters.AddWithValue("@Context", pi._ErrorLog.m_Context);
                // Returning from inside try still runs finally, so the command and connection are
                // released before the caller gets the result.
                return (K2SqlShared.ExecuteScalar(cm) > 0);
            }
            catch (SqlException e)
            {
                // Only SqlException is retried; any other exception leaves the loop at once, after
                // finally has run. Every failed attempt is logged, not only the last.
                K2Server.GetLogger().LogExceptionMsg(source, 1, new String[] { e.Message.ToString() }, e);
                if (count >= sleep)
                {
                    K2Server.GetLogger().ThrowLogMessage(source, 24129, new String[] { e.Message.ToString() });
                    // If ThrowLogMessage returns instead of throwing, the loop ends and the method
                    // falls through to false.
                    break;
                }
                else
                    K2SqlShared.WaitRandom(count);
            }
            finally
            {
                K2SqlShared.CloseConnection(cn);
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }
            }
        }
        return (false);
    }

    // <summary>
    //  [Server].[kCheck2003Definitions]
    // </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Check2003Definitions()
    {

        // Uses the same retry pattern as CheckErrorProcInst, but the procedure takes no
        // parameters. The result is true only when the scalar is exactly 1, so 0, 2 or any other
        // value gives false.
        string source = "K2Sql.Check2003Definitions";
        int count = 0;
        SqlConnection cn = null;
        SqlCommand cm = null;
        int sleep = 3;

        while (true)
        {
            count++;
            try
            {
                K2SqlShared.CloseConnection(cn);
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }

                cn = K2SqlShared.OpenConnection();
                cm = K2SqlShared.CreateCommand("[Server].[kCheck2003Definitions]", cn);
                return (K2SqlShared.ExecuteScalar(cm) == 1);
            }
            catch (SqlException e)
            {
                K2Server.GetLogger().LogExceptionMsg(source, 1, new String[] { e.Message.ToString() }, e);
                if (count >= sleep)
                {
                    K2Server.GetLogger().ThrowLogMessage(source, 24129, new String[] { e.Message.ToString() });
                    break;
                }
                else
                    K2SqlShared.WaitRandom(count);
            }
            finally
            {
                K2SqlShared.CloseConnection(cn);
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }
            }
        }
        return (false);
    }

    // <summary>
    //  [Server].[kProcInstCreateCheck]
    // </summary>
    internal static int CheckProcInstCreate(SourceCode.KO.ProcessInstance pi)
    {

        // Finds the instance by its Guid and returns the scalar of [Server].[kProcInstCreateCheck]
        // unchanged, leaving its meaning to the caller. The 0 after the loop is reached only when
        // the attempts run out and ThrowLogMessage returns.
        string source = "K2Sql.CheckProcInstCreate";
        int count = 0;
        SqlConnection cn = null;
        SqlCommand cm = null;
        int sleep = 3;

        while (true)
        {
            count++;
            try
            {
                K2SqlShared.CloseConnection(cn);
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }

                cn = K2SqlShared.OpenConnection();
                cm = K2SqlShared.CreateCommand("[Server].[kProcInstCreateCheck]", cn);
                cm.Parameters.AddWithValue("@Guid", pi.m_Guid);
                return (K2SqlShared.ExecuteScalar(cm));
            }
            catch (SqlException e)
            {
                K2Server.GetLogger().LogExceptionMsg(source, 1, new String[] { e.Message.ToString() }, e);
                if (count >= sleep)
                {
                    K2Server.GetLogger().ThrowLogMessage(source, 24129, new String[] { e.Message.ToString() });
                    break;
                }
                else
                    K2SqlShared.WaitRandom(count);
            }
            finally
            {
                K2SqlShared.CloseConnection(cn);
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }
            }
        }
        return (0);
    }

    // <summary>
    //  [Server].[kProcInstVersion]
    // </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CheckProcInstVersion(SourceCode.KO.ProcessInstance pi)
    {

        // True only when the version the database holds for the instance equals the in-memory
        // pi._Version. For example, a stored 4 against an in-memory 3 gives false.
        string source = "K2Sql.CheckProcInstVersion";
        int count = 0;
        SqlConnection cn = null;
        SqlCommand cm = null;
        int sleep = 3;

        while (true)
        {
            count++;
            try
            {
                K2SqlShared.CloseConnection(cn);
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }

                cn = K2SqlShared.OpenConnection();
                cm = K2SqlShared.CreateCommand("[Server].[kProcInstVersion]", cn);
                cm.Parameters.AddWithValue("@ProcInstID", pi.m_ID);
                return (K2SqlShared.ExecuteScalar(cm) == pi._Version);
            }
            catch (SqlException e)
            {
                K2Server.GetLogger().LogExceptionMsg(source, 1, new String[] { e.Message.ToString() }, e);
                if (count >= sleep)
                {
                    K2Server.GetLogger().ThrowLogMessage(source, 24129, new String[] { e.Message.ToString() });
                    break;
                }
                else
                    K2SqlShared.WaitRandom(count);
            }
            finally
            {
                K2SqlShared.CloseConnection(cn);
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }
            }
        }
        return (false);
    }

    // <summary>
    //  [Server].[kProcInstFinishCheck]
    // </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CheckProcInstFinish(SourceCode.KO.ProcessInstance pi)
    {

        // Inverts the scalar: a result of 0 gives true, and any other value, such as 1, gives
        // false.
        string source = "K2Sql.CheckProcInstFinish";
        int count = 0;
        SqlConnection cn = null;
        SqlCommand cm = null;
        int sleep = 3;

        while (true)
        {
            count++;
            try
            {
                K2SqlShared.CloseConnection(cn);
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }

                cn = K2SqlShared.OpenConnection();
                cm = K2SqlShared.CreateCommand("[Server].[kProcInstFinishCheck]", cn);
                cm.Parameters.AddWithValue("@ProcInstID", pi.m_ID);
                return (K2SqlShared.ExecuteScalar(cm) == 0);
            }
            catch (SqlException e)
            {
                K2Server.GetLogger().LogExceptionMsg(source, 1, new String[] { e.Message.ToString() }, e);
                if (count >= sleep)
                {
                    K2Server.GetLogger().ThrowLogMessage(source, 24129, new String[] { e.Message.ToString() });
                    break;
                }
                else
                    K2SqlShared.WaitRandom(count);
            }
            finally
            {
                K2SqlShared.CloseConnection(cn);
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }
            }
        }
        return (false);
    }

    // <summary>
    //  [Server].[kErrorLogCreate]
    //  CheckErrorProcInst
    // </summary>
    internal static void ErrorProcInst(SourceCode.KO.ProcessInstance pi)
    {

        // Writes the instance's pending error log and an archive record of the Error status in one
        // transaction, retrying on any exception. Unlike the check methods, count grows only on
        // failure, so it counts failed attempts. Before each retry, CheckErrorProcInst is asked
        // whether the row was stored anyway.
        string source = "K2Sql.ErrorProcInst";
        int count = 0;
        SqlConnection cn = null;
        SqlCommand cm = null;
        SqlTransaction st = null;
        Exception ex = null;
        SourceCode.Workflow.Runtime.ArchiveX log = null;

        try
        {
            // The archive record is built once before the loop, so every attempt sends LogData
            // taken from the same object.
            log = new SourceCode.Workflow.Runtime.ArchiveX();
            LogProcInstStatusSave(pi.m_ID, ProcInstStatus.Error, log);
            log.Update();
            log.Reset();

            while (true)
            {
                // These are reset on each attempt, so catch and finally see only the objects this
                // attempt opened. st stays null until BeginTransaction returns, and the rollback
                // below depends on that.
                cn = null;
                cm = null;
                st = null;
                try
                {
                    // With no error log, or one not yet initialized, nothing is written and the
                    // loop ends on the first pass.
                    if (pi._ErrorLog != null && pi._ErrorLog.m_Initialized)
                    {
                        cn = K2SqlShared.OpenConnection();
                        st = K2SqlShared.BeginTransaction(cn);
                        cm = K2SqlShared.CreateCommand("[Server].[kErrorLogCreate]", cn, st);
                        cm.Parameters.AddWithValue("@ProcInstID", pi.m_ID);
                        cm.Parameters.AddWithValue("@Status", pi.m_Status);
                        cm.Parameters.AddWithValue("@ProcID", pi.m_Process.m_ID);
                        cm.Parameters.AddWithValue("@State", pi._ErrorLog.m_State);
                        cm.Parameters.AddWithValue("@Context", pi._ErrorLog.m_Context);
                        cm.Parameters.AddWithValue("@ObjectID", pi._ErrorLog.m_ObjectID);
                        // Description, item name and stack trace may be null; they are sent as
                        // empty strings.
                        cm.Parameters.AddWithValue("@Descr", pi._ErrorLog.m_Description ?? string.Empty);
                        cm.Parameters.AddWithValue("@Date", pi._ErrorLog.m_Date);
                        cm.Parameters.AddWithValue("@Code", pi._ErrorLog.m_Code);
                        cm.Parameters.AddWithValue("@ItemName", pi._ErrorLog.m_ItemName ?? string.Empty);
                        cm.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                        // The archive bytes go to the procedure inside the same transaction as the
                        // error row.
                        cm.Parameters.AddWithValue("@LogData", SqlDbType.Image).Value = log.GetBytes();
                        cm.Parameters.AddWithValue("@StackTrace", pi._ErrorLog.m_StackTrace ?? string.Empty);
                        K2SqlShared.ExecuteScalar(cm);
                        // The in-memory error log is reset only after the commit. If the commit
                        // fails, the error log still holds the context that CheckErrorProcInst
                        // reads and that the retry writes.
                        K2SqlShared.CommitTransaction(st);
                        pi._ErrorLog.Reset();
                    }
                    break;
                }
                catch (Exception e)
                {
                    // Any exception, not only SqlException, enters this path, including one thrown
                    // by the commit.
                    ex = e;
                    K2SqlShared.TestConnection();
                    // The rollback runs only if BeginTransaction got as far as returning a
                    // transaction.
                    if (st != null)
                        st.Rollback();

                    // If the check finds an error row for the current context, the earlier write
                    // counts as done: the in-memory log is reset and no retry follows. The check
                    // runs its own loop of up to 3 attempts.
                    if (CheckErrorProcInst(pi))
                    {
                        pi._ErrorLog.Reset();
                        break;
                    }
                    else
                    {
                        count++;
                        // Worked trace: failures 1 and 2 wait through WaitRandom(1) and
                        // WaitRandom(2). The third failure logs the last exception and goes to
                        // ThrowLogMessage.
                        if (count == 3)
                        {
                            K2Server.GetLogger().LogExceptionMsg(source, 1, new String[] { ex.Message }, ex);
                            K2Server.GetLogger().ThrowLogMessage(source, 24129, new String[] { ex.Message.ToString() });
                            break;
                        }
                        else
                            K2SqlShared.WaitRandom(count);
                    }
                }
                finally
                {
                    if (cm != null) { cm.Dispose(); cm = null; }
                    K2SqlShared.CloseConnection(cn);
                    if (cn != null) { cn.Dispose(); cn = null; }
                }
            }
        }
        finally
        {
            // The archive record is disposed whether the method ends by success, by break or by an
            // exception.
            if (log != null) log.Dispose();
        }
    }

    // <summary>
    //  [Server].[kStringTable]
    // </summary>
    internal static SourceCode.KO.StringTable GetStringTable(String name)
    {

        // Loads every key/value row that [Server].[kStringTable] returns for the given root into
        // one StringTable, using the same retry pattern as the check methods. The table is created
        // once outside the loop and is returned even when every attempt failed, in which case it
        // may be empty.
        string source = "K2Sql.GetStringTable";
        int count = 0;
        SqlConnection cn = null;
        SqlCommand cm = null;
        SqlDataReader dr = null;
        SourceCode.KO.StringTable st = new SourceCode.KO.StringTable();
        int sleep = 3;

        while (true)
        {
            count++;
            try
            {
                K2SqlShared.CloseConnection(cn);
                if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }

                cn = K2SqlShared.OpenConnection();
                cm = K2SqlShared.CreateCommand("[Server].[kStringTable]", cn);
                cm.Parameters.AddWithValue("@Root", name);
                dr = cm.ExecuteReader();

                while (dr.Read())
                {
                    String value;
                    String key;
                    // Column 0 is the key and column 1 the value. A NULL in either makes GetString
                    // throw SqlNullValueException, which is not a SqlException and so leaves the
                    // method without a retry.
                    key = dr.GetString(0);
                    value = dr.GetString(1);
                    st.Add(key, value);
                }
                // The loop ends only after the reader is exhausted; an empty result gives an empty
                // table.
                break;
            }
            catch (SqlException e)
            {
                K2Server.GetLogger().LogExceptionMsg(source, 1, new String[] { e.Message.ToString() }, e);
                if (count >= sleep)
                {
                    K2Server.GetLogger().ThrowLogMessage(source, 24129, new String[] { e.Message.ToString() });
                    break;
                }
                else
                    K2SqlShared.WaitRandom(count);
            }
            finally
            {
                K2SqlShared.CloseConnection(cn);
                if (dr != null ) { dr.Close(); dr.Dispose(); dr = null; }
                if (cm != null) { cm.Dispose(); cm = null; }
                if (cn != null) { cn.Dispose(); cn = null; }
            }
        }
        return (st);
    }

    // <summary>
    //  [Server].[kProcInstRemove]
    // </summary>
    internal static int RemoveProcInst(int pid, [MarshalAs(UnmanagedType.U1)] bool deletelog, string user)
    {

        // Deletes one instance through [Server].[kProcInstRemove] and sends an archive record of
        // the delete, plus an audit entry, as LogData.
        int retval = 0;
        int count = 0;
        // An attempt limit of 1 means no retry: the first SqlException is logged and goes straight
        // to ThrowLogMessage, without a WaitRandom.
        int sleep = 1;
        SqlConnection cn = null;
        SqlCommand cm = null;
        SourceCode.Workflow.Runtime.ArchiveX log = null;
        SqlException e = null;

        try
        {
            log = new SourceCode.Workflow.Runtime.ArchiveX();
            // The audit entry uses the given user, the local time and the resource text under
            // "ProcDeleted". deletelog is passed on to LogProcInstDelete.
            LogProcInstDelete(pid, deletelog, log);
            DateTime now = System.DateTime.Now;
            LogProcAuditCreate(pid, user, now, Global.m_RM.GetString("ProcDeleted"), log);

            log.Update();
            log.Reset();

            string source = "K2Sql.RemoveProcInst";
            cn = null;
            cm = null;
            while (true)
            {
                count++;
                try
                {

                    K2SqlShared.CloseConnection(cn);
                    if (cm != null) { cm.Dispose(); cm = null; }
                    if (cn != null) { cn.Dispose(); cn = null; }

                    cn = K2SqlShared.OpenConnection();
                    cm = K2SqlShared.CreateCommand("[Server].[kProcInstRemove]", cn);
                    cm.Parameters.AddWithValue("@ProcInstID", pid);
                    cm.Parameters.AddWithValue("@ExpireOnDelete", K2Server.m_IPCExpireOnDelete);
                    cm.Parameters.AddWithValue("@LogData", SqlDbType.Image).Value = log.GetBytes();
                    cm.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                    retval = K2SqlShared.ExecuteScalar(cm);

                    // A negative scalar is returned negated, after both finally blocks run; for
                    // example -7 gives 7. Zero or a positive value leaves the loop and is returned
                    // as it is. If the attempt fails and ThrowLogMessage returns, retval is still
                    // 0.
                    if (retval < 0)
                        return -retval;
                    else
                        break;
                }
                catch (SqlException ex)
                {
                    e = ex;
                    K2Server.GetLogger().LogExceptionMsg(source, 1, new String[] { e.Message.ToString() }, e);
                    if (count >= sleep)
                    {
                        K2Server.GetLogger().ThrowLogMessage(source, 24129, new String[] { e.Message.ToString() });
                        break;
                    }
                    else
                        K2SqlShared.WaitRandom(count);
                }
                finally
                {
                    K2SqlShared.CloseConnection(cn);
                    if (cm != null) { cm.Dispose(); cm = null; }
                    if (cn != null) { cn.Dispose(); cn = null; }
                }
            }
        }
        finally
        {
            if (log != null) log.Dispose();
        }
        return (retval);
    }

    // <summary>
    //  [Server].[kAsyncCreate]
    //  [Server].[kAsyncRemove]
    // </summary>
    internal static void SaveAsync(SqlConnection cn, SqlTransaction st, SourceCode.KO.ProcessInstance pi)
    {

        // Runs on the caller's connection and transaction and does not open, commit or retry, so
        // any exception passes to the caller, which owns the rollback. Removals run before
        // creations, and neither list is cleared here.
        SqlCommand cm;

        foreach (K2AsyncItem deleted in pi._RemoveAsyncItems)
        {
            cm = null;
            try
            {
                cm = K2SqlShared.CreateCommand("[Server].[kAsyncRemove]", cn, st);
                int id = deleted.m_ID;
                // An item with a nonzero ID is removed by that ID. An item with ID 0 is matched by
                // instance, item and type instead.
                if (id != 0)
                {
                    cm.Parameters.AddWithValue("@ID", id);
                }
                else
                {
                    cm.Parameters.AddWithValue("@ProcInstID", deleted.m_ProcInstID);
                    cm.Parameters.AddWithValue("@ItemID", deleted.m_ItemID);
                    cm.Parameters.AddWithValue("@Type", deleted.m_Type);
                }
                cm.ExecuteNonQuery();
            }
            finally
            {
                if (cm != null) { cm.Dispose(); cm = null; }
            }
        }

        foreach (K2AsyncItem ait in pi._AsyncItems)
        {
            cm = null;
            try
            {
                cm = K2SqlShared.CreateCommand("[Server].[kAsyncCreate]", cn, st);
                // New items take the instance ID from pi, not from the item.
                cm.Parameters.AddWithValue("@ProcInstID", pi.m_ID);
                cm.Parameters.AddWithValue("@ItemID", ait.m_ItemID);
                cm.Parameters.AddWithValue("@Type", ait.m_Type);
                cm.Parameters.AddWithValue("@Date", ait.m_Date);
                cm.ExecuteNonQuery();
            }
            finally
            {
                if (cm != null) { cm.Dispose(); cm = null; }
            }
        }
    }

    // <summary>
    //  [Server].[kFieldProcInstCreate]
    //  [Server].[kFieldProcInstSave]
    //  [Server].[kFieldActInstCreate]
    //  [Server].[kFieldActInstSave]
    //  [Server].[kFieldSlotCreate]
    //  [Server].[kFieldSlotSave]
    //  [Server].[kFieldActInstDestCreate]
    //  [Server].[kFieldActInstDestSave]
    // </summary>
    internal static void SaveFields(SqlConnection cn, SqlTransaction st, int type, [MarshalAs(UnmanagedType.U1)] bool create, int pid, int fid, SourceCode.KO.DataFields data, SourceCode.KO.XmlFields xml)
    {

        // Writes the DataFields and XmlFields bytes of one owner, choosing the procedure pair by
        // type and the create flag. Like SaveAsync, it uses the caller's connection and
        // transaction.
        string sql;

        // type selects the procedure pair: 1 for ProcInst, 2 for ActInst, 3 for ActInstDest and 4
        // for Slot. Any other value returns without touching the database.
        switch (type)
        {
            case 1:
                sql = create ? "[Server].[kFieldProcInstCreate]" : "[Server].[kFieldProcInstSave]";
                break;
            case 2:
                sql = create ? "[Server].[kFieldActInstCreate]" : "[Server].[kFieldActInstSave]";
                break;
            case 3:
                sql = create ? "[Server].[kFieldActInstDestCreate]" : "[Server].[kFieldActInstDestSave]";
                break;
            case 4:
                sql = create ? "[Server].[kFieldSlotCreate]" : "[Server].[kFieldSlotSave]";
                break;
            default:
                return;
        }

        bool save_data = false;
        bool save_xml = false;
        // On create, both blobs are always sent, even when a collection is empty. Otherwise a
        // collection is sent only if it has items and reports a change. For example, with create
        // false, two modified data fields and no XML fields, only @Data is added.
        if (create || ((data.Count > 0) && data.IsModified()))
            save_data = true;
        if (create || ((xml.Count > 0) && xml.IsModified()))
            save_xml = true;

        SqlCommand cm = null;
        try
        {
            cm = K2SqlShared.CreateCommand(sql, cn, st);
            cm.Parameters.AddWithValue("@ProcInstID", pid);
            cm.Parameters.AddWithValue("@ID", fid);

            // A collection that is not being saved gets no parameter at all, rather than a null
            // one.
            if (save_data)
                cm.Parameters.AddWithValue("@Data", SqlDbType.Image).Value = data.GetBytes();
            if (save_xml)
                cm.Parameters.AddWithValue("@Xml", SqlDbType.Image).Value = xml.GetBytes();

            // When neither collection needs saving, the command is built and disposed without
            // being executed.
            if (save_data || save_xml)
                cm.ExecuteNonQuery();
        }
        finally
        {
            if (cm != null) { cm.Dispose(); cm = null; }
        }
    }

    // <summary>
    // [Server].[kFieldOnDemandCreate]
    // [Server].[kFieldOnDemandSave]
    // </summary>
    internal static void SaveFieldsOnDemand(SqlConnection cn, SqlTransaction st, [MarshalAs(UnmanagedType.U1)] bool create, int pid, SourceCode.KO.DataFields data, SourceCode.KO.XmlFields xml)
    {

        // Writes each on-demand field as its own row, apart from the blobs that SaveFields sends,
        // then marks every field and both collections as saved.
        string sql;

        if (data.Count > 0)
        {
            foreach (SourceCode.KO.DataField df in data)
            {
                // A field is written when it is on demand and the owner is being created, the
                // field changed, or it was never serialized. Create is used for a new owner or a
                // never-serialized field, and Save otherwise. For example, create false with a
                // modified, already serialized field uses kFieldOnDemandSave.
                if (df.m_OnDemand && (create || df.m_Modified || !df.m_Serialized))
                {
                    sql = (create || !df.m_Serialized) ? "[Server].[kFieldOnDemandCreate]" : "[Server].[kFieldOnDemandSave]";
                    SqlCommand cm = null;
                    try
                    {
                        cm = K2SqlShared.CreateCommand(sql, cn, st);
                        cm.Parameters.AddWithValue("@ProcInstID", pid);
                        cm.Parameters.AddWithValue("@ID", df.m_ID);
                        cm.Parameters.AddWithValue("@Binary", SqlDbType.Image).Value = df.GetOnDemandBytes();
                        cm.Parameters.AddWithValue("@String", SqlDbType.NText).Value = df.GetOnDemandString();
                        cm.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (cm != null) { cm.Dispose(); cm = null; }
                    }
                }
                // SetSaved runs for every field, whether on demand or not and whether or not a
                // command ran.
                df.SetSaved();
            }
        }

        if (xml.Count > 0)
        {
            foreach (SourceCode.KO.XmlField xf in xml)
            {
                if (xf.m_OnDemand && (create || xf.m_Modified || !xf.m_Serialized))
                {
                    sql = (create || !xf.m_Serialized) ? "[Server].[kFieldOnDemandCreate]" : "[Server].[kFieldOnDemandSave]";
                    SqlCommand cm = null;
                    try
                    {
                        cm = K2SqlShared.CreateCommand(sql, cn, st);
                        cm.Parameters.AddWithValue("@ProcInstID", pid);
                        cm.Parameters.AddWithValue("@ID", xf.m_ID);
                        // XML fields carry only text, so Binary is set to null and String holds
                        // the value.
                        cm.Parameters.AddWithValue("@Binary", SqlDbType.Image).Value = null;
                        cm.Parameters.AddWithValue("@String", SqlDbType.NText).Value = xf.m_Value;
                        cm.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (cm != null) { cm.Dispose(); cm = null; }
                    }
                }
                xf.SetSaved();
            }
        }

        // Both collection flags are set even when a collection is empty or nothing was written.
        data.m_Serialized = true;
        xml.m_Serialized = true;
    }
}
