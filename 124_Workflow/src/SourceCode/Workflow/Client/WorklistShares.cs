/*
 * Keeps WorklistShare objects in insertion order, keyed by ID text, and reads or writes them
 * through an ArchiveX stream as a count followed by each share's own record.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace SourceCode.Workflow.Client
{
	public class WorklistShares
	{
		internal OrderedDictionary m_Items;

		public WorklistShares()
		{
			m_Items = new OrderedDictionary();
		}

		public virtual IEnumerator GetEnumerator()
		{
			return new FieldEnumerator(m_Items.GetEnumerator());
		}

		public WorklistShare this[string Index]
		{
			get
			{
				// Add and Load key each share by its numeric m_ID as a string, the form looked up here.
				WorklistShare w = m_Items[Index.ToUpper()] as WorklistShare;
				if(w==null)
					throw(new Exception(("WorklistShare " + Index) + " not found"));
				return w;
			}
		}

		public WorklistShare this[int Index]
		{
			get
			{
				// Positional access walks the enumerator from the start: for Index 2, one MoveNext
				// reaches the first item and two more reach the third, so cost grows with Index.
				if(Index>=0 && Index<this.m_Items.Count)
				{
					IEnumerator e=this.GetEnumerator();
					e.MoveNext();
					for(int i=0;i<Index;i++)
						e.MoveNext();
					return e.Current as WorklistShare;
				}
				else
					throw(new Exception("Index out of range"));
			}
		}

		public int Count
		{
			get
			{
				return m_Items.Count;
			}
		}

		public void Load(Runtime.ArchiveX ar)
		{
			int cc = ar.GetInt32();
			int i;
			// Loaded shares are appended to any already held, and a repeated ID makes
			// OrderedDictionary.Add throw.
			for(i=0;i<cc;i++)
			{
				WorklistShare w = new WorklistShare();
				w.Load(ar);
				m_Items.Add(w.m_ID.ToString(),w);
			}
		}

		public void Save(Runtime.ArchiveX ar)
		{
			ar.AddInt32(m_Items.Count);
			foreach(WorklistShare w in this.m_Items.Values)
				w.Save(ar);
			ar.Update();
		}

		public WorklistShare GetItem(string Index)
		{
			// Same lookup as the string indexer, but a missing key yields null instead of an
			// exception.
			return m_Items[Index.ToUpper()] as WorklistShare;
		}

		public void Add(WorklistShare data)
		{
			this.m_Items.Add(data.m_ID.ToString(),data);
		}

	}
}
