/*
 * Holds one activity instance destination of a process instance and copies it to and from an
 * ArchiveX in three layouts: old, client and server. Each Save method has a Load counterpart that
 * must read the same values in the same order, and parts of the server layout depend on the
 * archive version. The DataFields and XmlFields collections are created lazily, on first property
 * access or by a Load method. Both collections share the owning ProcessInstance that the
 * constructor stores.
 */
using System;
using System.Text;

namespace SourceCode.Workflow.Client
{
    /// <summary>
    /// ActivityInstanceDestination
    /// </summary>
    public class ActivityInstanceDestination
    {
        #region Class Member Declarations
        /// <summary>
        /// Set by the constructor, passed to every field collection created here, and read by
        /// ProcInstID.
        /// </summary>
        internal ProcessInstance m_ProcInst;
        internal int m_ID;
        internal int m_ActID;
        internal int m_ActInstID;
        internal string m_Name;
        internal string m_DisplayName;
        internal string m_Description;
        internal string m_MetaData;
        internal int m_Priority;
        internal int m_ExpectedDuration;
        internal DateTime m_StartDate;

        /// <summary>
        /// These stay null until first access or a Load call. For a null collection, the Save
        /// methods write a bare zero count, which the matching Load reads as an empty collection.
        /// </summary>
        DataFields m_DataFields;
        XmlFields m_XmlFields;
        #endregion

        /// <summary>
        /// Instances ID
        /// </summary>
        public int ID
        {
            get { return m_ID; }
        }

        /// <summary>
        /// Activity ID
        /// </summary>
        public int ActID
        {
            get { return m_ActID; }
        }

        /// <summary>
        /// Activity Instance ID
        /// </summary>
        public int ActInstID
        {
            get { return m_ActInstID; }
        }

        /// <summary>
        /// Process Instance ID
        /// </summary>
        public int ProcInstID
        {
            get { return m_ProcInst.m_ID; }
        }

        /// <summary>
        /// Gets the name of the Activity Instance Destination
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets the display name of the Activity Instance Destination
        /// </summary>
        public string DisplayName
        {
            get { return m_DisplayName; }
        }

        /// <summary>
        /// Gets the description of the Activity Instance Destination
        /// </summary>
        public string Description
        {
            get { return m_Description; }
        }

        /// <summary>
        /// Gets the MetaData of the Activity Instance Destination
        /// </summary>
        public string MetaData
        {
            get { return m_MetaData; }
        }

