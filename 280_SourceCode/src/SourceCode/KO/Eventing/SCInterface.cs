/*
 * Provides two services for the workflow server. The first is a set of static event hubs for
 * escalations, action rights, worklist sharing and process deletion. Each event in these hubs can
 * be raised by a protected raise_ method or by an internal method, and both behave the same way.
 * The second is a background scheduler. K2AsyncItem is the stored record of one delayed job.
 * K2Async runs a single thread that fetches the next job through K2Sql, sleeps until the job is
 * due or another thread wakes it, and then either hands the job to K2Server's async thread pool or
 * resets it in storage so it is fetched again. WorkDay holds one day's working hours and works out
 * their length in seconds.
 */
using System;
using System.Threading;
using System.Data;
using System.Runtime.ExceptionServices;
using SourceCode.Logging;
using SourceCode.Security;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Holds static events, so every subscriber in the process shares them. The handlers run on
    /// whichever thread calls the raising method, and when no handler is attached nothing happens.
    /// </summary>
    public class ActivityEscalationRuleEvents
    {
        public static event ActivityEscalationRuleStartedDelegate OnActivityEscalationRuleStarted;

        protected static void raise_OnActivityEscalationRuleStarted(ActivityEscalationRuleContext value0)
        {
            // The delegate is copied to a local before the null check. Without the copy, a handler
            // removed on another thread between the check and the call could leave a null delegate
            // to invoke.
            var e = OnActivityEscalationRuleStarted;
            if (e != null)
            {
                e(value0);
            }
        }

        public static event ActivityEscalationRuleCompletedDelegate OnActivityEscalationRuleCompleted;

        protected static void raise_OnActivityEscalationRuleCompleted(ActivityEscalationRuleContext value0)
        {
            var e = OnActivityEscalationRuleCompleted;
            if (e != null)
            {
                e(value0);
            }
        }

        public static event ActivityEscalationInstanceActiveDelegate OnActivityEscalationInstanceActive;

        protected static void raise_OnActivityEscalationInstanceActive(ActivityEscalationInstance value0)
        {
            var e = OnActivityEscalationInstanceActive;
            if (e != null)
            {
                e(value0);
            }
        }

        public static event ActivityEscalationInstanceCompletedDelegate OnActivityEscalationInstanceCompleted;

        protected static void raise_OnActivityEscalationInstanceCompleted(ActivityEscalationInstance value0)
        {
            var e = OnActivityEscalationInstanceCompleted;
            if (e != null)
            {
                e(value0);
            }
        }

        /// <summary>
        /// The internal raisers let other classes in the assembly fire these events. The protected
        /// raise_ methods do the same work but are reachable only from derived classes.
        /// </summary>
        internal static void ActivityEscalationRuleStartedEvent(ActivityEscalationRuleContext Ctxt)
        {
            var e = OnActivityEscalationRuleStarted;
            if (e != null)
            {
                e(Ctxt);
            }
        }

        internal static void ActivityEscalationRuleCompletedEvent(ActivityEscalationRuleContext Ctxt)
        {
            var e = OnActivityEscalationRuleCompleted;
            if (e != null)
            {
                e(Ctxt);
            }
        }

        internal static void ActivityEscalationInstanceActiveEvent(ActivityEscalationInstance EscInst)
        {
            var e = OnActivityEscalationInstanceActive;
            if (e != null)
            {
                e(EscInst);
            }
        }

        internal static void ActivityEscalationInstanceCompletedEvent(ActivityEscalationInstance EscInst)
        {
            var e = OnActivityEscalationInstanceCompleted;
            if (e != null)
            {
                e(EscInst);
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as the activity escalation hub, but carries process-level
    /// escalation contexts and instances.
    /// </summary>
    public class ProcessEscalationRuleEvents
    {
        public static event ProcessEscalationRuleStartedDelegate OnProcessEscalationRuleStarted;

        protected static void raise_OnProcessEscalationRuleStarted(ProcessEscalationRuleContext value0)
        {
            var e = OnProcessEscalationRuleStarted;
            if (e != null)
            {
                e(value0);
            }
        }

        public static event ProcessEscalationRuleCompletedDelegate OnProcessEscalationRuleCompleted;

        protected static void raise_OnProcessEscalationRuleCompleted(ProcessEscalationRuleContext value0)
        {
            var e = OnProcessEscalationRuleCompleted;
            if (e != null)
            {
                e(value0);
            }
        }

        public static event ProcessEscalationInstanceActiveDelegate OnProcessEscalationInstanceActive;

        protected static void raise_OnProcessEscalationInstanceActive(ProcessEscalationInstance value0)
        {
            var e = OnProcessEscalationInstanceActive;
            if (e != null)
            {
                e(value0);
            }
        }

        public static event ProcessEscalationInstanceCompletedDelegate OnProcessEscalationInstanceCompleted;

        protected static void raise_OnProcessEscalationInstanceCompleted(ProcessEscalationInstance value0)
        {
            var e = OnProcessEscalationInstanceCompleted;
            if (e != null)
            {
                e(value0);
            }
        }

        internal static void ProcessEscalationRuleStartedEvent(ProcessEscalationRuleContext Ctxt)
        {
            var e = OnProcessEscalationRuleStarted;
            if (e != null)
            {
                e(Ctxt);
            }
        }

        internal static void ProcessEscalationRuleCompletedEvent(ProcessEscalationRuleContext Ctxt)
        {
            var e = OnProcessEscalationRuleCompleted;
            if (e != null)
            {
                e(Ctxt);
            }
        }

        internal static void ProcessEscalationInstanceActiveEvent(ProcessEscalationInstance EscInst)
        {
            var e = OnProcessEscalationInstanceActive;
            if (e != null)
            {
                e(EscInst);
            }
        }

        internal static void ProcessEscalationInstanceCompletedEvent(ProcessEscalationInstance EscInst)
        {
            var e = OnProcessEscalationInstanceCompleted;
            if (e != null)
            {
                e(EscInst);
            }
        }
    }

    /// <summary>
    /// The two rights events pass a WorklistItemContext, while the worklist-item-added event passes
    /// a WorklistItemInstanceContext.
    /// </summary>
    public class ActionRightsEvents
    {
        public static event ActionInstanceRightsAddedDelegate OnActionInstanceRightsAdded;

        protected static void raise_OnActionInstanceRightsAdded(WorklistItemContext value0)
        {
            var e = OnActionInstanceRightsAdded;
            if (e != null)
            {
                e(value0);
            }
        }

        public static event ActionInstanceRightsRemovedDelegate OnActionInstanceRightsRemoved;

        protected static void raise_OnActionInstanceRightsRemoved(WorklistItemContext value0)
        {
            var e = OnActionInstanceRightsRemoved;
            if (e != null)
            {
                e(value0);
            }
        }

        public static event WorklistItemAddedDelegate OnWorklistItemAdded;

        protected static void raise_OnWorklistItemAdded(WorklistItemInstanceContext value0)
        {
            var e = OnWorklistItemAdded;
            if (e != null)
            {
                e(value0);
            }
        }

        internal static void ActionInstanceRightsAddedEvent(WorklistItemContext worklistitem)
        {
            var e = OnActionInstanceRightsAdded;
            if (e != null)
            {
                e(worklistitem);
            }
        }

        /// <summary>
        /// Unlike its sibling methods, this one has an "On" prefix in its name, but it raises
        /// OnActionInstanceRightsRemoved just as raise_OnActionInstanceRightsRemoved does.
        /// </summary>
        internal static void OnActionInstanceRightsRemovedEvent(WorklistItemContext worklistitem)
        {
            var e = OnActionInstanceRightsRemoved;
            if (e != null)
            {
                e(worklistitem);
            }
        }

        internal static void WorklistItemAddedEvent(WorklistItemInstanceContext worklistitem)
        {
            var e = OnWorklistItemAdded;
            if (e != null)
            {
                e(worklistitem);
            }
        }
    }

    /// <summary>
    /// Passes the user name and the integer status to handlers unchanged. No check is made on
    /// either value here.
    /// </summary>
    public class WorkListSharingEvents
    {
        public static event SharingStatusChangedDelegate OnSharingStatusChanged;

        protected static void raise_OnSharingStatusChanged(string value0, int value1)
        {
            var e = OnSharingStatusChanged;
            if (e != null)
            {
                e(value0, value1);
            }
        }

        internal static void SharingStatusChangedEvent(String user_name, int status)
        {
            var e = OnSharingStatusChanged;
            if (e != null)
            {
                e(user_name, status);
            }
        }
    }

    /// <summary>
    /// The event names here have no "On" prefix; only the internal raisers carry it.
    /// </summary>
    public class ProcessEvents
    {
        public static event ProcessDeletedDelegate ProcessDeleted;

        protected static void raise_ProcessDeleted(string value0)
        {
            var e = ProcessDeleted;
            if (e != null)
            {
                e(value0);
            }
        }

        public static event ProcessDefinitionDeletedDelegate ProcessDefinitionDeleted;

        protected static void raise_ProcessDefinitionDeleted(string value0, int value1)
        {
            var e = ProcessDefinitionDeleted;
            if (e != null)
            {
                e(value0, value1);
            }
        }

        public static event ProcessInstancesDeletedDelegate ProcessInstancesDeleted;

        protected static void raise_ProcessInstancesDeleted(string value0, int value1)
        {
            var e = ProcessInstancesDeleted;
            if (e != null)
            {
                e(value0, value1);
            }
        }

        internal static void OnProcessDeletedEvent(String processFullname)
        {
            var e = ProcessDeleted;
            if (e != null)
            {
                e(processFullname);
            }
        }

        internal static void OnProcessDefinitionDeletedEvent(String processFullname, int processID)
        {
            var e = ProcessDefinitionDeleted;
            if (e != null)
            {
                e(processFullname, processID);
            }
        }

        internal static void OnProcessInstancesDeletedEvent(String processFullname, int processID)
        {
            var e = ProcessInstancesDeleted;
            if (e != null)
            {
                e(processFullname, processID);
            }
        }
    }
}


/// <summary>
/// Each instance is one scheduled job. Save and Load move it through an ArchiveX, and K2Async reads
/// it to decide when and how to run the job.
/// </summary>
internal class K2AsyncItem
{
    /// <summary>
    /// Neither constructor sets m_ID, so it stays 0 until Load fills it. K2Async passes it to
    /// K2Sql.ResetAsyncItem and K2Sql.UpdateLogUsers.
    /// </summary>
    public int m_ID;
    public int m_ProcInstID;
    public int m_ItemID;
    public AsyncType m_Type;
    public DateTime m_Date;
    public K2AsyncItem(int pid, int itemid, AsyncType type, DateTime date)
    {
        this.m_ProcInstID = pid;
        this.m_ItemID = itemid;
        this.m_Type = type;
        this.m_Date = date;
    }

    public K2AsyncItem()
    {
        this.m_ProcInstID = 0;
        this.m_ItemID = 0;
        // A type of 0 is not handled by AsyncExec. There 0 minus 1 gives -1, which matches no
        // case, so the job would do nothing.
        this.m_Type = 0;
        DateTime now = DateTime.Now;
        this.m_Date = now;
    }

    /// <summary>
    /// The field order written here (ID, type, process instance, item, date) must match the order
    /// Load reads. The type is stored as one byte, so only its low 8 bits survive the round trip.
    /// </summary>
    internal void Save(ArchiveX ar)
    {
        ar.AddInt32(this.m_ID);
        ar.AddByte((byte)this.m_Type);
        ar.AddInt32(this.m_ProcInstID);
        ar.AddInt32(this.m_ItemID);
        ar.AddDateTime(this.m_Date);
    }

    /// <summary>
    /// Reads the fields back in the exact order Save wrote them. Any change to one method must be
    /// copied to the other.
    /// </summary>
    internal void Load(ArchiveX ar)
    {
        this.m_ID = ar.GetInt32();
        this.m_Type = (AsyncType)ar.GetByte();
        this.m_ProcInstID = ar.GetInt32();
        this.m_ItemID = ar.GetInt32();
        DateTime dtime = ar.GetDateTime();
        this.m_Date = dtime;
    }
}

/// <summary>
/// All the state here is static and shared. The scheduler thread writes m_Item, m_Waiting and
/// m_Skip, and callers of Check, SkipItem and RemoveItem read them from other threads.
/// </summary>
internal class K2Async
{
    /// <summary>
    /// This is the job the scheduler thread is currently waiting to run, or null if it found none.
    /// </summary>
    public static K2AsyncItem m_Item = null;
    public static object m_Sync = new object();
    public static System.Threading.Thread m_Thread = null;
    /// <summary>
    /// An AutoResetEvent wakes one WaitOne call and then resets itself, so each Set ends at most
    /// one wait.
    /// </summary>
    public static System.Threading.AutoResetEvent m_Event = null;
    public static bool m_Running = false;
    /// <summary>
    /// If this flag is set when the wait ends, the pending item is reset in storage instead of
    /// being run.
    /// </summary>
    public static bool m_Skip = false;
    /// <summary>
    /// This flag is true only while the thread is inside WaitOne. Check and SkipItem signal only
    /// while it is set.
    /// </summary>
    public static bool m_Waiting = false;
    /// <summary>
    /// Storage is initialised and the event is created before the thread starts, because the loop
    /// waits on m_Event. If K2Server.m_AsyncEnabled is false, m_Running is false and the thread
    /// exits at once.
    /// </summary>
    public static void Init()
    {
        K2Sql.InitK2Async();
        m_Skip = false;
        m_Item = null;
        m_Event = new AutoResetEvent(false);
        m_Thread = new Thread(new ThreadStart(K2Async.AsyncThread));
        m_Running = K2Server.m_AsyncEnabled;
        m_Thread.Name = "K2Async";
        m_Thread.Start();
    }

    /// <summary>
    /// Meant to be called with the due date of a newly scheduled job. If the thread is idle with no
    /// item, it is woken to fetch again. If the thread is waiting on a later item, a skip is
    /// forced. For example, if the thread waits on a 10:30 item, Check(10:05) makes it reset that
    /// item and fetch again, so it can pick up the earlier job. Check(10:45) does nothing.
    /// </summary>
    public static void Check(DateTime date)
    {
        if ((m_Item == null) && m_Waiting && (m_Event != null))
        {
            m_Event.Set();
        }
        else if (m_Waiting && (m_Item != null) && (m_Item.m_Date > date) && (m_Event != null))
        {
            m_Skip = true;
            m_Event.Set();
        }
    }

    /// <summary>
    /// Acts only while the thread is waiting on an item of this process instance. The item is then
    /// reset rather than run. If the thread is not waiting, the call has no effect.
    /// </summary>
    public static void SkipItem(int pid)
    {
        if (m_Waiting && (m_Item != null) && (m_Item.m_ProcInstID == pid))
        {
            m_Skip = true;
            m_Event.Set();
        }
    }

    /// <summary>
    /// The stored row is removed first. The in-memory pending item is then skipped if its item id
    /// matches and its process instance equals pid, or pid is 0.
    /// </summary>
    public static void RemoveItem(int pid, int itemid, AsyncType type)
    {
        K2Sql.RemoveAsync(pid, itemid, type);
        if (m_Item != null)
        {
            if (m_Item.m_ProcInstID == pid || pid == 0)
            {
                if (m_Item.m_ItemID == itemid)
                {
                    SkipItem(pid);
                }
            }
        }
    }

    /// <summary>
    /// A read failure is logged and clears m_Item, so the loop does not act on the previous item
    /// again.
    /// </summary>
    public static void GetNext()
    {
        Exception ie = null;
        try
        {
            m_Item = K2Sql.GetNextAsyncItem();
        }
        catch (Exception ie2)
        {
            ie = ie2;
            m_Item = null;
            K2Server.GetLogger().LogExceptionMsg("K2Async.GetNext", 1L, new string[] { ie.Message }, ie);
        }
    }

    /// <summary>
    /// On each pass the loop fetches the next item, with a default wait of one hour. An item due 60
    /// or more minutes ahead is reset and dropped for this pass. Otherwise the wait is the time
    /// left until it is due, clamped at zero. For example, with the item due at 10:20 and the time
    /// now 10:05, the thread waits 15 minutes. With the item due at 11:30, the delta is 85 minutes,
    /// so the item is reset and the thread waits an hour.
    /// </summary>
    public static void AsyncThread()
    {
        while (m_Running)
        {
            try
            {
                m_Skip = false;
                GetNext();
                TimeSpan delay = new TimeSpan(1, 0, 0);
                if (m_Item != null)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan delta = m_Item.m_Date.Subtract(now);
                    if (delta.TotalMinutes >= 60d)
                    {
                        K2Sql.ResetAsyncItem(m_Item.m_ID);
                        m_Item = null;
                    }
                    else
                    {
                        delay = (TimeSpan.Zero > delta) ? TimeSpan.Zero : delta;
                    }
                }
                // An overdue item skips the wait unless a skip is already flagged. In that case
                // WaitOne with a zero delay returns at once and uses up any pending signal.
                if (!delay.Equals(TimeSpan.Zero) || m_Skip)
                {
                    m_Waiting = true;
                    // WaitOne returns true when signalled before the timeout. Any wake while an
                    // item is pending therefore counts as a skip, and the || keeps a skip that was
                    // flagged earlier.
                    m_Skip = m_Event.WaitOne(delay, false) || m_Skip;
                    m_Waiting = false;
                }
                if (m_Item != null)
                {
                    // The job runs only when its due time passed without a signal. A skipped item
                    // is handed back to storage so a later fetch can return it.
                    if (!m_Skip)
                    {
                        K2Server.m_AsyncThreadPool.QueueUserWorkItem(new WaitCallback(K2Async.AsyncExec), m_Item);
                    }
                    else
                    {
                        K2Sql.ResetAsyncItem(m_Item.m_ID);
                    }
                }
            }
            catch (Exception ex)
            {
                Exception ie = ex;
                K2Server.GetLogger().LogExceptionMsg("K2Async.AsyncThread", 1L, new string[] { ie.Message }, ie);
            }
        }
    }

    /// <summary>
    /// Runs on a pool thread and dispatches on the stored type minus one. Type 1 runs an activity
    /// escalation, type 3 wakes a worklist item by m_ItemID, and type 9 hands off to
    /// RunProcessFromAsync. Types outside 1 to 9, and a null obj, do nothing. Exceptions are logged
    /// and not rethrown.
    /// </summary>
    public static void AsyncExec(object obj)
    {
        Exception e = null;
        try
        {
            if (obj != null)
            {
                switch ((int)((K2AsyncItem)obj).m_Type - 1)
                {
                    case 0:
                        EvlaRix.ExecActivityEscalation((K2AsyncItem)obj);
                        break;
                    case 1:
                        EvlaRix.ExecStartAct((K2AsyncItem)obj);
                        break;
                    case 2:
                        EvlaRix.WakeWorklistItem(((K2AsyncItem)obj).m_ItemID);
                        break;
                    case 3:
                        EvlaRix.DestQueueProcInst((K2AsyncItem)obj);
                        break;
                    case 4:
                        EvlaRix.ExecProcessEscalation((K2AsyncItem)obj);
                        break;
                    case 5:
                        EvlaRix.ExecEventEscalation((K2AsyncItem)obj);
                        break;
                    case 6:
                        // For this type, m_ProcInstID and m_ItemID are passed as the two share
                        // arguments rather than as a process instance and a worklist item.
                        SourceCode.Workflow.OutOfOffice.OutOfOfficeSql.Instance().UpdateShare(((K2AsyncItem)obj).m_ProcInstID, ((K2AsyncItem)obj).m_ItemID);
                        break;
                    case 7:
                        K2Sql.UpdateLogUsers(((K2AsyncItem)obj).m_ID, ((K2AsyncItem)obj).m_ItemID);
                        break;
                    case 8:
                        // Queues RunProcessFromAsync as a separate pool work item with the same
                        // object, so AsyncExec returns without waiting for it to finish.
                        K2Server.m_AsyncThreadPool.QueueUserWorkItem(new WaitCallback(EvlaRix.RunProcessFromAsync), obj);
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            e = ex;
            K2Server.GetLogger().LogExceptionMsg("K2Async.AsyncExec", 1L, new string[] { e.Message }, e);
        }
    }
}

/// <summary>
/// Holds the start and finish times of one month and day, with the working length derived from them
/// in SetDay.
/// </summary>
internal class WorkDay : IDisposable
{
    public int m_Month;
    public int m_Day;
    public int m_StartHour;
    public int m_StartMinute;
    public int m_FinishHour;
    public int m_FinishMinute;
    public bool m_Working;
    public int m_TotalSeconds;

    public WorkDay(int month, int day, int sh, int sm, int fh, int fm)
    {
        this.SetDay(month, day, sh, sm, fh, fm);
    }

    /// <summary>
    /// In the disposing path only finalization is suppressed; the non-disposing path does nothing.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.ReleaseManaged();
        }
        else
        {
            this.ReleaseUnmanaged();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void ReleaseManaged()
    {
        GC.SuppressFinalize(this);
    }

    private void ReleaseUnmanaged()
    {
    }

    public void SetDay(int month, int day, int sh, int sm, int fh, int fm)
    {
        this.m_Month = month;
        this.m_Day = day;
        this.m_StartHour = sh;
        this.m_StartMinute = sm;
        this.m_FinishHour = fh;
        this.m_FinishMinute = fm;
        // Length in seconds is ((fh - sh) * 60 - sm + fm) * 60. For 8:30 to 17:15 this gives (540
        // - 30 + 15) * 60 = 31500. A finish at or before the start gives zero or less, so
        // m_Working is false, as for 0:00 to 0:00.
        var num = ((fh - sh) * 60 - sm + fm) * 60;
        this.m_TotalSeconds = num;
        var num2 = (num > 0) ? 1 : 0;
        this.m_Working = num2 != 0;
    }

    public int GetTotalSeconds()
    {
        return this.m_TotalSeconds;
    }

    /// <summary>
    /// True only for times strictly before the start. With a start of 8:30, (8,29) and (7,59)
    /// return true, while (8,30) returns false.
    /// </summary>
    public bool IsLessThanStartTime(int hour, int min)
    {
        int num = this.m_StartHour;
        if (num > hour)
        {
            return true;
        }
        if (num == hour && this.m_StartMinute > min)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only for times strictly after the finish. With a finish of 17:15, (17,16) returns true,
    /// while (17,15) returns false.
    /// </summary>
    public bool IsMoreThanFinishTime(int hour, int min)
    {
        int num = this.m_FinishHour;
        if (num < hour)
        {
            return true;
        }
        if (num == hour && this.m_FinishMinute < min)
        {
            return true;
        }
        return false;
    }
}
