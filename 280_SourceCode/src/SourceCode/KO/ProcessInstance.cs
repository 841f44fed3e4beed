/*
 * Holds the runtime state of one workflow instance and drives its execution. Run takes state items
 * one at a time from a queue kept in m_RuntimeData and hands each to a handler: start, server,
 * client or IPC event, flow, escalation, goto, expire, destination queue, debug, finish or
 * terminate. After each step it saves through K2Sql.SaveProcInst and SetSaved. The handlers create
 * activity, line, destination, event and escalation instances, and every new object takes its id
 * from the shared GetNewID counter. Save(ArchiveX) and Load(ArchiveX) write and read the runtime
 * state in one fixed order, and ExecuteExtender runs rule and event code, recording failures in
 * the error log before the instance moves to Error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;

using SourceCode.Workflow.Runtime;

using SourceCode.KO.Eventing;

namespace SourceCode.KO
{
  public partial class ProcessInstance : MarshalByRefObject, IDisposable
  {
    /// <summary>
    /// Instance id, 0 after construction; used as the key for database, async, IPC, comment and
    /// attachment calls.
    /// </summary>
    internal Int32 m_ID;
    /// <summary>
    /// Id of the process whose layers ExecuteExtender and HandleException search; when it differs
    /// from m_Process.m_ID the layer entry comes from that process, loaded by this id. It also keys
    /// the extender app domain.
    /// </summary>
    internal int m_ExecutingProcID;
    internal ProcInstStatus m_Status;
    internal Int32 m_Priority;
    internal Int32 m_ExpectedDuration;
    internal String m_Folio;
    internal DateTime m_StartDate;
    internal DateTime m_FinishDate;
    internal Guid m_Guid;
    internal Process m_Process;
    internal DataFields m_DataFields;
    internal XmlFields m_XmlFields;
    internal User m_Originator;
    internal ActivityInstances m_ActInsts;
    internal LineInstances m_LineInsts;
    /// <summary>
    /// Set once the ActivityInstances getter has merged the stored activity state into m_ActInsts,
    /// so that load runs only once.
    /// </summary>
    internal bool m_ArchiveActInstsLoaded;
    /// <summary>
    /// Same one-time guard for LineInstances and m_LineInsts.
    /// </summary>
    internal bool m_ArchiveLineInstsLoaded;
    /// <summary>
    /// Shared by the DataFields and XmlFields getters; one load fills both collections, so both
    /// check this single flag.
    /// </summary>
    internal Boolean m_FieldsLoaded;
    /// <summary>
    /// Set by Pause; Run checks it at the top of each pass and before each next item, and stops
    /// after putting the item back in the queue.
    /// </summary>
    internal Boolean m_Paused;
    /// <summary>
    /// False while Run is executing and set back to true in Run's finally block; Pause polls it to
    /// wait for Run to leave.
    /// </summary>
    internal Boolean m_Idle;
    internal ActivityInstanceDestinations m_ActInstDests;
    internal EventInstances m_EventInsts;
    internal ProcessEscalationInstances m_ProcEscInsts;
    internal ActivityEscalationInstances m_ActEscInsts;
    internal EventEscalationInstances m_EventEscInsts;
    /// <summary>
    /// Set by Load and SetSaved once the instance state has been written or read.
    /// </summary>
    internal Boolean m_Serialized;
    /// <summary>
    /// Dirty flag set by the public setters, status changes, the finish date and GetNewID;
    /// IsModified also reports changes in the field collections. Load and SetSaved clear it.
    /// </summary>
    internal Boolean m_Modified;
    /// <summary>
    /// Backing store for every underscore-prefixed internal property at the end of the class: the
    /// state queue, worklist, logs, async and IPC items and the id, open-item and field counters.
    /// It must exist before those properties are used.
    /// </summary>
    internal RuntimeData m_RuntimeData;
    /// <summary>
    /// Layer of m_Process chosen by Load from m_LayerName (looked up in upper case);
    /// ExecuteExtender and HandleException read extender entries from it.
    /// </summary>
    internal Layer m_Layer;
    internal String m_LayerName;
    internal K2LoggerProxy m_Logger;
    /// <summary>
    /// Last state item run by ExecDebugStep; GetDebugInfo writes it to the RESULT section.
    /// </summary>
    internal K2StateItem m_DebugResult;
    internal Boolean m_Delegated;
    internal User m_DelegateUser;
    internal Boolean m_ProcIDUpdated;
    internal Dictionary<Int32, Int32> m_LIMMap;
    internal String m_ViewFlow;
    internal WorkflowComments m_Comments;
    internal WorkflowAttachments m_Attachments;
    /// <summary>
    /// Created in the constructor beside m_Comments and emptied by SetSaved together with the other
    /// comment and attachment lists.
    /// </summary>
    internal WorkflowComments m_UnsavedComments;
    internal WorkflowAttachments m_UnsavedAttachments;
    /// <summary>
    /// Set by Terminate(reason) and used by Terminate() to build the audit message, then cleared.
    /// Save(ArchiveX) writes it, and Load reads it back only from archive version 31 on.
    /// </summary>
    internal string m_TerminationReason;
    /// <summary>
    /// While true, AddNextActivityItem schedules nothing, so expiring activities during termination
    /// starts no new events.
    /// </summary>
    internal bool m_IsTerminating;
    /// <summary>
    /// Start of the current counting window for the activity-instance threshold; Run sets it when
    /// it begins a batch and ExecActInstThresholdRule moves it on when the window has passed.
    /// </summary>
    internal DateTime m_ActInstThresholdStartDate;
    /// <summary>
    /// Count of activity instances started by ExecFlow in the current window, compared with the
    /// process threshold limit.
    /// </summary>
    internal int m_ActInstThresholdCounter;
    /// <summary>
    /// Public debug mode. ExecFlow turns the stepping modes into Return and keeps the old value in
    /// m_PrevDebugStatus; Run puts that value back once it has passed the items that must stop a
    /// step.
    /// </summary>
    public ProcessDebugStatus m_DebugStatus;
    public ProcessDebugStatus m_PrevDebugStatus;

    #region Dispose

    /// <summary>
    /// Managed path: DisposeInternal(true) disposes the owned collections before dropping every
    /// reference and disconnecting from remoting.
    /// </summary>
    private void DisposeManaged()
    {
      DisposeInternal(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Finalizer path: references are dropped and the object is disconnected, but child collections
    /// are not disposed, because during finalization they may already have been collected.
    /// </summary>
    private void DisposeUnmanaged()
    {
      DisposeInternal(false);
    }

    /// <summary>
    /// Standard dispose pattern: true comes from Dispose(), false from the finalizer.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if(disposing)
        DisposeManaged();
      else
        DisposeUnmanaged();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs only if Dispose was never called, because the dispose paths suppress finalization.
    /// </summary>
    ~ProcessInstance()
    {
      Dispose(false);
    }

    #endregion Dispose

    #region Properties

    public Int32 ID
    {
      get
      {
        return m_ID;
      }
    }

    public ProcInstStatus Status
    {
      get
      {
        return m_Status;
      }
    }

    /// <summary>
    /// Each public setter here also sets m_Modified, so the change makes IsModified true and is
    /// written on the next save.
    /// </summary>
    public Int32 Priority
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

    public Int32 ExpectedDuration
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

    public String Folio
    {
      get
      {
        return m_Folio;
      }
      set
      {
        m_Folio = value;
        m_Modified = true;
      }
    }

    /// <summary>
    /// Loads the stored field values on first access, then links each collection to a process
    /// definition that matches its fields.
    /// </summary>
    public DataFields DataFields
    {
      get
      {
        // Loading is skipped until _FieldID is positive; InitStart gives it an id from GetNewID
        // and Load reads it from the archive, so a new instance that has not started reads only
        // its in-memory fields.
        if(!m_FieldsLoaded && _FieldID > 0)
        {
          // Load Fields
          K2Sql.LoadFields(this, 1, _FieldID, m_DataFields, m_XmlFields);

          // Link Process/ProcInst definitions
          Process proc = m_Process;
          // If the current definition does not link, earlier versions of the same process are
          // tried in turn. Example: on version 3 a failed link loads version 2 through
          // GetProcID(fullName, 2, false), then version 1, and the walk stops before version 0 or
          // when no process is found.
          while(!m_DataFields.LinkDefinition(proc.m_DataFieldDefs))
          {
            int ver = proc.m_Version - 1;
            if(ver <= 0)
              break;

            proc = K2Sql.GetProcess(K2Sql.GetProcID(proc.m_FullName, ver, false));

            if(proc == null)
              break;
          }

          // XML fields walk the versions on their own, so the two collections can end up linked to
          // different versions.
          Process proc1 = m_Process;
          while(!m_XmlFields.LinkDefinition(proc1.m_XmlFieldDefs))
          {
            int ver = proc1.m_Version - 1;
            if(ver <= 0)
              break;

            proc1 = K2Sql.GetProcess(K2Sql.GetProcID(proc1.m_FullName, ver, false));

            if(proc1 == null)
              break;
          }

          // Set even when no version linked, so a failed link is not retried on every access.
          m_FieldsLoaded = true;
        }
        return m_DataFields;
      }
    }

    /// <summary>
    /// Reads the DataFields getter only for its side effect, because that getter loads the XML
    /// fields in the same call.
    /// </summary>
    public XmlFields XmlFields
    {
      get
      {
        if(!m_FieldsLoaded && _FieldID > 0)
        {
          DataFields DF = this.DataFields;
        }
        return m_XmlFields;
      }
    }

    public Process Process
    {
      get
      {
        return m_Process;
      }
    }

    public DateTime StartDate
    {
      get
      {
        return m_StartDate;
      }
    }

    /// <summary>
    /// On first read, stored activity state is loaded through LoadStateItems, with the ids already
    /// in memory passed along; the added items are then sorted in ascending order.
    /// </summary>
    public ActivityInstances ActivityInstances
    {
      get
      {
        if(!this.m_ArchiveActInstsLoaded)
        {
          this.LoadStateItems(ItemStateType.Activity);
          this.m_ArchiveActInstsLoaded = true;
        }
        return m_ActInsts;
      }
    }

    public LineInstances LineInstances
    {
      get
      {
        if(!this.m_ArchiveLineInstsLoaded)
        {
          this.LoadStateItems(ItemStateType.Line);
          this.m_ArchiveLineInstsLoaded = true;
        }

        return m_LineInsts;
      }
    }

    public User Originator
    {
      get
      {
        return this.m_Originator;
      }
    }

    public Boolean Delegated
    {
      get
      {
        return m_Delegated;
      }
    }

    public User DelegateUser
    {
      get
      {
        return m_DelegateUser;
      }
    }

    public Guid Guid
    {
      get
      {
        return m_Guid;
      }
    }

    public K2LoggerProxy Logger
    {
      get
      {
        return m_Logger;
      }
    }


    /// <summary>
    /// With leases turned off in K2Server, returning null gives this remoted object an unlimited
    /// lifetime; otherwise the default lease applies.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      if(K2Server.m_MakeUseOfLeases)
        return base.InitializeLifetimeService();
      else
        return null;
    }

    public string ViewFlow
    {
      get { return this.m_ViewFlow; }
      set { this.m_ViewFlow = value; }
    }

    /// <summary>
    /// Fetches the comments from the store when the list is null or empty, so an instance with no
    /// comments asks the store again on every read. SetSaved empties the list, so the next read
    /// after a save refetches.
    /// </summary>
    public WorkflowComments Comments
    {
      get
      {
        if (this.m_Comments == null || this.m_Comments.Count == 0)
        {
          this.m_Comments = new WorkflowComments(this);
          foreach (WorkflowComment comment in EvlaRix.K2SQLNewInt.GetComments(this.m_ID, 0))
          {
            this.m_Comments.AddInternal(comment);
          }
        }

        return this.m_Comments;
      }
    }

    /// <summary>
    /// Same fetch rule as Comments, applied to attachments.
    /// </summary>
    public WorkflowAttachments Attachments
    {
      get
      {
        if (this.m_Attachments == null || this.m_Attachments.Count == 0)
        {
          this.m_Attachments = new WorkflowAttachments(this);
          foreach (WorkflowAttachment attachment in EvlaRix.K2SQLNewInt.GetAttachments(this.m_ID, 0, false))
          {
            this.m_Attachments.AddInternal(attachment);
          }
        }

        return this.m_Attachments;
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Runs when Run reaches a Terminate state item. The message comes from a resource string, with
    /// the stored reason formatted in when there is one.
    /// </summary>
    internal void Terminate()
    {
      if (string.IsNullOrEmpty(this.m_TerminationReason))
        this.Complete(ProcInstStatus.Terminated, Global.m_RM.GetString("PITerminatedWithNoReason"));
      else
        this.Complete(ProcInstStatus.Terminated, string.Format(Global.m_RM.GetString("PITerminatedWithReason"), m_TerminationReason));

      // The flag and reason are cleared whether or not Complete could change the status, because
      // Complete applies the status only when the state queue is empty.
      this.m_IsTerminating = false;
      this.m_TerminationReason = null;

      // The terminated event fires only when the status really is Terminated after Complete.
      if (this.m_Status == ProcInstStatus.Terminated)
	      ProcessInstanceEvents.ProcessTerminatedEvent(this);
    }

    /// <summary>
    /// Public entry point for termination. It does not terminate at once: it queues a Terminate
    /// item for Run to execute later.
    /// </summary>
    public void Terminate(string reason)
    {
      // An empty string is rejected in the same way as null.
      if(string.IsNullOrEmpty(reason))
        throw new ArgumentNullException("reason");

      this.m_TerminationReason = reason;

      // The flag is set before the activities expire, so any AddNextActivityItem call made during
      // the expiry schedules nothing. The Terminate item goes to the front of the queue and the
      // expiry keeps execution from continuing; then everything is saved.
      this.m_IsTerminating = true;
      this.PushState(new K2StateItem(State.Terminate, this, this.m_ID));
      this.ExpireActInsts(false);
      this.Save();
    }

    /// <summary>
    /// With disposing true, each owned collection is disposed first; the references are then
    /// dropped in both modes. m_Process, m_Originator, m_Layer and m_DelegateUser are only
    /// released, not disposed.
    /// </summary>
    private void DisposeInternal(bool disposing)
    {
      if (disposing)
      {
        if (this.m_DataFields != null)
					this.m_DataFields.Dispose();
        if (this.m_XmlFields != null)
					this.m_XmlFields.Dispose();
        if (this.m_ActInsts != null)
					this.m_ActInsts.Dispose();
        if (this.m_LineInsts != null)
					this.m_LineInsts.Dispose();
        if (this.m_ActInstDests != null)
					this.m_ActInstDests.Dispose();
        if (m_EventInsts != null)
					this.m_EventInsts.Dispose();
        if (m_ProcEscInsts != null)
					this.m_ProcEscInsts.Dispose();
        if (m_ActEscInsts != null)
					this.m_ActEscInsts.Dispose();
        if (m_EventEscInsts != null)
					this.m_EventEscInsts.Dispose();
        if (m_RuntimeData != null)
					this.m_RuntimeData.Dispose();
        if (m_Logger != null)
					this.m_Logger.Dispose();
        if (m_Comments != null)
					this.m_Comments.Dispose();
        if (m_Attachments != null)
					this.m_Attachments.Dispose();
        if (m_UnsavedComments != null)
					this.m_UnsavedComments.Dispose();
        if (m_UnsavedAttachments != null)
					this.m_UnsavedAttachments.Dispose();
      }

      // Dropping the references makes any later use of the instance fail on null, including the
      // internal properties that read m_RuntimeData.
      m_Process = null;
      m_DataFields = null;
      m_XmlFields = null;
      m_Originator = null;
      m_ActInsts = null;
      m_LineInsts = null;
      m_ActInstDests = null;
      m_EventInsts = null;
      m_ProcEscInsts = null;
      m_ActEscInsts = null;
      m_EventEscInsts = null;
      m_Layer = null;
      m_RuntimeData = null;
      m_Logger = null;
      m_DebugResult = null;
      m_DelegateUser = null;
      m_Comments = null;
      m_Attachments = null;
      m_UnsavedComments = null;
      m_UnsavedAttachments = null;
      m_TerminationReason = null;
      m_IsTerminating = false;

      // Disconnects the object from .NET remoting so remote clients can no longer reach it.
      RemotingServices.Disconnect(this);
    }

    /// <summary>
    /// Loads the stored state of every activity or line instance of this process instance, passing
    /// the ids of the instances already held in memory.
    /// </summary>
    private void LoadStateItems(ItemStateType type)
    {
      // Only Activity and Line are handled; any other type sends an empty id list.
      var instIDs = new List<Int32>();
      if(type == ItemStateType.Activity)
      {
        foreach (ActivityInstance inst in m_ActInsts)
        {
          instIDs.Add(inst.ID);
        }
      }
      else
      {
        if (type == ItemStateType.Line)
        {
          foreach (LineInstance inst in m_LineInsts)
          {
            instIDs.Add(inst.ID);
          }
        }
      }

      // ReadStateItems is called with order true, so both instance lists are sorted by id after
      // the merge.
      ProcInstStateCollection coll = K2Sql.LoadProcInstItemTypeState(this.ID, instIDs, type);
      this.ReadStateItems(coll, true);
    }

    /// <summary>
    /// Loads the single item with this id, for the cache-miss path in GetCachedActivityInstance and
    /// GetCachedLineInstance; no sort follows.
    /// </summary>
    private void LoadStateItems(Int32 id)
    {
      var ids = new List<Int32> { id };

      ProcInstStateCollection coll = K2Sql.LoadProcInstItemState(this.ID, ids);
      this.ReadStateItems(coll, false);
    }

    /// <summary>
    /// Builds an empty, unsaved instance for a process definition. Status, dates and guid keep
    /// their default values until InitStart or Load sets them.
    /// </summary>
    internal ProcessInstance(Process Proc)
    {
      this.m_ID = 0;
      this.m_ExecutingProcID = 0;
      this.m_Priority = 0;
      this.m_ExpectedDuration = 0;
      this.m_Folio = String.Empty;
      this.m_Process = Proc;
      this.m_DataFields = new DataFields();
      this.m_XmlFields = new XmlFields();
      this.m_Originator = null;
      this.m_ActInsts = null;
      this.m_LineInsts = null;
      this.m_FieldsLoaded = false;
      this.m_Paused = false;
      this.m_Idle = true;
      this.m_ActInstDests = new ActivityInstanceDestinations(null);
      this.m_EventInsts = new EventInstances();
      this.m_ProcEscInsts = null;
      this.m_ActEscInsts = new ActivityEscalationInstances(null);
      this.m_EventEscInsts = new EventEscalationInstances(null);
      this.m_Serialized = false;
      this.m_Modified = false;
      this.m_RuntimeData = null;
      this.m_Layer = null;
      this.m_LayerName = string.Empty;
      this.m_Logger = new K2LoggerProxy();
      this.m_Delegated = false;
      this.m_DelegateUser = null;
      this.m_TerminationReason = null;
      this.m_IsTerminating = false;

      // These collections take this instance in their constructors, so they are created after the
      // plain defaults. m_RuntimeData must exist before SetAuditInfo, because the audit properties
      // write into it.
      this.m_ActInsts = new ActivityInstances(this);
      this.m_LineInsts = new LineInstances(this);
      this.m_ProcEscInsts = new ProcessEscalationInstances(this);
      this.m_RuntimeData = new RuntimeData(this);

      // The starting audit user is "K2Server" with an empty location; ExecuteExtender later sets
      // the location for each extender call.
      this.SetAuditInfo("K2Server", string.Empty);

      this.m_Comments = new WorkflowComments(this);
      this.m_Attachments = new WorkflowAttachments(this);
      this.m_UnsavedComments = new WorkflowComments(this);
      this.m_UnsavedAttachments = new WorkflowAttachments(this);
    }

    /// <summary>
    /// Changes the counter through the _OpenItems setter, which clamps below zero. Example: 1 open
    /// item plus -3 gives 0, not -2.
    /// </summary>
    internal void AddOpenItems(Int32 value)
    {
      this._OpenItems = this._OpenItems + value;
    }

    /// <summary>
    /// Recounts open work from the activity instances instead of trusting the running counter.
    /// </summary>
    internal void CountOpenItems()
    {
      Int32 openItems = 0;
      // Expired and Completed activities count 0 and a Waiting activity counts 1. Any other status
      // counts each Active event instance under destinations that are Active or in Error.
      foreach(ActivityInstance actInst in m_ActInsts)
      {
        switch(actInst.m_Status)
        {
        case ActInstStatus.Expired:
        case ActInstStatus.Completed:
          break;
        case ActInstStatus.Waiting:
          openItems += 1;
          break;
        default:
          // Example: an Active activity with one Active destination holding 2 active events and
          // one Completed destination holding 1 counts 2.
          foreach(ActivityInstanceDestination actInstDest in actInst.m_Destinations)
          {
            switch(actInstDest.m_Status)
            {
            case ActInstDestStatus.Active:
            case ActInstDestStatus.Error:
              {
                foreach(EventInstance eventInst in actInstDest.m_EventInsts)
                {
                  if(eventInst.m_Status == EventInstStatus.Active)
                    openItems += 1;
                }
              }
              break;
            }
          }
          break;
        }
      }
      this._OpenItems = openItems;
    }

    internal Byte[] GetBytes()
    {
      ArchiveX archive = new ArchiveX();
      // Writes version marker 55 and then the full current layout; Load uses this version to
      // decide which optional sections to read.
      archive.AddVersion((SByte)55);
      this.Save(archive);
      archive.Update();
      return archive.GetBytes();
    }

    /// <summary>
    /// Returns the counter before incrementing it. Example: with _NewID at 7 the caller gets 7 and
    /// the counter becomes 8. Because the counter is part of the saved state, the instance becomes
    /// modified.
    /// </summary>
    internal Int32 GetNewID()
    {
      this.m_Modified = true;
      return this._NewID++;
    }

    internal void SetErrorState()
    {
      this.SetStatus(ProcInstStatus.Error);
    }

    internal void SetFinishDate(DateTime finishDate)
    {
      this.m_FinishDate = finishDate;
      this.m_Modified = true;
    }

    /// <summary>
    /// Completed and Terminated are final: once the status is one of them, any later status change
    /// is ignored.
    /// </summary>
    internal void SetStatus(ProcInstStatus status)
    {
      switch(this.m_Status)
      {
      case ProcInstStatus.Completed:
      case ProcInstStatus.Terminated:
        break;
      default:
        this.m_Status = status;
        this.m_Modified = true;
        // The error event takes date, description and stack trace from _ErrorLog, so callers fill
        // the error log before moving the instance into Error, as the threshold rules do.
        if(status == ProcInstStatus.Error)
          ProcessInstanceEvents.ProcessErrorEvent(new ProcessInstanceErrorEventArgs(this._ErrorLog.m_Date, this._ErrorLog.m_Description, this._ErrorLog.m_StackTrace, this));
        break;
      }
    }

    /// <summary>
    /// True when the instance or either field collection has unsaved changes.
    /// </summary>
    internal Boolean IsModified()
    {
      return this.m_Modified || this.m_DataFields.IsModified() || this.m_XmlFields.IsModified();
    }

    /// <summary>
    /// Reads the fields in the same order Save(ArchiveX) writes them. Sections added in later
    /// archive versions are read only when the version is high enough.
    /// </summary>
    internal void Load(ArchiveX archive)
    {
      this._IsIPC = archive.GetBool();
      this._NewID = archive.GetInt32();
      this._OpenItems = archive.GetInt32();
      this._FieldID = archive.GetInt32();
      this._State.Load(archive);
      // After the activity and line instances are read, CheckState runs over the activities, and
      // an instance with no activities has its open-item count reset to 0.
      this.m_ActInsts.Load(archive);
      this.m_LineInsts.Load(archive);
      this.m_ActInsts.CheckState();
      if(this.m_ActInsts.Count == 0)
        this._OpenItems = 0;

      // From version 10 on, the worklist headers carry their own ids; older archives need this
      // instance id to rebuild them.
      if(archive.Version >= 10)
        this._Worklist.LoadHeaders(archive);
      else
        this._Worklist.LoadHeaders(archive, this.m_ID);

      if(archive.Version >= 4)
        this._DestQueues.Load(archive);

      // Archives older than version 10 hold no layer name and no process escalation instances;
      // these get the "Default" layer and keep the empty escalation list.
      if(archive.Version < 10)
      {
        const String layerName = "Default";
        this.m_LayerName = layerName;
        // Layers are keyed by upper-case name, so the stored name is upper-cased before the
        // lookup.
        this.m_Layer = this.m_Process.m_Layers[layerName.ToUpper()];
      }
      else
      {
        if(archive.Version >= 10)
        {
          String layerName = archive.GetString();
          this.m_LayerName = layerName;
          this.m_Layer = this.m_Process.m_Layers[layerName.ToUpper()];
          this.m_ProcEscInsts.Load(archive);
        }
      }

      // Termination data exists only from archive version 31; older archives leave the
      // constructor's null reason and false flag.
      if (archive.Version >= 31)
      {
        this.m_TerminationReason = archive.GetString();
        this.m_IsTerminating = archive.GetBool();
      }

      // A freshly loaded instance counts as serialized and unchanged.
      this.m_Serialized = true;
      this.m_Modified = false;
    }

    /// <summary>
    /// Stores the instance with its log in the database, then clears what the save wrote.
    /// </summary>
    internal void Save()
    {
      K2Sql.SaveProcInst(this);
      // SetSaved follows the database write; it empties the pending lists and clears the dirty
      // flags.
      this.SetSaved();
    }

    /// <summary>
    /// Always writes the newest layout, including layer name, process escalations and termination
    /// data; changing the order here needs the same change in Load.
    /// </summary>
    internal void Save(ArchiveX archive)
    {
      archive.AddBool(this._IsIPC);
      archive.AddInt32(this._NewID);
      archive.AddInt32(this._OpenItems);
      archive.AddInt32(this._FieldID);
      this._State.Save(archive);
      this.m_ActInsts.Save(archive);
      this.m_LineInsts.Save(archive);
      this._Worklist.SaveHeaders(archive);
      this._DestQueues.Save(archive);
      archive.AddString(this.m_LayerName);
      this.m_ProcEscInsts.Save(archive);
      archive.AddString(this.m_TerminationReason);
      archive.AddBool(this.m_IsTerminating);
    }

    /// <summary>
    /// Saves an instance that has hit an error. The failing item goes back to the front of the
    /// queue before the save, so the stored state still contains it.
    /// </summary>
    internal void SaveError()
    {
      if (this._StateItem != null)
        this.PushState(this._StateItem);
      this.Save();
      // After the save, the database record is marked as in error and K2Async.SkipItem is called
      // with this instance's id.
      K2Sql.ErrorProcInst(this);
      K2Async.SkipItem(this.m_ID);
    }

    /// <summary>
    /// Runs after a successful database save: clears the pending audit, escalation and IPC data and
    /// notifies the async and IPC schedulers of new work.
    /// </summary>
    internal void SetSaved()
    {
      this._Worklist.SetSaved();
      this._ServerList.SetSaved();
      this._ProcAuditTrail.Clear();
      this._ActAuditTrail.Clear();
      this._EscalationLog.Clear();
      this._ProcessEscalationLog.Clear();
      this._RemoveIPCEventInsts.Clear();

      // The async scheduler is checked with the earliest date among the added and removed items,
      // capped at now. Example: at 10:00 with items at 10:05 and 09:58 it checks 09:58; with only
      // 10:05 it checks 10:00.
      if(_AsyncItems.Count != 0 || _RemoveAsyncItems.Count != 0)
      {
        DateTime now = DateTime.Now;
        foreach(K2AsyncItem asyncItem in _AsyncItems)
        {
          if(asyncItem.m_Date < now)
            now = asyncItem.m_Date;
        }
        foreach(K2AsyncItem asyncItem in _RemoveAsyncItems)
        {
          if(asyncItem.m_Date < now)
            now = asyncItem.m_Date;
        }
        K2Async.Check(now);
      }
      // The IPC scheduler runs when there is IPC work in flight or removed, or when this
      // IPC-started instance has finished and its return must go back.
      if(_IPC != null || _IPCReturn != null || _RemoveIPC > 0 || (_IsIPC && (this.m_Status == ProcInstStatus.Completed || this.m_Status == ProcInstStatus.Terminated)))
        K2IPC.Check(DateTime.Now);

      // Pending async and IPC data is dropped only after the schedulers have been told about it.
      _AsyncItems.Clear();
      _RemoveAsyncItems.Clear();
      _DestQueues.SetSaved();
      _IPC = null;
      _IPCReturn = null;
      _RemoveIPC = 0;
      m_Serialized = true;
      m_Modified = false;
      m_ActInsts.SetSaved();
      m_LineInsts.SetSaved();
      m_DataFields.SetSaved();
      m_XmlFields.SetSaved();

      // Comments and attachments
      m_Comments.Clear();
      // All four comment and attachment lists are emptied, so the Comments and Attachments getters
      // fetch from the store on their next read.
      m_Attachments.Clear();
      m_UnsavedComments.Clear();
      m_UnsavedAttachments.Clear();
    }

    /// <summary>
    /// For an IPC-started instance that has completed or terminated, loads its return record and
    /// fills each returned field from this instance's own fields.
    /// </summary>
    internal void CheckIPCReturn()
    {
      if(_IsIPC)
      {
        if(m_Status == ProcInstStatus.Completed || m_Status == ProcInstStatus.Terminated)
        {
          // A null return record means nothing goes back, and the IPC check in SetSaved is not
          // triggered by it.
          _IPCReturn = K2Sql.GetIPCReturn(m_ID);
          if(_IPCReturn != null)
          {
            _IPCReturn.m_DstFolio = m_Folio;
            _IPCReturn.m_Modified = true;
            // Each field takes the data or XML field named by m_Dst. Data fields copy both value
            // and type; XML fields copy only the value; other bind types are left alone.
            foreach(IPCField field in _IPCReturn.m_InFields)
            {
              switch(field.m_BindType)
              {
              case IPCBindType.ProcData:
              case IPCBindType.ActData:
                {
                  DataField df = DataFields[field.m_Dst];
                  field.m_Value = df.Value;
                  field.m_Type = df.m_Type;
                }
                break;
              case IPCBindType.ProcXml:
              case IPCBindType.ActXml:
                field.m_Value = XmlFields[field.m_Dst].Value;
                break;
              }
            }
          }
        }
      }
    }

    internal void ExecDebugStep()
    {
      // The kind of the current debug item is found by testing its type name. An activity whose
      // pre-activity step fails is expired, and m_DebugResult keeps its previous value.
      if(this.m_RuntimeData.m_StateItem.m_Object.GetType().Name.Contains("ActivityInstance"))
      {
        ActivityInstance actInst = (ActivityInstance)this.m_RuntimeData.m_StateItem.m_Object;
        if(!actInst.ExecPreActivity())
        {
          actInst.SetStatus(ActInstStatus.Expired);
          return;
        }
      }
      else
        if(this.m_RuntimeData.m_StateItem.m_Object.GetType().Name.Contains("LineInstance"))
      {
        LineInstance lineInst = (LineInstance)this.m_RuntimeData.m_StateItem.m_Object;

        lineInst.ExecLineRule();

        // For a line, an Error result stops the step. True creates the finish activity and puts a
        // Debug item for it at the front of the queue, so the next step debugs that activity.
        // False only records the result.
        switch(lineInst.m_Result)
        {
        case LineRuleResult.Error:
          return;
        case LineRuleResult.True:
          Activity finishActivity = lineInst.Line.m_Finish;
          ActivityInstance actInst = CreateActInst(finishActivity, lineInst);
          m_RuntimeData.m_State.Add(new K2StateItem(State.Debug, (object)actInst, actInst.m_ID), 0);
          break;
        }
      }

      // The item just run becomes the result that GetDebugInfo reports.
      m_DebugResult = m_RuntimeData.m_StateItem;
    }

    internal void GetDebugInfo(ArchiveX archive)
    {
      if(m_DebugResult != null)
      {
        archive.AddString("RESULT");
        // Destinations are tested first because "ActivityInstanceDestination" contains
        // "ActivityInstance"; in the other order a destination would match the activity branch.
        if(m_DebugResult.m_Object.GetType().Name.Contains("ActivityInstanceDestination"))
        {
          ActivityInstanceDestination dest = (ActivityInstanceDestination)m_DebugResult.m_Object;
          archive.AddString("ActivityDestination");
          archive.AddString(dest.Activity.Name);
          dest.Save(archive);
        }
        else
          if(m_DebugResult.m_Object.GetType().Name.Contains("ActivityInstance"))
        {
          ActivityInstance actInst = (ActivityInstance)m_DebugResult.m_Object;
          archive.AddString("Activity");
          archive.AddString(actInst.Activity.Name);
          actInst.Save(archive);
        }
        else
          if(m_DebugResult.m_Object.GetType().Name.Contains("LineInstance"))
        {
          LineInstance lineInst = (LineInstance)m_DebugResult.m_Object;
          archive.AddString("Line");
          archive.AddString(lineInst.Line.Name);
          lineInst.Save(archive);
        }
        else
          if(m_DebugResult.m_Object.GetType().Name.Contains("EventInstance"))
        {
          EventInstance eventInst = (EventInstance)m_DebugResult.m_Object;
          archive.AddString("Event");
          archive.AddString(eventInst.Event.Name);
          eventInst.Save(archive);
        }
      }

      // After the optional RESULT section, every queued state item is written in queue order. Each
      // entry is a kind label, then the definition name, then the item's own serialized state.
      // Items of other types are skipped.
      archive.AddString("STACK");

      IEnumerator e = this.m_RuntimeData.m_State.m_StateList.GetEnumerator();
      // On an empty queue only the STACK marker is written.
      if(e.MoveNext())
      {
        do
        {
          object obj;
          obj = ((K2StateItem)e.Current).m_Object;
          if(obj.GetType().Name.Contains("ActivityInstanceDestination"))
          {
            ActivityInstanceDestination dest = (ActivityInstanceDestination)obj;
            archive.AddString("ActivityDestination");
            archive.AddString(dest.Activity.Name);
            dest.Save(archive);
          }
          else
            if(obj.GetType().Name.Contains("ActivityInstance"))
          {
            ActivityInstance actInst = (ActivityInstance)obj;
            archive.AddString("Activity");
            archive.AddString(actInst.Activity.Name);
            actInst.Save(archive);
          }
          else
            if(obj.GetType().Name.Contains("LineInstance"))
          {
            LineInstance lineInst = (LineInstance)obj;
            archive.AddString("Line");
            archive.AddString(lineInst.Line.Name);
            lineInst.Save(archive);
          }
          else
            if(obj.GetType().Name.Contains("EventInstance"))
          {
            EventInstance eventInst = (EventInstance)obj;
            archive.AddString("Event");
            archive.AddString(eventInst.Event.Name);
            eventInst.Save(archive);
          }
        } while(e.MoveNext());
      }
    }

    internal void ExecProcStartRule()
    {
      using(ProcessStartRuleContext o = new ProcessStartRuleContext(this))
      {
        Process proc = m_Process;
        // The start rule runs as an extender with a context that can veto the start.
        // ExecuteExtender returns true when the rule ran or there is none, and false when it
        // failed and no exception handler took over.
        if (ExecuteExtender(proc.m_StartRule, State.Start, ContextType.ProcessStartRule, o, m_ID, proc.m_Name, proc.m_Excep))
        {
          // A rule that ran but left m_Start false puts the instance in Error with message 28028
          // and the rule's own text.
          if(o.m_Start == false)
          {
            this.SetErrorState();

            // IPC-started instances only log the message; the others go through ThrowLogMessage.
            if(this._IsIPC)
              K2Server.GetLogger().LogMessage("ProcessInstance.ExecProcStartRule", 28028, new string[] { o.m_Message });
            else
              K2Server.GetLogger().ThrowLogMessage("ProcessInstance.ExecProcStartRule", 28028, new string[] { o.m_Message });
          }
        }
        else
        {
          this.SetErrorState();

          if(this._IsIPC)
            K2Server.GetLogger().LogMessage("ProcessInstance.ExecProcStartRule", 28027, null);
          else
            K2Server.GetLogger().ThrowLogMessage("ProcessInstance.ExecProcStartRule", 28027, null);
        }
      }

      return;
    }

    internal Boolean ExecActInstThresholdRule()
    {
      // Checks whether too many activity instances have started in the current window. The counter
      // is compared before the window is checked, so a count from an expired window can still trip
      // the limit once.
      if(m_ActInstThresholdCounter > m_Process.ExecutionThreshold.ActInstCountLimit)
      {
        var now = DateTime.Now;

        this._ErrorLog.SetError(State.Flow, ContextType.ThresholdRule, this.m_ID, "Workflow step instance threshold exceeded. Too many workflow steps were started based on your policy.", now, Guid.Empty, m_Process.m_Name, String.Empty);

        this.SetErrorState();
        return false;
      }

      // Example: with a limit of 100 and a one-minute window starting 10:00, a count of 101 at
      // 10:00:30 sets the error. A count of 50 at 10:01:05 restarts the window with the counter at
      // 0.
      TimeSpan duration = m_Process.ExecutionThreshold.ActInstCountDuration;
      DateTime end = m_ActInstThresholdStartDate + duration;
      if(DateTime.Now > end)
      {
        m_ActInstThresholdCounter = 0;
        m_ActInstThresholdStartDate = DateTime.Now;
      }
      return true;
    }

    internal Boolean ExecProcInstThresholdRule()
    {
      Boolean ret = false;

      Exception exException = null;
      try
      {
        // The process-level threshold rule decides whether this instance may start; a false result
        // is recorded in the error log and puts the instance in Error.
        ret = m_Process.ExecThresholdRule();
        if(!ret)
        {
          var now = DateTime.Now;

          this._ErrorLog.SetError(State.Start, ContextType.ThresholdRule, this.m_ID, "Workflow process instance threshold exceeded. Too many workflow instances were started based on your policy.", now, Guid.Empty, m_Process.m_Name, String.Empty);
          this.SetErrorState();
        }
      }
      catch(Exception e)
      {
        // A failing threshold rule is logged and treated as passed, so the instance still starts.
        exException = e;
        K2Server.GetLogger().LogErrorMessage("ProcessInstance.ExecProcInstThresholdRule", exException.ToString(), "");
        return true;
      }
      return ret;
    }

    /// <summary>
    /// Prepares a new instance before its first run: status, dates, field-storage id, guid, start
    /// rule, and a queued Start item for the start activity.
    /// </summary>
    internal void InitStart()
    {
      this.SetStatus(ProcInstStatus.Active);
      m_StartDate = DateTime.Now;
      m_FinishDate = DateTime.Now;
      // The field id comes from the same counter as every other instance id, so it uses up one id.
      _FieldID = GetNewID();
      _Version = 0;
      if (m_Guid == Guid.Empty)
        m_Guid = Guid.NewGuid();

      // For IPC-started instances the start rule runs later, in Start.
      if(!this._IsIPC)
        ExecProcStartRule();

      // The start activity instance is queued at the end of the queue; Run's Start handler reads
      // it back from _StateItem.
      ActivityInstance actInst = CreateActInst(m_Process.m_Start, null);
      EnqueueState(new K2StateItem(State.Start, actInst, actInst.m_ID));
    }

    /// <summary>
    /// Copies the process field definitions into the field collections through the lazy getters,
    /// which may first load stored values when _FieldID is positive.
    /// </summary>
    internal void LoadFields()
    {
      // Create data fields
      this.DataFields.CopyFromDef(this, m_Process.m_DataFieldDefs);

      // Create xml fields
      this.XmlFields.CopyFromDef(this, m_Process.m_XmlFieldDefs);
    }

    /// <summary>
    /// Handles the Start state item: the IPC start rule, the threshold policy, the process
    /// escalations, then the flow out of the start activity.
    /// </summary>
    internal void Start()
    {
      // An IPC start whose rule fails leaves the instance in Error and returns; Run then saves it
      // through SaveError.
      if(this._IsIPC)
      {
        this.ExecProcStartRule();

        if(this.m_Status == ProcInstStatus.Error)
          return;
      }

      // A failed threshold check has already set the Error status, so returning here sends the
      // instance to SaveError in Run.
      if (K2Server.m_ThresholdPoliciesEnabled && !ExecProcInstThresholdRule())
        return;

      // Escalation instances are created from the definition only when none exist, so running
      // Start again on a reloaded instance does not create them twice.
      if(m_ProcEscInsts.Count == 0)
      {
        for(Int32 i = 0; i < m_Process.m_Escalations.Count; ++i)
        {
          ProcessEscalation escalation = m_Process.m_Escalations[i];
          CreateProcEscInst(escalation);
        }
      }

      // Only New or Error escalations run their rule again. A Completed rule result schedules an
      // async item at the escalation's execution date and marks it Active; an Error result stops
      // the start with the instance in Error.
      for(Int32 i = 0; i < m_ProcEscInsts.Count; ++i)
      {
        ProcessEscalationInstance procEscInst = m_ProcEscInsts[i];
        if(procEscInst.m_Status == EscalationInstanceStatus.New || procEscInst.m_Status == EscalationInstanceStatus.Error)
          procEscInst.ExecProcEscRule();
        switch(procEscInst.m_EscRuleResult)
        {
        case EscRuleResult.Completed:
          this._AsyncItems.Add(new K2AsyncItem(this.m_ID, procEscInst.m_ID, SourceCode.Workflow.Client.AsyncType.ProcessEscalation, procEscInst.m_ExecDate));
          procEscInst.m_Status = EscalationInstanceStatus.Active;
          break;
        case EscRuleResult.Error:
          procEscInst.m_Status = EscalationInstanceStatus.Error;
          this.SetErrorState();
          return;
        }
      }

      // The current state item holds the start activity instance queued by InitStart. It flows
      // unless it is already Completed or Expired, and it is marked Completed only when the flow
      // left no error.
      ActivityInstance actInst = (ActivityInstance)this._StateItem.m_Object;
      switch(actInst.m_Status)
      {
      case ActInstStatus.Completed:
      case ActInstStatus.Expired:
        break;
      default:
        this.ExecFlow(actInst);
        if(this.m_Status != ProcInstStatus.Error)
          actInst.SetStatus(ActInstStatus.Completed);
        break;
      }
    }

    /// <summary>
    /// Main execution loop. It takes state items from the queue and runs each one until the queue
    /// empties, the status leaves Running, an error or final status occurs, a pause is asked for,
    /// or a debug step ends.
    /// </summary>
    internal void Run()
    {
      try
      {
        m_Idle = false;
        // In debug Start mode nothing is run; the current state is only saved.
        if(m_DebugStatus == ProcessDebugStatus.Start)
        {
          this.Save();
        }
        else
        {
          // Items are executed only while the status is Running; otherwise the item taken is put
          // back through the branches after the loop.
          this._StateItem = this._State.GetNext();
          if(this._StateItem != null && this.m_Status == ProcInstStatus.Running)
          {
            // Each run starts a new threshold window for the activity-instance counter.
            m_ActInstThresholdStartDate = DateTime.Now;
            while(true)
            {
              // A pause seen at the top of the loop returns without putting the current item back;
              // the pause check further down pushes items back instead.
              if(this.m_Paused)
                return;

              switch(this._StateItem.m_State)
              {
              case State.Start:
                this.Start();
                break;
              case State.ServerEvent:
                {
                  ServerEventInstance eventInst = (ServerEventInstance)this._StateItem.m_Object;
                  if (eventInst != null)
                    eventInst.ExecServerEvent();
                }
                break;
              case State.ClientEvent:
                {
                  ClientEventInstance eventInst = (ClientEventInstance)this._StateItem.m_Object;
                  if (eventInst != null)
                    eventInst.ExecClientEvent();
                }
                break;
              case State.IPCEvent:
                {
                  IPCEventInstance eventInst = (IPCEventInstance)this._StateItem.m_Object;
                  if (eventInst != null)
                    eventInst.ExecIPCEvent();
                }
                break;
              case State.Flow:
                {
                  ActivityInstanceDestination actInstDest = (ActivityInstanceDestination)this._StateItem.m_Object;
                  if (actInstDest != null)
                    actInstDest.ExecSucRule();
                }
                break;
              case State.ActivityEscalation:
                {
                  ActivityEscalationInstance escInst = (ActivityEscalationInstance)this._StateItem.m_Object;
                  if (escInst != null)
                    escInst.ExecActivityEscalation();
                }
                break;
              case State.GotoActivity:
                this.ExecGotoActivity();
                break;
              case State.ExpireActivity:
                this.ExecExpireActivity();
                break;
              case State.DestQueue:
                this.ExecDestQueue();
                break;
              case State.ProcessEscalation:
                {
                  ProcessEscalationInstance escInst = (ProcessEscalationInstance)this._StateItem.m_Object;
                  if (escInst != null)
                    escInst.ExecProcessEscalation();
                }
                break;
              case State.Debug:
                this.ExecDebugStep();
                break;
              case State.Finish:
                this.Finish();
                break;
              case State.EventEscalation:
                {
                  EventEscalationInstance escInst = (EventEscalationInstance)this._StateItem.m_Object;
                  if (escInst != null)
                    escInst.ExecEventEscalation();
                }
                break;
              case State.ExpireAll:
                this.ExpireActInsts(false);
                break;
              case State.Terminate:
                this.Terminate();
                break;
              case State.FlowActInst:
                {
                  ActivityInstance actInst = (ActivityInstance)this._StateItem.m_Object;
                  if (actInst != null)
                    this.ExecFlow(actInst);
                }
                break;
              }

              // Any handler that set Error ends the run here: SaveError puts the item back, saves
              // and marks the record.
              if(this.m_Status == ProcInstStatus.Error)
              {
                this.SaveError();
                return;
              }

              // With the queue empty, no open work queues a Finish item for the next pass.
              // Remaining open items move the instance to Active, which leaves the loop below.
              if(this._State.GetCount() == 0)
              {
                if(this._OpenItems == 0)
                  this.EnqueueState(new K2StateItem(State.Finish, this, this.m_ID));
                else
                  this.SetStatus(ProcInstStatus.Active);
              }

              // Saved after every item, so a failure later in the run does not lose the steps
              // already done.
              this.Save();

              if(this._StateItem != null && this.m_Status == ProcInstStatus.Error)
                return;

              // Completed and Terminated are final, so nothing more is taken from the queue.
              if(this.m_Status == ProcInstStatus.Completed || this.m_Status == ProcInstStatus.Terminated)
                return;

              this._StateItem = this._State.GetNext();
              if(this._StateItem == null || this.m_Status != ProcInstStatus.Running)
                break;

              // A pause asked for during the step puts the next item back at the front and saves
              // before returning, so it runs when the instance resumes.
              if(this.m_Paused && this._StateItem != null)
              {
                this.PushState(this._StateItem);
                this.Save();
                return;
              }

              // In Return mode, reaching another Debug item ends the step with that item pushed
              // back. So do ServerEvent and Flow items while the previous debug status's numeric
              // value is at most 3. Otherwise the previous mode is restored.
              if(m_DebugStatus == ProcessDebugStatus.Return)
              {
                if(_StateItem.m_State == State.Debug)
                {
                  PushState(_StateItem);
                  return;
                }
                if((int)m_PrevDebugStatus <= 3 && (_StateItem.m_State == State.ServerEvent || _StateItem.m_State == State.Flow))
                {
                  PushState(_StateItem);
                  return;
                }
                m_DebugStatus = m_PrevDebugStatus;
              }
            }

            // After the loop breaks, an item already taken from the queue is pushed back so it is
            // not lost. An instance that still has open work is set Active unless it is in Error.
            if(this._OpenItems != 0 && m_Status != ProcInstStatus.Active)
            {
              if(this._StateItem != null)
                this.PushState(this._StateItem);
              if(this.m_Status != ProcInstStatus.Error)
                this.SetStatus(ProcInstStatus.Active);
              this.Save();
            }
            else
              if(this._StateItem != null)
            {
              this.PushState(this._StateItem);
              this.Save();
            }
          }
          else
            if(this._OpenItems != 0 && m_Status != ProcInstStatus.Active)
          {
            if(this._StateItem != null)
              this.PushState(this._StateItem);
            if(this.m_Status != ProcInstStatus.Error)
              this.SetStatus(ProcInstStatus.Active);
            this.Save();
          }
          else
            if(this._StateItem != null)
          {
            this.PushState(this._StateItem);
            this.Save();
          }
        }
      }
      finally
      {
        // In finally, so Pause stops waiting even when a handler throws.
        m_Idle = true;
      }
    }

    /// <summary>
    /// Blocks until Run is idle, polling every 50 ms. It must not be called from the thread that is
    /// executing Run, because m_Idle turns true only when Run exits.
    /// </summary>
    internal void Pause()
    {
      m_Paused = true;
      if(!m_Idle)
        while(!m_Idle)
          System.Threading.Thread.Sleep(50);
    }

    /// <summary>
    /// The completed event fires only if Complete really set Completed; a failed finish rule or a
    /// non-empty queue leaves another status.
    /// </summary>
    internal void Finish()
    {
      this.Complete(ProcInstStatus.Completed, Global.m_RM.GetString("ProcFinished"));
      if (m_Status == ProcInstStatus.Completed)
	      ProcessInstanceEvents.ProcessCompletedEvent(this);
    }

    /// <summary>
    /// Finishes the instance with the given status. For Completed the finish rule must pass first;
    /// a failing rule sets Error and the finish date and returns before anything else.
    /// </summary>
    internal void Complete(ProcInstStatus status, String message)
    {
      if(status == ProcInstStatus.Completed)
      {
        using(ProcessFinishRuleContext o = new ProcessFinishRuleContext(this))
        {
          Process proc = m_Process;
          if (ExecuteExtender(proc.m_FinishRule, State.Finish, ContextType.ProcessFinishRule, o, m_ID, proc.m_Name, proc.m_Excep))
          {
            ;// We are done.
          }
          else
          {
            this.SetStatus(ProcInstStatus.Error);
            DateTime now = DateTime.Now;
            this.SetFinishDate(now);
            this.SetErrorState();
            return;
          }
        }
      }
      // The final status is applied only when the state queue is empty. Otherwise the queued items
      // still run, and the status, audit and IPC return are left for a later call.
      if(this._State.GetCount() == 0)
      {
        this.SetStatus(status);
        DateTime now = DateTime.Now;
        this.SetFinishDate(now);
        this.AddProcAudit(message);
        this.CheckIPCReturn();
      }
      // Process escalations are expired only when the status really changed, or was already, the
      // one asked for.
      if(this.m_Status == status)
      {
        foreach(ProcessEscalationInstance escInst in m_ProcEscInsts)
          escInst.Expire();
      }
    }

    /// <summary>
    /// Moves execution out of an activity instance: finish rule, outgoing line rules, and the start
    /// of each next activity. It also switches the debug stepping mode at the end.
    /// </summary>
    internal void ExecFlow(ActivityInstance actInst)
    {
      // The finish line of an expired activity is marked so it is not written on save.
      if(actInst.m_Status == ActInstStatus.Expired)
      {
        if(actInst.FinishLineInstance != null)
          actInst.FinishLineInstance.m_MustSave = false;
      }
      // The finish rule is executed again only when its recorded result is True or Error; when
      // ExecFinishRule returns false the flow stops here.
      switch(actInst.m_FinishRuleResult)
      {
      case FinishRuleResult.True:
      case FinishRuleResult.Error:
        if(!actInst.ExecFinishRule())
          return;
        break;
      }
      if(actInst.m_ContinueExecution)
      {
        // Line instances are created once per activity instance; when it flows again, the existing
        // start lines are reused.
        if(actInst.m_StartLineInsts.Count == 0)
        {
          Lines lines = actInst.m_Activity.m_StartLines;
          for(int i = 0; i < lines.Count; i++)
          {
            Line line = lines[i];
            LineInstance lineInst = CreateLineInst(line, actInst);
          }
        }
        // When threshold policies are on, a tripped activity-instance limit stops the flow with
        // the instance in Error.
        if(K2Server.m_ThresholdPoliciesEnabled)
				{
          if(!ExecActInstThresholdRule())
            return;
				}
        LineInstances lineInsts = actInst.m_StartLineInsts;
        Boolean stopFlow = false;
        for(int i = 0; i < lineInsts.Count; i++)
        {
          LineInstance lineInst = lineInsts[i];

          // In the stepping debug modes each line becomes a Debug item instead of being evaluated,
          // so ExecDebugStep handles it one at a time.
          switch(this.m_DebugStatus)
          {
          case ProcessDebugStatus.StepInto:
          case ProcessDebugStatus.StepOver:
          case ProcessDebugStatus.Run:
            m_RuntimeData.m_State.Add(new K2StateItem(State.Debug, lineInst, lineInst.m_ID));
            break;
          default:
            // Only lines whose result is Unknown or Error are evaluated again; lines that already
            // returned True or False keep their result.
            switch(lineInst.m_Result)
            {
            case LineRuleResult.Unknown:
            case LineRuleResult.Error:
              lineInst.ExecLineRule();
              break;
            }

            // False lines are not saved; an Error line ends the whole flow at once. Any other
            // result (True) reuses or creates the finish activity instance and counts it toward
            // the threshold.
            switch(lineInst.m_Result)
            {
            case LineRuleResult.False:
              lineInst.m_MustSave = false;
              break;
            case LineRuleResult.Error:
              return;
            default:
              ActivityInstance nextActInst;
              nextActInst = lineInst.FinishActivityInstance;
              if(nextActInst == null)
              {
                nextActInst = CreateActInst(lineInst.m_Line.m_Finish, lineInst);
                lineInst.SetFinishActivityInstance(nextActInst, false);
              }
              this.m_ActInstThresholdCounter = this.m_ActInstThresholdCounter + 1;
              // If the pre-activity step fails without setting an instance error, the new activity
              // is expired and its line dropped from saving; with an instance error the loop
              // stops.
              if(!nextActInst.ExecPreActivity())
              {
                if(this.m_Status == ProcInstStatus.Error)
                {
                  stopFlow = true;
                  // This break leaves only the switch; stopFlow carries it out of the line loop
                  // below.
                  break;
                }
                lineInst.m_MustSave = false;
                nextActInst.SetStatus(ActInstStatus.Expired);
              }
              break;
            }
            break;
          }

          if(stopFlow)
            break;
        }
      }

      // Once the flow ends without error, the line that led into this activity is no longer saved.
      if(this.m_Status != ProcInstStatus.Error)
      {
        if(actInst.FinishLineInstance != null)
          actInst.FinishLineInstance.m_MustSave = false;
      }
      switch(this.m_DebugStatus)
      {
      case ProcessDebugStatus.StepInto:
      case ProcessDebugStatus.StepOver:
      case ProcessDebugStatus.Run:
        this.m_PrevDebugStatus = this.m_DebugStatus;
        this.m_DebugStatus = ProcessDebugStatus.Return;
        break;
      }
    }

    /// <summary>
    /// Turns the destination list of an activity instance into activity instance destinations and
    /// worklist rights. It returns false when a queue cannot be found or an exception occurs; for
    /// activities with a client event it also returns false when no destination was created.
    /// </summary>
    internal Boolean CreateDestinations(ActivityInstance actInst, Destinations dests, ActivityInstanceDestination actInstDest, Boolean adjustSlots)
    {
      DestQueue destQueue;
      Dictionary<String, List<object>> destRecords = new Dictionary<String, List<object>>();
      Destination dest;
      String fqn;
      Activity activity = actInst.Activity;
      Boolean processed = true;
      try
      {
        Boolean resolveDynamicQueues = actInst.DynamicQueues;
        Boolean resolveQueueToUsers = actInst.ResolveQueuesToUsers;
        // With activity Slots at 0, the slot count is built here: one slot per distinct
        // destination record, and only when adjustSlots is true.
        Boolean slots0 = activity.Slots == 0;
        Boolean init = slots0;
        User tempUser;
        // For single and serial instances, an unresolved queue or group stays as one record
        // instead of one per member.
        Boolean single = actInst.SingleInstance || actInst.SerialInstance;
        // protoDests keeps, for each key, the first definition destination seen with it; it
        // supplies the allowed actions and originator of the destination created for that key.
        Dictionary<String, Destination> protoDests = new Dictionary<String, Destination>();
        // destQueues marks keys that stand for a whole queue or group (true) or for a queue or
        // group that is resolved to its members (false).
        Dictionary<String, Boolean> destQueues = new Dictionary<String, Boolean>();
        Dictionary<String, List<object>>.KeyCollection.Enumerator pos;
        switch(activity.m_Type)
        {
        case ActivityType.Form:
        case ActivityType.Decision:
        case ActivityType.Form_staff:
          for(Int32 i = 0; i < dests.Count; i++)
          {
            dest = dests[i];
            if(dest == null)
              continue;

            if(String.IsNullOrEmpty(dest.Name) == true)
              continue;

            switch(dest.Type)
            {
            // destRecords maps an upper-cased FQN to its sources. A null entry marks a user named
            // directly, and a non-null entry is the queue or group the user came through.
            case DestinationType.User:
              // We do not have to resolve dest users, we can use their name directlly as FQN
              tempUser = new User(dest.Name);
              fqn = tempUser.FQN.ToUpper();
              if(destRecords.ContainsKey(fqn) == false)
              {
                if(init && adjustSlots)
                  actInst.m_Slots++;
                destRecords.Add(fqn, new List<object> { null });
                protoDests.Add(fqn, dest);
              }
              else
              {
                // A user already reached through a queue and then named directly gets null
                // inserted at the front. Example: [Q] becomes [null, Q], so destic[0] is null and
                // the record is treated as a direct user.
                if(destRecords[fqn].Contains(null) == false)
                  destRecords[fqn].Insert(0, null);
              }
              break;
            default:
              // A Group type becomes a user-like identity; any other type is looked up as a
              // destination queue under the process root.
              User group = null;
              if(dest.Type == DestinationType.Group)
                group = new User(dest.Name);
              if(group == null)
                destQueue = K2DestQueue.GetDestQueue(m_Process.m_Root, dest.Name, (Int32)dest.Type, true);
              else
                destQueue = null;
              // A name that is neither a group nor a known queue is logged as 24125 and ends the
              // method with false; the destination list is then left uncleared.
              if(group == null && destQueue == null)
              {
                K2Server.GetLogger().LogMessage("ProcessInstance.CreateDestinations", 24125, new String[] { dest.Name });
                return false;
              }
              if(destQueue != null)
              {
                // An empty or dynamic queue is refreshed through RunDestQueue before its members
                // are read.
                if(destQueue.Count == 0 || destQueue.m_Dynamic)
                {
                  FQName fqName = null;
                  // A queue without data is named directly; otherwise its fully qualified name
                  // comes from the security manager using root and name.
                  if(String.IsNullOrEmpty(destQueue.m_Data))
                    fqName = new FQName(destQueue.m_Name);
                  else
                    fqName = K2Server.m_SecurityManager.GetFullyQualifiedName(destQueue.m_Root + @"\" + destQueue.m_Name);
                  K2Server.GetLogger().LogMessage("ProcessInstance.CreateDestinations.RunDestinationQueue", 28084, new String[] { fqName.FQN, m_Process.m_Name, Convert.ToString(m_ID) });
                  K2DestQueue.RunDestQueue(destQueue.m_ID);
                }
              }
              if(group == null)
                fqn = destQueue.Name.ToUpper();
              else
                fqn = group.FQN.ToUpper();
              // Without resolving to users, a single or serial instance keeps each queue or group
              // as one record and one slot.
              if(resolveQueueToUsers == false && single == true)
              {
                if(destQueues.ContainsKey(fqn) == false)
                {
                  if(init && adjustSlots)
                    actInst.m_Slots++;
                  destQueues.Add(fqn, true);
                  destRecords.Add(fqn, new List<object>());
                  destRecords[fqn].Add(destQueue != null ? destQueue : (object)group);
                  protoDests.Add(fqn, dest);
                }
              }
              else
              {
                if(destQueues.ContainsKey(fqn) == false)
                {
                  // For other instances the key is recorded once: unresolved it becomes one record
                  // like above, resolved it is expanded into one record per member.
                  Boolean single1 = resolveQueueToUsers == false;
                  destQueues.Add(fqn, single1);
                  if(resolveQueueToUsers == false)
                  {
                    if(init && adjustSlots)
                      actInst.m_Slots++;
                    destRecords.Add(fqn, new List<object>());
                    destRecords[fqn].Add(destQueue != null ? destQueue : (object)group);
                    protoDests.Add(fqn, dest);
                  }
                  else
                  {
                    // Queue members come from the queue itself; group members come from the
                    // identity service and are turned into User objects from their user ids.
                    IEnumerator eM = null;
                    IEnumerable<ICachedIdentity> identities = null;
                    if(destQueue != null)
                      eM = destQueue.GetEnumerator();
                    else
                    {
                      ICachedIdentity entry = K2Server.m_IdentityService.GetIdentityFromName(new FQName(fqn), IdentityType.Group, null);
                      if(entry != null)
                      {
                        identities = K2Server.m_IdentityService.GetIdentityMembers(entry, IdentitySearchOptions.None);
                        if(identities != null)
                        {
                          eM = identities.GetEnumerator();
                        }
                      }
                    }
                    if(eM != null)
                    {
                      while(eM.MoveNext() == true)
                      {
                        tempUser = null;
                        if(destQueue != null)
                          tempUser = (User)eM.Current;
                        else
                          tempUser = new User(((IUser)eM.Current).UserID);
                        String fqn1 = tempUser.FQN.ToUpper();
                        if(destRecords.ContainsKey(fqn1) == false)
                        {
                          if(init && adjustSlots)
                            actInst.m_Slots++;
                          destRecords.Add(fqn1, new List<object>());
                          destRecords[fqn1].Add(destQueue != null ? destQueue : (object)group);
                          protoDests.Add(fqn1, dest);
                        }
                        else
                        {
                          // An existing member record gains another source only for non-single
                          // instances, so one user can carry several queues as sources.
                          if(single == false && destRecords[fqn1].Contains(destQueue) == false)
                            destRecords[fqn1].Add(destQueue != null ? destQueue : (object)group);
                        }
                      }
                    }
                  }
                }
              }
              // Dynamic queues are registered against this activity instance, so a later DestQueue
              // state item can run ExecDestQueue for them.
              if(resolveDynamicQueues && destQueue != null)
                _DestQueues.Add(destQueue.m_ID, actInst.ID);
              break;
            }
          }
          // The definition list has been consumed into destRecords and is emptied.
          dests.Clear();
          break;
        }

        // Form and Decision activities get one destination per record. For a serial instance only
        // the first record gets one; the rest are kept in m_SerialDests for later.
        switch(activity.m_Type)
        {
        case ActivityType.Form:
        case ActivityType.Decision:

          Destination dest1;
          User tempUser1;
          Boolean isNewDestination = false;
          pos = destRecords.Keys.GetEnumerator();
          while(pos.MoveNext())
          {
            String name = pos.Current;
            List<object> destic = destRecords[name];
            DestQueue destQueue1 = destic[0] as DestQueue;
            tempUser1 = null;
            if(destQueue1 == null)
              tempUser1 = (User)destic[0];
            dest1 = null;
            // Keys marked as whole queues or groups keep a Group or User type chosen by whether
            // the first source is a DestQueue; every other key becomes a User destination.
            if(destQueues.TryGetValue(name, out Boolean single2) == true && single2 == true)
            {
              dest1 = new Destination(destQueue1 == null ? DestinationType.User : DestinationType.Group, name);
            }
            else
              dest1 = new Destination(DestinationType.User, name);
            dest1.AllowedActions.Add(protoDests[name].AllowedActions);
            dest1.Originator = protoDests[name].Originator;

            // isNewDestination becomes SerialInstance after the first record, so for serial
            // instances with no caller destination every later record goes to m_SerialDests.
            if(isNewDestination && actInstDest == null)
            {
              //Only one destination task needs to be created.
              actInst.m_SerialDests.Add(dest1);
            }
            else
            {
              isNewDestination = actInst.SerialInstance;

              Boolean bIsFollowOriginalLogic = true;
              if(actInstDest == null)
              {
                bIsFollowOriginalLogic = false;
                actInstDest = CreateActInstDestUser(actInst, dest1);
              }
              else
              {
                // When the caller passes an existing destination, a matching entry in its
                // destination list is removed and the new Destination is marked serialized.
                if(actInstDest.Destinations.Contains(dest1) == true)
                {
                  actInstDest.Destinations.Remove(dest1);
                  dest1.Serialized = true;
                }
              }
              if(destQueue1 == null)
              {
                K2Sql.CreateDefaultActInstRights(actInstDest, dest1);
              }
              else
              {
                // Rights go on the queue itself, by its upper-cased name, only when the record
                // type is below Queue, this is not a serial follow-up, queues are not resolved and
                // the user was never named directly; otherwise the record's own destination gets
                // the rights.
                if ((dest1.Type < DestinationType.Queue) && !isNewDestination && !resolveQueueToUsers && !destic.Contains((Object)null))
                {
                  //Grant Rights to the queue.
                  Destination queuedest = null;
                  queuedest = new Destination(DestinationType.Queue, destQueue1.Name.ToUpper());
                  K2Sql.CreateDefaultActInstRights(actInstDest, queuedest);
                }
                else
                  K2Sql.CreateDefaultActInstRights(actInstDest, dest1);
                foreach(DestQueue t in destic)
                {
                  if(t == null)
                    continue;
                  actInstDest.Sources.Add(t.ID);
                }
              }

              // A destination passed in by the caller stays in use for every record.
              if(bIsFollowOriginalLogic == false)
                actInstDest = null; //We want to make sure that for the next user we will create a new actInstDest.

              K2Server.GetLogger().LogMessage("ProcessInstance.CreateDestinations", 28059, new String[] { activity.Name, dest1.Name });
            }
          }
          break;
        }

        // Generic activities get one plain single destination per slot; for example 3 slots give
        // 3.
        if(activity.m_Type == ActivityType.Generic)
        {
          for(Int32 i = 0; i < actInst.m_Slots; i++)
          {
            CreateActInstDestSingle(actInst);
          }
        }

		    // Activities with no client event must still end up with at least one destination for
		    // their events to run on.
		    Boolean bHasClientEvent = false;

        for (Int32 i = 0; i < activity.m_Events.Count; i++)
		    {
			    var e = activity.m_Events[i];
		      if (e.m_Type == EventType.Client)
		      {
			      bHasClientEvent = true;
			      break;
		      }
		    }

        if(bHasClientEvent == false && actInst.Destinations.Count == 0)
          CreateActInstDestSingle(actInst);

        // Form_staff activities put every record on one shared destination: the caller's, else the
        // first existing one, else a new single one.
        if(activity.m_Type == ActivityType.Form_staff)
        {
          if(actInstDest == null)
          {
            if(actInst.Destinations.Count > 0)
              actInstDest = actInst.Destinations[0];
            else
              actInstDest = CreateActInstDestSingle(actInst);
          }
          pos = destRecords.Keys.GetEnumerator();
          while(pos.MoveNext())
          {
            String name = pos.Current;
            List<object> destic = destRecords[name];
            DestQueue destQueue1 = destic[0] as DestQueue;
            tempUser = null;
            if(destQueue1 == null)
              tempUser = (User)destic[0];
            Destination dest1 = null;
            if(destQueues.ContainsKey(name) == true && destQueues[name] == true)
            {
              dest1 = new Destination(destQueue1 == null ? DestinationType.User : DestinationType.Group, name);
            }
            else
              dest1 = new Destination(DestinationType.User, name);
            dest1.AllowedActions.Add(protoDests[name].AllowedActions);
            dest1.Originator = protoDests[name].Originator;
            if(destQueue1 == null)
            {
              K2Sql.CreateDefaultActInstRights(actInstDest, dest1);
            }
            else
            {
              // Same queue-rights rule as above, without the serial checks; queue sources are
              // recorded only when queues are resolved to users.
              if((dest1.Type < DestinationType.Queue) && destic.Contains(null) == false)
              {
                Destination queuedest = null;
                queuedest = new Destination(DestinationType.Queue, destQueue1.Name.ToUpper());
                K2Sql.CreateDefaultActInstRights(actInstDest, queuedest);
              }
              else
                K2Sql.CreateDefaultActInstRights(actInstDest, dest1);
              if(resolveQueueToUsers)
              {
                foreach(DestQueue t in destic)
                {
                  if(t == null)
                    continue;
                  actInstDest.Sources.Add(t.ID);
                }
              }
            }
            K2Server.GetLogger().LogMessage("ProcessInstance.CreateDestinations", 28059, new String[] { activity.Name, dest1.Name });
          }
        }
        // For client-event activities, success means at least one destination exists; for
        // Form_staff that is the shared destination's own list.
        if(bHasClientEvent)
        {
          bool bHasEvents;
          if(activity.m_Type == ActivityType.Form_staff)
            bHasEvents = actInstDest.Destinations.Count > 0;
          else
            bHasEvents = actInst.Destinations.Count > 0;
          processed = bHasEvents;
        }
      }
      catch(Exception e)
      {
        K2Server.GetLogger().LogExceptionMsg("ProcessInstance.CreateDestinations", 1, new String[] { e.Message }, e);
        processed = false;
      }
      return processed;
    }

    /// <summary>
    /// Runs for a DestQueue state item. It syncs the destinations and worklist slots of every
    /// activity instance registered on that queue with the queue's current members, then completes
    /// or advances the affected events.
    /// </summary>
    internal void ExecDestQueue()
    {
      Int32 destQueueID = _StateItem.m_ObjectID;

      // Ensure we have the latest dest queue
      DestQueue destQueue = K2DestQueue.GetDestQueue(destQueueID);

      if(destQueue == null)
        return;

      // A queue whose date has passed is refreshed before being compared.
      if(destQueue.m_Date < DateTime.Now)
        K2DestQueue.RunDestQueue(destQueueID);
      IntArrayList AIIDs = _DestQueues.GetAIIDs(destQueueID);

      if(AIIDs == null)
        return;

      for(int i = 0; i < AIIDs.Count; i++)
      {
        ActivityInstance actInst = m_ActInsts.Find(AIIDs[i]);
        if(actInst == null)
          continue;

        // Activities that do not resolve queues to users only have orphaned worklist entries
        // removed.
        if(actInst.ResolveQueuesToUsers == false)
        {
          K2Sql.RemoveWorklistOrphans(destQueueID, this.m_ID, actInst.ID);
          continue;
        }

        Activity activity = actInst.Activity;
        Boolean serial = actInst.SerialInstance;
        Boolean single = actInst.SingleInstance;
        Boolean init = activity.Slots == 0;
        // Only Active or Waiting activity instances are synced; the others are skipped.
        if(actInst.Status != ActInstStatus.Active && actInst.Status != ActInstStatus.Waiting)
          continue;

        Int32 delta = 0;
        // When slots track the destination count, delta is the change in size. Example: 5 queue
        // users against 3 slots gives delta 2; 2 users against 3 slots gives -1.
        if(init)
          delta = destQueue.Count - actInst.m_Slots;
        List<String> removedFQNs = new List<String>();

        Dictionary<String, Boolean> destQueueUsers = null;
        if(!single)
          destQueueUsers = new Dictionary<String, Boolean>();

        EventInstance eventInst = null;

        // 1. Check if we need to add or remove dest insts
        foreach(ActivityInstanceDestination destInst in actInst.Destinations)
        {
          foreach(EventInstance inst in destInst.EventInstances)
          {
            eventInst = inst;
            if(eventInst.Status != EventInstStatus.Active)
            {
              if(single || eventInst.Status == EventInstStatus.Expired)
                continue;
            }

            // Only the first event instance of each destination that passes the status filter is
            // examined; the break at the end of the inner loop ends it.
            if(!single)
            {
              if(destInst.User != null)
              {
                // Check if user is in queue
                String fqn = destInst.User.FQN.ToUpper();
                // A user who left the queue and came from it loses this queue as a source. With no
                // sources left the destination and its worklist slot are removed; otherwise its
                // slot count shrinks by one, resetting to the activity's slots when already 0.
                if(destQueue.ContainsUser(fqn) == false && destInst.Sources.Contains(destQueueID))
                {
                  destInst.Sources.Remove(destQueueID);
                  if(destInst.Sources.IsEmpty())
                  {
                    destInst.Remove();
                    K2Sql.RemoveWorklistSlot(m_ID, actInst.ID, destInst.ID, fqn, init, true);
                    removedFQNs.Add(fqn);
                  }
                  else if(init)
                  {
                    if(destInst.m_Slots > 0)
                      destInst.m_Slots = destInst.m_Slots - 1;
                    else
                      destInst.m_Slots = actInst.Slots;
                  }
                }
                else
                {
                  // Users still in the queue are noted as handled so they are not added again.
                  // Their slot count becomes 1 for serial, the activity's slots plus delta when
                  // counting, and the activity's slots otherwise.
                  if(destQueueUsers.ContainsKey(fqn) == false)
                    destQueueUsers.Add(fqn, true);
                  if(serial)
                    destInst.m_Slots = 1;
                  else if(init)
                    destInst.m_Slots = actInst.Slots + delta;
                  else
                    destInst.m_Slots = actInst.Slots;
                }
              }
            }
            else
            {
              // For single instances the stored actioners decide. Slots are adjusted only when
              // some exist and it is not the case of exactly one actioner with an empty queue;
              // otherwise all slots are reset to 0.
              Destinations actioners = K2Sql.GetActInstActioners(m_ID, activity.m_ID, actInst.ID, destInst.ID);
              if(actioners != null && actioners.Count != 0 && (actioners.Count != 1 || destQueue.Count != 0))
              {
                if(init)
                {
                  if(delta == 0)
                  {
                    Int32 oldSlots = destInst.m_Slots;
                    delta = actInst.m_Slots - oldSlots;
                    destInst.m_Slots = oldSlots + delta;
                  }
                  else
                  {
                    destInst.m_Slots = destInst.m_Slots + delta;
                    actInst.m_Slots = actInst.m_Slots + delta;
                  }
                }

                // Completed worklist slots of users who are neither in the queue nor actioners are
                // removed. While delta is negative, each removal gives back one slot and moves
                // delta toward 0.
                if(actInst.WorklistSlots.Count > 0)
                {
                  foreach(Slot slot in actInst.WorklistSlots)
                  {
                    if(slot.Status != ActInstSlotStatus.Completed)
                      continue;

                    String workerFQN = slot.User.FQN.ToUpper();
                    if(destQueue.ContainsUser(workerFQN) == false && actioners.Contains(DestinationType.User, workerFQN) == false)
                    {
                      K2Sql.RemoveWorklistSlot(m_ID, actInst.ID, destInst.ID, workerFQN, init, false);
                      removedFQNs.Add(workerFQN);
                      if(init && delta < 0)
                      {
                        delta++;
                        destInst.m_Slots = destInst.m_Slots + 1;
                      }
                    }
                  }
                }
              }
              else
              {
                // Reset slots
                destInst.m_Slots = 0;
                if(init)
                  actInst.m_Slots = 0;
                delta = 0;
              }

              // A positive delta adds that many new worklist slots under the destination's
              // existing header; for example delta 2 adds two, marked to check the header and
              // verify credentials.
              if(init && delta > 0)
              {
                // Update the header
                WorklistHeader header = _Worklist.GetHeader(destInst.ID, eventInst.Event.m_ID);
                if(header != null)
                {
                  while(delta != 0)
                  {
                    WorklistSlot worklistSlot = new WorklistSlot(eventInst);
                    worklistSlot.m_CheckHeader = true;
                    worklistSlot.m_HeaderID = header.m_ID;
                    worklistSlot.m_VerifyCredentials = true;

                    _Worklist.m_Items.Add(worklistSlot);
                    delta--;
                  }
                }
              }

              // A negative delta removes that many worklist slots; the FQN passed is empty.
              if(delta < 0)
              {
                while(delta != 0)
                {
                  K2Sql.RemoveWorklistSlot(m_ID, actInst.ID, destInst.ID, String.Empty, init, false);
                  delta++;
                }
              }

              K2Sql.RemoveWorklistOrphans(destQueueID, this.m_ID, actInst.ID);
            }
            break;
          }
        }

        // For non-single instances, removed users lose their destination and worklist slot; for
        // serial instances, m_SerialDests is trimmed to users still in the queue.
        if(!single)
        {
          if(init)
            actInst.m_Slots = actInst.m_Slots + delta;

          if(removedFQNs.Count > 0)
          {
            foreach(String removedFQN in removedFQNs)
            {
              actInst.Destinations.Remove(actInst.Destinations.Find(removedFQN, false));
              actInst.WorklistSlots.Remove(actInst.WorklistSlots.Find(removedFQN));
            }
            removedFQNs.Clear();
          }

          if(serial)
          {
            foreach(Destination serialDest in actInst.m_SerialDests)
            {
              String name = serialDest.Name;
              if(destQueue.ContainsUser(name))
              {
                if(destQueueUsers.ContainsKey(name) == false)
                  destQueueUsers.Add(name, true);
              }
              else
                removedFQNs.Add(name);
            }

            if(removedFQNs.Count > 0)
            {
              foreach(String removedFQN in removedFQNs)
                actInst.m_SerialDests.Remove(DestinationType.User, removedFQN);
              removedFQNs.Clear();
            }
          }

          // Traverse queue users and if not in dest, add dest
          foreach(User user in destQueue)
          {
            // Each queue member not yet handled is added. Serial instances only append it to
            // m_SerialDests if it has no destination yet. Others get a new destination with rights
            // and this queue as source, and its first event is scheduled.
            String fqn = user.FQN.ToUpper();
            if(destQueueUsers.ContainsKey(fqn))
              continue;

            if(serial)
            {
              if(actInst.m_SerialDests.Contains(DestinationType.User, fqn) == false && actInst.Destinations.Find(fqn, true) == null)
                actInst.m_SerialDests.Add(new Destination(DestinationType.User, fqn));
            }
            else
            {
              Destination tuser = new Destination(DestinationType.User, fqn);
              ActivityInstanceDestination tempInstance = CreateActInstDestUser(actInst, tuser);

              // Grant Rights
              K2Sql.CreateDefaultActInstRights(tempInstance, tuser);

              tempInstance.Sources.Add(destQueue.ID);

              K2Server.GetLogger().LogMessage("ProcessInstance.ExecDestQueue", 28059, new String[] { activity.Name, tuser.Name });

              AddNextActivityItem(null, tempInstance);
            }
          }
        }
        else
        {
          // Single instances only drop the worklist slots of removed users.
          if(removedFQNs.Count > 0)
          {
            foreach(String removedFQN in removedFQNs)
              actInst.WorklistSlots.Remove(actInst.WorklistSlots.Find(removedFQN));
          }
          removedFQNs.Clear();
        }

        ActivityInstanceDestination actInstDest = null;
        Int32 doneCount = 0;

        // Counts finished destinations: for serial, those whose succeeding rule is True or False;
        // for others, those whose events are all Completed. For single instances the count is the
        // activity's slots minus the destination's remaining slots, and the last destination sets
        // it.
        for(Int32 j = 0; j < actInst.m_Destinations.Count; j++)
        {
          actInstDest = actInst.m_Destinations[j];
          if(serial)
          {
            if(actInstDest.SucceedingRuleResult == SucceedingRuleResult.True || actInstDest.SucceedingRuleResult == SucceedingRuleResult.False)
              doneCount++;
          }
          else if(!single)
          {
            Boolean bAllDone = true;
            foreach(EventInstance instx in actInstDest.EventInstances)
            {
              if(instx.Status != EventInstStatus.Completed)
              {
                bAllDone = false;
                break;
              }
              eventInst = instx;
            }
            if(bAllDone == true)
              doneCount++;
          }
          else
            doneCount = actInst.Slots - actInstDest.m_Slots;
        }

        // Too few done: a serial instance whose last destination is not active schedules the next
        // serial step. Enough done: the last event instance seen is completed or advanced.
        if(doneCount < actInst.Slots)
        {
          if(serial && (actInstDest == null || actInstDest.Status != ActInstDestStatus.Active))
            AddNextActivityItem(eventInst.m_Event, eventInst.m_ActInstDest);
        }
        else
          if(eventInst != null)
        {
          switch(eventInst.Status)
          {
          case EventInstStatus.Active:
            Event clientEvent = eventInst.Event;
            EventSucceedingRuleContext context = new EventSucceedingRuleContext(this, eventInst);

            if(ExecuteExtender(clientEvent.m_SucRule, State.ClientEvent, ContextType.EventSucceedingRule, context, eventInst.m_ID, clientEvent.m_Name, clientEvent.m_Exception))
            {
              eventInst.SucceedingRuleResult = context.m_SucRule ? SucceedingRuleResult.True : SucceedingRuleResult.False;
            }
            else
              eventInst.SucceedingRuleResult = SucceedingRuleResult.Error;

            // A false succeeding rule expires the destination, unless a serial instance still has
            // serial destinations pending. Otherwise the event is completed with an audit entry.
            // Both paths then move on to the next event or the flow.
            if(context.m_SucRule == false && (actInst.SerialInstance == false || actInst.m_SerialDests.Count <= 0))
            {
              // Expire
              eventInst.m_ActInstDest.Expire();

              // Goto next activity
              AddNextActivityItem(eventInst.m_Event, eventInst.m_ActInstDest);
            }
            else
            {
              // Complete
              AddActAudit(actInstDest.m_ActInst.m_ID, String.Format(Global.m_RM.GetString("EventFinished"), eventInst.m_Event.m_Name));
              eventInst.Complete();

              // Goto next activity
              AddNextActivityItem(eventInst.m_Event, eventInst.m_ActInstDest);
            }

            K2Server.GetLogger().LogMessage("ProcessInstance.ExecDestQueue", 28056, new String[] { clientEvent.Name, eventInst.SucceedingRuleResult.ToString() });
            break;
          case EventInstStatus.Completed:
            // Goto next activity
            AddNextActivityItem(eventInst.m_Event, eventInst.m_ActInstDest);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Starts running an extender under the account stored for its layer entry. Entries without a
    /// stored account run as the server and return false. Taking on another account needs the
    /// Windows sign-in of the host server, which this host server does not offer.
    /// </summary>
    internal Boolean RunAs(Guid extenderID, Guid credentialGuid)
    {
      if (credentialGuid == Guid.Empty)
        return false;
      K2Server.GetLogger().ThrowLogMessage("ProcessInstance.RunAs", 1, new String[] { "Running extender " + extenderID + " as another account needs Windows sign-in, which is not available on this host server." });
      return false;
    }

    /// <summary>
    /// Names the account an extender runs as: the id of its stored credential.
    /// </summary>
    internal String RunAsUser(Guid extenderID, Guid credentialGuid)
    {
      return credentialGuid.ToString();
    }


    internal Boolean ExecuteExtender(Guid extenderID, State state, ContextType contextType, object context, Int32 itemID, String itemName, Guid exceptionExtenderID)
    {
      LayerEntry le = null;
      K2AppDomainManager appMan = null;
      Exception exException = null;
      IK2Extender extender = null;
      Process procExecutingProc = null;
      Boolean ranAs = false;

      try
      {
        // The audit location names the context type and item, joined by " - ". An empty extender
        // id means there is nothing to run, and that counts as success.
        SetAuditInfo("K2Server", $"{contextType.ToString()} - {itemName}");

        // If no extender is supplied
        if (extenderID == Guid.Empty)
          return true;

        //Get the process object and associated layerentry where this process is executing. If no process object found continue standard behavior.
        Int32 PID = m_ExecutingProcID;
        // When another process is executing, its layers are reloaded from the database and
        // searched under this instance's layer name; otherwise the instance's own layer is used.
        if (PID != m_Process.m_ID)
        {
          //Get the process thru the K2Sql - will hit database for the latest layers.
          procExecutingProc = K2Sql.GetProcess(PID);
          if (procExecutingProc != null)
            le = (LayerEntry)procExecutingProc.m_Layers[m_LayerName][extenderID];
        }
        else
        {
          le = (LayerEntry)m_Layer[extenderID];
        }

        // A missing entry, or extender data that is empty or whitespace, runs nothing and returns
        // true.
        if (le != null && le.m_ExtenderData != null)
        {
          if (!string.IsNullOrEmpty(le.m_ExtenderData.Trim()))
          {
            // The extender comes from the app domain of the executing process; finally always
            // hands it back and ends the app domain use, whether Execute returns or throws.
            appMan = K2Server.AppDomainGet(m_ExecutingProcID);
            extender = appMan.GetExtender(le.m_ExtenderName);

            try
            {
              ranAs = RunAs(extenderID, le.m_CredentialGuid);
              extender.Execute(context, le.m_ExtenderData);
              return true;
            }
            finally
            {
              if(ranAs == true)
              {
                Module1.RevertToSelf();
                K2Server.GetLogger().LogMessage("ProcessInstance.RunAs", 3112, null);
              }

              appMan.RecycleExtender(extender);
              K2Server.AppDomainFinish(m_ExecutingProcID);
            }
          }
        }
      }
      catch (Exception exc)
      {
        exException = exc;
        // HandleException returns true when an exception extender dealt with the failure; the item
        // then counts as successful.
        if(!this.HandleException(contextType, context, itemName, exException, exceptionExtenderID))
        {
          Exception inner = exException.InnerException;
          // Walks the inner exception chain for an exception whose type name matches
          // AuthenticationException; its custom data selects the reauthorization message.
          while(inner != null && String.Compare(inner.GetType().ToString(), "SourceCode.Hosting.Exceptions.AuthenticationException") != 0)
            inner = inner.InnerException;

          String sMessage;
          // The message names the run-as account when RunAs reported one, otherwise the server
          // account, followed by the custom data.
          if(inner != null && !String.IsNullOrEmpty(((AuthenticationException)inner).CustomData.ToString()))
          {
            String runAsUser = "K2 Server Account";
            if(ranAs)
              runAsUser = RunAsUser(extenderID, le.m_CredentialGuid);
            sMessage = String.Format("{0}\nUser: {1}\nURL: {2}", "OAuth token is expired and requires reauthorization.", runAsUser, ((AuthenticationException)inner).CustomData.ToString());
          }
          else
            sMessage = Module1.GetErrorMessage(exException);

          var now = DateTime.Now;

          // The failure is recorded with state, context, item id, extender id and stack trace; the
          // caller then sets the Error status.
          this._ErrorLog.SetError(state, contextType, itemID, sMessage, now, extenderID, itemName, exException.StackTrace);
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Returns true only when an exception extender ran without asking for the server log. Every
    /// other path logs 28083 with the base exception's message and returns false.
    /// </summary>
    internal Boolean HandleException(ContextType contextType, object context, String itemName, Exception exception, Guid extenderID)
    {
      // If extender is empty ignore exception handling
      if (extenderID == Guid.Empty)
      {
        K2Server.GetLogger().LogExceptionMsg("ProcessInstance.HandleException", 28083, new String[] { contextType.ToString() + @": " + exception.GetBaseException().Message }, exception);
        return false;
      }

      //Get the process object and associated layerentry where this process is executing. 
      //If no process object found continue standard behavior.

      LayerEntry le = null;
      // The layer entry is looked up the same way as in ExecuteExtender.
      Int32 PID = m_ExecutingProcID;
      if (PID != m_Process.m_ID)
      {
        Process procExecutingProc = K2Sql.GetProcess(PID);
        if (procExecutingProc != null)
          le = (LayerEntry)procExecutingProc.m_Layers[m_LayerName][extenderID];
      }
      else
      {
        le = (LayerEntry)m_Layer[extenderID];
      }

      if (le != null && le.m_ExtenderData != null)
      {
        if (!string.IsNullOrEmpty(le.m_ExtenderData.Trim()))
        {
          // The exception extender receives a context holding the failed context, its type and the
          // exception.
          using (ExceptionContext o = new ExceptionContext(this, contextType, context, exception))
          {
            try
            {
              var appMan = K2Server.AppDomainGet(m_ExecutingProcID);
              IK2Extender extender = appMan.GetExtender(le.m_ExtenderName);
              var ranAs = false;

              try
              {
                ranAs = RunAs(extenderID, le.m_CredentialGuid);
                extender.Execute(o, le.m_ExtenderData);

                // Reverting here and clearing ranAs keeps the finally block from reverting a
                // second time.
                if (ranAs == true)
                {
                  Module1.RevertToSelf();
                  ranAs = false;
                  K2Server.GetLogger().LogMessage("ProcessInstance.RunAs", 3112, null);
                }

                // An exception extender can still ask for the error to be logged; the call then
                // counts as unhandled.
                if (o.m_AddToServerLog)
                {
                  K2Server.GetLogger().LogExceptionMsg("ProcessInstance.HandleException", 28083, new String[] { contextType.ToString() + @": " + exception.GetBaseException().Message }, exception);
                  return false;
                }
              }
              finally
              {
                if (ranAs == true)
                {
                  Module1.RevertToSelf();
                  K2Server.GetLogger().LogMessage("ProcessInstance.RunAs", 3112, null);
                }

                appMan.RecycleExtender(extender);
                K2Server.AppDomainFinish(m_ExecutingProcID);
              }
            }
            catch (Exception exc2)
            {
              {
                // A failure inside the exception extender itself is logged and the original error
                // stays unhandled.
                K2Server.GetLogger().LogExceptionMsg("ProcessInstance.HandleException", 28083, new string[] { contextType + @": " + exc2.GetBaseException().Message }, exc2);
                return false;
              }
            }
          }
        }
        else
        {
          K2Server.GetLogger().LogExceptionMsg("ProcessInstance.HandleException", 28083, new String[] { contextType.ToString() + @": " + exception.GetBaseException().Message }, exception);
          return false;
        }
      }
      else
      {
        K2Server.GetLogger().LogExceptionMsg("ProcessInstance.HandleException", 28083, new String[] { contextType.ToString() + @": " + exception.GetBaseException().Message }, exception);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Schedules what follows an event on a destination. The next event of the activity becomes a
    /// new event instance queued at the end by its type; with no event left, a Flow item goes to
    /// the front so the destination's succeeding rule runs next.
    /// </summary>
    internal void AddNextActivityItem(Event currentEvent, ActivityInstanceDestination actInstDest)
    {
      if(!this.m_IsTerminating)
      {
        Event ev = actInstDest.m_ActInst.m_Activity.GetNextEvent(currentEvent);
        // Event types other than Server, Client and IPC get an instance but no queued item.
        if(ev != null)
        {
          EventInstance eventInst = this.CreateEventInst(actInstDest, ev);
          switch(ev.m_Type)
          {
          case EventType.Server:
            EnqueueState(new K2StateItem(State.ServerEvent, eventInst, eventInst.m_ID));
            break;
          case EventType.Client:
            EnqueueState(new K2StateItem(State.ClientEvent, eventInst, eventInst.m_ID));
            break;
          case EventType.IPC:
            EnqueueState(new K2StateItem(State.IPCEvent, eventInst, eventInst.m_ID));
            break;
          }
        }
        else
          PushState(new K2StateItem(State.Flow, actInstDest, actInstDest.m_ID));
      }
    }

    /// <summary>
    /// Handles a GotoActivity item: a new instance of the target activity starts with no incoming
    /// line, and the reset is audited under the user who asked for it.
    /// </summary>
    internal void ExecGotoActivity()
    {
      Activity activity = (Activity)_StateItem.m_Object;
      ActivityInstance actInst = CreateActInst(activity, null);
      AddProcAudit(_StateItem.m_ExecutingUser, String.Format(Global.m_RM.GetString("ProcReset"), activity.m_Name));
      K2Server.GetLogger().LogMessage("ProcessInstance.ExecGotoActivity", 25090, new String[] { activity.m_Name, Convert.ToString(actInst.m_ID), m_Process.m_Name, Convert.ToString(m_ID) });
      // The start activity flows straight on; any other activity runs its pre-activity step and is
      // expired when that fails.
      if(activity == m_Process.m_Start)
        ExecFlow(actInst);
      else
        if(!actInst.ExecPreActivity())
        actInst.SetStatus(ActInstStatus.Expired);
      K2Server.GetLogger().LogMessage("ProcessInstance.ExecGotoActivity", 25170, new String[] { m_Process.m_Name, Convert.ToString(m_ID), activity.m_Name, "Goto", Convert.ToString(actInst.m_Status) });
    }

    /// <summary>
    /// Expires every activity instance held in memory, passing continueExecution to each.
    /// </summary>
    internal void ExpireActInsts(Boolean continueExecution)
    {
      foreach(ActivityInstance actInst in m_ActInsts)
        actInst.Expire(continueExecution);
    }

    /// <summary>
    /// Index 0 is where Run puts interrupted items back, so a pushed item runs before the ones
    /// queued by EnqueueState.
    /// </summary>
    internal void PushState(K2StateItem state)
    {
      this.InsertState(state, 0);
    }

    internal void InsertState(K2StateItem state, Int32 index)
    {
      this._State.Add(state, index);
    }

    internal void EnqueueState(K2StateItem state)
    {
      this._State.Add(state);
    }

    /// <summary>
    /// Expires an activity instance named by the current item unless it is already Expired or
    /// Completed.
    /// </summary>
    internal void ExecExpireActivity()
    {
      ActivityInstance actInst = (ActivityInstance)this._StateItem.m_Object;
      if(actInst != null)
      {
        switch(actInst.m_Status)
        {
        case ActInstStatus.Expired:
        case ActInstStatus.Completed:
          break;
        default:
          K2Server.GetLogger().LogMessage("ProcessInstance.ExecExpireActivity", 25095, new String[] { actInst.Activity.Name, Convert.ToString(actInst.ID), this.m_Process.Name, Convert.ToString(this.m_ID) });
          actInst.SetExpired();

          // Only if the expiry took effect is a FlowActInst item put at the front, so the
          // activity's outgoing flow runs next.
          if(actInst.m_Status == ActInstStatus.Expired)
            this._State.Add(new K2StateItem(State.FlowActInst, actInst, actInst.ID), 0);

          K2Server.GetLogger().LogMessage("ProcessInstance.ExecExpireActivity", 25170, new String[] { this.m_Process.Name, Convert.ToString(this.m_ID), actInst.Activity.Name, "Expire", Convert.ToString(actInst.Status) });
          break;
        }
      }
    }

    /// <summary>
    /// Each new line instance takes an id and is registered on its source activity and in the
    /// instance-wide list.
    /// </summary>
    internal LineInstance CreateLineInst(Line line, ActivityInstance actInst)
    {
      LineInstance lineInst = new LineInstance(this, line, actInst);
      lineInst.m_ID = this.GetNewID();
      actInst.m_StartLineInsts.Add(lineInst);
      m_LineInsts.Add(lineInst);

      return lineInst;
    }

    internal ActivityInstance CreateActInst(Activity activity, LineInstance lineInst)
    {
      ActivityInstance actInst = new ActivityInstance(this, activity, lineInst);

      // The id is set before the line is linked, so the line records the activity with its final
      // id.
      actInst.m_ID = GetNewID();
      if(lineInst != null)
        lineInst.SetFinishActivityInstance(actInst, true);

      m_ActInsts.Add(actInst);
      // Fields are copied only after the activity instance is registered; the started event fires
      // last.
      actInst.CopyActFields();

      ActivityInstanceEvents.ActivityStartedEvent(actInst);

      return actInst;
    }

    internal ActivityInstanceDestination CreateActInstDestUser(ActivityInstance actInst, Destination dest)
    {
      ActivityInstanceDestination actInstDest = new ActivityInstanceDestination(this, actInst);

      actInstDest.m_ID = this.GetNewID();
      // Types other than User, Queue and Group leave the destination with no assignee.
      switch(dest.Type)
      {
      case DestinationType.User:
        actInstDest.SetUser(dest.Name);
        break;
      case DestinationType.Queue:
        actInstDest.SetQueue(dest.Name);
        break;
      case DestinationType.Group:
        actInstDest.SetGroup(dest.Name);
        break;
      }
      actInstDest.CopyActFields();
      actInst.m_Destinations.Add(actInstDest);
      this.m_ActInstDests.Add(actInstDest);

      return actInstDest;
    }

    /// <summary>
    /// A destination with no assigned user, registered on the activity and in the instance-wide
    /// list like the user variant.
    /// </summary>
    internal ActivityInstanceDestination CreateActInstDestSingle(ActivityInstance actInst)
    {
      ActivityInstanceDestination actInstDest = new ActivityInstanceDestination(this, actInst);

      actInstDest.m_ID = this.GetNewID();
      actInstDest.SetSingleInstance();
      actInstDest.CopyActFields();
      actInst.m_Destinations.Add(actInstDest);
      this.m_ActInstDests.Add(actInstDest);

      return actInstDest;
    }

    /// <summary>
    /// Each new event instance takes an id and is registered on its destination and in the
    /// instance-wide list.
    /// </summary>
    internal EventInstance CreateEventInst(ActivityInstanceDestination actInstDest, Event ev)
    {
      EventInstance eventInst = new EventInstance(this, actInstDest, ev);

      eventInst.m_ID = this.GetNewID();
      actInstDest.m_EventInsts.Add(eventInst);
      m_EventInsts.Add(eventInst);

      return eventInst;
    }

    /// <summary>
    /// Escalation instances follow the same pattern: a new id, then registration on the owner and
    /// in the instance-wide list.
    /// </summary>
    internal ProcessEscalationInstance CreateProcEscInst(ProcessEscalation escalation)
    {
      ProcessEscalationInstance procEscInst = new ProcessEscalationInstance(this, escalation);

      procEscInst.m_ID = this.GetNewID();
      this.m_ProcEscInsts.Add(procEscInst);
      return procEscInst;
    }

    internal ActivityEscalationInstance CreateActEscInst(ActivityInstance actInst, ActivityEscalation escalation)
    {
      ActivityEscalationInstance actEscInst = new ActivityEscalationInstance(this, actInst, escalation);
      actEscInst.m_ID = this.GetNewID();
      actInst.m_EscInsts.Add(actEscInst);
      this.m_ActEscInsts.Add(actEscInst);
      return actEscInst;
    }

    internal EventEscalationInstance CreateEventEscInst(EventInstance eventInst, EventEscalation escalation)
    {
      EventEscalationInstance eventEscInst = new EventEscalationInstance(this, eventInst, escalation);
      eventEscInst.m_ID = this.GetNewID();
      eventInst.m_EscInsts.Add(eventEscInst);
      this.m_EventEscInsts.Add(eventEscInst);
      return eventEscInst;
    }

    internal void AddProcAudit(String user, String message)
    {
      // An empty or null user keeps the current audit user. Entries collect until SetSaved empties
      // the trail after a save.
      if(String.IsNullOrEmpty(user) == false)
        _AuditUser = user;
      _ProcAuditTrail.Add(message);
    }

    internal void AddProcAudit(String message)
    {
      _ProcAuditTrail.Add(message);
    }

    internal void AddActAudit(Int32 actInstID, String message)
    {
      _ActAuditTrail.Add(actInstID, message);
    }

    /// <summary>
    /// A null user is stored as an empty string; the location is stored as given.
    /// </summary>
    internal void SetAuditInfo(String user, String location)
    {
      _AuditUser = user;
      if(_AuditUser == null)
        _AuditUser = String.Empty;
      _AuditLocation = location;
    }

    /// <summary>
    /// On a cache miss, that one stored item is loaded and the lookup repeated; a hit after loading
    /// is logged as 28086.
    /// </summary>
    internal ActivityInstance GetCachedActivityInstance(Int32 id)
    {
      ActivityInstance instance = m_ActInsts.Find(id);
      if(instance == null)
      {
        this.LoadStateItems(id);
        instance = m_ActInsts.Find(id);
        if(instance != null)
          K2Server.GetLogger().LogMessage("ProcessInstance.GetCachedActivityInstance", 28086, new String[] { "Activity", Convert.ToString(id) });
      }
      return instance;
    }

    internal LineInstance GetCachedLineInstance(Int32 id)
    {
      LineInstance instance = m_LineInsts.Find(id);
      if(instance == null)
      {
        this.LoadStateItems(id);
        instance = m_LineInsts.Find(id);
        if(instance != null)
          K2Server.GetLogger().LogMessage("ProcessInstance.GetCachedLineInstance", 28086, new String[] { "Line", Convert.ToString(id) });
      }
      return instance;
    }

    internal void ReadStateItems(ProcInstStateCollection items, Boolean order)
    {
      // Each stored item becomes a new activity or line instance added to its list; other item
      // types are ignored. Every item is disposed once read.
      if(items == null)
        throw new ArgumentNullException("items");

      foreach(ProcInstStateItem item in items)
      {
        switch(item.ItemStateType)
        {
        case ItemStateType.Activity:
          ActivityInstance actInst = new ActivityInstance(this);
          actInst.Load(item.State);
          m_ActInsts.Add(actInst);
          break;
        case ItemStateType.Line:
          LineInstance lineInst = new LineInstance(this);
          lineInst.Load(item.State);
          m_LineInsts.Add(lineInst);
          break;
        }
        item.Dispose();
      }
      // Bulk loads sort both lists by id; single-item loads skip the sort.
      if(order == true)
      {
        m_ActInsts.OrderAsc();
        m_LineInsts.OrderAsc();
      }
    }

    /// <summary>
    /// Reads both lazy properties only to force the stored activity and line instances to load.
    /// </summary>
    internal void LoadAllInstancesForLIM()
    {
      var ai = this.ActivityInstances;
      var li = this.LineInstances;
    }

    #endregion Methods

    #region Internal Properties

    /// <summary>
    /// Every internal property below reads or writes m_RuntimeData, so none can be used after
    /// DisposeInternal has set it to null.
    /// </summary>
    internal K2State _State
    {
      get
      {
        return m_RuntimeData.m_State;
      }
    }

    internal Worklist _Worklist
    {
      get
      {
        return m_RuntimeData.m_Worklist;
      }
    }

    internal ServerList _ServerList
    {
      get
      {
        return m_RuntimeData.m_ServerList;
      }
    }

    internal ProcAuditTrail _ProcAuditTrail
    {
      get
      {
        return m_RuntimeData.m_ProcAuditTrail;
      }
    }

    internal ActAuditTrail _ActAuditTrail
    {
      get
      {
        return m_RuntimeData.m_ActAuditTrail;
      }
    }

    internal EscalationLog _EscalationLog
    {
      get
      {
        return m_RuntimeData.m_ActEscLog;
      }
    }

    internal ProcessEscalationLog _ProcessEscalationLog
    {
      get
      {
        return m_RuntimeData.m_ProcEscLog;
      }
    }

    internal EventEscalationLog _EventEscalationLog
    {
      get
      {
        return m_RuntimeData.m_EventEscLog;
      }
    }

    internal ArrayList _AsyncItems
    {
      get
      {
        return m_RuntimeData.m_AsyncItems;
      }
    }

    internal ArrayList _RemoveAsyncItems
    {
      get
      {
        return m_RuntimeData.m_RemoveAsyncItems;
      }
    }

    internal ErrorLog _ErrorLog
    {
      get
      {
        return m_RuntimeData.m_ErrorLog;
      }
    }

    /// <summary>
    /// The item Run is executing now. Handlers such as ExecDestQueue and ExecGotoActivity read
    /// their object or object id from it, and SaveError pushes it back.
    /// </summary>
    internal K2StateItem _StateItem
    {
      get
      {
        return m_RuntimeData.m_StateItem;
      }
      set
      {
        m_RuntimeData.m_StateItem = value;
      }
    }

    internal String _AuditUser
    {
      get
      {
        return m_RuntimeData.m_AuditUser;
      }
      set
      {
        m_RuntimeData.m_AuditUser = value;
      }
    }

    internal String _AuditLocation
    {
      get
      {
        return m_RuntimeData.m_AuditLocation;
      }
      set
      {
        m_RuntimeData.m_AuditLocation = value;
      }
    }

    internal Boolean _IsIPC
    {
      get
      {
        return m_RuntimeData.m_IsIPC;
      }
      set
      {
        m_RuntimeData.m_IsIPC = value;
      }
    }

    internal IPC _IPC
    {
      get
      {
        return m_RuntimeData.m_IPC;
      }
      set
      {
        m_RuntimeData.m_IPC = value;
      }
    }

    internal IPCReturn _IPCReturn
    {
      get
      {
        return m_RuntimeData.m_IPCReturn;
      }
      set
      {
        m_RuntimeData.m_IPCReturn = value;
      }
    }

    internal Int32 _RemoveIPC
    {
      get
      {
        return m_RuntimeData.m_RemoveIPC;
      }
      set
      {
        m_RuntimeData.m_RemoveIPC = value;
      }
    }

    internal IntList _RemoveIPCEventInsts
    {
      get
      {
        return m_RuntimeData.m_RemoveIPCEventInsts;
      }
    }

    internal K2ProcInstDestQueues _DestQueues
    {
      get
      {
        return m_RuntimeData.m_DestQueues;
      }
    }

    internal Int32 _NewID
    {
      get
      {
        return m_RuntimeData.m_NewID;
      }
      set
      {
        m_RuntimeData.m_NewID = value;
      }
    }

    internal Int32 _OpenItems
    {
      get
      {
        return m_RuntimeData.m_OpenItems;
      }
      set
      {
        m_RuntimeData.m_OpenItems = value;
        // Negative values are clamped to 0. Example: setting -2 stores 0, so the Run check for
        // zero open items still works after too many decrements.
        if(value < 0)
          m_RuntimeData.m_OpenItems = 0;
      }
    }

    internal Int32 _FieldID
    {
      get
      {
        return m_RuntimeData.m_FieldID;
      }
      set
      {
        m_RuntimeData.m_FieldID = value;
      }
    }

    internal Boolean _Sync
    {
      get
      {
        return m_RuntimeData.m_Sync;
      }
      set
      {
        m_RuntimeData.m_Sync = value;
      }
    }

    internal Int32 _Version
    {
      get
      {
        return m_RuntimeData.m_Version;
      }
      set
      {
        m_RuntimeData.m_Version = value;
      }
    }

    #endregion Internal Properties
  }
}
