/*
 * Keeps a process instance's line instances in an OrderedDictionary keyed by line instance ID, in
 * insertion order, with duplicate IDs ignored. Save writes a count and then each instance,
 * skipping archived instances that need not keep state and patching the count afterwards. Load
 * applies the same filter and also drops instances whose line could not be resolved. OrderAsc
 * rebuilds the collection sorted by ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.Remoting;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
	/// <summary>
	/// Summary description for LineInstances.
	/// </summary>
	public class LineInstances : MarshalByRefObject, IEnumerable, IDisposable
	{
		#region DataMembers
		internal ProcessInstance m_ProcInst;
		internal OrderedDictionary m_Items;
		#endregion

		#region ReadOnly Properties
		public virtual IEnumerator GetEnumerator()
		{
			return new FieldEnumerator(m_Items.GetEnumerator());
		}
		public LineInstance this[int Index]
		{
			get
			{
				// The integer indexer of OrderedDictionary is positional, so Index is the
				// insertion position, not a line instance ID.
				return (LineInstance)m_Items[Index];
			}
		}
		public int Count
		{
			get
			{
				return m_Items.Count;
			}
		}
		#endregion

		#region Remoting
		public override Object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases == false)
				return null;

			return base.InitializeLifetimeService();
		}
		#endregion

		#region Construction/Destruction
		internal LineInstances(ProcessInstance pi)
		{
			m_ProcInst = pi;
			m_Items = new OrderedDictionary();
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
			if (m_ProcInst != null)
			{
				m_ProcInst = null;
			}
			if (m_Items != null)
			{
				foreach (LineInstance li in m_Items.Values)
				{
					((IDisposable)li)?.Dispose();
				}

				m_Items.Clear();

				(m_Items as IDisposable)?.Dispose();

				m_Items = null;
			}
			RemotingServices.Disconnect(this);
		}
		#endregion

		#endregion

		#region Setters
		internal void SetSaved()
		{
			foreach (LineInstance li in m_Items.Values)
			{
				li.SetSaved();
			}
		}

		internal void Save(ArchiveX ar)
		{
			// The position of the count is noted so it can be overwritten once skipped items are
			// known. Example: 5 items with 2 skipped writes 5, then SetInt32 rewrites it as 3.
			int position = ar.Position;
			int count = Count;
			ar.AddInt32(count);

			if (count > 0)
			{
				foreach (LineInstance li in m_Items.Values)
				{
					if (!li.MustKeepState && li.Archived)
					{
						--count;
						continue;
					}
					li.Save(ar);
				}

				if (count < Count)
				{
					ar.SetInt32(position, count);
				}
			}
		}
		internal void Load(ArchiveX ar)
		{
			int i;
			int count = ar.GetInt32();
			if (count > 0)
			{
				for (i = 0; i < count; i++)
				{
					LineInstance li = new LineInstance(m_ProcInst);
					li.Load(ar);

					// We need not to keep the lineinstance if it is not required and it is archived.
					if (li.MustKeepState || !li.Archived)
					{
						// Skip line instances whose line could not be resolved.
						if (li.m_Line != null)
						{
							this.Add(li);
						}
					}
				}
			}
		}

		internal void Add(LineInstance li)
		{
			// An ID already present keeps the first instance and ignores the new one.
			if (!m_Items.Contains(li.m_ID))
			{
				m_Items.Add(li.m_ID, li);
			}
		}

		/// <summary>
		/// Orders the line instances by ascending ID.
		/// </summary>
		internal void OrderAsc()
		{
			SortedDictionary<int, LineInstance> orderedItems = new SortedDictionary<int, LineInstance>();
			foreach (LineInstance li in this.m_Items.Values)
			{
				// IDs are unique here because Add rejects duplicates, so SortedDictionary.Add
				// cannot meet a repeated key.
				orderedItems.Add(li.ID, li);
			}
			m_Items.Clear();

			foreach (LineInstance li in orderedItems.Values)
			{
				this.Add(li);
			}
			orderedItems.Clear();
		}

		internal LineInstance Find(int id)
		{
			// The key is boxed as int to match the int keys Add stores; a missing ID gives null,
			// as does a disposed collection.
			return (LineInstance)m_Items?[(object)id];
		}

		#endregion
	}

}
