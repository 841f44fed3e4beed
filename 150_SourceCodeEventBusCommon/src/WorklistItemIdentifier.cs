/*
 * Identifies a worklist item by process server folder path, process name, activity name and event
 * name, with an optional data string and an add flag, all mutable through properties.
 */
using System;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Summary description for WorklistItemIdentifier.
    /// </summary>
    [Serializable]
    public class WorklistItemIdentifier
    {
        private string _processServerFolderPath;
        private string _processName;
        private string _activityName;
        private string _eventName;
        private string _data;
        private bool _add;

        public string ProcessServerFolderPath
        { get { return _processServerFolderPath; } set { _processServerFolderPath = value; } }
        public string ProcessName
        { get { return _processName; } set { _processName = value; } }
        public string ActivityName
        { get { return _activityName; } set { _activityName = value; } }
        public string EventName
        { get { return _eventName; } set { _eventName = value; } }
        public string Data
        { get { return _data; } set { _data = value; } }
        /// <summary>
        /// Stored and returned as given; nothing in this class reads it.
        /// </summary>
        public bool Add
        { get { return _add; } set { _add = value; } }

        /// <summary>
        /// Chains to the full constructor with Data set to an empty string, so Data is never null
        /// when built through this overload.
        /// </summary>
        public WorklistItemIdentifier(string processServerFolderPath, string processName, string activityName, string eventName, bool add)
            : this(processServerFolderPath, processName, activityName, eventName, "", add)
        {
        }

        /// <summary>
        /// Stores every argument unchanged; null strings are accepted and no field is checked.
        /// </summary>
        public WorklistItemIdentifier(string processServerFolderPath, string processName, string activityName, string eventName, string data, bool add)
        {
            _processServerFolderPath = processServerFolderPath;
            _processName = processName;
            _activityName = activityName;
            _eventName = eventName;
            _data = data;
            _add = add;
        }
    }
}
