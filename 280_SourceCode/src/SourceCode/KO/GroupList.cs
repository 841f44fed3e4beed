/*
 * A remotable list of strings that callers enumerate, count, index and search case-insensitively,
 * while internal code fills it through Add or Load and writes it into an ArchiveX through Save.
 * The backing ArrayList is created on the first Add and set back to null by Clear and disposal, so
 * every reader treats a null list as empty. InitializeLifetimeService returns null, which keeps
 * the remoted object alive until disposal disconnects it.
 */
using System;
using System.Runtime.Remoting;
using System.Collections;

using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
    public class GroupList : System.MarshalByRefObject, System.Collections.IEnumerable, System.IDisposable
    {
        /// <summary>
        /// Created by the first Add and reset to null by Clear and ReleaseItems; readers copy it to
        /// a local and treat null as an empty list.
        /// </summary>
        internal ArrayList m_Items = null;

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        public virtual System.Collections.IEnumerator GetEnumerator()  
        {
            ArrayList ar = m_Items;
            
            if(ar != null)
                return ar.GetEnumerator();
            // A null list enumerates as an empty string array, so foreach works before anything is
            // added.
            return new string[0].GetEnumerator();
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        public int Count
        {
            get
            {
                ArrayList ar = m_Items;

                if(ar != null)
                    return ar.Count;

                return 0;
            }
        }

        /// <summary>
        /// Gets the <see cref="System.String"/> at the specified i.
        /// </summary>
        public string this[int i]
        {
            // When the list exists, an out-of-range i throws from ArrayList; when it has never
            // been filled, any i gives null. Non-string items also read as null.
            get
            {
                ArrayList ar = m_Items;

                if(ar != null)
                    return ar[i] as string;

                return null;
            }
        }

        /// <summary>
        /// Initializes the <see cref="GroupList"/> class.
        /// </summary>
        internal GroupList()
        {
        }

        #region Remoting

        /// <summary>
        /// Inits the lifetime service.
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // A null lease gives the remoted object an unlimited lifetime until it is
            // disconnected, which ReleaseItems does.
            return null;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Saves the specified ar.
        /// </summary>
        /// <param name="ar">The ar.</param>
        internal void Save(ArchiveX ar)
        {
            // The layout is an Int32 count followed by that many strings. The count is written
            // first at index and patched afterwards, because null and empty items are skipped. For
            // example, items "a", "", "b" write 3, then "a" and "b", and SetInt32 rewrites the
            // count as 2.
            int index = ar.Position;

            int count = Count;

            ar.AddInt32(count);

            if (count > 0)
            {
                for (int i = 0; i < m_Items.Count; i++)
                {
                    string str = m_Items[i] as string;

                    if(!string.IsNullOrEmpty(str))
                    {
                        ar.AddString(str);
                    }
                    else
                    {
                        count--;
                    }
                }

                if(count < m_Items.Count)
                {
                    ar.SetInt32(index, count);
                }
            }
        }

        /// <summary>
        /// Loads the specified c.
        /// </summary>
        /// <param name="ar">The ar.</param>
        internal void Load(ArchiveX ar)
        {
            // Reads the layout that Save writes and appends to any items already held; a zero or
            // negative count adds nothing.
            int count = ar.GetInt32();

            if (count > 0)
            {
                while (count-- > 0)
                {
                    Add(ar.GetString());
                }
            }
        }

        /// <summary>
        /// Adds the specified str.
        /// </summary>
        /// <param name="str">The STR.</param>
        internal void Add(string str)
        {
            if(m_Items == null)
            {
                m_Items = new ArrayList();
            }

            m_Items.Add(str);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        internal void Clear()
        {
            ArrayList ar = m_Items;

            if(ar != null)
            {
                ar.Clear();

                m_Items = null;
            }
        }

        /// <summary>
        /// Determines whether the specified user is contained.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        internal bool Contains(string user)
        {
            // Compares case-insensitively under the current culture, so the result follows the
            // thread's culture; a null or empty user gives false.
            if(string.IsNullOrEmpty(user))
            {
                return false;
            }

            for (int i = 0; i < Count; i++)
            {
                if(user.Equals(this[i], StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        // Finalizer
        ~GroupList()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Both paths release the items and disconnect the object from remoting; the finalizer
        /// reaches here with disposing false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseItems();
                GC.SuppressFinalize(this);
            }
            else
            {
                ReleaseItems();
            }
        }
        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        private void ReleaseItems()
        {
            ArrayList ar = m_Items;

            if (ar != null)
            {
                ar.Clear();

                m_Items = null;
            }

            // After Disconnect, remote clients can no longer reach this instance.
            RemotingServices.Disconnect(this);
        }
    }
}
