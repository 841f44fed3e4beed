using System.Linq;

namespace SourceCode.WebDesigner.Logging
{
    /// <summary>
    /// Normal .net logger only takes accepts a string, whilst in this circumstance
    /// we need more metadata than that.
    /// </summary>
    public class SessionLogInfo
    {
        bool _attemptedToCreateNewWorkflow;
        /// <summary>
        /// Did this session chose to create a new workflow?.
        /// </summary>
        /// <value><c>true</c> if [attempted to create new workflow]; otherwise, <c>false</c>.</value>
        public bool AttemptedToCreateNewWorkflow
        {
            get { return _attemptedToCreateNewWorkflow; }
            // Every setter here ignores the value while logging is disabled, so reads then return
            // the default rather than what was assigned.
            set { if (Logger.GetLogger().IsEnabled()) { _attemptedToCreateNewWorkflow = value; } }
        }

        bool _newlyCreatedWorkflow;

        /// <summary>
        /// Whether or not this session created a new workflow.
        /// A workflow can be created and subsequently saved, for this property to be true, that requires that 
        /// the call to OpenProcess returned a workflow directly from legacy code.
        /// </summary>
        /// <value><c>true</c> if [newly created workflow]; otherwise, <c>false</c>.</value>
        public bool NewlyCreatedWorkflow
        {
            get { return _newlyCreatedWorkflow; }
            set { if (Logger.GetLogger().IsEnabled()) { _newlyCreatedWorkflow = value; } }
        }

        bool _attemptedToLoadWorkflow;
        /// <summary>
        /// Gets or sets a value indicating whether [attempted to load workflow]. In reality this means, loaded workflow status.
        /// </summary>
        /// <value><c>true</c> if [attempted to load workflow]; otherwise, <c>false</c>.</value>
        public bool AttemptedToLoadWorkflow
        {
            get { return _attemptedToLoadWorkflow; }
            set { if (Logger.GetLogger().IsEnabled()) { _attemptedToLoadWorkflow = value; } }
        }

        bool _loadedWorkflow;
        /// <summary>
        /// Gets or sets a value indicating whether [loaded workflow].
        /// </summary>
        /// <value><c>true</c> if [loaded workflow]; otherwise, <c>false</c>.</value>
        public bool LoadedWorkflow
        {
            get { return _loadedWorkflow; }
            set { if (Logger.GetLogger().IsEnabled()) { _loadedWorkflow = value; } }
        }

        bool _loadFromCollaborationDB;

        /// <summary>
        /// Gets or sets a value indicating whether [load from collaboration DB].
        /// </summary>
        /// <value><c>true</c> if [load from collaboration DB]; otherwise, <c>false</c>.</value>
        public bool LoadFromCollaborationDB
        {
            get { return _loadFromCollaborationDB; }
            set { if (Logger.GetLogger().IsEnabled()) { _loadFromCollaborationDB = value; } }
        }

        bool _loadFromProcessDB;

        /// <summary>
        /// Gets or sets a value indicating whether [load from process DB].
        /// </summary>
        /// <value><c>true</c> if [load from process DB]; otherwise, <c>false</c>.</value>
        public bool LoadFromProcessDB
        {
            get { return _loadFromProcessDB; }
            set { if (Logger.GetLogger().IsEnabled()) { _loadFromProcessDB = value; } }
        }

        int _saveCount;
        /// <summary>
        /// Gets or sets the save count (only applicable when some user has the workflow open).
        /// </summary>
        /// <value>The save count.</value>
        public int SaveCount
        {
            get { return _saveCount; }
            // The counts are not synchronised; concurrent increments from several connections can
            // lose updates.
            set { if (Logger.GetLogger().IsEnabled()) { _saveCount = value; } }
        }

        int _connectionCount;

        /// <summary>
        /// Gets or sets the connection count.
        /// </summary>
        /// <value>The connection count.</value>
        public int ConnectionCount
        {
            get { return _connectionCount; }
            set { if (Logger.GetLogger().IsEnabled()) { _connectionCount = value; } }
        }

        int _disconnectCount;
        /// <summary>
        /// Gets or sets the disconnect count.
        /// </summary>
        /// <value>The disconnect count.</value>
        public int DisconnectCount
        {
            get { return _disconnectCount; }
            set { if (Logger.GetLogger().IsEnabled()) { _disconnectCount = value; } }
        }

        int _reconnectCount;
        /// <summary>
        /// Gets or sets the reconnect count.
        /// </summary>
        /// <value>The reconnect count.</value>
        public int ReconnectCount
        {
            get { return _reconnectCount; }
            set { if (Logger.GetLogger().IsEnabled()) { _reconnectCount = value; } }
        }

        string _connectionId;
        /// <summary>
        /// Gets or sets the connection id.
        /// </summary>
        /// <value>The connection id.</value>
        public string ConnectionId
        {
            get { return _connectionId; }
            set { if (Logger.GetLogger().IsEnabled()) { _connectionId = value; } }
        }

        string _userName;
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get { return _userName; }
            set { if (Logger.GetLogger().IsEnabled()) { _userName = value; } }
        }

        bool _instructionsProcessed;
        /// <summary>
        /// Gets or sets the instructions processed.
        /// </summary>
        /// <value>The instructions processed.</value>
        public bool InstructionsProcessed
        {
            get { return _instructionsProcessed; }
            set { if (Logger.GetLogger().IsEnabled()) { _instructionsProcessed = value; } }
        }

        int _userCount;
        /// <summary>
        /// Gets or sets the user count.
        /// </summary>
        /// <value>The user count.</value>
        public int UserCount
        {
            get { return _userCount; }
            set { if (Logger.GetLogger().IsEnabled()) { _userCount = value; } }
        }
        string _processName;
        public string ProcessName
        {
            get { return _processName; }
            set { if (Logger.GetLogger().IsEnabled()) { _processName = value; } }
        }
        string _solutionId;
        /// <summary>
        /// Kept only when logging is on; SessionMessage does not include it.
        /// </summary>
        public string SolutionId
        {
            get { return _solutionId; }
            set { if (Logger.GetLogger().IsEnabled()) { _solutionId = value; } }
        }
    }
}
