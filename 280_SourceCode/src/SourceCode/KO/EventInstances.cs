/*
 * Holds the event instances of one activity instance destination, keyed by instance ID. Callers
 * can reach them by position, by ID or as first and last. Save writes only instances that still
 * count as serializable and patches the count it wrote up front. Load rebuilds instances against
 * the owning destination and keeps only the serializable ones whose event was found.
 * DestQueueEnumerator adapts a boxed enumerator over name-keyed pairs so that it yields a User per
 * name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using SourceCode.Workflow.Runtime;
using Runt = SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
    public class EventInstances : MarshalByRefObject, System.Collections.IEnumerable, IDisposable
    {
        internal ActivityInstanceDestination m_ActInstDest = null;
        /// <summary>
        /// Keyed by EventInstance.m_ID. Add throws when that ID is already present, because it uses
        /// Dictionary.Add.
        /// </summary>
        internal Dictionary<int, EventInstance> m_Items = new Dictionary<int, EventInstance>();

        /// <summary>
        /// Leaves m_ActInstDest null. Load needs it set, since each loaded instance reaches its
        /// process instance through it.
        /// </summary>
        internal EventInstances()
        {
        }

        internal EventInstances(ActivityInstanceDestination aid)
        {
            m_ActInstDest = aid;
            m_Items = new Dictionary<int, EventInstance>();
        }

        private void DisposeUnmanaged()
        {
            DisposeManaged();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes every held event instance before clearing the map, setting it to null and
        /// disconnecting from remoting.
        /// </summary>
        private void DisposeManaged()
        {
            if (m_ActInstDest != null)
            {
                m_ActInstDest = null;
            }
            if (m_Items != null)
            {
                // Dispose of any enumerable items
                var e = m_Items.Values.GetEnumerator();
                while (e.MoveNext())
                {
                    var d = e.Current as System.IDisposable;
                    if (d != null)
                    {
                        d.Dispose();
                    }
                }
                m_Items.Clear();
                if (m_Items is IDisposable d2)
                {
                    d2.Dispose();
                }
                m_Items = null;
            }
            RemotingServices.Disconnect(this);
        }

        #region IEnumerable Members

        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            return m_Items.Values.GetEnumerator();
        }

        #endregion IEnumerable Members

        /// <summary>
        /// Unlike Destinations, an out-of-range Index throws. Each call walks from the start, up to
        /// Count steps, and the enumerator is disposed on every exit.
        /// </summary>
        public EventInstance this[int Index]
        {
            get
            {
                if (Index >= 0 && Index < m_Items.Count)
                {
                    IEnumerator e = this.GetEnumerator();
                    try
                    {
                        if (!e.MoveNext())
                        {
                            return null;
                        }
                        for (int i = 0; i < Index; i++)
                        {
                            if (!e.MoveNext())
                            {
                                return null;
                            }
                        }
                        return (EventInstance)e.Current;
                    }
                    finally
                    {
                        if (e is IDisposable d)
                        {
                            d.Dispose();
                        }
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Index");
                }
            }
        }

        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        /// <summary>
        /// A null lease keeps the object alive until it is disconnected, unless m_MakeUseOfLeases
        /// asks for the default lease.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
            {
                return base.InitializeLifetimeService();
            }
            else
            {
                return null;
            }
        }

        internal void SetSaved()
        {
            if (m_Items.Count > 0)
            {
                foreach (var d in m_Items.Values)
                {
                    d.SetSaved();
                }
            }
        }

        /// <summary>
        /// The full count is written first, each skipped instance lowers it, and the slot saved at
        /// pos is then overwritten. Example: five instances with two completed write 5, save three
        /// of them, then patch the 5 to 3.
        /// </summary>
        internal void Save(ArchiveX ar)
        {
            int Count;
            int pos = ar.Position;
            Count = this.Count;
            ar.AddInt32(Count);
            if (Count > 0)
            {
                foreach (EventInstance ei in this)
                {
                    if (ei.IsSerializable)
                    {
                        ei.Save(ar);
                    }
                    else
                    {
                        Count += -1;
                    }
                }
                if (Count < this.Count)
                {
                    ar.SetInt32(pos, Count);
                }
            }
        }

        internal void Load(ArchiveX ar)
        {
            EventInstance ei;
            int Count = ar.GetInt32();
            if (Count > 0)
            {
                for (; Count > 0; Count += -1)
                {
                    // Every entry is read in full even if it is then dropped, so the archive stays
                    // aligned for the next one.
                    ei = new EventInstance(m_ActInstDest);
                    ei.Load(ar);
                    // Completed or expired instances, and ones whose event ID resolved to no
                    // event, are not kept.
                    if (ei.IsSerializable)
                    {
                        if (ei.m_Event != null)
                        {
                            Add(ei);
                        }
                    }
                }
            }
        }

        internal void Add(EventInstance ei)
        {
            m_Items.Add(ei.m_ID, ei);
        }

        internal EventInstance Find(int ID)
        {
            EventInstance ei = null;
            if (m_Items.TryGetValue(ID, out ei))
            {
                return ei;
            }
            return null;
        }

        internal EventInstance First()
        {
            if (m_Items.Count == 0)
            {
                return null;
            }
            return this[0];
        }

        /// <summary>
        /// Uses the same walk as the indexer, so Last visits every instance.
        /// </summary>
        internal EventInstance Last()
        {
            if (m_Items.Count == 0)
            {
                return null;
            }
            return this[m_Items.Count - 1];
        }

        #region IDisposable Members

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeUnmanaged();
            }
            else
            {
                DisposeManaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }

    /// <summary>
    /// Wraps an enumerator over string-to-sbyte pairs and yields a User for each key; the sbyte
    /// values are not used.
    /// </summary>
    public class DestQueueEnumerator : IEnumerator
    {
        /// <summary>
        /// Kept boxed as ValueType so that each cast to IEnumerator reaches the same boxed
        /// enumerator. Unboxing to a struct copy would make MoveNext advance the copy instead.
        /// </summary>
        internal ValueType m_Enumerator;

        #region IEnumerator Members

        /// <summary>
        /// The destination user the enumerator stands on: the queue keys its users by name.
        /// </summary>
        public virtual object Current
        {
            // Each read builds a new User, so two reads at the same position give two distinct
            // objects.
            get { return new User(((KeyValuePair<string, sbyte>)((IEnumerator)m_Enumerator).Current).Key); }
        }

        public virtual bool MoveNext()
        {
            return ((IEnumerator)m_Enumerator).MoveNext();
        }

        public virtual void Reset()
        {
            ((IEnumerator)m_Enumerator).Reset();
        }

        #endregion IEnumerator Members

        internal DestQueueEnumerator(ValueType enumerator)
        {
            m_Enumerator = enumerator;
        }
    }
}
