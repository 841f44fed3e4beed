/*
 * Supplies users, groups, manager lookups, logins and destination-rule resolution to its host by
 * implementing IK2UserManager2 on top of SQL Server stored procedures in the CustomUM schema. Init
 * must succeed first: it reads the trace settings, resets the log file, loads the SQLUMDB
 * connection string, test-opens it and only then creates the lock object that the lookup and
 * resolve methods serialize on. Each database helper opens its own SqlConnection, runs CustomUM
 * procedures, builds result objects from the rows and closes the connection in a finally block.
 * Search filters turn empty values and '*' into '%' before they are sent. Every line written by
 * Trace and TraceExt passes through password redaction before it reaches the console or the log
 * file.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using SourceCode.Workflow.Client;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SourceCode.K2UMI;

namespace SQLUM
{
    /// <summary>
    /// Keeps no directory data between calls: its only state is the connection string, the trace
    /// flags and log path set by Init, and the lock object. Methods that take oSyncObj run one at a
    /// time per instance. Login and the private helpers do not lock, and the helpers run inside
    /// ResolveQueue's lock.
    /// </summary>
    public class K2UserManager : SourceCode.K2UMI.IK2UserManager2
    {
        #region Declarations
        /// <summary>
        /// Set only from the SQLUMDB entry in the configuration file during Init; if that entry is
        /// absent it stays null and Init's test open fails.
        /// </summary>
        string m_connectionString;
        /// <summary>
        /// Set by the TraceToConsole setting; together with blnTraceToFile it decides whether Trace
        /// writes anything and whether redaction runs.
        /// </summary>
        bool blnTraceToConsole;
        /// <summary>
        /// Replacement text that RedactPassword puts in place of each matched password value.
        /// </summary>
        internal const string RedactedMessage = "[Redacted Password]";
        internal bool blnTraceToFile;
        /// <summary>
        /// Gates TraceExt: detail lines such as row listings, the connection string and return
        /// values are written only when this flag and at least one output target are on.
        /// </summary>
        internal bool blnExtendedTrace;
        /// <summary>
        /// Built in Init as SQLUM.log in the directory of the executing assembly; each Trace or
        /// TraceExt call reopens it in append mode.
        /// </summary>
        internal string sLogFile;
        /// <summary>
        /// Created as the last step of a successful Init, so a lookup that locks on it before then
        /// fails at the lock statement with an ArgumentNullException and never reaches the
        /// database.
        /// </summary>
        object oSyncObj;
        /// <summary>
        /// Group 1 is the key word, groups 2 and 4 the optional whitespace, group 3 the '=' or ':'
        /// separator, and group 5 the value up to the next ';' or line break. In 'Server=s; Pwd =
        /// p1;' group 5 is 'p1'. Because the value only stops at ';' or a line break, any text
        /// after the password in a quoted trace message is part of the match.
        /// </summary>
        private static readonly Regex passwordRegEx = new Regex(@"(password|pass|pwd|pword)(\s)*(\=|\:)(\s)*([^;\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        #endregion

        /// <summary>
        /// Adapts the property-bag form of the interface to the three-argument search. Only the
        /// Name and Description keys are read and other keys are ignored; a missing key leaves the
        /// filter null, which the search turns into '%'.
        /// </summary>
        public IK2Groups FindSecurityGroups(string User, System.Collections.Generic.IDictionary<string, object> properties)
        {
            string Name = null;
            string Description = null;
            if (properties.ContainsKey("Name"))
                Name = Convert.ToString(properties["Name"]);
            if (properties.ContainsKey("Description"))
                Description = Convert.ToString(properties["Description"]);

            return FindSecurityGroups(User, Name, Description);
        }

        /// <summary>
        /// Property-bag form of the user search. Name, Description and Email are converted to
        /// strings as they are; non-empty Manager and DisplayName values also go through
        /// FormatItemName. Keys that are not present stay null and become '%' in the search.
        /// </summary>
        public IK2Users FindSecurityUsers(string Group, System.Collections.Generic.IDictionary<string, object> properties)
        {
            string Name = null; string Description = null; string Email = null; string Manager = null; string DisplayName = null;
            if (properties.ContainsKey("Name"))
                Name = Convert.ToString(properties["Name"]);
            if (properties.ContainsKey("Description"))
                Description = Convert.ToString(properties["Description"]);
            if (properties.ContainsKey("Email"))
                Email = Convert.ToString(properties["Email"]);
            if (properties.ContainsKey("Manager"))
            {
                //Check whether the Manager is null or blank. If its not call the FormatItemName
                if (!string.IsNullOrEmpty(Convert.ToString(properties["Manager"])))
                    Manager = FormatItemName(Convert.ToString(properties["Manager"]));
                else
                    Manager = Convert.ToString(properties["Manager"]);
            }
            if (properties.ContainsKey("DisplayName"))
            {
                //Check whether the DisplayName is null or blank. If its not call the FormatItemName
                if (!string.IsNullOrEmpty(Convert.ToString(properties["DisplayName"])))
                    DisplayName = FormatItemName(Convert.ToString(properties["DisplayName"]));
                else
                    DisplayName = Convert.ToString(properties["DisplayName"]);
            }

            // The six-argument overload returns object, so this cast yields the interface type; a
            // failing search throws before the cast is reached.
            return (IK2Users)FindSecurityUsers(Group, Name, Description, Email, Manager, DisplayName);

        }

        #region Public Methods

        /// <summary>
        /// Runs GetSecurityGroup with User, Name and Description filters and returns every row as a
        /// K2Group. An empty result gives an empty collection, not null.
        /// </summary>
        public SourceCode.K2UMI.IK2Groups FindSecurityGroups(string User = null, string Name = null, string Description = null)
        {
            IK2Groups functionReturnValue = default(IK2Groups);
            K2Groups m_aGroups = new K2Groups();
            SqlConnection objConn = new SqlConnection(m_connectionString);
            SqlCommand sqlCommand = new SqlCommand("[CustomUM].[GetSecurityGroup]", objConn);
            SqlParameter sqlParamUser = new SqlParameter("@User", SqlDbType.VarChar, 200);
            SqlParameter sqlParamName = new SqlParameter("@Name", SqlDbType.VarChar, 200);
            SqlParameter sqlParamDescription = new SqlParameter("@Description", SqlDbType.VarChar, 200);
            // Everything from the first trace to the closing of the connection runs under
            // oSyncObj, so only one locked lookup per instance talks to the database at a time.
            lock (oSyncObj)
            {
                Trace(">>> SQLUM: FindSecurityGroups(User='" + User + "', Name='" + Name + "', Description='" + Description + "')");
                // Each filter is normalized before use: null or empty becomes '%', otherwise each
                // '*' becomes '%'. So 'Sales*' is sent as 'Sales%' and '' as '%'. The values go in
                // as VarChar(200) parameters, never into the command text.
                try
                {
                    // Setup paramaters and commands
                    if (string.IsNullOrEmpty(User))
                        User = "%";
                    else
                        User = User.Replace("*", "%");
                    sqlParamUser.Value = User;

                    if (string.IsNullOrEmpty(Name))
                        Name = "%";
                    else
                        Name = Name.Replace("*", "%");
                    sqlParamName.Value = Name;

                    if (string.IsNullOrEmpty(Description))
                        Description = "%";
                    else
                        Description = Description.Replace("*", "%");
                    sqlParamDescription.Value = Description;

                    // The connection opens only after the filters are set. Any failure from here
                    // on is logged by the catch and rethrown, and the finally still closes the
                    // connection.
                    objConn.Open();
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    sqlCommand.Parameters.Add(sqlParamUser);
                    sqlCommand.Parameters.Add(sqlParamName);
                    sqlCommand.Parameters.Add(sqlParamDescription);

                    // Execute Query
                    SqlDataReader dr = sqlCommand.ExecuteReader();
                    // Count only decides the trace prefix: the first group name is labelled
                    // SecurityGroups and later ones get a blank label aligned with it.
                    int Count = 0;
                    while (dr.Read())
                    {
                        // ToString on a DBNull column yields an empty string, so a null
                        // description becomes '' rather than failing.
                        m_aGroups.Add(new K2Group(dr["GroupName"].ToString(), dr["GroupDescription"].ToString()));
                        if (Count == 0)
                            TraceExt("        SecurityGroups: " + dr["GroupName"].ToString());
                        else
                            TraceExt("                      : " + dr["GroupName"].ToString());
                        Count += 1;
                    }
                    dr.Close();

                    functionReturnValue = m_aGroups;
                }
                catch (Exception exception)
                {
                    string msg = exception.Message;
                    Trace("SQL User manager Error: " + msg);
                    // The new Exception carries only the message; the original exception type,
                    // inner exception and stack trace are not passed on.
                    throw new Exception(msg);
                }
                finally
                {
                    objConn.Close();
                }
            }
            // Reached only after a successful search, since every failure throws from the catch.
            return functionReturnValue;
        }

        /// <summary>
        /// Public five-filter search required by the interface. It forwards to the internal
        /// overload with no DisplayName filter, which that overload turns into '%'.
        /// </summary>
        public SourceCode.K2UMI.IK2Users FindSecurityUsers(string Group = null, string Name = null, string Description = null, string Email = null, string Manager = null)
        {
            return (SourceCode.K2UMI.IK2Users)(FindSecurityUsers(Group, Name, Description, Email, Manager, null));
        }

        /// <summary>
        /// Runs GetSecurityUsers with six filters and returns a K2Users collection typed as object,
        /// so callers must cast it. The names are also gathered in arrUsers, only to print them in
        /// the extended trace four to a row.
        /// </summary>
        internal object FindSecurityUsers(string Group = null, string Name = null, string Description = null, string Email = null, string Manager = null, string DisplayName = null)
        {
            object functionReturnValue = null;
            K2Users m_aUsers = new K2Users();
            SqlConnection objConn = new SqlConnection(m_connectionString);
            SqlCommand sqlCommand = new SqlCommand("[CustomUM].[GetSecurityUsers]", objConn);
            SqlParameter sqlParamName = new SqlParameter("@Name", SqlDbType.VarChar, 200);
            SqlParameter sqlParamDescription = new SqlParameter("@Description", SqlDbType.VarChar, 200);
            SqlParameter sqlParamEmail = new SqlParameter("@Email", SqlDbType.VarChar, 200);
            SqlParameter sqlParamManager = new SqlParameter("@Manager", SqlDbType.VarChar, 200);
            SqlParameter sqlParamGroup = new SqlParameter("@Group", SqlDbType.VarChar, 200);
            SqlParameter sqlParamDisplayName = new SqlParameter("@DisplayName", SqlDbType.VarChar, 200);
            ArrayList arrUsers = new ArrayList();
            lock (oSyncObj)
            {
                Trace(">>> SQLUM: FindSecurityUsers(Group='" + Group + "', Name='" + Name + "', Description='" + Description + "', Email='" + Email + "', Manager='" + Manager + "')");
                // Same normalization as the group search, applied to all six filters: null or
                // empty becomes '%' and '*' becomes '%', so a Manager of 'j*' is sent as 'j%'.
                try
                {
                    // Setup paramaters and commands
                    if (string.IsNullOrEmpty(Name))
                        Name = "%";
                    else
                        Name = Name.Replace("*", "%");
                    sqlParamName.Value = Name;

                    if (string.IsNullOrEmpty(Description))
                        Description = "%";
                    else
                        Description = Description.Replace("*", "%");
                    sqlParamDescription.Value = Description;

                    if (string.IsNullOrEmpty(Email))
                        Email = "%";
                    else
                        Email = Email.Replace("*", "%");
                    sqlParamEmail.Value = Email;

                    if (string.IsNullOrEmpty(Manager))
                        Manager = "%";
                    else
                        Manager = Manager.Replace("*", "%");
                    sqlParamManager.Value = Manager;

                    if (string.IsNullOrEmpty(Group))
                        Group = "%";
                    else
                        Group = Group.Replace("*", "%");
                    sqlParamGroup.Value = Group;

                    if (string.IsNullOrEmpty(DisplayName))
                        DisplayName = "%";
                    else
                        DisplayName = DisplayName.Replace("*", "%");
                    sqlParamDisplayName.Value = DisplayName;

                    objConn.Open();
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    sqlCommand.Parameters.Add(sqlParamName);
                    sqlCommand.Parameters.Add(sqlParamDescription);
                    sqlCommand.Parameters.Add(sqlParamEmail);
                    sqlCommand.Parameters.Add(sqlParamManager);
                    sqlCommand.Parameters.Add(sqlParamGroup);
                    sqlCommand.Parameters.Add(sqlParamDisplayName);

                    // Execute Query
                    SqlDataReader dr = sqlCommand.ExecuteReader();
                    while (dr.Read())
                    {
                        // The column names read here must match what the procedure returns. A
                        // missing column makes the reader's indexer throw, and the catch logs and
                        // rethrows that error.
                        m_aUsers.Add(new K2User(dr["UName"].ToString(), dr["UDescription"].ToString(), dr["UEmail"].ToString(), dr["ManagerName"].ToString(), dr["DisplayName"].ToString()));
                        arrUsers.Add(dr["UName"].ToString());
                    }
                    dr.Close();

                    // The loop below walks the names in blocks of four, one trace row per block.
                    // With 6 names, the first pass (ii = 0) fills all four slots and the second
                    // (ii = 4) takes the two-name branch, leaving slots three and four blank. With
                    // no names the loop body never runs.
                    string uName;
                    string uName2;
                    string uName3;
                    string uName4;
                    // Reformat the users to 4 fixed columns
                    for (int ii = 0, loopTo = arrUsers.Count - 1; ii <= loopTo; ii += 4)
                    {
                        uName = "";
                        uName2 = "";
                        uName3 = "";
                        uName4 = "";
                        // The branches choose how many of the four slots still have a name. If ii
                        // + 3 is in range the row is full; the last case has only arrUsers[ii].
                        if (ii + 3 <= arrUsers.Count - 1)
                        {
                            uName = Convert.ToString(arrUsers[ii]);
                            uName2 = Convert.ToString(arrUsers[ii + 1]);
                            uName3 = Convert.ToString(arrUsers[ii + 2]);
                            uName4 = Convert.ToString(arrUsers[ii + 3]);
                        }
                        else if (ii + 2 <= arrUsers.Count - 1)
                        {
                            uName = Convert.ToString(arrUsers[ii]);
                            uName2 = Convert.ToString(arrUsers[ii + 1]);
                            uName3 = Convert.ToString(arrUsers[ii + 2]);
                        }
                        else if (ii + 1 <= arrUsers.Count - 1)
                        {
                            uName = Convert.ToString(arrUsers[ii]);
                            uName2 = Convert.ToString(arrUsers[ii + 1]);
                        }
                        else
                        {
                            uName = Convert.ToString(arrUsers[ii]);
                        }

                        // Padding with fifteen spaces and then taking Left(…, 13) fixes each slot
                        // at 13 characters: 'bob' becomes 'bob' plus ten spaces, and
                        // 'Administrator1' is cut to 'Administrator'.
                        uName = uName + "               ";
                        uName2 = uName2 + "               ";
                        uName3 = uName3 + "               ";
                        uName4 = uName4 + "               ";

                        // ii / 4 is 0 only on the first pass, so only the first row carries the
                        // SecurityUsers label.
                        if (ii / 4 == 0)
                            TraceExt("       SecurityUsers: " + Strings.Left(uName, 13) + " " + Strings.Left(uName2, 13) + " " + Strings.Left(uName3, 13) + " " + Strings.Left(uName4, 13));
                        else
                            TraceExt("                    : " + Strings.Left(uName, 13) + " " + Strings.Left(uName2, 13) + " " + Strings.Left(uName3, 13) + " " + Strings.Left(uName4, 13));
                    }
                    // The count line is written even when nothing matched, for example '(0)
                    // Security Users found'.
                    TraceExt("        (" + arrUsers.Count.ToString() + ") Security Users found");

                    functionReturnValue = m_aUsers;
                }
                catch (Exception exception)
                {
                    string msg = exception.Message;
                    Trace("SQL User manager Error: " + msg);
                    throw new Exception(msg);
                }
                finally
                {
                    objConn.Close();
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Looks up one group through GetGroups and returns it with Name and Description set both
        /// as members and in Properties. Name is sent as given, without the '*' to '%' translation
        /// the searches use.
        /// </summary>
        public SourceCode.K2UMI.IK2Group GetGroup(string Name)
        {
            SourceCode.K2UMI.IK2Group functionReturnValue = default(SourceCode.K2UMI.IK2Group);
            SqlConnection objConn = new SqlConnection(m_connectionString);
            SqlCommand sqlCommand = new SqlCommand("[CustomUM].[GetGroups]", objConn);
            SqlParameter sqlParam = new SqlParameter("@GName", SqlDbType.VarChar, 200);
            K2Group oGroup = new K2Group();
            lock (oSyncObj)
            {
                Trace(">>> SQLUM: GetGroup(Name='" + Name + "')");
                try
                {
                    // Setup paramaters and commands
                    objConn.Open();
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    sqlParam.Value = Name;
                    sqlCommand.Parameters.Add(sqlParam);

                    // Execute Query
                    SqlDataReader dr = sqlCommand.ExecuteReader();
                    int Count = 0;
                    // Only the first row is read, so any further rows are ignored; Count is 0 at
                    // this point, so the 'Groups:' label is the one written.
                    if (dr.Read())
                    {
                        oGroup.Name = dr["Name"].ToString();
                        oGroup.Description = dr["Description"].ToString();
                        oGroup.Properties.Add("Name", dr["Name"].ToString());
                        oGroup.Properties.Add("Description", dr["Description"].ToString());
                        if (Count == 0)
                            TraceExt("        Groups: " + dr["Name"].ToString());
                        else
                            TraceExt("              : " + dr["Name"].ToString());

                        Count += 1;
                    }
                    else
                    {
                        // Returning from inside the try still runs the finally, so the connection
                        // is closed. The caller gets null, not an exception, for an unknown group.
                        return null;
                    }
                    dr.Close();

                    functionReturnValue = oGroup;
                }
                catch (Exception exception)
                {
                    string msg = exception.Message;
                    Trace("SQL User manager Error:" + msg);
                    throw new Exception(msg);
                }
                finally
                {
                    objConn.Close();
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Two-step lookup: GetUsers fetches the details and UserID for the name, then
        /// GetManageUsers is run with that UserID. The user names it returns, which the trace
        /// labels as managed by this user, are stored on the user through PopulateUserList. An
        /// unknown name returns null without running the second query.
        /// </summary>
        public SourceCode.K2UMI.IK2User GetUser(string Name)
        {
            SourceCode.K2UMI.IK2User functionReturnValue = default(SourceCode.K2UMI.IK2User);
            SqlConnection objConn = new SqlConnection(m_connectionString);
            SqlCommand sqlCommand = new SqlCommand("[CustomUM].[GetUsers]", objConn);
            SqlParameter sqlParam = new SqlParameter("@UName", SqlDbType.VarChar, 200);
            K2User oUser = new K2User();
            ArrayList arrUsers = new ArrayList();
            int UserID;
            lock (oSyncObj)
            {
                Trace(">>> SQLUM: GetUser(Name='" + Name + "')");
                try
                {
                    // Setup paramaters and commands
                    objConn.Open();
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    sqlParam.Value = Name;
                    sqlCommand.Parameters.Add(sqlParam);

                    // Execute Query
                    SqlDataReader dr = sqlCommand.ExecuteReader();
                    if (dr.Read())
                    {
                        // UserID is read only here and is needed for the second query.
                        // Convert.ToInt32 throws if the column is DBNull, and the catch reports
                        // that as an error.
                        UserID = Convert.ToInt32(dr["UserID"]);
                        oUser.Name = dr["UserName"].ToString();
                        oUser.Description = dr["UserDescription"].ToString();
                        oUser.Email = dr["UserEmail"].ToString();
                        oUser.Manager = dr["ManagerName"].ToString();
                        // Properties holds the same values as the members set above, plus
                        // DisplayName, which is set only in Properties here.
                        oUser.Properties.Add("Name", dr["UserName"].ToString());
                        oUser.Properties.Add("Description", dr["UserDescription"].ToString());
                        oUser.Properties.Add("Email", dr["UserEmail"].ToString());
                        oUser.Properties.Add("Manager", dr["ManagerName"].ToString());
                        oUser.Properties.Add("DisplayName", dr["DisplayName"].ToString());
                        TraceExt("        UserDetails: UserID='" + Conversions.ToString(UserID) + "'");
                        TraceExt("                   : Name='" + oUser.Name + "'");
                        TraceExt("                   : Description='" + oUser.Description + "'");
                        TraceExt("                   : Email='" + oUser.Email + "'");
                        TraceExt("                   : Manager='" + oUser.Manager + "'");
                        TraceExt("                   : Properties='DisplayName=" + dr["DisplayName"].ToString() + "'");
                    }
                    else
                    {
                        return null;
                    }
                    // The first reader must be closed before the same command and connection run
                    // the second procedure. Unless multiple active result sets are enabled in the
                    // connection string, ExecuteReader fails while another reader is open.
                    dr.Close();

                    // Reuse the command for getting Manage Users
                    sqlCommand.CommandText = "[CustomUM].[GetManageUsers]";
                    // Clearing removes the @UName parameter, which GetManageUsers would otherwise
                    // receive alongside @UserID.
                    sqlCommand.Parameters.Clear();
                    sqlParam = new SqlParameter("@UserID", SqlDbType.Int, 4);
                    sqlParam.Value = UserID;
                    sqlCommand.Parameters.Add(sqlParam);

                    // Execute Query
                    dr = sqlCommand.ExecuteReader();
                    while (dr.Read())
                        arrUsers.Add(dr["UserName"].ToString());
                    dr.Close();

                    // Same four-column trace layout as in FindSecurityUsers, labelled
                    // ManagedUsers; with 5 managed names, the rows hold four names and then one.
                    string uName;
                    string uName2;
                    string uName3;
                    string uName4;
                    // Reformat the users to 4 fixed columns
                    for (int ii = 0, loopTo = arrUsers.Count - 1; ii <= loopTo; ii += 4)
                    {
                        uName = "";
                        uName2 = "";
                        uName3 = "";
                        uName4 = "";
                        if (ii + 3 <= arrUsers.Count - 1)
                        {
                            uName = Convert.ToString(arrUsers[ii]);
                            uName2 = Convert.ToString(arrUsers[ii + 1]);
                            uName3 = Convert.ToString(arrUsers[ii + 2]);
                            uName4 = Convert.ToString(arrUsers[ii + 3]);
                        }
                        else if (ii + 2 <= arrUsers.Count - 1)
                        {
                            uName = Convert.ToString(arrUsers[ii]);
                            uName2 = Convert.ToString(arrUsers[ii + 1]);
                            uName3 = Convert.ToString(arrUsers[ii + 2]);
                        }
                        else if (ii + 1 <= arrUsers.Count - 1)
                        {
                            uName = Convert.ToString(arrUsers[ii]);
                            uName2 = Convert.ToString(arrUsers[ii + 1]);
                        }
                        else
                        {
                            uName = Convert.ToString(arrUsers[ii]);
                        }

                        uName = uName + "               ";
                        uName2 = uName2 + "               ";
                        uName3 = uName3 + "               ";
                        uName4 = uName4 + "               ";

                        if (ii / 4 == 0)
                            TraceExt("       ManagedUsers: " + Strings.Left(uName, 13) + " " + Strings.Left(uName2, 13) + " " + Strings.Left(uName3, 13) + " " + Strings.Left(uName4, 13));
                        else
                            TraceExt("                   : " + Strings.Left(uName, 13) + " " + Strings.Left(uName2, 13) + " " + Strings.Left(uName3, 13) + " " + Strings.Left(uName4, 13));
                    }
                    TraceExt("        (" + arrUsers.Count.ToString() + ") Users Managed by " + Name);
                    // The managed-user names are passed in the procedure's row order, after all
                    // tracing is done.
                    oUser.PopulateUserList(arrUsers);
                    functionReturnValue = oUser;
                }
                catch (Exception exception)
                {
                    string msg = exception.Message;
                    Trace("SQL User manager Error:" + msg);
                    throw new Exception(msg);
                }
                finally
                {
                    objConn.Close();
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Reads the trace settings, resets the log file, loads and tests the connection string,
        /// and finally creates the lock object. Errors in the trace settings or log file are
        /// swallowed. A connection failure is logged and rethrown with an error prefix added to the
        /// message.
        /// </summary>
        public void Init(string ConnectionString)
        {
            try
            {
                // First do try loading for Tracing Configuration Settings
                try
                {
                    var config = new ConfigSettings();
                    // The settings are parsed in order, and a missing or non-boolean value throws
                    // into the catch below, leaving the later flags false. For example, if
                    // TraceToFile fails to parse, TraceToConsole stays as already set and file and
                    // extended tracing stay off.
                    blnTraceToConsole = bool.Parse(config.GetSetting("TraceToConsole"));
                    blnTraceToFile = bool.Parse(config.GetSetting("TraceToFile"));
                    blnExtendedTrace = bool.Parse(config.GetSetting("ExtendedTrace"));
                    bool KeepLogBackup = bool.Parse(config.GetSetting("KeepLogBackup"));
                    // Log file (if Tracing is enabled) will be placed alongside the SQLUM.dll
                    // To Create it we need Write permissions on the SB Server...
                    sLogFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\SQLUM.log";
                    // With KeepLogBackup on, an existing log is copied to
                    // SQLUM_yyyyMMddHHmmss.log, named from the current local time, and the log is
                    // then deleted, so each Init starts a fresh log. A backup with the same
                    // timestamp is deleted first so File.Copy does not fail on an existing target.
                    try
                    {
                        if (KeepLogBackup)
                        {
                            if (File.Exists(sLogFile))
                            {
                                string sBackupFile = sLogFile;
                                sBackupFile = sBackupFile.Replace(".log", "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".log");
                                if (File.Exists(sBackupFile))
                                    File.Delete(sBackupFile);
                                File.Copy(sLogFile, sBackupFile);
                            }
                        }
                        // File.Delete does not treat a missing file as an error, so a first run
                        // with no log passes through. Other failures, such as missing permissions,
                        // land in the catch.
                        File.Delete(sLogFile);
                    }
                    catch (Exception Exception)
                    {
                        // Information.Err().Clear() resets the Visual Basic error object and the
                        // exception is discarded, so log housekeeping problems never stop
                        // initialization.
                        Information.Err().Clear();
                    }
                }
                catch (Exception Exception)
                {
                    Information.Err().Clear();
                }

                // m_connectionString is set only from the SQLUMDB connection string in the
                // configuration file.
                if (ConfigurationManager.ConnectionStrings["SQLUMDB"] != null)
                {
                    // Read from the connection string specified in the app.config file.
                    m_connectionString = ConfigurationManager.ConnectionStrings["SQLUMDB"].ConnectionString;
                }

                // The connection string goes through TraceExt, which redacts any password value
                // before writing when extended tracing and an output are on.
                TraceExt("        SQL ConnectionString='" + m_connectionString + "'");

                // Test SQL Connection
                SqlConnection oConn = new SqlConnection(m_connectionString);
                // Opening and closing a throwaway connection makes Init fail early on a bad server
                // or bad credentials, rather than on the first lookup.
                oConn.Open();
                TraceExt("        SQL ConnectionString Tested successfully");
                oConn.Close();
                // Assigned only after the test connection succeeds; a failed Init leaves it null.
                oSyncObj = new object();
            }
            catch (Exception exception)
            {
                string msg = exception.Message;
                Trace("SQL User manager Error: " + msg);
                throw new Exception("SQL User manager Error:" + msg);
            }
        }

        /// <summary>
        /// Checks the credentials in a connection string against GetLogin and returns the user name
        /// in the caller's casing. It does not take oSyncObj. Every failure path throws, and the
        /// message gives the reason, such as 'Invalid User Name' or 'Invalid Password'.
        /// </summary>
        public string Login(string ConString)
        {

            var functionReturnValue = default(string);
            SqlConnection objConn = new SqlConnection(m_connectionString);
            SqlCommand sqlCommand = new SqlCommand("[CustomUM].[GetLogin]", objConn);
            SqlParameter sqlParamUName = new SqlParameter("@UName", SqlDbType.NVarChar, 200);
            SqlParameter sqlParamPassword = new SqlParameter("@Password", SqlDbType.NVarChar, 200);
            string UserName = string.Empty;
            string Password = string.Empty;
            string retStr;
            // The connection string is traced after redaction. For 'UserID=bob;Password=x', the
            // match runs to the end of the quoted text, so the line ends in 'Password=[Redacted
            // Password]'.
            Trace(">>> SQLUM: Login(ConString='" + ConString + "')");
            // Operators.CompareString treats null as an empty string, so both null and '' take the
            // else branch and are rejected as integrated authentication.
            try
            {
                // Decipher which userName and password we are meant to be using for login...
                if (Operators.CompareString(ConString, "", false) != 0)
                {
                    var objConSetup = new ConnectionSetup();
                    objConSetup.ParseConnectionString(ConString);
                    // Credentials are taken only when a UserID entry is present. Otherwise
                    // UserName and Password stay empty, the empty values are still sent, and the
                    // procedure's result decides the outcome.
                    if (!string.IsNullOrEmpty(objConSetup.ConnectionParameters[ConnectionSetup.ParamKeys.UserID]))
                    {
                        UserName = objConSetup.ConnectionParameters[ConnectionSetup.ParamKeys.UserID];
                        Password = objConSetup.ConnectionParameters[ConnectionSetup.ParamKeys.Password];
                    }
                }
                else
                {
                    retStr = "Login Failed.\r\nSQL User Manager cannot make use of Integrated Authentication, please specify valid credentials.";
                    TraceExt("        Return Value: " + retStr);
                    throw new Exception(retStr);
                }

                // Setup paramaters and commands
                objConn.Open();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                // Setup paramaters and commands
                sqlParamUName.Value = UserName;
                // Both values go in as NVarChar(200) parameters. The password comparison happens
                // in the procedure, which reports it through the PasswordMatch column.
                sqlParamPassword.Value = Password;
                sqlCommand.Parameters.Add(sqlParamUName);
                sqlCommand.Parameters.Add(sqlParamPassword);

                // Execute Query
                var readerObject = sqlCommand.ExecuteReader();
                try
                {
                    // Read didn't return false
                    if (readerObject.Read())
                    {
                        // GetOrdinal throws if PasswordMatch or AccountLocked is missing from the
                        // result, and that error ends the login.
                        int passwordMatchOrdinal = readerObject.GetOrdinal("PasswordMatch");
                        int accountLockedOrdinal = readerObject.GetOrdinal("AccountLocked");
                        // A null PasswordMatch is reported as a stored password that is not
                        // hashed, and the login fails.
                        if (readerObject.IsDBNull(passwordMatchOrdinal))
                        {
                            retStr = "Stored password is not hashed";
                            TraceExt("        Return Value: " + retStr);
                            throw new Exception(retStr);
                        }
                        if (readerObject.GetBoolean(passwordMatchOrdinal) == false)
                        {
                            // A locked account is noted in the trace only when the AccountLocked
                            // column is not at ordinal 0 and is true; the caller still receives
                            // 'Invalid Password'.
                            retStr = "Invalid Password";
                            // check Account Locked
                            if (accountLockedOrdinal > 0 & readerObject.GetBoolean(accountLockedOrdinal))
                            {
                                Trace("        Authentication Failed, the account for user '" + UserName + "' is currently locked");
                            }
                            TraceExt("        Return Value: " + retStr);
                            throw new Exception(retStr);
                        }
                        // The name returned by the procedure must equal the supplied one, ignoring
                        // case. 'bob' and 'BOB' pass; a different name fails with both names in
                        // the message.
                        if (Operators.CompareString(Strings.UCase(UserName), Strings.UCase(readerObject["UserName"].ToString()), false) != 0)
                        {
                            // Invalid Username
                            retStr = "Wrong User Authenticated: '" + UserName + "' vs. '" + readerObject["UserName"].ToString() + "'";
                            TraceExt("        Return Value: " + retStr);
                            UserName = "";
                            throw new Exception(retStr);
                        }
                    }
                    else
                    {
                        retStr = "Invalid User Name";
                        TraceExt("        Return Value: " + retStr);
                        throw new Exception(retStr);
                    }
                    // Reaching this point means the row passed all three checks; the finally
                    // disposes the reader on both success and exception.
                    readerObject.Close();
                }
                finally
                {
                    if (readerObject != null)
                    {
                        ((IDisposable)readerObject).Dispose();
                    }
                }

                TraceExt("        Return Value: " + UserName);
                functionReturnValue = UserName;
            }
            catch (Exception exception)
            {
                string msg = exception.Message;
                Trace("SQL User manager Error: " + msg);
                throw new Exception(msg);
            }
            finally
            {
                // Runs whether the login succeeded or not, after the reader has been disposed.
                objConn.Close();
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Turns a destination-rule XML document into a flat list of user names. For each DestRule
        /// in document order, SendTo destinations add names, SendToManager destinations add
        /// managers, and Exclude destinations remove names already in the list. Duplicates are
        /// kept. An Exclude only removes names collected so far, so a later rule can add an
        /// excluded name back.
        /// </summary>
        public ArrayList ResolveQueue(string Data)
        {
            ArrayList functionReturnValue = default(ArrayList);
            ArrayList arrUserNames = new ArrayList();
            XmlDocument xmlData = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // data.
            xmlData.XmlResolver = null;

            string oGroupName;
            lock (oSyncObj)
            {
                oGroupName = "";
                // LoadXml runs outside the try, so malformed XML throws to the caller instead of
                // producing the empty list that other failures return.
                xmlData.LoadXml(Data);

                arrUserNames.Clear();
                try
                {
                    // Each DestRule must contain SendTo, SendToManager and Exclude children, and
                    // each Dest needs Name and Type attributes. A missing one causes a
                    // NullReferenceException, which the catch turns into an empty result.
                    foreach (XmlElement xmlRule in xmlData.DocumentElement.SelectNodes("DestRule"))
                    {
                        // Process 'SendTo' elements
                        foreach (XmlElement xmlDestElement in xmlRule.SelectSingleNode("SendTo").SelectNodes("Dest"))
                        {
                            oGroupName = xmlDestElement.Attributes.GetNamedItem("Name").Value;
                            // The Type comparison is case-sensitive: only the exact value 'Group'
                            // expands through ResolveGroupUsers, and any other Type is treated as
                            // a single user name.
                            if (Operators.CompareString(xmlDestElement.Attributes.GetNamedItem("Type").Value, "Group", false) == 0)
                                ResolveGroupUsers(ref arrUserNames, oGroupName, "Send To");
                            else
                                arrUserNames.Add(oGroupName);
                        }
                        // Process 'SendToManager' elements
                        foreach (System.Xml.XmlElement xmlDestElement in xmlRule.SelectSingleNode("SendToManager").SelectNodes("Dest"))
                        {
                            // For a group, ResolveGroupUsers adds each member's manager rather
                            // than the members themselves.
                            oGroupName = xmlDestElement.Attributes.GetNamedItem("Name").Value;
                            if (Operators.CompareString(xmlDestElement.Attributes.GetNamedItem("Type").Value, "Group", false) == 0)
                                ResolveGroupUsers(ref arrUserNames, oGroupName, "Send To Manager");
                            else
                            {
                                // For a single user, the manager's name is added. An empty result
                                // from GetManager, which also covers lookup errors, adds nothing.
                                string sManager = GetManager(oGroupName);
                                if (Operators.CompareString(sManager, "", false) != 0)
                                    arrUserNames.Add(sManager);
                            }
                        }
                        // Process 'Exclude' elements (Works, but its bad form!)
                        foreach (XmlElement xmlDestElement in xmlRule.SelectSingleNode("Exclude").SelectNodes("Dest"))
                        {
                            // An Exclude of Type Group removes every member of that group from the
                            // names gathered so far.
                            oGroupName = xmlDestElement.Attributes.GetNamedItem("Name").Value;
                            if (Operators.CompareString(xmlDestElement.Attributes.GetNamedItem("Type").Value, "Group", false) == 0)
                                ResolveGroupUsers(ref arrUserNames, oGroupName, "Exclude");
                            else
                            {
                                // Removal works in two passes: first every matching index is
                                // collected, then the indexes are removed in ascending order, each
                                // reduced by the number already removed. For [a, b, a, c]
                                // excluding a, the indexes are 0 and 2. Removing 0 leaves [b, a,
                                // c], and 2 - 1 = 1 removes the second a, giving [b, c].
                                int key = 0;
                                var remList = new ArrayList();
                                foreach (string currentUName in arrUserNames)
                                {
                                    if (Operators.CompareString(currentUName, oGroupName, false) == 0)
                                        remList.Add(key);
                                    key += 1;
                                }
                                int ii2 = 0;
                                foreach (object strKey in remList)
                                {
                                    arrUserNames.RemoveAt(Convert.ToInt32(strKey) - ii2);
                                    ii2 += 1;
                                }
                            }
                        }
                    }


                    // The following block of code is used for Debugging
                    Trace(">>> SQLUM: ResolveQueue('" + oGroupName + "')");
                    // The full input XML appears only in the extended trace. The header line above
                    // names the last Dest processed, because oGroupName keeps its final value from
                    // the loops.
                    TraceExt("        Data='" + Data + "'");
                    // Same fixed-width layout as the user searches, but with three names per row:
                    // with 4 names, the rows hold three names and then one.
                    string uName;
                    string uName2;
                    string uName3;
                    // Reformat the users to 3 fixed columns
                    for (int ii = 0, loopTo2 = arrUserNames.Count - 1; ii <= loopTo2; ii += 3)
                    {
                        uName = "";
                        uName2 = "";
                        uName3 = "";
                        if (ii + 2 <= arrUserNames.Count - 1)
                        {
                            uName = Convert.ToString(arrUserNames[ii]);
                            uName2 = Convert.ToString(arrUserNames[ii + 1]);
                            uName3 = Convert.ToString(arrUserNames[ii + 2]);
                        }
                        else if (ii + 1 <= arrUserNames.Count - 1)
                        {
                            uName = Convert.ToString(arrUserNames[ii]);
                            uName2 = Convert.ToString(arrUserNames[ii + 1]);
                        }
                        else
                        {
                            uName = Convert.ToString(arrUserNames[ii]);
                        }

                        uName = uName + "               ";
                        uName2 = uName2 + "               ";
                        uName3 = uName3 + "               ";

                        // Continuation rows replace the label with spaces as long as oGroupName,
                        // so their names line up under the first row.
                        if (ii / 3 == 0)
                            TraceExt("        '" + oGroupName + "' Resolved to: " + Strings.Left(uName, 13) + " " + Strings.Left(uName2, 13) + " " + Strings.Left(uName3, 13));
                        else
                            TraceExt("         " + Strings.Space(Strings.Len(oGroupName)) + "             : " + Strings.Left(uName, 13) + " " + Strings.Left(uName2, 13) + " " + Strings.Left(uName3, 13));
                    }
                    TraceExt("        (" + arrUserNames.Count.ToString() + ") Members found");

                    functionReturnValue = arrUserNames;
                }
                catch (Exception exception)
                {
                    // Any failure after parsing, including one rethrown by ResolveGroupUsers, is
                    // logged and answered with an empty list instead of an exception.
                    string msg = exception.Message;
                    Trace("SQL User manager Error: " + msg);
                    Trace("An empty Array List was sent back to K2Server.");
                    arrUserNames.Clear();
                    functionReturnValue = arrUserNames;
                }
            }
            return functionReturnValue;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Expands one group through GetSecurityUsers, sending '%' for the other filters and the
        /// group name unchanged, then applies the members to arrUserNames by oSection. 'Send To'
        /// appends each member, 'Send To Manager' appends each member's non-empty manager, and
        /// 'Exclude' removes every occurrence of each member. Any other section leaves the list
        /// unchanged. It is called only from ResolveQueue, under that method's lock.
        /// </summary>
        private void ResolveGroupUsers(ref ArrayList arrUserNames, string GroupName, string oSection)
        {
            SqlConnection objConn = new SqlConnection(m_connectionString);
            SqlCommand sqlCommand = new SqlCommand("[CustomUM].[GetSecurityUsers]", objConn);
            SqlParameter sqlParamName = new SqlParameter("@Name", SqlDbType.VarChar, 200);
            SqlParameter sqlParamDescription = new SqlParameter("@Description", SqlDbType.VarChar, 200);
            SqlParameter sqlParamEmail = new SqlParameter("@Email", SqlDbType.VarChar, 200);
            SqlParameter sqlParamManager = new SqlParameter("@Manager", SqlDbType.VarChar, 200);
            SqlParameter sqlParamGroup = new SqlParameter("@Group", SqlDbType.VarChar, 200);
            SqlDataReader dr = default(SqlDataReader);

            try
            {
                // Setup paramaters & Execute Query
                objConn.Open();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlParamName.Value = "%";
                sqlParamDescription.Value = "%";
                sqlParamEmail.Value = "%";
                sqlParamManager.Value = "%";
                sqlParamGroup.Value = GroupName;
                sqlCommand.Parameters.Add(sqlParamName);
                sqlCommand.Parameters.Add(sqlParamDescription);
                sqlCommand.Parameters.Add(sqlParamEmail);
                sqlCommand.Parameters.Add(sqlParamManager);
                sqlCommand.Parameters.Add(sqlParamGroup);
                dr = sqlCommand.ExecuteReader();

                // Process Users in Group...
                if (Operators.CompareString(oSection, "Send To", false) == 0)
                {
                    // Members are appended in row order, without checking for names already
                    // present.
                    while (dr.Read())
                        arrUserNames.Add(dr["UName"].ToString());
                }
                else if (Operators.CompareString(oSection, "Send To Manager", false) == 0)
                {
                    while (dr.Read())
                    {
                        // GetManager opens its own connection, so this reader on objConn stays
                        // open while each member's manager is looked up.
                        string sManager = GetManager(dr["UName"].ToString());
                        if (Operators.CompareString(sManager, "", false) != 0)
                            arrUserNames.Add(sManager);
                    }
                }
                else if (Operators.CompareString(oSection, "Exclude", false) == 0)
                {
                    ArrayList remList = new ArrayList();

                    while (dr.Read())
                    {
                        // For each member row, all exact, case-sensitive matches are collected and
                        // then removed with the same index shift as in ResolveQueue. remList is
                        // cleared so the next member starts from a fresh set of indexes.
                        for (int hh = arrUserNames.Count - 1, ii = 0; ii <= hh; ii++)
                        {
                            if (Operators.ConditionalCompareObjectEqual(arrUserNames[ii], dr["UName"].ToString(), false))
                                remList.Add(ii);
                        }
                        for (int hh = remList.Count - 1, ii2 = 0; ii2 <= hh; ii2++)
                            arrUserNames.RemoveAt(Conversions.ToInteger(remList[ii2]) - ii2);
                        remList.Clear();
                    }
                }
            }
            catch (Exception exception)
            {
                string msg = exception.Message;
                // Errors go straight to the console rather than through Trace, then are rethrown
                // for ResolveQueue to log and turn into an empty list.
                System.Console.WriteLine("        Error: " + msg);
                throw new Exception(msg);
            }
            finally
            {
                // dr is still null if opening or executing failed, hence the check before closing
                // it.
                if (dr != null)
                    dr.Close();
                objConn.Close();
            }

        }

        /// <summary>
        /// Returns the UserName column of the first row that GetManager gives for the user, or an
        /// empty string when there is no row or any error occurs; callers treat '' as no manager.
        /// </summary>
        private string GetManager(string UserName)
        {
            var functionReturnValue = default(string);
            SqlConnection objConn = new SqlConnection(m_connectionString);
            SqlCommand sqlCommand = new SqlCommand("[CustomUM].[GetManager]", objConn);
            SqlParameter sqlParam = new SqlParameter("@UserName", SqlDbType.VarChar, 200);
            SqlDataReader dr = default(SqlDataReader);

            try
            {
                // Setup paramaters and commands
                objConn.Open();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlParam.Value = UserName;
                sqlCommand.Parameters.Add(sqlParam);

                // Execute Query
                dr = sqlCommand.ExecuteReader();
                if (dr.Read())
                {
                    functionReturnValue = dr["UserName"].ToString();
                }
                else
                {
                    functionReturnValue = "";
                }
            }
            catch (Exception)
            {
                functionReturnValue = "";
            }
            finally
            {
                if (dr != null)
                    dr.Close();
                objConn.Close();
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Writes when console or file tracing is on, after redacting password values. Each file
        /// write opens the log in append mode and prefixes the local time. Any error, such as a
        /// locked file or an unset sLogFile, is swallowed so tracing never affects the caller.
        /// </summary>
        internal void Trace(string msg)
        {
            try
            {
                if (blnTraceToConsole | blnTraceToFile)
                {
                    msg = Conversions.ToString(K2UserManager.RedactPassword(msg));
                }
                // Display trace in console
                if (blnTraceToConsole)
                    System.Console.WriteLine(msg);

                // Write trace to logfile
                if (blnTraceToFile)
                {
                    using (System.IO.StreamWriter objSW = new System.IO.StreamWriter(sLogFile, true))
                    {
                        objSW.WriteLine(DateTime.Now.ToString() + ": " + msg);
                    }
                }

            }
            catch (Exception ex)
            {
                Information.Err().Clear();
            }
        }

        /// <summary>
        /// Same outputs and redaction as Trace, but only when blnExtendedTrace is also on; with
        /// extended tracing off, nothing is written even if console or file tracing is enabled.
        /// </summary>
        internal void TraceExt(string msg)
        {
            try
            {
                if (blnExtendedTrace & (blnTraceToConsole | blnTraceToFile))
                    msg = Conversions.ToString(K2UserManager.RedactPassword(msg)); // Redact Password in Extended Trace (Logging)

                if (blnTraceToConsole & blnExtendedTrace)
                    System.Console.WriteLine(msg);

                if (blnTraceToFile & blnExtendedTrace)
                {
                    using (System.IO.StreamWriter objSW = new System.IO.StreamWriter(sLogFile, true))
                        objSW.WriteLine(DateTime.Now.ToString() + ": " + msg);
                }
            }
            catch (Exception ex)
            {
                Information.Err().Clear();
            }
        }
        /// <summary>
        /// Returns name as given, null included; FindSecurityUsers passes non-empty Manager and
        /// DisplayName filters through it before the '*' translation.
        /// </summary>
        public string FormatItemName(string name)
        {
            string tempName;
            tempName = name;
            return tempName;
        }

        /// <summary>
        /// Replaces the group 5 value of every passwordRegEx match with the redaction text and
        /// returns the result typed as object; null or empty input comes back unchanged. For
        /// example, 'Data Source=s;Password=abc;' becomes 'Data Source=s;Password=[Redacted
        /// Password];'.
        /// </summary>
        public static object RedactPassword(string message)
        {
            object functionReturnValue = null;
            if (string.IsNullOrEmpty(message))
                return message;

            MatchCollection matches = passwordRegEx.Matches(message);
            foreach (Match match in matches)
                message = message.Replace(match.Groups[5].Value, RedactedMessage);
            functionReturnValue = message;
            return functionReturnValue;

        }

        #endregion

    }


}
