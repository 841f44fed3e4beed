/*
 * Keeps named strings with case-insensitive keys by upper-casing every key on add, remove and
 * lookup. Every access is guarded by a lock on the underlying Hashtable. Entries can be added,
 * removed, renamed through Save, or replaced all at once from another table through Refresh.
 */
using System;
using System.Collections;
using System.Threading;
using SourceCode.Logging;

namespace SourceCode.KO
{
	/// <summary>
	/// Abstraction of K2 string table
	/// </summary>
	public class StringTable : MarshalByRefObject, IDisposable 
	{
		internal Hashtable m_Items;
		
		// Gets a string out of the table given a key. If an invalid key is used, an exception will be thrown
		public string this [string Index]
		{
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                string RetVal = null;
                Monitor.Enter(m_Items);
                try
                {
                    // The index is upper-cased, so "name" finds an entry added as "Name". A null
                    // index throws NullReferenceException before the lookup.
                    RetVal = m_Items[Index.ToUpper()] as string;
                }
                finally
                {
                    Monitor.Exit(m_Items);
                }
                // A missing key or a null value is reported as message 28029 with the requested
                // key.
                if (RetVal == null)
                    K2Server.GetLogger().ThrowLogMessage(this.GetType().ToString() + ".default.get", 28029, new string[] { Index });
                return RetVal;
            }
		}

		public override object InitializeLifetimeService() 
		{ 
			if (K2Server.m_MakeUseOfLeases)
				return base.InitializeLifetimeService();
			else
				return null;
        }

		internal StringTable() 
		{
			m_Items = new Hashtable();
		}

#region "Dispose logic for StringTable and its members"
		private void DisposeManaged()
		{
			ReleaseMembers();

			GC.SuppressFinalize(this);
		}

		private void ReleaseMembers()
		{
			if (m_Items != null)
			{
				m_Items.Clear();
				IDisposable disposableObj = m_Items as IDisposable;
				if (disposableObj != null)
				{
					disposableObj.Dispose();
				}
				m_Items = null ;
			}
			System.Runtime.Remoting.RemotingServices.Disconnect(this);
		}
#endregion
		internal void Add(string name, string value) 
		{
			Monitor.Enter(m_Items);
			try 
			{
				// Hashtable.Add throws ArgumentException on a duplicate key, so adding "Name"
				// after "NAME" fails.
				m_Items.Add(name.ToUpper(), value);
			}
			finally 
			{
				Monitor.Exit(m_Items);
			}
        }

		internal void Remove(string name) 
		{
			Monitor.Enter(m_Items);
			try 
			{
				// Removing a key that is not present does nothing.
				m_Items.Remove(name.ToUpper());
			}
			finally 
			{
				Monitor.Exit(m_Items);
			}
        }

		internal void Save(string oldname, string name, string value) 
		{
			// Monitor locks are reentrant, so the nested locks taken by Remove and Add succeed.
			// Holding the outer lock makes the rename a single step for other threads. For
			// example, Save("a", "b", "x") removes "A" and adds "B" with value "x".
			Monitor.Enter(m_Items);
			try 
			{
				Remove(oldname);
				Add(name, value);
			}
			finally 
			{
				Monitor.Exit(m_Items);
			}
        }

		internal void Refresh(StringTable st) 
		{
			Monitor.Enter(m_Items);

			try
			{
				//Clear any existing items in the table...
				m_Items.Clear();

				//Add all the items in the parameter.
				//This is an elegant way to copy a hashtable
				IDictionaryEnumerator IE = st.m_Items.GetEnumerator();
				// Keys are copied as stored in st, where they are already upper-cased, so lookups
				// still match.
				while (IE.MoveNext()) 
				{
					m_Items.Add(IE.Key, IE.Value);
				}
			}
			finally 
			{
				Monitor.Exit(m_Items);
			}
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();				
			}
			else
				ReleaseMembers();
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}//eoc
}//eon
