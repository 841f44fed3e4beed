using System;
using System.Collections;

namespace SourceCode.Workflow.Client
{
	
	/// <summary>
	/// A list of workflow users.
	/// </summary>
	public class UserList : IEnumerable, IDisposable
	{	// Methods
		/// <summary>
		/// Returns an Enumerator to the list of users of the workflow.
		/// </summary>
		/// <returns>An Enumerator to the list of users of the workflow.</returns>
		public virtual IEnumerator GetEnumerator()
		{
			if (m_Items != null)
				return m_Items.GetEnumerator();
			else
				return ((IEnumerable)(new String[] {})).GetEnumerator();
		}

		/// <summary>
		/// Returns the value of a workflow user in this list.
		/// </summary>
		public string this[int index]
		{
			get
			{
				if (m_Items != null)
					return m_Items[index] as string;
				else
					return null;
			}
		}

		/// <summary>
		/// Returns the number of users in this list.
		/// </summary>
		public int Count
		{
			get
			{
				if (m_Items != null)
					return m_Items.Count;
				else
					return 0;
			}
		}

		// Implementation
		internal UserList()
		{
			m_Items = null;
		}

		private void FreeResources()
		{
			if (m_Items != null)
			{
				m_Items.Clear();
				m_Items = null;
			}
			System.GC.SuppressFinalize(this);
		}

		private void DoFreeResources()
		{
			if (m_Items != null)
			{
				m_Items.Clear();
				m_Items = null;
			}
		}

		internal void Save(Runtime.ArchiveX ar)
		{
			int itemCount;
			int savedCount;
			string item;

			// The count slot's position is kept so it can be overwritten once skipped entries are
			// known.
			int pos = ar.Position;
			itemCount = m_Items == null ? 0 : m_Items.Count;
			savedCount = itemCount;
			ar.AddInt32(itemCount);

			if (itemCount > 0)
			{
				// Null or empty users are not written, so the count must be lowered to match.
				for (int n = 0; n < itemCount; n++)
				{
					item = m_Items[n] as string;
					if (!System.String.IsNullOrEmpty(item))
						ar.AddString(item);
					else
						savedCount--;
				}
				// Example: four users with two empty writes a count of 4, then 2 strings, and
				// patches the slot to 2.
				if (savedCount < m_Items.Count)
					ar.SetInt32(pos, savedCount);
			}
		}

		internal void Load(Runtime.ArchiveX ar)
		{
			string user;
			int count;

			// A zero or negative count reads nothing and leaves the list null.
			count = ar.GetInt32();
			if (count > 0)
			{
				for (; count > 0; count--)
				{
					user = ar.GetString();
					// The list is created only on the first entry, so an empty load keeps Count at
					// 0.
					if (m_Items == null)
						m_Items = new ArrayList();
					m_Items.Add(user);
				}
			}
		}

		/// <summary>
		/// Adds a string to the list.
		/// </summary>
		internal void Add(string user)
		{
			if (m_Items == null)
				m_Items = new ArrayList();
			m_Items.Add(user);
		}

		/// <summary>
		/// Clears the list.
		/// </summary>
		internal void Clear()
		{
			if (m_Items != null)
			{
				m_Items.Clear();
				// Clearing sets the list back to null, the same state as a new list.
				m_Items = null;
			}
		}

		internal bool Contains(string user)
		{
			// Null or empty never matches.
			if (System.String.IsNullOrEmpty(user))
				return false;
			// The match is case-insensitive under the current culture.
			for (int n = 0; n < ((m_Items != null) ? m_Items.Count : 0); n++)
				if (user.Equals(m_Items[n] as string, StringComparison.CurrentCultureIgnoreCase))
					return true;
			return false;
		}

		/// <summary>
		/// IDisposable implementation, you need to call Dispose when you are finished with the object.  This process frees up
		/// resources.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_Items != null)
				{
					m_Items.Clear();
					m_Items = null;
				}
				System.GC.SuppressFinalize(this);
			}
			else
			{
				DoFreeResources();
			}
		}

		/// <summary>
		/// Frees up resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private ArrayList m_Items;
	}
}
