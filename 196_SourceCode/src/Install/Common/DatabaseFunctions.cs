/*
 * Checks and prepares SQL Server databases for an install. It builds and parses connection
 * strings, and probes servers for connectivity, role membership, version and collation. It also
 * reads values from a _Setting table and hands script files to SQLExecuter. DBConnection carries
 * the server, database, credentials and derived connection strings, and most of its setters clear
 * Valid. ValidDBconnections is the main path: it tests the initial server, then rebuilds each
 * configured database's RuntimeDbInfo on that server and checks existence or create rights, type
 * GUID, stored version and read-only state, in that order. Static helpers share a command timeout,
 * a fake-Azure flag and a cache of @@VERSION text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.IO;

namespace SourceCode.Install.Common
{
    /// <summary>
    /// Apart from the static helpers, an instance adds only the Dbexception message written by
    /// TestServerConnection and a constructor that changes the shared timeout.
    /// </summary>
    public class DatabaseFunctions
    {
        /// <summary>
        /// When true, IsAzure answers true for every connection unless the caller passes
        /// ignoreFakeAzure. That sends ValidDBconnections, ValidDBType, ValidDBVersion,
        /// CheckSqlVersion and IsHostServerDatabase down their Azure branches.
        /// </summary>
        public static bool FakeAzure;
        private static Dictionary<string, string> CachedVersions;
        /// <summary>
        /// Command timeout in seconds, 7200 by default, used by most queries in this class. Because
        /// it is static, constructing an instance with a timeout changes it for every later static
        /// call too.
        /// </summary>
        private static int _sqlTimeout = 7200;

        /// <summary>
        /// Overwrites the shared static timeout rather than storing a per-instance value.
        /// </summary>
        public DatabaseFunctions(int sqlTimeout)
        {
            _sqlTimeout = sqlTimeout;
        }

        public DatabaseFunctions()
        {
        }

        /// <summary>
        /// Result codes returned by ValidDBconnections and HasRightsToCreateNewDatabase. SUCCESS is
        /// the only passing value, and each check returns the code for the first failure it meets.
        /// </summary>
        public enum CONNECTION
        {
            SUCCESS,
            WRONG_DB_TYPE,
            WRONG_DB_VERSION,
            NO_SQL_CONNECTION,
            NO_CREATOR_RIGHTS,
            NO_SECURITY_RIGHTS,
            WRONG_SQL_VERSION,
            READ_ONLY,
        }

        /// <summary>
        /// Because this is a struct, a copy handed to a method such as GetDBConnectionString is
        /// changed only inside that method. Callers must keep the returned value or reassign the
        /// struct to see any change.
        /// </summary>
        public struct DBConnection
        {
            private string _additionalArgs;
            private string _connectionString;
            private string _databaseName;
            private string _masterConnectionString;
            private string _password;
            private string _server;
            private string _type;
            private string _username;
            /// <summary>
            /// Cleared by every setter except those of Type and Valid, so any change to names,
            /// credentials, server or connection strings marks the details as untested.
            /// </summary>
            private bool _valid;
            private string _winArgs;
            private bool _winAuth;

            public string AdditionalArgs
            {
                get
                {
                    return _additionalArgs;
                }

                set
                {
                    _additionalArgs = value;
                    _valid = false;
                }
            }

            public string ConnectionString
            {
                get
                {
                    return _connectionString;
                }

                set
                {
                    Classes.SC_Trace.Write("Connection string changed.");
                    _connectionString = value;
                    _valid = false;
                }
            }

            public string DatabaseName
            {
                get
                {
                    return _databaseName;
                }

                set
                {
                    _databaseName = value;
                    _valid = false;
                }
            }

            public string MasterConnectionString
            {
                get
                {
                    return _masterConnectionString;
                }

                set
                {
                    _masterConnectionString = value;
                    _valid = false;
                }
            }

            public string Password
            {
                get
                {
                    return _password;
                }

                set
                {
                    _password = value;
                    _valid = false;
                }
            }

            public string Server
            {
                get
                {
                    return _server;
                }

                set
                {
                    _server = value;
                    _valid = false;
                    // Only once both the master string and the database name are known does a new
                    // server rebuild ConnectionString. The master string is parsed, its server and
                    // catalog are replaced, and GetDBConnectionString formats the result.
                    // GetDBConnectionInfo assigns Server before MasterConnectionString, so its
                    // first assignment changes only the field.
                    if (_masterConnectionString != null && _databaseName != null)
                    {
                        var connInfo = GetDBConnectionInfo(_masterConnectionString);
                        connInfo.Server = _server;
                        connInfo.DatabaseName = _databaseName;
                        _connectionString = GetDBConnectionString(connInfo);
                    }
                }
            }

            /// <summary>
            /// Type is the one descriptive property whose change leaves Valid as it was.
            /// </summary>
            public string Type
            {
                get
                {
                    return _type;
                }

                set
                {
                    _type = value;
                }
            }

            public string Username
            {
                get
                {
                    return _username;
                }

                set
                {
                    _username = value;
                    _valid = false;
                }
            }

            /// <summary>
            /// Methods in this class only ever set this to false.
            /// </summary>
            public bool Valid
            {
                get
                {
                    return _valid;
                }

                set
                {
                    _valid = value;
                }
            }

            public string WinArgs
            {
                get
                {
                    return _winArgs;
                }

                set
                {
                    _winArgs = value;
                    _valid = false;
                }
            }

            public bool WinAuth
            {
                get
                {
                    return _winAuth;
                }

                set
                {
                    _winAuth = value;
                    _valid = false;
                }
            }
        }

        #region " Variables "

        /// <summary>
        /// Holds the message of the last connection failure seen by TestServerConnection on this
        /// instance. A later success does not clear it.
        /// </summary>
        public string Dbexception { get; set; }

        #endregion " Variables "

        #region " Public Functions "

        /// <summary>
        /// Integrated security against master, e.g. "srv" gives "Data Source=srv;Initial
        /// Catalog=master;integrated security=sspi;Pooling=True".
        /// </summary>
        public static string GenerateConnectionString(string dataSource)
        {
            return GenetrateConnectionStringEngine(dataSource);
        }

        /// <summary>
        /// Integrated security against the given catalog instead of master.
        /// </summary>
        public static string GenerateConnectionString(string dataSource, string catalog)
        {
            return GenetrateConnectionStringEngine(dataSource, catalog: catalog);
        }

        /// <summary>
        /// SQL login against master, e.g. ("srv","u","p") gives "Data Source=srv;Initial
        /// Catalog=master;uid=u;pwd=p;Pooling=True".
        /// </summary>
        public static string GenerateConnectionString(string dataSource, string userID, string password)
        {
            return GenetrateConnectionStringEngine(dataSource, userID, password);
        }

        /// <summary>
        /// SQL login against the given catalog, e.g. ("srv","db","u","p") gives "Data
        /// Source=srv;Initial Catalog=db;uid=u;pwd=p;Pooling=True".
        /// </summary>
        public static string GenerateConnectionString(string dataSource, string catalog, string userID, string password)
        {
            string source = dataSource;
            string cat = catalog;
            return GenetrateConnectionStringEngine(source, userID, password, cat);
        }

        /// <summary>
        /// Returns the Guid value from _Setting in the connection's database, taken from the first
        /// row read. If the connection or query fails, or there is no such row, it returns an empty
        /// string, which IsHostServerDatabase then matches against nothing.
        /// </summary>
        private static string GetDbGuid(String sConnection)
        {
            using (SqlConnection conn = new SqlConnection(sConnection))
            {
                try
                {
                    conn.Open();

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = conn;
                    try
                    {
                        cmd.CommandText = "SELECT [Value] FROM _Setting WHERE Name='Guid'";
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            return reader[0].ToString();
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }
            Classes.SC_Trace.Write("Could not determine database version using 0.0.0.0");
            return string.Empty;
        }

        /// <summary>
        /// Reads the _Setting row named by versionConstant and parses its value as a Version. "4.6"
        /// parses, while a text such as "abc" throws inside the try. A missing row, a failed
        /// connection or an unparsable value all end at 0.0.0.0.
        /// </summary>
        public static Version GetDbVersion(String sConnection, string versionConstant)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(sConnection))
                {
                    conn.Open();

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = conn;
                    string strQuery = "SELECT [Value] FROM _Setting WHERE Name=@name";
                    cmd.CommandText = strQuery;
                    cmd.Parameters.AddWithValue("@name", versionConstant);
                    var readerA = cmd.ExecuteReader();
                    while (readerA.Read())
                    {
                        return new Version(readerA[0].ToString());
                    }
                }
            }
            catch
            {
            }
            Classes.SC_Trace.Write("Could not determine database version using 0.0.0.0");
            return new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Same lookup as GetDbVersion, with SF_VERSION as the default setting name and no trace
        /// line when it falls back to 0.0.0.0.
        /// </summary>
        public static Version GetSFVersion(string connection, string versionConstant = "SF_VERSION")
        {
            using (SqlConnection conn = new SqlConnection(connection))
            {
                try
                {
                    conn.Open();

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = conn;
                    try
                    {
                        string strQuery = "SELECT [Value] FROM _Setting WHERE Name=@name";
                        cmd.CommandText = strQuery;
                        cmd.Parameters.AddWithValue("@name", versionConstant);
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            return new Version(reader[0].ToString());
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }
            return new Version(0, 0, 0, 0);
        }

        public static bool IsAzure(string connectionString, bool ignoreFakeAzure = false)
        {
            if (!ignoreFakeAzure && FakeAzure)
            {
                return true;
            }
            String sqlVersion = GetSQLVersion(connectionString);
            if (Regex.IsMatch(sqlVersion, @"Microsoft\sSQL\sAzure\b"))
            {
                Classes.SC_Trace.Write("Is Azure database.");
                return true;
            }
            if (sqlVersion != string.Empty)
            {
                Classes.SC_Trace.Write("Is not Azure database.");
            }

            return false;
        }

        /// <summary>
        /// Azure connections always count. Otherwise the database's Guid setting, lowercased, must
        /// equal one of the fixed entries below. Only the database side is lowercased, so the
        /// entries have to stay lowercase to match.
        /// </summary>
        public static bool IsHostServerDatabase(String connection)
        {
            if (IsAzure(connection))
            {
                return true;
            }

            Classes.SC_Trace.Write("Check if the connection points to a 'Hostserver' database");

            String guid = GetDbGuid(connection).ToLower();

            Classes.SC_Trace.Write("Got guid: {0} from connection", guid);

            String[] dbGuids =
            {
                "44943686-dd75-412f-bd61-1adf85bc2c2q",
                "55943686-dd75-412f-bd61-1adf85bc2c2q",
                "22943686-dd75-412f-bd61-1adf85bc2c2q",
                "33054797-dd75-412f-bd61-1adf85bc2c2q",
            };

            if (dbGuids.Contains(guid))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks only the syntax, by loading the text into the generic DbConnectionStringBuilder.
        /// No connection is made and keywords are not checked against SQL Server, so "Foo=1" passes
        /// while "abc", which has no equals sign, is rejected.
        /// </summary>
        public static bool ValidDbConnectionString(string dbConnectionString)
        {
            Classes.SC_Trace.Write("Testing for valid DB connection string (value not logged).");
            try
            {
                System.Data.Common.DbConnectionStringBuilder test = new System.Data.Common.DbConnectionStringBuilder();
                test.ConnectionString = dbConnectionString;
            }
            catch (Exception ex)
            {
                Classes.SC_Trace.Write("The connection string is not valid. Exception: {0}", ex.Message);
                return false;
            }
            Classes.SC_Trace.Write("Valid DB connection string.");
            return true;
        }

        /// <summary>
        /// Returns true only if Open completes, and closes the connection at once. Open errors are
        /// traced and give false. A malformed string already fails in the SqlConnection constructor
        /// and reaches the outer catch, which returns false without tracing.
        /// </summary>
        public static bool TestConnection(String sDBConnectionString)
        {
            try
            {
                SqlConnection conn = new SqlConnection(sDBConnectionString);
                try
                {
                    conn.Open();
                    conn.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    Classes.SC_Trace.Write("SQL Connection failed, Error:{0}", ex.Message);
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// IS_SRVROLEMEMBER yields 1 only when the current login belongs to the named fixed server
        /// role, and the IF then selects one row, so reading any row means yes. A 0 or NULL result
        /// selects nothing and gives false. A null role name is sent as an empty string and also
        /// gives false, as does any error.
        /// </summary>
        public static bool TestServerPermissions(String sDBConnectionString, string sPermission)
        {
            try
            {
                SqlConnection conn = new SqlConnection(sDBConnectionString);
                try
                {
                    string strTestPermissions = "IF (IS_SRVROLEMEMBER (@permission) = 1) SELECT USER ";

                    conn.Open();

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = conn;
                    cmd.CommandText = strTestPermissions;
                    cmd.Parameters.AddWithValue("@permission", sPermission ?? string.Empty);
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        reader[0].ToString();
                        return true;
                    }
                    conn.Close();
                    return false;
                }
                catch
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Collects the first column of sysdatabases, which holds the database names. The inner
        /// catch wraps query errors in InvalidOperationException, but the outer catch takes that as
        /// well. Callers therefore get the names read so far, possibly none, instead of an
        /// exception.
        /// </summary>
        public List<string> GetDBs(String sSQLcon)
        {
            List<string> arrDBs = new List<string>();
            using (SqlConnection myConnection = new SqlConnection(sSQLcon))
            {
                try
                {
                    String selectCMD = "Select * from sysdatabases";

                    myConnection.Open();

                    SqlCommand cmd = myConnection.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = myConnection;
                    try
                    {
                        cmd.CommandText = selectCMD;
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            arrDBs.Add(reader.GetValue(0).ToString());
                        }
                        myConnection.Close();
                        return arrDBs;
                    }
                    catch (Exception ex)
                    {
                        throw new System.InvalidOperationException(ex.Message.ToString());
                    }
                }
                catch
                {
                    return arrDBs;
                }
            }
        }

        /// <summary>
        /// Returns the whole file text. A missing file yields an empty string rather than an
        /// exception.
        /// </summary>
        public string ReadFileToString(string sFile)
        {
            string scriptText = string.Empty;
            if (File.Exists(sFile))
            {
                Classes.SC_Trace.Write("Reading file into string: " + sFile);

                // Open the file
                var file = new FileInfo(sFile);
                scriptText = file.OpenText().ReadToEnd();

                Classes.SC_Trace.Write("Finished reading file into string.");
            }
            else
            {
                Classes.SC_Trace.Write("Finished reading file into string. File was not found and thus empty string returned.");
            }

            return scriptText;
        }

        /// <summary>
        /// Unlike ReadFileToString, a missing file here throws FileNotFoundException before
        /// anything is executed. The text, variable substitutions, per-script backup path and log
        /// directory are then passed to an SQLExecuter built with the transactional flag.
        /// </summary>
        public void RunScriptsEx(string sFile, String sBPConnection, Dictionary<string, string> aVarSubs, string backupPath, bool transactional, string logDir)
        {
            Classes.SC_Trace.WriteIndent("Processing script: " + sFile);
            string scriptText = string.Empty;
            if (File.Exists(sFile))
            {
                Classes.SC_Trace.WriteIndent("Adding script to internal list...");
                scriptText = ReadFileToString(sFile);
                Classes.SC_Trace.WriteUnindent("Finished adding script to internal list.");
            }
            else
            {
                Classes.SC_Trace.WriteUnindent("Finished processing script: " + sFile + " The file was not found.");
                throw new FileNotFoundException("File not found: " + sFile);
            }

            try
            {
                // Makes the backup path specific to this script: for example "D:\bak" with
                // "scripts\01.sql" becomes "D:\bak\01.sql". A null or empty backupPath becomes an
                // empty string.
                backupPath = string.IsNullOrEmpty(backupPath) ? string.Empty : Path.Combine(backupPath, Path.GetFileName(sFile));

                var sqlExecuter = new SQLExecuter(transactional);
                sqlExecuter.ExecuteSQLScriptEx(scriptText, sBPConnection, aVarSubs, backupPath, logDir);
            }
            catch (Exception ex)
            {
                Classes.SC_Trace.WriteUnindent("Exception occurred while processing script: " + sFile + " Exception: " + ex.Message);
                throw ex;
            }
            Classes.SC_Trace.WriteUnindent("Finished processing script.");
        }

        /// <summary>
        /// Returns an empty string when the connection opens and any required rights exist;
        /// otherwise it returns a message. Role checks run only for Azure connections, with
        /// securityadmin tested before dbcreator, so the first missing role is the one reported.
        /// Connection errors come back as the exception message.
        /// </summary>
        public string ServerConnectionFailInfo(string sDBConnectionString)
        {
            try
            {
                SqlConnection conn = new SqlConnection(sDBConnectionString);
                try
                {
                    conn.Open();
                    conn.Close();
                    if (IsAzure(sDBConnectionString))
                    {
                        if (!TestServerPermissions(sDBConnectionString, "securityadmin"))
                            return "User does not have Security Administration Rights";

                        if (!TestServerPermissions(sDBConnectionString, "dbcreator"))
                            return "User does not have Database Creation Rights";
                    }

                    return string.Empty;
                }
                catch (Exception ex)
                {
                    return (ex.Message);
                }
            }
            catch (Exception ex)
            {
                return (ex.Message);
            }
        }

        /// <summary>
        /// Reads the server-level collation and returns true when its name contains "_CI_", as in
        /// "SQL_Latin1_General_CP1_CI_AS". A "_CS_" collation, an empty result or any failure gives
        /// false. The database's own collation is not consulted.
        /// </summary>
        public bool SqlSvrIsCaseInsensitive(string sConnectionString)
        {
            try
            {
                using (SqlConnection myConnection = new SqlConnection(sConnectionString))
                {
                    try
                    {
                        String strColCode = string.Empty;
                        String selectCMD = "SELECT SERVERPROPERTY('Collation')";

                        myConnection.Open();

                        SqlCommand cmd = myConnection.CreateCommand();
                        cmd.CommandTimeout = _sqlTimeout;
                        cmd.Connection = myConnection;
                        cmd.CommandText = selectCMD;
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            strColCode = reader.GetValue(0).ToString();
                        }
                        myConnection.Close();
                        return strColCode.Contains("_CI_");
                    }
                    catch
                    {
                        if (myConnection.State == System.Data.ConnectionState.Open)
                        {
                            myConnection.Close();
                        }
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Targets sDBname on the server and with the credentials parsed from sConnectionString.
        /// When those hold no user name and password, the four-argument GetDBConnectionInfo falls
        /// back to integrated security. The result is simply whether TestConnection can open that
        /// connection.
        /// </summary>
        public bool TestDBConnection(string sDBname, string sConnectionString)
        {
            Classes.SC_Trace.WriteIndent(string.Format("Start testing DB connection. DBName: {0} Connection-string: {1}", sDBname, sConnectionString));

            DBConnection mainConnInfo = GetDBConnectionInfo(sConnectionString);
            DBConnection dbOut = GetDBConnectionInfo(sDBname, mainConnInfo.Server, mainConnInfo.Username, mainConnInfo.Password);

            string CONNECTION_STRING = dbOut.ConnectionString;
            bool testpass = TestConnection(CONNECTION_STRING);

            if (testpass)
            {
                Classes.SC_Trace.WriteIndent(string.Format("Start DB connection test succeeded. DBName: {0} Connection-string: {1}", sDBname, CONNECTION_STRING));
                return testpass;
            }

            Classes.SC_Trace.WriteIndent(string.Format("Start DB connection test failed. DBName: {0} Connection-string: {1}", sDBname, CONNECTION_STRING));
            return testpass;
        }

        /// <summary>
        /// Checks whether a user is a Windows login member of a specific database role
        /// </summary>
        /// <param name="connectionStringWithDataSource">DataSource must contain master db connection</param>
        /// <param name="fqnUser">The users whos rights are to be checked</param>
        /// <param name="role">The role to check for</param>
        public bool TestDbRoleMembership(string connectionStringWithDataSource, string fqnUser, string role)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionStringWithDataSource))
                {
                    System.Security.Principal.NTAccount account = null;
                    string userFQID = string.Empty;
                    try
                    {
                        // Comparing by SID means different spellings of the same Windows account
                        // still match. A name that cannot be translated is rethrown as a "User
                        // Does not exist" exception.
                        account = new System.Security.Principal.NTAccount(fqnUser);
                        userFQID = account.Translate(typeof(System.Security.Principal.SecurityIdentifier)).ToString();
                    }
                    catch (Exception exc)
                    {
                        throw new Exception("User Does not exist:" + account, exc);
                    }

                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // sp_helprolemember lists role members of the connection's current
                        // database. The join keeps only syslogins entries that are Windows logins
                        // (isntname = 1) whose SID appears as a member of the requested role.
                        cmd.CommandText = @"DECLARE @sp_tbl_roles table(DbRole sysname, MemberName sysname, MemberSID varbinary(85))
											INSERT @sp_tbl_roles EXEC sp_helprolemember

											SELECT [name] FROM [master].[dbo].[syslogins]
												 JOIN @sp_tbl_roles as sp_tbl
												   ON [sp_tbl].[MemberSID] = [sid]
												WHERE [sp_tbl].[DbRole] = @DatabaseUserRole
												  AND [syslogins].[isntname] = 1";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.AddWithValue("@DatabaseUserRole", role);
                        conn.Open();
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                System.Data.SqlTypes.SqlString fqnGroup = reader.GetSqlString(reader.GetOrdinal("name"));

                                System.Security.Principal.NTAccount groupAccount;
                                string groupFQID;
                                try
                                {
                                    // Each matching login name is translated to a SID the same way
                                    // as the user, and the first exact SID match returns true.
                                    // Running out of rows returns false.
                                    groupAccount = new System.Security.Principal.NTAccount(fqnGroup.Value);
                                    groupFQID = groupAccount.Translate(typeof(System.Security.Principal.SecurityIdentifier)).ToString();
                                }
                                catch
                                {
                                    // No need to error out due to unknown groups.  We are actually testing for directly assigned user Rights.
                                    continue;
                                }

                                if (userFQID == groupFQID)
                                {
                                    return true;
                                }
                            }

                            return false;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Same open-and-close test as TestConnection, but the failure message goes into
        /// Dbexception instead of the trace.
        /// </summary>
        public bool TestServerConnection(string sDBConnectionString)
        {
            try
            {
                SqlConnection conn = new SqlConnection(sDBConnectionString);
                try
                {
                    conn.Open();
                    conn.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    this.Dbexception = ex.Message;
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion " Public Functions "

        #region " Private Functions "

        /// <summary>
        /// Shared formatter behind the four GenerateConnectionString overloads. Only an empty
        /// userID selects "integrated security=sspi"; any other value writes uid and pwd. The
        /// catalog defaults to master, and Pooling=True is always appended.
        /// </summary>
        private static string GenetrateConnectionStringEngine(string dataSource, string userID = "", string password = "", string catalog = "master")
        {
            string source = string.Format("Data Source={0}", dataSource);
            string databaseInstance = string.Format("Initial Catalog={0}", catalog);
            string authentication = (userID == string.Empty) ? "integrated security=sspi" : string.Format("uid={0};pwd={1}", userID, password);

            return string.Format("{0};{1};{2};Pooling=True", source, databaseInstance, authentication);
        }


        public static bool CheckSqlVersion(string sCon)
        {
            if (IsAzure(sCon))
            {
                return true;
            }
            string sVersion = GetSQLVersion(sCon);
            sVersion = Regex.Match(sVersion, @"\d+\.\d+\.\d+\.\d+").ToString();
            if (!String.IsNullOrEmpty(sVersion))
            {
                Classes.SC_Trace.Write("Detected SQL version: {0}", sVersion);
                if (Int32.Parse(sVersion.Split('.')[0]) < 10)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool GetDatabaseSettings(string sConnection, out string guid, out Version version)
        {
            bool success = true;
            guid = string.Empty;
            version = new Version("0.0.0.0");
            using (SqlConnection conn = new SqlConnection(sConnection))
            {
                try
                {
                    conn.Open();

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = conn;
                    string strQuery = "SELECT * FROM _Setting WHERE Name='Version' OR Name='Guid'";
                    cmd.CommandText = strQuery;
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        string name = reader[0].ToString(); //_Setting.[Name]
                        string value = reader[1].ToString(); //_Setting.[Value]
                        if (name.Equals("Version", StringComparison.OrdinalIgnoreCase))
                        {
                            version = new Version(reader[1].ToString());
                        }
                        else if (name.Equals("Guid", StringComparison.OrdinalIgnoreCase))
                        {
                            guid = reader[1].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Classes.SC_Trace.Write("Exception occurred while querying database version and guid: " + ex.Message);
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Parses a connection string into a DBConnection. ConnectionString keeps the exact text
        /// supplied, and "localhost" becomes the machine name. Integrated security sets WinAuth and
        /// leaves Username and Password null; otherwise the credentials are copied.
        /// MasterConnectionString is taken from a struct built by the four-argument overload with
        /// the same parts, and nothing else of that struct is returned.
        /// </summary>
        public static DBConnection GetDBConnectionInfo(String sConnection)
        {
            var builder = new SqlConnectionStringBuilder(sConnection);


            DBConnection dbInfo = new DBConnection();
            dbInfo.ConnectionString = sConnection;
            dbInfo.Server = builder.DataSource;
            dbInfo.DatabaseName = builder.InitialCatalog;

            if (dbInfo.Server.ToLower() == "localhost")
            {
                dbInfo.Server = Environment.MachineName;
            }

            if (builder.IntegratedSecurity)
            {
                dbInfo.WinArgs = "integrated security";
                dbInfo.WinAuth = true;
            }
            else
            {
                dbInfo.Username = builder.UserID;
                dbInfo.Password = builder.Password;
                dbInfo.WinAuth = false;
            }
            dbInfo.Valid = false;

            DBConnection dbOut = GetDBConnectionInfo(dbInfo.DatabaseName, dbInfo.Server, dbInfo.Username, dbInfo.Password);

            dbOut.Valid = dbInfo.Valid;
            dbOut.WinArgs = dbInfo.WinArgs;
            dbOut.WinAuth = dbInfo.WinAuth;
            dbInfo.MasterConnectionString = dbOut.MasterConnectionString;

            return dbInfo;
        }

        /// <summary>
        /// Integrated-security form of the four-argument overload.
        /// </summary>
        public static DBConnection GetDBConnectionInfo(string sDatabase, string sServer)
        {
            return GetDBConnectionInfo(sDatabase, sServer, "", "");
        }

        /// <summary>
        /// Builds both connection strings from parts. Only an empty user name together with an
        /// empty password selects integrated security; anything else is written as a SQL login.
        /// When the server is "localhost" and a database name is given, the final Server assignment
        /// triggers the setter's rebuild. ConnectionString then names the machine while
        /// MasterConnectionString still says localhost.
        /// </summary>
        public static DBConnection GetDBConnectionInfo(string sDatabase, string sServer, string sName, string sPassword)
        {
            DBConnection dbInfo = new DBConnection();
            if (String.IsNullOrEmpty(sName) && string.IsNullOrEmpty(sPassword))
                dbInfo.WinAuth = true;

            dbInfo.Server = sServer;
            dbInfo.DatabaseName = sDatabase;
            dbInfo.Username = sName;
            dbInfo.Password = sPassword;

            if (dbInfo.WinAuth)
            {
                dbInfo.MasterConnectionString = GenerateConnectionString(sServer);
                dbInfo.ConnectionString = GenerateConnectionString(sServer, sDatabase);
            }
            else
            {
                dbInfo.MasterConnectionString = GenerateConnectionString(sServer, sName, sPassword);
                dbInfo.ConnectionString = GenerateConnectionString(sServer, sDatabase, sName, sPassword);
            }

            if (dbInfo.Server.ToLower() == "localhost")
                dbInfo.Server = Environment.MachineName;

            //Force external test
            dbInfo.Valid = false;

            return dbInfo;
        }

        /// <summary>
        /// Formats the database connection string from a copy of the struct. An empty user and
        /// password force integrated security. Doubled quotes in the name are collapsed twice, so
        /// "db''''x" becomes "db''x" and then "db'x". The master string, localhost swap and Valid
        /// change stay on the copy; only the returned string reaches the caller.
        /// </summary>
        public static string GetDBConnectionString(DBConnection sConInfo)
        {
            if (string.IsNullOrEmpty(sConInfo.Username) && string.IsNullOrEmpty(sConInfo.Password))
                sConInfo.WinAuth = true;

            if (sConInfo.WinAuth)
            {
                sConInfo.MasterConnectionString = "Data Source=" + sConInfo.Server + ";Initial Catalog=master;integrated security=sspi;Pooling=True";
                sConInfo.ConnectionString = "Data Source=" + sConInfo.Server + ";Initial Catalog=" + sConInfo.DatabaseName.Replace("''", "'").Replace("''", "'") + ";integrated security=sspi;Pooling=True";
            }
            else
            {
                sConInfo.MasterConnectionString = "Data Source=" + sConInfo.Server + ";Initial Catalog=master;uid=" + sConInfo.Username + ";pwd=" + sConInfo.Password + ";Pooling=True";
                sConInfo.ConnectionString = "Data Source=" + sConInfo.Server + ";Initial Catalog=" + sConInfo.DatabaseName.Replace("''", "'").Replace("''", "'") + ";uid=" + sConInfo.Username + ";pwd=" + sConInfo.Password + ";Pooling=True";
            }

            if (sConInfo.Server.ToLower() == "localhost")
                sConInfo.Server = Environment.MachineName;

            sConInfo.Valid = false;

            return sConInfo.ConnectionString;
        }

        /// <summary>
        /// Asks DATABASEPROPERTYEX for the Version of the catalog named in the connection string
        /// and returns true only when it is above 612. A result of 612 or less gives false. A NULL
        /// or unreadable result, or any other failure, also gives false through the catch. This
        /// query uses a fixed 7200-second timeout, not _sqlTimeout.
        /// </summary>
        public static bool getInternalVersion(string sDBConnectionString)
        {
            //check if db has been used before or if it is only a foundation

            SqlConnection conn = new SqlConnection(sDBConnectionString);
            bool dbused = false;
            string version = string.Empty;
            string dbname = new SqlConnectionStringBuilder { ConnectionString = sDBConnectionString }.InitialCatalog;

            try
            {
                Classes.SC_Trace.Write("Open SQL connection");
                conn.Open();

                Classes.SC_Trace.Write("Get the internal version of the database");
                SqlCommand cmd = new SqlCommand("SELECT DATABASEPROPERTYEX(@db, N'Version');", conn);
                cmd.Connection = conn;
                cmd.CommandTimeout = 7200;
                cmd.Parameters.AddWithValue("db", dbname);
                SqlParameter returnVal = new SqlParameter();
                returnVal.Direction = System.Data.ParameterDirection.ReturnValue;
                cmd.Parameters.Add(returnVal);

                int ver = int.Parse(cmd.ExecuteScalar().ToString());

                if (ver > 612)
                    dbused = true;

                Classes.SC_Trace.Write("Close SQL connection");
                conn.Close();
            }
            catch (Exception)
            {
                dbused = false;
            }
            return dbused;
        }

        public static string GetSQLVersion(string sDBConnectionString)
        {
            Classes.SC_Trace.WriteIndent("Start Get SQL Version");
            string strOutput = string.Empty;

            if (CachedVersions == null)
            {
                CachedVersions = new Dictionary<string, string>();
            }

            if (!string.IsNullOrEmpty(sDBConnectionString) && CachedVersions.Keys.Contains(sDBConnectionString))
            {
                strOutput = CachedVersions[sDBConnectionString];
                Classes.SC_Trace.Write("Got cached Version: {0}", strOutput);
            }
            else
            {
                try
                {
                    SqlConnection conn = new SqlConnection(sDBConnectionString);
                    conn.Open();


                    string strQuery = "SELECT @@VERSION";

                    Classes.SC_Trace.Write("Query: {0}", strQuery);
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = conn;
                    cmd.CommandText = strQuery;

                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        strOutput = reader[0].ToString();
                        // The break after the first row means each successful read adds exactly
                        // one cache entry.
                        CachedVersions.Add(sDBConnectionString, strOutput);
                        Classes.SC_Trace.Write("Version read: {0}", strOutput);
                        break;
                    }

                    conn.Close();
                }
                catch (Exception ex)
                {
                    Classes.SC_Trace.Write("Could not get version from SQL: {0}", ex.ToString());
                }

            }
            Classes.SC_Trace.WriteUnindent("End Get SQL Version");
            return strOutput;
        }

        /// <summary>
        /// dbcreator is tested before securityadmin, and the first missing role decides the code.
        /// ServerConnectionFailInfo tests the same two roles in the opposite order.
        /// </summary>
        public static CONNECTION HasRightsToCreateNewDatabase(string masterConnectionString)
        {
            if (!TestServerPermissions(masterConnectionString, "dbcreator"))
            {
                Classes.SC_Trace.Write("No 'dbcreator' rights for connection-string: {0}", masterConnectionString);
                return CONNECTION.NO_CREATOR_RIGHTS;
            }

            if (!TestServerPermissions(masterConnectionString, "securityadmin"))
            {
                Classes.SC_Trace.Write("No 'securityadmin' rights for connection-string: {0}", masterConnectionString);
                return CONNECTION.NO_SECURITY_RIGHTS;
            }
            return CONNECTION.SUCCESS;
        }

        /// <summary>
        /// Uses the database's runtime connection to look for a synonym named _Setting whose target
        /// table sits in dbinfo.Schema.
        /// </summary>
        public static bool SchematizedSettingTableExists(Classes.ProductConfig.CfgDatabaseInfo dbinfo)
        {
            Classes.SC_Trace.Write("ConnectionString: " + dbinfo.MainConnection.RuntimeDbInfo.ConnectionString);
            Classes.SC_Trace.Write("Schema: " + dbinfo.Schema);

            bool exists = SynonymExists(dbinfo.Schema, "_Setting", dbinfo.MainConnection.RuntimeDbInfo.ConnectionString);
            Classes.SC_Trace.Write("Settings table exists: {0}", exists);

            return exists;
        }

        public static bool SynonymExists(string schema, string synonym, string sConnection)
        {
            bool synonympresent = false;
            // The SUBSTRING keeps the last name without brackets. For "[dbo].[_Setting]" (length
            // 16), the reversed text has '.' at position 11, so start = 16 - (11 - 3) = 8 and
            // length = 16 - (16 - 8) = 8, giving "_Setting".
            string query =
            @"select case when exists (
                select * from INFORMATION_SCHEMA.TABLES as [it]
                INNER JOIN
                (select ss.*, tableName = SUBSTRING(ss.base_object_name,
                                                     LEN(ss.base_object_name) - (CHARINDEX('.', REVERSE(ss.base_object_name))-3),
                                                     LEN(ss.base_object_name) - (LEN(ss.base_object_name) - (CHARINDEX('.', REVERSE(ss.base_object_name))-3))
                                                    ) from sys.synonyms as ss where ss.name = @synonym) as [syn]
                on it.TABLE_NAME = syn.tableName
                where it.TABLE_SCHEMA = @schema) then 1 else 0 end";

            Classes.SC_Trace.Write("Query: " + query);

            using (SqlConnection conn = new SqlConnection(sConnection))
            {
                try
                {
                    conn.Open();

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = conn;
                    try
                    {
                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@synonym", synonym ?? string.Empty);
                        cmd.Parameters.AddWithValue("@schema", schema ?? string.Empty);
                        if ((int)cmd.ExecuteScalar() == 1)
                        {
                            synonympresent = true;
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }

            return synonympresent;
        }

        /// <summary>
        /// Exact schema and table lookup in INFORMATION_SCHEMA.TABLES. Whether case differences
        /// still match depends on the database collation. Null arguments become empty strings and
        /// find nothing, and errors give false.
        /// </summary>
        public static bool TableExists(string schema, string table, string sConnection)
        {
            bool exists = false;
            string query = "select case when exists (select * from INFORMATION_SCHEMA.TABLES where TABLE_SCHEMA = @schema and TABLE_NAME = @table) then 1 else 0 end";

            Classes.SC_Trace.Write("Query: " + query);

            using (SqlConnection conn = new SqlConnection(sConnection))
            {
                try
                {
                    conn.Open();

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = conn;
                    try
                    {
                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@schema", schema ?? string.Empty);
                        cmd.Parameters.AddWithValue("@table", table ?? string.Empty);
                        if ((int)cmd.ExecuteScalar() == 1)
                        {
                            exists = true;
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }
            return exists;
        }

        /// <summary>
        /// Always checks dbo._setting. dbinfo.Schema is only written to the trace.
        /// </summary>
        public static bool UnschematizedSettingTableExists(Classes.ProductConfig.CfgDatabaseInfo dbinfo)
        {
            Classes.SC_Trace.Write("ConnectionString: " + dbinfo.MainConnection.RuntimeDbInfo.ConnectionString);
            Classes.SC_Trace.Write("Schema: " + dbinfo.Schema);

            bool exists = TableExists("dbo", "_setting", dbinfo.MainConnection.RuntimeDbInfo.ConnectionString);
            Classes.SC_Trace.Write("Settings table exists: {0}", exists);

            return exists;
        }

        /// <summary>
        /// Azure connections are tested with the initial string itself. Otherwise the derived
        /// master string must open and pass CheckSqlVersion. Each configured database is then
        /// checked in turn, and the first failing check returns its code.
        /// </summary>
        public static CONNECTION ValidDBconnections(Classes.ProductConfig.CfgDataStructure databasesStructure, string initialConnectionString)
        {
            DBConnection initialConnInfo = GetDBConnectionInfo(initialConnectionString);
            //Test Server connection
            if (IsAzure(initialConnectionString))
            {
                if (!TestConnection(initialConnectionString))
                {
                    Classes.SC_Trace.Write("Initial connection-string fail:{0}", initialConnectionString);
                    return CONNECTION.NO_SQL_CONNECTION; //Invalid Server connection
                }
            }
            else
            {
                if (!TestConnection(initialConnInfo.MasterConnectionString))
                {
                    Classes.SC_Trace.Write("Master connection-string fail: {0}", initialConnInfo.MasterConnectionString);
                    return CONNECTION.NO_SQL_CONNECTION; //Invalid Server connection
                }

                if (!CheckSqlVersion(initialConnInfo.MasterConnectionString))
                {
                    Classes.SC_Trace.Write("Wrong version for connection-string: {0}", initialConnInfo.MasterConnectionString);
                    return CONNECTION.WRONG_SQL_VERSION;
                }
            }

            foreach (Classes.ProductConfig.CfgDatabaseInfo dbinfo in databasesStructure.Databases)
            {
                // Replaces RuntimeDbInfo in the passed configuration with a connection on the
                // initial server and credentials, keeping only the database name. The change stays
                // in databasesStructure after this method returns, even when it returns a failure.
                dbinfo.MainConnection.RuntimeDbInfo = GetDBConnectionInfo(dbinfo.MainConnection.RuntimeDbInfo.DatabaseName, initialConnInfo.Server, initialConnInfo.Username, initialConnInfo.Password);
                Classes.SC_Trace.Write("New connection for {0}: {1}", dbinfo.MainConnection.RuntimeDbInfo.DatabaseName, dbinfo.MainConnection.RuntimeDbInfo.ConnectionString);

                //Test DB existence
                if (!TestConnection(dbinfo.MainConnection.RuntimeDbInfo.ConnectionString))
                {
                    Classes.SC_Trace.Write("Database {0} does not exist: {1}", dbinfo.MainConnection.RuntimeDbInfo.DatabaseName, dbinfo.MainConnection.RuntimeDbInfo.ConnectionString);
                    CONNECTION serverRightsTest = HasRightsToCreateNewDatabase(initialConnInfo.MasterConnectionString);
                    if (serverRightsTest == CONNECTION.SUCCESS)
                    {
                        continue;
                    }
                    Classes.SC_Trace.Write("No rights to create new database: {0}", initialConnInfo.MasterConnectionString);
                    return serverRightsTest;
                }

                //Test existing DB type-match
                if (!ValidDBType(dbinfo.MainConnection.RuntimeDbInfo.DatabaseName, dbinfo.MainConnection.RuntimeDbInfo.ConnectionString, dbinfo))
                {
                    Classes.SC_Trace.Write("Database {0} has wrong type: {1}", dbinfo.MainConnection.RuntimeDbInfo.DatabaseName, dbinfo.MainConnection.RuntimeDbInfo.ConnectionString);
                    return CONNECTION.WRONG_DB_TYPE;
                }

                //Test existing DB version-match
                if (!ValidDBVersion(dbinfo.MainConnection.RuntimeDbInfo.ConnectionString, dbinfo))
                {
                    Classes.SC_Trace.Write("Database {0} has wrong version: {1}", dbinfo.MainConnection.RuntimeDbInfo.DatabaseName, dbinfo.MainConnection.RuntimeDbInfo.ConnectionString);
                    return CONNECTION.WRONG_DB_VERSION;
                }

                // Checks whether the configured database of this iteration is read-only.
                if (DatabaseReadonly(dbinfo.MainConnection.RuntimeDbInfo.DatabaseName, dbinfo.MainConnection.RuntimeDbInfo.ConnectionString))
                {
                    Classes.SC_Trace.Write("Database is read only");
                    return CONNECTION.READ_ONLY;
                }
            }

            // Reached only when every database either passed all checks or can be created.
            return CONNECTION.SUCCESS;
        }

        /// <summary>
        /// Switches to master by replacing the exact text "Initial Catalog=&lt;dbName&gt;;", so it
        /// relies on the layout used by this class's formatters. When that text is absent the
        /// string is used unchanged, and since sys.databases is server-wide the query still reads
        /// it. Quotes in the name are doubled for the literal. A result bool.Parse rejects, no row,
        /// or any failure gives false.
        /// </summary>
        public static bool DatabaseReadonly(string dbName, string dbConnection)
        {
            try
            {
                string masterConn = dbConnection.Replace("Initial Catalog=" + dbName + ";", "Initial Catalog=master;");
                string query = "SELECT  is_read_only FROM sys.databases WHERE name = '" + dbName.Replace("'", "''") + "'";

                String result = Classes.DBQuery.RunQuery(query, masterConn, true).FirstResult;

                Classes.SC_Trace.Write("{0} is read only: {1}", dbName, result);

                return bool.Parse(result);
            }
            catch (Exception)
            {
                Classes.SC_Trace.Write("No results found for readonly query assume make new");
                return false;
            }
        }

        private static bool ValidateVersion(string sVer1, string sVer2)
        {
            string[] strVersion1 = sVer1.Split('.');
            string[] strVersion2 = sVer2.Split('.');

            for (int index = 0; index < strVersion1.Length; index++)
            {
                if (strVersion2.Length > index)
                {
                    if (Convert.ToInt32(strVersion2[index]) < Convert.ToInt32(strVersion1[index]))
                    {
                        return true;
                    }
                    if (Convert.ToInt32(strVersion2[index]) > Convert.ToInt32(strVersion1[index]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Azure is assumed to match. Otherwise the Guid values are first traced through DBQuery,
        /// then read again here. The check passes when any Guid row equals dbInfo.DbGuid or
        /// dbInfo.AltGuid exactly, including case. No row or any error gives false.
        /// </summary>
        private static bool ValidDBType(string sDataBase, String sConnection, Classes.ProductConfig.CfgDatabaseInfo dbInfo)
        {
            if (IsAzure(sConnection))
            {
                Classes.SC_Trace.Write("Is Azure db, assume correct db type");
                return true;
            }

            Classes.SC_Trace.Write("Database: {0}", sDataBase);
            Classes.SC_Trace.Write("Connection: {0}", dbInfo.MainConnection.RuntimeDbInfo.ConnectionString);
            Classes.SC_Trace.Write("MainCon: {0}", dbInfo.MainConnection.RuntimeDbInfo.ConnectionString);

            foreach (var d in Classes.DBQuery.RunQuery("SELECT [Value] FROM _Setting WHERE Name='Guid'", sConnection, true))
            {
                Classes.SC_Trace.Write(d.ToString());
            }

            using (SqlConnection conn = new SqlConnection(sConnection))
            {
                try
                {
                    conn.Open();

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = conn;
                    try
                    {
                        cmd.CommandText = "SELECT [Value] FROM _Setting WHERE Name='Guid'";
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            reader[0].ToString();
                            if (reader[0].ToString() == dbInfo.DbGuid || reader[0].ToString() == dbInfo.AltGuid)
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Azure is assumed to match. Otherwise the stored Version setting is compared against the
        /// oldest script key. A non-numeric stored value makes ValidateVersion throw, which the
        /// inner catch turns into false.
        /// </summary>
        private static bool ValidDBVersion(String sConnection, Classes.ProductConfig.CfgDatabaseInfo dbinfo)
        {
            if (IsAzure(sConnection))
            {
                Classes.SC_Trace.Write("Is Azure db, assume correct db version.");
                return true;
            }

            // The lowest script version, the oldest release the scripts upgrade from; Scripts is
            // sorted, so it is the first key. With keys 4.6 and 4.7 it is "4.6".
            string lowVersion = dbinfo.Scripts.Count > 0 ? dbinfo.Scripts.Keys[0].ToString() : "1.0.0.0";

            using (SqlConnection conn = new SqlConnection(sConnection))
            {
                try
                {
                    conn.Open();

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = _sqlTimeout;
                    cmd.Connection = conn;
                    try
                    {
                        string strQuery = "SELECT [Value] FROM _Setting WHERE Name='Version'";
                        cmd.CommandText = strQuery;
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // Passes only when the stored Version is at least lowVersion, so a
                            // database older than the oldest script key is rejected. If no row
                            // exists or the query fails, the method falls through to false.
                            if (ValidateVersion(reader[0].ToString(), lowVersion))
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }

            return false;
        }

        #endregion " Private Functions "
    }
}
