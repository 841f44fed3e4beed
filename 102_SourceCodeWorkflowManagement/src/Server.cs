namespace SourceCode.Workflow.Management
{
    using System;
    using System.Dynamic;
    using System.Web;

    /// <summary>
    /// Represents a <see cref="WorkflowManagementServer"/> instance.
    /// </summary>
    [Serializable]
    public class Server
    {
        /// <summary>
        /// Settings holder; apart from the constructor and the members below, every property stores
        /// and returns its field unchanged.
        /// </summary>
        private bool _adminRights;
        private bool _allowAnonymous;
        private string _cpuConfig;
        private string _dbName;
        private string _dbPassword;
        private string _dbServer;
        private string _dbUser;
        private bool _dbUseWinAuth;
        private string _frameworkVersion;
        private int _ipcRetryCount;
        private int _ipcRetryInterval;
        private string _licenseKey;
        private string _logDbName;
        private string _logDbPassword;
        private string _logDbUser;
        private bool _logDbUseWinAuth;
        private string _loggedOnUser;
        private bool _managedUsersEnableForWorklist;
        private string _name;
        private byte _numberOfProcessors;
        private int _numberOfUsers;
        private string _port;
        private DateTime _serverExpiryDate;
        private int _serverID;
        /// <summary>
        /// Written by the obsolete SystemKey setter but never read back.
        /// </summary>
        private string _systemKey;
        private int _threadPoolingCount;
        private string _threadPoolingPriority;
        private bool _trace;
        private string _traceFile;
        private string _umAssembly;
        private string _umData;
        private string _umName;
        private string _umType;
        private string _logDbServer;
        private int _worklistRemove;
        private string _defaultPlatform;
        private ServerDataSources _dataSources;
        private bool _dynamicQueues;
        /// <summary>
        /// Defaults to Server, the only value the enum defines; only code in this assembly can
        /// change it.
        /// </summary>
        private LICENSETYPEENUM _licenseType = LICENSETYPEENUM.Server;
        private bool _useLocalServiceAccount;
        private string _serviceUserName;
        private string _servicePassword;
        private int _logThreadPoolingCount;
        private string _logThreadPoolingPriority;
        private string _threadPooling;
        private int _ipcThreadPoolingCount;
        private string _ipcThreadPoolingPriority;

        /// <summary>
        /// Gets or sets the service password.
        /// </summary>
        /// <value>The service password.</value>
        public string ServicePassword
        {
            get { return _servicePassword; }
            set { _servicePassword = value; }
        }

        /// <summary>
        /// Gets or sets the name of the service user.
        /// </summary>
        /// <value>The name of the service user.</value>
        public string ServiceUserName
        {
            get { return _serviceUserName; }
            set { _serviceUserName = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to use the Local Service Account credentials.
        /// </summary> 
        /// <value><c>true</c> if the Local Service account credentials are used; otherwise, <c>false</c>.</value>
        public bool UseLocalServiceAccount
        {
            get { return _useLocalServiceAccount; }
            set { _useLocalServiceAccount = value; }
        }

        /// <summary>
        /// Gets and sets the license type the server was installed with.
        /// </summary>
        public LICENSETYPEENUM LicenseType
        {
            get { return _licenseType; }
            // Internal setter keeps callers outside the assembly from changing the reported
            // license type.
            internal set { _licenseType = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [dynamic queues].
        /// </summary>
        /// <value><c>true</c> if [dynamic queues]; otherwise, <c>false</c>.</value>
        public bool DynamicQueues
        {
            get { return _dynamicQueues; }
            set { _dynamicQueues = value; }
        }

        /// <summary>
        /// Gets or sets the data sources.
        /// </summary>
        /// <value>The data sources.</value>
        public ServerDataSources DataSources
        {
            // Created by the constructor but can be set to null by callers.
            get { return _dataSources; }
            set { _dataSources = value; }
        }

        /// <summary>
        /// Gets or sets the default platform.
        /// </summary>
        /// <value>The default platform.</value>
        public string DefaultPlatform
        {
            get { return _defaultPlatform; }
            set { _defaultPlatform = value; }
        }

        /// <summary>
        /// Gets or sets the worklist remove.
        /// </summary>
        /// <value>The worklist remove.</value>
        [Obsolete("Property has been deprecated and is no longer in use.", false)]
        public int WorklistRemove
        {
            // Obsolete yet still stores and returns its value, unlike the other obsolete members.
            get { return _worklistRemove; }
            set { _worklistRemove = value; }
        }


        /// <summary>
        /// Gets or sets the log DB server.
        /// </summary>
        /// <value>The log DB server.</value>
        public string LogDBServer
        {
            get { return _logDbServer; }
            set { _logDbServer = value; }
        }


        /// <summary>
        /// Gets or sets the UM type.
        /// </summary>
        /// <value>The UM type.</value>
        public string UMType
        {
            get { return _umType; }
            set { _umType = value; }
        }

        /// <summary>
        /// Gets or sets the name of the UM.
        /// </summary>
        /// <value>The name of the UM.</value>
        public string UMName
        {
            get { return _umName; }
            set { _umName = value; }
        }

        /// <summary>
        /// Gets or sets the UM data.
        /// </summary>
        /// <value>The UM data.</value>
        public string UMData
        {
            get { return _umData; }
            set { _umData = value; }
        }

        /// <summary>
        /// Gets or sets the UM assembly.
        /// </summary>
        /// <value>The UM assembly.</value>
        public string UMAssembly
        {
            get { return _umAssembly; }
            set { _umAssembly = value; }
        }

        /// <summary>
        /// Gets or sets the trace file path.
        /// </summary>
        /// <value>The trace file path.</value>
        public string TraceFile
        {
            get { return _traceFile; }
            set { _traceFile = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Server"/> is trace.
        /// </summary>
        /// <value><c>true</c> if trace; otherwise, <c>false</c>.</value>
        public bool Trace
        {
            get { return _trace; }
            set { _trace = value; }
        }    

        /// <summary>
        /// Gets or sets the thread pooling priority.
        /// </summary>
        /// <value>The thread pooling priority.</value>
        public string ThreadPoolingPriority
        {
            get { return _threadPoolingPriority; }
            set { _threadPoolingPriority = value; }
        }

        /// <summary>
        /// Gets or sets the thread pooling count.
        /// </summary>
        /// <value>The thread pooling count.</value>
        public int ThreadPoolingCount
        {
            get { return _threadPoolingCount; }
            set { _threadPoolingCount = value; }
        }

        /// <summary>
        /// Gets or sets the server ID.
        /// </summary>
        /// <value>The server ID.</value>
        public int ServerID
        {
            get { return _serverID; }
            set { _serverID = value; }
        }

        /// <summary>
        /// Gets or sets the server expiry date.
        /// </summary>
        /// <value>The server expiry date.</value>
        public DateTime ServerExpiryDate
        {
            // An unset date reads as DateTime.MinValue.
            get { return _serverExpiryDate; }
            set { _serverExpiryDate = value; }
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public string Port
        {
            // Held as a string, so no numeric range is enforced.
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Gets or sets the number of users.
        /// </summary>
        /// <value>The number of users.</value>
        public int NumberOfUsers
        {
            get { return _numberOfUsers; }
            set { _numberOfUsers = value; }
        }

        /// <summary>
        /// Gets or sets the number of processors.
        /// </summary>
        /// <value>The number of processors.</value>
        public byte NumberOfProcessors
        {
            // A byte caps the stored value at 255.
            get { return _numberOfProcessors; }
            set { _numberOfProcessors = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [managed users enable for worklist].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [managed users enable for worklist]; otherwise, <c>false</c>.
        /// </value>
        public bool ManagedUsersEnableForWorklist
        {
            get { return _managedUsersEnableForWorklist; }
            set { _managedUsersEnableForWorklist = value; }
        }

        /// <summary>
        /// Gets or sets the logged on user.
        /// </summary>
        /// <value>The logged on user.</value>
        public string LoggedOnUser
        {
            get { return _loggedOnUser; }
            set { _loggedOnUser = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [log DB use win auth].
        /// </summary>
        /// <value><c>true</c> if [log DB use win auth]; otherwise, <c>false</c>.</value>
        public bool LogDBUseWinAuth
        {
            get { return _logDbUseWinAuth; }
            set { _logDbUseWinAuth = value; }
        }

        /// <summary>
        /// Gets or sets the log DB user.
        /// </summary>
        /// <value>The log DB user.</value>
        public string LogDBUser
        {
            get { return _logDbUser; }
            set { _logDbUser = value; }
        }

        /// <summary>
        /// Gets or sets the log DB password.
        /// </summary>
        /// <value>The log DB password.</value>
        public string LogDBPassword
        {
            get { return _logDbPassword; }
            // Passwords are held as plain strings.
            set { _logDbPassword = value; }
        }

        /// <summary>
        /// Gets or sets the name of the log DB.
        /// </summary>
        /// <value>The name of the log DB.</value>
        public string LogDBName
        {
            get { return _logDbName; }
            set { _logDbName = value; }
        }

        /// <summary>
        /// Gets or sets the license key.
        /// </summary>
        /// <value>The license key.</value>
        public string LicenseKey
        {
            get { return _licenseKey; }
            set { _licenseKey = value; }
        }

        /// <summary>
        /// Gets or sets the IPC retry interval.
        /// </summary>
        /// <value>The IPC retry interval.</value>
        public int IPCRetryInterval
        {
            // Units and range are not checked here.
            get { return _ipcRetryInterval; }
            set { _ipcRetryInterval = value; }
        }

        /// <summary>
        /// Gets or sets the IPC retry count.
        /// </summary>
        /// <value>The IPC retry count.</value>
        public int IPCRetryCount
        {
            get { return _ipcRetryCount; }
            set { _ipcRetryCount = value; }
        }

        /// <summary>
        /// Gets or sets the system key.
        /// </summary>
        /// <value>The system key.</value>
        [Obsolete("Property has been deprecated and is no longer in use.", false)]
        public string SystemKey
        {
            // Always returns null whatever was set; the setter stores into a field nothing reads.
            get { return null; }
            set { _systemKey = value; }
        }

        /// <summary>
        /// Gets or sets the framework version.
        /// </summary>
        /// <value>The framework version.</value>
        public string FrameworkVersion
        {
            get { return _frameworkVersion; }
            set { _frameworkVersion = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [DB use win auth].
        /// </summary>
        /// <value><c>true</c> if [DB use win auth]; otherwise, <c>false</c>.</value>
        public bool DBUseWinAuth
        {
            get { return _dbUseWinAuth; }
            set { _dbUseWinAuth = value; }
        }

        /// <summary>
        /// Gets or sets the DB user.
        /// </summary>
        /// <value>The DB user.</value>
        public string DBUser
        {
            get { return _dbUser; }
            set { _dbUser = value; }
        }

        /// <summary>
        /// Gets or sets the DB server.
        /// </summary>
        /// <value>The DB server.</value>
        public string DBServer
        {
            get { return _dbServer; }
            set { _dbServer = value; }
        }

        /// <summary>
        /// Gets or sets the DB password.
        /// </summary>
        /// <value>The DB password.</value>
        public string DBPassword
        {
            get { return _dbPassword; }
            set { _dbPassword = value; }
        }

        /// <summary>
        /// Gets or sets the name of the DB.
        /// </summary>
        /// <value>The name of the DB.</value>
        public string DBName
        {
            get { return _dbName; }
            set { _dbName = value; }
        }

        /// <summary>
        /// Gets or sets the CPU config.
        /// </summary>
        /// <value>The CPU config.</value>
        public string CPUConfig
        {
            get { return _cpuConfig; }
            set { _cpuConfig = value; }
        }

        /// <summary>
        /// Gets or sets the allow anonymous.
        /// </summary>
        /// <value>The allow anonymous.</value>
        public bool AllowAnonymous
        {
            get { return _allowAnonymous; }
            set { _allowAnonymous = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [admin rights].
        /// </summary>
        /// <value><c>true</c> if [admin rights]; otherwise, <c>false</c>.</value>
        public bool AdminRights
        {
            get { return _adminRights; }
            set { _adminRights = value; }
        }

        /// <summary>
        /// Gets or sets the IPC thread pooling priority.
        /// </summary>
        /// <value>The IPC thread pooling priority.</value>
        [Obsolete("Property has been deprecated and is no longer in use.", false)]
        public string IPCThreadPoolingPriority { get { return null; } set { _ipcThreadPoolingPriority = value; } }

        /// <summary>
        /// Gets or sets the IPC thread pooling count.
        /// </summary>
        /// <value>The IPC thread pooling count.</value>
        [Obsolete("Property has been deprecated and is no longer in use.", false)]
        public int IPCThreadPoolingCount { get { return 0; } set { _ipcThreadPoolingCount = value; } }

        /// <summary>
        /// Gets or sets the log thread pooling priority.
        /// </summary>
        /// <value>The log thread pooling priority.</value>
        [Obsolete("Property has been deprecated and is no longer in use.", false)]
        public string LogThreadPoolingPriority { get { return null; } set { _logThreadPoolingPriority = value; } }

        /// <summary>
        /// Gets or sets the log thread pooling count.
        /// </summary>
        /// <value>The log thread pooling count.</value>
        [Obsolete("Property has been deprecated and is no longer in use.", false)]
        public int LogThreadPoolingCount { get { return 0; } set { _logThreadPoolingCount = value; } }

        /// <summary>
        /// Gets or sets the thread pooling.
        /// </summary>
        /// <value>The thread pooling.</value>
        [Obsolete("Property has been deprecated and is no longer in use.", false)]
        public string ThreadPooling { get { return null; } set { _threadPooling = value; } }

        /// <summary>
        /// Intializes a new instance of the Server object
        /// </summary>
        public Server()
        {
            // Ensures DataSources is non-null on a new instance.
            DataSources = new ServerDataSources();
        }

        /// <summary>
        /// Defines the various license types supported
        /// </summary>
        public enum LICENSETYPEENUM
        {
            /// <summary>
            /// Server License
            /// </summary>
            Server = 0
        }
    }
}
