/*
 * Defines the serializable data objects for workflow management: actioners and the rights granted
 * to them, archive and restore sets, availability zones with their hours and dates, event actions,
 * activities with their data and XML fields, and domains. Each plural type wraps one generic List
 * and offers a position indexer, and most also offer a case-insensitive lookup by name or Guid. On
 * a miss, the ActionInstanceRights, ActionRights and EventActions lookups return null, while the
 * ArchiveSets, RestoreSets, Activities, ActivityDataFields and ActivityXMLFields lookups throw
 * KeyNotFoundException. Actioner and Activity also write themselves to an ArchiveX with Save and
 * read themselves back with Load, and Load must read fields in the same order that Save wrote
 * them.
 */
namespace SourceCode.Workflow.Management
{
    /// <summary>
    /// Holds a type, a name and an assembly-internal ID. ActionInstanceRight and ActionRight each
    /// create one in their constructors, so the Actioner of a newly built right is never null.
    /// </summary>
    [System.Serializable]
    public class Actioner : SourceCode.Workflow.Management.Worklist.IArchiveXSerializable
    {
        public ActionerType ActionerType { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The setter is internal, so outside callers cannot change the ID, but Save and Load still
        /// carry it, so it survives an archive round trip.
        /// </summary>
        internal int ID { get; set; }

        public Actioner()
        {
        }

        /// <summary>
        /// Writes the fields in the fixed order ID, type, name. Any field added here must be read
        /// at the same position in Load, or every later read will be misaligned.
        /// </summary>
        public void Save(SourceCode.Serialization.ArchiveX ar)
        {
            ar.AddInt32(ID);
            // The enum value is narrowed to a single byte, so Load restores it only for underlying
            // values from 0 to 255.
            ar.AddByte((byte)ActionerType);
            ar.AddString(Name);
        }

        /// <summary>
        /// Mirrors Save exactly: an Int32 for ID, a byte cast back to ActionerType, then the name
        /// string.
        /// </summary>
        public void Load(SourceCode.Serialization.ArchiveX ar)
        {
            ID = ar.GetInt32();
            ActionerType = (ActionerType)ar.GetByte();
            Name = ar.GetString();
        }
    }

    /// <summary>
    /// Links an Actioner to one activity instance within a process instance, using the numeric IDs
    /// held here, together with an Execute flag.
    /// </summary>
    [System.Serializable]
    public class ActionInstanceRight
    {
        public string FromUser { get; set; }
        public bool Execute { get; set; }
        public Actioner Actioner { get; set; }
        public int EventID { get; set; }
        public int ActInstDestID { get; set; }
        public int ActInstID { get; set; }
        public int ActID { get; set; }
        public int ProcInstID { get; set; }
        public string Name { get; set; }

        public ActionInstanceRight()
        {
            // Creating the Actioner here lets the two-key indexer and ContainsName in
            // ActionInstanceRights read Actioner.Name without a null check, for as long as callers
            // do not replace it with null.
            Actioner = new Actioner();
        }
    }

    /// <summary>
    /// An ordered, publicly editable list of ActionInstanceRight items. Duplicates are allowed, and
    /// every lookup returns the first match in list order.
    /// </summary>
    [System.Serializable]
    public class ActionInstanceRights : System.Collections.IEnumerable
    {
        private System.Collections.Generic.List<ActionInstanceRight> _list;

