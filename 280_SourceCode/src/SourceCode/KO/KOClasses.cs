/*
 * Defines a remotable, read-only object model for a process definition. An activity holds ordered
 * events, start and finish lines, data and XML field definitions, destination field definitions,
 * outcomes and escalations. Every class derives from MarshalByRefObject, and its remoting lease
 * depends on K2Server.m_MakeUseOfLeases. Disposing an object disposes the children it holds,
 * clears its back-references and disconnects it from remoting. Public members only read, enumerate
 * or dispose; contents are set through internal fields, constructors and Add methods.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;

namespace SourceCode.KO
{
    /// <summary>
    /// Holds one activity's definition and the collections its constructor creates. Events are
    /// walked in insertion order through GetNextEvent, IsFirstEvent and IsLastEvent.
    /// </summary>
    public class Activity : MarshalByRefObject, IDisposable
    {
        internal String m_Name;
        internal String m_DisplayName;
        internal String m_Description;
        internal String m_MetaData;
        internal Int32 m_Slots;
        internal Int32 m_Priority;
        internal Int32 m_ExpectedDuration;
        internal ActivityType m_Type;
        internal Events m_Events;
        internal Lines m_StartLines;
        internal Lines m_FinishLines;
        internal Int32 m_ID;
        internal Int32 m_WorkID;
        internal Boolean m_UseTran;
        internal Guid m_PrecRule;
        internal Guid m_StartRule;
        internal Guid m_DestRule;
        internal Guid m_SucRule;
        internal Guid m_Excep;
        internal Guid m_FinishRule;
        internal DataFieldDefinitions m_DataFieldDefs;
        internal XmlFieldDefinitions m_XmlFieldDefs;
        internal DataFieldDefinitions m_DestDataFieldDefs;
        internal XmlFieldDefinitions m_DestXmlFieldDefs;
        /// <summary>
        /// Back-reference to the process passed to the constructor; OnDispose clears it but does
        /// not dispose the process.
        /// </summary>
        internal Process m_Process;
        internal Outcomes m_Outcomes;
        /// <summary>
        /// The only reference field the constructor leaves null; OnDispose does not touch it.
        /// </summary>
        internal WorkHours m_WorkHours;
        /// <summary>
        /// Reached only through the two FindEsc overloads; there is no public accessor.
        /// </summary>
        internal K2BaseCollection<ActivityEscalation> m_Escalations;

        /// <summary>
        /// Unlike the getters on Event and EscalationBase, these return the stored strings
        /// unchanged. The constructor starts them as String.Empty, so they are null only if null is
        /// assigned to the field later.
        /// </summary>
        public String Name
        {
            get
            {
                return m_Name;
            }
        }

        public String DisplayName
        {
            get
            {
                return m_DisplayName;
            }
        }

        public String Description
        {
            get
            {
                return m_Description;
            }
        }

        public String MetaData
        {
            get
            {
                return m_MetaData;
            }
        }

        public Int32 Slots
        {
            get
            {
                return m_Slots;
            }
        }

        public Int32 Priority
        {
            get
            {
                return m_Priority;
            }
        }
        
        public Int32 ExpectedDuration
        {
            get
            {
                return m_ExpectedDuration;
            }
        }

        /// <summary>
        /// The collection getters return null after Dispose, because OnDispose sets each of these
        /// fields to null.
        /// </summary>
        public Events Events
        {
            get
            {
                return m_Events;
            }
        }

        public Lines StartLines
        {
            get
            {
                return m_StartLines;
            }
        }

        public Lines FinishLines
        {
            get
            {
                return m_FinishLines;
            }
        }

        public Process Process
        {
            get
            {
                return m_Process;
            }
        }

        public Outcomes Outcomes
        {
            get
            {
                return m_Outcomes;
            }
        }

        /// <summary>
        /// When m_MakeUseOfLeases is false, returning null gives the remoted object no lease, so
        /// remoting keeps it alive until RemotingServices.Disconnect runs in OnDispose. When it is
        /// true, the default lease applies.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases == true)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        /// <summary>
        /// Starts every collection empty, every ID and number at zero and every rule Guid at
        /// Guid.Empty, so getters and lookups work before any data is added.
        /// </summary>
        internal Activity(Process Proc)
        {
            m_Name = String.Empty;
            m_DisplayName = String.Empty;
            m_Description = String.Empty;
            m_MetaData = String.Empty;
            m_Slots = 0;
            m_Priority = 0;
            m_ExpectedDuration = 0;
            m_Type = ActivityType.Normal;
            m_Events = new Events();
            m_StartLines = new Lines();
            m_FinishLines = new Lines();
            m_ID = 0;
            m_WorkID = 0;
            m_UseTran = false;
            m_PrecRule = Guid.Empty;
            m_StartRule = Guid.Empty;
            m_DestRule = Guid.Empty;
            m_SucRule = Guid.Empty;
            m_Excep = Guid.Empty;
            m_FinishRule = Guid.Empty;
            m_DataFieldDefs = new DataFieldDefinitions();
            m_XmlFieldDefs = new XmlFieldDefinitions();
            m_DestDataFieldDefs = new DataFieldDefinitions();
            m_DestXmlFieldDefs = new XmlFieldDefinitions();
            m_Process = Proc;
            m_Outcomes = new Outcomes();
            m_WorkHours = null;
            m_Escalations = new K2BaseCollection<ActivityEscalation>();
        }

        /// <summary>
        /// Shared by the disposing path: it tears down state and then suppresses finalization of
        /// this object.
        /// </summary>
        void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Tears down in this order: events, start and finish lines, escalations, the four
        /// field-definition collections, then the process reference. Disconnecting from remoting
        /// comes last. Outcomes and work hours are left as they are.
        /// </summary>
        void OnDispose()
        {
            // Events
            if (m_Events != null)
            {
                ((IDisposable)m_Events).Dispose();

                // Setting the field to null makes a repeated Dispose skip this block instead of
                // disposing the collection again.
                m_Events = null;
            }

            // Start lines
            if (m_StartLines != null)
            {
                ((IDisposable)m_StartLines).Dispose();

                m_StartLines = null;
            }

            // Finish lines
            if (m_FinishLines != null)
            {
                ((IDisposable)m_FinishLines).Dispose();

                m_FinishLines = null;
            }

            // Escalations
            if (m_Escalations != null)
            {
                // K2BaseCollection.Dispose only clears its list, so each escalation has to be
                // disposed here first or it would stay connected to remoting.
                for (Int32 I = 0; I < m_Escalations.Count; ++I)
                {
                    IDisposable item = m_Escalations[I];
                    if (item != null)
                        item.Dispose();
                }

                // K2BaseCollection implements IDisposable, so this cast succeeds while the
                // collection exists, and its Dispose drops its list and disconnects it.
                IDisposable disp_obj = m_Escalations as IDisposable;
                if (disp_obj != null)
                    disp_obj.Dispose();

                m_Escalations = null;
            }

            // Data fields
            if (m_DataFieldDefs != null)
            {
                ((IDisposable)m_DataFieldDefs).Dispose();

                m_DataFieldDefs = null;
            }

            // Xml fields
            if (m_XmlFieldDefs != null)
            {
                ((IDisposable)m_XmlFieldDefs).Dispose();

                m_XmlFieldDefs = null;
            }

            // Destination data fields
            if (m_DestDataFieldDefs != null)
            {
                ((IDisposable)m_DestDataFieldDefs).Dispose();

                m_DestDataFieldDefs = null;
            }

            // Destination xml fields
            if (m_DestXmlFieldDefs != null)
            {
                ((IDisposable)m_DestXmlFieldDefs).Dispose();

                m_DestXmlFieldDefs = null;
            }

            // Process
            if (m_Process != null)
            {
                // Only the reference is dropped; the process itself stays intact for its other
                // holders.
                m_Process = null;
            }

            // Runs after the children are released, so remote callers lose this object only once
            // its contents are gone.
            RemotingServices.Disconnect(this);
        }


        /// <summary>
        /// Returns the event that follows curEvent in insertion order. A null curEvent asks for the
        /// first event, which is null when there are none. Example: with events added with IDs 5, 7
        /// and 9, passing event 7 returns event 9, and passing event 9 returns null.
        /// </summary>
        internal Event GetNextEvent(Event curEvent)
        {
            if (curEvent == null)
            {
                if (m_Events.Count == 0) return null;

                return m_Events[0];
            }

            Boolean r = false;

            // The comparison is by reference, so curEvent must be the same instance stored in
            // m_Events. An equal copy is never found, and the method then falls through and
            // returns null.
            foreach (Event ev in m_Events)
            {
                if (r == false)
                {
                    if (ev == curEvent)
                    {
                        r = true;
                    }
                }
                else
                {
                    return ev;
                }
            }

            // Reached when curEvent is the last event or is not in the collection.
            return null;
        }

        /// <summary>
        /// m_Events[0] is a positional lookup. An empty collection makes OrderedDictionary throw
        /// ArgumentOutOfRangeException instead of returning false.
        /// </summary>
        internal Boolean IsFirstEvent(Event ev)
        {
            return (ev == m_Events[0] ? true : false);
        }

        /// <summary>
        /// With no events the index is -1, which throws ArgumentOutOfRangeException. With one
        /// event, the same event is both first and last.
        /// </summary>
        internal Boolean IsLastEvent(Event ev)
        {
            return (ev == m_Events[m_Events.Count - 1] ? true : false);
        }

        /// <summary>
        /// Goes through the string indexer, so an unknown name is reported to the server logger
        /// rather than returned as null. Use TryGetValue on the collection to probe without that.
        /// </summary>
        internal DataFieldDefinition GetDataFieldDef(String name)
        {
            return m_DataFieldDefs[name];
        }

        /// <summary>
        /// Same path as GetDataFieldDef, but through the XML collection's indexer and its own
        /// message number.
        /// </summary>
        internal XmlFieldDefinition GetXmlFieldDef(String name)
        {
            return m_XmlFieldDefs[name];
        }

        /// <summary>
        /// Returns the first escalation whose name matches, ignoring case under the current
        /// culture. A null name matches nothing, because String.Equals returns false for null.
        /// </summary>
        internal ActivityEscalation FindEsc(String name)
        {
            if (m_Escalations.Count == 0)
                return null;

            foreach (ActivityEscalation esc in m_Escalations)
            {
                if (esc.m_Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return esc;
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search that returns the first escalation with the given ID. Duplicate IDs are
        /// possible, since K2BaseCollection.Add does not check for them.
        /// </summary>
        internal ActivityEscalation FindEsc(Int32 id)
        {
            if (m_Escalations.Count == 0)
                return null;

            foreach (ActivityEscalation esc in m_Escalations)
            {
                if (esc.m_ID == id)
                {
                    return esc;
                }
            }

            return null;
        }

        /// <summary>
        /// Both branches run the same OnDispose. The disposing branch also suppresses finalization.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                DisposeAndSuppress();
            }
            else
            {
                OnDispose();
            }
        }

        /// <summary>
        /// Public entry point. It disposes the children, drops references and disconnects from
        /// remoting, and it can be called again because every field is null-checked.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Base for escalations: holds ID, name, description, metadata and two Guid references. Its own
    /// disposal only disconnects from remoting, and subclasses chain into it from their Dispose
    /// overrides.
    /// </summary>
    public class EscalationBase : MarshalByRefObject, IDisposable
    {
        internal Int32 m_ID = 0;
        internal String m_Name = null;
        internal String m_Description = null;
        internal String m_MetaData = null;
        internal Guid m_Rule = Guid.Empty;
        internal Guid m_Action = Guid.Empty;

        /// <summary>
        /// These getters turn a null field into String.Empty, so callers never see null even though
        /// the fields start as null.
        /// </summary>
        public String Name
        {
            get
            {
                return ((m_Name == null) ? String.Empty : m_Name);
            }
        }

        public String Description
        {
            get
            {
                return ((m_Description == null) ? String.Empty : m_Description);
            }
        }

        public String MetaData
        {
            get
            {
                return ((m_MetaData == null) ? String.Empty : m_MetaData);
            }
        }

        /// <summary>
        /// Same lease rule as Activity: no lease when m_MakeUseOfLeases is false.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases == true)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Ends remote access to this escalation; it holds no children to release.
        /// </summary>
        void OnDispose()
        {
            RemotingServices.Disconnect(this);
        }
        
        /// <summary>
        /// The field initializers already set the ID to zero, the strings to null and the Guids to
        /// Guid.Empty.
        /// </summary>
        internal EscalationBase()
        {
        }

        /// <summary>
        /// Virtual so subclasses can release their own state first and then call this to
        /// disconnect.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                DisposeAndSuppress();
            }
            else
            {
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Adds a back-reference to an activity on top of EscalationBase.
    /// </summary>
    public class Escalation : EscalationBase
    {
        internal Activity m_Activity;

        public Escalation()
        {
        }

        void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only clears the activity reference. The remoting disconnect comes from EscalationBase
        /// when base.Dispose runs.
        /// </summary>
        void OnDispose()
        {
            if (m_Activity != null)
            {
                m_Activity = null;
            }
        }

        public Activity Activity
        {
            get
            {
                return m_Activity;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeAndSuppress();
                }
                finally
                {
                    // EscalationBase.Dispose runs OnDispose of EscalationBase, which disconnects
                    // the object from remoting.
                    base.Dispose(disposing);
                }
            }
            else
            {
                try
                {
                    OnDispose();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

    }

    /// <summary>
    /// Type stored in Activity.m_Escalations. Disposing it runs its own empty step, then
    /// Escalation's step that clears m_Activity, then EscalationBase's disconnect.
    /// </summary>
    public class ActivityEscalation : Escalation
    {
        public ActivityEscalation()
        {
        }

        private void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds no state of its own; it exists so the disposal chain has the same shape at each
        /// level.
        /// </summary>
        private void OnDispose()
        {
        }

        /// <summary>
        /// Same try/finally chaining as Escalation: base.Dispose always runs, so m_Activity is
        /// cleared and the object disconnected even if the local step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeAndSuppress();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                try
                {
                    OnDispose();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
    }

    /// <summary>
    /// Data field definitions keyed by field name in insertion order. Lookup by name, lookup by
    /// position and enumeration all read the same dictionary.
    /// </summary>
    public class DataFieldDefinitions : MarshalByRefObject, IEnumerable, IDisposable
    {
        /// <summary>
        /// Keys are the definitions' m_Name values, and values keep the order in which Add was
        /// called.
        /// </summary>
        internal OrderedDictionary m_Items = new OrderedDictionary();

        public virtual IEnumerator GetEnumerator()
        {
            return m_Items.Values.GetEnumerator();
        }

        /// <summary>
        /// A String argument picks OrderedDictionary's key indexer, which returns null for an
        /// absent key. A name that is absent or mapped to null is passed with message 28005 to the
        /// logger's ThrowLogMessage before the cast.
        /// </summary>
        public DataFieldDefinition this[String Index]
        {
            get
            {
                if (m_Items[Index] == null)
                    K2Server.GetLogger().ThrowLogMessage("DataFieldDefinitions.Get", 28005L, new String[] { Index });

                return (DataFieldDefinition)m_Items[Index];
            }
        }
        
        /// <summary>
        /// An Int32 argument picks OrderedDictionary's positional indexer, so Index is an insertion
        /// position. It throws ArgumentOutOfRangeException outside 0 to Count - 1.
        /// </summary>
        public DataFieldDefinition this[Int32 Index]
        {
            get
            {
                return (DataFieldDefinition)m_Items[Index];
            }
        }

        public Int32 Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        /// <summary>
        /// Checks only keys, with the dictionary's default comparer, so the match is
        /// case-sensitive.
        /// </summary>
        public Boolean Contains(String Name)
        {
            return m_Items.Contains(Name);
        }

        public override Object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases == true)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes every definition, clears the dictionary, drops it and disconnects. Count and
        /// the indexers fail after this because m_Items is null.
        /// </summary>
        void OnDispose()
        {
            if (m_Items != null)
            {
                foreach (IDisposable disp_obj in m_Items.Values)
                {
                    if (disp_obj != null)
                        disp_obj.Dispose();
                }

                m_Items.Clear();

                IDisposable self = m_Items as IDisposable;
                if (self != null)
                    self.Dispose();

                m_Items = null;
            }
            RemotingServices.Disconnect(this);
        }

        internal DataFieldDefinitions()
        {
        }

        /// <summary>
        /// OrderedDictionary.Add throws ArgumentException for a name already present. Unlike
        /// Events.Add and Lines.Add, a duplicate is not replaced.
        /// </summary>
        internal void Add(DataFieldDefinition field)
        {
            m_Items.Add(field.m_Name, field);
        }

        /// <summary>
        /// Lets callers probe a name without the logger call that the string indexer makes; a
        /// missing name yields false and null.
        /// </summary>
        internal Boolean TryGetValue(String name, out DataFieldDefinition definition)
        {
            if (m_Items.Contains(name))
            {
                definition = (DataFieldDefinition)m_Items[name];

                return true;
            }
            else
            {
                definition = null;

                return false;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                DisposeAndSuppress();
            }
            else
            {
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Holds one event's definition, a back-reference to its activity, an action dictionary and its
    /// escalations.
    /// </summary>
    public class Event : MarshalByRefObject, IDisposable
    {
        internal Int32 m_ID;
        internal Int32 m_Priority;
        internal Int32 m_ExpectedDuration;
        internal EventType m_Type;
        internal String m_Name;
        internal String m_Description;
        internal String m_MetaData;
        /// <summary>
        /// Set from the constructor argument and cleared on disposal; the activity is not disposed
        /// by the event.
        /// </summary>
        internal Activity m_Activity;
        internal Guid m_Code;
        internal Guid m_Exception;
        internal Guid m_SucRule;

        internal OrderedDictionary m_Actions;

        internal K2BaseCollection<EventEscalation> m_Escalations;

        /// <summary>
        /// The string getters turn null into String.Empty; the constructor leaves the fields null.
        /// </summary>
        public String Name
        {
            get
            {
                return ((m_Name == null) ? String.Empty : m_Name);
            }
        }

        public String Description
        {
            get
            {
                return ((m_Description == null) ? String.Empty : m_Description);
            }
        }

        public String MetaData
        {
            get
            {
                return ((m_MetaData == null) ? String.Empty : m_MetaData);
            }
        }

        public Int32 Priority
        {
            get
            {
                return m_Priority;
            }
        }

        public Int32 ExpectedDuration
        {
            get
            {
                return m_ExpectedDuration;
            }
        }

        public Activity Activity
        {
            get
            {
                return m_Activity;
            }
        }

        public override Object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases == true)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        /// <summary>
        /// Starts the type as EventType.None, the strings as null and the ID at zero, so the event
        /// is keyed under ID 0 if added to Events before its ID is set.
        /// </summary>
        internal Event(Activity act)
        {
            m_ID = 0;
            m_Priority = 0;
            m_ExpectedDuration = 0;
            m_Type = EventType.None;
            m_Name = null;
            m_Description = null;
            m_MetaData = null;
            m_Activity = act;
            m_Code = Guid.Empty;
            m_Exception = Guid.Empty;
            m_SucRule = Guid.Empty;
            m_Actions = new OrderedDictionary();
            m_Escalations = new K2BaseCollection<EventEscalation>();
        }

        void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);

        }
        /// <summary>
        /// The activity and the action dictionary are only dereferenced, and neither is disposed
        /// here. The escalations collection clears its list on disposal, so the escalation objects
        /// in it are disposed first.
        /// </summary>
        void OnDispose()
        {
            if (m_Activity != null)
                m_Activity = null;
            if (m_Actions != null)
                m_Actions = null;
            if (m_Escalations != null)
            {
                for (Int32 I = 0; I < m_Escalations.Count; ++I)
                {
                    IDisposable item = m_Escalations[I];
                    if (item != null)
                        item.Dispose();
                }

                ((IDisposable)m_Escalations).Dispose();
                m_Escalations = null;
            }

            RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// The count is read once before the loop. Null slots are skipped, and the name match
        /// ignores case under the current culture, as in Activity.FindEsc.
        /// </summary>
        internal EventEscalation FindEsc(String name)
        {
            var count = m_Escalations.Count;
            if (count == 0)
                return null;

            for (var idx = 0; idx < count; idx++)
            {
                var esc = m_Escalations[idx];
                if (esc != null && esc.m_Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return esc;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first non-null escalation with the given ID, or null when none matches or
        /// the collection is empty.
        /// </summary>
        internal EventEscalation FindEsc(Int32 id)
        {
            var count = m_Escalations.Count;
            if (count == 0)
                return null;

            for (var idx = 0; idx < count; idx++)
            {
                var esc = m_Escalations[idx];
                if (esc != null && esc.m_ID == id)
                {
                    return esc;
                }
            }

            return null;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                DisposeAndSuppress();
            }
            else
            {
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Ordered events indexed two ways: by numeric ID in m_Items and by name in m_NamedItems.
    /// Enumeration, Count and the integer indexer all use m_Items.
    /// </summary>
    public class Events : MarshalByRefObject, IEnumerable, IDisposable
    {
        /// <summary>
        /// Keys are boxed event IDs. Key lookups must pass the ID as Object, because an Int32
        /// argument selects the positional indexer.
        /// </summary>
        internal OrderedDictionary m_Items = new OrderedDictionary();
        /// <summary>
        /// Holds only events with a non-empty name, and usually the same Event instances that are
        /// in m_Items.
        /// </summary>
        internal OrderedDictionary m_NamedItems = new OrderedDictionary();

        public virtual IEnumerator GetEnumerator()
        {
            return m_Items.Values.GetEnumerator();
        }

        /// <summary>
        /// Positional, not by ID. Example: with events added with IDs 5 and 7, this[0] returns
        /// event 5 and this[5] throws ArgumentOutOfRangeException; use Find(5) for the ID.
        /// </summary>
        public Event this[Int32 Index]
        {
            get
            {
                return (Event)m_Items[Index];
            }
        }

        public Int32 Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        public override Object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases == true)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        internal Events()
        {
        }

        void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An event with a name sits in both dictionaries, so the second loop calls Dispose again
        /// on events the first loop already disposed. Event.OnDispose null-checks its fields, so
        /// that second call finds nothing left to release apart from the disconnect.
        /// </summary>
        void OnDispose()
        {
            if (m_Items != null)
            {
                foreach (IDisposable item in m_Items.Values)
                {
                    if (item != null)
                        item.Dispose();
                }

                m_Items.Clear();

                IDisposable self = m_Items as IDisposable;
                if (self != null)
                    self.Dispose();

                m_Items = null;
            }

            if (m_NamedItems != null)
            {
                foreach (IDisposable item in m_NamedItems.Values)
                {
                    if (item != null)
                        item.Dispose();
                }

                m_NamedItems.Clear();

                IDisposable self = m_NamedItems as IDisposable;
                if (self != null)
                    self.Dispose();

                m_NamedItems = null;
            }
            RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// Inserts or replaces by ID, then by name when the name is non-empty. Replacing keeps the
        /// original position, so enumeration order reflects the first Add for each ID.
        /// </summary>
        internal void Add(Event ev)
        {
            // The Object cast makes this a key lookup; without it, the ID would be read as a
            // position and could hit the wrong event or throw.
            if (m_Items[(Object)ev.m_ID] == null)
            {
                m_Items.Add(ev.m_ID, ev);
            }
            else
            {
                // Setting an existing key replaces the value in place without moving it to the
                // end.
                m_Items[(Object)ev.m_ID] = ev;
            }

            // Events with a null or empty name can be found only by ID. A later event with the
            // same name replaces the earlier one in m_NamedItems.
            if (!String.IsNullOrEmpty(ev.m_Name))
            {
                if (m_NamedItems.Contains(ev.m_Name))
                {
                    m_NamedItems[ev.m_Name] = ev;
                }
                else
                {
                    m_NamedItems.Add(ev.m_Name, ev);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive key match through the dictionary's default comparer. An unknown
        /// name returns null rather than throwing.
        /// </summary>
        internal Event Find(String name)
        {
            if (m_NamedItems.Contains(name))
            {
                return (Event)m_NamedItems[name];
            }
            return null;
        }

        /// <summary>
        /// Contains boxes the ID, so this is a key test; the indexer then needs the explicit Object
        /// cast for the same key lookup.
        /// </summary>
        internal Event Find(Int32 id)
        {
            Object value = null;
            if (m_Items.Contains(id))
            {
                value = m_Items[(Object)id];
            }

            return (Event)value;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                DisposeAndSuppress();
            }
            else
            {
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Thin remotable wrapper over List&lt;T&gt; used for escalations. Dispose clears the list but
    /// does not dispose the items, so owners must dispose them first.
    /// </summary>
    internal class K2BaseCollection<T> : MarshalByRefObject, IEnumerable, IDisposable
    {
        internal List<T> m_Items;

        /// <summary>
        /// Delegates to List&lt;T&gt;: an out-of-range index throws ArgumentOutOfRangeException,
        /// and after Dispose m_Items is null, so any access throws NullReferenceException.
        /// </summary>
        public T this[Int32 Index]
        {
            get
            {
                return m_Items[Index];
            }
        }

        public Int32 Count
        {
            get
            {
                // Reports 0 after Dispose instead of throwing, so count-based loops are safe on a
                // disposed collection.
                return (m_Items == null) ? 0 : m_Items.Count;
            }
        }

        public K2BaseCollection()
        {
            m_Items = new List<T>();
        }

        void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears and drops the list and disconnects from remoting; the items themselves are left
        /// as they are.
        /// </summary>
        void OnDispose()
        {
            if (m_Items != null)
            {
                m_Items.Clear();

                IDisposable self = m_Items as IDisposable;
                if (self != null)
                    self.Dispose();

                m_Items = null;
            }
            RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// Enumerates the list directly; after Dispose this throws because m_Items is null.
        /// </summary>
        public virtual IEnumerator GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        public override Object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases == true)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        /// <summary>
        /// Appends without any check, so duplicates and nulls are kept and positions follow call
        /// order.
        /// </summary>
        internal void Add(T item)
        {
            m_Items.Add(item);
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                DisposeAndSuppress();
            }
            else
            {
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Ordered lines indexed by numeric ID and by name, with the same layout and rules as Events.
    /// </summary>
    public class Lines : MarshalByRefObject, IEnumerable, IDisposable
    {
        internal OrderedDictionary m_Items = new OrderedDictionary();
        internal OrderedDictionary m_NamedItems = new OrderedDictionary();

        public virtual IEnumerator GetEnumerator()
        {
            return m_Items.Values.GetEnumerator();
        }

        public Line this[Int32 Index]
        {
            get
            {
                return (Line)m_Items[Index];
            }
        }

        public Int32 Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        public override Object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases == true)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        internal Lines()
        {
        }

        void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);
        }

        void OnDispose()
        {
            if (m_Items != null)
            {
                foreach (IDisposable item in m_Items.Values)
                {
                    if (item != null)
                        item.Dispose();
                }

                m_Items.Clear();

                IDisposable self = m_Items as IDisposable;
                if (self != null)
                    self.Dispose();

                m_Items = null;
            }

            if (m_NamedItems != null)
            {
                foreach (IDisposable item in m_NamedItems.Values)
                {
                    if (item != null)
                        item.Dispose();
                }

                m_NamedItems.Clear();

                IDisposable self = m_NamedItems as IDisposable;
                if (self != null)
                    self.Dispose();

                m_NamedItems = null;
            }
            RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// Inserts or replaces by ID, then by non-empty name. A replaced ID keeps its original
        /// position, and a line with an empty name is reachable only by ID or position.
        /// </summary>
        internal void Add(Line line)
        {
            // Contains takes Object, so the ID is boxed and tested as a key, not as a position.
            if (!m_Items.Contains(line.m_ID))
            {
                m_Items.Add(line.m_ID, line);
            }
            else
            {
                // The Object cast keeps this a key assignment; an Int32 index would overwrite
                // whatever line sits at that position.
                m_Items[(Object)line.m_ID] = line;
            }

            if (!String.IsNullOrEmpty(line.m_Name))
            {
                if (!m_NamedItems.Contains(line.m_Name))
                {
                    m_NamedItems.Add(line.m_Name, line);
                }
                else
                {
                    m_NamedItems[line.m_Name] = line;
                }
            }
        }

        /// <summary>
        /// Case-sensitive exact match on the name key; returns null when absent.
        /// </summary>
        internal Line Find(String name)
        {
            if (m_NamedItems.Contains(name))
            {
                return (Line)m_NamedItems[name];
            }
            return null;
        }

        /// <summary>
        /// Returns null for an unknown ID; the cast makes the indexer look up the key rather than a
        /// position.
        /// </summary>
        internal Line Find(Int32 id)
        {
            if (m_Items.Contains(id))
            {
                return (Line)m_Items[(Object)id];
            }

            return null;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                DisposeAndSuppress();
            }
            else
            {
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// XML field definitions keyed by name in insertion order, matching DataFieldDefinitions except
    /// for how the string indexer detects a missing name.
    /// </summary>
    public class XmlFieldDefinitions : MarshalByRefObject, IEnumerable, IDisposable
    {
        internal OrderedDictionary m_Items = new OrderedDictionary();

        public virtual IEnumerator GetEnumerator()
        {
            return m_Items.Values.GetEnumerator();
        }

        public XmlFieldDefinition this[String Index]
        {
            get
            {
                // Tests key presence rather than a null value, so a name mapped to null passes the
                // check and returns null. Absent names go to the logger with message 28030.
                if (m_Items.Contains(Index) == false)
                    K2Server.GetLogger().ThrowLogMessage("XmlFieldDefinitions.Get", 28030L, new String[] { Index });

                return (XmlFieldDefinition)m_Items[Index];
            }
        }

        /// <summary>
        /// Positional lookup by insertion order; it throws ArgumentOutOfRangeException outside 0 to
        /// Count - 1.
        /// </summary>
        public XmlFieldDefinition this[Int32 Index]
        {
            get
            {
                return (XmlFieldDefinition)m_Items[Index];
            }
        }

        public Int32 Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        public Boolean Contains(String Name)
        {
            return m_Items.Contains(Name);
        }

        public override Object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases == true)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        internal XmlFieldDefinitions()
        {
        }

        void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);
        }

        void OnDispose()
        {
            if (m_Items != null)
            {
                foreach (IDisposable item in m_Items.Values)
                {
                    if (item != null)
                        item.Dispose();
                }

                m_Items.Clear();

                IDisposable self = m_Items as IDisposable;
                if (self != null)
                    self.Dispose();

                m_Items = null;
            }

            RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// Throws ArgumentException when the name is already present, since OrderedDictionary.Add
        /// does not replace.
        /// </summary>
        internal void Add(XmlFieldDefinition data)
        {
            m_Items.Add(data.m_Name, data);
        }

        /// <summary>
        /// Probes without the logger call made by the string indexer; an absent name gives false
        /// and a null definition.
        /// </summary>
        internal Boolean TryGetValue(String name, out XmlFieldDefinition definition)
        {
            if (m_Items.Contains(name))
            {
                definition = (XmlFieldDefinition)m_Items[name];

                return true;
            }
            else
            {
                definition = null;

                return false;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                DisposeAndSuppress();
            }
            else
            {
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Immutable outcome: the constructor sets all four fields and nothing changes them afterwards.
    /// </summary>
    public class Outcome : MarshalByRefObject, IDisposable
    {
        Int32 m_ID;
        String m_Name;
        String m_DisplayName;
        String m_Description;

        /// <summary>
        /// Strings come back exactly as passed to the constructor, including null.
        /// </summary>
        public String Name
        {
            get
            {
                return m_Name;
            }
        }

        public String DisplayName
        {
            get
            {
                return m_DisplayName;
            }
        }

        public String Description
        {
            get
            {
                return m_Description;
            }
        }

        public override Object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases == true)
                return base.InitializeLifetimeService();
            else
                return null;
        }

        /// <summary>
        /// Internal only, so remote callers see the name, display name and description but not the
        /// ID.
        /// </summary>
        internal Int32 ID
        {
            get
            {
                return m_ID;
            }
        }

        internal Outcome(Int32 id, String name, String displayName, String description)
        {
            m_ID = id;
            m_Name = name;
            m_DisplayName = displayName;
            m_Description = description;
        }

        void DisposeAndSuppress()
        {
            OnDispose();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only disconnects from remoting; the outcome holds no children.
        /// </summary>
        void OnDispose()
        {
            RemotingServices.Disconnect(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                DisposeAndSuppress();
            }
            else
            {
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }
}
