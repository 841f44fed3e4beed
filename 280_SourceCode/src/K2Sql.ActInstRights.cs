/*
 * Loads and changes workflow state in SQL Server: process-instance item state, activity-instance
 * action rights, worklist headers and worklist redirects. Each method that touches the database
 * calls one [Server] stored procedure inside the same retry loop. The loop counts attempts from 1
 * and opens a fresh connection and command on every attempt. On a SqlException it logs the error,
 * calls WaitRandom and tries again, until the method's retry limit is reached; then it calls
 * ThrowLogMessage with code 24129 and leaves the loop. Only SqlException is caught, so any other
 * exception leaves the method once the finally cleanup has run.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.Runtime;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Text;
using System.Collections.Generic;

internal partial class K2Sql : K2SqlShared
{
    /// <summary>
    /// Reads the stored state of the given item ids of one process instance through
    /// kGetProcInstItemState and builds one ProcInstStateItem per returned row.
    /// </summary>
    internal static ProcInstStateCollection LoadProcInstItemState(int procInstID, IEnumerable<int> itemIds)
    {
        int retry = 0;
        ProcInstStateCollection piSC = new ProcInstStateCollection();
        string[] parameters;
        string[] exceptionparameters;
        int LOADPROCINSTITEMSTATE_RETRY_LIMIT = 3;
        string logtag = "K2Sql.LoadProcInstItemState";
        SqlConnection conn = null;
        SqlCommand comm = null;
        SqlDataReader reader = null;
        // retry is incremented before the test, so the first attempt runs with retry = 1; the loop
        // ends only through a break. With the limit of 3, attempts 1 and 2 wait and retry after a
        // SqlException, and attempt 3 takes the give-up path.
        while (++retry > 0)
        {
            try
            {
                // Makes sure the attempt starts with no reader, command or connection left over
                // from an earlier attempt before a new connection is opened.
                CloseConnection(conn);
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }
                if (comm != null) { comm.Dispose(); comm = null; }
                if (conn != null) { conn.Dispose(); conn = null; }

                conn = OpenConnection();
                comm = CreateCommand("[Server].[kGetProcInstItemState]", conn);
                comm.Parameters.AddWithValue("@ProcInstID", procInstID);
                // The ids go to the procedure as one table-valued parameter; the SqlDbType must be
                // Structured and TypeName must match the server table type, or the call is
                // rejected.
                SqlParameter parameter = comm.Parameters.AddWithValue("@IDs", CreateProcInstItemStateIDSqlDataRecords(itemIds));
                parameter.SqlDbType = SqlDbType.Structured;
                parameter.TypeName = "[Server].[ProcInstItemIDType]";
                // SequentialAccess streams each row, so ProcInstStateItem must read the columns in
                // ascending order.
                reader = comm.ExecuteReader(CommandBehavior.SequentialAccess);
                while (reader.Read())
                {
                    ProcInstStateItem item = new ProcInstStateItem(reader);
                    piSC.Add(item);
                }
                // Success: leaves the retry loop; the finally block below still runs and releases
                // the reader, command and connection.
                break;
            }
            catch (SqlException sqlExc)
            {
                exceptionparameters = new string[1] { sqlExc.Message.ToString() };
                K2Server.GetLogger().LogExceptionMsg(logtag, 1, exceptionparameters, sqlExc);
                // Once the limit is reached, the error is reported through ThrowLogMessage and the
                // loop stops instead of waiting again.
                if (retry >= LOADPROCINSTITEMSTATE_RETRY_LIMIT)
                {
                    parameters = new string[1] { sqlExc.Message.ToString() };
                    K2Server.GetLogger().ThrowLogMessage(logtag, 24129, parameters);
                    break;
                }
                // Pauses before the next attempt and passes the current attempt count.
                WaitRandom(retry);
            }
            finally
            {
                // Runs after every attempt, whether it succeeded, failed or broke out of the loop,
                // so no reader or connection stays open between attempts or after the method
                // returns.
                CloseConnection(conn);
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }
                if (comm != null) { comm.Dispose(); comm = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }

        // Returns an empty collection if the procedure returned no rows.
        return piSC;
    }

    internal static ProcInstStateCollection LoadProcInstItemTypeState(int procInstID, IEnumerable<int> excludeItemIds, ItemStateType itemType)
    {
        int retry = 0;
        ProcInstStateCollection piSC = new ProcInstStateCollection();
        string[] parameters;
        string[] exceptionparameters;
        int LOADPROCINSTITEMSTATE_RETRY_LIMIT = 3;
        // Shares its log tag with LoadProcInstItemState, so log entries from both methods look
        // alike.
        string logtag = "K2Sql.LoadProcInstItemState";
        SqlConnection conn = null;
        SqlCommand comm = null;
        SqlDataReader reader = null;
        while (++retry > 0)
        {
            try
            {
                CloseConnection(conn);
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }
                if (comm != null) { comm.Dispose(); comm = null; }
                if (conn != null) { conn.Dispose(); conn = null; }

                conn = OpenConnection();
                comm = CreateCommand("[Server].[kGetProcInstItemStateByType]", conn);
                comm.Parameters.AddWithValue("@ProcInstID", procInstID);
                comm.Parameters.AddWithValue("@ItemType", itemType);
                // Same table type and Structured setup as in LoadProcInstItemState.
                SqlParameter parameter = comm.Parameters.AddWithValue("@IDs", CreateProcInstItemStateIDSqlDataRecords(excludeItemIds));
                parameter.SqlDbType = SqlDbType.Structured;
                parameter.TypeName = "[Server].[ProcInstItemIDType]";
                reader = comm.ExecuteReader(CommandBehavior.SequentialAccess);
                while (reader.Read())
                {
                    ProcInstStateItem item = new ProcInstStateItem(reader);
                    piSC.Add(item);
                }
                break;
            }
            catch (SqlException sqlExc)
            {
                exceptionparameters = new string[1] { sqlExc.Message.ToString() };
                K2Server.GetLogger().LogExceptionMsg(logtag, 1, exceptionparameters, sqlExc);
                if (retry >= LOADPROCINSTITEMSTATE_RETRY_LIMIT)
                {
                    parameters = new string[1] { sqlExc.Message.ToString() };
                    K2Server.GetLogger().ThrowLogMessage(logtag, 24129, parameters);
                    break;
                }
                WaitRandom(retry);
            }
            finally
            {
                CloseConnection(conn);
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }
                if (comm != null) { comm.Dispose(); comm = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }

        return piSC;
    }

    /// <summary>
    /// Deletes the action rights one destination holds on an activity instance destination, and
    /// records the removal in the log within the same transaction. Retries up to 3 times on
    /// SqlException.
    /// </summary>
    internal static void DeleteActInstRights(ActivityInstanceDestination actinstdest, Destination dest)
    {
        SqlConnection conn = null;
        SqlCommand comm = null;
        SqlTransaction trans = null;
        ArchiveX archive = null;
        // The process instance id, activity id and activity instance id sent to the procedure all
        // come from this activity instance.
        ActivityInstance ActInst = actinstdest.ActivityInstance;

        try
        {
            int retry = 0;
            const string logtag = "K2Sql.DeleteActInstRights";
            const int DELETEACTINSTRIGHTS_RETRY_LIMIT = 3;
            string[] parameters;

            // Each attempt opens its own connection and transaction, so a failed attempt leaves
            // nothing open for the next one.
            while (++retry > 0)
            {
                // Starts true and is cleared only by the SqlException handler; the finally block
                // uses it to choose between commit and rollback.
                bool bUpdateSuccess = true;
                CloseConnection(conn);
                if (comm != null) { comm.Dispose(); comm = null; }
                if (trans != null) { trans.Dispose(); trans = null; }
                if (conn != null) { conn.Dispose(); conn = null; }

                try
                {
                    conn = OpenConnection();
                    // The delete command and LogCreate both use this transaction, so they are
                    // committed together.
                    trans = BeginTransaction(conn);

                    // Delete the Action Rights by ProcInstID & ActInstDestID
                    comm = CreateCommand("[Server].[kActionDeleteInstRights]", conn, trans);
                    comm.Parameters.AddWithValue("@ProcInstID", ActInst.ProcessInstance.ID);
                    comm.Parameters.AddWithValue("@ActID", ActInst.m_Activity.m_ID);
                    comm.Parameters.AddWithValue("@ActInstID", ActInst.ID);
                    comm.Parameters.AddWithValue("@ActInstDestID", actinstdest.ID);
                    comm.Parameters.AddWithValue("@ActionerName", dest.Name);
                    comm.Parameters.AddWithValue("@ActionerType", dest.Type);

                    comm.ExecuteNonQuery();

                    // Log that the Action Rights Destination has been Removed
                    archive = new ArchiveX();
                    // Builds a new ArchiveX holding the removal entry, then LogCreate writes it
                    // using the same connection and transaction as the delete.
                    LogWorklistItemRemove(ActInst.ProcessInstance.ID, actinstdest.ID, dest, archive);
                    archive.Update();
                    LogCreate(conn, trans, ActInst.ProcessInstance.ID, archive);
                    break;
                }
                catch (SqlException sqlExc)
                {
                    // Rolls back the delete and any log write from this attempt before logging the
                    // error and deciding whether to retry.
                    bUpdateSuccess = false;
                    RollbackTransaction(trans);
                    string[] exceptionparameters = { sqlExc.Message.ToString() };
                    K2Server.GetLogger().LogExceptionMsg(logtag, 1, exceptionparameters, sqlExc);
                    if (retry >= DELETEACTINSTRIGHTS_RETRY_LIMIT)
                    {
                        parameters = new string[1] { sqlExc.Message.ToString() };
                        K2Server.GetLogger().ThrowLogMessage(logtag, 24129, parameters);
                        break;
                    }

                    WaitRandom(retry);
                }
                finally
                {
                    // Commits only when no SqlException occurred; a failed attempt was already
                    // rolled back in the catch.
                    if (bUpdateSuccess)
                    {
                        CommitTransaction(trans);
                    }

                    CloseConnection(conn);
                    if (comm != null) { comm.Dispose(); comm = null; }
                    if (trans != null) { trans.Dispose(); trans = null; }
                    if (conn != null) { conn.Dispose(); conn = null; }
                }
            }
        }
        finally
        {
            // The outer finally disposes whichever ArchiveX the last attempt created, after the
            // retry loop has finished.
            if (archive != null)
            {
                archive.Dispose();
            }
        }
    }

    /// <summary>
    /// Deletes every action right on one activity instance destination in a transaction, with no
    /// log entry. Retries up to 3 times on SqlException.
    /// </summary>
    internal static void DeleteAllActInstRights(ActivityInstanceDestination actinstdest)
    {
        SqlConnection conn = null;
        SqlCommand comm = null;
        SqlTransaction trans = null;

        int retry = 0;
        ActivityInstance ActInst = actinstdest.ActivityInstance;
        const string logtag = "K2Sql.DeleteAllActInstRights";
        const int DELETEALLACTINSTRIGHTS_RETRY_LIMIT = 3;
        string[] parameters;

        while (++retry > 0)
        {
            bool bUpdateSuccess = true;
            CloseConnection(conn);
            if (comm != null) { comm.Dispose(); comm = null; }
            if (trans != null) { trans.Dispose(); trans = null; }
            if (conn != null) { conn.Dispose(); conn = null; }

            try
            {
                conn = OpenConnection();
                trans = BeginTransaction(conn);

                // Delete the Action Rights of this Activity
                comm = CreateCommand("[Server].[kActionDeleteAllInstRights]", conn, trans);
                comm.Parameters.AddWithValue("@ProcInstID", ActInst.ProcessInstance.ID);
                comm.Parameters.AddWithValue("@ActID", ActInst.m_Activity.m_ID);
                comm.Parameters.AddWithValue("@ActInstID", ActInst.ID);
                comm.Parameters.AddWithValue("@ActInstDestID", actinstdest.ID);
                // On success the break leads to the finally block, which commits because
                // bUpdateSuccess is still true.
                comm.ExecuteNonQuery();
                break;
            }

            catch (SqlException sqlExc)
            {
                bUpdateSuccess = false;
                RollbackTransaction(trans);
                string[] exceptionparameters = { sqlExc.Message.ToString() };
                K2Server.GetLogger().LogExceptionMsg(logtag, 1, exceptionparameters, sqlExc);
                if (retry >= DELETEALLACTINSTRIGHTS_RETRY_LIMIT)
                {
                    parameters = new string[1] { sqlExc.Message.ToString() };
                    K2Server.GetLogger().ThrowLogMessage(logtag, 24129, parameters);
                    break;
                }

                WaitRandom(retry);
            }

            finally
            {
                // Commits only if this attempt raised no SqlException; otherwise the catch has
                // already rolled back.
                if (bUpdateSuccess) { CommitTransaction(trans); }
                CloseConnection(conn);
                if (comm != null) { comm.Dispose(); comm = null; }
                if (trans != null) { trans.Dispose(); trans = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }
    }

    /// <summary>
    /// Returns the actioners of one activity instance destination, each with the actions it may
    /// perform. The procedure returns one row per action: column 0 is the actioner name, column 1
    /// the type, and column 2 an allowed action.
    /// </summary>
    internal static Destinations GetActInstActioners(int ProcInstID, int ActID, int ActInstID, int ActInstDestID, string originator)
    {
        SqlConnection conn = null;
        SqlCommand comm = null;
        SqlDataReader reader = null;
        Destinations actioners = new Destinations();

        int retry = 0;
        string[] parameters;
        const string logtag = "K2Sql.GetActInstActioners";
        const int GETACTINSTACTIONERS_RETRY_LIMIT = 3;

        while (++retry > 0)
        {
            CloseConnection(conn);
            if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
            if (comm != null) { comm.Dispose(); comm = null; }
            if (conn != null) { conn.Dispose(); conn = null; }

            try
            {
                conn = OpenConnection();

                comm = CreateCommand("[Server].[kActionGetInstActioners]", conn);
                comm.Parameters.AddWithValue("@ProcInstID", ProcInstID);
                comm.Parameters.AddWithValue("@ActID", ActID);
                comm.Parameters.AddWithValue("@ActInstID", ActInstID);
                comm.Parameters.AddWithValue("@ActInstDestID", ActInstDestID);
                // @OriginatorName is sent only when originator holds text; when it is null or
                // empty the parameter is left out of the call.
                if (!string.IsNullOrEmpty(originator))
                {
                    comm.Parameters.AddWithValue("@OriginatorName", originator);
                }

                reader = comm.ExecuteReader();

                while (reader.Read())
                {
                    string actionerName = reader.GetString(0);
                    // The integer in column 1 is cast directly to DestinationType.
                    DestinationType actionerType = (DestinationType)reader.GetInt32(1);
                    Destination actioner = null;

                    // Groups rows by actioner. Example: two rows (A, type 1, "Approve") and (A,
                    // type 1, "Reject") give one Destination A whose AllowedActions holds both
                    // actions.
                    if (!actioners.Contains(actionerType, actionerName))
                    {
                        actioner = new Destination(actionerType, actionerName);
                        actioners.Add(actioner);
                    }
                    else
                    {
                        // The existing entry is looked up by name alone through m_Items, even
                        // though Contains checks both type and name.
                        actioner = actioners.m_Items[actionerName];
                    }

                    // Each row adds one action to the actioner created or found above.
                    actioner.AllowedActions.Add(reader.GetString(2));
                }

                break;
            }
            catch (SqlException sqlexc)
            {
                string[] exceptionparameters = { sqlexc.Message.ToString() };
                K2Server.GetLogger().LogExceptionMsg(logtag, 1, exceptionparameters, sqlexc);

                if (retry >= GETACTINSTACTIONERS_RETRY_LIMIT)
                {
                    parameters = new string[1] { sqlexc.Message.ToString() };
                    K2Server.GetLogger().ThrowLogMessage(logtag, 24129, parameters);
                    break;
                }

                WaitRandom(retry);
            }
            finally
            {
                CloseConnection(conn);
                if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
                if (comm != null) { comm.Dispose(); comm = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }

        return actioners;
    }

    internal static Destinations GetActInstActioners(int ProcInstID, int ActID, int ActInstID, int ActInstDestID)
    {
        return GetActInstActioners(ProcInstID, ActID, ActInstID, ActInstDestID, null);
    }

    /// <summary>
    /// Updates WorklistInfo columns from db
    /// </summary>
    internal static void GetWorklistHeaderInfo(
        Worklist wl,
        int piid,
        int id,
        int aiid,
        int eid,
        string platform
        )
    {
        SqlConnection conn = null;
        SqlCommand comm = null;
        SqlDataReader reader = null;

        int retry = 0;
        string[] parameters;
        const string logtag = "K2Sql.GetWorklistHeaderInfo";
        // A limit of 1 means no retry: the first SqlException goes straight to ThrowLogMessage.
        const int GETWORKLISTHEADERINFO_RETRY_LIMIT = 1;

        while (++retry > 0)
        {
            CloseConnection(conn);
            if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
            if (comm != null) { comm.Dispose(); comm = null; }
            if (conn != null) { conn.Dispose(); conn = null; }

            try
            {
                conn = OpenConnection();

                // Each row returned by kWorklistHeaderGet becomes one WorklistHeader added to
                // wl.m_Headers. Headers already in the list are kept.
                comm = CreateCommand("[Server].[kWorklistHeaderGet]", conn);
                comm.Parameters.AddWithValue("@ProcInstID", piid);
                comm.Parameters.AddWithValue("@ID", id);
                comm.Parameters.AddWithValue("@ActInstID", aiid);
                comm.Parameters.AddWithValue("@EventID", eid);
                comm.Parameters.AddWithValue("@PlatForm", platform);

                reader = comm.ExecuteReader();

                while (reader.Read())
                {
                    // Columns 0 to 9 are read with no null check, so each one must hold a value in
                    // every row.
                    int procinstid = reader.GetInt32(0);
                    int procsetid = reader.GetInt32(1);
                    int actid = reader.GetInt32(2);
                    int eventid = reader.GetInt32(3);
                    int actinstdestid = reader.GetInt32(4);

                    DateTime receivedDate = reader.GetDateTime(5);

                    string originator = reader.GetString(6);
                    string serialNumber = reader.GetString(7);
                    int status = reader.GetInt32(8);
                    string jobDescription = reader.GetString(9);

                    //DateUpdated is not mandatory field in db. it might be null
                    DateTime? dateUpdated = null;

                    if (!reader.IsDBNull(10))
                    {
                        // The stored value is marked as UTC and then converted to the server's
                        // local time, so a value stored at 12:00 UTC on a server at UTC+2 becomes
                        // 14:00 local.
                        DateTime updated = System.DateTime.SpecifyKind(reader.GetDateTime(10), System.DateTimeKind.Utc);
                        dateUpdated = updated.ToLocalTime();
                    }

                    // aiid and eid come from this method's arguments, not from the row; eventid
                    // comes from column 3.
                    WorklistHeader header = new WorklistHeader(
                        status,
                        aiid,
                        procinstid,
                        procsetid,
                        eid,
                        actid,
                        eventid,
                        actinstdestid,
                        receivedDate,
                        originator,
                        serialNumber,
                        jobDescription,
                        dateUpdated
                        );

                    // Marks the header as already serialized, since it was built from stored data.
                    header.m_Serialized = true;
                    wl.m_Headers.Add(header);
                }

                break;
            }
            catch (SqlException sqlexc)
            {
                string[] exceptionparameters = { sqlexc.Message.ToString() };
                K2Server.GetLogger().LogExceptionMsg(logtag, 1, exceptionparameters, sqlexc);

                if (retry >= GETWORKLISTHEADERINFO_RETRY_LIMIT)
                {
                    parameters = new string[1] { sqlexc.Message.ToString() };
                    K2Server.GetLogger().ThrowLogMessage(logtag, 24129, parameters);
                    break;
                }

                WaitRandom(retry);
            }
            finally
            {
                CloseConnection(conn);
                if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
                if (comm != null) { comm.Dispose(); comm = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }
    }

    /// <summary>
    /// Moves the action rights on one activity instance destination from srcdest to targetdest, and
    /// logs the removal and the addition. Retries up to 3 times on SqlException, with no
    /// transaction.
    /// </summary>
    internal static void ReAssignInstRights(
        int ProcInstID,
        ActivityInstanceDestination actinstdest,
        Destination srcdest,
        Destination targetdest)
    {
        SqlConnection conn = null;
        SqlCommand comm = null;
        ArchiveX archive = null;

        try
        {
            const string logtag = "K2Sql.ReAssignInstRights";
            const int REASSIGNINSTRIGHTS_RETRY_LIMIT = 3;
            string[] parameters;

            int retry = 0;

            while (++retry > 0)
            {
                CloseConnection(conn);
                if (comm != null) { comm.Dispose(); comm = null; }
                if (conn != null) { conn.Dispose(); conn = null; }

                try
                {
                    conn = OpenConnection();
                    // Each attempt builds a new ArchiveX, and only the last one is disposed by the
                    // outer finally.
                    archive = new ArchiveX();

                    // The log entries are built and written before the rights change, and
                    // LogCreate is given a null transaction.
                    LogWorklistItemRemove(ProcInstID, actinstdest.m_ID, srcdest, archive);
                    LogWorklistAdd(ProcInstID, actinstdest, targetdest, archive);
                    archive.Update();
                    LogCreate(conn, null, ProcInstID, archive);

                    // The reassign command runs on the same connection with no transaction, after
                    // the log write.
                    comm = CreateCommand("[Server].[kActionReAssignInstRights]", conn);
                    comm.Parameters.AddWithValue("@ProcInstID", ProcInstID);
                    comm.Parameters.AddWithValue("@ActInstDestID", actinstdest.m_ID);
                    comm.Parameters.AddWithValue("@SrcActionerName", srcdest.Name);
                    comm.Parameters.AddWithValue("@SrcActionerType", srcdest.Type);
                    comm.Parameters.AddWithValue("@TgtActionerName", targetdest.Name);
                    comm.Parameters.AddWithValue("@TgtActionerType", targetdest.Type);
                    comm.ExecuteNonQuery();
                    break;
                }
                catch (SqlException sqlExc)
                {
                    string[] exceptionparameters = { sqlExc.Message.ToString() };
                    K2Server.GetLogger().LogExceptionMsg(logtag, 1, exceptionparameters, sqlExc);
                    if (retry >= REASSIGNINSTRIGHTS_RETRY_LIMIT)
                    {
                        parameters = new string[1] { sqlExc.Message.ToString() };
                        K2Server.GetLogger().ThrowLogMessage(logtag, 24129, parameters);
                        break;
                    }
                    WaitRandom(retry);
                }
                finally
                {
                    CloseConnection(conn);
                    if (comm != null) { comm.Dispose(); comm = null; }
                    if (conn != null) { conn.Dispose(); conn = null; }
                }
            }
        }
        finally
        {
            if (archive != null)
            {
                archive.Dispose();
            }
        }
    }

    /// <summary>
    /// Redirects one worklist item to redirectuser in a transaction, using the server's default
    /// platform. Returns up to three integers taken from the first row the procedure returns.
    /// </summary>
    internal static System.Collections.ArrayList RedirectWorklistItem(
        int procInstId,
        int actInstDestId,
        int wid,
        string redirectuser,
        string fromuser, 
        bool redirectRightsOnly
        )
    {
        
        const string logtag = "K2Sql.RedirectWorklistItem";
        // A limit of 1 means the first SqlException is reported through ThrowLogMessage and never
        // retried.
        const int REDIRECTWORKLIST_RETRY_LIMIT = 1;

        SqlConnection conn = null;
        SqlCommand comm = null;
        SqlTransaction trans = null;
        SqlDataReader reader = null;

        System.Collections.ArrayList values = new System.Collections.ArrayList();

        string[] parameters;
        int retry = 0;

        while (++retry > 0)
        {
            bool bUpdateSuccess = true;
            CloseConnection(conn);
            if (comm != null) { comm.Dispose(); comm = null; }
            if (reader != null) { reader.Close(); reader.Dispose(); reader = null; }
            if (trans != null) { trans.Dispose(); trans = null; }
            if (conn != null) { conn.Dispose(); conn = null; }

            try
            {
                conn = OpenConnection();
                trans = BeginTransaction(conn);

                comm = CreateCommand("[Server].[kWorklistItemRedirect]", conn, trans);
                comm.Parameters.AddWithValue("@ID", wid);
                comm.Parameters.AddWithValue("@ActionerName", redirectuser);
                comm.Parameters.AddWithValue("@ProcInstID", procInstId);
                comm.Parameters.AddWithValue("@ActInstDestID", actInstDestId);
                comm.Parameters.AddWithValue("@Platform", K2Server.m_DefaultPlatform);
                comm.Parameters.AddWithValue("@OriginatorName", fromuser);
                comm.Parameters.AddWithValue("@RedirectRightsOnly", redirectRightsOnly);
                // The reader stays open on the transaction's connection, so it has to be closed
                // before the transaction is committed.
                reader = comm.ExecuteReader();

                // Only the first row is read. If no row comes back, the returned list is empty;
                // otherwise it holds columns 0, 1 and 2 as boxed ints, in that order.
                if(reader.Read())
                {
                    values.Add(reader.GetInt32(0));
                    values.Add(reader.GetInt32(1));
                    values.Add(reader.GetInt32(2));                    
                }

                break;
            }

             catch (SqlException sqlExc1)
            {
                // Closes the reader before RollbackTransaction, because ADO.NET will not end a
                // transaction while a data reader on its connection is still open.
                if (reader != null)
                {
                    reader.Close();
                }

                bUpdateSuccess = false;
                RollbackTransaction(trans);
                string[] exceptionparameters = { sqlExc1.Message.ToString() };
                K2Server.GetLogger().LogExceptionMsg(logtag, 1, exceptionparameters, sqlExc1);

                if (retry >= REDIRECTWORKLIST_RETRY_LIMIT)
                {
                    parameters = new string[1] { sqlExc1.Message.ToString() };
                    K2Server.GetLogger().ThrowLogMessage(logtag, 24129, parameters);
                    break;
                }

                WaitRandom(retry);
            }

            finally
            {
                // Closes the reader before the commit below for the same reason; it is disposed
                // only after the connection has been closed.
                if (reader != null)
                {
                    reader.Close();
                }

                // Commits only when this attempt raised no SqlException; otherwise the catch has
                // already rolled back.
                if (bUpdateSuccess) { CommitTransaction(trans); }

                CloseConnection(conn);
                if (reader != null) { reader.Dispose(); reader = null; }
                if (comm != null) { comm.Dispose(); comm = null; }
                if (trans != null) { trans.Dispose(); trans = null; }
                if (conn != null) { conn.Dispose(); conn = null; }
            }
        }
        // Callers must cast the returned items back to int; the list is empty when no row was read
        // or after the give-up path.
        return values;
    }
}
