/*
 * A name-keyed collection of DataField objects for one process instance, with readers and writers
 * for the old, client, server and database archive layouts. The dictionary is created only when
 * the first item arrives, so null stands for empty throughout, and names are compared ignoring
 * case under the current culture. Each Load method reads a count and then that many items,
 * inserting them by name, so a repeated name replaces the earlier entry. SaveClient writes only
 * modified fields and fills in their count after the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Workflow.Client
{
    /// <summary>
    /// Collection of DataField
    /// </summary>
    public class DataFields : IEnumerable
    {
        #region Class Member Declarations
        internal ProcessInstance m_ProcInst;
        /// <summary>
        /// Activity ID that LoadServer stamps onto every field it creates, so set it before calling
        /// that method.
        /// </summary>
        internal int m_ActID;
        /// <summary>
        /// Null until the first Add or Load, and Clear returns it to null.
        /// </summary>
        private Dictionary<string, DataField> m_Items;
        #endregion

        /// <summary>
        /// With no dictionary yet, this returns an empty enumerator, so callers can iterate without
        /// a null check.
        /// </summary>
        public virtual IEnumerator GetEnumerator()
        {
            if (m_Items != null)
                return new FieldEnumerator(m_Items.GetEnumerator());

            return new EmptyEnumerator();
        }

        /// <summary>
        /// Return a DataField by name
        /// </summary>
        public DataField this[string Index]
        {
            get
            {
                DataField tmp = null;
                if (m_Items != null)
                {
                    if (m_Items.TryGetValue(Index, out tmp))
                    {
                        tmp = tmp;
                    }
                    else
                    {
                        tmp = null;
                    }
                }
                else
                {
                    tmp = null;
                }
                // A general Exception is thrown when the name is missing or the collection is
                // empty. GetItem returns null instead, for internal callers.
                if (tmp == null)
                    throw new Exception("DataField " + Index + " not found");
                return tmp;
            }
        }

        /// <summary>
        /// Return a DataField by index
        /// </summary>
        public DataField this[int Index]
        {
            get
            {
                // Walks the enumerator Index steps, so access time grows with Index and the order
                // is the dictionary's enumeration order. For Index 2 in a collection of 3, the
                // first MoveNext lands on item 0 and the loop moves twice more to item 2. A
                // negative or too-large Index throws IndexOutOfRangeException.
                if (Index >= 0 && Index < (m_Items == null ? 0 : m_Items.Count))
                {
                    IEnumerator e = GetEnumerator();
                    try
                    {
                        if (e.MoveNext())
                        {
                            for (int i = 0; i < Index; i++)
                            {
                                if (e.MoveNext() == false)
                                    return null;
                            }
                            return (DataField)e.Current;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    finally
                    {
                        // The enumerator is disposed on every return path if it implements
                        // IDisposable.
                        IDisposable disposable = e as IDisposable;
                        if (disposable != null)
                            disposable.Dispose();
                    }
                }
                else
                {
                    throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Number of DataField items
        /// </summary>
        public int Count
        {
            get { return m_Items == null ? 0 : m_Items.Count; }
        }

        internal DataFields(ProcessInstance pi)
        {
            m_ProcInst = pi;
            m_ActID = 0;
            m_Items = null;
        }

        internal void Add(DataField data)
        {
            if (m_Items == null)
                m_Items = new Dictionary<string, DataField>(StringComparer.CurrentCultureIgnoreCase);

            // Assigning through the indexer replaces an entry with an equal name, where
            // Dictionary.Add would throw.
            m_Items[data.m_Name] = data;
        }

        internal void Clear()
        {
            if (m_Items != null)
            {
                m_Items.Clear();
                // Dropping the dictionary makes Count 0 and enumeration empty, the same as a new
                // collection.
                m_Items = null;
            }
        }

        internal DataField GetItem(string Index)
        {
            if (m_Items != null)
            {
                DataField tmp;
                if (m_Items.TryGetValue(Index, out tmp))
                {
                    return tmp;
                }

            }
            return null;
        }

        internal void SaveClient(Runtime.ArchiveX ar)
        {
            // Records where the count goes and writes a placeholder 0, because the number of
            // modified fields is known only after the loop. With three fields of which two are
            // modified, num ends at 2, that value is written back at pos, and two records follow.
            // With none modified, the placeholder stays 0, which LoadClient reads as empty.
            int pos = ar.Position;
            ar.AddInt32(0);
            if (m_Items != null && m_Items.Count > 0)
            {
                int num = 0;
                IEnumerator e = GetEnumerator();
                try
                {
                    while (e.MoveNext())
                    {
                        DataField data = (DataField)e.Current;
                        if (data.m_Modified)
                        {
                            num++;
                            data.SaveClient(ar);
                        }
                    }

                    if (num > 0)
                        ar.SetInt32(pos, num);
                }
                finally
                {
                    IDisposable disposable = e as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
            }
        }

        internal void SaveOld(Runtime.ArchiveX ar)
        {
            // The old and server layouts write every field, whatever its modified flag.
            ar.AddInt32(m_Items == null ? 0 : m_Items.Count);
            if (m_Items != null && m_Items.Count > 0)
            {
                foreach (DataField data in m_Items.Values)
                {
                    data.SaveOld(ar);
                }
            }
        }

        internal void SaveServer(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_Items == null ? 0 : m_Items.Count);
            if (m_Items != null && m_Items.Count > 0)
            {
                foreach (DataField data in m_Items.Values)
                {
                    data.SaveServer(ar);
                }
            }
        }

        internal void LoadClient(Runtime.ArchiveX ar)
        {
            int num = ar.GetInt32();
            // A count of zero or less reads no items.
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    DataField data = new DataField(m_ProcInst);
                    data.LoadClient(ar);
                    if (m_Items == null)
                        m_Items = new Dictionary<string, DataField>(StringComparer.CurrentCultureIgnoreCase);
                    m_Items[data.m_Name] = data;
                }
            }
        }

        internal void LoadOld(Runtime.ArchiveX ar)
        {
            int num = ar.GetInt32();
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    DataField data = new DataField(m_ProcInst);
                    data.LoadOld(ar);
                    if (m_Items == null)
                        m_Items = new Dictionary<string, DataField>(StringComparer.CurrentCultureIgnoreCase);
                    m_Items[data.m_Name] = data;
                }
            }
        }

        internal void LoadServer(Runtime.ArchiveX ar)
        {
            int num = ar.GetInt32();
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    DataField data = new DataField(m_ProcInst);
                    data.LoadServer(ar);
                    // Each field gets the collection's activity ID after its own LoadServer has
                    // run.
                    data.m_ActID = m_ActID;
                    if (m_Items == null)
                        m_Items = new Dictionary<string, DataField>(StringComparer.CurrentCultureIgnoreCase);
                    m_Items[data.m_Name] = data;
                }
            }
        }

        internal void LoadDB(byte[] bytes)
        {
            // Null or empty bytes leave the collection unchanged. Otherwise a private archive is
            // built over the bytes and disposed once all records are read, and each record is
            // inserted through Add.
            if (bytes != null && bytes.Length > 0)
            {
                using (Runtime.ArchiveX ar = new Runtime.ArchiveX(bytes))
                {
                    int num = ar.GetInt32();
                    if (num > 0)
                    {
                        for (int i = 0; i < num; i++)
                        {
                            DataField data = new DataField(m_ProcInst);
                            data.LoadDB(ar);
                            Add(data);
                        }
                    }
                }
            }
        }
    }
}
