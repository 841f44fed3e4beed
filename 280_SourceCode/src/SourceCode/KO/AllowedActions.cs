using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;

using System.Runtime.Remoting;

using SourceCode.Logging;
using SourceCode.KO;
using SourceCode.Workflow;
using SourceCode.Data;

namespace SourceCode.KO
{
	#region Public Classes
	/// <summary>
	/// Slist of names that are extended in ActionDef or EventDef beyond the
	/// default behavior.
	/// </summary>
	/// <remarks>
	/// Ex.: what <b>who</b> is allowed to do what <b>action</b>.
	/// </remarks>
	public class AllowedActions: MarshalByRefObject, IEnumerable, IDisposable
	{
		#region Declarations

		/// <summary>
		/// Indicates whether a change to the permissions has occurred.
		/// </summary>
		private bool m_Modified = false;

		/// <summary>
		/// Indicates whether the permissions has been serialized.
		/// </summary>
		private bool m_Serialized = false;

		/// <summary>
		/// List of action names
		/// </summary>
		private List<string> m_Items = new List<string>();

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new instance of the AllowedActions class
		/// </summary>
		public AllowedActions()
		{

		}
		#endregion

		/// <summary>
		/// Runs the same release as finalization and then stops the finalizer, so disposal happens
		/// once on the client path.
		/// </summary>
		private void DisposeManagedResources()
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}

		private void ReleaseResources()
		{
			// The null check makes a second dispose a no-op for the list; after it, Count, Add and
			// enumeration throw because the list is gone.
			if (m_Items != null)
			{
				m_Items.Clear();
				if (m_Items is IDisposable)
					((IDisposable) m_Items).Dispose();
				m_Items = null;
			}
			// Disconnect runs on every dispose, including when the list was already released, so
			// remote proxies stop reaching this instance.
			RemotingServices.Disconnect(this);
		}

		#region IEnumerable Members

		/// <summary>
		/// Retrieves the enumerator for this list.
		/// </summary>
		/// <returns></returns>
		public virtual IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
		#endregion

