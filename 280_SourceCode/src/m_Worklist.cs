/*
 * Collects the pending worklist slots of a process instance and groups them under WorklistHeader
 * records, one for each pair of activity-instance destination and event. Add finds or creates the
 * header for a slot. CompleteSlot, RemoveEventInst, RemoveActInstDest and RemoveActInst queue
 * completions and removals: a broader removal deletes the matching headers and prunes the narrower
 * queued entries it already covers, and narrower requests are ignored once a broader one is
 * queued. SaveHeaders and LoadHeaders move headers to and from an archive. After a save, SetSaved
 * marks every header as serialized and empties the slot, completion, activity-removal and
 * event-removal lists.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using SourceCode.Workflow.Runtime;
using SourceCode.Logging;
using SourceCode.KO;

#region Worklist Header
/// <summary>
/// A snapshot of IDs and event-instance attributes that is shared by every slot of the same
/// destination and event. m_Serialized marks a header as already written to a saved archive.
/// </summary>
internal class WorklistHeader
{
  public int m_ID;
  public int m_ActInstID;
  public int m_ActInstDestID;
  public int m_ActInstDestFieldID;
  public int m_EventID;
  public int m_EventInstID;
  public int m_EventInstPriority;
  public int m_EventInstExpDuration;
  public DateTime m_EventInstStartDate;
  public string m_Platform;
  public string m_Data;
  public bool m_Serialized;
  public string m_InstructionField;
  public DateTime? m_DueDate;

  public WorklistHeader(int id, int aiid, int aidid, int aidfid, int eid, int eiid, int eip, int eied, DateTime eisd, string Platform, string Data, string instructionField, DateTime? dueDate)
  {
    this.m_ID = id;
    this.m_ActInstID = aiid;
    this.m_ActInstDestID = aidid;
    this.m_ActInstDestFieldID = aidfid;
    this.m_EventID = eid;
    this.m_EventInstID = eiid;
    this.m_EventInstPriority = eip;
    this.m_EventInstExpDuration = eied;
    this.m_EventInstStartDate = eisd;
    this.m_Platform = Platform;
    this.m_Data = Data;
    this.m_Serialized = false;
    this.m_InstructionField = instructionField;
    // An Unspecified due date is tagged Local without shifting, so 10:00 stays 10:00. A Utc value
    // is converted, so 08:00 Utc at UTC+2 becomes 10:00 Local. A Local value stays the same.
    if (dueDate.HasValue)
    {
      if (dueDate.Value.Kind == DateTimeKind.Unspecified)
      {
        m_DueDate = DateTime.SpecifyKind(dueDate.Value, DateTimeKind.Local);
      }
      else
      {
        m_DueDate = dueDate.Value.ToLocalTime();
      }
    }
    else
    {
      m_DueDate = null;
    }
  }

  public WorklistHeader(int id, int aiid, int aidid, int aidfid, int eid, int eiid, int eip, int eied, DateTime eisd, string Platform, string Data, string instructionField)
  {
    this.m_ID = id;
    this.m_ActInstID = aiid;
    this.m_ActInstDestID = aidid;
    this.m_ActInstDestFieldID = aidfid;
    this.m_EventID = eid;
    this.m_EventInstID = eiid;
    this.m_EventInstPriority = eip;
    this.m_EventInstExpDuration = eied;
    this.m_EventInstStartDate = eisd;
    this.m_Platform = Platform;
    this.m_Data = Data;
    this.m_Serialized = false;
    this.m_InstructionField = instructionField;
    // This overload and the shorter one always leave the due date null, and the shortest one also
    // leaves the instruction field null.
    this.m_DueDate = null;
  }

  public WorklistHeader(int id, int aiid, int aidid, int aidfid, int eid, int eiid, int eip, int eied, DateTime eisd, string Platform, string Data)
  {
    this.m_ID = id;
    this.m_ActInstID = aiid;
    this.m_ActInstDestID = aidid;
    this.m_ActInstDestFieldID = aidfid;
    this.m_EventID = eid;
    this.m_EventInstID = eiid;
    this.m_EventInstPriority = eip;
    this.m_EventInstExpDuration = eied;
    this.m_EventInstStartDate = eisd;
    this.m_Platform = Platform;
    this.m_Data = Data;
    this.m_Serialized = false;
    this.m_InstructionField = null;
    this.m_DueDate = null;
  }

}
#endregion

#region Worklist
internal class Worklist : IDisposable
{
  /// <summary>
  /// m_CompleteSlots, m_RemoveActInsts, m_RemoveEventInsts and m_RemoveActInstDests are queues of
  /// pending changes, m_Items holds the slots added since the last SetSaved, and m_Headers keeps
  /// the headers across saves.
  /// </summary>
  public ArrayList m_CompleteSlots = new ArrayList();
  public ArrayList m_RemoveActInsts = new ArrayList();
  public ArrayList m_RemoveEventInsts = new ArrayList();
  public ArrayList m_RemoveActInstDests = new ArrayList();
  public ArrayList m_Items = new ArrayList();
  public ArrayList m_Headers = new ArrayList();

  public Worklist()
  {
  }

    protected virtual void Dispose(bool disposing)
{
    if (disposing)
    {
        Dispose_Managed();
        GC.SuppressFinalize(this);
    }
    else
    {
        Dispose_Managed();
    }
}
private void Dispose_Managed()
{
    // Each element of the slot and removal lists is disposed before its list is cleared and
    // dropped, while headers are only cleared.
    if (m_CompleteSlots != null)
    {
        for (int i = 0; i <= (m_CompleteSlots.Count - 1); i++)
        {
            IDisposable dis = (IDisposable)m_CompleteSlots[i];
            if (dis != null)
                dis.Dispose();
        }
        m_CompleteSlots.Clear();
        IDisposable dis_n4 = m_CompleteSlots as IDisposable;
        if (dis_n4 != null)
            dis_n4.Dispose();
        m_CompleteSlots = null;
    }
    if (m_RemoveActInsts != null)
    {
        for (int i = 0; i <= (m_RemoveActInsts.Count - 1); i++)
        {
            IDisposable dis = (IDisposable)m_RemoveActInsts[i];
            if (dis != null)
                dis.Dispose();
        }
        m_RemoveActInsts.Clear();
        IDisposable dis_n3 = m_RemoveActInsts as IDisposable;
        if (dis_n3 != null)
            dis_n3.Dispose();
        m_RemoveActInsts = null;
    }
    if (m_RemoveEventInsts != null)
    {
        for (int i = 0; i <= (m_RemoveEventInsts.Count - 1); i++)
        {
            IDisposable dis = (IDisposable)m_RemoveEventInsts[i];
            if (dis != null)
                dis.Dispose();
        }
        m_RemoveEventInsts.Clear();
        IDisposable dis_n2 = m_RemoveEventInsts as IDisposable;
        if (dis_n2 != null)
            dis_n2.Dispose();
        m_RemoveEventInsts = null;
    }
    if (m_Items != null)
    {
        for (int i = 0; i <= (m_Items.Count - 1); i++)
        {
            IDisposable dis = (IDisposable)m_Items[i];
            if (dis != null)
                dis.Dispose();
        }
        m_Items.Clear();
        IDisposable dis_n1 = m_Items as IDisposable;
        if (dis_n1 != null)
            dis_n1.Dispose();
        m_Items = null;
    }
    if (m_Headers != null)
    {
        m_Headers.Clear();
        IDisposable dis_n0 = m_Headers as IDisposable;
        if (dis_n0 != null)
            dis_n0.Dispose();
        m_Headers = null;
    }
}

  // Properties
  /// <summary>
  /// Adds an event that is ready to have a task created.
  /// </summary>
  public bool Add(WorklistSlot item, string platform, string data, string instructionField, DateTime? dueDate)
  {
    WorklistHeader header;
    EventInstance ei = item.m_EventInst;
    int aiid = ei.m_ActInstDest.ID;
    int eventid = ei.m_Event.m_ID;
    // The variable aiid holds the destination ID here, and aiid2 holds the activity instance ID.
    // The constructor takes the activity instance ID before the destination ID, which is the order
    // they are passed below.
    header = this.GetHeader(aiid, eventid);
    if (header == null)
    {
      ActivityInstanceDestination aid = ei.m_ActInstDest;
      int aiid2 = aid.m_ActInst.m_ID;
      int aidfid = aid.m_FieldID;
      int eiid = ei.m_ID;
      int priority = ei.Priority;
      int expDuration = ei.ExpectedDuration;
      DateTime startDate = ei.StartDate;
      // The header gets its own ID from the process instance's GetNewID.
      header = new WorklistHeader(ei.m_ProcInst.GetNewID(), aiid2, aiid, aidfid, eventid, eiid, priority, expDuration, startDate, platform, data, instructionField, dueDate);
      this.m_Headers.Add(header);
    }
    else
    {
      ActivityInstance ai = ei.m_ActInstDest.m_ActInst;
      // When a header already exists, a further slot is accepted only for a single-instance or
      // serial-instance activity. For any other activity the method returns false and the slot is
      // not added.
      if (!(ai.SingleInstance | ai.SerialInstance))
      {
        return false;
      }
    }
    item.m_HeaderID = header.m_ID;
    // The slot records whether its header had already been saved at the time it was added.
    item.m_CheckHeader = header.m_Serialized;
    m_Items.Add(item);
    return true;
  }

    public bool Add(WorklistSlot item, string platform, string data, string instructionField)
{
    // Both shorter overloads forward with a null due date, and the three-argument one also passes
    // a null instruction field.
    DateTime? dueDate = default(DateTime?);
    return Add(item, platform, data, instructionField, dueDate);
}

    public bool Add(WorklistSlot item, string Platform, string Data)
{
    DateTime? dueDate = default(DateTime?);
    return Add(item, Platform, Data, null, dueDate);
}

  /// <summary>
  /// Indexes the slots, while the indexer named Header indexes the headers.
  /// </summary>
  public WorklistSlot get_Item(int Index) { return (WorklistSlot)this.m_Items[Index]; }

  /// <summary>
  /// Gets the number of items currently in the collection.
  /// </summary>
  public int Count { get { return this.m_Items.Count; } }


  // Methods
  /// <summary>
  /// Signals to the collection that all tasks have been created so that an optimized save of the worklist can take place.
  /// </summary>
  public void SetSaved()
  {
    for (int i = 0; i <= (this.m_Headers.Count - 1); i++)
    {
      ((WorklistHeader)this.m_Headers[i]).m_Serialized = true;
    }
    // Headers survive the save and are kept flagged as serialized, so a later Add that reuses one
    // marks its slot with m_CheckHeader true.
    this.m_Items.Clear();
    this.m_CompleteSlots.Clear();
    this.m_RemoveActInsts.Clear();
    this.m_RemoveEventInsts.Clear();
  }

  /// <summary>
  /// Sets whether or not credentials must verified for all worklist slots.
  /// </summary>
  public void SetVerify(bool verify)
  {
    // The flag is applied only to the slots currently in the list, not to slots added later.
    int count = this.m_Items.Count;
    for (int i = 0; i < count; i++)
    {
      WorklistSlot slot = (WorklistSlot)this.m_Items[i];
      slot.m_VerifyCredentials = verify;
    }
  }

  // Properties
  [IndexerName("Header")]
  public WorklistHeader this[int Index] { get { return (WorklistHeader)this.m_Headers[Index]; } }

  public int HeaderCount { get { return this.m_Headers.Count; } }


  // Methods
  public WorklistHeader GetHeader(int actinstdestid, int eventid)
  {
    WorklistHeader header;
    int num2 = this.m_Headers.Count - 1;
    // A linear scan that returns the first header matching both IDs, or null when none matches.
    for (int i = 0; i <= num2; i++)
    {
      header = (WorklistHeader)this.m_Headers[i];
      if (((header != null) && (header.m_ActInstDestID == actinstdestid)) && (header.m_EventID == eventid))
      {
        return header;
      }
    }
    return null;
  }

  public void SaveHeaders(ArchiveX ar)
  {
    int count = this.m_Headers.Count;
    // Layout: the count, then for each header eight Int32 values, the start date, three strings, a
    // Bool due-date flag, and the due date only when that flag is true. LoadHeaders(ArchiveX)
    // reads back this same order.
    ar.AddInt32(count);
    int num2 = count - 1;
    for (int i = 0; i <= num2; i++)
    {
      WorklistHeader header = (WorklistHeader)this.m_Headers[i];
      ar.AddInt32(header.m_ID);
      ar.AddInt32(header.m_ActInstID);
      ar.AddInt32(header.m_ActInstDestID);
      ar.AddInt32(header.m_ActInstDestFieldID);
      ar.AddInt32(header.m_EventID);
      ar.AddInt32(header.m_EventInstID);
      ar.AddInt32(header.m_EventInstPriority);
      ar.AddInt32(header.m_EventInstExpDuration);
      ar.AddDateTime(header.m_EventInstStartDate);
      ar.AddString(header.m_Platform);
      ar.AddString(header.m_Data);
      ar.AddString(header.m_InstructionField);
      bool hasDueDate = header.m_DueDate.HasValue;
      ar.AddBool(hasDueDate);
      if (hasDueDate)
      {
        DateTime dueDate = header.m_DueDate.Value;
        ar.AddDateTime(dueDate);
      }
    }
  }

  public void LoadHeaders(ArchiveX ar, int piid)
  {
    // This overload reads only three Int32 values per header (the header ID, the activity instance
    // ID and the event ID) and leaves the rest of each header to the SQL helper's
    // GetWorklistHeaderInfo, using the default platform.
    int count = ar.GetInt32();
    if (count > 0)
    {
      for (int i = count; i > 0; i--)
      {
        int id = ar.GetInt32();
        int aiid = ar.GetInt32();
        int eventid = ar.GetInt32();
        // The event ID is shifted by the offset that GetCompatibilitySeedAlteration returns for
        // "Event" before it is looked up.
        eventid += K2Sql.GetCompatibilitySeedAlteration("Event");
        K2Sql.GetWorklistHeaderInfo(this, piid, id, aiid, eventid, K2Server.m_DefaultPlatform);
      }
    }
  }

  public void LoadHeaders(ArchiveX ar)
  {
    int count = ar.GetInt32();
    if (count > 0)
    {
      for (int i = count; i > 0; i--)
      {
        int id = ar.GetInt32();
        int aiid = ar.GetInt32();
        int aidid = ar.GetInt32();
        int aidfid = ar.GetInt32();
        int eid = ar.GetInt32();
        int eiid = ar.GetInt32();
        int eip = ar.GetInt32();
        int eied = ar.GetInt32();
        DateTime eisd = ar.GetDateTime();
        string s7 = ar.GetString();
        string s8 = ar.GetString();
        string instructionField = null;
        DateTime? dueDate = null;

        // The instruction field is present only in version 31 or later. The due-date flag is read
        // only in version 50 or later and only when the next field is a Bool, so archives without
        // the flag load with a null due date.
        if (ar.Version >= 31)
        {
          instructionField = ar.GetString();
        }

        if (ar.Version >= 50 && ar.NextFieldType == ArchiveXDataType.Bool)
        {
          bool hasDueDate = ar.GetBool();
          if (hasDueDate)
          {
            // The stored due date is tagged Local, which the constructor then keeps unchanged.
            dueDate = DateTime.SpecifyKind(ar.GetDateTime(), DateTimeKind.Local);
          }
        }

        WorklistHeader item = new WorklistHeader(id, aiid, aidid, aidfid, eid, eiid, eip, eied, eisd, s7, s8, instructionField, dueDate);
        // Loaded headers already exist in a saved archive, so they start out serialized.
        item.m_Serialized = true;
        this.m_Headers.Add(item);
      }
    }
  }

  /// <summary>
  /// Signals to the collection that a worklist slot has completed, the worklist item will then be deleted from the database.
  /// </summary>
  public void CompleteSlot(WorklistSlot slot)
  {
    ActivityInstance ai = slot.m_EventInst.m_ActInstDest.m_ActInst;
    ActivityInstanceDestination aid = slot.m_EventInst.m_ActInstDest;
    // A completion is not queued when its activity instance or destination is already queued for
    // removal, because that removal already covers the slot.
    if (!this.m_RemoveActInsts.Contains(ai) &&
        !this.m_RemoveActInstDests.Contains(aid))
      this.m_CompleteSlots.Add(slot);
  }

  /// <summary>
  /// Signals to the collection that a particular activity instance is being completed and that any worklist items related to it should be removed.
  /// </summary>
  public void RemoveActInst(ActivityInstance ai)
  {
    // Queues the activity and deletes its headers by matching the activity instance ID. It then
    // drops queued destination removals, event removals and completions that belong to the
    // activity, since its removal covers them. Each loop runs backward so that RemoveAt does not
    // shift entries that are still to be visited.
    this.m_RemoveActInsts.Add(ai);
    for (int i = this.m_Headers.Count - 1; i >= 0; i--)
    {
      WorklistHeader header = (WorklistHeader)this.m_Headers[i];
      if (ai.ID == header.m_ActInstID)
      {
        this.m_Headers.RemoveAt(i);
      }
    }
    for (int j = this.m_RemoveActInstDests.Count - 1; j >= 0; j--)
    {
      ActivityInstanceDestination aid = (ActivityInstanceDestination)this.m_RemoveActInstDests[j];
      if (ai == aid.m_ActInst)
      {
        this.m_RemoveActInstDests.RemoveAt(j);
      }
    }
    for (int k = this.m_RemoveEventInsts.Count - 1; k >= 0; k--)
    {
      EventInstance ei = (EventInstance)this.m_RemoveEventInsts[k];
      if (ai == ei.m_ActInstDest.m_ActInst)
      {
        this.m_RemoveEventInsts.RemoveAt(k);
      }
    }
    for (int l = this.m_CompleteSlots.Count - 1; l >= 0; l--)
    {
      WorklistSlot slot = (WorklistSlot)this.m_CompleteSlots[l];
      if (ai == slot.m_EventInst.m_ActInstDest.m_ActInst)
      {
        this.m_CompleteSlots.RemoveAt(l);
      }
    }
  }

  /// <summary>
  /// Signals to the collection that an events associated with an activity instance are being completed and that any worklist items related to it should be removed.
  /// </summary>
  public void RemoveEventInst(EventInstance ei)
  {
    ActivityInstance ai = ei.m_ActInstDest.m_ActInst;
    ActivityInstanceDestination aid = ei.m_ActInstDest;
    // The event removal is queued only when neither its activity instance nor its destination is
    // already queued for removal.
    if (!this.m_RemoveActInsts.Contains(ai) &&
        !this.m_RemoveActInstDests.Contains(aid))
      this.m_RemoveEventInsts.Add(ei);
  }

  /// <summary>
  /// Signals to the collection that an events associated with an activity instance are being completed and that any worklist items related to it should be removed.
  /// </summary>
  public void RemoveActInstDest(ActivityInstanceDestination aid)
  {
    // The request is ignored when the owning activity is already queued, because that removal
    // covers this destination.
    if (m_RemoveActInsts.Contains(aid.m_ActInst))
      return;

    this.m_RemoveActInstDests.Add(aid);
    // Headers are matched by destination ID, while the queued events and slots below are matched
    // by destination reference.
    for (int i = this.m_Headers.Count - 1; i >= 0; i--)
    {
      WorklistHeader header = (WorklistHeader)this.m_Headers[i];
      if (aid.ID == header.m_ActInstDestID)
      {
        this.m_Headers.RemoveAt(i);
      }
    }
    for (int j = this.m_RemoveEventInsts.Count - 1; j >= 0; j--)
    {
      EventInstance ei = (EventInstance)this.m_RemoveEventInsts[j];
      if (ei.m_ActInstDest == aid)
      {
        this.m_RemoveEventInsts.RemoveAt(j);
      }
    }
    for (int k = this.m_CompleteSlots.Count - 1; k >= 0; k--)
    {
      WorklistSlot slot = (WorklistSlot)this.m_CompleteSlots[k];
      if (slot.m_EventInst.m_ActInstDest == aid)
      {
        this.m_CompleteSlots.RemoveAt(k);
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