        /// <summary>
        /// Set/Get the instances Priority
        /// </summary>
        public int Priority
        {
            // Priority and ExpectedDuration are the only values a caller can change. They are also
            // the only values SaveClient sends besides the ID and the modified fields.
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        /// <summary>
        /// Get the instances Duration
        /// </summary>
        public int ExpectedDuration
        {
            get { return m_ExpectedDuration; }
            set { m_ExpectedDuration = value; }
        }

        /// <summary>
        /// Instance StartDate
        /// </summary>
        public DateTime StartDate
        {
            get { return m_StartDate; }
        }

        /// <summary>
        /// Data Fields used by the instance
        /// </summary>
        public DataFields DataFields
        {
            get
            {
                // The collection is created on first access with the owning process instance, so
                // this property never returns null.
                if (m_DataFields == null)
                    m_DataFields = new DataFields(m_ProcInst);

                return m_DataFields;
            }
        }

        /// <summary>
        /// Xml Fields used by the instance
        /// </summary>
        public XmlFields XmlFields
        {
            get
            {
                if (m_XmlFields == null)
                    m_XmlFields = new XmlFields(m_ProcInst);

                return m_XmlFields;
            }
        }

        /// <summary>
        /// IDs start at zero, strings empty and StartDate at DateTime.MinValue. The collections are
        /// left null for lazy creation.
        /// </summary>
        internal ActivityInstanceDestination(ProcessInstance pi)
        {
            m_ProcInst = pi;
            m_ID = 0;
            m_ActID = 0;
            m_ActInstID = 0;
            m_Name = string.Empty;
            m_DisplayName = string.Empty;
            m_Description = string.Empty;
            m_MetaData = string.Empty;
            m_Priority = 0;
            m_ExpectedDuration = 0;
            m_StartDate = DateTime.MinValue;
            m_DataFields = null;
            m_XmlFields = null;
        }

        /// <summary>
        /// The old layout has no ActInstID or DisplayName. Each collection's count and items, or a
        /// bare zero, follow the start date.
        /// </summary>
        internal void SaveOld(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddInt32(m_ActID);
            ar.AddString(m_Name);
            ar.AddString(m_Description);
            ar.AddString(m_MetaData);
            ar.AddInt32(m_Priority);
            ar.AddInt32(m_ExpectedDuration);
            ar.AddDateTime(m_StartDate);
            if (m_DataFields != null)
                m_DataFields.SaveOld(ar);
            else
                ar.AddInt32(0);

            if (m_XmlFields != null)
                m_XmlFields.SaveOld(ar);
            else
                ar.AddInt32(0);
        }

        /// <summary>
        /// SaveOld writes m_ActID after the ID, and this reader reads it back in the same order.
        /// </summary>
        internal void LoadOld(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_ActID = ar.GetInt32();
            m_Name = ar.GetString();
            m_Description = ar.GetString();
            m_MetaData = ar.GetString();
            m_Priority = ar.GetInt32();
            m_ExpectedDuration = ar.GetInt32();
            DateTime dt = ar.GetDateTime();
            m_StartDate = dt;

            // Load methods reuse an existing collection, and the collections' Load methods insert
            // items without clearing first, so earlier entries with other names stay.
            if (m_DataFields == null)
                m_DataFields = new DataFields(m_ProcInst);
            m_DataFields.LoadOld(ar);

            if (m_XmlFields == null)
                m_XmlFields = new XmlFields(m_ProcInst);
            m_XmlFields.LoadOld(ar);
        }

        /// <summary>
        /// The client layout carries only the ID, the two settable values and each collection's
        /// modified fields. Names, descriptions, dates and ActID are not sent.
        /// </summary>
        internal void SaveClient(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddInt32(m_Priority);
            ar.AddInt32(m_ExpectedDuration);
            if (m_DataFields != null)
                m_DataFields.SaveClient(ar);
            else
                ar.AddInt32(0);

            if (m_XmlFields != null)
                m_XmlFields.SaveClient(ar);
            else
                ar.AddInt32(0);
        }

        /// <summary>
        /// Reads back exactly SaveClient's sequence: ID, priority, duration, then the data and XML
        /// field counts and items.
        /// </summary>
        internal void LoadClient(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_Priority = ar.GetInt32();
            m_ExpectedDuration = ar.GetInt32();

            if (m_DataFields == null)
                m_DataFields = new DataFields(m_ProcInst);
            m_DataFields.LoadClient(ar);

            if (m_XmlFields == null)
                m_XmlFields = new XmlFields(m_ProcInst);
            m_XmlFields.LoadClient(ar);
        }

        internal void SaveServer(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddInt32(m_ActID);
            // ActInstID is present only at archive version 10 or above, and LoadServer tests the
            // same threshold. At version 9 the record goes straight from ActID to the name.
            if (ar.Version >= 10)
                ar.AddInt32(m_ActInstID);
            ar.AddString(m_Name);
            ar.AddString(m_Description);
            ar.AddString(m_MetaData);
            ar.AddInt32(m_Priority);
            ar.AddInt32(m_ExpectedDuration);
            ar.AddDateTime(m_StartDate);
            if (m_DataFields != null)
                m_DataFields.SaveServer(ar);
            else
                ar.AddInt32(0);

            if (m_XmlFields != null)
                m_XmlFields.SaveServer(ar);
            else
                ar.AddInt32(0);

            // DisplayName is appended after both collections, at version 30 or above, so a reader
            // at a lower version stops before it.
            if (ar.Version >= 30)
                ar.AddString(m_DisplayName);
        }

        internal void LoadServer(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_ActID = ar.GetInt32();
            if (ar.Version >= 10)
                m_ActInstID = ar.GetInt32();
            m_Name = ar.GetString();
            m_Description = ar.GetString();
            m_MetaData = ar.GetString();
            m_Priority = ar.GetInt32();
            m_ExpectedDuration = ar.GetInt32();
            DateTime dt = ar.GetDateTime();
            m_StartDate = dt;

            if (m_DataFields == null)
                m_DataFields = new DataFields(m_ProcInst);
            // The activity ID must be set on each collection before its LoadServer runs, because
            // that method copies the collection's m_ActID onto every field it creates. XmlField
            // later sends that ID when it fetches an on-demand value.
            m_DataFields.m_ActID = m_ActID;
            m_DataFields.LoadServer(ar);

            if (m_XmlFields == null)
                m_XmlFields = new XmlFields(m_ProcInst);
            m_XmlFields.m_ActID = m_ActID;
            m_XmlFields.LoadServer(ar);

            // The version 30 test mirrors SaveServer, so DisplayName is read only when it was
            // written.
            if (ar.Version >= 30)
                m_DisplayName = ar.GetString();
        }
    }
}