		#region System.Object overrides
		/// <summary>
		/// Retrieves a comma delimited string representation of this object.
		/// </summary>
		/// <returns>String that has the action names delimited with commas</returns>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			// Uses the virtual enumerator, so a subclass that overrides GetEnumerator controls
			// both the text and the order.
			IEnumerator iter = this.GetEnumerator();
			if (iter.MoveNext())
			{
				do
				{
					buffer.Append(iter.Current.ToString()).Append(",");
				}
				while (iter.MoveNext());
			}
			// An empty list gives null rather than an empty string; callers must handle null. For
			// "A","B" the buffer is "A,B," and the trailing comma is cut to give "A,B".
			if (buffer.Length == 0)
				return null;
			else
			{
				// remove the last comma
				buffer.Remove(buffer.Length-1,1);
				return buffer.ToString();
			}
		}
		#endregion

		/// <summary>
		/// Retrieves the current count of action names in this list.
		/// </summary>
		public int Count
		{
			get
			{
				return m_Items.Count;
			}
		}

		/// <summary>
		/// Merges the list of actions from the specified action collection
		/// into this list.
		/// </summary>
		/// <param name="actions">AllowedActions object to add to this AllowedActions instance.</param>
		public void Add(AllowedActions actions)
		{
			// A null or empty source is ignored. Each name goes through Add(string), so duplicates
			// are skipped and the modified flag is set only when something new arrives.
			if (actions != null && actions.Count > 0)
			{
				foreach (string actionName in actions.m_Items)
				{
					this.Add(actionName);
				}
			}
		}

		/// <summary>
		/// Adds an action name to the list.
		/// </summary>
		/// <param name="actionName">Name of the action to add.</param>
		public void Add(string actionName)
		{
			// Keeps names unique; a repeated Add leaves the list and the modified flag unchanged.
			if (!m_Items.Contains(actionName))
			{
				m_Items.Add(actionName);
				m_Modified = true;
			}
		}

		/// <summary>
		/// Removes an action name from the list.
		/// </summary>
		/// <param name="actionName">Name of the action to remove.</param>
		public void Remove(string actionName)
		{
			// Removing a name that is absent does not mark the list modified.
			if (m_Items.Contains(actionName))
			{
				m_Items.Remove(actionName);
				m_Modified = true;
			}
		}

		/// <summary>
		/// Determines whether the action name exists in the list.
		/// </summary>
		/// <param name="actionName">Name of the action whose existance is to be determined.</param>
		/// <returns>True of found; false if not.</returns>
		public bool Contains(string actionName)
		{
			return m_Items.Contains(actionName);
		}

		#region MarshalByRefObject Members

		/// <summary>
		/// Ensures that this particular instance is using leases if supported by the Framework.
		/// </summary>
		/// <returns>Object representing the policy for the lease of this particular lifetime.</returns>
		public override object InitializeLifetimeService()
		{
			// With leases turned off, returning null gives the remoted object an infinite
			// lifetime, so it lives until it is disconnected.
			if (K2Server.m_MakeUseOfLeases == true)
				return base.InitializeLifetimeService();

			return null;
		}

		#endregion

		/// <summary>
		/// Determines whether the AllowedActions instance has been modified since it was last saved.
		/// </summary>
		/// <returns>
		/// boolean corresponding to modification state
		/// </returns>
		internal bool IsModified()
		{
			return m_Modified;
		}

		/// <summary>
		/// Determines whether this AllowedActions instance has ever been saved.
		/// </summary>
		/// <returns>
		/// The persistence state of this object.
		/// </returns>
		internal bool IsSerialized()
		{
			return m_Serialized;
		}

		/// <summary>
		/// Marks this instance saved.
		/// </summary>
		internal void SetSaved()
		{
			m_Serialized = true;
			m_Modified = false;
		}

		/// <summary>
		/// Persists this AllowedActions instance to the specified ArchiveX object.
		/// </summary>
		/// <param name="ar">The ArchiveX object to which to persist (save) the pertinent details.</param>
		internal void Save(SourceCode.Workflow.Runtime.ArchiveX ar)
		{
			// The count is written before the names, and Load reads that count first to know how
			// many strings follow. The order must match between the two.
			ar.AddInt32(this.Count);
			IEnumerator iter = this.GetEnumerator();
			if (iter.MoveNext())
			{
				do
				{
					ar.AddString(iter.Current.ToString());
				}
				while (iter.MoveNext());
			}
		}

		/// <summary>
		/// Populates this AllowedActions instance from the specified ArchiveX object.
		/// </summary>
		/// <param name="ar">The ArchiveX object from which to retrieve the pertinent AllowedActions details.</param>
		internal void Load(SourceCode.Workflow.Runtime.ArchiveX ar)
		{
			int cnt = ar.GetInt32();
			// Names are appended without the duplicate check in Add, so an archive holding repeats
			// keeps them. Nothing is cleared first, so loading into a filled list appends.
			for (int i = cnt; i > 0; --i)
			{
				m_Items.Add(ar.GetString());
			}

			// A freshly loaded list counts as saved and unmodified.
			this.SetSaved();
		}

		#region IDisposable Members
		/// <summary>
		/// Releases the action list and disconnects this instance from remoting.
		/// </summary>
		/// <param name="disposing">Indicates whether this method is being called by a client (true) or during finalization (false).</param>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{

			// Both branches release the list and disconnect; only the client path also suppresses
			// finalization.
			if (disposing)
			{
				DisposeManagedResources();
			}
			else
			{
				ReleaseResources();
			}
		}

		/// <summary>
		/// A client calls this method to indicate that they are done using this object and thus this object can
		/// properly release its use of allocated memory.
		/// </summary>
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
	#endregion
}
