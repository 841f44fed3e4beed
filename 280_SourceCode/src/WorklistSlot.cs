/*
 * Links one event instance to a worklist entry. The constructor that takes an ID and a user makes
 * an assigned slot for that user, while the event-only constructor makes an unassigned slot with
 * ID 0 and an empty user. Worklist.Add later fills m_HeaderID and m_CheckHeader.
 */
using System;
using SourceCode.KO;

#region Worklist
internal class WorklistSlot : IDisposable
{
  public int m_ID;
  public int m_HeaderID;
  public EventInstance m_EventInst;
  public bool m_CheckHeader;
  public bool m_VerifyCredentials;
  public string m_User;
  public bool m_Assigned;

  public WorklistSlot(int id, string user, EventInstance ei)
  {
    this.m_ID = id;
    this.m_HeaderID = 0;
    this.m_EventInst = ei;
    this.m_CheckHeader = false;
    this.m_VerifyCredentials = false;
    this.m_User = user;
    this.m_Assigned = true;
  }

  public WorklistSlot(EventInstance ei)
  {
    this.m_ID = 0;
    this.m_HeaderID = 0;
    this.m_EventInst = ei;
    this.m_CheckHeader = false;
    this.m_VerifyCredentials = false;
    this.m_User = string.Empty;
    this.m_Assigned = false;
  }

    protected virtual void Dispose(bool disposing)
{
    // Both branches only drop the reference to the event instance; they do not dispose the event
    // instance itself.
    if (disposing)
    {
        if (m_EventInst != null)
        {
            m_EventInst = null;
        }
        GC.SuppressFinalize(this);
    }
    else
    {
        if (m_EventInst != null)
        {
            m_EventInst = null;
        }
    }
}

    public void Dispose()
{
    Dispose(true);
    GC.SuppressFinalize(this);
}

}
#endregion
