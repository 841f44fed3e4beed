/*
 * Holds a process instance's data fields by name and exposes them to remoting clients. Names match
 * without regard to case under the current culture. Fields enter through Add, either from
 * CopyFromDef or from Load. CopyFromDef creates any field a definition set lacks and refreshes the
 * rest, while Load rebuilds the whole set from an archive. Two flags track persistence: Add can
 * clear m_Serialized when an unsaved field joins, IsModified reports either flag, and SetSaved or
 * Load reset both. GetBytes and LoadBytes wrap Save and Load around a versioned ArchiveX buffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using SourceCode.Workflow.Runtime;
using Runt = SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
    public class DataFields : MarshalByRefObject, System.Collections.IEnumerable, IDisposable
    {
        internal bool m_Serialized = false;
        internal bool m_Modified = false;
        internal DataFields m_LinkedFields = null;
        /// <summary>
        /// Keys use CurrentCultureIgnoreCase, so "Total" and "total" name the same field, and Add
        /// throws on such a duplicate because Dictionary.Add does.
        /// </summary>
        internal Dictionary<string, DataField> m_Items = new Dictionary<string, DataField>(StringComparer.CurrentCultureIgnoreCase);

        internal DataFields()
        {
        }

        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            return m_Items.Values.GetEnumerator();
        }

        public DataField this[string Index]
        {
            get
            {
                DataField ReturnValue = null;
                // On a miss the name goes to the logger's ThrowLogMessage; if that call returns,
                // the getter hands back null.
                if (m_Items.TryGetValue(Index, out ReturnValue) == false)
                {
                    K2Server.GetLogger().ThrowLogMessage("DataFields.Get", 28006, new string[] { Index });
                }
                return ReturnValue;
            }
        }

        public DataField this[int Index]
        {
            get
            {
                // Index counts positions in the dictionary's enumeration, so every lookup walks
                // from the start.
                if (Index < 0 || Index >= m_Items.Count)
                {
                    throw new ArgumentOutOfRangeException("Index");
                }
                // Trace for Index 2: the first MoveNext lands on item 0, the loop moves twice
                // more, and Current is item 2.
                var i = 0;
                var e = this.GetEnumerator();
                if (!e.MoveNext())
                {
                    return null;
                }
                for (; i < Index; i++)
                {
                    if (!e.MoveNext())
                    {
                        return null;
                    }
                }
                return (DataField)e.Current;
            }
        }

        public int Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        public bool Contains(string Name)
        {
            return m_Items.ContainsKey(Name);
        }

        /// <summary>
        /// A null lease keeps the remoted object alive until it is disconnected; the server-wide
        /// m_MakeUseOfLeases flag switches to the default lease instead.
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

        /// <summary>
        /// Duplicate names throw here, since the dictionary's Add is used rather than the indexer.
        /// </summary>
        internal void Add(DataField data)
        {
            m_Items.Add(data.m_Name, data);
            // Only a field with no container is adopted; a field already owned elsewhere is stored
            // but keeps its container. An adopted field that is not yet serialized makes the whole
            // set unserialized, so IsModified turns true.
            if (data.m_Container == null)
            {
                data.m_Container = this;
                if (m_Serialized && data.m_Serialized == false)
                {
                    m_Serialized = false;
                }
            }
        }

        /// <summary>
        /// Existing fields keep their ID, name and value and only take the definition's type,
        /// on-demand flag and definition reference. Missing fields get a fresh ID from the process
        /// instance and a copy of the default value, and count as loaded.
        /// </summary>
        internal void CopyFromDef(ProcessInstance pi, DataFieldDefinitions dfs)
        {
            DataField df = null;
            foreach (DataFieldDefinition dfd in dfs)
            {
                df = null;
                if (m_Items.TryGetValue(dfd.m_Name, out df) == false)
                {
                    df = new DataField(pi);
                    df.m_Definition = dfd;
                    df.m_ID = pi.GetNewID();
                    df.m_Name = dfd.m_Name;
                    df.m_Type = dfd.m_Type;
                    df.m_Value = dfd.CopyValue();
                    df.m_OnDemand = dfd.m_OnDemand;
                    df.m_Loaded = true;
                    Add(df);
                }
                else
                {
                    df.m_Definition = dfd;
                    df.m_Type = dfd.m_Type;
                    df.m_OnDemand = dfd.m_OnDemand;
                }
            }
        }

        /// <summary>
        /// True after any change or while the set has not been stored since it was built or since
        /// an unsaved field joined.
        /// </summary>
        internal bool IsModified()
        {
            return (m_Modified || m_Serialized == false);
        }

        internal void SetSaved()
        {
            if (m_Items.Count > 0)
            {
                System.Collections.IEnumerator e = this.GetEnumerator();
                while (e.MoveNext())
                {
                    ((DataField)e.Current).SetSaved();
                }
            }
            m_Serialized = true;
            m_Modified = false;
        }

        /// <summary>
        /// Writes the count first, then each field in enumeration order; Load reads exactly this
        /// layout.
        /// </summary>
        internal void Save(ArchiveX ar)
        {
            ar.AddInt32(m_Items.Count);
            if (m_Items.Count > 0)
            {
                System.Collections.IEnumerator e = this.GetEnumerator();
                while (e.MoveNext())
                {
                    ((DataField)e.Current).Save(ar);
                }
            }
        }

        /// <summary>
        /// Existing fields are disposed and dropped first, so afterwards the set holds only the
        /// archived fields. A count of zero or less leaves it empty.
        /// </summary>
        internal void Load(ProcessInstance pi, ArchiveX ar)
        {
            if (m_Items != null)
            {
                System.Collections.IEnumerator e;
                e = this.GetEnumerator();
                while (e.MoveNext())
                {
                    ((System.IDisposable)e.Current).Dispose();
                }
                m_Items.Clear();
            }
            int Count = ar.GetInt32();
            if (Count > 0)
            {
                for (; Count > 0; Count += -1)
                {
                    DataField df = new DataField(pi);
                    df.Load(ar);
                    Add(df);
                }
            }
            m_Serialized = true;
            m_Modified = false;
        }

        /// <summary>
        /// Points each field at its definition of the same name. When a field has none in these
        /// definitions, nothing is linked and false is returned.
        /// </summary>
        internal bool LinkDefinition(DataFieldDefinitions dfs)
        {
            foreach (DataField df in m_Items.Values)
                if (!dfs.Contains(df.m_Name))
                    return false;
            foreach (DataField df in m_Items.Values)
                df.m_Definition = dfs[df.m_Name];
            return true;
        }

        internal void LinkDataFields(DataFields dfs)
        {
            m_LinkedFields = dfs;
        }

        /// <summary>
        /// The version is written ahead of the fields, and Update runs before the bytes are taken
        /// out.
        /// </summary>
        internal byte[] GetBytes()
        {
            ArchiveX ar = new ArchiveX();
            ar.AddVersion(13);
            this.Save(ar);
            ar.Update();
            return (byte[])ar.GetBytes();
        }

        /// <summary>
        /// The archive is disposed even when Load throws.
        /// </summary>
        internal void LoadBytes(ProcessInstance pi, byte[] bytes)
        {
            ArchiveX ar = null;
            try
            {
                ar = new ArchiveX(bytes);
                this.Load(pi, ar);
            }
            finally
            {
                if (ar != null)
                {
                    ar.Dispose();
                }
            }
        }

        private void DisposeUnmanaged()
        {
            DisposeManaged();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each field is disposed, the map is set to null and the object is disconnected from
        /// remoting. Members that read m_Items would then meet a null reference.
        /// </summary>
        private void DisposeManaged()
        {
            if (m_LinkedFields != null)
            {
                m_LinkedFields = null;
            }
            if (m_Items != null)
            {
                // Dispose of any enumerable items
                var e = m_Items.Values.GetEnumerator();
                while (e.MoveNext())
                {
                    var d = e.Current as IDisposable;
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
