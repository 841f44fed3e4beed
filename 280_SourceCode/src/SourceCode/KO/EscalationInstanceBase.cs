using System;
using System.Data;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using SourceCode.KO.Eventing;

namespace SourceCode.KO
{
  /// <summary>
  /// Defines a single instance of an Escalation that is run at a certain time during a process instance.
  /// </summary>
  public class EscalationInstanceBase : MarshalByRefObject, IDisposable
  {
    /// <summary>
    /// Set by SetStatus, Expire and the ExecDate setter, and cleared by SetSaved and Load, so it
    /// shows whether unsaved changes exist.
    /// </summary>
    internal Boolean m_Modified = false;
    internal int m_ID = 0;
    internal ProcessInstance m_ProcInst = null;
    internal EscalationBase m_Esc = null;
    internal EscRuleResult m_EscRuleResult = EscRuleResult.Empty;
    internal EscalationInstanceStatus m_Status = EscalationInstanceStatus.Empty;
    internal DateTime m_ExecDate = DateTime.MinValue;
    internal int m_Repeats = 0;
    internal int m_RepeatDays = 0;
    internal int m_RepeatSecs = 0;
    internal int m_RepeatCount = 0;
    internal String m_ZoneName = String.Empty;
    internal AsyncType m_AsyncType;

    public int ID
    {
      get { return m_ID; }
    }

    public ProcessInstance ProcessInstance
    {
      get { return m_ProcInst; }
    }

    public EscalationBase Escalation
    {
      get { return m_Esc; }
    }

    public EscalationInstanceStatus Status
    {
      get { return m_Status; }
    }

    public override object InitializeLifetimeService()
    {
      if (K2Server.m_MakeUseOfLeases)
        return base.InitializeLifetimeService();
      else
        return null;
    }

    internal EscalationInstanceBase(ProcessInstance procinst)
    {
      m_ProcInst = procinst;
    }

    internal EscalationInstanceBase(ProcessInstance procinst, EscalationBase esc)
    {
      m_ProcInst = procinst;
      m_Esc = esc;
    }

    private void __Dispose()
    {
      __Clear();
      GC.SuppressFinalize(this);
    }

    private void __Clear()
    {
      if (m_ProcInst != null) {
        m_ProcInst = null;
      }
      if (m_Esc != null) {
        m_Esc = null;
      }
      RemotingServices.Disconnect(this);
    }

    internal void SetSaved()
    {
      m_Modified = false;
    }

    /// <summary>
    /// The field order here must match the read order in EscalationInstance.Load. ZoneName is
    /// written only for archive version 13 or later.
    /// </summary>
    internal void Save(ArchiveX ar)
    {
      ar.AddInt32(m_ID);
      // A missing escalation is written as ID 0, and Load reads 0 back as no escalation.
      ar.AddInt32((m_Esc != null)? m_Esc.m_ID : 0);
      ar.AddByte((byte)m_Status);
      ar.AddDateTime(m_ExecDate);
      ar.AddInt32(m_Repeats);
      ar.AddInt32(m_RepeatDays);
      ar.AddInt32(m_RepeatSecs);
      ar.AddInt32(m_RepeatCount);
      if (ar.Version >= 13)
        ar.AddString(m_ZoneName);
    }

    internal void SetResult(EscRuleResult value)
    {
      m_EscRuleResult = value;
    }

    internal void SetStatus(EscalationInstanceStatus value)
    {
      m_Status = value;
      m_Modified = true;
    }

    /// <summary>
    /// Only Active or Error instances can expire; every other status is left unchanged.
    /// </summary>
    internal void Expire()
    {
      switch(m_Status) {
        case EscalationInstanceStatus.Active :
        case EscalationInstanceStatus.Error :
          // Only an Active instance still has a queued async item, so only that case asks the
          // process instance to remove it.
          if (m_Status == EscalationInstanceStatus.Active) {
            K2AsyncItem Item = new K2AsyncItem();
            Item.m_ProcInstID = m_ProcInst.m_ID;
            Item.m_ItemID = m_ID;
            Item.m_Type = m_AsyncType;
            m_ProcInst._RemoveAsyncItems.Add(Item);
          }
          m_Status = EscalationInstanceStatus.Expired;
          m_Modified = true;
          break;
      }
    }

