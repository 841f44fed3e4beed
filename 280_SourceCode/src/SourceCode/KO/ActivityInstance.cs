/*
 * Models one running instance of a workflow activity inside a process instance. It holds the
 * instance's status, dates, rule results and its child collections: destinations, escalation
 * instances, worklist slots, outcomes and data and XML fields. ExecPreActivity drives the
 * instance. It runs the preceding rule, then the start rule, and then either parks the instance as
 * Waiting until its start date or calls ExecActivity. ExecActivity runs the destination rule, sets
 * up escalations and queues each destination on the process instance. Any rule step can pause for
 * the debugger by setting the process debug status to Return and pushing a Debug state item; every
 * caller returns true as soon as it sees Return. Complete and SetExpired end the instance, and
 * Save and Load persist it with m_Modified and m_Serialized tracking unsaved changes.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;

#region SourceCode Using Statements
using SourceCode.Logging;
using SourceCode.Workflow.Management;
using SourceCode.KO.Eventing;
#endregion

namespace SourceCode.KO
{
    public partial class ActivityInstance : MarshalByRefObject, IDisposable
    {
        #region Properties
        /// <summary>
        /// Returning null gives this remoting object an infinite lifetime, so it stays reachable
        /// until InternalDispose disconnects it; a normal lease is used only when the server's
        /// lease flag is set.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases == true)
                return base.InitializeLifetimeService();

            return null;
        }
        public int ID
        {
            get
            {
                return m_ID;
            }
        }
        public ActInstStatus Status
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
        /// <summary>
        /// The setter marks the instance modified so the change is picked up by the next save;
        /// ExpectedDuration below follows the same rule.
        /// </summary>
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
        /// <summary>
        /// An m_Slots of zero means "one slot per destination": for example, with m_Slots 0 and
        /// three destinations this returns 3, while SetSlots(2) makes it return 2 whatever the
        /// destination count.
        /// </summary>
        public int Slots
        {
            get
            {
                if (m_Slots != 0)
                    return m_Slots;
                else
                    return m_Destinations.Count;
            }
        }
        /// <summary>
        /// The U1 marshalling attributes on this and the other bool members make the value cross
        /// interop boundaries as a single byte.
        /// </summary>
        public bool DynamicQueues
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_DynamicQueues;
            }
        }
        public bool ResolveQueuesToUsers
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_ResolveQueuesToUsers;
            }
        }
        /// <summary>
        /// Reads the activity definition, so it needs m_Activity assigned; it is true only for the
        /// AdhocParentActivity type.
        /// </summary>
        public bool SingleInstance
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return Activity.m_Type == ActivityType.AdhocParentActivity;
            }
        }
        /// <summary>
        /// ParallelSerialActivity counts as both serial here and slot-based in SlotInstance below,
        /// so both flags can be true at once.
        /// </summary>
        public bool SerialInstance
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (Activity.m_Type == ActivityType.SerialActivity || Activity.m_Type == ActivityType.ParallelSerialActivity);
            }
        }

        public bool SlotInstance
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (Activity.m_Type == ActivityType.ParallelActivity || Activity.m_Type == ActivityType.ParallelSerialActivity);
            }
        }
        public ProcessInstance ProcessInstance
        {
            get
            {
                return m_ProcInst;
            }
        }
        /// <summary>
        /// The line instance is resolved lazily from m_FinishLineInstID through the process
        /// instance's cache, so after Load only the ID is needed; an ID of zero means there is no
        /// finish line and null is returned.
        /// </summary>
        public LineInstance FinishLineInstance
        {
            get
            {
                if ((m_FinishLineInst == null) && (m_FinishLineInstID != 0))
                    m_FinishLineInst = this.ProcessInstance.GetCachedLineInstance(m_FinishLineInstID);

                return m_FinishLineInst;
            }
            // Keeps the stored ID in step with the reference whenever a non-null line is assigned,
            // so Save writes the right ID.
            internal set
            {
                m_FinishLineInst = value;
                if ((object)m_FinishLineInst != null)
                    m_FinishLineInstID = m_FinishLineInst.ID;
            }
        }
        public ActivityInstanceDestinations Destinations
        {
            get
            {
                return m_Destinations;
            }
        }
        public Activity Activity
        {
            get
            {
                return m_Activity;
            }
        }
        /// <summary>
        /// The first access to either DataFields or XmlFields loads both sets from storage under
        /// m_FieldID and then overlays the activity's field definitions. It then sets the shared
        /// m_FieldsLoaded flag, so the other property does not load again.
        /// </summary>
        public DataFields DataFields
        {
            get
            {
                if (!m_FieldsLoaded)
                {
                    K2Sql.LoadFields(m_ProcInst, 2, m_FieldID, m_DataFields, m_XmlFields);
                    m_DataFields.CopyFromDef(m_ProcInst, m_Activity.m_DataFieldDefs);
                    m_XmlFields.CopyFromDef(m_ProcInst, m_Activity.m_XmlFieldDefs);
                    m_FieldsLoaded = true;
                }
                return m_DataFields;
            }
        }
        /// <summary>
        /// Duplicates the loading in DataFields because both share one flag; a change to how fields
        /// load must be made in both getters.
        /// </summary>
        public XmlFields XmlFields
        {
            get
            {
                if (!m_FieldsLoaded)
                {
                    K2Sql.LoadFields(m_ProcInst, 2, m_FieldID, m_DataFields, m_XmlFields);
                    m_DataFields.CopyFromDef(m_ProcInst, m_Activity.m_DataFieldDefs);
                    m_XmlFields.CopyFromDef(m_ProcInst, m_Activity.m_XmlFieldDefs);
                    m_FieldsLoaded = true;
                }
                return m_XmlFields;
            }
        }
        public Slots WorklistSlots
        {
            get
            {
                return m_WorklistSlots;
            }
        }
        public OutcomeResults Outcomes
        {
            get
            {
                return m_Outcomes;
            }
        }

        /// <summary>
        /// Set once the instance has been written by SetSaved or read by Load.
        /// </summary>
        internal bool m_Serialized;
        /// <summary>
        /// Dirty flag: set by every setter and Set* method, cleared by SetSaved and at the end of
        /// Load.
        /// </summary>
        internal bool m_Modified;
        internal int m_ID;
        internal ActInstStatus m_Status;
        internal DateTime m_StartDate;
        internal DateTime m_FinishDate;
        internal int m_Priority;
        internal int m_ExpectedDuration;
        /// <summary>
        /// Zero means the Slots property falls back to the destination count.
        /// </summary>
        internal int m_Slots;
        internal bool m_DynamicQueues;
        internal bool m_ResolveQueuesToUsers;
        /// <summary>
        /// For each rule result, Empty or Error means the rule runs (again) the next time its Exec
        /// method is called; any other value skips it.
        /// </summary>
        internal PrecedingRuleResult m_PrecRuleResult;
        internal FinishRuleResult m_FinishRuleResult;
        internal StartRuleResult m_StartRuleResult;
        internal DestinationRuleResult m_DestRuleResult;
        internal bool m_FieldsLoaded;
        /// <summary>
        /// Storage key for this instance's fields; zero until CopyActFields allocates one or Load
        /// reads it.
        /// </summary>
        internal int m_FieldID;
        /// <summary>
        /// Tracks which debug step this activity has reached: Start, then StepPrecRule,
        /// StepStartRule and StepDestRule, each set just before the engine pauses.
        /// </summary>
        internal ActivityDebugStatus m_DebugStatus;
        internal Destinations m_SerialDests;
        internal ActivityInstanceDestinations m_Destinations;
        internal Activity m_Activity;
        internal ProcessInstance m_ProcInst;
        internal DataFields m_DataFields;
        internal XmlFields m_XmlFields;
        internal LineInstances m_StartLineInsts;
        internal Slots m_WorklistSlots;
        internal ActivityEscalationInstances m_EscInsts;
        internal OutcomeResults m_Outcomes;
        /// <summary>
        /// Stored by Expire(bool) and persisted with the instance.
        /// </summary>
        internal bool m_ContinueExecution;
        /// <summary>
        /// Kept alongside m_FinishLineInst so the reference can be rebuilt lazily from the cache
        /// after Load.
        /// </summary>
        internal int m_FinishLineInstID;
        /// <summary>
        /// Set by SetSaved once MustKeepState turns false; Load clears it again when the loaded
        /// outcomes report changes.
        /// </summary>
        private bool m_Archived;
        private LineInstance m_FinishLineInst;
        /// <summary>
        /// Guards the one-time scan in StartLineInsts.
        /// </summary>
        private bool m_StartLinesLoaded;
        /// <summary>
        /// Any status other than Completed or Expired keeps state. A finished instance keeps it
        /// only while one of its start line instances still must. The field is read directly, not
        /// through StartLineInsts, so only lines already loaded are checked.
        /// </summary>
        internal bool MustKeepState
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (m_Status != ActInstStatus.Completed && m_Status != ActInstStatus.Expired)
                    return true;

                if (m_StartLineInsts.Count == 0)
                    return false;

                foreach (LineInstance L_LineInstance in m_StartLineInsts)
                    if (L_LineInstance.MustKeepState == true)
                        return true;

                return false;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Seeds priority, duration and slot count from the activity definition. It sets
        /// ResolveQueuesToUsers to true, unlike the other constructor, and creates the child
        /// collections with this as owner so they exist before any Load.
        /// </summary>
        internal ActivityInstance(ProcessInstance ProcInst, Activity Act, LineInstance FinishLineInst)
        {
            m_ID = 0;
            m_Status = ActInstStatus.Empty;
            m_StartDate = m_FinishDate = DateTime.Now;
            m_Priority = Act.m_Priority;
            m_ExpectedDuration = Act.m_ExpectedDuration;
            m_Slots = Act.m_Slots;
            m_DynamicQueues = false;
            m_ResolveQueuesToUsers = true;
            m_Destinations = null;
            m_SerialDests = new Destinations();
            m_Activity = Act;
            m_ProcInst = ProcInst;
            m_StartLineInsts = new LineInstances(ProcInst);
            m_EscInsts = null;
            m_Serialized = false;
            m_Modified = false;
            m_PrecRuleResult = PrecedingRuleResult.Empty;
            m_StartRuleResult = StartRuleResult.Empty;
            m_DestRuleResult = DestinationRuleResult.Empty;
            m_FieldsLoaded = false;
            m_FieldID = 0;
            m_DataFields = new DataFields();
            m_XmlFields = new XmlFields();
            m_WorklistSlots = null;
            m_ContinueExecution = true;
            m_FinishLineInst = FinishLineInst;
            m_StartLinesLoaded = false;
            m_Destinations = new ActivityInstanceDestinations(this);
            m_EscInsts = new ActivityEscalationInstances(this);
            m_WorklistSlots = new Slots(this);
            m_Outcomes = new OutcomeResults(this);

            // Keeps the ID in step with the supplied finish line so the lazy getter and Save see
            // the same line.
            if ((object)m_FinishLineInst != null)
                m_FinishLineInstID = m_FinishLineInst.ID;
        }
        /// <summary>
        /// Leaves m_Activity null and the numeric settings at zero; members that read Activity or
        /// m_Activity need it assigned first, which Load does from the archive's activity ID.
        /// </summary>
        internal ActivityInstance(ProcessInstance ProcInst)
        {
            m_ID = 0;
            m_Status = ActInstStatus.Empty;
            m_StartDate = m_FinishDate = DateTime.Now;
            m_Priority = 0;
            m_ExpectedDuration = 0;
            m_Slots = 0;
            m_DynamicQueues = false;
            m_ResolveQueuesToUsers = false;
            m_Destinations = null;
            m_SerialDests = new Destinations();
            m_Activity = null;
            m_ProcInst = ProcInst;
            m_StartLineInsts = new LineInstances(ProcInst);
            m_EscInsts = null;
            m_Serialized = false;
            m_Modified = false;
            m_PrecRuleResult = PrecedingRuleResult.Empty;
            m_StartRuleResult = StartRuleResult.Empty;
            m_DestRuleResult = DestinationRuleResult.Empty;
            m_FieldsLoaded = false;
            m_FieldID = 0;
            m_DataFields = new DataFields();
            m_XmlFields = new XmlFields();
            m_WorklistSlots = null;
            m_ContinueExecution = true;
            m_FinishLineInst = null;
            m_StartLinesLoaded = false;
            m_Destinations = new ActivityInstanceDestinations(this);
            m_EscInsts = new ActivityEscalationInstances(this);
            m_WorklistSlots = new Slots(this);
            m_Outcomes = new OutcomeResults(this);
        }
        #endregion

        #region Destructors
        /// <summary>
        /// Both branches run InternalDispose; the disposing branch also suppresses finalization.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                DisposeAndSuppressFinalize();
            else
            {
                InternalDispose();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void DisposeAndSuppressFinalize()
        {
            InternalDispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Owned collections are disposed and cleared, while the activity, process instance and
        /// finish line are only dropped, not disposed. After this most members throw on null
        /// fields, so the instance must not be used again.
        /// </summary>
        private void InternalDispose()
        {
            if (m_SerialDests != null)
            {
                m_SerialDests.Dispose();
                m_SerialDests = null;
            }
            if (m_FinishLineInst != null)
                m_FinishLineInst = null;

            if (m_Destinations != null)
            {
                m_Destinations.Dispose();
                m_Destinations = null;
            }
            if (m_Activity != null)
                m_Activity = null;

            if (m_ProcInst != null)
                m_ProcInst = null;

            if (m_StartLineInsts != null)
            {
                m_StartLineInsts.Dispose();
                m_StartLineInsts = null;
            }
            if (m_EscInsts != null)
            {
                m_EscInsts.Dispose();
                m_EscInsts = null;
            }
            if (m_DataFields != null)
            {
                m_DataFields.Dispose();
                m_DataFields = null;
            }
            if (m_XmlFields != null)
            {
                m_XmlFields.Dispose();
                m_XmlFields = null;
            }
            if (m_WorklistSlots != null)
            {
                m_WorklistSlots.Dispose();
                m_WorklistSlots = null;
            }
            if (m_Outcomes != null)
            {
                m_Outcomes.Dispose();
                m_Outcomes = null;
            }
            // Disconnecting ends remote access to this object, which the null lease above would
            // otherwise keep alive.
            RemotingServices.Disconnect(this);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Rebuilds the destination set from scratch. It resets m_Slots to zero so Slots follows
        /// the new destination count, and restores the finish date to the start date. On failure
        /// the instance stays Empty with no destinations and false is returned.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ReplaceDestinations(Destinations destinations)
        {
            m_Slots = 0;
            foreach (ActivityInstanceDestination L_ActInstDest in m_Destinations)
                L_ActInstDest.Remove();
            // The loop only calls Remove on each destination; Clear then empties the collection
            // itself.
            m_Destinations.Clear();
            SetStatus(ActInstStatus.Empty);
            m_FinishDate = m_StartDate;
            // Only on success is the instance made Active and each new destination still in Empty
            // status queued as the next item for the process instance.
            bool L_bRetVal = m_ProcInst.CreateDestinations(this, destinations, null, true);
            if (L_bRetVal == true)
            {
                SetStatus(ActInstStatus.Active);
                foreach (ActivityInstanceDestination L_ActInstDest in m_Destinations)
                {
                    if (L_ActInstDest.Status == ActInstDestStatus.Empty)
                        m_ProcInst.AddNextActivityItem(null, L_ActInstDest);
                }
            }
            return L_bRetVal;
        }
        /// <summary>
        /// Runs the activity's finish rule through the process instance's extender. On success it
        /// records True or False from the context, logs the result and completes the instance. On
        /// failure it records Error and puts the process instance into its error state. The
        /// activity-completed event fires in the finally block on every path, including a thrown
        /// exception, and the context is disposed there.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ExecFinishRule()
        {
            ActivityFinishRuleContext L_FinishRuleContext = new ActivityFinishRuleContext(this);

            FinishRuleEvents.FinishRuleStartedEvent(L_FinishRuleContext);

            try
            {
                string[] L_LogValues1 = new string[4];
                L_LogValues1[0] = m_Activity.Name;
                L_LogValues1[1] = ID.ToString();
                L_LogValues1[2] = m_ProcInst.m_Process.Name;
                L_LogValues1[3] = m_ProcInst.m_ID.ToString();

                K2Server.GetLogger().LogMessage("ActivityInstance.ExecFinishRule", 25085L, L_LogValues1);

                string L_ActName;

                // The extender is labelled with the display name when one is set and with Name
                // otherwise; the log entries always use Name.
                if (String.IsNullOrEmpty(m_Activity.m_DisplayName) == false)
                    L_ActName = m_Activity.m_DisplayName;
                else
                    L_ActName = m_Activity.Name;

                Activity L_Act = m_Activity;
                if (m_ProcInst.ExecuteExtender(L_Act.m_FinishRule, State.Flow, ContextType.FinishRule, L_FinishRuleContext,
                    m_ID, L_ActName, L_Act.m_Excep) == true)
                {
                    // Goes through the property setter so the result also marks the instance
                    // modified.
                    FinishRuleResult = (L_FinishRuleContext.FinishRule == false ? FinishRuleResult.False : FinishRuleResult.True);

                    string[] L_LogValues2 = new string[5];
                    L_LogValues2[0] = m_ProcInst.m_Process.Name;
                    L_LogValues2[1] = m_ProcInst.m_ID.ToString();
                    L_LogValues2[2] = m_Activity.Name;
                    L_LogValues2[3] = "FinishRule";
                    L_LogValues2[4] = m_FinishRuleResult.ToString();

                    K2Server.GetLogger().LogMessage("ActivityInstance.ExecFinishRule", 25170L, L_LogValues2);

                    Complete();
                }
                else
                {
                    FinishRuleResult = FinishRuleResult.Error;
                    m_ProcInst.SetErrorState();

                    string[] L_LogValues3 = new string[5];
                    L_LogValues3[0] = m_ProcInst.m_Process.Name;
                    L_LogValues3[1] = m_ProcInst.m_ID.ToString();
                    L_LogValues3[2] = m_Activity.Name;
                    L_LogValues3[3] = "FinishRule";
                    L_LogValues3[4] = m_FinishRuleResult.ToString();

                    K2Server.GetLogger().LogMessage("ActivityInstance.ExecFinishRule", 25170L, L_LogValues3);
                }

                FinishRuleEvents.FinishRuleCompletedEvent(L_FinishRuleContext);

                // On the failure path this still returns whatever FinishRule flag the context
                // holds.
                return L_FinishRuleContext.FinishRule;
            }
            finally
            {
                ActivityInstanceEvents.ActivityCompletedEvent(this);
                if (L_FinishRuleContext != null)
                    L_FinishRuleContext.Dispose();
            }
        }
        /// <summary>
        /// Does nothing once the instance is Expired or Completed. Otherwise it stores the
        /// continue-execution flag and queues an ExpireActivity state item, so the expiry itself
        /// runs later, when the process instance processes that item.
        /// </summary>
        public void Expire([MarshalAs(UnmanagedType.U1)] bool continueExecution)
        {
            ActInstStatus l_Status = m_Status;
            if ((l_Status != ActInstStatus.Expired) && (l_Status != ActInstStatus.Completed))
            {
                m_ContinueExecution = continueExecution;
                EnqueueExpireActivity();
            }
        }

        /// <summary>
        /// Expires the specified ActivityInstance.
        /// </summary>
        public void Expire()
        {
            Expire(true);
        }
        /// <summary>
        /// Ignored once the instance is Expired or Completed; otherwise the bool is mapped to
        /// OutcomeResult.True or False and stored under the outcome name.
        /// </summary>
        public void SetOutcomeResult(string outcomeName, [MarshalAs(UnmanagedType.U1)] bool outcomeResult)
        {
            ActInstStatus l_Status = m_Status;
            if ((l_Status != ActInstStatus.Expired) && (l_Status != ActInstStatus.Completed))
            {
                OutcomeResult l_OutcomeResult = (outcomeResult == false) ? OutcomeResult.False : OutcomeResult.True;

                m_Outcomes[outcomeName] = l_OutcomeResult;
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Runs only when the start rule has not yet succeeded: Empty or Error reruns it, Completed
        /// skips it.
        /// </summary>
        internal void ExecStartRule()
        {
            if ((m_StartRuleResult == StartRuleResult.Empty) || (m_StartRuleResult == StartRuleResult.Error))
            {
                ProcessInstance L_ProcInst = m_ProcInst;
                ProcessDebugStatus L_ProcessDebugStatus = L_ProcInst.m_DebugStatus;

                // The <= test relies on the numeric order of ProcessDebugStatus; any value up to
                // StepOut counts as stepping. Reaching here after the preceding-rule step pauses
                // again before the start rule.
                if ((L_ProcessDebugStatus <= ProcessDebugStatus.StepOut) && (m_DebugStatus == ActivityDebugStatus.StepPrecRule))
                {
                    SetStatus(ActInstStatus.Debug);
                    m_DebugStatus = ActivityDebugStatus.StepStartRule;

                    // Saves the current debug mode, sets Return so every caller unwinds, and
                    // pushes a Debug state item at index 0 of the runtime state list; the rule is
                    // not executed on this pass.
                    L_ProcInst.m_PrevDebugStatus = L_ProcInst.m_DebugStatus;
                    L_ProcInst.m_DebugStatus = ProcessDebugStatus.Return;
                    L_ProcInst.m_RuntimeData.m_State.Add(new K2StateItem(State.Debug, this, ID), 0);

                    return;
                }

                // When procinst (or sub/step) is in progress, a destinated activity has been instanced
                // and instance has debug-status StepOut
                // Means that the last procinst was completed (or in progress) on child-procinst.StepOut,
                // and that a new activity has been debug instanced
                // In this case, we want to reset the status of the activity to normal (we are in step-out)
                if (L_ProcessDebugStatus == ProcessDebugStatus.StepOut)
                {
                    m_DebugStatus = ActivityDebugStatus.Empty;
                }

                // The context date starts as now and the rule may change it. On success it becomes
                // the start date, which ExecPreActivity compares with the current time: a rule
                // that moves it one hour ahead leaves the instance Waiting for that hour.
                using (StartRuleContext L_StartRuleContext = new StartRuleContext(L_ProcInst, this))
                {
                    DateTime L_Date = DateTime.Now;
                    L_StartRuleContext.m_Date = L_Date;

                    StartRuleEvents.StartRuleStartedEvent(L_StartRuleContext);

                    string[] L_LogValues1 = new string[4];
                    L_LogValues1[0] = m_Activity.Name;
                    L_LogValues1[1] = ID.ToString();
                    L_LogValues1[2] = m_ProcInst.m_Process.Name;
                    L_LogValues1[3] = m_ProcInst.m_ID.ToString();

                    K2Server.GetLogger().LogMessage("ProcessInstance.ExecStartRule", 25140L, L_LogValues1);

                    Activity L_Act = m_Activity;
                    if (m_ProcInst.ExecuteExtender(L_Act.m_StartRule, State.Flow, ContextType.StartRule, L_StartRuleContext,
                        m_ID, L_Act.m_Name, L_Act.m_Excep) == true)
                    {
                        StartRuleResult = StartRuleResult.Completed;
                        SetStartDate(L_StartRuleContext.m_Date);
                        StartRuleEvents.StartRuleCompletedEvent(L_StartRuleContext);
                    }
                    else
                    {
                        // On error the start date is left unchanged and only the Error result is
                        // recorded; ExecPreActivity then sets the process error state.
                        StartRuleResult = StartRuleResult.Error;
                        StartRuleEvents.StartRuleCompletedEvent(L_StartRuleContext);
                    }

                    string[] L_LogValues2 = new string[5];
                    L_LogValues2[0] = m_ProcInst.m_Process.Name;
                    L_LogValues2[1] = m_ProcInst.m_ID.ToString();
                    L_LogValues2[2] = m_Activity.Name;
                    L_LogValues2[3] = "StartRule";
                    L_LogValues2[4] = m_StartRuleResult.ToString();

                    K2Server.GetLogger().LogMessage("ProcessInstance.ExecStartRule", 25170L, L_LogValues2);
                }
            }
        }
        /// <summary>
        /// Entry point for running the instance. It returns true when the instance is waiting,
        /// paused for debugging or active, and false when the preceding rule is false or any rule
        /// failed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool ExecPreActivity()
        {
            // A Waiting instance has already been scheduled through an async StartActivity item,
            // so it reports success without running its rules again.
            if (m_Status == ActInstStatus.Waiting)
                return true;

            ProcessInstance L_Pi = m_ProcInst;
            // Empty is excluded explicitly so a process that is not debugging never pauses here.
            // An activity whose debug status is still Empty is marked Start, and that is the state
            // ExecPrecRule looks for to pause at the next step.
            if ((L_Pi.m_DebugStatus != ProcessDebugStatus.Empty) && (L_Pi.m_DebugStatus <= ProcessDebugStatus.StepOut) && (this.m_DebugStatus == ActivityDebugStatus.Empty))
            {
                this.SetStatus(ActInstStatus.Debug);
                this.m_DebugStatus = ActivityDebugStatus.Start;

                L_Pi.m_PrevDebugStatus = L_Pi.m_DebugStatus;
                L_Pi.m_DebugStatus = ProcessDebugStatus.Return;
                L_Pi.m_RuntimeData.m_State.Add(new K2StateItem(State.Debug, this, ID), 0);
                return true;
            }

            ExecPrecRule();

            // ExecPrecRule may itself have paused for debugging, in which case its result is not
            // final yet.
            if (L_Pi.m_DebugStatus == ProcessDebugStatus.Return)
                return true;

            switch (m_PrecRuleResult)
            {
                // A false preceding rule stops the activity without an error state.
                case PrecedingRuleResult.False:
                    return false;
                case PrecedingRuleResult.Error:
                    {
                        L_Pi.SetErrorState();
                        return false;
                    }
                // Covers True and any other result, and runs the start rule next.
                default:
                    {
                        ExecStartRule();

                        if (L_Pi.m_DebugStatus == ProcessDebugStatus.Return)
                            return true;

                        if (m_StartRuleResult != StartRuleResult.Error)
                        {
                            DateTime now = DateTime.Now;

                            // A start date in the future defers execution. The instance becomes
                            // Waiting, an open item is counted and an async StartActivity item is
                            // scheduled for that date; Complete and SetExpired later reduce the
                            // open-item count by one for a Waiting instance.
                            if (StartDate > now)
                            {
                                SetStatus(ActInstStatus.Waiting);
                                m_ProcInst.AddOpenItems(1);
                                m_ProcInst._AsyncItems.Add(new K2AsyncItem(m_ProcInst.m_ID, m_ID, SourceCode.Workflow.Client.AsyncType.StartActivity, m_StartDate));
                                return true;
                            }

                            return ExecActivity();
                        }

                        L_Pi.SetErrorState();
                        break;
                    }
            }

            return false;
        }
        /// <summary>
        /// Evaluates the preceding rule only while its result is Empty or Error. The context's
        /// m_PrecRule flag becomes True or False on success; a failed extender call becomes Error.
        /// </summary>
        internal void ExecPrecRule()
        {
            if ((m_PrecRuleResult == PrecedingRuleResult.Empty) || (m_PrecRuleResult == PrecedingRuleResult.Error))
            {
                ProcessInstance L_ProcInst = m_ProcInst;
                ProcessDebugStatus L_ProcessDebugStatus = L_ProcInst.m_DebugStatus;

                // Unlike the later steps, this pause happens only under StepInto, and only when
                // ExecPreActivity has already marked the activity Start.
                if ((L_ProcessDebugStatus == ProcessDebugStatus.StepInto) && (m_DebugStatus == ActivityDebugStatus.Start))
                {
                    SetStatus(ActInstStatus.Debug);
                    m_DebugStatus = ActivityDebugStatus.StepPrecRule;

                    L_ProcInst.m_PrevDebugStatus = L_ProcInst.m_DebugStatus;
                    L_ProcInst.m_DebugStatus = ProcessDebugStatus.Return;
                    L_ProcInst.m_RuntimeData.m_State.Add(new K2StateItem(State.Debug, this, ID), 0);

                    return;
                }

                // When procinst (or sub/step) is in progress, a destinated activity has been instanced
                // and instance has debug-status StepOut
                // Means that the last procinst was completed (or in progress) on child-procinst.StepOut,
                // and that a new activity has been debug instanced
                // In this case, we want to reset the status of the activity to normal (we are in step-out)
                if (L_ProcessDebugStatus == ProcessDebugStatus.StepOut)
                {
                    m_DebugStatus = ActivityDebugStatus.Empty;
                }

                using (PrecedingRuleContext L_PrecRuleContext = new PrecedingRuleContext(L_ProcInst, this))
                {

                    PrecedingRuleEvents.PrecedingRuleStartedEvent(L_PrecRuleContext);

                    string[] L_LogValues1 = new string[4];
                    L_LogValues1[0] = m_Activity.Name;
                    L_LogValues1[1] = ID.ToString();
                    L_LogValues1[2] = m_ProcInst.m_Process.Name;
                    L_LogValues1[3] = m_ProcInst.m_ID.ToString();

                    K2Server.GetLogger().LogMessage("ProcessInstance.ExecPrecRule", 25120L, L_LogValues1);

                    Activity L_Act = m_Activity;
                    if (m_ProcInst.ExecuteExtender(L_Act.m_PrecRule, State.Flow, ContextType.PrecedingRule, L_PrecRuleContext,
                        m_ID, L_Act.m_Name, L_Act.m_Excep) == true)
                    {
                        // Assigned through the property so the instance is marked modified.
                        PrecedingRuleResult = (L_PrecRuleContext.m_PrecRule == false ? PrecedingRuleResult.False : PrecedingRuleResult.True);
                        PrecedingRuleEvents.PrecedingRuleCompletedEvent(L_PrecRuleContext);
                    }
                    else
                    {
                        PrecedingRuleResult = PrecedingRuleResult.Error;
                        PrecedingRuleEvents.PrecedingRuleCompletedEvent(L_PrecRuleContext);
                    }

                    string[] L_LogValues2 = new string[5];
                    L_LogValues2[0] = m_ProcInst.m_Process.Name;
                    L_LogValues2[1] = m_ProcInst.m_ID.ToString();
                    L_LogValues2[2] = m_Activity.Name;
                    L_LogValues2[3] = "PrecRule";
                    L_LogValues2[4] = m_PrecRuleResult.ToString();

                    K2Server.GetLogger().LogMessage("ProcessInstance.ExecPrecRule", 25170L, L_LogValues2);
                }
            }
        }

        /// <summary>
        /// Runs the destination rule, then sets up escalations and activates the instance. It
        /// returns true when active or paused for debugging, and false after a destination-rule or
        /// escalation-rule error, which also sets the process error state.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool ExecActivity()
        {
            ExecDestRule();

            ProcessInstance pi = this.m_ProcInst;

            if (pi.m_DebugStatus == ProcessDebugStatus.Return)
                return true;

            switch (m_DestRuleResult)
            {
                case DestinationRuleResult.Error:
                    pi.SetErrorState();
                    return false;
                default:
                    {
                        // Escalation instances are created from the activity definition only when
                        // none exist yet, so a rerun after an earlier error does not duplicate
                        // them.
                        if (m_EscInsts.Count == 0)
                        {
                            for (int i = 0; i < m_Activity.m_Escalations.Count; i++)
                            {
                                ActivityEscalation L_ActEsc = m_Activity.m_Escalations[i];
                                m_ProcInst.CreateActEscInst(this, L_ActEsc);
                            }
                        }

                        for (int i = 0; i < m_EscInsts.Count; i++)
                        {
                            ActivityEscalationInstance L_ActEscInst = m_EscInsts[i];

                            // Only escalations in Empty or Error status evaluate their rule; the
                            // others are left as they are.
                            if ((L_ActEscInst.m_Status == EscalationInstanceStatus.Empty) || (L_ActEscInst.m_Status == EscalationInstanceStatus.Error))
                                L_ActEscInst.ExecActEscRule();

                            switch (L_ActEscInst.m_EscRuleResult)
                            {
                                // A completed escalation rule schedules an async Escalation item
                                // at the escalation's execution date and marks it Active.
                                case EscRuleResult.Completed:
                                    m_ProcInst._AsyncItems.Add(new K2AsyncItem(m_ProcInst.m_ID, L_ActEscInst.m_ID, SourceCode.Workflow.Client.AsyncType.Escalation, L_ActEscInst.m_ExecDate));
                                    L_ActEscInst.m_Status = EscalationInstanceStatus.Active;
                                    break;
                                // The first escalation error stops the loop and returns false
                                // before the instance is made Active or any destination is queued.
                                case EscRuleResult.Error:
                                    L_ActEscInst.m_Status = EscalationInstanceStatus.Error;
                                    m_ProcInst.SetErrorState();
                                    return false;
                                default:
                                    break;
                            }
                        }

                        SetStatus(ActInstStatus.Active);

                        // Every destination is queued as a next item on the process instance, in
                        // collection order.
                        foreach (ActivityInstanceDestination L_ActInstDest in m_Destinations)
                            m_ProcInst.AddNextActivityItem(null, L_ActInstDest);

                        return true;
                    }
            }
        }

        /// <summary>
        /// This method will execute the destination rule if required.
        /// This will decide when to execute and will also update the status of the destination rule upon completion
        /// </summary>
        internal void ExecDestRule()
        {
            // Pauses for debugging after the start-rule step (StepStartRule moves to
            // StepDestRule); otherwise it runs the rule, creates the destinations the rule
            // produced and records Completed or Error.
            if ((m_DestRuleResult == DestinationRuleResult.Empty) || (m_DestRuleResult == DestinationRuleResult.Error))
            {
                ProcessInstance L_ProcInst = m_ProcInst;
                ProcessDebugStatus L_ProcessDebugStatus = L_ProcInst.m_DebugStatus;

                // Need to add check here for step out because we would want to debug at the destination rule
                // If we are in step over and the activity does not finish, we can't execute a destination rule at all
                // We need to break out of the step over state and into debug mode
                // If we are step out, then we just execute the destination rule
                if ((L_ProcessDebugStatus <= ProcessDebugStatus.StepOut) && (m_DebugStatus == ActivityDebugStatus.StepStartRule))
                {
                    SetStatus(ActInstStatus.Debug);
                    m_DebugStatus = ActivityDebugStatus.StepDestRule;

                    L_ProcInst.m_PrevDebugStatus = L_ProcInst.m_DebugStatus;
                    L_ProcInst.m_DebugStatus = ProcessDebugStatus.Return;
                    L_ProcInst.m_RuntimeData.m_State.Add(new K2StateItem(State.Debug, this, ID), 0);

                    return;
                }

                // When procinst (or sub/step) is in progress, a destinated activity has been instanced
                // and instance has debug-status StepOut
                // Means that the last procinst was completed (or in progress) on child-procinst.StepOut,
                // and that a new activity has been debug instanced
                // In this case, we want to reset the status of the activity to normal (we are in step-out)
                if (L_ProcessDebugStatus == ProcessDebugStatus.StepOut)
                {
                    m_DebugStatus = ActivityDebugStatus.Empty;
                }

                using (DestinationRuleContext L_DestRuleContext = new DestinationRuleContext(L_ProcInst, this))
                {
                    DestinationRuleEvents.DestinationRuleStartedEvent(L_DestRuleContext);

                    string[] L_LogValues1 = new string[4];
                    L_LogValues1[0] = m_Activity.Name;
                    L_LogValues1[1] = ID.ToString();
                    L_LogValues1[2] = m_ProcInst.m_Process.Name;
                    L_LogValues1[3] = m_ProcInst.m_ID.ToString();

                    K2Server.GetLogger().LogMessage("ProcessInstance.ExecDestRule", 25160L, L_LogValues1);

                    Activity L_Act = m_Activity;
                    if (m_ProcInst.ExecuteExtender(L_Act.m_DestRule, State.Flow, ContextType.DestinationRule, L_DestRuleContext,
                        m_ID, L_Act.m_Name, L_Act.m_Excep) == true)
                    {
                        // The rule can succeed and still yield no usable destinations; that case
                        // becomes Error and writes a NoDestination entry to the process instance's
                        // error log.
                        if (m_ProcInst.CreateDestinations(this, L_DestRuleContext.Destinations, null, true) == false)
                        {
                            DestinationRuleResult = DestinationRuleResult.Error;
                            // Token values passed to the error log with the message: the rule
                            // context type, this instance's ID, the current time, the rule and the
                            // activity name.
                            object[] tokenValues = new object[7]{
                                                4,
                                                ContextType.DestinationRule,
                                                ID,
                                                DateTime.Now,
                                                m_Activity.m_DestRule,
                                                m_Activity.m_Name, 
                                                string.Empty
                                            };
                            m_ProcInst._ErrorLog.SetError(String.Format(Global.m_RM.GetString("NoDestination"), new object[] { }), tokenValues);
                        }
                        else
                        {
                            // copy the slot instance data of the rule context to the created destinations
                            for (int i = 0; i < this.Destinations.Count; i++)
                            {
                                // Slot instance data is copied by index, so with three
                                // destinations and a two-element array, destinations 0 and 1
                                // receive data and destination 2 keeps its own.
                                if (L_DestRuleContext.SlotInstanceData != null && L_DestRuleContext.SlotInstanceData.Length > i)
                                {
                                    this.Destinations[i].m_InstanceData = L_DestRuleContext.SlotInstanceData[i];
                                }
                            }

                            DestinationRuleResult = DestinationRuleResult.Completed;
                        }
                    }
                    else
                    {
                        // A failed extender call records Error without adding a NoDestination log
                        // entry.
                        DestinationRuleResult = DestinationRuleResult.Error;
                    }

                    DestinationRuleEvents.DestinationRuleCompletedEvent(L_DestRuleContext);

                    string[] L_LogValues2 = new string[5];
                    L_LogValues2[0] = m_ProcInst.m_Process.Name;
                    L_LogValues2[1] = m_ProcInst.m_ID.ToString();
                    L_LogValues2[2] = m_Activity.Name;
                    L_LogValues2[3] = "DestRule";
                    L_LogValues2[4] = m_DestRuleResult.ToString();

                    K2Server.GetLogger().LogMessage("ProcessInstance.ExecDestRule", 25170L, L_LogValues2);
                }
            }
        }

        /// <summary>
        /// Marks the instance as written and no longer dirty. It archives the instance once
        /// MustKeepState is false, and m_Archived is never cleared here. The saved state then
        /// cascades to destinations, escalations, worklist slots and serial destinations.
        /// </summary>
        internal void SetSaved()
        {
            m_Serialized = true;
            m_Modified = false;
            if (!MustKeepState && !m_Archived)
                m_Archived = true;

            m_Destinations.SetSaved();
            m_EscInsts.SetSaved();
            m_WorklistSlots.SetSaved();
            m_SerialDests.SetSaved();
        }
        /// <summary>
        /// The write order here is the archive layout, and Load reads it back in the same order. A
        /// new field must be appended to both, and Load must gate its read on the archive version.
        /// </summary>
        internal void Save(SourceCode.Workflow.Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            // An instance without an activity is written with activity ID zero, which Load reads
            // back as no activity.
            int L_ActID = 0;
            if (m_Activity != null)
                L_ActID = m_Activity.m_ID;
            ar.AddInt32(L_ActID);
            ar.AddByte((byte)m_Status);
            ar.AddDateTime(m_StartDate);
            ar.AddDateTime(m_FinishDate);
            ar.AddInt32(m_Slots);
            ar.AddInt32(m_Priority);
            ar.AddInt32(m_ExpectedDuration);
            ar.AddByte((byte)m_PrecRuleResult);
            ar.AddByte((byte)m_StartRuleResult);
            ar.AddByte((byte)m_DestRuleResult);
            ar.AddBool(m_DynamicQueues);
            ar.AddBool(m_ResolveQueuesToUsers);
            m_Destinations.Save(ar);
            m_EscInsts.Save(ar);
            ar.AddInt32(m_FieldID);
            m_WorklistSlots.Save(ar);
            m_SerialDests.Save(ar);
            ar.AddByte((byte)m_FinishRuleResult);
            m_Outcomes.Save(ar);
            ar.AddBool(m_ContinueExecution);
            ar.AddBool(m_Archived);
            ar.AddInt32(m_FinishLineInstID);
        }

        /// <summary>
        /// Reads fields in Save's order, with reads gated on the archive version. Fields missing
        /// from older archives keep the values the constructor set.
        /// </summary>
        internal void Load(SourceCode.Workflow.Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            int L_ActID = ar.GetInt32();

            // Archives below version 10 have their activity ID adjusted by a compatibility offset
            // before the lookup.
            if (ar.Version < 10)
                L_ActID += K2Sql.GetCompatibilitySeedAlteration("Act");

            if (L_ActID != 0)
            {
                // The activity is found by ID first and, failing that, by the name stored for that
                // ID. If both fail, an error is logged and m_Activity stays null, so later rule
                // execution cannot use it.
                m_Activity = m_ProcInst.m_Process.m_Activities.Find(L_ActID);
                if (m_Activity == null)
                {
                    string L_ActName = K2Sql.GetActName(L_ActID);
                    m_Activity = m_ProcInst.m_Process.m_Activities.Find(L_ActName);
                    if (m_Activity == null)
                        K2Server.GetLogger().LogErrorMessage("ActivityInstance.Load", String.Format(Global.m_RM.GetString("ActivityNotFound2"), L_ActName));
                }
            }
            else
                m_Activity = null;

            m_Status = (ActInstStatus)ar.GetByte();
            m_StartDate = ar.GetDateTime();
            m_FinishDate = ar.GetDateTime();
            m_Slots = ar.GetInt32();
            m_Priority = ar.GetInt32();
            m_ExpectedDuration = ar.GetInt32();
            m_PrecRuleResult = (PrecedingRuleResult)ar.GetByte();
            m_StartRuleResult = (StartRuleResult)ar.GetByte();
            m_DestRuleResult = (DestinationRuleResult)ar.GetByte();

            if (ar.Version >= 4)
            {
                m_DynamicQueues = ar.GetBool();
                if (ar.Version >= 7)
                    m_ResolveQueuesToUsers = ar.GetBool();
            }
            m_Destinations.Load(ar);
            m_EscInsts.Load(ar);

            // Archives at version 3 or lower carry an extra bool at this point, which is read and
            // discarded to keep the later reads aligned.
            if (ar.Version <= 3)
            {
                ar.GetBool();
            }

            if (ar.Version >= 10)
            {
                m_FieldID = ar.GetInt32();
                m_WorklistSlots.Load(ar);
                m_SerialDests.Load(ar);
            }
            if (ar.Version >= 31)
            {
                m_FinishRuleResult = (FinishRuleResult)ar.GetByte();
                // A fresh OutcomeResults replaces the constructor's instance before the saved
                // outcomes are read into it.
                m_Outcomes = new OutcomeResults(this);
                m_Outcomes.Load(ar);
                m_ContinueExecution = ar.GetBool();
                m_Archived = ar.GetBool();

                // Loaded outcomes that report changes cancel the archived flag, so the instance is
                // not treated as archived.
                if (m_Outcomes.Modified)
                    m_Archived = false;

                m_FinishLineInstID = ar.GetInt32();
            }

            // A freshly loaded instance counts as persisted and unchanged until a setter runs.
            m_Serialized = true;
            m_Modified = false;
        }
        /// <summary>
        /// These Set* helpers exist so status and date changes always raise the dirty flag;
        /// Complete and SetExpired write the fields directly and set m_Modified themselves.
        /// </summary>
        internal void SetStatus(ActInstStatus val)
        {
            m_Status = val;
            m_Modified = true;
        }
        internal void SetStartDate(DateTime val)
        {
            m_StartDate = val;
            m_Modified = true;
        }
        internal void SetFinishDate(DateTime val)
        {
            m_FinishDate = val;
            m_Modified = true;
        }
        /// <summary>
        /// Worklist and destination-queue entries are removed whatever the status, but only an
        /// Active or Waiting instance changes state. Its destinations and escalations are expired,
        /// and it becomes Completed with the current time as its finish date; other statuses are
        /// left unchanged.
        /// </summary>
        internal void Complete()
        {
            if (HasWorklist() == true)
                m_ProcInst._Worklist.RemoveActInst(this);

            m_ProcInst._DestQueues.RemoveActInst(m_ID);

            switch (m_Status)
            {
                case ActInstStatus.Active:
                case ActInstStatus.Waiting:
                    {
                        // Balances the AddOpenItems(1) that ExecPreActivity made when it parked
                        // the instance as Waiting.
                        if ((m_Status == ActInstStatus.Waiting))
                            m_ProcInst.AddOpenItems(-1);

                        foreach (ActivityInstanceDestination L_ActInstDest in m_Destinations)
                            L_ActInstDest.Expire();

                        if (m_EscInsts.Count > 0)
                        {
                            foreach (ActivityEscalationInstance L_ActEscInst in m_EscInsts)
                                L_ActEscInst.Expire();
                        }

                        m_Status = ActInstStatus.Completed;
                        m_FinishDate = DateTime.Now;
                        m_Modified = true;
                        break;
                    }
            }
        }
        /// <summary>
        /// Removes worklist and queue entries and stops the finish line and already-loaded start
        /// lines from being saved. Any status other than Expired or Completed then becomes Expired.
        /// The stored StartActivity async record is removed in every case.
        /// </summary>
        internal void SetExpired()
        {
            if (HasWorklist() == true)
                m_ProcInst._Worklist.RemoveActInst(this);

            m_ProcInst._DestQueues.RemoveActInst(m_ID);

            if (m_FinishLineInst != null)
                m_FinishLineInst.m_MustSave = false;

            foreach (LineInstance L_LineInst in m_StartLineInsts)
                L_LineInst.m_MustSave = false;

            switch (m_Status)
            {
                case ActInstStatus.Expired:
                case ActInstStatus.Completed:
                    {
                        break;
                    }
                default:
                    {
                        // Balances the open-item count that ExecPreActivity added when it set the
                        // instance to Waiting.
                        if ((m_Status == ActInstStatus.Waiting))
                            m_ProcInst.AddOpenItems(-1);

                        foreach (ActivityInstanceDestination L_ActInstDest in m_Destinations)
                            L_ActInstDest.Expire();

                        if (m_EscInsts.Count > 0)
                        {
                            foreach (ActivityEscalationInstance L_ActEscInst in m_EscInsts)
                                L_ActEscInst.Expire();
                        }

                        m_Status = ActInstStatus.Expired;
                        m_FinishDate = DateTime.Now;
                        m_Modified = true;
                        break;
                    }
            }
            K2Sql.RemoveAsync(m_ProcInst.m_ID, m_ID, SourceCode.Workflow.Client.AsyncType.StartActivity);
        }
        /// <summary>
        /// The rule methods assign results through these setters so that each result change marks
        /// the instance modified.
        /// </summary>
        internal PrecedingRuleResult PrecedingRuleResult
        {
            get
            {
                return m_PrecRuleResult;
            }
            set
            {
                m_PrecRuleResult = value;
                m_Modified = true;
            }
        }
        internal StartRuleResult StartRuleResult
        {
            get
            {
                return m_StartRuleResult;
            }
            set
            {
                m_StartRuleResult = value;
                m_Modified = true;
            }
        }
        internal DestinationRuleResult DestinationRuleResult
        {
            get
            {
                return m_DestRuleResult;
            }
            set
            {
                m_DestRuleResult = value;
                m_Modified = true;
            }
        }
        internal FinishRuleResult FinishRuleResult
        {
            get
            {
                return m_FinishRuleResult;
            }
            set
            {
                m_FinishRuleResult = value;
                m_Modified = true;
            }
        }
        /// <summary>
        /// Unlike the other setters, this one does not mark the instance modified.
        /// </summary>
        internal bool Archived
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_Archived;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_Archived = value;
            }
        }

        /// <summary>
        /// Prepares fields for a new instance. It copies the activity's definitions and marks the
        /// fields loaded, so the lazy getters never read storage, then allocates a new field ID
        /// from the process instance. It needs m_Activity assigned.
        /// </summary>
        internal void CopyActFields()
        {
            m_DataFields.CopyFromDef(m_ProcInst, m_Activity.m_DataFieldDefs);
            m_XmlFields.CopyFromDef(m_ProcInst, m_Activity.m_XmlFieldDefs);
            m_FieldsLoaded = true;
            m_FieldID = m_ProcInst.GetNewID();
        }
        /// <summary>
        /// Any non-zero value overrides the destination-count fallback in Slots.
        /// </summary>
        internal void SetSlots(int val)
        {
            m_Slots = val;
            m_Modified = true;
        }
        /// <summary>
        /// On first access this scans every line instance of the process and adds those that start
        /// at this instance. The flag is set before the scan, so the scan runs only once.
        /// </summary>
        internal LineInstances StartLineInsts
        {
            get
            {
                if (!m_StartLinesLoaded)
                {
                    m_StartLinesLoaded = true;
                    LineInstances L_LineInsts = this.ProcessInstance.LineInstances;
                    for (int i = 0; i < L_LineInsts.Count; i++)
                    {
                        LineInstance L_LineInst = L_LineInsts[i];
                        // Casting both sides to object forces a reference comparison, so any
                        // overloaded equality operator is bypassed.
                        if ((object)L_LineInst.StartActivityInstance == (object)this)
                            m_StartLineInsts.Add(L_LineInst);
                    }
                }
                return m_StartLineInsts;
            }
        }

        /// <summary>
        /// This method will traverse the activity instances connected by line instances that evaluated to true,
        /// starting from the current activity instance.
        /// Downwards it follows the start line instances, upwards the finish line instance.
        /// </summary>
        /// <typeparam name="T">A state type that is passed into the filter function.
        /// It allows the filtering function to take into consideration previous calls and their state changes.</typeparam>
        /// <param name="direction">Control the direction of the traversal.</param>
        /// <param name="state">See description on T</param>
        /// <param name="filter">Used to test neighbouring activity instances to determine whether to keep them, or just search straight through</param>
        public IEnumerable<ActivityInstance> Transverse<T>(TransverseDirection direction, T state, Func<ActivityInstance, T, TransverseFilterResult> filter)
        {
            // Results are built eagerly into a list. The list used as a stack is read from its
            // front and refilled at its front, which gives a depth-first walk, and only lines
            // whose rule result is True are followed.
            List<ActivityInstance> results = new List<ActivityInstance>();
            List<LineInstance> stack = new List<LineInstance>();

            // walk down from the start activity 
            // walk up from the finish activity
            stack.AddRange((direction == TransverseDirection.Down ? (IEnumerable)StartLineInsts : new LineInstance[] { FinishLineInstance }).Cast<LineInstance>());

            while (stack.Count > 0)
            {
                var line = stack[0];
                stack.RemoveAt(0);

                // The null check also covers the upward walk from an instance with no finish line.
                if (line == null || line.Result != LineRuleResult.True)
                    continue;

                ActivityInstance act = (direction == TransverseDirection.Down ? line.FinishActivityInstance : line.StartActivityInstance);
                // The filter sees each reached instance together with the shared state. A result
                // without the Add flag still lets the walk continue through that instance, and
                // Break ends the whole walk, after the Add step for that instance.
                TransverseFilterResult filterResult = filter(act, state);

                if (filterResult.HasFlag(TransverseFilterResult.Add))
                    results.Add(act);
                if (filterResult.HasFlag(TransverseFilterResult.Break))
                    break;

                // Example, walking down from A with lines A→B (True) and A→C (True): B is filtered
                // first, and B's start lines are put ahead of A→C, so B's descendants are visited
                // before C.
                stack.InsertRange(0, (direction == TransverseDirection.Down ? (IEnumerable)act.StartLineInsts : new LineInstance[] { act.FinishLineInstance }).Cast<LineInstance>());
            }
            return results;
        }
        /// <summary>
        /// Returns true if any destinations has work lists instanced
        /// </summary>
        /// <returns>true if any destinations has a worklist instanced</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool HasWorklist()
        {
            // Returns true at the first destination that reports a worklist.
            foreach (ActivityInstanceDestination L_ActInstDest in m_Destinations)
                if (L_ActInstDest.HasWorklist() == true)
                    return true;
            return false;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Repeats the Expired/Completed guard and pushes an ExpireActivity state item for this
        /// instance onto the process instance.
        /// </summary>
        private void EnqueueExpireActivity()
        {
            if ((Status != ActInstStatus.Expired) && (Status != ActInstStatus.Completed))
            {
                this.ProcessInstance.PushState(new K2StateItem(State.ExpireActivity, this, ID));
            }
        }
        #endregion
    }
}