        public ActionInstanceRight this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Compares Name with the invariant culture, ignoring case, so "Approve" and "APPROVE"
        /// match. string.Compare treats two nulls as equal, so a null name returns the first right
        /// whose Name is null. Returns null when nothing matches.
        /// </summary>
        public ActionInstanceRight this[string name]
        {
            get
            {
                if (_list != null)
                {
                    foreach (ActionInstanceRight right in _list)
                    {
                        if (string.Compare(right.Name, name, System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return right;
                        }
                    }
                    return null;
                }
                // This branch is reached only if _list is null. The constructor always sets the
                // list, and Add and Insert recreate it if needed.
                throw new System.NullReferenceException("");
            }
        }

        /// <summary>
        /// Both parts must match, ignoring case: the right's own Name and its Actioner's Name. An
        /// item whose Actioner has been set to null throws NullReferenceException when the loop
        /// reaches it.
        /// </summary>
        public ActionInstanceRight this[string name, string actionerName]
        {
            get
            {
                if (_list != null)
                {
                    foreach (ActionInstanceRight right in _list)
                    {
                        if (string.Compare(right.Name, name, System.StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(right.Actioner.Name, actionerName, System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return right;
                        }
                    }
                    return null;
                }
                throw new System.NullReferenceException("");
            }
        }

        public int Count
        {
            // Unlike Activities.Count, this has no null guard and reads the list directly.
            get { return _list.Count; }
        }

        /// <summary>
        /// Matches the argument against each right's Actioner.Name, not against the right's own
        /// Name. Both strings are uppercased and then compared ordinally, ignoring case. A null
        /// argument, or a null Actioner name, throws NullReferenceException.
        /// </summary>
        public bool ContainsName(string name)
        {
            foreach (ActionInstanceRight right in _list)
            {
                if (string.Equals(name.ToUpper(), right.Actioner.Name.ToUpper(), System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public ActionInstanceRights()
        {
            _list = new System.Collections.Generic.List<ActionInstanceRight>();
        }

        /// <summary>
        /// No check for duplicates is made, so adding the same right twice stores it twice and
        /// Count goes up by two.
        /// </summary>
        public void Add(ActionInstanceRight actionInstanceRight)
        {
            if (_list == null)
            {
                _list = new System.Collections.Generic.List<ActionInstanceRight>();
            }
            _list.Add(actionInstanceRight);
        }

        /// <summary>
        /// List.Remove removes only the first occurrence. ActionInstanceRight does not override
        /// Equals, so this match is by reference. Removing an item that is not in the list does
        /// nothing.
        /// </summary>
        public void Remove(ActionInstanceRight actionInstanceRight)
        {
            if (_list != null)
            {
                _list.Remove(actionInstanceRight);
            }
        }

        /// <summary>
        /// The index must be between 0 and Count inclusive, or List.Insert throws
        /// ArgumentOutOfRangeException. Inserting at Count appends the item.
        /// </summary>
        public void Insert(int index, ActionInstanceRight actionInstanceRight)
        {
            if (_list == null)
            {
                _list = new System.Collections.Generic.List<ActionInstanceRight>();
            }
            _list.Insert(index, actionInstanceRight);
        }

        /// <summary>
        /// Because this is an explicit, non-generic implementation, foreach yields object values
        /// and casts them to the loop variable's type. Adding or removing items during the loop
        /// makes the List enumerator throw InvalidOperationException.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// Describes one right for an Actioner at the process-set level. It is located by folder,
    /// process, activity and event names and carries Denied and Execute flags.
    /// </summary>
    [System.Serializable]
    public class ActionRight
    {
        public Actioner Actioner { get; set; }
        public bool Denied { get; set; }
        public bool Execute { get; set; }
        [System.Obsolete("This property has been deprecated and is no longer in use. Property will always return false.")]
        public bool View { get; set; }
        public string EventName { get; set; }
        public string ActivityName { get; set; }
        public string ProcessFolder { get; set; }
        public string ProcessName { get; set; }
        public int ProcSetID { get; set; }
        public string Name { get; set; }

        public ActionRight()
        {
            Actioner = new Actioner();
        }
    }

    /// <summary>
    /// Unlike ActionInstanceRights, this list offers only Add as a public change. Count has no null
    /// guard.
    /// </summary>
    [System.Serializable]
    public class ActionRights : System.Collections.IEnumerable
    {
        public ActionRight this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Matches Name with the invariant culture, ignoring case, and returns null when nothing
        /// matches, so callers must test the result for null.
        /// </summary>
        public ActionRight this[string name]
        {
            get
            {
                if (_list != null)
                {
                    foreach (ActionRight right in _list)
                    {
                        if (string.Compare(right.Name, name, System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return right;
                        }
                    }
                    return null;
                }
                throw new System.NullReferenceException("");
            }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// This field is declared after the members that use it, but its initializer runs before
        /// any constructor body, so the list exists as soon as the object is built.
        /// </summary>
        private System.Collections.Generic.List<ActionRight> _list = new System.Collections.Generic.List<ActionRight>();

        public ActionRights()
        {
        }

        public void Add(ActionRight actionRight)
        {
            if (_list == null)
            {
                _list = new System.Collections.Generic.List<ActionRight>();
            }
            _list.Add(actionRight);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// Records one archive run: the database it went to, a Guid that identifies it, when it was
    /// made, and the From/To range it covered.
    /// </summary>
    [System.Serializable]
    public class ArchiveSet
    {
        public string ArchiveDataBase { get; set; }
        public System.Guid ArchiveGuid { get; set; }
        public System.DateTime Date { get; set; }
        public System.DateTime ToDate { get; set; }
        public System.DateTime FromDate { get; set; }

        public ArchiveSet()
        {
        }
    }

    [System.Serializable]
    public class ArchiveSets : System.Collections.IEnumerable
    {
        public ArchiveSet this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Both Guids are turned into strings and compared, ignoring case. Guid.ToString yields one
        /// canonical form, so this matches exactly the equal Guids.
        /// </summary>
        public ArchiveSet this[System.Guid archiveGuid]
        {
            get
            {
                if (_list != null)
                {
                    foreach (ArchiveSet set in _list)
                    {
                        if (string.Compare(set.ArchiveGuid.ToString(), archiveGuid.ToString(), System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return set;
                        }
                    }
                    // A miss throws instead of returning null, so callers who are unsure whether
                    // the Guid exists must catch KeyNotFoundException or enumerate the list.
                    throw new System.Collections.Generic.KeyNotFoundException();
                }
                throw new System.NullReferenceException("");
            }
        }

        private System.Collections.Generic.List<ArchiveSet> _list = new System.Collections.Generic.List<ArchiveSet>();

        /// <summary>
        /// The constructor and Add are internal, so only code inside this assembly can build or
        /// fill the list. Outside callers can only read and enumerate it.
        /// </summary>
        internal ArchiveSets()
        {
        }

        internal void Add(ArchiveSet arcSet)
        {
            if (_list == null)
            {
                _list = new System.Collections.Generic.List<ArchiveSet>();
            }
            _list.Add(arcSet);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// Carries one error message to event handlers. The message is set once through the internal
    /// constructor and can only be read after that.
    /// </summary>
    public class ErrorEventArgs : System.EventArgs
    {
        private string _error;

        internal ErrorEventArgs(string error)
        {
            _error = error;
        }

        public string Error
        {
            get { return _error; }
        }
    }

    /// <summary>
    /// Carries only an integer index for an information event. It is fixed at construction and
    /// exposed through the read-only property InfoIndex.
    /// </summary>
    public class InfoEventArgs : System.EventArgs
    {
        private int _infoIndex;

        internal InfoEventArgs(int id)
        {
            _infoIndex = id;
        }

        public int InfoIndex
        {
            get { return _infoIndex; }
        }
    }

    /// <summary>
    /// The counterpart of ArchiveSet for a restore. It adds a process-set ID and an int ID, and
    /// names the log database instead of the archive database.
    /// </summary>
    [System.Serializable]
    public class RestoreSet
    {
        public int ProcSetID { get; set; }
        public int ID { get; set; }
        public string LogDataBase { get; set; }
        public System.Guid RestoreGuid { get; set; }
        public System.DateTime Date { get; set; }
        public System.DateTime ToDate { get; set; }
        public System.DateTime FromDate { get; set; }

        public RestoreSet()
        {
        }
    }

    [System.Serializable]
    public class RestoreSets : System.Collections.IEnumerable
    {
        public RestoreSet this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Uses the same case-insensitive string comparison of Guids as ArchiveSets, and likewise
        /// throws KeyNotFoundException when no set has the requested RestoreGuid.
        /// </summary>
        public RestoreSet this[System.Guid restoreGuid]
        {
            get
            {
                if (_list != null)
                {
                    foreach (RestoreSet set in _list)
                    {
                        if (string.Compare(set.RestoreGuid.ToString(), restoreGuid.ToString(), System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return set;
                        }
                    }
                    throw new System.Collections.Generic.KeyNotFoundException();
                }
                throw new System.NullReferenceException("");
            }
        }

        private System.Collections.Generic.List<RestoreSet> _list = new System.Collections.Generic.List<RestoreSet>();

        internal RestoreSets()
        {
        }

        internal void Add(RestoreSet resSet)
        {
            if (_list == null)
            {
                _list = new System.Collections.Generic.List<RestoreSet>();
            }
            _list.Add(resSet);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// One dated entry in an availability zone. WorkDate and TimeOfDay give the start, and Duration
    /// gives the length. The parameterless constructor leaves every value at its default, including
    /// IsNonWorkDate false.
    /// </summary>
    [System.Serializable]
    public class AvailabilityDate
    {
        public System.TimeSpan Duration { get; set; }
        public System.TimeSpan TimeOfDay { get; set; }
        public bool IsNonWorkDate { get; set; }
        public string Description { get; set; }
        public System.DateTime WorkDate { get; set; }

        public AvailabilityDate()
        {
        }

        /// <summary>
        /// Cuts the given value to midnight of its day, so 14:35 on some day becomes 00:00 of that
        /// day. It then marks the whole day, with TimeOfDay zero and Duration one day, as a
        /// non-work date with an empty description.
        /// </summary>
        public AvailabilityDate(System.DateTime workdate)
        {
            WorkDate = new System.DateTime(workdate.Year, workdate.Month, workdate.Day, 0, 0, 0, 0);
            TimeOfDay = new System.TimeSpan(0, 0, 0);
            Description = string.Empty;
            Duration = new System.TimeSpan(1, 0, 0, 0);
            IsNonWorkDate = true;
        }

        /// <summary>
        /// Same as the single-argument constructor, but keeps the given description, which may be
        /// null because it is stored as is.
        /// </summary>
        public AvailabilityDate(System.DateTime workdate, string description)
        {
            WorkDate = new System.DateTime(workdate.Year, workdate.Month, workdate.Day, 0, 0, 0, 0);
            TimeOfDay = new System.TimeSpan(0, 0, 0);
            Description = description;
            Duration = new System.TimeSpan(1, 0, 0, 0);
            IsNonWorkDate = true;
        }

        /// <summary>
        /// Lets the caller choose a partial period and whether it is a work or non-work period.
        /// TimeOfDay is kept as passed, but WorkDate only receives part of it.
        /// </summary>
        public AvailabilityDate(System.DateTime workdate, string description, System.TimeSpan timeofday, System.TimeSpan duration, bool isnonworkdate)
        {
            // Only the hour, minute and second parts of timeofday move into WorkDate. Its whole
            // days and milliseconds are dropped, so 1.08:30:15.500 gives 08:30:15 on that date. A
            // negative time of day makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            WorkDate = new System.DateTime(workdate.Year, workdate.Month, workdate.Day, timeofday.Hours, timeofday.Minutes, timeofday.Seconds, 0);
            TimeOfDay = timeofday;
            Description = description;
            Duration = duration;
            IsNonWorkDate = isnonworkdate;
        }
    }

    /// <summary>
    /// A weekly recurring window: on WorkDay, starting at TimeOfDay, for Duration. No constructor
    /// checks the TimeSpan values.
    /// </summary>
    [System.Serializable]
    public class AvailabilityHours
    {
        public System.TimeSpan Duration { get; set; }
        public System.TimeSpan TimeOfDay { get; set; }
        public System.DayOfWeek WorkDay { get; set; }

        public AvailabilityHours()
        {
        }

        public AvailabilityHours(System.DayOfWeek workday, System.TimeSpan timeofday, System.TimeSpan duration)
        {
            WorkDay = workday;
            TimeOfDay = timeofday;
            Duration = duration;
        }
    }

    /// <summary>
    /// Groups the weekly hours and the dated exceptions of one zone under its name, a Guid and an
    /// offset from GMT.
    /// </summary>
    [System.Serializable]
    public class AvailabilityZone
    {
        public System.Guid ID { get; set; }
        public System.Collections.Generic.List<AvailabilityHours> AvailabilityHoursList { get; set; }
        public System.Collections.Generic.List<AvailabilityDate> AvailabilityDateList { get; set; }
        public bool DefaultZone { get; set; }
        public int ZoneGMTOffset { get; set; }
        public string ZoneDescription { get; set; }
        public string ZoneName { get; set; }

        public AvailabilityZone()
        {
            // Both lists start out empty rather than null, so callers can add items or enumerate
            // straight after construction.
            AvailabilityDateList = new System.Collections.Generic.List<AvailabilityDate>();
            AvailabilityHoursList = new System.Collections.Generic.List<AvailabilityHours>();
        }
    }

    /// <summary>
    /// Pairs an event and a process ID with a name, code text and metadata.
    /// </summary>
    [System.Serializable]
    public class EventAction
    {
        public string Code { get; set; }
        public int EventID { get; set; }
        public int ProcID { get; set; }
        public string MetaData { get; set; }
        public string Name { get; set; }

        public EventAction()
        {
        }
    }

    /// <summary>
    /// Name lookup returns null on a miss, like ActionRights. Add is public.
    /// </summary>
    [System.Serializable]
    public class EventActions : System.Collections.IEnumerable
    {
        public EventAction this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Matches Name with the invariant culture, ignoring case. A null name matches the first
        /// action whose Name is null.
        /// </summary>
        public EventAction this[string name]
        {
            get
            {
                if (_list != null)
                {
                    foreach (EventAction action in _list)
                    {
                        if (string.Compare(action.Name, name, System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return action;
                        }
                    }
                    return null;
                }
                throw new System.NullReferenceException("");
            }
        }

        /// <summary>
        /// This list field is internal, so other code in the assembly can read it or replace it
        /// directly, which is why Add and the name indexer still check for null.
        /// </summary>
        internal System.Collections.Generic.List<EventAction> _list = new System.Collections.Generic.List<EventAction>();

        public EventActions()
        {
        }

        public void Add(EventAction eAction)
        {
            if (_list == null)
            {
                _list = new System.Collections.Generic.List<EventAction>();
            }
            _list.Add(eAction);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// The activities of a process, looked up by position or by case-insensitive name. Only code in
    /// the assembly can add or remove items.
    /// </summary>
    [System.Serializable]
    public class Activities : System.Collections.IEnumerable
    {
        /// <summary>
        /// Returns 0 when the list is null, so Count never throws, even though the position indexer
        /// and GetEnumerator would.
        /// </summary>
        public int Count
        {
            get
            {
                if (_list == null)
                {
                    return 0;
                }
                return _list.Count;
            }
        }

        public Activity this[int index]
        {
            get { return _list[index]; }
        }

        public Activity this[string name]
        {
            get
            {
                if (_list != null)
                {
                    foreach (Activity activity in _list)
                    {
                        if (string.Compare(activity.Name, name, System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return activity;
                        }
                    }
                    // A missing name throws instead of returning null. Call Contains first to test
                    // for a name without catching.
                    throw new System.Collections.Generic.KeyNotFoundException("");
                }
                throw new System.NullReferenceException("");
            }
        }

        internal void Add(Activity act)
        {
            if (_list == null)
            {
                _list = new System.Collections.Generic.List<Activity>();
            }
            _list.Add(act);
        }

        /// <summary>
        /// Has no null guard, so it throws NullReferenceException if _list has been set to null. It
        /// removes only the first occurrence, compared by reference.
        /// </summary>
        internal void Remove(Activity act)
        {
            _list.Remove(act);
        }

        /// <summary>
        /// Uses the same comparison as the name indexer but returns false instead of throwing, and
        /// also returns false when the list is null.
        /// </summary>
        internal bool Contains(string name)
        {
            if (_list != null)
            {
                foreach (Activity activity in _list)
                {
                    if (string.Compare(activity.Name, name, System.StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal System.Collections.Generic.List<Activity> _list = new System.Collections.Generic.List<Activity>();

        internal Activities()
        {
        }

        /// <summary>
        /// This GetEnumerator is public and non-generic, so both foreach and direct calls get an
        /// IEnumerator whose Current is typed as object.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// Only Description, Name, ProcID and, in newer archives, DisplayName go through ArchiveX. ID,
    /// Priority, IsStart, MetaData and ExpectedDuration are neither saved nor loaded, so they keep
    /// whatever value they had before Load.
    /// </summary>
    [System.Serializable]
    public class Activity : SourceCode.Workflow.Management.Worklist.IArchiveXSerializable
    {
        public bool IsStart { get; set; }
        public int Priority { get; set; }
        public int ProcID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string MetaData { get; set; }
        public int ID { get; set; }
        public int ExpectedDuration { get; set; }
        public string Description { get; set; }

        public Activity()
        {
        }

        /// <summary>
        /// Writes Description, then Name, then ProcID. DisplayName is written last, and only when
        /// the archive's Version is 30 or more.
        /// </summary>
        public void Save(SourceCode.Serialization.ArchiveX ar)
        {
            ar.AddString(Description);
            ar.AddString(Name);
            ar.AddInt32(ProcID);
            // Load checks the same Version value, so an archive with Version below 30 holds no
            // DisplayName, and one with 30 or above holds it after ProcID.
            if (ar.Version >= 30)
            {
                ar.AddString(DisplayName);
            }
        }

        /// <summary>
        /// Reads fields in exactly the order Save wrote them. For an archive with Version below 30,
        /// DisplayName keeps its previous value.
        /// </summary>
        public void Load(SourceCode.Serialization.ArchiveX ar)
        {
            Description = ar.GetString();
            Name = ar.GetString();
            ProcID = ar.GetInt32();
            if (ar.Version >= 30)
            {
                DisplayName = ar.GetString();
            }
        }
    }

    /// <summary>
    /// Describes a data field of an activity: its type code, initial value and flags for scope,
    /// visibility, auditing and on-demand loading.
    /// </summary>
    [System.Serializable]
    public class ActivityDataField
    {
        public int Type { get; set; }
        public int ProcID { get; set; }
        public bool OnDemand { get; set; }
        public string Name { get; set; }
        public string MetaData { get; set; }
        public object InitialValue { get; set; }
        public bool Hidden { get; set; }
        public bool GlobalScope { get; set; }
        public bool Audit { get; set; }
        public int ActID { get; set; }
        public string Category { get; set; }

        public ActivityDataField()
        {
        }
    }

    /// <summary>
    /// Lookup by name throws KeyNotFoundException on a miss. Add and Remove are internal, so
    /// outside callers can only read.
    /// </summary>
    [System.Serializable]
    public class ActivityDataFields : System.Collections.IEnumerable
    {
        public int Count
        {
            get
            {
                if (_list == null)
                {
                    return 0;
                }
                return _list.Count;
            }
        }

        public ActivityDataField this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Matches Name with the invariant culture, ignoring case. Unlike Activities, this class
        /// has no Contains, so callers outside the assembly must catch the exception or enumerate
        /// to test for a name.
        /// </summary>
        public ActivityDataField this[string name]
        {
            get
            {
                if (_list != null)
                {
                    foreach (ActivityDataField field in _list)
                    {
                        if (string.Compare(field.Name, name, System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return field;
                        }
                    }
                    throw new System.Collections.Generic.KeyNotFoundException("");
                }
                throw new System.NullReferenceException("");
            }
        }

        internal System.Collections.Generic.List<ActivityDataField> _list = new System.Collections.Generic.List<ActivityDataField>();

        internal ActivityDataFields()
        {
        }

        internal void Add(ActivityDataField act)
        {
            if (_list == null)
            {
                _list = new System.Collections.Generic.List<ActivityDataField>();
            }
            _list.Add(act);
        }

        internal void Remove(ActivityDataField act)
        {
            _list.Remove(act);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// Has the same shape as ActivityDataField plus an XML Schema and an Xsl string.
    /// </summary>
    [System.Serializable]
    public class ActivityXMLField
    {
        public string Category { get; set; }
        public string Xsl { get; set; }
        public int Type { get; set; }
        public string Schema { get; set; }
        public int ProcID { get; set; }
        public bool OnDemand { get; set; }
        public string Name { get; set; }
        public string MetaData { get; set; }
        public object InitialValue { get; set; }
        public bool Hidden { get; set; }
        public bool GlobalScope { get; set; }
        public bool Audit { get; set; }
        public int ActID { get; set; }

        public ActivityXMLField()
        {
        }
    }

    /// <summary>
    /// Mirrors ActivityDataFields, with the same null-safe Count and the same throwing name lookup.
    /// </summary>
    [System.Serializable]
    public class ActivityXMLFields : System.Collections.IEnumerable
    {
        public int Count
        {
            get
            {
                if (_list == null)
                {
                    return 0;
                }
                return _list.Count;
            }
        }

        public ActivityXMLField this[int index]
        {
            get { return _list[index]; }
        }

        public ActivityXMLField this[string name]
        {
            get
            {
                if (_list != null)
                {
                    foreach (ActivityXMLField field in _list)
                    {
                        if (string.Compare(field.Name, name, System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return field;
                        }
                    }
                    throw new System.Collections.Generic.KeyNotFoundException("");
                }
                throw new System.NullReferenceException("");
            }
        }

        internal System.Collections.Generic.List<ActivityXMLField> _list = new System.Collections.Generic.List<ActivityXMLField>();

        /// <summary>
        /// The constructor is public while Add is internal, so a collection built outside the
        /// assembly stays empty.
        /// </summary>
        public ActivityXMLFields()
        {
        }

        internal void Add(ActivityXMLField act)
        {
            if (_list == null)
            {
                _list = new System.Collections.Generic.List<ActivityXMLField>();
            }
            _list.Add(act);
        }

        internal void Remove(ActivityXMLField act)
        {
            _list.Remove(act);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// Path and Name have internal setters, so outside callers can set them only through the
    /// two-argument constructor. The parameterless one leaves both null.
    /// </summary>
    [System.Serializable]
    public class Domain
    {
        public string Path { get; internal set; }
        public string Name { get; internal set; }

        public Domain()
        {
        }

        public Domain(string name, string path)
        {
            Name = name;
            Path = path;
        }
    }

    /// <summary>
    /// A positional list of Domain items with no name lookup. Count is null-safe, and Add and
    /// Remove are internal.
    /// </summary>
    [System.Serializable]
    public class Domains : System.Collections.IEnumerable
    {
        public int Count
        {
            get
            {
                if (_list == null)
                {
                    return 0;
                }
                return _list.Count;
            }
        }

        public Domain this[int index]
        {
            get { return _list[index]; }
        }

        private System.Collections.Generic.List<Domain> _list = new System.Collections.Generic.List<Domain>();

        internal Domains()
        {
        }

        internal void Add(Domain domain)
        {
            if (_list == null)
            {
                _list = new System.Collections.Generic.List<Domain>();
            }
            _list.Add(domain);
        }

        internal void Remove(Domain domain)
        {
            _list.Remove(domain);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
