/*
 * Client-side data model for workflow management: worklist sharing rules with their work types and
 * exceptions, admin and process-set permissions, process layers, data fields, folders, instances
 * and process sets. The worklist types serialize themselves to an ArchiveX stream. Each parent
 * writes its own fields and then delegates to its children, and each Load reads the same values
 * back in the same order. The SortedList-based collections key items by Name and reject duplicate
 * names, while the List-based collections find items by a case-insensitive linear scan. Several
 * ProcessSet and Layer methods fill themselves through a WorkflowManagementServer passed in as
 * object: they issue a named remote session call and cast the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SourceCode.Serialization;

namespace SourceCode.Workflow.Management
{
    /// <summary>
    /// Sharing record that ties a user name and ShareType to an optional date window and a
    /// WorkTypes collection. Constructors that take no dates leave both dates at DateTime.MinValue,
    /// which Save treats as unset and writes unchanged.
    /// </summary>
    public class WorklistShare
    {
        /// <summary>
        /// _id and _userName are public fields as well as being wrapped by ID and UserName, so
        /// callers can reach the same storage either way.
        /// </summary>
        public int _id;
        public string _userName;
        private DateTime _startDate;
        private DateTime _endDate;
        private ShareType _shareType;
        private WorkTypes _workTypes;
        public WorklistShare()
        {
            _id = 0;
            _userName = "";
            _startDate = DateTime.MinValue;
            _endDate = DateTime.MinValue;
            _shareType = ShareType.None;
            // The constructors other than the last one create an empty WorkTypes, so Load and Save
            // can delegate to it without a null check.
            _workTypes = new WorkTypes();
        }

        public WorklistShare(string userName, ShareType shareType)
        {
            _id = 0;
            _userName = userName;
            _shareType = shareType;
            _startDate = DateTime.MinValue;
            _endDate = DateTime.MinValue;
            _workTypes = new WorkTypes();
        }

        public WorklistShare(string userName, ShareType shareType, DateTime startDate, DateTime endDate)
        {
            _id = 0;
            _userName = userName;
            _startDate = startDate;
            _endDate = endDate;
            _shareType = shareType;
            _workTypes = new WorkTypes();
        }

        public WorklistShare(string userName, ShareType shareType, DateTime startDate, DateTime endDate, WorkTypes workTypes)
        {
            _id = 0;
            _userName = userName;
            _startDate = startDate;
            _endDate = endDate;
            _shareType = shareType;
            // The caller's collection is stored by reference, not copied. Passing null makes Load
            // and Save throw NullReferenceException when they reach _workTypes.
            _workTypes = workTypes;
        }

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public System.DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public System.DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        public ShareType ShareType
        {
            get { return _shareType; }
            set { _shareType = value; }
        }

        public WorkTypes WorkTypes
        {
            get { return _workTypes; }
            set { _workTypes = value; }
        }

        /// <summary>
        /// Reads fields in exactly the order Save writes them: Int32 id, string name, two
        /// DateTimes, Int16 share type, then the nested work types. Any change to one method's
        /// sequence must be mirrored in the other, or every later value in the stream is misread.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            _id = ax.GetInt32();
            _userName = ax.GetString();
            _startDate = ax.GetDateTime();
            _endDate = ax.GetDateTime();
            // The Int16 is cast straight to ShareType with no range check, so an unknown number
            // from the stream becomes an undefined enum value rather than an error.
            _shareType = (ShareType)ax.GetInt16();
            // Appends into the existing WorkTypes. On a fresh instance it starts empty, but
            // loading into an instance that already holds a work type of the same name throws from
            // SortedList.Add.
            _workTypes.Load(ax);
        }

        /// <summary>
        /// Before writing, this rewrites StartDate and EndDate on the object itself, so calling
        /// Save changes what those properties return afterwards.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ax.AddInt32(_id);
            ax.AddString(_userName);

            //Clear all the times from the dates
            if (this.StartDate != DateTime.MinValue && this.StartDate != DateTime.MaxValue)
                StartDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 00, 00, 00);
            // The end moves to the last whole second of its day, so the window covers that whole
            // day: an end at 09:15 becomes 23:59:59 on the same date, and a start at 14:30 becomes
            // 00:00:00. MinValue and MaxValue are left alone so they round-trip unchanged. The
            // rebuilt values drop fractional seconds and carry DateTimeKind.Unspecified.
            if (EndDate != DateTime.MinValue && EndDate != DateTime.MaxValue)
                EndDate = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day, 23, 59, 59);

            ax.AddDateTime(_startDate);
            ax.AddDateTime(_endDate);
            ax.AddInt16((System.Int16)_shareType);
            _workTypes.Save(ax);
            // Update runs after each object's fields are written, and the nested WorkTypes and
            // WorkType saves call it too, so it runs once per object written.
            ax.Update();
        }
    }

    /// <summary>
    /// List of shares stored as a count followed by each share, so Load knows how many records to
    /// read.
    /// </summary>
    public class WorklistShares : List<WorklistShare>
    {
        public WorklistShares()
        { }

        internal void Load(ArchiveX ax)
        {
            // The count prefix drives the loop, and a count of zero reads nothing more. Entries
            // are appended, so loading into a non-empty list keeps the shares already there.
            int total = ax.GetInt32();
            for (int index = 0; index < total; index++)
            {
                WorklistShare share = new WorklistShare();
                share.Load(ax);
                this.Add(share);
            }
        }

        internal void Save(ArchiveX ax)
        {
            // Count is written before the shares so Load can size its loop; each share then writes
            // its own fields and nested work types.
            ax.AddInt32(Count);
            foreach (WorklistShare share in this)
                share.Save(ax);
            ax.Update();
        }

        public WorklistShare this[string name]
        {
            get
            {
                return null;
            }
        }
    }
    /// <summary>
    /// A named work type bundling WorklistCriteria, Destinations and WorkTypeExceptions. Name is
    /// the key WorkTypes stores it under at the time of Add, so renaming it afterwards leaves the
    /// old key in place.
    /// </summary>
    [Serializable()]
    public class WorkType
    {
        public int _id;
        private string _name;
        private WorklistCriteria _workListCriteria;
        private Destinations _destinations;
        private WorkTypeExceptions _exceptions;
        private ShareType _shareType;
        public WorkType()
        {
            _destinations = new Destinations();
            _exceptions = new WorkTypeExceptions();
            _id = 0;
            _name = "";
            _workListCriteria = new WorklistCriteria();
        }

        public WorkType(string name)
        {
            _destinations = new Destinations();
            _exceptions = new WorkTypeExceptions();
            _id = 0;
            _name = name;
            _workListCriteria = new WorklistCriteria();
            _destinations = new Destinations();
        }

        public WorkType(string name, WorklistCriteria criteria, Destinations destinations)
        {
            // The fresh Destinations and exceptions created first are replaced by the arguments,
            // which are stored by reference. Null criteria or destinations make Load and Save
            // throw NullReferenceException.
            _destinations = new Destinations();
            _exceptions = new WorkTypeExceptions();
            _id = 0;
            _name = name;
            _workListCriteria = criteria;
            _destinations = destinations;
        }

        public WorkType(string name, WorklistCriteria criteria, Destinations destinations, WorkTypeExceptions exceptions)
        {
            _destinations = new Destinations();
            _exceptions = new WorkTypeExceptions();
            _id = 0;
            _name = name;
            _workListCriteria = criteria;
            _destinations = destinations;
            _exceptions = exceptions;
        }

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public WorklistCriteria WorklistCriteria
        {
            get { return _workListCriteria; }
            set { _workListCriteria = value; }
        }

        public Destinations Destinations
        {
            get { return _destinations; }
            set { _destinations = value; }
        }

        public WorkTypeExceptions WorkTypeExceptions
        {
            get { return _exceptions; }
            set { _exceptions = value; }
        }

        /// <summary>
        /// Fills the existing sub-objects in place in the order id, name, criteria, destinations,
        /// exceptions, matching Save. Exceptions are appended into the current WorkTypeExceptions,
        /// so a repeated exception name throws from SortedList.Add.
        /// </summary>
        public void Load(ArchiveX ax)
        {
            _id = ax.GetInt32();
            _name = ax.GetString();
            _workListCriteria.Load(ax);
            _destinations.Load(ax);
            _exceptions.Load(ax);
        }

        /// <summary>
        /// This write order is what Load reads back. Each nested Save writes its own count or
        /// fields before this method's Update.
        /// </summary>
        public void Save(ArchiveX ax)
        {
            ax.AddInt32(_id);
            ax.AddString(_name);
            _workListCriteria.Save(ax);
            _destinations.Save(ax);
            _exceptions.Save(ax);
            ax.Update();
        }
    }
    /// <summary>
    /// Exception entry for a work type with its own criteria and destinations, stored in
    /// WorkTypeExceptions under its Name.
    /// </summary>
    [Serializable()]
    public class WorkTypeException
    {
        public int _id;
        private string _name;
        private WorklistCriteria _workListCriteria;
        private Destinations _destinations;
        private ShareType _shareType;
        public WorkTypeException()
        {
            _destinations = new Destinations();
            _id = 0;
            _name = "";
            _workListCriteria = new WorklistCriteria();
            _destinations = new Destinations();
        }

        public WorkTypeException(string name)
        {
            _destinations = new Destinations();
            _id = 0;
            _name = name;
            _workListCriteria = new WorklistCriteria();
            _destinations = new Destinations();
        }

        public WorkTypeException(string name, WorklistCriteria criteria, Destinations destinations)
        {
            _destinations = new Destinations();
            _id = 0;
            _name = name;
            _workListCriteria = criteria;
            _destinations = destinations;
        }

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public WorklistCriteria WorklistCriteria
        {
            get { return _workListCriteria; }
            set { _workListCriteria = value; }
        }

        public Destinations Destinations
        {
            get { return _destinations; }
            set { _destinations = value; }
        }

        /// <summary>
        /// Destinations is replaced by a new instance before reading, so the loaded destinations go
        /// into a fresh object. Any reference taken earlier from the Destinations property no
        /// longer tracks this entry, while the criteria object is loaded in place.
        /// </summary>
        public void Load(ArchiveX ax)
        {
            _destinations = new Destinations();
            _id = ax.GetInt32();
            _name = ax.GetString();
            _workListCriteria.Load(ax);
            _destinations.Load(ax);
        }

        public void Save(ArchiveX ax)
        {
            ax.AddInt32(_id);
            ax.AddString(_name);
            _workListCriteria.Save(ax);
            _destinations.Save(ax);
            ax.Update();
        }
    }
    /// <summary>
    /// Collection keyed by exception Name in a non-generic SortedList. Enumeration and integer
    /// indexes follow the sorted order of names, not the order of Add calls.
    /// </summary>
    [Serializable()]
    public class WorkTypeExceptions : IEnumerable
    {
        private SortedList _items;

        public WorkTypeExceptions()
        {
            _items = new SortedList();
        }

        internal void Load(ArchiveX ax)
        {
            int total = ax.GetInt32();
            for (int index = 0; index < total; index++)
            {
                WorkTypeException workTypeException = new WorkTypeException();
                workTypeException.Load(ax);
                this.Add(workTypeException);
            }
        }

        /// <summary>
        /// Writes the count, then each entry in key order. Each Current is cast to
        /// WorkTypeException, so this relies on FieldEnumerator yielding the stored values.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ax.AddInt32(_items.Count);
            IEnumerator items = GetEnumerator();
            while (items.MoveNext())
            {
                ((WorkTypeException)items.Current).Save(ax);
            }
            ax.Update();
        }


        /// <summary>
        /// SortedList.Add throws ArgumentException when the name is already present and
        /// ArgumentNullException when Name is null, so names must be unique and set before adding.
        /// </summary>
        public void Add(WorkTypeException workTypeException)
        {
            _items.Add(workTypeException.Name, workTypeException);
        }

        /// <summary>
        /// The index is a position in name order: with names B, A, C added in that order, Remove(0)
        /// drops A. Out-of-range indexes raise a plain Exception instead of
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Remove(int index) { if (index < 0 || index >= _items.Count) { throw new Exception("Index out of range"); } _items.RemoveAt(index); }

        public int Count { get { return _items.Count; } }

        public WorkTypeException this[int index] { get { return (WorkTypeException)_items.GetByIndex(index); } }

        /// <summary>
        /// IndexOfKey returns -1 for a missing name, and GetByIndex(-1) then throws
        /// ArgumentOutOfRangeException, so this lookup never returns null.
        /// </summary>
        public WorkTypeException this[string name] { get { return (WorkTypeException)_items.GetByIndex(_items.IndexOfKey(name)); } }

        public IEnumerator GetEnumerator() { return new FieldEnumerator(_items.GetEnumerator()); }

    }
    /// <summary>
    /// Same keyed, name-sorted layout as WorkTypeExceptions, holding WorkType entries ordered by
    /// the SortedList's default comparer on the string keys.
    /// </summary>
    [Serializable()]
    public class WorkTypes : IEnumerable
    {
        private SortedList _items;

        public WorkTypes()
        {
            _items = new SortedList();
        }

        /// <summary>
        /// Reads a count, then that many work types, each into a new WorkType whose loaded Name
        /// becomes its key. A name repeated in the stream throws from Add.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            int total = ax.GetInt32();
            for (int index = 0; index < total; index++)
            {
                WorkType workType = new WorkType();
                workType.Load(ax);
                this.Add(workType);
            }
        }

        internal void Save(ArchiveX ax)
        {
            // Writes the count, then each WorkType in name order. Load re-inserts them into a
            // SortedList, so the same order comes back.
            ax.AddInt32(_items.Count);
            IEnumerator items = GetEnumerator();
            while (items.MoveNext())
            {
                ((WorkType)items.Current).Save(ax);
            }
            ax.Update();
        }


        /// <summary>
        /// The key is the Name at the moment of adding; changing Name later leaves the entry under
        /// its old key.
        /// </summary>
        public void Add(WorkType workType)
        {
            _items.Add(workType.Name, workType);
        }

        public void Remove(int index) { if (index < 0 || index >= _items.Count) { throw new Exception("Index out of range"); } _items.RemoveAt(index); }

        public int Count { get { return _items.Count; } }

        public WorkType this[int index] { get { return (WorkType)_items.GetByIndex(index); } }

        /// <summary>
        /// A missing name ends in ArgumentOutOfRangeException from GetByIndex(-1), not in null or
        /// KeyNotFoundException.
        /// </summary>
        public WorkType this[string name] { get { return (WorkType)_items.GetByIndex(_items.IndexOfKey(name)); } }

        public IEnumerator GetEnumerator() { return new FieldEnumerator(_items.GetEnumerator()); }

    }

    #region Admin Permissions
    [Serializable()]
    public class AdminPermission
    {
        private string _userName;
        private bool _admin;
        private bool _canImpersonate;
        private bool _export;

        /// <summary>
        /// Columns numbers the fields User, Admin, Export, CanImpersonate. This order differs from
        /// the property declaration order, so code that addresses columns by number must follow
        /// these values.
        /// </summary>
        public enum Columns
        {
            User = 0,
            Admin = 1,
            Export = 2,
            CanImpersonate = 3
        }

        public bool Export
        {
            get { return _export; }
            set { _export = value; }
        }
        public bool CanImpersonate
        {
            get { return _canImpersonate; }
            set { _canImpersonate = value; }
        }
        public bool Admin
        {
            get { return _admin; }
            set { _admin = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public AdminPermission() { }

        #region Use of Xml FilterFile
        /// <summary>
        /// Opens the embedded resource named by GetAssemblyName from this assembly.
        /// GetManifestResourceStream returns null when no resource has that name, and a returned
        /// stream belongs to the caller to dispose.
        /// </summary>
        public static System.IO.Stream GetManifestResourceStream()
        {
            System.Reflection.Assembly thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream manifestResourceStream = thisAssembly.GetManifestResourceStream(GetAssemblyName());
            return manifestResourceStream;
        }
        /// <summary>
        /// The text comes from the Resources class, not from GetManifestResourceStream above.
        /// </summary>
        public static string FilterXML
        {
            get { return Management.Resources.AdminFilters.ToString(); }
        }


        /// <summary>
        /// Returns the manifest resource name passed to GetManifestResourceStream; AssemblyName
        /// exposes the same string.
        /// </summary>
        public static string GetAssemblyName()
        {
            return "SourceCode.Workflow.Management.Permissions.Xml.AdminFilters.xml";
        }

        public static string AssemblyName { get { return GetAssemblyName(); } }
        #endregion Use of Xml FilterFile
    }

    /// <summary>
    /// AdminPermission entries in insertion order. TotalPages is stored as given and never derived
    /// from the list here.
    /// </summary>
    [Serializable()]
    public class AdminPermissions : IEnumerable
    {
        private int _totalPages;

        public AdminPermission this[int index] { get { return _list[index]; } }

        /// <summary>
        /// Returns the first entry whose UserName equals the argument, ignoring case under the
        /// invariant culture, or null when none matches. The name indexers of Layers and the
        /// process collections throw instead.
        /// </summary>
        public AdminPermission this[string userName]
        {
            get
            {
                if (_list != null)
                {
                    foreach (AdminPermission fnt in _list)
                    {
                        if (string.Compare(fnt.UserName, userName, StringComparison.InvariantCultureIgnoreCase) == 0)
                            return fnt;
                    }
                    return null;
                }
                return null;
            }
        }
        public int Count { get { return _list.Count; } }
        List<AdminPermission> _list = new List<AdminPermission>();

        public AdminPermissions()
        {
        }
        public int TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }

        /// <summary>
        /// Duplicates are not checked, so the name indexer returns whichever matching entry was
        /// added first.
        /// </summary>
        public void Add(AdminPermission adPerm)
        {
            if (_list == null)
                _list = new List<AdminPermission>();
            _list.Add(adPerm);
        }

        /// <summary>
        /// List.Remove drops only the first entry equal to the argument; AdminPermission does not
        /// override Equals, so equality is by reference, and an absent entry leaves the list
        /// unchanged.
        /// </summary>
        internal void Remove(AdminPermission adPerm)
        {
            _list.Remove(adPerm);
        }

        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }

    }
    #endregion Admin Permissions
    #region Permissions

    /// <summary>
    /// Holds ProcSetPermissions for users and groups in insertion order; the indexers scan it
    /// linearly.
    /// </summary>
    [Serializable()]
    public class Permissions : IEnumerable
    {
        private int _totalPages;
        public ProcSetPermissions this[int index] { get { return _list[index]; } }
        List<ProcSetPermissions> _list = new List<ProcSetPermissions>();

        public Permissions()
        {
        }



        /// <summary>
        /// Returns the permission set based on the name given
        /// </summary>
        public ProcSetPermissions this[string userName, bool IsUser]
        {
            // IsUser picks the field compared: true matches userName against UserName, false
            // against GroupName, both ignoring case. The first match in list order wins and null
            // means no match; for example this["Sales", false] returns the first entry whose
            // GroupName is sales in any casing.
            get
            {
                if (_list != null)
                {
                    foreach (ProcSetPermissions fnt in _list)
                    {
                        //Check if we are serching for a user or group
                        if (IsUser)
                        {
                            //Check if we are checking for the right user
                            if (string.Compare(fnt.UserName, userName, StringComparison.InvariantCultureIgnoreCase) != 0)
                                continue;

                            return fnt;
                        }
                        else
                        {
                            //Check if we have found the right group
                            if (string.Compare(fnt.GroupName, userName, StringComparison.InvariantCultureIgnoreCase) == 0)
                                return fnt;
                        }
                    }
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the permissions set based on the userName and procSetID given
        /// </summary>
        public ProcSetPermissions this[string userName, int procSetID]
        {
            // Both conditions must hold, the user name ignoring case and the exact ProcSetID, so
            // one user can have a separate entry per process set. GroupName is not consulted, so
            // group entries are found only through the other indexer.
            get
            {
                if (_list != null)
                {
                    foreach (ProcSetPermissions fnt in _list)
                    {
                        if (string.Compare(fnt.UserName, userName, StringComparison.InvariantCultureIgnoreCase) == 0
                        && fnt.ProcSetID == procSetID)
                            return fnt;
                    }
                    return null;
                }
                return null;
            }
        }

        public int Count { get { return _list.Count; } }

        /// <summary>
        /// No duplicate or null check is made. A later entry with the same user and process set as
        /// an earlier one is never returned by the indexers, which stop at the first match.
        /// </summary>
        public void Add(ProcSetPermissions perm)
        {
            if (_list == null)
                _list = new List<ProcSetPermissions>();
            _list.Add(perm);

        }

        internal void Remove(ProcSetPermissions perm)
        {
            _list.Remove(perm);
        }


        public int TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }

        /// <summary>
        /// Creates the list on demand so enumeration never meets a null list; with no entries it
        /// yields nothing.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            if (_list == null)
            {
                _list = new List<ProcSetPermissions>();
            }
            return _list.GetEnumerator();
        }

    }

    /// <summary>
    /// Flags for one user or group on one process set. The bool indexer of Permissions matches on
    /// UserName or GroupName, so whichever one identifies this entry needs to be set.
    /// </summary>
    [Serializable()]
    public class ProcSetPermissions
    {
        private bool _admin;
        private string _groupName;
        private string _processFullName;
        private Int32 _procSetID;
        private bool _serverEvent;
        private bool _start;
        private string _userName;
        private bool _view;
        private bool _viewPart;
        private string _processName;
        private string _roleName;
        #region Service Object Secondary Star
        /// <summary>
        /// Provides the name for this role
        /// </summary>
        public string RoleName
        {
            get
            {
                return _roleName;
            }
            set
            {
                _roleName = value;
            }
        }
        /// <summary>
        /// Provides the name for this process
        /// </summary>
        public string ProcessName
        {
            get
            {
                return _processName;
            }
            set
            {
                _processName = value;
            }
        }
        /// <summary>
        /// This indicates if a user has the right to view the structure of a process
        /// </summary>
        public bool ViewPart
        {
            get
            {
                return _viewPart;
            }
            set
            {
                _viewPart = value;
            }
        }
        /// <summary>
        /// This indicates if a user has the right to view a process instance
        /// </summary>
        public bool View
        {
            get
            {
                return _view;
            }
            set
            {
                _view = value;
            }
        }
        /// <summary>
        /// This indicates which user these permissions relate to
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }
        /// <summary>
        /// This indicates if the user has the right to start a process instance
        /// </summary>
        public bool Start
        {
            get
            {
                return _start;
            }
            set
            {
                _start = value;
            }
        }
        /// <summary>
        /// This indicates if a user has the right to start a process instance from an external source
        /// </summary>
        public bool ServerEvent
        {
            get
            {
                return _serverEvent;
            }
            set
            {
                _serverEvent = value;
            }
        }
        /// <summary>
        /// This is the Process Set ID that these permission relate to
        /// </summary>
        public int ProcSetID
        {
            get
            {
                return _procSetID;
            }
            set
            {
                _procSetID = value;
            }
        }
        /// <summary>
        /// The full name of the process these permissions relate to
        /// </summary>
        public string ProcessFullName
        {
            get
            {
                return _processFullName;
            }
            set
            {
                _processFullName =
                value;
            }
        }
        /// <summary>
        /// This is the group that these permission relate to
        /// </summary>
        public string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                _groupName = value;
            }
        }
        /// <summary>
        /// This indicates if a user/group has admin rights to the process set
        /// </summary>
        public bool Admin
        {
            get
            {
                return _admin;
            }
            set
            {
                _admin = value;
            }
        }

        public byte Type { get; set; }
        #endregion Service Object Secondary Star
        public ProcSetPermissions() { }

        #region Use of Xml FilterFile
        /// <summary>
        /// Same resource pattern as AdminPermission, here for the permissions filter file. A null
        /// stream means the name did not match, and a returned stream must be disposed by the
        /// caller.
        /// </summary>
        public static System.IO.Stream GetManifestResourceStream()
        {
            System.Reflection.Assembly thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream manifestResourceStream = thisAssembly.GetManifestResourceStream(GetAssemblyName());
            return manifestResourceStream;
        }
        public static string FilterXML
        {
            get { return Management.Resources.PermissionsFilters.ToString(); }
        }


        public static string GetAssemblyName()
        {
            return "SourceCode.Workflow.Management.Permissions.Xml.PermissionsFilters.xml";
        }

        public static string AssemblyName { get { return GetAssemblyName(); } }
        #endregion Use of Xml FilterFile
    }
    #endregion Permissions
    #region Layers

    /// <summary>
    /// A named process layer with an optional Parent layer, so layers can be followed upward
    /// through Parent.
    /// </summary>
    internal class Layer
    {
        private string _name;
        private Layer _parent;
        private string _description;
        private string _metaData;
        private Int32 _procID;

        public Int32 ProcID
        {
            get { return _procID; }
            set { _procID = value; }
        }

        public string MetaData
        {
            get { return _metaData; }
            set { _metaData = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public Layer Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Layer() { }


        /// <summary>
        /// The server arrives as object and is cast, so any other type throws InvalidCastException.
        /// With ProcID above zero it issues the GetProcessLayers remote call for that id and sets
        /// Parent to the first returned layer; otherwise nothing happens. A null result leaves
        /// Parent unchanged, while an empty Layers makes layers[0] throw
        /// ArgumentOutOfRangeException, which is caught and rethrown to the caller.
        /// </summary>
        public void LoadParentLayer(Object workflowManager)
        {
            try
            {
                WorkflowManagementServer wfMang = (WorkflowManagementServer)workflowManager;
                if (ProcID > 0)
                {
                    Layers layers = new Layers();
                    object[] args = { (Int32)ProcID };
                    bool[] convert = { true };
                    if (convert[0])
                        ProcID = Convert.ToInt32(args[0]);
                    layers = (Layers)wfMang.DoRemoteSessionCall("GetProcessLayers", args);
                    if (layers != null)
                    {
                        this.Parent = layers[0];
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }

    /// <summary>
    /// Internal list of Layer objects. The name indexer throws KeyNotFoundException when no layer
    /// matches, so callers either catch it or scan the list themselves.
    /// </summary>
    internal class Layers : IEnumerable
    {
        public int Count { get { return _list.Count; } }
        public Layer this[int index] { get { return _list[index]; } }
        public Layer this[string name]
        {
            get
            {
                if (_list != null)
                {
                    foreach (Layer fnt in _list)
                    {
                        if (string.Compare(fnt.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                            return fnt;
                    }
                    throw new System.Collections.Generic.KeyNotFoundException("");//Nothing found
                }
                throw new NullReferenceException("");//list was null
            }
        }

        /// <summary>
        /// _list is a public field, so outside code can replace it. Add recreates it if null, while
        /// the name indexer reports that case with NullReferenceException.
        /// </summary>
        public List<Layer> _list = new List<Layer>();

        internal Layers()
        {
        }

        internal void Add(Layer layer)
        {
            if (_list == null)
            {
                _list = new List<Layer>();
            }
            _list.Add(layer);

        }

        public void GetParentLayer(Object workflowServer)
        {
            WorkflowManagementServer wfMang = (WorkflowManagementServer)workflowServer;
        }

        /// <summary>
        /// Explicit interface implementation: GetEnumerator is reachable only through IEnumerable,
        /// which foreach uses automatically.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() { return _list.GetEnumerator(); }

    }

    #endregion
    #region ProcessDataFields

    /// <summary>
    /// InitialValue is typed object so it can hold a value of any data type, and Type holds the
    /// data type as a plain int with no mapping defined here.
    /// </summary>
    [Serializable()]
    public class ProcessDataField
    {
        private bool _audit;
        private bool _hidden;
        private object _initialValue;
        private string _metaData;
        private string _name;
        private bool _onDemand;
        private int _procId;
        private int _type;
        public string Category { get; set; }
        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public Int32 ProcID
        {
            get { return _procId; }
            set { _procId = value; }
        }

        public bool OnDemand
        {
            get { return _onDemand; }
            set { _onDemand = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string MetaData
        {
            get { return _metaData; }
            set { _metaData = value; }
        }

        public object InitialValue
        {
            get { return _initialValue; }
            set { _initialValue = value; }
        }

        public bool Hidden
        {
            get { return _hidden; }
            set { _hidden = value; }
        }

        public bool Audit
        {
            get { return _audit; }
            set { _audit = value; }
        }

        public ProcessDataField() { }
    }

    [Serializable()]
    public class ProcessDataFields : IEnumerable
    {
        /// <summary>
        /// Count tolerates a null list and reports zero.
        /// </summary>
        public int Count { get { if (_list == null) { return 0; } return _list.Count; } }
        public ProcessDataField this[int index] { get { return _list[index]; } }
        /// <summary>
        /// Case-insensitive first match by Name; no match throws KeyNotFoundException rather than
        /// returning null.
        /// </summary>
        public ProcessDataField this[string name]
        {
            get
            {
                if (_list != null)
                {
                    foreach (ProcessDataField fnt in _list)
                    {
                        if (string.Compare(fnt.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                            return fnt;
                    }
                    throw new System.Collections.Generic.KeyNotFoundException("");//Nothing found
                }
                throw new NullReferenceException("");//list was null
            }
        }

        /// <summary>
        /// Add and Remove are internal, so only this assembly fills the collection; outside callers
        /// can read, index and enumerate it.
        /// </summary>
        internal void Add(ProcessDataField procDF)
        {
            if (_list == null)
            {
                _list = new List<ProcessDataField>();
            }
            _list.Add(procDF);

        }
        internal void Remove(ProcessDataField procDF)
        {
            _list.Remove(procDF);
        }

        List<ProcessDataField> _list = new List<ProcessDataField>();

        internal ProcessDataFields()
        {
        }

        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }

    }

    #endregion ProcessDataFields
    #region Folders

    /// <summary>
    /// Folder node that can contain child folders and process sets, forming a tree. PrimaryFolder
    /// is a plain flag, and nothing here limits how many folders carry it.
    /// </summary>
    [Serializable()]
    public class ProcessFolder
    {
        private string _folderName;
        private bool _primaryFolder;
        private ProcessFolders _processFolder;
        private ProcessSets _processSets;

        public ProcessSets ProcessSets
        {
            get { return _processSets; }
            set { _processSets = value; }
        }
        public ProcessFolders ProcessFolders
        {
            get { return _processFolder; }
            set { _processFolder = value; }
        }

        public bool PrimaryFolder
        {
            get { return _primaryFolder; }
            set { _primaryFolder = value; }
        }

        public string FolderName
        {
            get { return _folderName; }
            set { _folderName = value; }
        }
        /// <summary>
        /// Both constructors create empty child collections, so ProcessFolders and ProcessSets are
        /// non-null on a new folder until a caller replaces them.
        /// </summary>
        public ProcessFolder()
        {
            ProcessFolders = new ProcessFolders();
            ProcessSets = new ProcessSets();
        }

        public ProcessFolder(string folderName)
        {
            ProcessFolders = new ProcessFolders();
            ProcessSets = new ProcessSets();
            FolderName = folderName;

        }
    }

    [Serializable()]
    public class ProcessFolders : IEnumerable
    {
        public int Count { get { if (_list == null) { return 0; } return _list.Count; } }
        public ProcessFolder this[int index] { get { return _list[index]; } }
        /// <summary>
        /// Throws KeyNotFoundException for an unknown folder; call Contains first to test without
        /// an exception.
        /// </summary>
        public ProcessFolder this[string folderName]
        {
            get
            {
                if (_list != null)
                {
                    foreach (ProcessFolder fnt in _list)
                    {
                        if (string.Compare(fnt.FolderName, folderName, StringComparison.InvariantCultureIgnoreCase) == 0)
                            return fnt;
                    }
                    throw new System.Collections.Generic.KeyNotFoundException("");//Nothing found
                }
                throw new NullReferenceException("");//list was null
            }
        }
        List<ProcessFolder> _list = new List<ProcessFolder>();

        internal ProcessFolders()
        {
        }

        internal void Add(ProcessFolder procFolder)
        {
            if (_list == null)
            {
                _list = new List<ProcessFolder>();
            }
            _list.Add(procFolder);

        }
        internal void Remove(ProcessFolder procFolder)
        {
            _list.Remove(procFolder);
        }

        /// <summary>
        /// Uses the same invariant-culture, case-insensitive comparison as the indexer, so
        /// Contains("reports") is true exactly when this["REPORTS"] would succeed.
        /// </summary>
        internal bool Contains(string folderName)
        {
            if (_list != null)
            {
                foreach (ProcessFolder fnt in _list)
                {
                    if (string.Compare(fnt.FolderName, folderName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        return true;
                }
            }
            return false;
        }

        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }

    }

    #endregion Folders
    #region Instances

    [Serializable()]
    public class ProcessInstances : IEnumerable
    {
        private int _totalPages;

        public int Count { get { if (_list == null) { return 0; } return _list.Count; } }

        public int TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; }
        }

        public ProcessInstance this[int index] { get { return _list[index]; } }

        /// <summary>
        /// Matches on ProcSetFullName, so when several instances belong to one process set only the
        /// first in list order is returned. A missing name throws KeyNotFoundException.
        /// </summary>
        public ProcessInstance this[string procSetFullName]
        {
            get
            {
                if (_list != null)
                {
                    foreach (ProcessInstance fnt in _list)
                    {
                        if (string.Compare(fnt.ProcSetFullName, procSetFullName, StringComparison.InvariantCultureIgnoreCase) == 0)
                            return fnt;
                    }
                    throw new System.Collections.Generic.KeyNotFoundException("");//Nothing found
                }
                throw new NullReferenceException("");//list was null
            }
        }

        List<ProcessInstance> _list = new List<ProcessInstance>();

        internal ProcessInstances()
        {
        }

        /// <summary>
        /// Recreates the list if null. There is no duplicate check, so two instances of the same
        /// process set both stay in the list.
        /// </summary>
        internal void Add(ProcessInstance processInstance)
        {
            if (_list == null)
            {
                _list = new List<ProcessInstance>();
            }
            _list.Add(processInstance);

        }
        internal void Remove(ProcessInstance processInstance)
        {
            _list.Remove(processInstance);
        }

        internal void Load()
        {
        }

        internal void Save()
        {
        }

        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }

    }

    #endregion Instances
    #region ProcessSets

    /// <summary>
    /// The empty constructor leaves Processes, Instances, UserPermissions and GroupPermissions null
    /// until a loader assigns them. The creation, modification, display name and version properties
    /// have internal setters, so only this assembly can fill them.
    /// </summary>
    [Serializable()]
    public class ProcessSet
    {
        public Permissions UserPermissions { get; set; }
        public string StringTable { get; set; }
        public Int32 ProcSetID { get; set; }
        public Int32 ProcID { get; set; }
        public Processes Processes { get; set; }
        public string Name { get; set; }
        public ProcessInstances Instances { get; set; }
        public Permissions GroupPermissions { get; set; }
        public string FullName { get; set; }
        public string Folder { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; internal set; }
        public DateTime ModifiedDate { get; internal set; }
        public string CreatedBy { get; internal set; }
        public string DisplayName { get; internal set; }
        public string ModifiedBy { get; internal set; }
        public int ProcVersion { get; internal set; }

        public ProcessSet()
        {
        }

        /// <summary>
        /// Runs only when ProcID is above zero and passes ProcSetID to the
        /// GetProcessUserPermissions remote call. The single ProcSetPermissions returned becomes
        /// the only entry of a new Permissions, which replaces GroupPermissions.
        /// </summary>
        [Obsolete("This method has been deprecated and will be removed from future versions. Use the WorkflowManagementServer.GetGroupPermissions() method instead.")]
        public void LoadGroupPermissions(Object workflowManager)
        {
            try
            {
                WorkflowManagementServer wfMang = (WorkflowManagementServer)workflowManager;
                if (ProcID > 0)
                {
                    Permissions permissions = new Permissions();
                    ProcSetPermissions procSetUserPermission = new ProcSetPermissions();
                    object[] args = { (Int32)ProcSetID };
                    bool[] convert = { true };
                    if (convert[0])
                        ProcSetID = Convert.ToInt32(args[0]);
                    procSetUserPermission = (ProcSetPermissions)wfMang.DoRemoteSessionCall("GetProcessUserPermissions", args);
                    permissions.Add(procSetUserPermission);
                    if (permissions != null)
                    {
                        this.GroupPermissions = permissions;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        [Obsolete("This method has been deprecated and will be removed from future versions.")]
        public void LoadInstances(Object workflowManager, string FolioFilter, string OriginatorFilter,
        string FromDate, string ToDate)
        {
        }

        internal void LoadProcessVersions(ProcessVersions versions)
        {
        }

        /// <summary>
        /// Runs only when ProcID is above zero and sends it to the GetProcessVersions remote call.
        /// A non-null result replaces Processes, a null result keeps the previous value, and a
        /// server object of another type throws InvalidCastException.
        /// </summary>
        [Obsolete("This method has been deprecated and will be removed from future versions. Use the WorkflowManagementServer.GetProcessVersions() method instead.")]
        public void LoadProcessVersions(Object workflowManager)
        {
            try
            {
                WorkflowManagementServer wfMang = (WorkflowManagementServer)workflowManager;
                if (ProcID > 0)
                {
                    Processes procesess = new Processes();
                    object[] args = { (Int32)ProcID };
                    bool[] convert = { true };
                    if (convert[0])
                        ProcID = Convert.ToInt32(args[0]);

                    procesess = (Processes)wfMang.DoRemoteSessionCall("GetProcessVersions", args);

                    if (procesess != null)
                    {
                        this.Processes = procesess;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same pattern as LoadGroupPermissions, using the GetProcSetUserPermissions call. It runs
        /// when ProcID is above zero, sends ProcSetID, and wraps the single result in a new
        /// Permissions assigned to UserPermissions.
        /// </summary>
        [Obsolete("This method has been deprecated and will be removed from future versions. Use the WorkflowManagementServer.GetUserPermissions() method instead.")]
        public void LoadUserPermissions(object workflowManager)
        {
            try
            {
                WorkflowManagementServer wfMang = (WorkflowManagementServer)workflowManager;
                if (ProcID > 0)
                {

                    Permissions permissions = new Permissions();
                    ProcSetPermissions procSetUserPermission = new ProcSetPermissions();
                    object[] args = { (Int32)ProcSetID };
                    bool[] convert = { true };
                    if (convert[0])
                        ProcSetID = Convert.ToInt32(args[0]);
                    procSetUserPermission = (ProcSetPermissions)wfMang.DoRemoteSessionCall("GetProcSetUserPermissions", args);
                    permissions.Add(procSetUserPermission);
                    if (permissions != null)
                    {
                        this.UserPermissions = permissions;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        internal void SaveProcessVersions(ProcessVersions versions)
        {
        }
    }

    /// <summary>
    /// Implements IProcessSetConfig with two pairs of settings, each an int count with a TimeSpan.
    /// Values are stored as given with no validation, and a new instance holds zeros and
    /// TimeSpan.Zero.
    /// </summary>
    [Serializable()]
    public class ProcessSetConfiguration : IProcessSetConfig
    {
        private int _procInstCountLimit;
        private TimeSpan _procInstCountDuration;
        private int _actInstCountLimit;
        private TimeSpan _actInstCountDuration;

        public int ProcInstCountLimit
        {
            get { return _procInstCountLimit; }
            set { _procInstCountLimit = value; }
        }
        public TimeSpan ProcInstCountDuration
        {
            get { return _procInstCountDuration; }
            set { _procInstCountDuration = value; }
        }
        public int ActInstCountLimit
        {
            get { return _actInstCountLimit; }
            set { _actInstCountLimit = value; }
        }
        public TimeSpan ActInstCountDuration
        {
            get { return _actInstCountDuration; }
            set { _actInstCountDuration = value; }
        }
    }

    #endregion ProcessSets
}
