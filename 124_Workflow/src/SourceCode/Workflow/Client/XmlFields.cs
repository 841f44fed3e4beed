/*
 * XmlField holds one named XML value with its metadata, schema and XSL, any of which may arrive
 * later on demand. XmlFields is a case-insensitive, name-keyed collection of these fields for one
 * process instance. Each field tracks whether its content is loaded and whether it was changed.
 * The content getters fetch from the server through the process instance's connection the first
 * time they are read while unloaded. The collection's Load methods build fields and insert them by
 * name, and its Save methods write a count followed by each field's record, with SaveClient
 * limited to modified fields. Every Save layout must match its Load counterpart field for field,
 * including the version tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SourceCode.Workflow.Client
{
    /// <summary>
    /// An XmlField
    /// </summary>
    public class XmlField
    {
        #region Class Member Declarations
        internal int m_ID;
        /// <summary>
        /// Set by XmlFields.LoadServer and sent in the on-demand request built by LoadValue.
        /// </summary>
        internal int m_ActID;
        internal string m_Name;
        internal string m_Value;
        internal string m_MetaData;
        internal string m_Schema;
        internal string m_Xsl;
        internal string m_Category;
        internal bool m_Hidden;
        /// <summary>
        /// Set only by the Value setter. XmlFields.SaveClient sends a field only when this is true.
        /// </summary>
        internal bool m_Modified;
        /// <summary>
        /// True when the content was not sent with the field and has to be fetched on demand.
        /// </summary>
        internal bool m_OnDemand;
        /// <summary>
        /// Becomes true once content is present: from a load that carried it, from the setter, or
        /// after LoadValue. While it is false, the content getters call LoadValue.
        /// </summary>
        internal bool m_Loaded;
        internal ProcessInstance m_ProcInst;
        #endregion

        /// <summary>
        /// Get Name of XmlField
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Get or Set the Value
        /// </summary>
        public string Value
        {
            get
            {
                // The first read of an unloaded field makes a server round trip through LoadValue,
                // and later reads use the cached value.
                if (m_Loaded == false)
                {
                    LoadValue();
                    m_Loaded = true;
                }
                return m_Value;
            }
            set
            {
                // Marking the field loaded keeps later reads of Value, MetaData, Schema and Xsl
                // from fetching and overwriting anything. Marking it modified puts the field into
                // the client save.
                m_Modified = true;
                m_Loaded = true;
                m_Value = value;
            }
        }

        /// <summary>
        /// Get the MetaData
        /// </summary>
        public string MetaData
        {
            get
            {
                if (m_Loaded == false)
                {
                    LoadValue();
                    m_Loaded = true;
                }
                return m_MetaData;
            }
        }

        /// <summary>
        /// Get the Schema
        /// </summary>
        public string Schema
        {
            get
            {
                if (m_Loaded == false)
                {
                    LoadValue();
                    m_Loaded = true;
                }
                return m_Schema;
            }
        }

        /// <summary>
        /// Gets the xsl of the Xml Field
        /// </summary>
        public string Xsl
        {
            get
            {
                if (!m_Loaded)
                {
                    LoadValue();
                    m_Loaded = true;
                }
                return m_Xsl;
            }
        }

        /// <summary>
        /// Gets the (Templatized) Category of an XmlField
        /// </summary>
        public string Category
        {
            // Category and Hidden never trigger a load. They are filled only by the client and
            // server layouts at archive version 10 or above.
            get { return m_Category; }
        }

        /// <summary>
        /// Gets whether this Xml Field is hidden from view or not
        /// </summary>
        public bool Hidden
        {
            // Marshalled as a one-byte boolean.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_Hidden; }
        }

        /// <summary>
        /// m_Loaded starts false, so a field built here and not filled by a Load method fetches its
        /// content on first access.
        /// </summary>
        internal XmlField(ProcessInstance pi)
        {
            m_ID = 0;
            m_ActID = 0;
            m_Modified = false;
            m_ProcInst = pi;
            m_OnDemand = false;
        }


        internal void SaveOld(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddString(m_Name);
            // From version 2, an on-demand flag precedes the value, and the value is written
            // unless the field is on demand and still unloaded. An unloaded on-demand field writes
            // flag true and no value. A loaded one writes false and its value, so the reader
            // treats it as an ordinary field.
            if (ar.Version >= 2)
            {
                bool save = !m_OnDemand || m_Loaded;
                ar.AddBool(!save);
                if (save)
                {
                    ar.AddString(m_Value);
                }
            }
            else
            {
                // Before version 2, the value is always written, with no flag.
                ar.AddString(m_Value);
            }
            ar.AddString(m_MetaData);
            ar.AddString(m_Schema);
            if (ar.Version >= 2)
            {
                ar.AddString(m_Xsl);
            }
            // This trailing boolean is always true, and LoadOld reads and discards it.
            ar.AddBool(true);
        }

        internal void LoadOld(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_Name = ar.GetString();
            // LoadOld tests version 2 or above for the on-demand flag and XSL, as SaveOld writes
            // them only at 2 or above.
            if (ar.Version >= 2)
                m_OnDemand = ar.GetBool();

            // When the flag is false, or the archive is below version 2 and the constructor's
            // false remains, the value follows and the field counts as loaded. Otherwise the field
            // stays unloaded until LoadValue runs.
            if (m_OnDemand == false)
            {
                m_Value = ar.GetString();
                m_Loaded = true;
            }
            m_MetaData = ar.GetString();
            m_Schema = ar.GetString();
            if (ar.Version >= 2)
            {
                m_Xsl = ar.GetString();
            }
            // Consumes the trailing boolean SaveOld writes, so the next record starts at the right
            // position.
            ar.GetBool();
        }

        /// <summary>
        /// Writes the value without checking m_Loaded. XmlFields.SaveClient calls this only for
        /// modified fields, whose value came through the setter.
        /// </summary>
        internal void SaveClient(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddString(m_Name);
            // At version 10 or above, Category and Hidden sit between the name and the value, and
            // LoadClient uses the same test.
            if (ar.Version >= 10)
            {
                ar.AddString(m_Category);
                ar.AddBool(m_Hidden);
            }
            ar.AddString(m_Value);
        }

        internal void LoadClient(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_Name = ar.GetString();
            if (ar.Version >= 10)
            {
                m_Category = ar.GetString();
                m_Hidden = ar.GetBool();
            }
            m_Value = ar.GetString();
            // The client layout always carries the value, so the field counts as loaded without a
            // fetch.
            m_Loaded = true;
        }

        internal void SaveServer(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddString(m_Name);
            if (ar.Version >= 10)
            {
                ar.AddString(m_Category);
                ar.AddBool(m_Hidden);
            }
            // An on-demand field sends no value, metadata, schema or XSL, even when already
            // loaded. LoadServer then leaves m_Loaded false, so the receiving side fetches them
            // through LoadValue.
            ar.AddBool(m_OnDemand);
            if (m_OnDemand == false)
            {
                ar.AddString(m_Value);
                ar.AddString(m_MetaData);
                ar.AddString(m_Schema);
                ar.AddString(m_Xsl);
            }
        }

        internal void LoadServer(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_Name = ar.GetString();
            if (ar.Version >= 10)
            {
                m_Category = ar.GetString();
                m_Hidden = ar.GetBool();
            }
            bool ondemand = ar.GetBool();
            m_OnDemand = ondemand;
            if (ondemand == false)
            {
                m_Value = ar.GetString();
                m_MetaData = ar.GetString();
                m_Schema = ar.GetString();
                m_Xsl = ar.GetString();
                m_Loaded = true;
            }
        }

        /// <summary>
        /// The database layout depends on the version. From version 1 an on-demand flag follows the
        /// name, and up to version 4 the metadata, schema, XSL (from version 1) and a trailing
        /// boolean follow the value. A version 0 record is ID, name, value, metadata, schema,
        /// boolean, while a version 5 record that is not on demand ends after the value.
        /// </summary>
        internal void LoadDB(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_Name = ar.GetString();
            if (ar.Version >= 1)
                m_OnDemand = ar.GetBool();

            if (m_OnDemand == false)
            {
                m_Value = ar.GetString();
                m_Loaded = true;
            }
            if (ar.Version <= 4)
            {
                m_MetaData = ar.GetString();
                m_Schema = ar.GetString();
                if (ar.Version >= 1)
                {
                    m_Xsl = ar.GetString();
                }
                ar.GetBool();
            }
        }

        /// <summary>
        /// Runs the same lazy check as the getters, for internal callers that need the content
        /// present.
        /// </summary>
        internal void CheckLoaded()
        {
            if (m_Loaded == false)
            {
                LoadValue();
                m_Loaded = true;
            }
        }

        internal void LoadValue()
        {
            // Builds a request at the connection's version that names the operation and identifies
            // the field by its ID, process instance ID, process ID, activity ID and name. The
            // reply is read as value, metadata, schema and XSL, in that order.
            using (Runtime.ArchiveX ar = new Runtime.ArchiveX())
            {
                ar.AddVersion(m_ProcInst.m_Connection.Version);
                ar.AddString("LoadXmlFieldOnDemand");
                ar.AddInt32(m_ID);
                ar.AddInt32(m_ProcInst.m_ID);
                ar.AddInt32(m_ProcInst.m_ProcID);
                ar.AddInt32(m_ActID);
                ar.AddString(m_Name);
                ar.Update();
                // The request and reply archives are both disposed by their using blocks once the
                // four strings are read.
                using (Runtime.ArchiveX ret = m_ProcInst.m_Connection.CallFunction(ar))
                {
                    m_Value = ret.GetString();
                    m_MetaData = ret.GetString();
                    m_Schema = ret.GetString();
                    m_Xsl = ret.GetString();
                }
            }
        }
    }

    /// <summary>
    /// Collection of XmlField
    /// </summary>
    public class XmlFields : IEnumerable
    {
        #region Class Member Declarations
        internal ProcessInstance m_ProcInst;
        /// <summary>
        /// Activity ID that LoadServer copies onto each field, and from there into on-demand
        /// requests.
        /// </summary>
        internal int m_ActID;
        /// <summary>
        /// Null until the first item arrives, and every member treats null as empty.
        /// </summary>
        private Dictionary<string, XmlField> m_Items;
        #endregion

        /// <summary>
        /// An empty enumerator stands in for a null dictionary.
        /// </summary>
        public virtual IEnumerator GetEnumerator()
        {
            if (m_Items != null)
                return new FieldEnumerator(m_Items.GetEnumerator());

            return new EmptyEnumerator();
        }

        /// <summary>
        /// Return a XmlField by name
        /// </summary>
        public XmlField this[string Index]
        {
            get
            {
                XmlField tmp = null;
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

                // A missing name, or an empty collection, throws a general Exception. GetItem
                // returns null instead.
                if (tmp == null)
                    throw new Exception("XmlField " + Index + " not found");
                return tmp;
            }
        }

        /// <summary>
        /// Return a XmlField by index
        /// </summary>
        public XmlField this[int Index]
        {
            get
            {
                // Walks Index steps in dictionary enumeration order: Index 0 needs one MoveNext
                // and Index 2 needs three. A negative or too-large Index throws
                // IndexOutOfRangeException.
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
                            return (XmlField)e.Current;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    finally
                    {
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
        /// Number of XmlField items
        /// </summary>
        public int Count
        {
            get { return m_Items == null ? 0 : m_Items.Count; }
        }

        internal XmlFields(ProcessInstance pi)
        {
            m_ProcInst = pi;
            m_ActID = 0;
            m_Items = null;
        }

        internal void Add(XmlField data)
        {
            if (m_Items == null)
                m_Items = new Dictionary<string, XmlField>(StringComparer.CurrentCultureIgnoreCase);

            m_Items[data.m_Name] = data;
        }

        internal void Clear()
        {
            if (m_Items != null)
            {
                m_Items.Clear();
                // Nulling the dictionary returns Count to 0 and makes enumeration empty.
                m_Items = null;
            }
        }

        internal XmlField GetItem(string Index)
        {
            if (m_Items != null)
            {
                XmlField tmp;
                if (m_Items.TryGetValue(Index, out tmp))
                {
                    return tmp;
                }
                
            }
            return null;
        }

        internal void SaveClient(Runtime.ArchiveX ar)
        {
            // The placeholder 0 is overwritten at pos with the number of modified fields once it
            // is known. With none modified it stays 0, which LoadClient reads as no items.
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
                        XmlField data = (XmlField)e.Current;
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
            // The old and server layouts write the full count and every field, modified or not.
            ar.AddInt32(m_Items == null ? 0 : m_Items.Count);
            if (m_Items != null && m_Items.Count > 0)
            {
                foreach (XmlField data in m_Items.Values)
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
                foreach (XmlField data in m_Items.Values)
                {
                    data.SaveServer(ar);
                }
            }

        }

        /// <summary>
        /// Each Load method adds to the existing items without clearing first, replacing only
        /// entries with equal names.
        /// </summary>
        internal void LoadClient(Runtime.ArchiveX ar)
        {
            int num = ar.GetInt32();
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    XmlField data = new XmlField(m_ProcInst);
                    data.LoadClient(ar);
                    if (m_Items == null)
                        m_Items = new Dictionary<string, XmlField>(StringComparer.CurrentCultureIgnoreCase);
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
                    XmlField data = new XmlField(m_ProcInst);
                    data.LoadOld(ar);
                    if (m_Items == null)
                        m_Items = new Dictionary<string, XmlField>(StringComparer.CurrentCultureIgnoreCase);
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
                    XmlField data = new XmlField(m_ProcInst);
                    data.LoadServer(ar);
                    // Set after the field's own LoadServer has run, so each field carries the
                    // collection's activity ID into its on-demand request.
                    data.m_ActID = m_ActID;
                    if (m_Items == null)
                        m_Items = new Dictionary<string, XmlField>(StringComparer.CurrentCultureIgnoreCase);
                    m_Items[data.m_Name] = data;
                }
            }
        }

        internal void LoadDB(byte[] bytes)
        {
            // Null or empty bytes leave the collection unchanged. Otherwise records are read from
            // a private archive that is disposed after the loop, and each record is inserted
            // through Add.
            if (bytes != null && bytes.Length > 0)
            {
                using (Runtime.ArchiveX ar = new Runtime.ArchiveX(bytes))
                {
                    int num = ar.GetInt32();
                    if (num > 0)
                    {
                        for (int i = 0; i < num; i++)
                        {
                            XmlField data = new XmlField(m_ProcInst);
                            data.LoadDB(ar);
                            Add(data);
                        }
                    }
                }
            }
        }

    }
}
