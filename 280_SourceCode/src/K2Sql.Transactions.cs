using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SourceCode.KO;
using SourceCode.Workflow.Runtime;
using ActivityInstanceDestination = SourceCode.KO.ActivityInstanceDestination;
using Destination = SourceCode.KO.Destination;
using User = SourceCode.KO.User;

internal partial class K2Sql : K2SqlShared
{
    /// <summary>
    /// Runs work in one transaction of its own, with up to three attempts on SQL errors as the
    /// other K2Sql methods make.
    /// </summary>
    private static void RunInTransaction(string source, Action<SqlConnection, SqlTransaction> work)
    {
        for (int attempt = 1; ; attempt++)
        {
            SqlConnection cn = null;
            SqlTransaction st = null;
            try
            {
                cn = OpenConnection();
                st = BeginTransaction(cn);
                work(cn, st);
                CommitTransaction(st);
                return;
            }
            catch (SqlException ex)
            {
                RollbackTransaction(st);
                K2Server.GetLogger().LogExceptionMsg(source, 1, new string[] { ex.Message }, ex);
                if (attempt >= 3)
                {
                    K2Server.GetLogger().ThrowLogMessage(source, 24129, new string[] { ex.Message });
                    return;
                }
                WaitRandom(attempt);
            }
            finally
            {
                if (st != null)
                    st.Dispose();
                CloseConnection(cn);
                if (cn != null)
                    cn.Dispose();
            }
        }
    }

