using System;
using System.Collections;
using System.Collections.Generic;


namespace SourceCode.KO
{
	using SourceCode.Workflow.Runtime;

	/// <summary>
	/// Class ActivityInstanceDestinations
	/// </summary>
    public class ActivityInstanceDestinations : MarshalByRefObject, IEnumerable, IDisposable
	{
		#region Fields

		internal ActivityInstance m_ActInst;
        internal Dictionary<int, ActivityInstanceDestination> m_Items;

		#endregion Fields

		#region Methods

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
            return m_Items.Values.GetEnumerator();
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// Gets the <see cref="SourceCode.KO.ActivityInstanceDestination"/> at the specified index.
		/// </summary>
		public ActivityInstanceDestination this[int index]
		{
			// Position follows the dictionary's value enumeration order, so index lookups walk the
			// items and cost O(index).
			get
			{
				if (index >= 0 && index < m_Items.Count)
				{
					IEnumerator enumerator = GetEnumerator();
					try
					{
						if (!enumerator.MoveNext())
						{
							return null;
						}
						for (int i = 0; i < index; i++)
						{
							if (!enumerator.MoveNext())
							{
								return null;
							}
						}
						return (ActivityInstanceDestination)enumerator.Current;
					}
					finally
					{
						IDisposable disposable = enumerator as IDisposable;
						if (disposable != null)
							disposable.Dispose();
					}
				}
				
				// Any index outside 0 to Count-1 throws.
				throw new ArgumentOutOfRangeException("Index");
			}
		}
		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get
			{
				return m_Items.Count;
			}
		}
		#endregion Properties

		#region MarshalByRefObject

		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases)
				return base.InitializeLifetimeService();
			else
				return null;	//make the remote lifetime infinite
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ActivityInstanceDestinations"/> class.
		/// </summary>
		/// <param name="activityInstance">The activity instance.</param>
		internal ActivityInstanceDestinations(ActivityInstance activityInstance)
		{
			m_ActInst = activityInstance;
            m_Items = new Dictionary<int, ActivityInstanceDestination>();
		}

		private void internalDispose()
		{
			internalDispose(true);
			GC.SuppressFinalize(this);
		}
		private void internalDispose(Boolean disposing)
		{
			if(m_ActInst!=null)
				m_ActInst = null;
			if (m_Items != null)
			{
				foreach (ActivityInstanceDestination item in m_Items.Values)
				{
					if (item != null)
					{
						item.Dispose();
					}
				}
			
				m_Items.Clear();

				if(m_Items is IDisposable)
					((IDisposable)m_Items).Dispose();

				m_Items = null;
			}
			
			System.Runtime.Remoting.RemotingServices.Disconnect(this);
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Sets the saved.
		/// </summary>
		internal void SetSaved()
		{
			// Marks every destination saved; an empty collection does nothing.
			if (m_Items.Count > 0)
			{
				foreach (ActivityInstanceDestination mActInstDest in this)
					mActInstDest.SetSaved();
			}
		}
		/// <summary>
		/// Saves to the specified archive.
		/// </summary>
		/// <param name="ar">The archive.</param>
		internal void Save(ArchiveX ar)
		{
			// The count written first tells Load how many destination records to read.
			ar.AddInt32(m_Items.Count);
			if (m_Items.Count > 0)
			{
				foreach (ActivityInstanceDestination mActInstDest in this)
					mActInstDest.Save(ar);
			}
		}
		/// <summary>
		/// Loads from the specified archive.
		/// </summary>
		/// <param name="ar">The archive.</param>
		internal void Load(ArchiveX ar)
		{
			Int32 mCount = ar.GetInt32();
			if (m_Items != null)
			{
				// Disposes existing items before clearing; each this[i] lookup walks the
				// enumerator, so the loop is quadratic in the item count.
				for (Int32 i = 0; i < m_Items.Count; i++)
				{
					if (this[i] != null)
						this[i].Dispose();
				}
				m_Items.Clear();
				
			}
			if (mCount > 0)
			{
				// Each loaded destination is keyed by its archived ID; two records with the same
				// ID make Add throw.
				for (int i = mCount; i > 0; i--)
				{
					ActivityInstanceDestination mActInstDest = new ActivityInstanceDestination(m_ActInst);
					mActInstDest.Load(ar);
					this.Add(mActInstDest);
				}
			}
		}
		/// <summary>
		/// Adds the specified destination.
		/// </summary>
		/// <param name="destination">The destination.</param>
		internal void Add(ActivityInstanceDestination destination)
		{
			if (destination != null)
				m_Items.Add(destination.m_ID, destination);
		}
		/// <summary>
		/// Finds the destination of the specified user.
		/// </summary>
		/// <param name="userName">The user name.</param>
		/// <param name="activeOnly">if set to <c>true</c> only active destinations are considered.</param>
		internal ActivityInstanceDestination Find(string userName, Boolean activeOnly)
		{
			ActivityInstanceDestination mActInstDest;

			if (m_Items.Count > 0)
			{
				foreach (ActivityInstanceDestination item in this)
				{
					mActInstDest = item;
					// When activeOnly is set, destinations whose status is not Active are skipped.
					if (activeOnly && mActInstDest.Status != ActInstDestStatus.Active)
						continue;
					// User names match without regard to case using the current culture; an entry
					// with no user matches only a null or empty name.
					if ((mActInstDest.m_User != null) && !String.IsNullOrEmpty(userName) && mActInstDest.m_User.FQN.Equals(userName, System.StringComparison.CurrentCultureIgnoreCase))
						return mActInstDest;
					else
					{
						if ((mActInstDest.m_User == null) && String.IsNullOrEmpty(userName))
						{
							return mActInstDest;
						}
					}
				}
			}

			return null;
		}
		/// <summary>
		/// Finds the destination with the specified ID.
		/// </summary>
		/// <param name="id">The ID.</param>
        internal ActivityInstanceDestination Find(int id)
        {
            ActivityInstanceDestination aActivityInstanceDestination = null;

            if (m_Items.TryGetValue(id, out aActivityInstanceDestination))
                return aActivityInstanceDestination;
            else
                return null;
        }
		/// <summary>
		/// Removes the specified destination.
		/// </summary>
		/// <param name="destination">The destination.</param>
		internal void Remove(ActivityInstanceDestination destination)
		{
			if (destination != null)
				m_Items.Remove(destination.m_ID);
		}
		/// <summary>
		/// Clears this instance.
		/// </summary>
		internal void Clear()
		{
			m_Items.Clear();
		}
		#endregion Methods

		#region IDisposable Members

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				internalDispose();
			}
			else
			{
				internalDispose(false);
			}
		}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		#endregion
	}
}
