namespace SourceCode.Workflow.Management
{
    /// <summary>
    /// Represents the database connection details of a log server.
    /// </summary>
    public class LogServer
    {
        /// <summary>
        /// The first group describes the main database, the second the log database; each has its
        /// own Windows-authentication flag.
        /// </summary>
        private string _dbName;
        /// <summary>
        /// Passwords are held as plain strings in memory.
        /// </summary>
        private string _dbPassword;
        private string _dbServer;
        private string _dbUser;
        /// <summary>
        /// No property exposes this flag, so it stays false.
        /// </summary>
        private bool _dbUseWinAuth;
        private string _logDbName;
        private string _logDbPassword;
        private string _logDbUser;
        private bool _logDbUseWinAuth;
        private string _logDbServer;

        /// <summary>
        /// Gets or sets the log DB server.
        /// </summary>
        /// <value>The log DB server.</value>
        public string LogDBServer
        {
            // Plain settings with no validation; null is allowed for every string.
            get { return _logDbServer; }
            set { _logDbServer = value; }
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
            set { _logDbPassword = value; }
        }

        /// <summary>
        /// Gets or sets the log DB name.
        /// </summary>
        /// <value>The log DB name.</value>
        public string LogDBName
        {
            get { return _logDbName; }
            set { _logDbName = value; }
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
    }
}
