/*
 * Provides the context objects that process-level rule, escalation and server-event code receive,
 * plus the server event instance that runs that code and acts on what it set. ExecServerEvent
 * builds a ServerEventContext and passes it to ProcessInstance.ExecuteExtender. Afterwards it
 * reads the context's Synchronous and goto flags to complete the event, leave it open on the
 * server list, or put the process in error. The contexts' GotoActivity methods push GotoActivity
 * and possibly ExpireAll state items onto the process instance, and may also expire activity
 * instances directly. The remotable contexts drop their references and disconnect from remoting
 * when disposed, so after Dispose their getters return null or throw.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SourceCode.KO
{

    /// <summary>
    /// Action-side context for a process escalation. It adds process-level jumps to what
    /// EscalationActionContextBase provides, and the m_ProcInst it uses is inherited from that
    /// base.
    /// </summary>
    public class ProcessEscalationActionContext : EscalationActionContextBase
    {
        /// <summary>
        /// GotoActivity checks this first; when it is true the call goes to ThrowLogMessage with
        /// message 28000, before any lookup or state push.
        /// </summary>
        internal bool m_GotoActivity = false;

        internal ProcessEscalationActionContext(ProcessEscalationInstance escinst)
          : base((EscalationInstanceBase)escinst)
        {
        }

        /// <summary>
        /// Pushes a jump to the named activity, then decides what to expire. A null or empty
        /// expireActivity pushes an ExpireAll item; otherwise every current instance of that
        /// activity is expired at once with Expire(false). For example, GotoActivity("Review",
        /// "Approve") pushes GotoActivity for Review and expires all Approve instances now, while
        /// GotoActivity("Review", "") pushes GotoActivity and then ExpireAll.
        /// </summary>
        public void GotoActivity(string name, string expireActivity)
        {
            if (m_GotoActivity)
                K2Server.GetLogger().ThrowLogMessage("ProcessEscalationActionContext.GotoActivity", 28000L, (string[])null);

            // The target is looked up in the process definition, not among running instances, so
            // an activity that has not run yet can still be a target.
            Activity activity = m_ProcInst.m_Process.m_Activities.Find(name);

            if (activity == null)
                K2Server.GetLogger().ThrowLogMessage("ProcessEscalationActionContext.GotoActivity", 25224L, new string[1]
                {
                    name
                });
            m_ProcInst.PushState(new K2StateItem(State.GotoActivity, activity, activity.m_ID));

            if (string.IsNullOrEmpty(expireActivity))
            {
                m_ProcInst.PushState(new K2StateItem(State.ExpireAll, null, 0));
            }
            else
            {
                // Find returns null when no instance of expireActivity exists, and that case goes
                // to ThrowLogMessage after the GotoActivity item has already been pushed. A
                // non-null empty array expires nothing and reports nothing.
                ActivityInstance[] activityInstanceArray = m_ProcInst.m_ActInsts.Find(expireActivity);
                if (activityInstanceArray != null)
                {
                    int index = 0;
                    if (0 < activityInstanceArray.Length)
                    {
                        do
                        {
                            // Each instance is expired here directly, whereas the ExpireAll branch
                            // above only pushes a state item.
                            activityInstanceArray[index].Expire(false);
                            ++index;
                        }
                        while (index < activityInstanceArray.Length);
                    }
                }
                else
                    K2Server.GetLogger().ThrowLogMessage("ProcessEscalationActionContext.GotoActivity", 25224L, new string[1]
                    {
                          expireActivity
                    });
            }
        }

        /// <summary>
        /// The empty string sends this overload down the ExpireAll branch, so it always pushes
        /// ExpireAll after the GotoActivity item.
        /// </summary>
        public void GotoActivity(string name)
        {
            GotoActivity(name, string.Empty);
        }

        /// <summary>
        /// ReleaseReferences is empty in this class, so the only effect here is suppressing
        /// finalization.
        /// </summary>
        private void DisposeManaged()
        {
            this.ReleaseReferences();
            System.GC.SuppressFinalize(this);
        }

        private void ReleaseReferences()
        {
        }

        /// <summary>
        /// Both branches call base.Dispose from a finally block, so the base context is released
        /// even if the local step throws; the flag is passed on unchanged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeManaged();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.ReleaseReferences();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }

    /// <summary>
    /// Rule-side escalation context that adds only the disposal chain to EscalationRuleContextBase.
    /// Its constructor is internal, so only server code creates one.
    /// </summary>
    public class ProcessEscalationRuleContext : EscalationRuleContextBase
    {
        internal ProcessEscalationRuleContext(ProcessEscalationInstance escinst)
          : base((EscalationInstanceBase)escinst)
        {
        }

        private void DisposeManaged()
        {
            this.ReleaseReferences();
            System.GC.SuppressFinalize(this);
        }

        private void ReleaseReferences()
        {
        }

        /// <summary>
        /// Same ordering as the action context: local release first, then base.Dispose in a finally
        /// block.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeManaged();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.ReleaseReferences();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }

    /// <summary>
    /// Remotable context given to process finish-rule code. It exposes the process instance and its
    /// string table, and lets the rule redirect the process through GotoActivity. Unlike the
    /// escalation and server-event contexts, it pushes no ExpireAll item and expires nothing.
    /// </summary>
    public class ProcessFinishRuleContext : MarshalByRefObject, IDisposable
    {
        internal ProcessInstance m_ProcInst;

        public ProcessInstance ProcessInstance
        {
            get
            {
                return m_ProcInst;
            }
        }

        /// <summary>
        /// Dereferences m_ProcInst on every read, so once Dispose has cleared that field this
        /// getter throws NullReferenceException.
        /// </summary>
        public StringTable StringTable
        {
            get
            {
                return m_ProcInst.m_Process.m_StringTable;
            }
        }

        /// <summary>
        /// Only the GotoActivity state item is pushed. An unknown name goes to ThrowLogMessage with
        /// the name as its single argument, ahead of the push.
        /// </summary>
        public void GotoActivity(string name)
        {
            Activity activity = m_ProcInst.m_Process.m_Activities.Find(name);
            if (activity == null)
                K2Server.GetLogger().ThrowLogMessage("ProcessFinishRuleContext.GotoActivity", 25224L, new string[1]
                {
                    name
                });

            m_ProcInst.PushState(new K2StateItem(State.GotoActivity, activity, activity.m_ID));
        }

        /// <summary>
        /// With leases turned off this returns null, which in .NET Remoting gives the object an
        /// unlimited lifetime; it then stays reachable until ReleaseReferences calls
        /// RemotingServices.Disconnect. With leases on, the default lease applies.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        /// <summary>
        /// Internal, so rule code receives the context rather than creating one.
        /// </summary>
        internal ProcessFinishRuleContext(ProcessInstance ProcInst)
        {
            m_ProcInst = ProcInst;
        }

        private void DisposeManaged()
        {
            this.ReleaseReferences();
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the process reference and disconnects the object from remoting, so remote proxies
        /// held by rule code stop working after disposal. Disconnect runs on both dispose paths.
        /// </summary>
        private void ReleaseReferences()
        {
            if (m_ProcInst != null)
                m_ProcInst = (ProcessInstance)null;
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// The disposing path goes through DisposeManaged, which also suppresses finalization; the
        /// other path only releases references. Both end in ReleaseReferences.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.ReleaseReferences();
            }
        }

        /// <summary>
        /// Public entry point, and it always takes the disposing path.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Remotable context given to process start-rule code. The rule reads the process instance and
    /// string table and can set Start and Message, which stay available to server code through the
    /// internal m_Start and m_Message fields.
    /// </summary>
    public class ProcessStartRuleContext : MarshalByRefObject, IDisposable
    {
        internal ProcessInstance m_ProcInst;
        internal bool m_Start;
        internal string m_Message;

        public ProcessInstance ProcessInstance
        {
            get
            {
                return m_ProcInst;
            }
        }

        public bool Start
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_Start;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_Start = value;
            }
        }

        public string Message
        {
            get
            {
                return m_Message;
            }
            set
            {
                m_Message = value;
            }
        }

        public StringTable StringTable
        {
            get
            {
                return m_ProcInst.m_Process.m_StringTable;
            }
        }

        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        /// <summary>
        /// Start begins as true and Message as empty, so a rule that touches neither leaves these
        /// defaults in place.
        /// </summary>
        internal ProcessStartRuleContext(ProcessInstance ProcInst)
        {
            m_ProcInst = ProcInst;
            m_Start = true;
            m_Message = string.Empty;
        }

        private void DisposeManaged()
        {
            this.ReleaseReferences();
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Same teardown as the finish context. After it, StringTable throws because it
        /// dereferences the cleared m_ProcInst.
        /// </summary>
        private void ReleaseReferences()
        {
            if (m_ProcInst != null)
                m_ProcInst = (ProcessInstance)null;
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.ReleaseReferences();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Event instance for server events. Its only addition is ExecServerEvent, which runs the
    /// event's code inside a ServerEventContext and records the outcome on the event, its activity
    /// instance destination and the process instance.
    /// </summary>
    internal class ServerEventInstance : EventInstance
    {
        public ServerEventInstance(ProcessInstance procInst, ActivityInstanceDestination actInstDest, Event eventDescriptor) : base(procInst, actInstDest, eventDescriptor)
        {
        }

        public ServerEventInstance(ActivityInstanceDestination actInstDest) : base(actInstDest)
        {
        }

        /// <summary>
        /// Either parks the event for debugging or runs its code and sets the status from the
        /// result. The status is Completed when the code leaves Synchronous true, Active when the
        /// code sets it false, and Error when ExecuteExtender returns false.
        /// </summary>
        public void ExecServerEvent()
        {
            EventInstStatus status = m_Status;
            // An event already Expired or Completed is left untouched, so a repeated call does not
            // run its code a second time.
            if (status == EventInstStatus.Expired || status == EventInstStatus.Completed)
                return;

            // All three numeric debug-status checks must hold, including the event's own status
            // still being 0. In that case the event is not run now: the activity instance is set
            // to Debug and a ServerEvent state item for this event is added to the runtime state.
            if ((int)m_ProcInst.m_DebugStatus <= 3 && (int)this.ActivityInstanceDestination.ActivityInstance.m_DebugStatus >= 4 && (int)m_DebugStatus == 0)
            {
                this.ActivityInstanceDestination.ActivityInstance.SetStatus(ActInstStatus.Debug);
                this.ActivityInstanceDestination.ActivityInstance.m_DebugStatus = ActivityDebugStatus.StepEvent;
                // The end of the normal path tests for StepExtender to decide whether to hand the
                // current state item back in m_DebugResult.
                m_DebugStatus = EventDebugStatus.StepExtender;
                ProcessInstance procInst = m_ProcInst;
                // The process's current debug status is saved in m_PrevDebugStatus before it is
                // overwritten with Return.
                procInst.m_PrevDebugStatus = procInst.m_DebugStatus;
                m_ProcInst.m_DebugStatus = ProcessDebugStatus.Return;
                m_ProcInst.m_RuntimeData.m_State.Add(new K2StateItem(State.ServerEvent, this, ID), 0);
            }
            else
            {
                // Only a StepOut process clears the activity's debug status; other debug modes
                // leave it as it is.
                if (m_ProcInst.m_DebugStatus == ProcessDebugStatus.StepOut)
                    this.ActivityInstanceDestination.ActivityInstance.m_DebugStatus = ActivityDebugStatus.Empty;

                Eventing.EventInstanceEvents.EventStartedEvent(this);

                // The start date uses this timestamp, and the finish date is read separately after
                // the code runs. The two therefore differ by the time ExecuteExtender took.
                DateTime now = DateTime.Now;

                SetStartDate(now);
                // The six log arguments come in a fixed order: event name, event instance id,
                // activity name, activity instance id, process name, process instance id.
                string[] s = new string[6]
                {
                    m_Event.Name,
                    ID.ToString(),
                    m_Event.Activity.Name,
                    ActivityInstanceDestination.ActivityInstance.ID.ToString(),
                    m_ProcInst.m_Process.Name,
                    m_ProcInst.m_ID.ToString()
                };

                K2Server.GetLogger().LogMessage("ProcessInstance.ExecServerEvent", 25020L, s);

                // A new context is built for each run and disposed in the finally block, so event
                // code must not keep it beyond the call. It starts with Synchronous true and both
                // the goto and expire flags false.
                ServerEventContext context = new ServerEventContext(this);
                try
                {
                    Event eventDescriptor = this.m_Event;
                    // The event's code, name and m_Exception are passed with the context; a false
                    // result sends the event to the Error branch below.
                    if (m_ProcInst.ExecuteExtender(eventDescriptor.m_Code, State.ServerEvent, ContextType.ServerEvent, context, m_ID, eventDescriptor.m_Name, eventDescriptor.m_Exception))
                    {
                        // Synchronous stays true unless the event code clears it, so the usual
                        // outcome is Completed. False leaves the event Active on the server list.
                        this.SetStatus(!context.m_Synchronous ? EventInstStatus.Active : EventInstStatus.Completed);
                        if (this.Status == EventInstStatus.Completed)
                        {
                            DateTime time = DateTime.Now;
                            this.SetFinishDate(time);
                            // When the code called ServerEventContext.GotoActivity, that method
                            // has already pushed the jump, so the normal next-activity item is not
                            // added and only the pushed jump applies.
                            if (!context.m_GotoActivity)
                                this.m_ProcInst.AddNextActivityItem(this.m_Event, this.m_ActInstDest);

                            string auditMessage = string.Format(Global.m_RM.GetString("EventFinished"), m_Event.m_Name);
                            this.m_ProcInst.AddActAudit(this.m_ActInstDest.m_ActInst.m_ID, auditMessage);

                            Eventing.EventInstanceEvents.EventCompletedEvent(this);
                        }
                        else
                        {
                            // An Active event becomes an open item. A ServerItem is added to the
                            // server list holding the destination id, event id, process field id,
                            // activity field id, destination field id and the VerifyCredentials
                            // flag, and the process's open-item count grows by one.
                            this.m_EventListType = EventListType.Open;
                            ActivityInstanceDestination destination = this.m_ActInstDest;
                            this.m_ProcInst._ServerList.Add(new ServerItem(this.m_ActInstDest.m_ID, this.m_ID, this.m_ProcInst._FieldID, destination.m_ActInst.m_FieldID, destination.m_FieldID, context.m_VerifyCredentials));
                            this.m_ProcInst.AddOpenItems(1);

                            Eventing.EventInstanceEvents.EventActiveEvent(this);
                        }
                    }
                    else
                    {
                        // On failure the event gets an Error status and a finish date, the process
                        // is put in its error state, and EventCompletedEvent is still raised as on
                        // the success path.
                        this.SetStatus(EventInstStatus.Error);
                        DateTime time = DateTime.Now;
                        this.SetFinishDate(time);
                        this.m_ProcInst.SetErrorState();

                        Eventing.EventInstanceEvents.EventCompletedEvent(this);
                    }
                    // Logged for every outcome after the branch, with the final status name as the
                    // last argument.
                    s = new string[5]
                    {
                        m_ProcInst.m_Process.Name,
                        m_ProcInst.m_ID.ToString(),
                        m_Event.Name,
                        "ServerEvent",
                        ((EventInstStatus) Status).ToString()
                    };
                    K2Server.GetLogger().LogMessage("ProcessInstance.ExecServerEvent", 25170L, s);
                    // Outside step-extender debugging the method returns here, and the finally
                    // block still disposes the context.
                    if (m_DebugStatus != EventDebugStatus.StepExtender)
                        return;
                    m_DebugStatus = EventDebugStatus.Return;
                    ProcessInstance procInst = m_ProcInst;
                    // In step-extender mode the event's debug status moves to Return and the
                    // current runtime state item is copied into the process's m_DebugResult.
                    procInst.m_DebugResult = m_ProcInst.m_RuntimeData.m_StateItem;
                }
                finally
                {
                    // Runs on every path, including when ExecuteExtender throws; that exception
                    // then propagates to the caller after the context is disposed.
                    if (context != null)
                        ((IDisposable)context).Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Remotable context given to server event code. Besides read-only access to the process,
    /// destination, event and serial number, it carries flags the code sets (Synchronous,
    /// VerifyCredentials) and flags set by its own GotoActivity and ExpireActivity. ExecServerEvent
    /// reads these after the code returns.
    /// </summary>
    public class ServerEventContext : MarshalByRefObject, IDisposable
    {
        internal ProcessInstance m_ProcInst;
        internal ActivityInstanceDestination m_ActInstDest;
        internal EventInstance m_EventInst;
        /// <summary>
        /// Set in the constructor from the process instance id plus either the destination id or
        /// the event instance id.
        /// </summary>
        internal string m_SerialNumber;
        internal bool m_Synchronous;
        /// <summary>
        /// ExecServerEvent copies this into the ServerItem in its Active branch.
        /// </summary>
        internal bool m_VerifyCredentials;
        internal bool m_ExpireActivity;
        /// <summary>
        /// Set by GotoActivity; ExecServerEvent reads it to skip adding the normal next-activity
        /// item.
        /// </summary>
        internal bool m_GotoActivity;

        public ProcessInstance ProcessInstance
        {
            get
            {
                return this.m_ProcInst;
            }
        }

        public ActivityInstanceDestination ActivityInstanceDestination
        {
            get
            {
                return this.m_ActInstDest;
            }
        }

        public EventInstance EventInstance
        {
            get
            {
                return this.m_EventInst;
            }
        }

        /// <summary>
        /// Goes through m_EventInst, so it throws once Dispose has cleared that field.
        /// </summary>
        public Event Event
        {
            get
            {
                return this.m_EventInst.m_Event;
            }
        }

        public string SerialNumber
        {
            get
            {
                return this.m_SerialNumber;
            }
        }

        public bool Synchronous
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_Synchronous;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_Synchronous = value;
            }
        }

        public bool VerifyCredentials
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_VerifyCredentials;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_VerifyCredentials = value;
            }
        }

        public StringTable StringTable
        {
            get
            {
                return this.m_ProcInst.m_Process.m_StringTable;
            }
        }

        /// <summary>
        /// Pushes a jump to the named activity. Then it either pushes ExpireAll or, when expireAll
        /// is false, expires every instance of the activity this event belongs to, not of the
        /// target. For example, an event in activity Approve calling GotoActivity("Review", false)
        /// pushes GotoActivity for Review and expires all Approve instances at once with
        /// Expire(false).
        /// </summary>
        public void GotoActivity(string name, [MarshalAs(UnmanagedType.U1)] bool expireAll)
        {
            Activity activity = this.m_ProcInst.m_Process.m_Activities.Find(name);
            if (activity == null)
                K2Server.GetLogger().ThrowLogMessage("ServerEventContext.GotoActivity", 25224L, new string[1]
                {
                    name
                });
            this.m_ProcInst.PushState(new K2StateItem(State.GotoActivity, activity, activity.m_ID));
            if (expireAll)
            {
                this.m_ProcInst.PushState(new K2StateItem(State.ExpireAll, null, 0));
            }
            else
            {
                // Unlike ExpireActivity, a null result here is not reported; nothing is expired.
                ActivityInstance[] activityInstanceArray = this.m_ProcInst.m_ActInsts.Find(this.m_ActInstDest.m_ActInst.m_Activity.m_Name);
                if (activityInstanceArray != null)
                {
                    int index = 0;
                    if (0 < activityInstanceArray.Length)
                    {
                        do
                        {
                            activityInstanceArray[index].Expire(false);
                            ++index;
                        }
                        while (index < activityInstanceArray.Length);
                    }
                }
            }
            // Set on both branches once the jump has been pushed.
            this.m_GotoActivity = true;
        }

        /// <summary>
        /// Defaults to expiring everything, the same default the escalation action context reaches
        /// through an empty expireActivity.
        /// </summary>
        public void GotoActivity(string name)
        {
            this.GotoActivity(name, true);
        }

        /// <summary>
        /// Expires every current instance of the named activity with Expire(true), whereas
        /// GotoActivity uses Expire(false). A null result goes to ThrowLogMessage; an empty array
        /// expires nothing but still sets m_ExpireActivity.
        /// </summary>
        public void ExpireActivity(string name)
        {
            ActivityInstance[] activityInstanceArray = this.m_ProcInst.m_ActInsts.Find(name);
            if (activityInstanceArray != null)
            {
                int index = 0;
                if (0 < activityInstanceArray.Length)
                {
                    do
                    {
                        activityInstanceArray[index].Expire(true);
                        ++index;
                    }
                    while (index < activityInstanceArray.Length);
                }
            }
            else
                K2Server.GetLogger().ThrowLogMessage("ServerEventContext.ExpireActivity", 25224L, new string[1]
                {
          name
                });
            this.m_ExpireActivity = true;
        }

        /// <summary>
        /// Same lease rule as the rule contexts: null lifetime when leases are turned off.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        /// <summary>
        /// Starts with Synchronous true and the other flags false before event code sees the
        /// context. For definitions not flagged m_IsOldProcDef, the serial number comes from
        /// GetActivityKey(process id, destination id), so every event in one destination shares it.
        /// Otherwise it comes from GetEventKey(process id, event instance id) and varies per event
        /// instance.
        /// </summary>
        internal ServerEventContext(EventInstance EventInst)
        {
            m_ProcInst = EventInst.m_ProcInst;
            m_ActInstDest = EventInst.m_ActInstDest;
            m_EventInst = EventInst;
            m_SerialNumber = null;
            m_Synchronous = true;
            m_VerifyCredentials = false;
            m_ExpireActivity = false;
            m_GotoActivity = false;
            ProcessInstance procInst = EventInst.m_ProcInst;
            if (!(procInst).m_Process.m_IsOldProcDef)
                m_SerialNumber = Module1.GetActivityKey(procInst.m_ID, this.m_ActInstDest.m_ID);
            else
                m_SerialNumber = Module1.GetEventKey(procInst.m_ID, EventInst.m_ID);
        }

        private void DisposeManaged()
        {
            this.ReleaseReferences();
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops all three references and disconnects from remoting. After this, the getters that
        /// dereference m_ProcInst or m_EventInst throw.
        /// </summary>
        private void ReleaseReferences()
        {
            if (m_ProcInst != null)
                m_ProcInst = (ProcessInstance)null;
            if (m_ActInstDest != null)
                m_ActInstDest = (ActivityInstanceDestination)null;
            if (m_EventInst != null)
                m_EventInst = (EventInstance)null;
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.ReleaseReferences();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

}
