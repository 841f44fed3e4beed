/*
 * Holds one activity instance record from the workflow log: identifiers, names, dates, priority,
 * status, durations, and the process-level and activity-level data and XML field sets. It runs no
 * query. The constructors only keep the connection settings, and every value is set and read
 * through plain properties.
 */
using System;
using System.Data.SqlClient;
using SourceCode.Data;
using SourceCode.Data.DacClient;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityInstance
    {
        /// <summary>
        /// Workflow log connection settings supplied at construction.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        private int _actInstID;
        private string _name;
        private string _activityDisplayName;
        /// <summary>
        /// DateTime is a value type, so until assigned these dates hold DateTime.MinValue, just as
        /// the int fields hold 0.
        /// </summary>
        private DateTime _startDate;
        private DateTime _finishDate;
        private string _priority;
        private string _status;
        /// <summary>
        /// Durations are stored as plain integers; no unit or conversion is applied in this class.
        /// </summary>
        private int _expectedDuration;
        private int _duration;
        private int _procInstID;
        /// <summary>
        /// Process-level and activity-level fields are kept in separate DataFields and XMLFields
        /// members, and each is null until set.
        /// </summary>
        private DataFields _procDataFields;
        private DataFields _actDataFields;
        private XMLFields _procXMLFields;
        private XMLFields _actXMLFields;

        /// <summary>
        /// Builds DacSettings from the connection string through HelperFunctions, then chains to
        /// the settings constructor.
        /// </summary>
        public ActivityInstance(string workflowLogConnectionString):this(HelperFunctions.CreateDacSettings(workflowLogConnectionString)){}
        public ActivityInstance(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public XMLFields ActivityXMLFields
        {
            get { return _actXMLFields; }
            set { _actXMLFields = value; }
        }
        public XMLFields ProcessXMLFields
        {
            get { return _procXMLFields; }
            set { _procXMLFields = value; }
        }
        public DataFields ActivityDataFields
        {
            get { return _actDataFields; }
            set { _actDataFields = value; }
        }
        public DataFields ProcessDataFields
        {
            get { return _procDataFields; }
            set { _procDataFields = value; }
        }
        public Int32 ProcessInstanceID
        {
            get { return _procInstID; }
            set { _procInstID = value; }
        }
        public Int32 Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        public Int32 ExpectedDuration
        {
            get { return _expectedDuration; }
            set { _expectedDuration = value; }
        }
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }
        public string Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }
        public DateTime FinishDate
        {
            get { return _finishDate; }
            set { _finishDate = value; }
        }
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }
        /// <summary>
        /// ActivityName is backed by _name and is kept apart from the separate display name below.
        /// </summary>
        public string ActivityName
        {
            get { return _name; }
            set { _name = value; }
        }
        public string ActivityDisplayName
        {
            get { return _activityDisplayName; }
            set { _activityDisplayName = value; }
        }
        public Int32 ActivityInstanceID
        {
            get { return _actInstID; }
            set { _actInstID = value; }
        }
    }
}
