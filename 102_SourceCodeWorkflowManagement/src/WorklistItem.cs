/*
 * Holds one worklist item as the workflow server reports it. That covers the IDs of its process
 * instance, activity, activity instance, destination and event, along with names, status, dates,
 * an actioner and, optionally, its users. Save and Load write and read the fields to an ArchiveX
 * in one fixed order. A presence flag comes before each of the nested Actioner and Users objects,
 * and the archive version gates the trailing fields. Users can also be fetched later from the
 * server through LoadWorklistRoleUsers. Static members give the resource name and the content of
 * the worklist filter XML.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace SourceCode.Workflow.Management
{
    [Serializable()]
    public class WorklistItem : Worklist.IArchiveXSerializable
    {
        private string _activityName;
        private string _activityDisplayName;
        private string _destination;
        private string _eventName;
        private string _folio;
        private int _id;
        private string _procName;
        private DateTime _startDate;
        private WorklistItem.WorklistStatus _status;
        private int _procInstID;
        private int _actID;
        private int _actInstID;
        private int _actInstDestID;
        private int _eventID;
        private string _actionName;
        private Actioner _actioner;
        private ProcessInstanceStatus _processInstanceStatus;
        private string _instructionField;
        /// <summary>
        /// Nullable so an unset due date can be told apart from a set one; the DueDate property
        /// reports an unset date as DateTime.MaxValue.
        /// </summary>
        private DateTime? _dueDate;

        public WorklistItem()
        {
            // An Actioner exists from the start, so Save writes one unless a caller sets it to
            // null.
            this.Actioner = new Actioner();
            // Starts empty rather than null, and stays so when an archive older than version 30 is
            // loaded.
            ActivityDisplayName = string.Empty;
        }
        public ProcessInstanceStatus ProcessInstanceStatus
        {
            get
            {
                return _processInstanceStatus;
            }
            set
            {
                _processInstanceStatus = value;
            }
        }

        public Actioner Actioner
        {
            get
            {
                return _actioner;
            }
            set
            {
                _actioner = value;
            }
        }

        public string ActionName
        {
            get
            {
                return _actionName;
            }
            set
            {
                _actionName = value;
            }
        }

        public int EventID
        {
            get
            {
                return _eventID;
            }
            set
            {
                _eventID = value;
            }
        }

        public int ActInstDestID
        {
            get
            {
                return _actInstDestID;
            }
            set
            {
                _actInstDestID = value;
            }
        }

        public int ActInstID
        {
            get
            {
                return _actInstID;
            }
            set
            {
                _actInstID = value;
            }
        }

        public int ActID
        {
            get
            {
                return _actID;
            }
            set
            {
                _actID = value;
            }
        }

        public int ProcInstID
        {
            get
            {
                return _procInstID;
            }
            set
            {
                _procInstID = value;
            }
        }

        public WorklistItem.WorklistStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
            }
        }

        public string ProcName
        {
            get
            {
                return _procName;
            }
            set
            {
                _procName = value;
            }
        }

        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Folio
        {
            get
            {
                return _folio;
            }
            set
            {
                _folio = value;
            }
        }

        public string EventName
        {
            get
            {
                return _eventName;
            }
            set
            {
                _eventName = value;
            }
        }

        public string Destination
        {
            get
            {
                return _destination;
            }
            set
            {
                _destination = value;
            }
        }

        public string ActivityName
        {
            get
            {
                return _activityName;
            }
            set
            {
                _activityName = value;
            }
        }

        public string ActivityDisplayName
        {
            get
            {
                return _activityDisplayName;
            }
            set
            {
                _activityDisplayName = value;
            }
        }

        public static string FilterXML
        {
            get
            {
                return Resources.WorklistFilters.ToString();
            }
        }

        /// <summary>
        /// Returns the manifest resource name of the worklist filter XML that
        /// GetManifestResourceStream opens.
        /// </summary>
        public static string GetAssemblyName()
        {
            return "SourceCode.Workflow.Management.WorklistCriteria.Xml.Filters.xml";
        }

        public static string AssemblyName
        {
            get
            {
                return GetAssemblyName();
            }
        }

        /// <summary>
        /// Null until filled from an archive or by LoadWorklistRoleUsers.
        /// </summary>
        public WorklistUsers Users
        {
            get;
            set;
        }

        public string InstructionField
        {
            get
            {
                return this._instructionField;
            }
            internal set
            {
                _instructionField = value;
            }
        }

        public DateTime DueDate
        {
            get
            {
                // An unset due date reads as DateTime.MaxValue, which compares later than or equal
                // to any date that has been set.
                if (!_dueDate.HasValue)
                    return DateTime.MaxValue;
                return _dueDate.Value;
            }
            internal set
            {
                _dueDate = value;
            }
        }

        /// <summary>
        /// Replaces Users with whatever the server returns for this item's ProcInstID, ActInstID
        /// and Destination, so those three must be set before the call.
        /// </summary>
        public void LoadWorklistRoleUsers(WorkflowManagementServer workflowManager)
        {
            Users = workflowManager.GetWorklistUsers(ProcInstID, ActInstID, Destination);
        }
        public static Stream GetManifestResourceStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(GetAssemblyName());
        }

        public void Load(SourceCode.Serialization.ArchiveX ar)
        {
            // Must mirror Save exactly, because the order of reads here is the order of the values
            // in the archive.
            ProcessInstanceStatus = (ProcessInstanceStatus)ar.GetByte();
            bool isActionerExists = ar.GetBool();
            // When the flag is false, the Actioner made by the constructor stays in place: an item
            // saved with a null Actioner loads back with an empty one.
            if (isActionerExists)
            {
                Actioner = new Actioner();
                Actioner.Load(ar);
            }
            ActionName = ar.GetString();
            EventID = ar.GetInt32();
            ActInstDestID = ar.GetInt32();
            ActInstID = ar.GetInt32();
            ActID = ar.GetInt32();
            ProcInstID = ar.GetInt32();
            Status = (WorklistItem.WorklistStatus)ar.GetByte();
            StartDate = ar.GetDateTime();
            ProcName = ar.GetString();
            ID = ar.GetInt32();
            Folio = ar.GetString();
            EventName = ar.GetString();
            this.Destination = ar.GetString();
            ActivityName = ar.GetString();
            // Users is replaced only when the flag is true; otherwise it keeps its current value,
            // which is null on a new item.
            bool isUsersExists = ar.GetBool();
            if (isUsersExists)
            {
                Users = new WorklistUsers();
                Users.Load(ar);
            }
            // The archive version gates the trailing fields. An archive of version 31, for
            // example, carries ActivityDisplayName and InstructionField but no due date, so
            // DueDate stays unset and reads as MaxValue.
            sbyte version = ar.Version;
            if (version >= 30)
            {
                ActivityDisplayName = ar.GetString();
            }
            if (version >= 31)
            {
                InstructionField = ar.GetString();
            }
            if (version >= 50)
            {
                // The kind is forced to Unspecified, so a value stored with UTC or Local kind
                // comes back without that mark.
                DueDate = DateTime.SpecifyKind(ar.GetDateTime(), DateTimeKind.Unspecified);
            }
        }
        public void Save(SourceCode.Serialization.ArchiveX ar)
        {
            // Writer side of the layout that Load reads; the archive's version decides which
            // trailing fields are written, so writer and reader must use the same version.
            ar.AddByte((byte)ProcessInstanceStatus);
            if (Actioner != null)
            {
                ar.AddBool(true);
                Actioner.Save(ar);
            }
            else
            {
                ar.AddBool(false);
            }

            ar.AddString(ActionName);
            ar.AddInt32(EventID);
            ar.AddInt32(ActInstDestID);
            ar.AddInt32(ActInstID);
            ar.AddInt32(ActID);
            ar.AddInt32(ProcInstID);
            ar.AddByte((Byte)Status);
            ar.AddDateTime(StartDate);
            ar.AddString(ProcName);
            ar.AddInt32(ID);
            ar.AddString(Folio);
            ar.AddString(EventName);
            ar.AddString(this.Destination);
            ar.AddString(ActivityName);
            if (Users != null)
            {
                ar.AddBool(true);
                Users.Save(ar);
            }
            else
            {
                ar.AddBool(false);
            }

            sbyte version = ar.Version;
            if (version >= 30)
                ar.AddString(ActivityDisplayName);
            if (version >= 31)
                ar.AddString(InstructionField);
            // Writes the DueDate property, so an unset date goes out as DateTime.MaxValue and
            // comes back as a set date with that value.
            if (version >= 50)
                ar.AddDateTime(DueDate);
        }

        /// <summary>
        /// Declared out of numeric order; the values are Available 0, Open 1, Allocated 2, Sleep 3
        /// and Completed 4, and each travels as a single byte.
        /// </summary>
        public enum WorklistStatus : byte
        {
            Allocated = 2,
            Available = 0,
            Open = 1,
            Sleep = 3,
            Completed = 4
        }

        /// <summary>
        /// Column positions 0 to 15 for worklist rows; the numbers differ from the order in which
        /// Save writes the fields.
        /// </summary>
        public enum Columns : byte
        {
            ActivityName = 0
            , Destination = 1
            , EventName = 2
            , Folio = 3
            , ID = 4
            , ProcName = 5
            , StartDate = 6
            , ProcInstID = 7
            , ActID = 8
            , ActInstID = 9
            , ActInstDestID = 10
            , EventID = 11
            , Status = 12
            , ProcessStatus = 13
            , ActionerType = 14
            , ActivityDisplayName = 15
        }
    }
}
