/*
 * Holds one notification setting as plain mutable values: a name, a process server folder path,
 * process, activity and event names, a Notify flag, and an optional custom policy mapping. The
 * seven-argument constructor is the only path that turns UseCustomNotification on; the other two
 * leave it false and PolicyMapping null. Dispose, called directly or reached through the
 * finalizer, nulls every string field and sets IsDisposed. After that the string properties return
 * null, while Notify and UseCustomNotification keep their values.
 */
using System;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.NotificationService
{
    public class NotificationItem : IDisposable
    {
        #region Private Field Members
        private string _name;
        private string _processserverfolderpath;
        private string _processname;
        private string _activityname;
        private string _eventname;
        private bool _notify;
        private bool _useCustomNotification;
        private string _policyMapping;
        private bool _isDisposed;
        #endregion

        #region Construction
        /// <summary>
        /// Chains to the six-argument constructor with empty strings and false, so the five string
        /// properties start as String.Empty rather than null.
        /// </summary>
        public NotificationItem()
            : this(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, false)
        {

        }

        /// <summary>
        /// Stores each argument exactly as given, with no null or empty check, so a null argument
        /// stays null.
        /// </summary>
        public NotificationItem(string name, string processserverfolderpath, string processname, string activityname, string eventname, bool notify)
        {
            Name = name;
            ProcessServerFolderPath = processserverfolderpath;
            ProcessName = processname;
            ActivityName = activityname;
            EventName = eventname;
            Notify = notify;
        }
        /// <summary>
        /// Sets UseCustomNotification to true whatever policyMapping holds, even null or an empty
        /// string.
        /// </summary>
        public NotificationItem(string name, string processserverfolderpath, string processname, string activityname, string eventname, bool notify, string policyMapping)
        {
            Name = name;
            ProcessServerFolderPath = processserverfolderpath;
            ProcessName = processname;
            ActivityName = activityname;
            EventName = eventname;
            Notify = notify;
            UseCustomNotification = true;
            PolicyMapping = policyMapping;
        }
        #endregion

        #region Properties
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string ProcessServerFolderPath
        {
            get { return _processserverfolderpath; }
            set { _processserverfolderpath = value; }
        }

        public string ProcessName
        {
            get { return _processname; }
            set { _processname = value; }
        }

        public string ActivityName
        {
            get { return _activityname; }
            set { _activityname = value; }
        }

        public string EventName
        {
            get { return _eventname; }
            set { _eventname = value; }
        }

        public bool Notify
        {
            get { return _notify; }
            set { _notify = value; }
        }

        public bool UseCustomNotification
        {
            get { return _useCustomNotification; }
            set { _useCustomNotification = value; }
        }

        public string PolicyMapping
        {
            get { return _policyMapping; }
            set { _policyMapping = value; }
        }
        #endregion

        #region Desctructor & Dispose
        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~NotificationItem()
        {
            Dispose(false);
            _isDisposed = true;
        }
        /// <summary>
        /// After the first call, _isDisposed makes later calls return at once; the flag is set only
        /// after the fields are cleared and finalization is suppressed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        /// <summary>
        /// Does not read disposing, so the Dispose path and the finalizer path clear the same
        /// strings; a subclass override replaces this clearing unless it calls base.Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _name = null;
            _processserverfolderpath = null;
            _processname = null;
            _activityname = null;
            _eventname = null;
            _policyMapping= null;
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
