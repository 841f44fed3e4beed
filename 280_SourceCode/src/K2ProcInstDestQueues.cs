/*
 * Tracks which activity instances of a process instance sit in which destination queues, as a map
 * from queue id to a list of activity instance ids. It also records queue ids that gained their
 * first entry or lost their last one since the last SetSaved. Save and Load write and read the map
 * in the same order.
 */
using System;
using System.Collections;

using SourceCode.Workflow.Runtime;
using System.Collections.Generic;

internal class K2ProcInstDestQueues
{
	internal Dictionary<int, IntArrayList> m_Items = new 	Dictionary<int, IntArrayList>(); // queueid  => IntArray(AIIDs)
	internal IntList m_Added = new IntList();
	internal IntList m_Removed = new IntList();

	public K2ProcInstDestQueues() { }

	/// <summary>
	/// Load adds to the existing map, so it expects the map to be empty; a queue id already present
	/// makes Dictionary.Add throw.
	/// </summary>
	public void Load(ArchiveX ar)
	{
		int Il;

		int QCount = ar.GetInt32();
		if (QCount > 0 && 0 < QCount)
		{
			Il = QCount;

			do
			{
				{
					int queueid = ar.GetInt32();
					IntArrayList iarr = new IntArrayList();	// AIIDs	
					iarr.Load(ar);
					m_Items.Add(queueid, iarr);
				}

				Il--;
			} while (0 < Il);
		}
	}

	/// <summary>
	/// Writes the layout Load reads: the count, then each queue id with its AIID list.
	/// </summary>
	public void Save(ArchiveX ar)
	{
		ar.AddInt32(m_Items.Count);
		foreach (KeyValuePair<int, IntArrayList> item in m_Items)
		{
			ar.AddInt32(item.Key);
			item.Value.Save(ar);
		}
	}

	/// <summary>
	/// Takes the activity instance out of every queue it stands in.
	/// </summary>
	public void RemoveActInst(int aiid)
	{
		// The keys are copied first because Remove can delete a queue's entry while the loop runs.
		foreach (int queueid in new List<int>(m_Items.Keys))
			Remove(queueid, aiid);
	}

	/// <summary>
	/// Empties both change lists, so later Add and Remove calls start a new set.
	/// </summary>
	public void SetSaved()
	{
		if (m_Added.Count > 0)
		{
			m_Added.Clear();
		}
		if (m_Removed.Count > 0)
		{
			m_Removed.Clear();
		}
	}

	/// <summary>
	/// A duplicate aiid is ignored, and only a queue's first entry records the queue in m_Added.
	/// </summary>
	public void Add(int queueid, int aiid)
	{
		IntArrayList iarr = (IntArrayList)((IDictionary)m_Items)[queueid];
		if (iarr == null)
		{
			iarr = new IntArrayList();
			iarr.Add(aiid);
			m_Items.Add(queueid, iarr);

			m_Added.Add(queueid);
		}
		else
		{
			if (iarr.IndexOf(aiid) == -1) iarr.Add(aiid);
		}
	}

	/// <summary>
	/// Removing the last aiid drops the queue and records it in m_Removed. Unknown queues or ids
	/// are ignored.
	/// </summary>
	public void Remove(int queueid, int aiid)
	{
		IntArrayList iarr = (IntArrayList)((IDictionary)m_Items)[queueid];
		if (iarr != null)
		{
			int index = iarr.IndexOf(aiid);
			if (index > -1)
			{
				iarr.RemoveAt(index);
				if (iarr.Count == 0)
				{
					m_Items.Remove(queueid);

					m_Removed.Add(queueid);
				}
			}
		}
	}

	/// <summary>
	/// Returns the stored list itself rather than a copy, or null for an unknown queue.
	/// </summary>
	public IntArrayList GetAIIDs(int queueid)
	{
	    IntArrayList output;
	    if (m_Items.TryGetValue(queueid, out output))
        {
				return output;
		}
		return null;
	}
}
