/*
 * Keeps a set of destinations keyed by name, matched case-insensitively under the current culture,
 * so each name holds one destination whatever its type. Add replaces by name alone, while Contains
 * and Remove also require the type to match. Merge applies additions and then removals on top of
 * those rules. Save/Load and SaveClient/LoadClient are two separate archive layouts, each a count
 * followed by the destinations, and each reader must match its own writer.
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
    public class Destinations : MarshalByRefObject, System.Collections.IEnumerable, IDisposable
    {
        internal Dictionary<string, Destination> m_Items = new Dictionary<string, Destination>(StringComparer.CurrentCultureIgnoreCase);

        public Destinations()
        {
        }

        private void DisposeUnmanaged()
        {
            DisposeManaged();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the map is cleared; the Destination objects themselves are not disposed.
        /// </summary>
        private void DisposeManaged()
        {
            if (m_Items != null)
            {
                m_Items.Clear();
                if (m_Items is IDisposable d)
                {
                    d.Dispose();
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
        /// Walks the enumeration on every call. Past the end or on an empty set it returns null. A
        /// negative Index returns the first item, because the loop never runs.
        /// </summary>
        public Destination this[int Index]
        {
            get
            {
                IEnumerator e = this.GetEnumerator();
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
                return (Destination)e.Current;
            }
        }

        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        public void Add(DestinationType Type, string Name)
        {
            Add(new Destination(Type, Name));
        }

        /// <summary>
        /// Indexer assignment overwrites any destination of the same name, even one of another
        /// type, rather than throwing.
        /// </summary>
        public void Add(Destination dest)
        {
            m_Items[dest.Name] = dest;
        }

        public void Remove(DestinationType Type, string Name)
        {
            Remove(new Destination(Type, Name));
        }

        /// <summary>
        /// Removes the entry only when the stored destination of that name has the same type;
        /// otherwise nothing changes.
        /// </summary>
        public void Remove(Destination dest)
        {
            Destination d = null;
            if (m_Items.TryGetValue(dest.Name, out d))
            {
                if (dest.Type == d.Type)
                {
                    m_Items.Remove(dest.Name);
                }
            }
        }

        public bool Contains(DestinationType Type, string Name)
        {
            return Contains(new Destination(Type, Name));
        }

        public bool Contains(Destination dest)
        {
            Destination d = null;
            if (m_Items.TryGetValue(dest.Name, out d))
            {
                if (dest.Type == d.Type)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removals run after additions, so a destination named in both lists ends up absent. An
        /// addition whose name is stored with another type fails Contains, so it replaces the
        /// stored entry.
        /// </summary>
        public void Merge(Destinations adddests, Destinations removedests)
        {
            foreach (Destination d in adddests)
            {
                if (!Contains(d))
                {
                    Add(d);
                }
            }
            foreach (Destination d in removedests)
            {
                if (Contains(d))
                {
                    Remove(d);
                }
            }
        }

        public void Clear()
        {
            m_Items.Clear();
        }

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
            foreach (var d in m_Items.Values)
            {
                d.SetSaved();
            }
        }

        internal void Save(ArchiveX ar)
        {
            ar.AddInt32(m_Items.Count);
            foreach (var d in m_Items.Values)
            {
                d.Save(ar);
            }
        }

        /// <summary>
        /// Each destination starts as a nameless User placeholder and takes its real values from
        /// the archive. Because Add keys by name, entries that share a name collapse to the last
        /// one read.
        /// </summary>
        internal void Load(ArchiveX ar)
        {
            int Count = ar.GetInt32();
            if (Count > 0)
            {
                for (; Count > 0; Count += -1)
                {
                    Destination dest = new Destination(DestinationType.User, null);
                    dest.Load(ar);
                    Add(dest);
                }
            }
        }

        /// <summary>
        /// Uses the client layout of Destination.SaveClient; read it back only through LoadClient.
        /// </summary>
        internal void SaveClient(ArchiveX ar)
        {
            ar.AddInt32(m_Items.Count);
            foreach (var d in m_Items.Values)
            {
                d.SaveClient(ar);
            }
        }

        internal void LoadClient(ArchiveX ar)
        {
            int Count = ar.GetInt32();
            if (Count > 0)
            {
                for (; Count > 0; Count += -1)
                {
                    Destination dest = new Destination(DestinationType.User, null);
                    dest.LoadClient(ar);
                    Add(dest);
                }
            }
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
}
