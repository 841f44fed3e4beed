/*
 * Holds one event instance and copies it to and from an ArchiveX in old, client and server
 * layouts, each Save paired with a Load that reads the same values in the same order. The old and
 * server layouts have the same field order, and the client layout carries only the ID and the two
 * settable values.
 */
using System;
using System.Text;

namespace SourceCode.Workflow.Client
{
    /// <summary>
    /// EventInstance
    /// </summary>
    public class EventInstance
    {
        #region Class Member Declarations
        internal int m_ID;
        internal string m_Name;
        internal string m_Description;
        internal string m_MetaData;
        internal int m_Priority;
        internal int m_ExpectedDuration;
        internal DateTime m_StartDate;
        #endregion

        /// <summary>
        /// Instances ID
        /// </summary>
        public int ID
        {
            get { return m_ID; }
        }

        /// <summary>
        /// Gets the name of the Event Instance
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets the description of the Event Instance
        /// </summary>
        public string Description
        {
            get { return m_Description; }
        }

        /// <summary>
        /// Gets the MetaData of the Event Instance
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
        /// All fields stay at their defaults (zero numbers, null strings and DateTime.MinValue for
        /// StartDate) until a Load method fills them.
        /// </summary>
        internal EventInstance()
        {
        }


        /// <summary>
        /// Writes ID, name, description, metadata, priority, duration and start date. LoadOld reads
        /// them in exactly this order.
        /// </summary>
        internal void SaveOld(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddString(m_Name);
            ar.AddString(m_Description);
            ar.AddString(m_MetaData);
            ar.AddInt32(m_Priority);
            ar.AddInt32(m_ExpectedDuration);
            ar.AddDateTime(m_StartDate);
        }

        internal void LoadOld(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_Name = ar.GetString();
            m_Description = ar.GetString();
            m_MetaData = ar.GetString();
            m_Priority = ar.GetInt32();
            m_ExpectedDuration = ar.GetInt32();
            DateTime dt = ar.GetDateTime();
            m_StartDate = dt;
        }

        /// <summary>
        /// Sends only the ID with Priority and ExpectedDuration, the values a caller can change.
        /// The name, description, metadata and start date are not written.
        /// </summary>
        internal void SaveClient(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddInt32(m_Priority);
            ar.AddInt32(m_ExpectedDuration);
        }

        /// <summary>
        /// Reads the three values in SaveClient's order and leaves the name, description, metadata
        /// and start date as they were.
        /// </summary>
        internal void LoadClient(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_Priority = ar.GetInt32();
            m_ExpectedDuration = ar.GetInt32();
        }

        /// <summary>
        /// Same order as SaveOld: ID, three strings, priority, duration, start date.
        /// </summary>
        internal void SaveServer(Runtime.ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddString(m_Name);
            ar.AddString(m_Description);
            ar.AddString(m_MetaData);
            ar.AddInt32(m_Priority);
            ar.AddInt32(m_ExpectedDuration);
            ar.AddDateTime(m_StartDate);
        }

        /// <summary>
        /// Must mirror SaveServer exactly, since no version test or field count guards the layout.
        /// </summary>
        internal void LoadServer(Runtime.ArchiveX ar)
        {
            m_ID = ar.GetInt32();
            m_Name = ar.GetString();
            m_Description = ar.GetString();
            m_MetaData = ar.GetString();
            m_Priority = ar.GetInt32();
            m_ExpectedDuration = ar.GetInt32();
            DateTime dt = ar.GetDateTime();
            m_StartDate = dt;
        }
    }
}