    private static void Execute(SqlConnection cn, SqlTransaction st, string procedure, params object[] nameValues)
    {
        using (SqlCommand cm = CreateCommand(procedure, cn, st))
        {
            for (int i = 0; i < nameValues.Length; i += 2)
                cm.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            cm.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Stores the members that joined (1) or are leaving (-1) a destination queue; unchanged
    /// members (0) are already stored.
    /// </summary>
    internal static void SaveDestQueue(DestQueue dq)
    {
        RunInTransaction("K2Sql.SaveDestQueue", (cn, st) =>
        {
            foreach (KeyValuePair<string, sbyte> user in dq.m_Users)
            {
                if (user.Value == 1)
                    Execute(cn, st, "[Server].[kDestQueueUserAdd]", "@QueueID", dq.m_ID, "@User", user.Key);
                else if (user.Value == -1)
                    Execute(cn, st, "[Server].[kDestQueueUserRemove]", "@QueueID", dq.m_ID, "@User", user.Key);
            }
        });
    }

    /// <summary>
    /// Gives a destination the default action rights on an activity instance destination and logs
    /// the new worklist entry, in one transaction; the counterpart of DeleteActInstRights.
    /// </summary>
    internal static void CreateDefaultActInstRights(ActivityInstanceDestination actinstdest, Destination dest)
    {
        ActivityInstance actInst = actinstdest.ActivityInstance;
        RunInTransaction("K2Sql.CreateDefaultActInstRights", (cn, st) =>
        {
            Execute(cn, st, "[Server].[kActionCreateDefaultInstRights]",
                "@ProcInstID", actInst.ProcessInstance.ID, "@ActID", actInst.m_Activity.m_ID, "@ActInstID", actInst.ID,
                "@ActInstDestID", actinstdest.ID, "@ActionerName", dest.Name, "@ActionerType", dest.Type);
            using (ArchiveX archive = new ArchiveX())
            {
                LogWorklistAdd(actInst.ProcessInstance.ID, actinstdest, dest, archive);
                archive.Update();
                LogCreate(cn, st, actInst.ProcessInstance.ID, archive);
            }
        });
    }

    /// <summary>
    /// Writes the worklist changes of a process instance save: new headers and slots, completed
    /// slots, and the entries of removed activity instances, destinations and events.
    /// </summary>
    internal static void SaveWorklist(SqlConnection cn, SqlTransaction st, ProcessInstance pi)
    {
        Worklist wl = pi._Worklist;
        for (int i = 0; i < wl.HeaderCount; i++)
        {
            WorklistHeader h = wl[i];
            if (h.m_Serialized)
                continue;
            Execute(cn, st, "[Server].[kWorklistHeaderCreate]", "@ProcInstID", pi.ID, "@ID", h.m_ID, "@ActInstID", h.m_ActInstID,
                "@ActInstDestID", h.m_ActInstDestID, "@ActInstDestFieldID", h.m_ActInstDestFieldID, "@EventID", h.m_EventID,
                "@EventInstID", h.m_EventInstID, "@Priority", h.m_EventInstPriority, "@ExpectedDuration", h.m_EventInstExpDuration,
                "@StartDate", h.m_EventInstStartDate, "@Platform", h.m_Platform, "@Data", h.m_Data,
                "@InstructionField", h.m_InstructionField, "@DueDate", h.m_DueDate);
        }
        foreach (WorklistSlot slot in wl.m_Items)
            Execute(cn, st, "[Server].[kWorklistSlotCreate]", "@ProcInstID", pi.ID, "@ID", slot.m_ID, "@HeaderID", slot.m_HeaderID,
                "@User", slot.m_User, "@Assigned", slot.m_Assigned, "@Verify", slot.m_VerifyCredentials);
        foreach (WorklistSlot slot in wl.m_CompleteSlots)
            Execute(cn, st, "[Server].[kWorklistSlotComplete]", "@ProcInstID", pi.ID, "@ID", slot.m_ID);
        foreach (ActivityInstance ai in wl.m_RemoveActInsts)
            Execute(cn, st, "[Server].[kWorklistActInstRemove]", "@ProcInstID", pi.ID, "@ActInstID", ai.ID);
        foreach (ActivityInstanceDestination aid in wl.m_RemoveActInstDests)
            Execute(cn, st, "[Server].[kWorklistActInstDestRemove]", "@ProcInstID", pi.ID, "@ActInstDestID", aid.ID);
        foreach (EventInstance ei in wl.m_RemoveEventInsts)
            Execute(cn, st, "[Server].[kWorklistEventInstRemove]", "@ProcInstID", pi.ID, "@EventInstID", ei.ID);
    }

    /// <summary>
    /// Removes the process rights of each user or group named, by the identity type stored with
    /// it, and notes the name so its cached rights are refreshed.
    /// </summary>
    internal static void RemoveProcRights(int psid, string user, Dictionary<string, int> removes, ref Hashtable cache, SqlConnection cn, SqlTransaction trans)
    {
        foreach (KeyValuePair<string, int> remove in removes)
        {
            if ((IdentityPermissionType)remove.Value == IdentityPermissionType.User)
                RemoveUserProcRights(remove.Key, psid, cn, trans);
            else
                RemoveGroupProcRights(remove.Key, psid, cn, trans);

            string userOrGroup = remove.Key.ToUpperInvariant();
            if (!cache.Contains(userOrGroup))
                cache.Add(userOrGroup, null);
        }
    }

    /// <summary>
    /// Opens a worklist item for a user. The procedure answers with a status (0 when opened) and,
    /// for an opened item, the item as the server archive of a client worklist item.
    /// </summary>
    internal static void OpenWorklistItem(string sn, string platform, bool alloc, bool ignorestatus, User openuser, string groups, string sharer, out int result, out SourceCode.Workflow.Client.WorklistItem wi)
    {
        int status = 0;
        SourceCode.Workflow.Client.WorklistItem item = null;
        RunInTransaction("K2Sql.OpenWorklistItem", (cn, st) =>
        {
            using (SqlCommand cm = CreateCommand("[Server].[kWorklistItemOpen]", cn, st))
            {
                cm.Parameters.AddWithValue("@SerialNumber", sn);
                cm.Parameters.AddWithValue("@Platform", platform);
                cm.Parameters.AddWithValue("@Allocate", alloc);
                cm.Parameters.AddWithValue("@IgnoreStatus", ignorestatus);
                cm.Parameters.AddWithValue("@User", openuser.FQN);
                cm.Parameters.AddWithValue("@Groups", (object)groups ?? DBNull.Value);
                cm.Parameters.AddWithValue("@Sharer", (object)sharer ?? DBNull.Value);
                using (SqlDataReader dr = cm.ExecuteReader())
                {
                    item = null;
                    status = dr.Read() ? dr.GetInt32(0) : -1;
                    if (status == 0 && dr.NextResult() && dr.Read())
                    {
                        item = new SourceCode.Workflow.Client.WorklistItem();
                        using (ArchiveX ar = new ArchiveX((byte[])dr.GetValue(0)))
                            item.LoadServer(ar);
                    }
                }
            }
        });
        result = status;
        wi = item;
    }
}