    internal DateTime ExecDate
    {
      set {
        m_ExecDate = value;
        m_Modified = true;
      }
      get { return m_ExecDate; }
    }

    /// <summary>
    /// Completed and Expired instances are final, so Load does not put them back into the
    /// collection.
    /// </summary>
    internal Boolean MustKeepState
    {
      get { return m_Status != EscalationInstanceStatus.Completed && m_Status != EscalationInstanceStatus.Expired; }
    }

    [HandleProcessCorruptedStateExceptions()]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        __Dispose();
      else
        __Clear();
    }

    /// <summary>
    /// Release the resources that are held before the object is destroyed
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

  } // EscalationInstanceBase

  public class EscalationActionContextBase : MarshalByRefObject, IDisposable
  {
    internal ProcessInstance m_ProcInst;

    public ProcessInstance ProcessInstance
    {
      get { return m_ProcInst; }
    }

    public StringTable StringTable
    {
      get { return m_ProcInst.m_Process.m_StringTable; }
    }

    public override object InitializeLifetimeService()
    {
      if (K2Server.m_MakeUseOfLeases)
        return base.InitializeLifetimeService();
      else
        return null;
    }

    internal EscalationActionContextBase(EscalationInstanceBase escinst)
    {
      m_ProcInst = escinst.m_ProcInst;
    }

    private void __Dispose()
    {
      __Clear();
      GC.SuppressFinalize(this);
    }

    private void __Clear()
    {
      if (m_ProcInst != null) {
        m_ProcInst = null;
      }
      RemotingServices.Disconnect(this);
    }

    [HandleProcessCorruptedStateExceptions()]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        __Dispose();
      else
        __Clear();
    }

    /// <summary>
    /// Release the resources that are held before the object is destroyed
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }

  public class EscalationActionContext : EscalationActionContextBase
  {
    internal ActivityInstance m_ActInst;
    internal Destinations m_Destinations;
    internal Boolean m_ExpireActivity;
    internal Boolean m_GotoActivity;
    internal Boolean m_Redirect;

    public ActivityInstance ActivityInstance
    {
      get { return m_ActInst; }
    }

    public Destinations Destinations
    {
      get { return m_Destinations; }
    }

    /// <summary>
    /// Expire and goto cannot be combined in one context, and a pending redirect is dropped in
    /// favor of the expire.
    /// </summary>
    public void ExpireActivity(string activityName)
    {
      if (m_GotoActivity)
        K2Server.GetLogger().ThrowLogMessage("EscalationActionContext.ExpireActivity", 28000, null); // can't expire && goto in same context
      if (m_ExpireActivity)
        K2Server.GetLogger().ThrowLogMessage("EscalationActionContext.ExpireActivity", 28001, null); // can't expire more than once in same context
      if (m_Redirect)
        m_Redirect = false; // don't redirect, but do expire

      // Expires every instance of the named activity, not only the one this escalation belongs to.
      foreach(ActivityInstance actInst in m_ProcInst.m_ActInsts.Find(activityName))
        actInst.Expire(true);
    }

    /// <summary>
    /// State items are pushed with GotoActivity first, then ExpireAll when expireAll is true.
    /// Without expireAll, only instances of the current activity are expired.
    /// </summary>
    public void GotoActivity(string activityName, /* in */ [MarshalAs(UnmanagedType.U1)] Boolean expireAll)
    {
      if (m_GotoActivity)
        K2Server.GetLogger().ThrowLogMessage("EscalationActionContext.GotoActivity", 28000, null); // can't redirect twice
      if (m_ExpireActivity)
        K2Server.GetLogger().ThrowLogMessage("EscalationActionContext.GotoActivity", 28001, null); // can't expire && redirect in same context
      if (m_Redirect)
        m_Redirect = false; // don't redirect, but do expire

      Activity nextact = m_ProcInst.m_Process.m_Activities.Find(activityName);
      // ThrowLogMessage is relied on to throw here; if it returned, nextact would be null on the
      // next line.
      if (nextact == null)
        K2Server.GetLogger().ThrowLogMessage("EscalationActionContext.GotoActivity", 25224, new String[]{activityName});
      m_ProcInst.PushState(new K2StateItem(State.GotoActivity, nextact, nextact.m_ID));
      if (expireAll)
        m_ProcInst.PushState(new K2StateItem(State.ExpireAll, null, 0));
      else {
        foreach(ActivityInstance actInst in m_ProcInst.m_ActInsts.Find(m_ActInst.m_Activity.m_Name))
          actInst.Expire(false);
      }
    }

    public void GotoActivity(string activityName)
    {
      GotoActivity(activityName, true);
    }

    /// <summary>
    /// The setter has the same checks as ExpireActivity and GotoActivity, so a redirect cannot be
    /// set once a goto or an expire has been done.
    /// </summary>
    public Boolean Redirect
    {
      set {
        if (m_GotoActivity)
          K2Server.GetLogger().ThrowLogMessage("EscalationActionContext.Redirect", 28000, null); // can't redirect twice
        if (m_ExpireActivity)
          K2Server.GetLogger().ThrowLogMessage("EscalationActionContext.Redirect", 28001, null); // can't expire && redirect in same context
        m_Redirect = value;
      }
      get { return m_Redirect; }
    }

    internal EscalationActionContext(EscalationInstance escinst) : base(escinst)
    {
      m_ActInst = escinst.m_ActInst;
      m_Destinations = new Destinations();
      m_ExpireActivity = false;
      m_GotoActivity = false;
      m_Redirect = false;
    }

    private void __Dispose()
    {
      __Clear();
      GC.SuppressFinalize(this);
    }

    private void __Clear()
    {
      if (m_ActInst != null) {
        m_ActInst = null;
      }
      Destinations dests = m_Destinations;
      if (dests != null) {
        ((IDisposable)dests).Dispose();
        m_Destinations = null;
      }
    }

    [HandleProcessCorruptedStateExceptions()]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        try {
          __Dispose();
        }
        finally {
          base.Dispose(true);
        }
      else
        try {
          __Clear();
        }
        finally {
          base.Dispose(false);
        }
    }
  }

  public class ActivityEscalationActionContext : EscalationActionContext
  {
    internal ActivityEscalationActionContext(ActivityEscalationInstance escinst) : base(escinst)
    {
    }

    private void __Dispose()
    {
      __Clear();
      GC.SuppressFinalize(this);
    }

    private void __Clear()
    {
    }

    [HandleProcessCorruptedStateExceptions()]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        try {
          __Dispose();
        }
        finally {
          base.Dispose(true);
        }
      else
        try {
          __Clear();
        }
        finally {
          base.Dispose(false);
        }
    }
  }

  /// <summary>
  /// Defines a single instance of an Escalation that is run at a certain time during a process instance.
  /// </summary>
  public class EscalationInstance : EscalationInstanceBase
  {
    internal ActivityInstance m_ActInst = null;

    /// <summary>
    /// Gets the ActivityInstance that this is an EscalationInstance for.
    /// </summary>
    public ActivityInstance ActivityInstance
    {
      get { return m_ActInst; }
    }

    public new Escalation Escalation
    {
      get { return (Escalation)m_Esc;  }
    }

    /// <summary>
    /// The catch disposes the base part before rethrowing, so a failed construction does not leave
    /// a remoting registration behind.
    /// </summary>
    /// <summary>
    /// An instance to Load from an archive: the escalation is found there by its ID.
    /// </summary>
    internal EscalationInstance(ActivityInstance actinst)
            : base(actinst.m_ProcInst)
    {
      m_ActInst = actinst;
      m_AsyncType = AsyncType.Escalation;
    }

    internal EscalationInstance(ProcessInstance procinst, ActivityInstance actinst, ActivityEscalation esc)
            : base(procinst, esc)
    {
      m_ActInst = actinst;
      try {
        m_AsyncType = AsyncType.Escalation;
      }
      catch(Exception) {
        base.Dispose(true);
        throw;
      }
    }

    private void __Dispose()
    {
      __Clear();
      GC.SuppressFinalize(this);
    }

    private void __Clear()
    {
      if (m_ActInst != null) {
        m_ActInst = null;
      }
    }

    /// <summary>
    /// Reads fields in the order Save writes them. Archives older than version 10 shift the
    /// escalation ID by a compatibility seed.
    /// </summary>
    internal void Load(ArchiveX ar)
    {
      m_ID = ar.GetInt32();
      int escID = ar.GetInt32();
      if (ar.Version < 10)
        escID += K2Sql.GetCompatibilitySeedAlteration("Esc");
      if (escID == 0) {
        m_Esc = null;
      }
      else {
        m_Esc = m_ActInst.m_Activity.FindEsc(escID);
        // If the ID is not in the current process version, older versions are searched from newest
        // to oldest. The name found there is then mapped back to the current activity's
        // escalation.
        if (m_Esc == null) { // find in previous version
          int version = m_ProcInst.m_Process.m_Version - 1;
          while(version > 0) {
            Process proc = K2Sql.GetProcess(K2Sql.GetProcID(m_ProcInst.m_Process.m_FullName, version, false));
            if (proc != null) {
              Activity act = proc.m_Activities.Find(m_ActInst.m_Activity.m_Name);
              if (act != null) {
                Escalation esc = act.FindEsc(escID);
                if (esc != null) {
                  m_Esc = m_ActInst.m_Activity.FindEsc(esc.m_Name);
                  break;
                }
              }
            }
            --version;
          }
        }
      }
      m_Status = (EscalationInstanceStatus)ar.GetByte();
      m_ExecDate = ar.GetDateTime();
      m_Repeats = ar.GetInt32();
      m_RepeatDays = ar.GetInt32();
      m_RepeatSecs = ar.GetInt32();
      m_RepeatCount = ar.GetInt32();
      if (ar.Version >= 13)
        m_ZoneName = ar.GetString();
      m_Modified = false;

      // Only live instances with a resolved escalation are registered with the process instance.
      if (m_Esc != null && MustKeepState) {
        ((EscalationInstances)m_ProcInst.m_ActEscInsts).Add(this);
      }
    }

    [HandleProcessCorruptedStateExceptions()]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        try {
          __Dispose();
        }
        finally {
          base.Dispose(true);
        }
      else
        try {
          __Clear();
        }
        finally {
          base.Dispose(false);
        }
    }

  } // EscalationInstance

  /// <summary>
  /// Defines a single instance of an ActivityEscalation that is run at a certain time during a process instance.
  /// </summary>
  public class ActivityEscalationInstance : EscalationInstance
  {
    /// <summary>
    /// Gets the ActivityEscalation that this is an instance for.
    /// </summary>
    public new ActivityEscalation Escalation
    {
      get { return (ActivityEscalation)m_Esc; }
    }

    /// <summary>
    /// Execute the escalation rule of this instance.
    /// </summary>
    public void ExecActEscRule()
    {
      ActivityEscalationRuleContext ctx = new ActivityEscalationRuleContext(this);
      try {
        ActivityEscalationRuleEvents.ActivityEscalationRuleStartedEvent(ctx);
        K2Server.GetLogger().LogMessage("ProcessInstance.ExecActEscRule", 25061, new String[]{Escalation.Name, ID.ToString(), Escalation.Activity.Name, ActivityInstance.ID.ToString(), m_ProcInst.m_Process.Name, m_ProcInst.m_ID.ToString() });
        if( m_ProcInst.ExecuteExtender(Escalation.m_Rule, State.Flow, ContextType.EscalationRule, ctx,
                          m_ActInst.m_ID, Escalation.m_Name, Escalation.m_Activity.m_Excep) ) {
          // An execute date earlier than the activity start is reset to the process start date.
          if( m_ExecDate < m_ActInst.m_StartDate ) {
            K2Server.GetLogger().LogWarningMessage("ProcessInstance.ExecActEscRule", Global.m_RM.GetString("EscDateSmaller"), Escalation.Name);
            m_ExecDate = m_ProcInst.m_StartDate;
          }
          SetResult(EscRuleResult.Completed);
        }
        else {
          SetResult(EscRuleResult.Error);
        }
        ActivityEscalationRuleEvents.ActivityEscalationRuleCompletedEvent(ctx);
        K2Server.GetLogger().LogMessage("ProcessInstance.ExecActEscRule", 25170, new String[]{m_ProcInst.m_Process.Name, m_ProcInst.m_ID.ToString(), Escalation.Name, "ActEscRule", m_EscRuleResult.ToString()});
      }
      finally {
        if (ctx != null)
          ctx.Dispose();
      }
    }

    /// <summary>
    /// Execute the escalation based on the instance for the ActivityInstance.
    /// </summary>
    public void ExecActivityEscalation()
    {
      switch(m_Status) {
        case EscalationInstanceStatus.Expired :
        case EscalationInstanceStatus.Completed :
          { } // ignore
          break;
        default:
          {
            // Check Whether the Activity is Still Active
            // Activity instances may become obsolete in mid of process execution,
            // and underlying Escalation instances or Escalation actions should react accordingly.
            ActivityInstance actInst = m_ActInst;
            // Escalations for activities that are no longer active are skipped, and their status
            // is left unchanged.
            if (actInst.Status == ActInstStatus.Active) {
              ActivityEscalationActionContext ctx = new ActivityEscalationActionContext(this);
              try {
                K2Server.GetLogger().LogMessage("ProcessInstance.ExecActivityEscalation", 25061, new String[]{Escalation.Name, m_ID.ToString(), Escalation.Activity.Name, ActivityInstance.ID.ToString(), m_ProcInst.m_Process.Name, m_ProcInst.m_ID.ToString() });
                if (!m_ProcInst.ExecuteExtender(Escalation.m_Action, State.ActivityEscalation, ContextType.EscalationAction, ctx,
                                  m_ID, Escalation.m_Name, Escalation.m_Activity.m_Excep)) {
                  // The status is left unchanged on failure, so the escalation can be retried
                  // later.
                  m_ProcInst.SetErrorState(); // don't change instance state, so keep state for further processing
                }
                else {
                  DateTime now;

                  // change destinations
                  if (ctx.Redirect) {
                    // If the new destinations are rejected, an error is logged and the switch is
                    // left with break. No history is written and the repeat count is not
                    // incremented.
                    if (!actInst.ReplaceDestinations(ctx.Destinations)) {
                      now = DateTime.Now;
                      m_ProcInst._ErrorLog.SetError
                        (State.ActivityEscalation,
                         ContextType.EscalationRule,
                         m_ID,
                         Global.m_RM.GetString("NoDestination"),
                         now,
                         Escalation.m_Action,
                         Escalation.m_Name,
                         String.Empty
                        );
                      m_ProcInst.SetErrorState(); // don't change instance state, so keep state for further processing
                      break;
                    }
                  }

                  // keep history info
                  m_ProcInst._EscalationLog.Add(new EscalationLogEntry(m_ID, m_ActInst.m_ID, Escalation.m_ID, m_ExecDate));

                  // repeat if wanted
                  int cnt = ++m_RepeatCount;
                  if (cnt <= m_Repeats) {

                    // Working hours take priority over the zone when the next run is scheduled.
                    // Each repeat is measured from the current time, not from the previous execute
                    // date.
                    WorkHours workhours = Escalation.m_Activity.m_WorkHours;
                    if (workhours != null)
                      m_ExecDate = workhours.CalcDate(DateTime.Now, m_RepeatDays, m_RepeatSecs);
                    else {
                      TimeSpan timeout = new TimeSpan(m_RepeatDays, 0, 0, m_RepeatSecs);
                      DateTime now1 = DateTime.Now;

                      m_ExecDate = K2Server.m_AVZones.ZoneCalculateEvent(m_ZoneName, now1, timeout);
                    }
                    int id = m_ID;
                    // The item carries the process instance ID and this instance's ID, the same
                    // pair that Expire uses to remove it.
                    m_ProcInst._AsyncItems.Add(new K2AsyncItem(m_ProcInst.m_ID, id, AsyncType.Escalation, m_ExecDate));
                    SetStatus(EscalationInstanceStatus.Active);
                    ActivityEscalationRuleEvents.ActivityEscalationInstanceActiveEvent(this);
                  }
                  else {
                    SetStatus(EscalationInstanceStatus.Completed);
                    ActivityEscalationRuleEvents.ActivityEscalationInstanceCompletedEvent(this);
                  }
                  K2Server.GetLogger().LogMessage("ProcessInstance.ExecActivityEscalation", 25170, new String[]{m_ProcInst.m_Process.Name, m_ProcInst.m_ID.ToString(), Escalation.Name, "ActivityEscalation", Status.ToString() });
                }
              }
              finally {
                if (ctx != null)
                  ctx.Dispose();
              }
            }
          }
          break;
      } // switch
    }

    internal ActivityEscalationInstance(ActivityInstance actinst) : base(actinst)
    {
    }

    internal ActivityEscalationInstance(ProcessInstance procinst, ActivityInstance actinst, ActivityEscalation esc) : base (procinst, actinst, esc) { }

    private void __Dispose()
    {
      __Clear();
      GC.SuppressFinalize(this);
    }

    private void __Clear()
    {
    }

    [HandleProcessCorruptedStateExceptions()]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        try {
          __Dispose();
        }
        finally {
          base.Dispose(true);
        }
      else
        try {
          __Clear();
        }
        finally {
          base.Dispose(false);
        }
    }

  } // ActivityEscalationInstance

  /// <summary>
  /// Defines the base class for a context for an Escalation Rule.
  /// </summary>
  public class EscalationRuleContextBase : MarshalByRefObject, IDisposable
  {
    internal EscalationInstanceBase m_EscInst;
    internal WorkHours m_WorkHours;
    internal CalculationOptions m_CalculationOptions;

    /// <summary>
    /// Gets the ProcessInstance that this is a context for.
    /// </summary>
    public ProcessInstance ProcessInstance
    {
      get { return m_EscInst.m_ProcInst; }
    }

    /// <summary>
    /// Redefine the EscInst escalation rule. 
    /// The argument that are passed in are from the SetWorkRule vExtended Attribute (in the .NET assembly, it is the return value of the Escalation Rule function).
    /// These values can be modified within the function. The used working hours are from the ActivityDefinition.
    /// </summary>
    /// <param name="ExecDate">The DateTime the escalation rule has to be executed.</param>
    /// <param name="Days">Extend the escalation time with Day.</param>
    /// <param name="Hours">Extend the escalation time with Hour.</param>
    /// <param name="Minutes">Extend the escalation time with Minute.</param>
    /// <param name="Seconds">Extend the escalation time with Second.</param>
    /// <param name="Repeats">Amount of repetitions of the escalation rule.</param>
    /// <param name="ZoneName">Name of the AV Zone to be used for schedule calculation.</param>
    public virtual void SetEscalationRule(DateTime ExecDate, Int32 Days, Int32 Hours, Int32 Minutes, Int32 Seconds, Int32 Repeats, String ZoneName)
    {
      // Workload
      Int32 sec = Hours * 3600 + Minutes * 60 + Seconds;
      m_EscInst.m_Repeats = Repeats;
      m_EscInst.m_RepeatDays = Days;
      m_EscInst.m_RepeatSecs = sec;
      m_EscInst.m_ZoneName = ZoneName;
      // Precedence is zone first, then working hours, then a plain time span. A zone is applied
      // only when ZoneName is non-empty.
      if (!String.IsNullOrEmpty(ZoneName)) {
        TimeSpan timeout = new TimeSpan(Days, Hours, Minutes, Seconds);
        m_EscInst.m_ExecDate = K2Server.m_AVZones.ZoneCalculateEvent(ZoneName, ExecDate, timeout, m_CalculationOptions);
      }
      else if (m_WorkHours != null) {
        m_EscInst.m_ExecDate = (DateTime)m_WorkHours.CalcDate(ExecDate, Days, sec);
      }
      else {
        // Add the Period
        TimeSpan timeout = new TimeSpan(Days, Hours, Minutes, Seconds);
        m_EscInst.m_ExecDate = ExecDate.Add(timeout);
      }
    }

    /// <summary>
    /// Redefine the EscInst escalation rule. 
    /// The argument that are passed in are from the SetWorkRule vExtended Attribute (in the .NET assembly, it is the return value of the Escalation Rule function).
    /// These values can be modified within the function. The used working hours are from the ActivityDefinition.
    /// </summary>
    /// <param name="Days">Extend the escalation time with Day.</param>
    /// <param name="Hours">Extend the escalation time with Hour.</param>
    /// <param name="Minutes">Extend the escalation time with Minute.</param>
    /// <param name="Seconds">Extend the escalation time with Second.</param>
    /// <param name="Repeats">Amount of repetitions of the escalation rule.</param>
    /// <param name="ZoneName">Name of the AV Zone to be used for schedule calculation.</param>
    public virtual void SetEscalationRule(Int32 Days, Int32 Hours, Int32 Minutes, Int32 Seconds, Int32 Repeats, String ZoneName)
    {
      // Workload
      Int32 sec = Hours * 3600 + Minutes * 60 + Seconds;
      m_EscInst.m_Repeats = Repeats;
      m_EscInst.m_RepeatDays = Days;
      m_EscInst.m_RepeatSecs = sec;
      m_EscInst.m_ZoneName = ZoneName;
      if (!String.IsNullOrEmpty(ZoneName)) {
        TimeSpan timeout = new TimeSpan(Days, Hours, Minutes, Seconds);
        m_EscInst.m_ExecDate = K2Server.m_AVZones.ZoneCalculateEvent(ZoneName, DateTime.Now, timeout, m_CalculationOptions);
      }
      else if (m_WorkHours != null) {
        DateTime now = DateTime.Now;
        DateTime execdate = m_WorkHours.CalcDate(now, Days, sec);
        m_EscInst.m_ExecDate = execdate;
      }
      else {
        // Add the Period
        TimeSpan timeout = new TimeSpan(Days, Hours, Minutes, Seconds);
        DateTime now = DateTime.Now;
        DateTime execdate = now.Add(timeout);
        m_EscInst.m_ExecDate = execdate;
      }
    }

    /// <summary>
    /// As the overload with a zone name, with no zone: working hours or a plain time span.
    /// </summary>
    public virtual void SetEscalationRule(DateTime ExecDate, Int32 Days, Int32 Hours, Int32 Minutes, Int32 Seconds, Int32 Repeats)
    {
      SetEscalationRule(ExecDate, Days, Hours, Minutes, Seconds, Repeats, null);
    }

    /// <summary>
    /// As the overload with a zone name, with no zone, counted from now.
    /// </summary>
    public virtual void SetEscalationRule(Int32 Days, Int32 Hours, Int32 Minutes, Int32 Seconds, Int32 Repeats)
    {
      SetEscalationRule(Days, Hours, Minutes, Seconds, Repeats, null);
    }

    /// <summary>
    /// With UseServerDefaultZone the server's default availability zone schedules the escalation;
    /// without it no zone does.
    /// </summary>
    public virtual void SetEscalationRule(DateTime ExecDate, Int32 Days, Int32 Hours, Int32 Minutes, Int32 Seconds, Int32 Repeats, Boolean UseServerDefaultZone)
    {
      SetEscalationRule(ExecDate, Days, Hours, Minutes, Seconds, Repeats, UseServerDefaultZone ? K2Server.m_AVZones.ZoneGetDefault() : null);
    }

    /// <summary>
    /// As the overload with a start date, counted from now.
    /// </summary>
    public virtual void SetEscalationRule(Int32 Days, Int32 Hours, Int32 Minutes, Int32 Seconds, Int32 Repeats, Boolean UseServerDefaultZone)
    {
      SetEscalationRule(Days, Hours, Minutes, Seconds, Repeats, UseServerDefaultZone ? K2Server.m_AVZones.ZoneGetDefault() : null);
    }

    /// <summary>
    /// Redefine the EscInst escalation rule. 
    /// The argument that are passed in are from the SetWorkRule vExtended Attribute (in the .NET assembly, it is the return value of the Escalation Rule function).
    /// These values can be modified within the function. The used working hours are from the ActivityDefinition.
    /// </summary>
    /// <param name="ExecDate">The DateTime the escalation rule has to be executed.</param>
    public virtual void SetEscalationRule(DateTime ExecDate)
    {
      m_EscInst.m_ExecDate = ExecDate;
    }

    /// <summary>
    /// Accesses the StringTable for the process this escalation context is associated with.
    /// </summary>
    public StringTable StringTable
    {
      get { return m_EscInst.m_ProcInst.m_Process.m_StringTable; }
    }

    public CalculationOptions CalculationOptions
    {
      get { return m_CalculationOptions; }
      set { m_CalculationOptions = value; }
    }

    /// <summary>
    /// For remoting
    /// </summary>
    public override object InitializeLifetimeService()
    {
      if (K2Server.m_MakeUseOfLeases)
        return base.InitializeLifetimeService();
      else
        return null;
    }

    /// <summary>
    /// Working hours start out null, so the base context schedules by plain time span or zone
    /// unless a subclass sets them.
    /// </summary>
    internal EscalationRuleContextBase(EscalationInstanceBase evtinst)
    {
      m_EscInst = evtinst;
      m_WorkHours = null;
    }

    private void __Dispose()
    {
      __Clear();
      GC.SuppressFinalize(this);
    }

    private void __Clear()
    {
      if (m_EscInst != null) {
        m_EscInst = null;
      }
      if (m_WorkHours != null) {
        m_WorkHours = null;
      }
      RemotingServices.Disconnect(this);
    }

    [HandleProcessCorruptedStateExceptions()]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        __Dispose();
      else
        __Clear();
    }

    /// <summary>
    /// Release the resources that are held before the object is destroyed
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

  } // EscalationRuleContextBase

  /// <summary>
  /// Defines the context for the Escalation Rule.
  /// </summary>
  public class EscalationRuleContext : EscalationRuleContextBase
  {
    internal ActivityInstance m_ActInst = null;

    /// <summary>
    /// Gets the ActivityInstance that this is a context for.
    /// </summary>
    public ActivityInstance ActivityInstance
    {
      get { return m_ActInst; }
    }

    internal EscalationRuleContext(EscalationInstance escinst) : base(escinst)
    {
      m_ActInst = escinst.m_ActInst;
      try {
        m_WorkHours = m_ActInst.m_Activity.m_WorkHours;
      }
      catch(Exception) {
        base.Dispose(true);
        throw;
      }
    }

    private void __Dispose()
    {
      __Clear();
      GC.SuppressFinalize(this);
    }

    private void __Clear()
    {
      if (m_ActInst != null) {
        m_ActInst = null;
      }
    }

    [HandleProcessCorruptedStateExceptions()]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        try {
          __Dispose();
        }
        finally {
          base.Dispose(true);
        }
      else
        try {
          __Clear();
        }
        finally {
          base.Dispose(false);
        }
    }

  } // EscalationRuleContext
} // SourceCode.KO
