/*
 * Holds the Slot objects of one activity instance in a list, in insertion order. Save writes the
 * count followed by each slot, and Load reads the same count and appends rebuilt slots. Find
 * searches linearly by user FQN or by slot ID and returns the first match or null; Add and Remove
 * ignore null slots.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
	/// <summary>
	/// Summary description for Slots.
	/// </summary>
	public class Slots : MarshalByRefObject, System.Collections.IEnumerable, IDisposable
	{
		#region DataMembers
		internal ActivityInstance m_ActInst = null;
		internal List<Slot> m_Items = new List<Slot>();
		#endregion

		#region ReadOnly Properties
		public virtual System.Collections.IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
		public Slot this[int index]
		{
			get
			{
				return m_Items[index];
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

		#region Construction
		internal Slots(ActivityInstance ai)
		{
			m_ActInst = ai;
			m_Items = new List<Slot>();
		}
		/// <summary>
		/// This constructor leaves m_ActInst null; the list still exists because of the field
		/// initializer.
		/// </summary>
		internal Slots()
		{
		}
		#endregion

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
            if (m_ActInst != null)
            {
                m_ActInst = null;
            }
            if (m_Items != null)
            {
                // Each slot is disposed before the list is cleared and set to null, so the
                // collection cannot be used after disposal.
                foreach (Slot obj in m_Items)
                {
                    ((IDisposable)obj)?.Dispose();
                }

                m_Items.Clear();

                (m_Items as IDisposable)?.Dispose();

                m_Items = null;
            }

            RemotingServices.Disconnect(this);
        }
        #endregion

        #region Setters
        internal void SetSaved()
		{
			for (int i = 0; i < m_Items.Count; i++)
			{
				this[i].SetSaved();
			}
		}

		internal void Save(ArchiveX ar)
		{
			ar.AddInt32(m_Items.Count);
			for (int i = 0; i < m_Items.Count; i++)
			{
				this[i].Save(ar);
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
					// Each slot is created for the owning activity instance with placeholder
					// values, then filled by its own Load.
					Slot slot = new Slot(m_ActInst, 0, String.Empty, DateTime.Now, DateTime.Now);
					slot.Load(ar);
					m_Items.Add(slot);
				}
			}
		}
		internal void Add(Slot slot)
		{
			if (slot != null)
			{
				m_Items.Add(slot);
			}
		}
		internal Slot Find(String userfqn)
		{
			for (int i = 0; i < m_Items.Count; i++)
			{
				Slot slot = m_Items[i];
				// FQNs are compared ignoring case under the current culture. A null or empty
				// userfqn matches the first slot with no user instead, so Find(null) returns the
				// unassigned slot.
				if (slot.User != null && !String.IsNullOrEmpty(userfqn) && slot.User.FQN.Equals(userfqn, StringComparison.CurrentCultureIgnoreCase))
				{
					return slot;
				}
				else if (slot.User == null && String.IsNullOrEmpty(userfqn))
				{
					return slot;
				}
			}

			return null;
		}
		internal Slot Find(int id)
		{
			for (int i = 0; i < m_Items.Count; i++)
			{
				Slot slot = m_Items[i];
				if (slot.m_ID == id)
				{
					return slot;
				}
			}

			return null;
		}
		internal void Remove(Slot slot)
		{
			if (slot != null)
			{
				// List.Remove takes out only the first equal occurrence and does nothing if the
				// slot is absent.
				m_Items.Remove(slot);
			}
		}
		#endregion
	}

}
