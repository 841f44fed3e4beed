/*
 * Tracks one run of an event for an activity instance destination. It holds status, dates,
 * priority, expected duration, the list it sits on, a succeeding rule result and its escalation
 * instances. Complete, Expire and Remove take an active instance out of play. Each lowers the
 * process instance's open-item count once and handles its list entry in its own way. The setters
 * only record values and raise m_Modified. Save writes a fixed layout with the event stored by ID,
 * Load reads it back in the same order, and IsSerializable lets the owning collection skip
 * finished instances.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using SourceCode.Workflow.Runtime;
using Runt = SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
    public class EventInstance : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// m_Serialized and m_Modified are not archived. Load and SetSaved mark the instance as
        /// saved, and the setters raise m_Modified.
        /// </summary>
        internal bool m_Serialized;
        internal bool m_Modified;
        internal int m_ID;         // Serialized
        internal EventInstStatus m_Status;   // Serialized
        internal DateTime m_StartDate;  // Serialized
        internal DateTime m_FinishDate;  // Serialized
        internal int m_Priority;   // Serialized
        internal int m_ExpectedDuration;  // Serialized
        internal ProcessInstance m_ProcInst;
        internal ActivityInstanceDestination m_ActInstDest;
        internal Event m_Event;   // Serialized
        internal EventListType m_EventListType;  // Serialized
        internal EventEscalationInstances m_EscInsts;  // Serialized
        internal SucceedingRuleResult m_SucceedingRuleResult; // Serialized
        internal EventDebugStatus m_DebugStatus;

        public int ID
        {
            get
            {
                return m_ID;
            }
        }

        public EventInstStatus Status
        {
            get
            {
                return m_Status;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return m_StartDate;
            }
        }

        public DateTime FinishDate
        {
            get
            {
                return m_FinishDate;
            }
        }

        public int Priority
        {
            get
            {
                return m_Priority;
            }
            set
            {
                m_Priority = value;
                m_Modified = true;
            }
        }

        public int ExpectedDuration
        {
            get
            {
                return m_ExpectedDuration;
            }
            set
            {
                m_ExpectedDuration = value;
                m_Modified = true;
            }
        }

        public ProcessInstance ProcessInstance
        {
            get
            {

                return m_ProcInst;
            }
        }

        public ActivityInstanceDestination ActivityInstanceDestination
        {
            get
            {
                return m_ActInstDest;
            }
        }

        public Event Event
        {
            get
            {
                return m_Event;
            }
        }

        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
            {
                return base.InitializeLifetimeService();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Starts from an event definition and takes its default priority and expected duration.
        /// The ID stays 0, the status stays Empty and both dates hold the current time until they
        /// are set.
        /// </summary>
        internal EventInstance(ProcessInstance pi, ActivityInstanceDestination aid, Event e)
        {
            m_Serialized = false;
            m_Modified = false;
            m_ID = 0;
            m_Status = EventInstStatus.Empty;
            m_StartDate = DateTime.Now;
            m_FinishDate = DateTime.Now;
            m_Priority = e.m_Priority;
            m_ExpectedDuration = e.m_ExpectedDuration;
            m_ProcInst = pi;
            m_ActInstDest = aid;
            m_Event = e;
            m_EventListType = EventListType.None;
            m_SucceedingRuleResult = SourceCode.KO.SucceedingRuleResult.Empty;
            m_DebugStatus = EventDebugStatus.Empty;
            m_EscInsts = new EventEscalationInstances(this);
        }

        /// <summary>
        /// Used before Load: the event stays null until the archive supplies its ID. The process
        /// instance is reached through the destination's activity instance, so aid and its
        /// m_ActInst must not be null.
        /// </summary>
        internal EventInstance(ActivityInstanceDestination aid)
        {
            m_Serialized = false;
            m_Modified = false;
            m_ID = 0;
            m_Status = EventInstStatus.Empty;
            m_StartDate = DateTime.Now;
            m_FinishDate = DateTime.Now;
            m_Priority = 0;
            m_ExpectedDuration = 0;
            m_ProcInst = aid.m_ActInst.m_ProcInst;
            m_ActInstDest = aid;
            m_Event = null;
            m_EventListType = EventListType.None;
            m_SucceedingRuleResult = SourceCode.KO.SucceedingRuleResult.Empty;
            m_DebugStatus = EventDebugStatus.Empty;
            m_EscInsts = new EventEscalationInstances(this);
        }

        private void DisposeUnmanaged()
        {
            DisposeManaged();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the escalation instances are disposed; the process instance, destination and event
        /// are just released.
        /// </summary>
        private void DisposeManaged()
        {
            if (m_ProcInst != null)
            {
                m_ProcInst = null;
            }
            if (m_ActInstDest != null)
            {
                m_ActInstDest = null;
            }
            if (m_Event != null)
            {
                m_Event = null;
            }
            if (m_EscInsts != null)
            {
                m_EscInsts.Dispose();
                m_EscInsts = null;
            }
            RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// Completed and expired instances report false, so the owning collection leaves them out
        /// when saving and drops them when loading.
        /// </summary>
        internal bool IsSerializable
        {
            get
            {
                switch (m_Status)
                {
                    case EventInstStatus.Completed:
                    case EventInstStatus.Expired:
                        return false;
                    default:
                        return true;
                }
            }
        }

        internal void SetSaved()
        {
            m_Serialized = true;
            m_Modified = false;
        }

        /// <summary>
        /// Layout: ID, event ID (0 when there is none), status byte, start, finish, priority,
        /// expected duration, list type byte, rule result byte, then the escalations.
        /// </summary>
        internal void Save(ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddInt32((m_Event != null ? m_Event.m_ID : 0));
            ar.AddByte((byte)m_Status);
            ar.AddDateTime(m_StartDate);
            ar.AddDateTime(m_FinishDate);
            ar.AddInt32(m_Priority);
            ar.AddInt32(m_ExpectedDuration);
            ar.AddByte((byte)m_EventListType);
            ar.AddByte((byte)m_SucceedingRuleResult);
            m_EscInsts.Save(ar);
        }

        /// <summary>
        /// Reads what Save wrote, finding the event by its ID in the destination's activity.
        /// </summary>
        internal void Load(ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            int eventID = ar.GetInt32();
            // An event ID of 0 gives a null m_Event without any lookup.
            m_Event = (eventID != 0 ? m_ActInstDest.m_ActInst.m_Activity.m_Events.Find(eventID) : null);
            m_Status = (EventInstStatus)ar.GetByte();
            m_StartDate = ar.GetDateTime();
            m_FinishDate = ar.GetDateTime();
            m_Priority = ar.GetInt32();
            m_ExpectedDuration = ar.GetInt32();
            m_EventListType = (EventListType)ar.GetByte();
            m_SucceedingRuleResult = (SucceedingRuleResult)ar.GetByte();
            m_EscInsts.Load(ar);
            m_Serialized = true;
            m_Modified = false;
        }

        /// <summary>
        /// Acts only on an Active instance, so repeated calls do nothing. Only a server-list entry
        /// is taken off its list here; worklist and IPC entries stay, unlike in Expire.
        /// </summary>
        internal void Complete()
        {
            if (m_Status == EventInstStatus.Active)
            {
                m_ProcInst.AddOpenItems(-1);
                CompleteEventList();
                for (int i = 0; i < m_EscInsts.Count; i++)
                {
                    m_EscInsts[i].Expire();
                }
                m_Status = EventInstStatus.Completed;
                m_FinishDate = DateTime.Now;
                m_Modified = true;
            }
        }

        /// <summary>
        /// An Error instance is expired too, but only an Active one lowers the open-item count and
        /// is taken off its list.
        /// </summary>
        internal void Expire()
        {
            if (m_Status == EventInstStatus.Active || m_Status == EventInstStatus.Error)
            {
                if (m_Status == EventInstStatus.Active)
                {
                    m_ProcInst.AddOpenItems(-1);
                    RemoveEventList();
                }
                for (int i = 0; i < m_EscInsts.Count; i++)
                {
                    m_EscInsts[i].Expire();
                }
                m_Status = EventInstStatus.Expired;
                m_FinishDate = DateTime.Now;
                m_Modified = true;
            }
        }

        /// <summary>
        /// Unlike Expire, this leaves the finish date and escalations untouched, and it runs the
        /// list removal for every status, not just Active.
        /// </summary>
        internal void Remove()
        {
            if (m_Status == EventInstStatus.Active)
            {
                m_Status = EventInstStatus.Expired;
                m_Modified = true;
                m_ProcInst.AddOpenItems(-1);
            }
            RemoveEventList();
        }

        /// <summary>
        /// Changes only the status, without touching the open-item count or any list, unlike
        /// Complete and Expire.
        /// </summary>
        internal void SetStatus(EventInstStatus Status)
        {
            m_Status = Status;
            m_Modified = true;
        }

        internal void SetStartDate(DateTime StartDate)
        {
            m_StartDate = StartDate;
            m_Modified = true;
        }

        internal void SetFinishDate(DateTime FinishDate)
        {
            m_FinishDate = FinishDate;
            m_Modified = true;
        }

        /// <summary>
        /// Worklist and server-list entries are removed at once. An IPC entry only has its ID
        /// queued in the process instance's _RemoveIPCEventInsts, and None needs no work.
        /// </summary>
        internal void RemoveEventList()
        {
            switch (m_EventListType)
            {
                case EventListType.Worklist:
                    m_ProcInst._Worklist.RemoveEventInst(this);
                    break;

                case EventListType.ServerList:
                    m_ProcInst._ServerList.RemoveEventInst(this);
                    break;

                case EventListType.IPCList:
                    m_ProcInst._RemoveIPCEventInsts.Add(m_ID);
                    break;
            }
        }

        internal void CompleteEventList()
        {
            if (m_EventListType == EventListType.ServerList)
            {
                m_ProcInst._ServerList.RemoveEventInst(this);
            }
        }

        internal SucceedingRuleResult SucceedingRuleResult
        {
            get
            {
                return m_SucceedingRuleResult;
            }
            set
            {
                m_SucceedingRuleResult = value;
                m_Modified = true;
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeUnmanaged();
            }
            else
            {
                DisposeManaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
