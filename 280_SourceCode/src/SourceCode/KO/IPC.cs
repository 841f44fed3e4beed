/*
 * Defines records that are written to and read from an ArchiveX. IPCFields is a list of IPCField
 * items, stored as a count followed by each item. IPC carries source and destination values plus
 * an outgoing and an incoming IPCFields list. IPCReturn carries only an incoming list. Each Save
 * writes values in a fixed order that the matching Load reads back in the same order, so the two
 * must change together. Disposing an IPC or IPCReturn disposes its lists, which in turn dispose
 * their IPCField items.
 */
using System;
using System.Collections;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
    /// <summary>
    /// A list of IPCField items that can be archived and that owns its items: disposing the list
    /// disposes each item.
    /// </summary>
    internal class IPCFields : IEnumerable, IDisposable
    {
        internal IPCFields()
        {
        }

        /// <summary>
        /// Set to null by Dispose, so after disposal Add, Count, the indexer and Save throw
        /// NullReferenceException.
        /// </summary>
        internal System.Collections.Generic.List<IPCField> m_Items = new System.Collections.Generic.List<IPCField>();

        public virtual IEnumerator GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        public void Add(IPCField field)
        {
            m_Items.Add(field);
        }

        public void Save(ArchiveX ar)
        {
            // The count goes first so Load knows how many items to read back; an empty list writes
            // only the count 0.
            ar.AddInt32(m_Items.Count);

            if (m_Items.Count > 0)
            {
                IEnumerator e = GetEnumerator();
                try
                {
                    while (e.MoveNext())
                        (e.Current as IPCField).Save(ar);
                }
                finally
                {
                    // Releases the enumerator when it is disposable, the same cleanup foreach
                    // performs.
                    IDisposable d = e as IDisposable;
                    if (d != null)
                        d.Dispose();
                }
            }
        }

        /// <summary>
        /// Items are appended to whatever the list already holds, so loading into a non-empty
        /// instance keeps the old items.
        /// </summary>
        public void Load(ArchiveX ar)
        {
            int i;
            int cou = ar.GetInt32();

            if (cou > 0)
            {
                // A stored count of 3 runs the loop with i = 3, 2 and 1 and reads three fields; a
                // count of zero or less reads nothing further.
                for (i = cou; i > 0; i -= 1)
                {
                    IPCField field = new IPCField();
                    field.Load(ar);
                    m_Items.Add(field);
                }
            }
        }

        public byte[] GetBytes()
        {
            ArchiveX ar = new ArchiveX();

            // The order matters here: the version goes in first, then every item, and Update runs
            // only after all items are written and before GetBytes takes the result.
            ar.AddVersion(13);
            Save(ar);
            ar.Update();

            return (ar.GetBytes());
        }

        public void LoadBytes(byte[] bytes)
        {
            ArchiveX ar = null;

            try
            {
                // Reads bytes in the layout GetBytes produces; the archive is disposed even when
                // Load throws, and items read before a failure stay in the list.
                ar = new ArchiveX(bytes);
                Load(ar);
            }
            finally
            {
                if (ar != null)
                    ar.Dispose();
            }
        }

        public IPCField this[int index]
        {
            get
            {
                return (IPCField)m_Items[index];
            }
        }

        public int Count
        {
            get
            {
                return (m_Items.Count);
            }
        }

        #region IDisposable Members (CA1063 Pattern)

        // Dispose() calls Dispose(true)
        public void Dispose()
        {
            Dispose(true);
            // tell the GC that the Finalize process no longer needs
            // to be run for this object.
            GC.SuppressFinalize(this);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool e)
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            bool disposing)
        {
            if (disposing)
            {
                // free other managed objects that implement
                // IDisposable only

                // Dispose managed resources (see http://msdn.microsoft.com/en-us/library/vstudio/ms182328.aspx)
                if (m_Items != null)
                {
                    // Every non-null item is disposed before the list is cleared, so an IPCField
                    // taken from this list must not be used after the list is disposed.
                    for (int i = 0; i < m_Items.Count; i++)
                    {
                        System.IDisposable item = m_Items[i];
                        if (item != null)
                        {
                            item.Dispose();
                        }
                    }
                    m_Items.Clear();
                    if (m_Items is IDisposable)
                        (m_Items as IDisposable).Dispose();
                }
            }
            // set the object references to null
            m_Items = null;
        }
        #endregion
    }

    /// <summary>
    /// Source and destination values plus two field lists, written to and read from an ArchiveX.
    /// Only the values handled in Save and Load survive a round trip.
    /// </summary>
    internal class IPC : IDisposable
    {
        public IPC()
        {
            m_Serialized = false;

            m_ID = 0;
            m_Name = null;
            m_Status = IPCStatus.Send;

            m_SrcServer = "";
            // Both ports start from the static m_Port of K2Server as it stands when the object is
            // constructed.
            m_SrcPort = K2Server.m_Port;
            m_SrcProcInstID = 0;
            m_SrcEventInstID = 0;

            m_DstConStr = "";
            // The destination server defaults to the literal "Local". m_DstUser is never set here,
            // so it stays null until it is assigned or loaded.
            m_DstServer = "Local";
            m_DstPort = K2Server.m_Port;
            m_DstSync = true;
            m_DstProcess = "";
            m_DstProcInstID = 0;
            m_DstFolio = "";
            // Each new IPC gets a fresh Guid; Load overwrites it with the archived one.
            m_DstGuid = System.Guid.NewGuid();

            m_InFields = new IPCFields();
            m_OutFields = new IPCFields();

            m_Retries = 0;

            m_TerminateOption = IPCTerminateOption.Disconnect;
        }

        #region IDisposable Members (CA1063 Pattern)

        // Dispose() calls Dispose(true)
        public void Dispose()
        {
            Dispose(true);
            // tell the GC that the Finalize process no longer needs
            // to be run for this object.
            GC.SuppressFinalize(this);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool e)
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            bool disposing)
        {
            if (disposing)
            {
                // free other managed objects that implement
                // IDisposable only

                // Dispose managed resources (see http://msdn.microsoft.com/en-us/library/vstudio/ms182328.aspx)
                {
                    // Disposing either list also disposes every IPCField it holds.
                    IPCFields disposeTemp = m_InFields;
                    if (disposeTemp != null)
                    {
                        disposeTemp.Dispose();
                    }
                }

                {
                    IPCFields disposeTemp = m_OutFields;
                    if (disposeTemp != null)
                    {
                        disposeTemp.Dispose();
                    }
                }
            }
            // set the object references to null
            m_InFields = null;
            m_OutFields = null;
        }
        #endregion

        /// <summary>
        /// Only Load sets this to true; the constructor sets it to false.
        /// </summary>
        public bool m_Serialized;

        public int m_ID;
        public string m_Name;
        public IPCStatus m_Status;

        public string m_SrcServer;
        public int m_SrcPort;
        public int m_SrcProcInstID;
        public int m_SrcEventInstID;

        public string m_DstConStr;
        public string m_DstUser;
        public string m_DstServer;
        public int m_DstPort;
        public bool m_DstSync;
        public string m_DstProcess;
        public int m_DstProcInstID;
        public string m_DstFolio;
        public Guid m_DstGuid;

        public IPCFields m_InFields;
        public IPCFields m_OutFields;

        public int m_Retries;

        private IPCTerminateOption m_TerminateOption;

        /// <summary>
        /// Nine base values are written in a fixed order, then the five newer destination values
        /// when ar.Version is 19 or higher, then the two lists. m_Name, m_Status, m_Retries,
        /// m_Serialized and TerminateOption are never written.
        /// </summary>
        public void Save(ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddString(m_SrcServer);
            ar.AddInt32(m_SrcPort);
            ar.AddInt32(m_SrcProcInstID);
            ar.AddInt32(m_SrcEventInstID);
            ar.AddGuid(m_DstGuid);
            ar.AddString(m_DstProcess);
            ar.AddBool(m_DstSync);
            ar.AddString(m_DstFolio);

            // With Version 18, for example, the archive holds the nine base values followed
            // directly by the outgoing and incoming lists.
            if (ar.Version >= 19)
            {
                ar.AddInt32(m_DstProcInstID);
                ar.AddString(m_DstConStr);
                ar.AddString(m_DstServer);
                ar.AddInt32(m_DstPort);
                ar.AddString(m_DstUser);
            }

            // The outgoing list is written before the incoming list, and Load reads them in the
            // same order. Swapping either side would fill the wrong list.
            m_OutFields.Save(ar);
            m_InFields.Save(ar);
        }

        /// <summary>
        /// Must read exactly what Save wrote for the same Version. Below 19, the five newer
        /// destination fields keep their current values. For a new object these are 0, an empty
        /// string, "Local", the default port and null.
        /// </summary>
        public void Load(ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_SrcServer = ar.GetString();
            m_SrcPort = ar.GetInt32();
            m_SrcProcInstID = ar.GetInt32();
            m_SrcEventInstID = ar.GetInt32();
            m_DstGuid = ar.GetGuid();
            m_DstProcess = ar.GetString();
            m_DstSync = ar.GetBool();
            m_DstFolio = ar.GetString();

            if (ar.Version >= 19)
            {
                m_DstProcInstID = ar.GetInt32();
                m_DstConStr = ar.GetString();
                m_DstServer = ar.GetString();
                m_DstPort = ar.GetInt32();
                m_DstUser = ar.GetString();
            }

            // Both lists are appended to rather than cleared, so calling Load twice on one object
            // doubles their fields.
            m_OutFields.Load(ar);
            m_InFields.Load(ar);

            m_Serialized = true;
        }

        public IPCTerminateOption TerminateOption
        {
            get
            {
                return m_TerminateOption;
            }
            set
            {
                m_TerminateOption = value;
            }
        }
    }

    /// <summary>
    /// A plain holder for four values copied unchanged from the constructor arguments.
    /// </summary>
    internal class K2IPCItem
    {
        public int m_ItemID;
        public SourceCode.KO.IPCType m_Type;
        public DateTime m_Date;
        public int m_Retries;

        public K2IPCItem(int itemid, SourceCode.KO.IPCType type, DateTime date, int retries)
        {
            m_ItemID = itemid;
            m_Type = type;
            m_Date = date;
            m_Retries = retries;
        }
    }

    /// <summary>
    /// Only m_InFields is archived. The status, identifiers, flags and retry count exist only in
    /// memory, and unlike IPC.Load, Load here leaves m_Serialized false.
    /// </summary>
    internal class IPCReturn : IDisposable
    {
        public SourceCode.KO.IPCReturnStatus m_Status;
        public bool m_Serialized = false;
        public bool m_Modified = false;
        public int m_DstProcInstID = 0;
        public Guid m_DstGuid = Guid.Empty;
        public string m_DstFolio = string.Empty;
        public string m_DstUser = string.Empty;
        public int m_SrcProcInstID = 0;
        public int m_SrcEventInstID = 0;
        public string m_SrcServer = string.Empty;
        public int m_SrcPort = 0;
        public IPCFields m_InFields = new IPCFields();
        public int m_Retries = 0;

        public IPCReturn()
        {
        }

        #region IDisposable Members (CA1063 Pattern)

        // Dispose() calls Dispose(true)
        public void Dispose()
        {
            Dispose(true);
            // tell the GC that the Finalize process no longer needs
            // to be run for this object.
            GC.SuppressFinalize(this);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool e)
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            bool disposing)
        {
            if (disposing)
            {
                // free other managed objects that implement
                // IDisposable only

                // Dispose managed resources (see http://msdn.microsoft.com/en-us/library/vstudio/ms182328.aspx)
                {
                    IPCFields disposeTemp = m_InFields;
                    if (disposeTemp != null)
                    {
                        disposeTemp.Dispose();
                    }
                }
            }
            // set the object references to null
            m_InFields = null;
        }
        #endregion

        public void Save(ArchiveX ar)
        {
            m_InFields.Save(ar);
        }

        /// <summary>
        /// Appends to m_InFields, which Dispose sets to null, so an instance cannot be loaded after
        /// it is disposed.
        /// </summary>
        public void Load(ArchiveX ar)
        {
            m_InFields.Load(ar);
        }
    }
}
