/*
 * Runs an IPC event of a process instance by executing the event's extender code with an IPC
 * context. On success it either leaves the event open when the destination is synchronous or
 * completes it and queues the next activity item; on failure it marks the event and the process
 * instance as in error.
 */
using System;
using System.Runtime.Remoting.Messaging;
using SourceCode.KO.Eventing;
using SourceCode.Workflow;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
  #region IPCEventInstance class
  internal class
  IPCEventInstance : EventInstance
  {
    public
    IPCEventInstance(ProcessInstance procInst, ActivityInstanceDestination actInstDest, Event evt) : base(procInst, actInstDest, evt)
    {}
    public
    IPCEventInstance(ActivityInstanceDestination actInstDest) : base(actInstDest)
    {}
    public
    void
    ExecIPCEvent()
    {
      string[]
      t_ia;

      Event
      t_ie;

      IPCEventContext
      t_iec;

      ActivityInstanceDestination
      t_aid;

      DateTime
      t_dt;

      // Expired and completed events are left alone, so a repeated call changes nothing.
      switch (m_Status)
      {
        case EventInstStatus.Expired:
        case EventInstStatus.Completed:
          return;
        default:
          break;
      }
      // The event runs only while its destination and its activity instance are active;
      // otherwise it returns without logging or changing status.
      t_aid = m_ActInstDest;
      if (t_aid.m_Status != ActInstDestStatus.Active) return;
      if (t_aid.m_ActInst.m_Status != ActInstStatus.Active) return;
      t_dt = DateTime.Now;
      SetStartDate(t_dt);
      Eventing.EventInstanceEvents.EventStartedEvent(this);
      t_ia =
      new string[6] {
        m_Event.Name,
        ID.ToString(),
        m_Event.m_Activity.Name,
        ID.ToString(),
        m_ProcInst.m_Process.Name,
        m_ProcInst.m_ID.ToString() };
      K2Server.GetLogger().LogMessage("ProcessInstance.ExecIPCEvent", 25050, t_ia);
      t_iec = new IPCEventContext(this);
      t_ie = m_Event;
      // The context's m_IPC is read only when ExecuteExtender reports success.
      if (m_ProcInst.ExecuteExtender(t_ie.m_Code, State.IPCEvent, ContextType.IPCEvent, t_iec, m_ID, t_ie.m_Name, t_ie.m_Exception) == true)
      {
        m_ProcInst._IPC = t_iec.m_IPC;
        t_ie = m_Event;
        m_ProcInst._IPC.m_Name = t_ie.m_Name;
        // A synchronous destination keeps the event Active in the open list and adds one open
        // item, so the event waits; otherwise it completes now and the next activity item is
        // queued.
        if (t_iec.m_IPC.m_DstSync == true)
        {
          SetStatus(EventInstStatus.Active);
          m_EventListType = EventListType.Open;
          m_ProcInst.AddOpenItems(1);
          Eventing.EventInstanceEvents.EventActiveEvent(this);
        }
        else
        {
          SetStatus(EventInstStatus.Completed);
          m_ProcInst.AddNextActivityItem(m_Event, m_ActInstDest);
          Eventing.EventInstanceEvents.EventCompletedEvent(this);
        }

      }
      else
      {
        SetStatus(EventInstStatus.Error);
        t_dt = DateTime.Now;
        SetFinishDate(t_dt);
        m_ProcInst.SetErrorState();
      }
      // The context is disposed after success or failure, but not when an earlier call throws.
      if (t_iec != null)
      {
        t_iec.Dispose();
      }
      // The closing log entry carries the status reached: Active, Completed or Error.
      t_ia =
      new string[5] {
        m_ProcInst.m_Process.Name,
        m_ProcInst.m_ID.ToString(),
        m_Event.Name,
        "IPCEvent",
        Status.ToString() };
      K2Server.GetLogger().LogMessage("ProcessInstance.ExecIPCEvent", 25170, t_ia);
    }
  }
  #endregion
}
