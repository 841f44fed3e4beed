/*
 * Reads workflow audit and process performance reports from a log database. Each report's query
 * starts as an XML definition embedded in the assembly, which HelperFunctions turns into SQL text
 * using the caller's filter dictionary, filter string and placeholder replacements. There are two
 * paths. The plain query methods run that text through the stored DacSettings and map each row
 * into a plain record added to a fresh collection. The methods ending in SQL instead fill a
 * supplied SqlExecute with parameters and return the query text for the caller to run. Query
 * methods never touch the calling instance's own list; they only read its settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using SourceCode.Data.DacClient;
using SourceCode.Data;
using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;


namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    #region Process Instance Audit

    /// <summary>
    /// One row of the process instance audit report, filled by GetProcessInstanceAuditData from the
    /// ProcName, ProcInstID, AuditDescription, Date, Folio and UserName columns; it only stores the
    /// values.
    /// </summary>
    public class ProcessInstanceAudit
    {
        private int _procInstID;
        private string _procName;
        private string _folio;
        private string _userName;
        private DateTime _date;
        private string _auditDescription;

        public string AuditDescription
        {
            get { return _auditDescription; }
            set { _auditDescription = value; }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Folio
        {
            get { return _folio; }
            set { _folio = value; }
        }

        public string ProcName
        {
            get { return _procName; }
            set { _procName = value; }
        }

        public int ProcInstID
        {
            get { return _procInstID; }
            set { _procInstID = value; }
        }
    }

    /// <summary>
    /// Holds ProcessInstanceAudit rows and also issues the audit query. The instance that runs the
    /// query only supplies connection settings, and the rows land in a new instance that it
    /// returns. Enumeration yields items in insertion order, which is the row order of the query
    /// result.
    /// </summary>
    public class ProcessInstanceAuditCollection : System.Collections.IEnumerable
    {
        #region Properties

        /// <summary>
        /// Settings for the log database, against which GetProcessInstanceAuditData creates its
        /// command; both settings objects are handed on to the result collection.
        /// </summary>
        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Builds DacSettings from each connection string through HelperFunctions.CreateDacSettings
        /// and hands them to the settings constructor, so both constructors end in the same state.
        /// </summary>
        public ProcessInstanceAuditCollection(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString)) { }

        /// <summary>
        /// Backing list for Add, Remove and enumeration; it starts empty and this class never
        /// replaces it.
        /// </summary>
        private List<ProcessInstanceAudit> list = new List<ProcessInstanceAudit>();

        public ProcessInstanceAuditCollection(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        #endregion

        #region Method(s)

        public ProcessInstanceAuditCollection GetProcessInstanceAuditData(string user, Dictionary<string, string> filter, string containers)
        {
            var result = new ProcessInstanceAuditCollection(_workflowLogDacSettings, _workflowDacSettings);

            try
            {
                // The resource name must match the embedded file's namespace-qualified name
                // exactly, or GetManifestResourceStream returns null and no definition is loaded.
                XmlDocument x = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessInstanceAudit.xml"));
                DataTable dt = new DataTable("result");

                // No replacement table is passed (null), so only the filter shapes the query text;
                // AddCommandParameters then binds the parameters that the same XML definition
                // describes, taking values from the filter.
                var cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(x, null, filter), CommandType.Text);
                HelperFunctions.AddCommandParameters(ref cmd, x, filter);

                // @User and @Containers are bound on every call whatever the filter holds, so the
                // report query can always refer to them.
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);

                // The query text carries a {0} slot for a database prefix. When the query runs
                // directly on the log connection, the slot is emptied so table names resolve in
                // the connection's own database; the SQL variant fills the same slot instead.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");
                // The command is disposed once the table has been read; by then the rows are
                // already held in dt.
                using (cmd)
                {
                    dt = cmd.ExecuteDataTable();
                }

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        ProcessInstanceAudit audit = new ProcessInstanceAudit();
                        audit.ProcName = row["ProcName"].ToString();
                        // ProcInstID goes through its string form, so a DBNull value becomes an
                        // empty string and makes Convert.ToInt32 throw FormatException, which then
                        // leaves the method through the catch.
                        audit.ProcInstID = Convert.ToInt32(row["ProcInstID"].ToString());
                        audit.AuditDescription = row["AuditDescription"].ToString();
                        // A direct cast: a DBNull Date throws InvalidCastException rather than
                        // giving a default date.
                        var date = (DateTime)row["Date"];
                        // Adds one second when the milliseconds part is 500 or more, but keeps the
                        // milliseconds. For example, 12:00:07.750 becomes 12:00:08.750 while
                        // 12:00:07.499 is unchanged, so a value shown to the whole second reads as
                        // rounded.
                        audit.Date = date.Millisecond > 499 ? date.AddSeconds(1) : date; //Rounding the date with Milliseconds to next second if needed
                        audit.Folio = row["Folio"].ToString();
                        audit.UserName = row["UserName"].ToString();

                        result.Add(audit);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex; //throw the exception so it will be displayed in the designer
            }
        }

        /// <summary>
        /// Returns the audit query text instead of running it. Parameters go into the supplied
        /// SqlExecute, and the caller executes the text with them. Unlike
        /// GetProcessInstanceAuditData, the {0} slot is filled with a database prefix, so the query
        /// can reach the log database from another connection.
        /// </summary>
        public string GetProcessInstanceAuditDataSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            ProcessInstanceAuditCollection result = new ProcessInstanceAuditCollection(String.Empty, String.Empty);

            try
            {
                // Reads the same embedded definition as GetProcessInstanceAuditData, so both
                // variants build the same query apart from the prefix and the optional
                // filterString.
                XmlDocument x = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessInstanceAudit.xml"));

                string myString = String.Empty;
                // A non-empty filterString selects the overload that also takes the free-text
                // filter; a null or empty one uses the filter dictionary alone.
                if (!string.IsNullOrEmpty(filterString))
                {
                    myString = HelperFunctions.GetReportQuery(x, null, filter, filterString);
                }
                else
                {
                    myString = HelperFunctions.GetReportQuery(x, null, filter);
                }

                // A null user is sent as DBNull.Value, because a SqlParameter whose Value is null
                // counts as not supplied.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                // Each call adds these parameters to se, so calling twice with the same SqlExecute
                // adds them twice.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                string dbSource = string.Empty;

                // DifferentSQLServer selects a three-part prefix that includes the server name.
                // With ServerName "S1" and InitialCatalog "Log" the prefix is "[S1].[Log].[dbo].",
                // which is then put in front of the table names at {0}.
                if (se.DifferentSQLServer)
                {
                    dbSource = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    // Only arguments 1 and 2 appear in this format, so InitialCatalog "Log" gives
                    // "[Log].[dbo]." and the server name passed as argument 0 is ignored.
                    dbSource = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                // string.Format reads every brace in the query text, so apart from {0} the text
                // must hold no unescaped braces, or a FormatException is thrown.
                myString = string.Format(myString, dbSource);
                // The definition's filter-driven parameters go into se after @User and
                // @Containers.
                HelperFunctions.AddSqlQueryParameters(ref se, x, filter);
                // The definition document is cleared once the query text and parameters are built;
                // nothing reads it afterwards.
                x.RemoveAll();
                x = null;
                return myString;
            }
            catch (Exception ex)
            {
                throw ex; //throw the exception so it will be displayed in the designer
            }
        }

        /// <summary>
        /// Adds without checking for duplicates or null, so the same instance can appear twice.
        /// </summary>
        public void Add(ProcessInstanceAudit actInstAudit)
        {
            list.Add(actInstAudit);
        }


        /// <summary>
        /// Removes the first item equal by reference, since ProcessInstanceAudit does not override
        /// Equals; an item that is not present is ignored.
        /// </summary>
        public void Remove(ProcessInstanceAudit actInstAudit)
        {
            list.Remove(actInstAudit);
        }

        #endregion

        #region Implementation of IEnumerable

        /// <summary>
        /// Returns the list's own enumerator, so adding or removing items during a foreach throws
        /// InvalidOperationException.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion
    }

    #endregion

    #region Process Instance XML Audit

    /// <summary>
    /// One row of the process instance XML audit report, filled by GetProcessInstanceXMLAudit.
    /// Name, Location and Value are copied as text from the columns of the same names.
    /// </summary>
    public class ProcessInstanceXMLAudit
    {
        public string ProcName { get; set; }
        public int ProcInstID { get; set; }
        public string Name { get; set; }
        public string Folio { get; set; }
        public string UserName { get; set; }
        public string Location { get; set; }
        public string Value { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// Follows the same pattern as ProcessInstanceAuditCollection for the XML audit report, adding
    /// a read-only indexer and a parameterless constructor. The collection returned by its query is
    /// built without settings, so that collection can hold rows but cannot run a query itself.
    /// </summary>
    public class ProcessInstanceXMLAuditCollection : System.Collections.IEnumerable
    {
        #region Propoerties

        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;

        /// <summary>
        /// The index must lie between 0 and Count-1; any other value throws
        /// ArgumentOutOfRangeException from the list.
        /// </summary>
        public ProcessInstanceXMLAudit this[int index]
        {
            get { return (_list[index]); }
        }

        #endregion

        #region Fields

        private List<ProcessInstanceXMLAudit> _list = new List<ProcessInstanceXMLAudit>();

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Leaves both settings null, so an instance built this way can only hold items; its query
        /// methods would dereference null settings.
        /// </summary>
        public ProcessInstanceXMLAuditCollection() { }

        public ProcessInstanceXMLAuditCollection(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString)) { }

        public ProcessInstanceXMLAuditCollection(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
            : this()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        #endregion

        #region Method(s)

        /// <summary>
        /// Runs the XML audit report and streams the rows through a data reader into a new
        /// collection. Unlike the plain audit query, filterString is always passed to
        /// GetReportQuery, whether or not it is null.
        /// </summary>
        public ProcessInstanceXMLAuditCollection GetProcessInstanceXMLAudit(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            // Created before the try so that the finally block can clear it whether the load, the
            // query or the mapping succeeds or fails.
            XmlDocument x = new XmlDocument();
            ProcessInstanceXMLAuditCollection result = new ProcessInstanceXMLAuditCollection();

            try
            {
                x.LoadXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessInstanceXMLAudit.xml"));

                var cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(x, null, filter, filterString), CommandType.Text);
                HelperFunctions.AddCommandParameters(ref cmd, x, filter);

                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);

                // Empties the {0} database-prefix slot for direct execution on the log connection,
                // as GetProcessInstanceAuditData does.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");
                using (cmd)
                {
                    // The reader is disposed before the command, so it is closed while the command
                    // still exists.
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ProcessInstanceXMLAudit data = new ProcessInstanceXMLAudit();
                            
                            data.ProcName = reader["ProcName"].ToString();
                            // A DBNull ProcInstID turns into an empty string, and Convert.ToInt32
                            // then throws FormatException.
                            data.ProcInstID = Convert.ToInt32(reader["ProcInstID"].ToString());
                            data.Name = reader["Name"].ToString();
                            data.Folio = reader["Folio"].ToString();
                            data.UserName = reader["UserName"].ToString();
                            data.Location = reader["Location"].ToString();
                            data.Value = reader["Value"].ToString();

                            // Date goes to text and back in the current culture. The default
                            // DateTime text has no milliseconds, so they are dropped, and a DBNull
                            // date becomes an empty string that makes Convert.ToDateTime throw.
                            data.Date = Convert.ToDateTime(reader["Date"].ToString());

                            result.Add(data);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw ex; //throw the exception so it will be displayed in the designer
            }
            finally
            {
                // Runs after the return value has been built and also when an exception leaves the
                // method, so the document is always cleared.
                if (x != null)
                {
                    x.RemoveAll();
                    x = null;
                }
            }
        }

        /// <summary>
        /// Returns the XML audit query text and fills se with its parameters, in the same way as
        /// GetProcessInstanceAuditDataSQL, including the database prefix chosen by
        /// DifferentSQLServer.
        /// </summary>
        public string GetProcessInstanceXMLAuditSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            XmlDocument x = new XmlDocument();

            try
            {
                x.LoadXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessInstanceXMLAudit.xml"));

                string myString = string.Empty;
                if (!string.IsNullOrEmpty(filterString))
                {
                    myString = HelperFunctions.GetReportQuery(x, null, filter, filterString);
                }
                else
                {
                    myString = HelperFunctions.GetReportQuery(x, null, filter);
                }

                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                string dbSource = string.Empty;

                // Same prefix choice as the plain audit variant: the three-part form with the
                // server name, or the two-part catalog and schema form.
                if (se.DifferentSQLServer)
                {
                    dbSource = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    dbSource = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                // The same brace rule applies here: only {0} may appear unescaped in the query
                // text.
                myString = string.Format(myString, dbSource);
                HelperFunctions.AddSqlQueryParameters(ref se, x, filter);
                return myString;
            }
            catch (Exception ex)
            {
                throw ex; //throw the exception so it will be displayed in the designer
            }
            finally
            {
                if (x != null)
                {
                    x.RemoveAll();
                    x = null;
                }
            }
        }

        /// <summary>
        /// Accepts duplicates and null without checks.
        /// </summary>
        public void Add(ProcessInstanceXMLAudit item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// The Contains check makes removing an absent item do nothing; only the first equal item
        /// is removed.
        /// </summary>
        public void Remove(ProcessInstanceXMLAudit item)
        {
            if (_list.Contains(item))
            {
                _list.Remove(item);
            }
        }

        #endregion

        #region Implementation of IEnumerable

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion
    }
    #endregion

    /// <summary>
    /// One duration-statistics row of the performance reports. The same type serves all four period
    /// reports, and each query method fills only the period field that matches it (Day, Week, Month
    /// or Year), leaving the others at their defaults.
    /// </summary>
    public class ProcessPerformance
    {
        #region Properties

        /// <summary>
        /// Set only by the settings constructors; report rows are created with the parameterless
        /// constructor, so for them it stays null.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        public int ProcSetID { get; set; }
        public string Folder { get; set; }
        public string ProcessName { get; set; }

        public DateTime Day { get; set; }
        public string Week { get; set; }
        public string Month { get; set; }
        public string Year { get; set; }

        /// <summary>
        /// The durations are parsed from the reader's text with decimal.Parse, and they keep
        /// whatever unit the report query returns.
        /// </summary>
        public decimal MaxDuration { get; set; }
        public decimal MinDuration { get; set; }
        public decimal AvgDuration { get; set; }
        public decimal ExpectedDuration { get; set; }
        public string Status { get; set; }

        #endregion

        #region Constructor(s)

        public ProcessPerformance() { }

        public ProcessPerformance(string workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString)) { }

        public ProcessPerformance(DacSettings workflowLogDacSettings) : this()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        #endregion
    }

    /// <summary>
    /// Holds ProcessPerformance rows and also runs the four period reports. Each query returns a
    /// new ProcessPerformances built with the parameterless constructor, so the result holds rows
    /// but no settings. Dispose clears the list and sets it to null.
    /// </summary>
    public class ProcessPerformances : System.Collections.IEnumerable, IDisposable
    {
        #region Fields

        private DacSettings _workflowLogDacSettings;

        private List<ProcessPerformance> _list = new List<ProcessPerformance>();

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Sets no DacSettings, so a query method called on this instance throws
        /// NullReferenceException when it creates the command.
        /// </summary>
        public ProcessPerformances() { }

        public ProcessPerformances(string workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString)) { }

        public ProcessPerformances(DacSettings workflowLogDacSettings) : this()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        #endregion

        #region Method(s)
        /// <summary>
        /// The index must lie between 0 and Count-1, or the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ProcessPerformance this[int i]
        {
            get { return (_list[i]); }
        }
        public void Add(ProcessPerformance item)
        {
            _list.Add(item);
        }


        public void Remove(ProcessPerformance item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Day-on-day report. Seven replacement pairs swap bracketed tokens in the report text for
        /// the filterString text or for parameter names, and the parameters get their values from
        /// the filter dictionary or from defaults. filter must not be null, since its keys are
        /// checked directly.
        /// </summary>
        public ProcessPerformances GetProcessPerformanceDayOnDay(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            ProcessPerformances result = new ProcessPerformances();

            try
            {
                XmlDocument x = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceDayOnDay.xml"));

                // Each row is a token and replacement pair handed to GetReportQuery. The first
                // swaps "[XWHERE CLAUSE]" for filterString itself; the others map tokens to the
                // parameter names bound below.
                string[,] replacements = new string[7, 2];
                replacements[0, 0] = "[XWHERE CLAUSE]"; replacements[0, 1] = filterString;
                replacements[1, 0] = "[pDataLevel]"; replacements[1, 1] = "@InputDataLevel";
                replacements[2, 0] = "[pProc]"; replacements[2, 1] = "@InputProcSetID";
                replacements[3, 0] = "[pYear]"; replacements[3, 1] = "@InputYear";
                replacements[4, 0] = "[pFolder]"; replacements[4, 1] = "@InputFolder";

                replacements[5, 0] = "[pMonth]"; replacements[5, 1] = "@InputMonth";
                replacements[6, 0] = "[pWeek]"; replacements[6, 1] = "@InputWeek";

                DacCommand cmd = null;
                // A non-empty filterString selects the overload that also receives it; otherwise
                // the "[XWHERE CLAUSE]" pair carries the same empty or null value.
                if (!string.IsNullOrEmpty(filterString))
                {
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(x, replacements, filter, filterString),
                                                               CommandType.Text);
                }
                else
                {
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(x, replacements, filter), CommandType.Text);
                }               
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);
                // Missing filter keys fall back to defaults: DataLevel "1", ProcSetID "0", Year
                // "0", Folder empty, Month "0" and Week "0". A filter holding only ProcSetID "12"
                // binds @InputProcSetID "12" and @InputDataLevel "1"; all of these values are
                // bound as strings.
                cmd.Parameters.AddWithValue("@InputDataLevel", filter.ContainsKey("DataLevel") ? filter["DataLevel"].ToString() : "1");
                cmd.Parameters.AddWithValue("@InputProcSetID", filter.ContainsKey("ProcSetID") ? filter["ProcSetID"].ToString() : "0");
                cmd.Parameters.AddWithValue("@InputYear", filter.ContainsKey("Year") ? filter["Year"] : "0");
                cmd.Parameters.AddWithValue("@InputFolder", filter.ContainsKey("Folder") ? filter["Folder"] : string.Empty);

                cmd.Parameters.AddWithValue("@InputMonth", filter.ContainsKey("Month") ? filter["Month"] : "0");
                cmd.Parameters.AddWithValue("@InputWeek", filter.ContainsKey("Week") ? filter["Week"].ToString() : "0");

                // The {0} slot is emptied and the fixed parameters are already on the command
                // before AddCommandParameters adds the definition's own parameters.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");
                HelperFunctions.AddCommandParameters(ref cmd, x, filter);

                using (cmd)
                {
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ProcessPerformance data = new ProcessPerformance();

                            // Numeric columns are parsed from their text in the current culture,
                            // so a DBNull value becomes an empty string and int.Parse or
                            // decimal.Parse throws FormatException.
                            data.ProcSetID = int.Parse(reader["ProcSetID"].ToString());
                            data.Folder = reader["Folder"].ToString();
                            data.ProcessName = reader["Name"].ToString();
                            // Only Day is filled in this report; Week, Month and Year stay null.
                            data.Day = DateTime.Parse(reader["Day"].ToString());
                            data.MaxDuration = decimal.Parse(reader["MaxDuration"].ToString());
                            data.MinDuration = decimal.Parse(reader["MinDuration"].ToString());
                            data.AvgDuration = decimal.Parse(reader["AvgDuration"].ToString());
                            data.ExpectedDuration = decimal.Parse(reader["ExpectedDuration"].ToString());
                            data.Status = reader["Status"].ToString();

                            result.Add(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception carrying only the message text; the original
                // exception type and its stack trace are not carried over.
                throw new Exception(ex.Message);
            }
            // Reached only when nothing was thrown; a query with no rows returns an empty
            // collection.
            return result;
        }

        public ProcessPerformances GetProcessPerformanceWeekOnWeek(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            ProcessPerformances result = new ProcessPerformances();
            try
            {
                XmlDocument x = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceWeekOnWeek.xml"));

                string[,] replacements = new string[6, 2];
                replacements[0, 0] = "[XWHERE CLAUSE]";
                replacements[0, 1] = filterString;

                replacements[1, 0] = "[pDataLevel]";
                replacements[1, 1] = "@InputDataLevel";

                replacements[2, 0] = "[pProc]";
                replacements[2, 1] = "@InputProcSetID";

                replacements[3, 0] = "[pYear]";
                replacements[3, 1] = "@InputYear";

                replacements[4, 0] = "[pFolderName]";
                replacements[4, 1] = "@InputFolder";

                replacements[5, 0] = "[pMonth]";
                replacements[5, 1] = "@InputMonth";

                DacCommand cmd = null;
                if (!string.IsNullOrEmpty(filterString))
                {
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(x, replacements, filter, filterString),
                                                               CommandType.Text);
                }
                else
                {
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(x, replacements, filter), CommandType.Text);
                }                
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);
                cmd.Parameters.AddWithValue("@InputDataLevel", filter.ContainsKey("DataLevel") ? filter["DataLevel"].ToString() : "1");
                cmd.Parameters.AddWithValue("@InputProcSetID", filter.ContainsKey("ProcSetID") ? filter["ProcSetID"].ToString() : "0");
                cmd.Parameters.AddWithValue("@InputYear", filter.ContainsKey("Year") ? filter["Year"] : "0");
                cmd.Parameters.AddWithValue("@InputFolder", filter.ContainsKey("Folder") ? filter["Folder"] : string.Empty);
                // Month defaults to "1" here, where the day-on-day report defaults it to "0".
                cmd.Parameters.AddWithValue("@InputMonth", filter.ContainsKey("Month") ? filter["Month"] : "1");

                cmd.CommandText = cmd.CommandText.Replace("{0}", "");
                HelperFunctions.AddCommandParameters(ref cmd, x, filter);

                using (cmd)
                {
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ProcessPerformance data = new ProcessPerformance();
                            data.ProcSetID = int.Parse(reader["ProcSetID"].ToString());
                            data.Folder = reader["Folder"].ToString();
                            data.ProcessName = reader["Name"].ToString();
                            // Week is kept as the column's text; Day, Month and Year stay at their
                            // defaults.
                            data.Week = reader["Week"].ToString();
                            data.MaxDuration = decimal.Parse(reader["MaxDuration"].ToString());
                            data.MinDuration = decimal.Parse(reader["MinDuration"].ToString());
                            data.AvgDuration = decimal.Parse(reader["AvgDuration"].ToString());
                            data.ExpectedDuration = decimal.Parse(reader["ExpectedDuration"].ToString());
                            data.Status = reader["Status"].ToString();

                            result.Add(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return result;
        }

        public ProcessPerformances GetProcessPerformanceMonthOnMonth(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            ProcessPerformances result = new ProcessPerformances();
            try
            {
                XmlDocument x = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceMonthOnMonth.xml"));

                string[,] replacements = new string[6, 2];
                replacements[0, 0] = "[XWHERE CLAUSE]";
                replacements[0, 1] = filterString;

                replacements[1, 0] = "[pDataLevel]";
                replacements[1, 1] = "@InputDataLevel";

                replacements[2, 0] = "[pProc]";
                replacements[2, 1] = "@InputProcSetID";

                replacements[3, 0] = "[pYear]";
                replacements[3, 1] = "@InputYear";

                replacements[4, 0] = "[pFolder]";
                replacements[4, 1] = "@InputFolder";

                replacements[5, 0] = "[FullName]";
                replacements[5, 1] = "@InputFullName";
                string splittedFullName = string.Empty;
                // The name list is built when Proc is absent or holds anything but "0"; Proc "0"
                // leaves @InputFullName empty.
                if (!filter.ContainsKey("Proc") || filter["Proc"] != "0")
                {
                    if (filter.ContainsKey("ProcessName"))
                    {
                        string fullname = filter["ProcessName"];
                        if (!string.IsNullOrEmpty(fullname))
                        {
                            // Splits on commas, rejoins with a trailing comma after each part and
                            // then trims the last one: "A,B" gives "A,B," and then "A,B". The
                            // IsNullOrEmpty check means Remove never runs on an empty string.
                            var arrFullname = fullname.Split(',');
                            for (int i = 0; i < arrFullname.Length; i++)
                            {
                                splittedFullName = splittedFullName + arrFullname[i] + ",";
                            }
                            splittedFullName = splittedFullName.Remove(splittedFullName.Length - 1, 1);
                        }

                    }
                }

                DacCommand cmd = null;
                if (!string.IsNullOrEmpty(filterString))
                {
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(x, replacements, filter, filterString), CommandType.Text);
                }
                else
                {
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(x, replacements, filter), CommandType.Text);
                }
                
                cmd.Parameters.AddWithValue("@User", user);
                // @Procs is the raw Proc filter value, or an empty string when that key is absent.
                cmd.Parameters.AddWithValue("@Procs", filter.ContainsKey("Proc") ? filter["Proc"].ToString() : string.Empty);
                cmd.Parameters.AddWithValue("@Containers", containers);
                cmd.Parameters.AddWithValue("@InputDataLevel", filter.ContainsKey("DataLevel") ? filter["DataLevel"].ToString() : "1");
                cmd.Parameters.AddWithValue("@InputProcSetID", filter.ContainsKey("ProcSetID") ? filter["ProcSetID"].ToString() : "0");
                cmd.Parameters.AddWithValue("@InputYear", filter.ContainsKey("Year") ? filter["Year"] : "0");
                cmd.Parameters.AddWithValue("@InputFolder", filter.ContainsKey("Folder") ? filter["Folder"] : string.Empty);
                cmd.Parameters.AddWithValue("@InputFullName", splittedFullName);

                cmd.CommandText = cmd.CommandText.Replace("{0}", "");
                HelperFunctions.AddCommandParameters(ref cmd, x, filter);

                using (cmd)
                {
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ProcessPerformance data = new ProcessPerformance();
                            data.ProcSetID = int.Parse(reader["ProcSetID"].ToString());
                            data.Folder = reader["Folder"].ToString();
                            data.ProcessName = reader["Name"].ToString();
                            // Month is kept as the column's text; Day, Week and Year stay at their
                            // defaults.
                            data.Month = reader["Month"].ToString();
                            data.MaxDuration = decimal.Parse(reader["MaxDuration"].ToString());
                            data.MinDuration = decimal.Parse(reader["MinDuration"].ToString());
                            data.AvgDuration = decimal.Parse(reader["AvgDuration"].ToString());
                            data.ExpectedDuration = decimal.Parse(reader["ExpectedDuration"].ToString());
                            data.Status = reader["Status"].ToString();


                            result.Add(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return result;
        }

        public ProcessPerformances GetProcessPerformanceYearOnYear(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            ProcessPerformances result = new ProcessPerformances();
            try
            {
                XmlDocument x = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceYearOnYear.xml"));

                string[,] replacements = new string[2, 2];
                replacements[0, 0] = "[XWHERE CLAUSE]"; replacements[0, 1] = filterString;
                replacements[1, 0] = "[FullName]"; replacements[1, 1] = "@InputSplittedFullName";

                string splittedFullName = string.Empty;
                if (!filter.ContainsKey("Proc") || filter["Proc"] != "0")
                {
                    // A missing ProcessName key counts as an empty string, so no name list is
                    // built and the parameter stays empty.
                    var fullname = filter.ContainsKey("ProcessName") ? filter["ProcessName"] : "";
                    if (!string.IsNullOrEmpty((fullname)))
                    {
                        var arrFullname = fullname.Split(',');
                        for (int i = 0; i < arrFullname.Length; i++)
                        {
                            splittedFullName = splittedFullName + arrFullname[i] + ",";
                        }
                        splittedFullName = splittedFullName.Remove(splittedFullName.Length - 1, 1);
                    }
                }

                DacCommand cmd = null;
                if (!string.IsNullOrEmpty(filterString))
                { 
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(x, replacements, filter, filterString),
                                                                CommandType.Text);
                }
                else
                {
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(x, replacements, filter), CommandType.Text);
                }
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Procs", filter.ContainsKey("Proc") ? filter["Proc"].ToString() : "");
                cmd.Parameters.AddWithValue("@Containers", containers);
                cmd.Parameters.AddWithValue("@InputSplittedFullName", splittedFullName);

                cmd.CommandText = cmd.CommandText.Replace("{0}", "");
                HelperFunctions.AddCommandParameters(ref cmd, x, filter);

                using (cmd)
                {
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ProcessPerformance data = new ProcessPerformance();

                            data.ProcSetID = int.Parse(reader["ProcSetID"].ToString());
                            data.Folder = reader["Folder"].ToString();
                            // This report's name column is ProcessName, where the other three read
                            // Name.
                            data.ProcessName = reader["ProcessName"].ToString();
                            data.Year = reader["Year"].ToString();
                            data.MaxDuration = decimal.Parse(reader["MaxDuration"].ToString());
                            data.MinDuration = decimal.Parse(reader["MinDuration"].ToString());
                            data.AvgDuration = decimal.Parse(reader["AvgDuration"].ToString());
                            data.ExpectedDuration = decimal.Parse(reader["ExpectedDuration"].ToString());
                            data.Status = reader["Status"].ToString();

                            result.Add(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// After Dispose, any call to Add, Remove, the indexer or GetEnumerator throws
        /// NullReferenceException, and a second Dispose throws on Clear.
        /// </summary>
        public void Dispose()
        {
            _list.Clear();
            _list = null;
        }

        #endregion

        #region Implementation of IEnumerable

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion
    }

    #region Process Performance Activity

    /// <summary>
    /// Duration statistics for one activity and destination within a process set, with the same
    /// four duration fields as ProcessPerformance and optional log settings stored the same way.
    /// </summary>
    public class ProcessPerformanceActivity
    {
        #region Properties

        private DacSettings _workflowLogDacSettings;

        public int ProcSetID { get; set; }
        public string ProcessName { get; set; }

        public int ActID { get; set; }
        public string ActivityName { get; set; }

        public int ActInstDestID { get; set; }
        public string Destination { get; set; }

        public decimal MaxDuration { get; set; }
        public decimal MinDuration { get; set; }
        public decimal AvgDuration { get; set; }
        public decimal ExpectedDuration { get; set; }

        #endregion

        #region Constructor(s)

        public ProcessPerformanceActivity() { }

        /// <summary>
        /// Builds the settings from a connection string through HelperFunctions.CreateDacSettings
        /// and passes them to the settings constructor.
        /// </summary>
        public ProcessPerformanceActivity(string workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString)) { }

        public ProcessPerformanceActivity(DacSettings workflowLogDacSettings) : this()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }
        #endregion
    }

    #endregion
}
