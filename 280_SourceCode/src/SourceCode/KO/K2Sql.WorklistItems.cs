/*
 * Worklist-item database helpers for the server. Each method that reaches the database opens its
 * own SQL connection through K2SqlShared and calls one stored procedure in the [Server] schema,
 * then maps the result to plain values, a list or pointer outputs. The write methods (release,
 * rights removal, orphan and slot removal, sleep, wake) run inside a transaction that the finally
 * block commits only while the local commit flag is still true. A SqlException clears that flag,
 * rolls back and logs; it then either waits and retries or reports through ThrowLogMessage once
 * the attempt number reaches retrycount. The three read methods use no transaction, and
 * GetCompatibilitySeedAlteration keeps per-table results in the shared m_MigrationSeeds
 * dictionary.
 */
using System;
using System.Collections;
using System.Data;
using SourceCode.KO;
using ActivityInstanceDestination = SourceCode.KO.ActivityInstanceDestination;
using Destination = SourceCode.KO.Destination;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Sql = System.Data.SqlClient;
using MESSAGE = SourceCode.Workflow.Client.MESSAGE;

    internal partial class K2Sql : K2SqlShared
    {
        /// <summary>
        /// Releases worklist item wid through kWorklistItemRelease and returns what the first
        /// result row describes. The list is empty when no row comes back. Otherwise element 0 is
        /// the row's type code, and three more entries follow only when that code equals
        /// AsyncType.WakeWorklistItem. A wake row therefore yields four items (int, int, int,
        /// string) and any other type yields one, so callers must check Count before indexing past
        /// 0.
        /// </summary>
        internal static ArrayList ReleaseWorklistItem(int wid)
        {
            ArrayList ret = new ArrayList();
            Sql.SqlConnection cnn = null;
            Sql.SqlTransaction trans = null;
            Sql.SqlCommand command = null;
            Sql.SqlDataReader dr = null;
            bool commit = true;
            string funcName = "K2Sql.ReleaseWorklistItem";
            // With retrycount 1 the first SqlException already satisfies iRetry >= retrycount, so
            // this method makes a single attempt and never reaches WaitRandom.
            int retrycount = 1;
            // The loop has no exit condition of its own; it ends only through a break on success,
            // a break after the last failed attempt, or an exception leaving the method.
            for (int iRetry = 1; true; ++iRetry)
            {
                try
                {
                    // Each pass starts by releasing any connection, transaction, command and
                    // reader still referenced, so every attempt works on fresh objects.
                    K2SqlShared.CloseConnection(cnn);
                    if (dr != null)
                    {
                        dr.Dispose();
                        dr = null;
                    }
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (trans != null)
                    {
                        trans.Dispose();
                        trans = null;
                    }
                    if (cnn != null)
                    {
                        cnn.Dispose();
                        cnn = null;
                    }
                    cnn = K2SqlShared.OpenConnection();
                    // The release call runs inside this transaction; the finally block commits it
                    // or the catch block rolls it back, never this block.
                    trans = K2SqlShared.BeginTransaction(cnn);

                    command = K2SqlShared.CreateCommand("[Server].[kWorklistItemRelease]", cnn, trans);
                    command.Parameters.AddWithValue("@ID", wid);

                    // Only the first row is read; any further rows or result sets are ignored.
                    dr = command.ExecuteReader(CommandBehavior.Default);
                    if (dr.Read())
                    {
                        int ntype = dr.GetInt32(0);
                        ret.Add(ntype);
                        // Columns 1 to 3 are touched only for the wake type, so for other types
                        // their contents do not matter and GetInt32/GetString are never called on
                        // them.
                        if (ntype == (int)AsyncType.WakeWorklistItem)
                        {
                            ret.Add(dr.GetInt32(1));    //PIID
                            ret.Add(dr.GetInt32(2));    //AIID
                            ret.Add(dr.GetString(3));   //Entryref
                        }
                    }

                    break;
                }
                catch (Sql.SqlException sx)
                {
                    // The reader is closed before the rollback so the transaction call does not
                    // run while a reader still occupies the connection.
                    if (dr != null) dr.Close();
                    // Clearing commit stops the finally block from committing the transaction that
                    // was just rolled back.
                    commit = false;
                    K2SqlShared.RollbackTransaction(trans);

                    string[] sxparams = new string[1];
                    sxparams[0] = sx.Message.ToString();
                    // Every failed attempt is logged, including ones that are followed by a retry.
                    K2Server.GetLogger().LogExceptionMsg(funcName, (long)MESSAGE.ExceptionOccured, sxparams, sx);

                    // Retry cut-off: attempts below retrycount wait and loop again, and the
                    // attempt that reaches it reports through ThrowLogMessage and leaves the loop.
                    // If control comes back, the method returns the list as it stands.
                    if (iRetry >= retrycount)
                    {
                        string[] parameters = new string[1];
                        parameters[0] = sx.Message.ToString();
                        K2Server.GetLogger().ThrowLogMessage(funcName, 24129, parameters);
                        break;
                    }

                    // Pauses before the next attempt, passing the attempt number to WaitRandom.
                    K2SqlShared.WaitRandom(iRetry);
                }
                finally
                {
                    // Runs on success, after a caught SqlException and when any other exception
                    // escapes. The reader is closed first so the commit below can use the
                    // connection.
                    if (dr != null) dr.Close();
                    // commit is true here unless the catch block ran.
                    if (commit)
                    {
                        K2SqlShared.CommitTransaction(trans);
                    }
                    K2SqlShared.CloseConnection(cnn);

                    // Everything is disposed and nulled so the next pass, or the return, leaves no
                    // live database objects behind.
                    if (dr != null) { dr.Dispose(); dr = null; }
                    if (command != null) { command.Dispose(); command = null; }
                    if (trans != null) { trans.Dispose(); trans = null; }
                    if (cnn != null) { cnn.Dispose(); cnn = null; }
                }
            }

            return ret;
        }

        internal static void RemoveActInstRights(ActivityInstanceDestination actinstdest, Destination dest, Destination newdest)
        {
            Sql.SqlCommand command = null;
            Sql.SqlConnection cnn = null;
            Sql.SqlTransaction trans = null;
            // Declared outside the retry loop so the outer finally can dispose the archive object
            // however the method exits.
            SourceCode.Workflow.Runtime.ArchiveX archiveInstance = null;

            // Read before any connection is opened, so a null actinstdest fails here with nothing
            // to clean up.
            ActivityInstance actinst = actinstdest.ActivityInstance;

            Sql.SqlException ex = null;
            try
            {
                string funcName = "K2Sql.RemoveActInstRights";
                // Three attempts: failures on attempts 1 and 2 roll back, wait and retry, and a
                // failure on attempt 3 is reported and ends the loop.
                int retrycount = 3;
                bool commit = true;
                for (int iRetry = 1; true; ++iRetry)
                {
                    try
                    {
                        K2SqlShared.CloseConnection(cnn);
                        if (command != null)
                        {
                            command.Dispose();
                            command = null;
                        }
                        if (trans != null)
                        {
                            trans.Dispose();
                            trans = null;
                        }
                        if (cnn != null)
                        {
                            cnn.Dispose();
                            cnn = null;
                        }
                        cnn = K2SqlShared.OpenConnection();
                        trans = K2SqlShared.BeginTransaction(cnn);
                        // Reset on every attempt because an earlier failed attempt left it false,
                        // and the finally block would otherwise skip committing this attempt's
                        // work.
                        commit = true;

                        command = K2SqlShared.CreateCommand("[Server].[kActionCreateInstRights]", cnn, trans);
                        command.Parameters.AddWithValue("@ProcInstID", actinst.ProcessInstance.ID);
                        command.Parameters.AddWithValue("@ActID", actinst.m_Activity.m_ID);
                        command.Parameters.AddWithValue("@ActInstID", actinst.ID);
                        command.Parameters.AddWithValue("@ActInstDestID", actinstdest.ID);
                        command.Parameters.AddWithValue("@ActionerName", dest.Name);
                        command.Parameters.AddWithValue("@ActionerType", dest.Type);
                        // DBNull.Value is passed explicitly because AddWithValue with a C# null
                        // would leave the parameter without a value and the procedure would not
                        // receive it.
                        command.Parameters.AddWithValue("@Actions", DBNull.Value);
                        command.Parameters.AddWithValue("@Execute", 0);

                        command.ExecuteNonQuery();

                        // A new ArchiveX is built on each attempt, only after the procedure call
                        // has succeeded on this transaction.
                        archiveInstance = new ArchiveX();
                        // These two calls receive the archive object but not the connection. The
                        // remove entry is for dest and the add entry for newdest, both under the
                        // same process instance ID.
                        LogWorklistItemRemove(actinst.ProcessInstance.ID, actinstdest.ID, dest, archiveInstance);
                        LogWorklistAdd(actinst.ProcessInstance.ID, actinstdest, newdest, archiveInstance);
                        // Update runs before LogCreate, so LogCreate receives the archive object
                        // after both entries have been added and updated.
                        archiveInstance.Update();
                        // The only archive step given cnn and trans, which lets it work inside the
                        // transaction that the finally block commits.
                        LogCreate(cnn, trans, actinst.ProcessInstance.ID, archiveInstance);

                        break;
                    }
                    catch (Sql.SqlException sx)
                    {
                        ex = sx;
                        commit = false;
                        K2SqlShared.RollbackTransaction(trans);

                        string[] sxparams = new string[1];
                        sxparams[0] = sx.Message.ToString();
                        K2Server.GetLogger().LogExceptionMsg(funcName, (long)MESSAGE.ExceptionOccured, sxparams, sx);

                        if (iRetry >= retrycount)
                        {
                            string[] parameters = new string[1];
                            parameters[0] = sx.Message.ToString();
                            K2Server.GetLogger().ThrowLogMessage(funcName, 24129, parameters);
                            break;
                        }

                        K2SqlShared.WaitRandom(iRetry);
                    }
                    finally
                    {
                        // On success commit is true, so the procedure call and the LogCreate work
                        // are committed together. After a caught failure commit is false and the
                        // earlier rollback stands.
                        if (commit)
                        {
                            K2SqlShared.CommitTransaction(trans);
                        }
                        K2SqlShared.CloseConnection(cnn);

                        if (command != null) { command.Dispose(); command = null; }
                        if (trans != null) { trans.Dispose(); trans = null; }
                        if (cnn != null) { cnn.Dispose(); cnn = null; }
                    }
                }
            }
            finally
            {
                // Disposes the last archive object created, whether the method succeeds, gives up
                // after the last attempt or is left by another exception.
                if (archiveInstance != null)
                {
                    archiveInstance.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs kWorklistOrphanRemove for queue dqid, process instance piid and activity instance
        /// aiid in its own transaction. Because retrycount is 1, a SqlException rolls back, is
        /// logged and is reported with no retry.
        /// </summary>
        internal static void RemoveWorklistOrphans(int dqid, int piid, int aiid)
        {
            Sql.SqlCommand command = null;
            Sql.SqlConnection cnn = null;
            Sql.SqlTransaction trans = null;
            bool commit = true;
            string funcName = "K2Sql.RemoveWorklistOrphans";
            int retrycount = 1;
            for (int iRetry = 1; true; ++iRetry)
            {
                try
                {
                    K2SqlShared.CloseConnection(cnn);
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (trans != null)
                    {
                        trans.Dispose();
                        trans = null;
                    }
                    if (cnn != null)
                    {
                        cnn.Dispose();
                        cnn = null;
                    }
                    cnn = K2SqlShared.OpenConnection();
                    trans = K2SqlShared.BeginTransaction(cnn);

                    // The command is bound to trans, which the connection requires while a
                    // transaction is open on it.
                    command = K2SqlShared.CreateCommand("[Server].[kWorklistOrphanRemove]", cnn, trans);
                    command.Parameters.AddWithValue("@QueueID", dqid);
                    command.Parameters.AddWithValue("@ProcInstID", piid);
                    command.Parameters.AddWithValue("@ActInstID", aiid);
                    // No result is read; whether anything matched is not checked here.
                    command.ExecuteNonQuery();

                    break;
                }
                catch (Sql.SqlException sx)
                {
                    commit = false;
                    K2SqlShared.RollbackTransaction(trans);

                    string[] sxparams = new string[1];
                    sxparams[0] = sx.Message.ToString();
                    K2Server.GetLogger().LogExceptionMsg(funcName, (long)MESSAGE.ExceptionOccured, sxparams, sx);

                    if (iRetry >= retrycount)
                    {
                        string[] parameters = new string[1];
                        parameters[0] = sx.Message.ToString();
                        K2Server.GetLogger().ThrowLogMessage(funcName, 24129, parameters);
                        break;
                    }

                    K2SqlShared.WaitRandom(iRetry);
                }
                finally
                {
                    // The commit and close sit in the finally so they also run after the break on
                    // success.
                    if (commit)
                    {
                        K2SqlShared.CommitTransaction(trans);
                    }
                    K2SqlShared.CloseConnection(cnn);

                    if (command != null) { command.Dispose(); command = null; }
                    if (trans != null) { trans.Dispose(); trans = null; }
                    if (cnn != null) { cnn.Dispose(); cnn = null; }
                }
            }
        }

        internal static void RemoveWorklistSlot(int piid, int aiid, int aidid, string user, [MarshalAs(UnmanagedType.U1)] bool slotperdest, [MarshalAs(UnmanagedType.U1)] bool removehdr)
        {
            Sql.SqlCommand command = null;
            Sql.SqlConnection cnn = null;
            Sql.SqlTransaction trans = null;
            bool commit = true;
            string funcName = "K2Sql.RemoveWorklistSlot";
            int retrycount = 1;
            for (int iRetry = 1; true; ++iRetry)
            {
                try
                {
                    K2SqlShared.CloseConnection(cnn);
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (trans != null)
                    {
                        trans.Dispose();
                        trans = null;
                    }
                    if (cnn != null)
                    {
                        cnn.Dispose();
                        cnn = null;
                    }
                    cnn = K2SqlShared.OpenConnection();
                    trans = K2SqlShared.BeginTransaction(cnn);

                    command = K2SqlShared.CreateCommand("[Server].[kWorklistSlotRemove]", cnn, trans);
                    command.Parameters.AddWithValue("@ProcInstID", piid);
                    command.Parameters.AddWithValue("@ActInstID", aiid);
                    command.Parameters.AddWithValue("@ActInstDestID", aidid);
                    command.Parameters.AddWithValue("@ActionerName", user);
                    // AddWithValue infers a bit parameter from each bool value.
                    command.Parameters.AddWithValue("@SlotPerDest", slotperdest);
                    command.Parameters.AddWithValue("@RemoveHeader", removehdr);
                    command.ExecuteNonQuery();

                    break;
                }
                catch (Sql.SqlException sx)
                {
                    commit = false;
                    K2SqlShared.RollbackTransaction(trans);

                    string[] sxparams = new string[1];
                    sxparams[0] = sx.Message.ToString();
                    K2Server.GetLogger().LogExceptionMsg(funcName, (long)MESSAGE.ExceptionOccured, sxparams, sx);

                    if (iRetry >= retrycount)
                    {
                        string[] parameters = new string[1];
                        parameters[0] = sx.Message.ToString();
                        K2Server.GetLogger().ThrowLogMessage(funcName, 24129, parameters);
                        break;
                    }

                    K2SqlShared.WaitRandom(iRetry);
                }
                finally
                {
                    if (commit)
                    {
                        K2SqlShared.CommitTransaction(trans);
                    }
                    K2SqlShared.CloseConnection(cnn);

                    if (command != null) { command.Dispose(); command = null; }
                    if (trans != null) { trans.Dispose(); trans = null; }
                    if (cnn != null) { cnn.Dispose(); cnn = null; }
                }
            }
        }

        /// <summary>
        /// Calls kWorklistItemSleep for worklist item wid, passing date and the
        /// AsyncType.WakeWorklistItem code, and returns two IDs from the first row through the
        /// pointers. The pointers are written only when that row's column 0 equals the wake code.
        /// With no row or another code they keep whatever the caller stored, so callers should
        /// preset them. Both must address writable ints for the whole call.
        /// </summary>
        internal static unsafe void SleepWorklistItem(int wid, DateTime date, int* piid, int* aiid)
        {
            Sql.SqlConnection cnn = null;
            Sql.SqlTransaction trans = null;
            Sql.SqlCommand command = null;
            Sql.SqlDataReader dr = null;
            bool commit = true;

            string funcName = "K2Sql.SleepWorklistItem";
            int retrycount = 1;
            for (int iRetry = 1; true; ++iRetry)
            {
                try
                {
                    K2SqlShared.CloseConnection(cnn);
                    if (dr != null)
                    {
                        dr.Dispose();
                        dr = null;
                    }
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (trans != null)
                    {
                        trans.Dispose();
                        trans = null;
                    }
                    if (cnn != null)
                    {
                        cnn.Dispose();
                        cnn = null;
                    }
                    cnn = K2SqlShared.OpenConnection();
                    trans = K2SqlShared.BeginTransaction(cnn);

                    command = K2SqlShared.CreateCommand("[Server].[kWorklistItemSleep]", cnn, trans);
                    command.Parameters.AddWithValue("@ID", wid);
                    // AddWithValue maps the DateTime to a datetime parameter as given; no
                    // time-zone conversion happens here.
                    command.Parameters.AddWithValue("@Date", date);
                    // WakeWorklistItem passes the same type code to kWorklistItemWake.
                    command.Parameters.AddWithValue("@Type", AsyncType.WakeWorklistItem);

                    dr = command.ExecuteReader(CommandBehavior.Default);
                    if (dr.Read())
                    {
                        // Guards the pointer writes: a row with another type code leaves *piid and
                        // *aiid untouched.
                        if (dr.GetInt32(0) == (int)AsyncType.WakeWorklistItem)
                        {
                            *piid = dr.GetInt32(1);     //PIID
                            *aiid = dr.GetInt32(2);     //AIID
                        }
                    }

                    break;
                }
                catch (Sql.SqlException sx)
                {
                    // The reader is closed before the rollback, for the same reason as in
                    // ReleaseWorklistItem.
                    if (dr != null) dr.Close();
                    commit = false;
                    K2SqlShared.RollbackTransaction(trans);

                    string[] sxparams = new string[1];
                    sxparams[0] = sx.Message.ToString();
                    K2Server.GetLogger().LogExceptionMsg(funcName, (long)MESSAGE.ExceptionOccured, sxparams, sx);

                    if (iRetry >= retrycount)
                    {
                        string[] parameters = new string[1];
                        parameters[0] = sx.Message.ToString();
                        K2Server.GetLogger().ThrowLogMessage(funcName, 24129, parameters);
                        break;
                    }

                    K2SqlShared.WaitRandom(iRetry);
                }
                finally
                {
                    // The reader must be closed before CommitTransaction uses the connection.
                    if (dr != null) dr.Close();
                    if (commit)
                    {
                        K2SqlShared.CommitTransaction(trans);
                    }
                    K2SqlShared.CloseConnection(cnn);

                    if (dr != null) { dr.Dispose(); dr = null; }
                    if (command != null) { command.Dispose(); command = null; }
                    if (trans != null) { trans.Dispose(); trans = null; }
                    if (cnn != null) { cnn.Dispose(); cnn = null; }
                }
            }
        }

        /// <summary>
        /// Runs kWorklistItemWake for worklist item wid with the WakeWorklistItem type code, the
        /// same code SleepWorklistItem sends. It makes a single attempt in its own transaction, and
        /// no result is read.
        /// </summary>
        internal static void WakeWorklistItem(int wid)
        {
            Sql.SqlConnection cnn = null;
            Sql.SqlTransaction trans = null;
            Sql.SqlCommand command = null;
            bool commit = true;

            string funcName = "K2Sql.WakeWorklistItem";
            int retrycount = 1;
            for (int iRetry = 1; true; ++iRetry)
            {
                try
                {
                    K2SqlShared.CloseConnection(cnn);
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (trans != null)
                    {
                        trans.Dispose();
                        trans = null;
                    }
                    if (cnn != null)
                    {
                        cnn.Dispose();
                        cnn = null;
                    }
                    cnn = K2SqlShared.OpenConnection();
                    trans = K2SqlShared.BeginTransaction(cnn);

                    command = K2SqlShared.CreateCommand("[Server].[kWorklistItemWake]", cnn, trans);
                    command.Parameters.AddWithValue("@ID", wid);
                    // The enum value is sent as its underlying integer type.
                    command.Parameters.AddWithValue("@Type", AsyncType.WakeWorklistItem);
                    command.ExecuteNonQuery();

                    break;
                }
                catch (Sql.SqlException sx)
                {
                    commit = false;
                    K2SqlShared.RollbackTransaction(trans);

                    string[] sxparams = new string[1];
                    sxparams[0] = sx.Message.ToString();
                    K2Server.GetLogger().LogExceptionMsg(funcName, (long)MESSAGE.ExceptionOccured, sxparams, sx);

                    if (iRetry >= retrycount)
                    {
                        string[] parameters = new string[1];
                        parameters[0] = sx.Message.ToString();
                        K2Server.GetLogger().ThrowLogMessage(funcName, 24129, parameters);
                        break;
                    }

                    K2SqlShared.WaitRandom(iRetry);
                }
                finally
                {
                    if (commit)
                    {
                        K2SqlShared.CommitTransaction(trans);
                    }
                    K2SqlShared.CloseConnection(cnn);

                    if (command != null) { command.Dispose(); command = null; }
                    if (trans != null) { trans.Dispose(); trans = null; }
                    if (cnn != null) { cnn.Dispose(); cnn = null; }
                }
            }
        }

        /// <summary>
        /// Returns the per-table value from kCompatibilitySeedAlterGet and caches it in
        /// m_MigrationSeeds, so once a lookup for a name succeeds, later calls for that name skip
        /// the database. The call that creates the dictionary always queries. The key uses the
        /// default ordinal, case-sensitive string comparer, so "Items" and "items" are stored
        /// separately. No transaction is opened because the call only reads.
        /// </summary>
        internal static int GetCompatibilitySeedAlteration(string tablename)
        {
            Sql.SqlConnection cnn = null;
            Sql.SqlCommand command = null;
            // Stays 0 if the lookup fails. If control then comes back from ThrowLogMessage, 0 is
            // returned without being cached.
            int value = 0;

            // The branch that creates the dictionary skips the ContainsKey check because a new
            // dictionary cannot yet hold the name.
            if (m_MigrationSeeds == null)
            {
                m_MigrationSeeds = new Dictionary<string, int>();
            }

            else
            {
                // A null tablename makes this lookup throw ArgumentNullException, which is not
                // caught below.
                if (m_MigrationSeeds.ContainsKey(tablename))
                {
                    return m_MigrationSeeds[tablename];
                }
            }


            string funcName = "K2Sql.GetCompatibilitySeedAlteration";
            int retrycount = 1;
            Sql.SqlException ex = null;
            for (int iRetry = 1; true; ++iRetry)
            {
                try
                {
                    K2SqlShared.CloseConnection(cnn);
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (cnn != null)
                    {
                        cnn.Dispose();
                        cnn = null;
                    }
                    cnn = K2SqlShared.OpenConnection();
                    // The overload without a transaction is used for this single read.
                    command = K2SqlShared.CreateCommand("[Server].[kCompatibilitySeedAlterGet]", cnn);
                    command.Parameters.AddWithValue("@TableName", tablename);
                    // How a NULL or missing scalar becomes this int is decided inside
                    // K2SqlShared.ExecuteScalar.
                    value = K2SqlShared.ExecuteScalar(command);

                    // Added only after the scalar call succeeded, so failed lookups are never
                    // cached. The earlier ContainsKey check keeps Add from meeting a duplicate
                    // name within one call.
                    m_MigrationSeeds.Add(tablename, value);

                    break;
                }
                catch (Sql.SqlException sx)
                {
                    ex = sx;
                    string[] sxparams = new string[1];
                    sxparams[0] = sx.Message.ToString();
                    K2Server.GetLogger().LogExceptionMsg(funcName, (long)MESSAGE.ExceptionOccured, sxparams, sx);

                    if (iRetry >= retrycount)
                    {
                        string[] parameters = new string[1];
                        parameters[0] = sx.Message.ToString();
                        K2Server.GetLogger().ThrowLogMessage(funcName, 24129, parameters);
                        break;
                    }

                    K2SqlShared.WaitRandom(iRetry);
                }
                finally
                {

                    K2SqlShared.CloseConnection(cnn);

                    if (command != null) { command.Dispose(); command = null; }
                    if (cnn != null) { cnn.Dispose(); cnn = null; }
                }
            }

            return value;
        }

        internal static DateTime GetRightsAssignedDate(int piid, int aidid, string dest, int desttype, DateTime defaultdate)
        {
            DateTime ret = defaultdate;

            Sql.SqlCommand command = null;
            Sql.SqlDataReader dr = null;
            Sql.SqlConnection cnn = null;

            // Three attempts: waits follow failures 1 and 2, and failure 3 is reported; if control
            // then returns, ret still holds defaultdate.
            int retrycount = 3;
            string funcName = "K2Sql.GetRightsAssignedDate";
            for (int iRetry = 1; true; ++iRetry)
            {
                try
                {
                    K2SqlShared.CloseConnection(cnn);
                    if (dr != null)
                    {
                        dr.Close();
                        dr.Dispose();
                        dr = null;
                    }
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (cnn != null)
                    {
                        cnn.Dispose();
                        cnn = null;
                    }
                    cnn = K2SqlShared.OpenConnection();

                    command = K2SqlShared.CreateCommand("[Server].[kGetRightsDate]", cnn);
                    command.Parameters.AddWithValue("@ProcInstID", piid);
                    command.Parameters.AddWithValue("@ActInstDestID", aidid);
                    command.Parameters.AddWithValue("@Dest", dest);
                    command.Parameters.AddWithValue("@DestType", desttype);
                    command.Parameters.AddWithValue("@DefaultDate", defaultdate);

                    // Only the first row's first column is used, read as a DateTime.
                    dr = command.ExecuteReader();
                    if (dr.Read())
                    {
                        // A NULL in column 0 makes GetDateTime throw SqlNullValueException, which
                        // is not a SqlException, so it skips the retry handling and leaves the
                        // method after the finally cleanup.
                        ret = dr.GetDateTime(0);
                    }

                    break;
                }
                catch (Sql.SqlException sx)
                {
                    string[] sxparams = new string[1];
                    sxparams[0] = sx.Message.ToString();
                    K2Server.GetLogger().LogExceptionMsg(funcName, (long)MESSAGE.ExceptionOccured, sxparams, sx);

                    if (iRetry >= retrycount)
                    {
                        string[] parameters = new string[1];
                        parameters[0] = sx.Message.ToString();
                        K2Server.GetLogger().ThrowLogMessage(funcName, 24129, parameters);
                        break;
                    }

                    K2SqlShared.WaitRandom(iRetry);
                }
                finally
                {

                    K2SqlShared.CloseConnection(cnn);
                    if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                    if (command != null) { command.Dispose(); command = null; }
                    if (cnn != null) { cnn.Dispose(); cnn = null; }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the date kGetSlotAllocDate reports for slot slotid, or the local time captured
        /// at the start of the call when no row comes back. The call only reads, uses no
        /// transaction and makes up to three attempts.
        /// </summary>
        internal static DateTime GetSlotAllocDate(int slotid)
        {
            // DateTime.Now is local time, so a missing slot yields a timestamp taken before the
            // query ran rather than a stored value.
            DateTime ret = DateTime.Now;

            Sql.SqlDataReader dr = null;
            Sql.SqlConnection cnn = null;
            Sql.SqlCommand command = null;
            int retrycount = 3;
            string funcName = "K2Sql.GetSlotAllocDate";
            for (int iRetry = 1; true; ++iRetry)
            {
                try
                {
                    K2SqlShared.CloseConnection(cnn);
                    if (dr != null)
                    {
                        dr.Close();
                        dr.Dispose();
                        dr = null;
                    }
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (cnn != null)
                    {
                        cnn.Dispose();
                        cnn = null;
                    }

                    cnn = K2SqlShared.OpenConnection();
                    command = K2SqlShared.CreateCommand("[Server].[kGetSlotAllocDate]", cnn);
                    command.Parameters.AddWithValue("@SlotID", slotid);
                    dr = command.ExecuteReader();
                    if (dr.Read())
                    {
                        // A NULL here throws SqlNullValueException outside the SqlException
                        // handling, as in GetRightsAssignedDate.
                        ret = dr.GetDateTime(0);
                    }

                    break;
                }
                catch (Sql.SqlException sx)
                {
                    string[] sxparams = new string[1];
                    sxparams[0] = sx.Message.ToString();
                    K2Server.GetLogger().LogExceptionMsg(funcName, (long)MESSAGE.ExceptionOccured, sxparams, sx);

                    // With retrycount 3, waits follow attempts 1 and 2, and attempt 3's failure is
                    // reported. If control comes back, the start-of-call time in ret is returned.
                    if (iRetry >= retrycount)
                    {
                        string[] parameters = new string[1];
                        parameters[0] = sx.Message.ToString();
                        K2Server.GetLogger().ThrowLogMessage(funcName, 24129, parameters);
                        break;
                    }

                    K2SqlShared.WaitRandom(iRetry);
                }
                finally
                {

                    K2SqlShared.CloseConnection(cnn);
                    if (dr != null) { dr.Close(); dr.Dispose(); dr = null; }
                    if (command != null) { command.Dispose(); command = null; }
                    if (cnn != null) { cnn.Dispose(); cnn = null; }
                }
            }

            return ret;
        }
    }
