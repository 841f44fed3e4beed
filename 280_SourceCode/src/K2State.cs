/*
 * Holds a first-in, first-out queue of K2StateItem objects for one process instance. Items can be
 * appended, inserted at a position, or taken from the head, and GetNext returns null once the
 * queue is empty. Save writes a count followed by each item, and Load reads that count and appends
 * rebuilt items; GetBytes and LoadBytes wrap both in an ArchiveX. Loaded items carry only an
 * object ID, so LinkObjects must be called with the owning process instance afterwards to set each
 * item's m_Object according to its State.
 */
using System;
using System.Collections;
using SourceCode.KO;
using SourceCode.Workflow.Runtime;

/// <summary>
/// Queue of state items for a process instance.
/// </summary>
internal class K2State : IDisposable
{
	/// <summary>
	/// Add item to queue.
	/// </summary>
	/// <param name="item">K2StateItem</param>
	/// <param name="index">Index where to add</param>
	public void Add(K2StateItem item, int index)
	{
		// Queue has no insert, so the queue is rebuilt: the first index items move to a new queue,
		// then the new item, then the rest. Example: A,B,C with index 1 gives A,X,B,C. index must
		// lie in 0..Count; outside that range Dequeue on the old queue throws after m_StateList
		// has already been replaced.
		int stateCount = m_StateList.Count;
		Queue rearrangeList = m_StateList;

		m_StateList = new Queue(stateCount + 1);

		// my items
		for (int i = 0; i < index; i++)
		{
			m_StateList.Enqueue(rearrangeList.Dequeue());
		}

		// the new item
		m_StateList.Enqueue(item);

		// old queue
		for (int i = index; i < stateCount; i++)
		{
			m_StateList.Enqueue(rearrangeList.Dequeue());
		}
	}
	public void Add(K2StateItem item)
	{
		m_StateList.Enqueue(item);
	}

	/// <summary>
	/// Get next item in queue.
	/// </summary>
	/// <returns>next K2StateItem</returns>
	public K2StateItem GetNext()
	{
		// An empty queue yields null instead of the exception Dequeue would throw, so callers can
		// loop until null.
		if (m_StateList.Count == 0)
		{
			return null;
		}
		else
		{
			return (K2StateItem)m_StateList.Dequeue();
		}
	}
	public int GetCount()
	{
		return m_StateList.Count;
	}

	// Data
	public Queue m_StateList;
	/// <summary>
	/// Set by the constructor and again by LinkObjects; LinkObject reads its instance collections
	/// and process definition through it.
	/// </summary>
	public ProcessInstance m_ProcInst = null;

	/// <summary>
	/// Construction
	/// </summary>
	internal K2State(ProcessInstance ProcInst)
	{
		m_StateList = new Queue();
		m_ProcInst = ProcInst;
	}

	#region Dispose
	protected virtual void Dispose(bool bDisposing)
	{
		//Set large fields to null.
		DisposeData(bDisposing);
	}
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	internal void DisposeData(bool disposing)
	{
		if (m_StateList != null)
		{
			// Every queued item is disposed before the queue is cleared and set to null, so Save,
			// Add and GetCount cannot be used after disposal.
			foreach (K2StateItem obj in (ICollection)m_StateList)
			{
				((System.IDisposable)obj)?.Dispose();
			}

			m_StateList.Clear();

			(m_StateList as IDisposable)?.Dispose();

			m_StateList = null;
		}

		if (m_ProcInst != null)
		{
			m_ProcInst = null;
		}
	}
	#endregion

	#region Serialization Methods
	internal void Save(ArchiveX ar)
	{
		// The count comes first so Load knows how many items follow; an empty queue writes only a
		// zero.
		ar.AddInt32(m_StateList.Count);
		if (m_StateList.Count > 0)
		{
			foreach (K2StateItem item in m_StateList)
			{
				item.Save(ar);
			}
		}
	}
	internal void Load(ArchiveX ar)
	{
		int i;
		// Loaded items are appended after any items already queued rather than replacing them.
		int count = ar.GetInt32();
		if (count > 0)
		{
			for (i = 0; i < count; i++)
			{
				K2StateItem item = new K2StateItem();
				item.Load(ar);
				m_StateList.Enqueue(item);
			}
		}
	}
	internal void LinkObject(K2StateItem item)
	{
		// Each state looks up m_ObjectID in the matching collection of the process instance.
		// ExpireAll, Terminate, Debug, Finish and DestQueue have no linked object and leave
		// m_Object unchanged, as does any state not listed.
		switch (item.m_State)
		{
			case State.Start:
				item.m_Object = m_ProcInst.m_ActInsts.Find(item.m_ObjectID);
				break;
			case State.Flow:
				item.m_Object = m_ProcInst.m_ActInstDests.Find(item.m_ObjectID);
				break;
			case State.ServerEvent:
			case State.ClientEvent:
			case State.IPCEvent:
				item.m_Object = m_ProcInst.m_EventInsts.Find(item.m_ObjectID);
				break;
			case State.ActivityEscalation:
				item.m_Object = m_ProcInst.m_ActEscInsts.Find(item.m_ObjectID);
				break;
			case State.EventEscalation:
				item.m_Object = m_ProcInst.m_EventEscInsts.Find(item.m_ObjectID);
				break;
			case State.GotoActivity:
				// The activity definition is looked up by ID first, and if that finds nothing, by
				// the name K2Sql.GetActName returns for the same ID.
				Activity act = m_ProcInst.m_Process.m_Activities.Find(item.m_ObjectID);
				if (act != null)
				{
					item.m_Object = act;
				}
				else
				{
					item.m_Object = m_ProcInst.m_Process.m_Activities.Find(K2Sql.GetActName(item.m_ObjectID));
				}
				break;
			case State.ExpireActivity:
				item.m_Object = m_ProcInst.m_ActInsts.Find(item.m_ObjectID);
				break;
			case State.ExpireAll:
				break;
			case State.Terminate:
				break;
			case State.ProcessEscalation:
				item.m_Object = m_ProcInst.m_ProcEscInsts.Find(item.m_ObjectID);
				break;
			case State.Debug:
				break;
			case State.Finish:
				break;
			case State.DestQueue:
				break;
			case State.FlowActInst:
				item.m_Object = m_ProcInst.m_ActInsts.Find(item.m_ObjectID);
				break;
		}
	}
	internal void LinkObjects(ProcessInstance ProcInst)
	{
		// The process instance is replaced before linking, so the lookups use the instance passed
		// in, not the one given at construction.
		m_ProcInst = ProcInst;
		foreach (K2StateItem item in m_StateList)
		{
			LinkObject(item);
		}
	}
	internal byte[] GetBytes()
	{
		ArchiveX ar = new ArchiveX();
		Save(ar);
		ar.Update();
		return ar.GetBytes();
	}
	internal void LoadBytes(byte[] bytes)
	{
		ArchiveX ar = null;
		try
		{
			// The archive is disposed in the finally block even when Load throws part way.
			ar = new ArchiveX(bytes);
			Load(ar);
		}
		finally
		{
			if (ar != null)
				((IDisposable)ar).Dispose();
		}
	}
	#endregion
}
