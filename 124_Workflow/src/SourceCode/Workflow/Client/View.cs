using System;
using System.Collections;

namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// A simple description of a view
	/// </summary>
	public class View
	{
		private string m_Name;
		private bool m_Default;

		/// <summary>
		/// Returns the name of the view
		/// </summary>
		public string Name
		{
			get
			{
				return m_Name;
			}

			internal set
			{
				m_Name = value;
			}
		}

		/// <summary>
		/// Returns true if the view is the default view.
		/// </summary>
		public bool Default
		{
			get
			{
				return m_Default;
			}

			internal set
			{
				m_Default = value;
			}
		}

		// Implementation
		internal View()
		{
		}

		/// <summary>
		/// The name comes before the flag, and Load reads them in this same order.
		/// </summary>
		internal void Save(Runtime.ArchiveX ar)
		{
			ar.AddString(m_Name);
			ar.AddBool(m_Default);
		}

		internal void Load(Runtime.ArchiveX ar)
		{
			m_Name = ar.GetString();
			m_Default = ar.GetBool();
		}
	}

	/// <summary>
	/// A view list is a list of views that can handle a specific datafield.
	/// </summary>
	public class ViewList : IEnumerable
	{	// Methods
		/// <summary>
		/// Returns an Enumerator to the list of views available.
		/// </summary>
		/// <returns>An Enumerator for the list of views.</returns>
		public virtual IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		/// <summary>
		/// Returns the view at the specified index.
		/// </summary>
		/// <param name="index">the zero-based index of the view you want.</param>
		/// <returns>a view object</returns>
		public View this[int index]
		{
			get
			{
				return m_Items[index] as View;
			}
		}

		/// <summary>
		/// Returns the number of views available.
		/// </summary>
		/// <value>A count of the available views.</value>
		public int Count
		{
			get
			{
				return m_Items.Count;
			}
		}

		// Implementation
		private ArrayList m_Items = new ArrayList();

		internal ViewList()
		{
		}

		/// <summary>
		/// The format is a count followed by each view's name and default flag.
		/// </summary>
		internal void Save(Runtime.ArchiveX ar)
		{
			int itemCount;
			int n;

			itemCount = m_Items.Count;
			ar.AddInt32(itemCount);
			if (itemCount > 0)
				for (n = 0; n < itemCount; n++)
					(m_Items[n] as View).Save(ar);
		}

		internal void Load(Runtime.ArchiveX ar)
		{
			View view;
			int count;

			// Views are appended to any already in the list.
			count = ar.GetInt32();
			if (count > 0)
				for (; count > 0; count--)
				{
					view = new View();
					view.Load(ar);
					m_Items.Add(view);
				}
		}

		internal void Add(View view)
		{
			m_Items.Add(view);
		}

		internal void Clear()
		{
			m_Items.Clear();
		}

		/// <summary>
		/// Null or empty names never match; the compare ignores case under the current culture.
		/// </summary>
		internal bool Contains(string viewName)
		{
			if (String.IsNullOrEmpty(viewName))
				return false;
			for (int n = 0; n < m_Items.Count; n++)
			{
				View view = m_Items[n] as View;
				// Assumes every entry is a View with a usable Name.
				if (viewName.Equals(view.Name, StringComparison.CurrentCultureIgnoreCase))
					return true;
			}
			return false;
		}
	}
}
