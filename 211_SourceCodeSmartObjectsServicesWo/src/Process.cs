/*
 * Loads workflow process definitions and builds reporting queries about them. Each Process holds
 * two DAC settings. The log database serves data fields, XML fields and the report queries. The
 * workflow database serves lookup by full name and activity lists. GetProcess fills the current
 * instance from one row, then loads its data fields, activities and XML fields. GetProcesses and
 * GetProcessInstances build text queries from embedded report XML and map each row into new
 * objects, while the two SQL-returning methods build the same queries without running them,
 * storing parameters and query text on the caller's SqlExecute.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using SourceCode.HostClientAPI;
using System.IO;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Data.DacClient;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// Process Class
    /// </summary>
    public class Process
    {
        /// <summary>
        /// Process Class
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        /// <param name="workflowConnectionString"></param>
        public Process(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {

        }

        /// <summary>
        /// Log database settings, used for data fields, XML fields, report queries and handed to
        /// every child object.
        /// </summary>
        private SourceCode.Data.DacSettings _workflowLogDacSettings;
        /// <summary>
        /// Workflow database settings, used by GetProcess and GetActivites.
        /// </summary>
        private SourceCode.Data.DacSettings _workflowDacSettings;

        /// <summary>
        /// Process Class
        /// </summary>
        /// <param name="workflowLogDacSettings">DacSettings of SourceCode.Workflow.Host.Logger.Database DAC</param>
        /// <param name="workflowDacSettings">DacSettings of SourceCode.Workflow.Host.Database DAC</param>
        public Process(SourceCode.Data.DacSettings workflowLogDacSettings, SourceCode.Data.DacSettings workflowDacSettings)
        {
            this._workflowLogDacSettings = workflowLogDacSettings;
            this._workflowDacSettings = workflowDacSettings;
        }

        /// <summary>
        /// Starts empty and is read by GetActivites to prefix activity names, so it must hold the
        /// process full name before that call.
        /// </summary>
        private string _fullName = "";
        private string _name = "";
        private int _procSetID;
        private string _folder;
        private int _instanceCount;
        private int _duration;
        private DataFields _procDataFields;
        private Activities _activities;
        private XMLFields _xmlProcessFields;
        /// <summary>
        /// Copied into every activity GetActivites builds, together with _active.
        /// </summary>
        private int _version;
        private bool _active;

        /// <summary>
        /// a link to view a process flow diagram on the live system.
        /// </summary>
        public string ViewFlow { get; set; }

        /// <summary>
        /// unique key of the process, as defined in Server.Proc table
        /// </summary>
        public int ProcessID
        {
            get { return this._procID; }
            set { this._procID = value; }
        }
        /// <summary>
        /// Backing field for ProcessID, filled from the ProcID column.
        /// </summary>
        private int _procID;

        /// <summary>
        /// set to true if the associated process is still active on the live system.
        /// </summary>
        public bool Active
        {
            get { return this._active; }
            set { this._active = value; }
        }

        /// <summary>
        /// Version of the Process
        /// </summary>
        public int Version
        {
            get { return this._version; }
            set { this._version = value; }
        }

        /// <summary>
        /// returns the all of process xml properties
        /// returns an empty collection if the process does not have any xml properties
        /// </summary>
        public XMLFields ProcessXMLFields
        {
            get { return this._xmlProcessFields; }
            set { this._xmlProcessFields = value; }
        }

        /// <summary>
        /// a collection of the activities of the process
        /// </summary>
        public Activities Activities
        {
            get { return _activities; }
            set { _activities = value; }
        }

        /// <summary>
        /// returns all the data fields associated with a process
        /// </summary>
        public DataFields ProcessDataFields
        {
            get { return this._procDataFields; }
            set { this._procDataFields = value; }
        }

        /// <summary>
        /// returns the average duration of the process
        /// </summary>
        public int AverageDuration
        {
            get { return this._duration; }
            set { this._duration = value; }
        }

        /// <summary>
        /// returns the folder in which the process is been hosted.
        /// </summary>
        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        /// <summary>
        /// returns the Unique ID that will identify the Process Set
        /// </summary>
        public int ProcessSetID
        {
            get { return _procSetID; }
            set { _procSetID = value; }
        }

        /// <summary>
        /// returns the process definition full name with the folder included.
        /// </summary>
        public string ProcessFullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        /// <summary>
        /// returns the name of the process
        /// </summary>
        public string ProcessName
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// returns the number of active and completed process instances of this process
        /// </summary>
        public int NumberOfInstances
        {
            get { return _instanceCount; }
            set { _instanceCount = value; }
        }

        /// <summary>
        /// GetProcess Function
        /// </summary>
        /// <param name="procFullName"></param>
        /// <returns></returns>
        public Process GetProcess(string procFullName)
        {
            // The argument is stored first; an empty name skips all queries and returns this
            // instance as is, while null is not equal to string.Empty and still reaches the query.
            _fullName = procFullName;
            if (_fullName != string.Empty)
            {
                DataTable results = new DataTable("result");
                using (DacCommand cmd = this._workflowDacSettings.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Lookup by full name goes to the workflow database, not the log database.
                    cmd.CommandText = "[Server].[soGetProcess]";
                    cmd.Parameters.AddWithValue("@FullName", this._fullName);
                    results = cmd.ExecuteDataTable();
                }

                if (results.Rows.Count > 0)
                {
                    // Only the first row is used when several match.
                    DataRow procDataRow = results.Rows[0];
                    // Full name, version and active flag are set before GetActivites runs, because
                    // that method copies _fullName, _version and _active into each activity.
                    this.ProcessFullName = procDataRow["FullName"].ToString();
                    this.ProcessName = procDataRow["Name"].ToString();
                    this.ProcessSetID = Int32.Parse(procDataRow["ProcSetID"].ToString());
                    this.Folder = procDataRow["Folder"].ToString();
                    // Boolean.Parse accepts only the texts True or False in any letter case, so
                    // the column's string form must be one of them.
                    this.Active = Boolean.Parse(procDataRow["Active"].ToString());
                    this.Version = Int32.Parse(procDataRow["Ver"].ToString());
                    this.ProcessID = Int32.Parse(procDataRow["ProcID"].ToString());
                    // Child collections are loaded only after ProcessID is assigned, since all
                    // three queries key on it.
                    this.ProcessDataFields = this.GetProcessDataFields(ProcessID);
                    this.Activities = GetActivites(this.ProcessID);
                    this.ProcessXMLFields = this.GetProcessXMLFields(this.ProcessID);
                }
                else
                {
                    // An unknown name throws with the resource message formatted with the
                    // requested name.
                    throw new Exception(String.Format(Resources.exProcNotFound, _fullName));
                }
            }
            return this;
        }

        /// <summary>
        /// GetProcesses Finction
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public Processes GetProcesses(
            string user,
            Dictionary<string, string> filter,
            string containers)
        {
            // The result collection shares this instance's two DAC settings.
            Processes processes = new Processes(this._workflowLogDacSettings, this._workflowDacSettings);
            // The report definition is an embedded resource; the query text and the filter-driven
            // command parameters are both derived from this document together with the filter.
            XmlDocument xmlDoc = this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessOverview.xml").CreateXmlDocument();

            // Token pairs handed to GetReportQuery; every report method in this class uses the
            // same two pairs.
            string[,] inputParAttribute = new string[2, 2]{
                {"[NOT EQUAL]", "<>"},
                {"[IncludeDeletedStatus]", "@InputPropIncludeDeletedStatus"}
            };

            // get rows from database     
            DataTable result = new DataTable("result");
            DacCommand cmd = this._workflowLogDacSettings.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = HelperFunctions.GetReportQuery(xmlDoc, inputParAttribute, filter);
            // Passed by ref so the helper works on this same command; filter-driven parameters are
            // added before the fixed @User, @Proc and @Containers values.
            HelperFunctions.AddCommandParameters(ref cmd, xmlDoc, filter);
            cmd.Parameters.AddWithValue("@User", user);
            // @Proc is fixed to None for this report.
            cmd.Parameters.AddWithValue("@Proc", "None");
            cmd.Parameters.AddWithValue("@Containers", containers);
            // Removes the {0} slot that the SQL-returning methods fill with a server and database
            // prefix, so object names resolve in the command's own database.
            cmd.CommandText = cmd.CommandText.Replace("{0}", "");
            // Disposal wraps only execution; the command is set up before this block.
            using (cmd)
            {
                result = cmd.ExecuteDataTable();
            }
            if (result.Rows.Count > 0)
            {
                foreach (DataRow procRow in result.Rows)
                {
                    // Each row becomes a new Process with only summary values set; its data
                    // fields, activities and XML fields stay null.
                    Process proc = new Process(_workflowLogDacSettings, this._workflowDacSettings);
                    proc.ProcessName = procRow["ProcessName"].ToString();
                    proc.Folder = procRow["Folder"].ToString();
                    proc.NumberOfInstances = Int32.Parse(procRow["NumberOfInstances"].ToString());
                    proc.ProcessSetID = Int32.Parse(procRow["ProcessSetID"].ToString());
                    // Every numeric column is parsed from its string form with Int32.Parse.
                    proc.AverageDuration = Int32.Parse(procRow["AverageDuration"].ToString());
                    processes.Add(proc);
                }
            }
            return processes;
        }




        /// <summary>
        /// GetProcessesSQL Function
        /// </summary>
        /// <param name="user">user to whom the query is made on behalf</param>
        /// <param name="filter">collection of filters</param>
        /// <param name="filterString">custom filter</param>
        /// <param name="se">SqlExecute object</param>
        /// <param name="containers">process role containers that determines which process is visible to the user</param>
        /// <returns>SqlExecute obj</returns>
        public string GetProcessesSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            Processes procs = new Processes("", "");
            XmlDocument xmlDoc = this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessOverview.xml").CreateXmlDocument();

            string[,] inputParAttribute = new string[2, 2]{
                {"[NOT EQUAL]", "<>"},
                {"[IncludeDeletedStatus]", "@InputPropIncludeDeletedStatus"}
            };
            string query = string.Empty;
            if (!string.IsNullOrEmpty(filterString))
                query = HelperFunctions.GetReportQuery(xmlDoc, inputParAttribute, filter, filterString);
            else
                query = HelperFunctions.GetReportQuery(xmlDoc, inputParAttribute, filter);

            // A null user is sent as DBNull.Value so the parameter is still declared; containers
            // is added as given.
            se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
            se.Parameters.Add(new SqlParameter("@Proc", "None"));
            se.Parameters.Add(new SqlParameter("@Containers", containers));

            string localSchemaAndDb = string.Empty;
            // The prefix fills the {0} slot in the report text. With a different server it is
            // [server].[catalog].[dbo].; otherwise the format skips argument 0, so a catalog named
            // ReportDb yields [ReportDb].[dbo]..
            if (se.DifferentSQLServer)
                localSchemaAndDb = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
            else
                localSchemaAndDb = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");

            string strSQLquery =
                HelperFunctions.GetReportQuery(xmlDoc, inputParAttribute, filter, filterString);

            // Filter-driven parameters go onto the same SqlExecute the caller passed in, next to
            // @User, @Proc and @Containers.
            HelperFunctions.AddSqlQueryParameters(ref se, xmlDoc, filter);
            // Because string.Format is applied to the whole report text, any literal braces in it
            // other than {0} would have to be doubled to avoid a FormatException.
            se.SqlQuery = string.Format(strSQLquery, localSchemaAndDb);
            string finalQuery = string.Format(strSQLquery, localSchemaAndDb);

            // The report document is cleared before returning; the caller keeps only the query
            // text and the parameters on se.
            xmlDoc.RemoveAll();
            xmlDoc = null;
            return finalQuery;
        }

        

        /// <summary>
        /// GetProcessInstances Function
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="filterString"></param>
        /// <param name="containers"></param>
        /// <returns>ProcessInstances</returns>
        public ProcessInstances GetProcessInstances(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            // Instances are built with the log settings only.
            ProcessInstances procInsts = new ProcessInstances(this._workflowLogDacSettings);
            // Uses the AllProcessInstances report instead of ProcessOverview.
            XmlDocument xmlDoc = this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllProcessInstances.xml").CreateXmlDocument();

            string[,] inputParAttribute = new string[2, 2]{
                {"[NOT EQUAL]", "<>"},
                {"[IncludeDeletedStatus]", "@InputPropIncludeDeletedStatus"}
            };

            // get rows from database     
            DataTable result = new DataTable("result");
            DacCommand cmd = this._workflowLogDacSettings.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = HelperFunctions.GetReportQuery(xmlDoc, inputParAttribute, filter);
            // A non-empty filterString selects the overload that also takes the custom filter.
            if (!string.IsNullOrEmpty(filterString))
                cmd.CommandText = HelperFunctions.GetReportQuery(xmlDoc, inputParAttribute, filter, filterString);
            else
                cmd.CommandText = HelperFunctions.GetReportQuery(xmlDoc, inputParAttribute, filter);
            HelperFunctions.AddCommandParameters(ref cmd, xmlDoc, filter);
            cmd.Parameters.AddWithValue("@User", user);
            cmd.Parameters.AddWithValue("@Proc", "None");
            cmd.Parameters.AddWithValue("@Containers", containers);
            // @ViewFlow is declared with an empty string; the ViewFlow property of the instances
            // is not set from the rows.
            cmd.Parameters.AddWithValue("@ViewFlow", string.Empty);
            cmd.CommandText = cmd.CommandText.Replace("{0}", "");
            using (cmd)
            {
                result = cmd.ExecuteDataTable();
            }
            if (result.Rows.Count > 0)
            {
                foreach (DataRow procInstRow in result.Rows)
                {
                    ProcessInstance procInst = new ProcessInstance(this._workflowLogDacSettings);
                    procInst.ProcessSetID = Int32.Parse(procInstRow["ProcessSetID"].ToString());
                    procInst.ProcessInstanceID = Int32.Parse(procInstRow["ProcessInstanceID"].ToString());
                    procInst.ProcessName = procInstRow["ProcessName"].ToString();
                    procInst.Folder = procInstRow["Folder"].ToString();
                    // Direct casts mean StartDate and FinishDate must come back as DateTime
                    // values.
                    DateTime dtStartDate = (DateTime)procInstRow["StartDate"];
                    // Adds one second when the millisecond part is 500 or more; milliseconds are
                    // not cleared, so 08:15:30.700 becomes 08:15:31.700, while 08:15:30.499 stays
                    // as is.
                    procInst.StartDate = dtStartDate.Millisecond > 499 ? dtStartDate.AddSeconds(1) : dtStartDate;
                    DateTime dtFinishDate = (DateTime)procInstRow["FinishDate"];
                    procInst.FinishDate = dtFinishDate.Millisecond > 499 ? dtFinishDate.AddSeconds(1) : dtFinishDate;
                    procInst.Originator = procInstRow["Originator"].ToString();
                    procInst.Status = procInstRow["Status"].ToString();
                    procInst.Folio = procInstRow["Folio"].ToString();
                    procInst.Duration = Int32.Parse(procInstRow["Duration"].ToString());
                    procInst.Priority = procInstRow["Priority"].ToString();
                    procInsts.Add(procInst);
                }
                // The table is released only when it had rows; an empty result skips this block.
                result.Clear();
                result.Dispose();
                result = null;
            }
            xmlDoc.RemoveAll();
            xmlDoc = null;
            return procInsts;
        }

        /// <summary>
        /// GetProcessInstancesSql Function
        /// </summary>
        /// <param name="user">user to whom the query is made on behalf</param>
        /// <param name="filter">collection of filters</param>
        /// <param name="filterString">custom filter</param>
        /// <param name="se">SqlExecute object</param>
        /// <param name="containers">process role containers that determines which process is visible to the user</param>
        /// <returns>Sql script string</returns>
        public string GetProcessInstancesSql(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            XmlDocument xmlDoc = this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllProcessInstances.xml").CreateXmlDocument();

            string[,] inputParAttribute = new string[2, 2]{
                {"[NOT EQUAL]", "<>"},
                {"[IncludeDeletedStatus]", "@InputPropIncludeDeletedStatus"}
            };
            string query = string.Empty;
            if (!string.IsNullOrEmpty(filterString))
                query = HelperFunctions.GetReportQuery(xmlDoc, inputParAttribute, filter, filterString);
            else
                query = HelperFunctions.GetReportQuery(xmlDoc, inputParAttribute, filter);

            // Same fixed parameters as GetProcessesSQL; a null user becomes DBNull.Value.
            se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
            se.Parameters.Add(new SqlParameter("@Proc", "None"));
            se.Parameters.Add(new SqlParameter("@Containers", containers));

            string localSchemaAndDb = string.Empty;
            // Same prefix rule as GetProcessesSQL: three parts for a different server, catalog and
            // dbo otherwise.
            if (se.DifferentSQLServer)
                localSchemaAndDb = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
            else
                localSchemaAndDb = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");

            string strSQLquery =
                HelperFunctions.GetReportQuery(xmlDoc, inputParAttribute, filter, filterString);

            HelperFunctions.AddSqlQueryParameters(ref se, xmlDoc, filter);
            se.SqlQuery = string.Format(strSQLquery, localSchemaAndDb);
            // The returned string is read back from se.SqlQuery, and the report document is left
            // as loaded.
            return se.SqlQuery;

        }

        /// <summary>
        /// GetProcessDataFields Function
        /// </summary>
        /// <param name="procID"></param>
        /// <returns></returns>
        public DataFields GetProcessDataFields(int procID)
        {
            // An empty collection is returned when the procedure yields no rows.
            DataFields procDataFields = new DataFields();
            DataTable result = new DataTable("result");
            using (DacCommand cmd = this._workflowLogDacSettings.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // Process data fields come from the log database keyed by process ID, not process
                // set ID.
                cmd.CommandText = "[ServerLog].[soRepGetProcessDataFields]";
                cmd.Parameters.AddWithValue("@ProcID", procID);
                result = cmd.ExecuteDataTable();
            }
            if (result.Rows.Count > 0)
            {
                procDataFields = new DataFields();
                foreach (DataRow procDataRow in result.Rows)
                {
                    DataField procDataField = new DataField();
                    // Type is parsed as a byte, so a value above 255 throws OverflowException.
                    procDataField.Type = Byte.Parse(procDataRow["Type"].ToString());
                    string strType = HelperFunctions.GetDataTypeName(procDataField.Type);
                    // Name is the FormatObjectName output, an underscore, the text after the last
                    // dot of the type name and _ProcDataField; a type name A.B.Decimal gives the
                    // Decimal part, and a type name without a dot is used whole because
                    // LastIndexOf returns -1.
                    procDataField.Name = HelperFunctions.FormatObjectName(procDataRow["Name"].ToString()) + "_" + strType.Substring(strType.LastIndexOf(".") + 1) + "_ProcDataField";
                    // The raw name is kept for display.
                    procDataField.DisplayName = procDataRow["Name"].ToString();
                    procDataFields.Add(procDataField);
                }
            }
            return procDataFields;
        }

        /// <summary>
        /// GetProcessXMLFields Function
        /// </summary>
        /// <param name="processID"></param>
        /// <returns></returns>
        public XMLFields GetProcessXMLFields(int processID)
        {
            XMLFields procXMLFields = new XMLFields();
            DataTable result = new DataTable("result");
            using (DacCommand cmd = this._workflowLogDacSettings.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // XML field definitions for the process come from the log database.
                cmd.CommandText = "[ServerLog].[soRepGetProcessXMLFields]";
                cmd.Parameters.AddWithValue("@ProcID", processID);
                result = cmd.ExecuteDataTable();
            }
            if (result.Rows.Count > 0)
            {
                procXMLFields = new XMLFields();
                foreach (DataRow procDataRow in result.Rows)
                {
                    // Rows whose raw Name the collection already reports as contained are skipped,
                    // so repeated names yield one field.
                    if (!procXMLFields.Contains(procDataRow["Name"].ToString()))
                    {
                        XMLField procXMLField = new XMLField();
                        procXMLField.Name = HelperFunctions.FormatObjectName(procDataRow["Name"].ToString()) + "_ProcXMLField";
                        procXMLField.DisplayName = procDataRow["Name"].ToString();
                        // A row without schema text never becomes a field.
                        if (!String.IsNullOrEmpty(procDataRow["Schema"].ToString()))
                        {
                            XmlDocument xmlSchema = procDataRow["Schema"].ToString().CreateXmlDocument();
                            StringReader sr = null;
                            // First tries a root element named schema in any namespace, which is a
                            // stored XSD; failing that, takes the inner text of the first Schema
                            // element anywhere in the document.
                            if (xmlSchema.DocumentElement.SelectSingleNode("/*[local-name()='schema']") != null)
                                sr = new StringReader(xmlSchema.DocumentElement.SelectSingleNode("/*[local-name()='schema']").OuterXml);
                            else if (xmlSchema.DocumentElement.SelectSingleNode("//Schema") != null)
                                sr = new StringReader(xmlSchema.DocumentElement.SelectSingleNode("//Schema").InnerText);

                            // If neither form is found, the field is dropped.
                            if (sr != null)
                            {
                                // Read reports problems through ValidationCallback, so an
                                // error-level schema problem aborts the whole load with an
                                // exception.
                                System.Xml.Schema.XmlSchema schema = System.Xml.Schema.XmlSchema.Read(sr, ValidationCallback);
                                procXMLField.Schema = schema;
                                procXMLFields.Add(procXMLField);
                            }
                        }
                    }
                }
            }

            return procXMLFields;
        }

        private void ValidationCallback(object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            // Warnings write a prefix to the console and reading goes on; errors throw with the
            // validation message.
            if (args.Severity == System.Xml.Schema.XmlSeverityType.Warning)
                Console.Write("WARNING: ");
            else if (args.Severity == System.Xml.Schema.XmlSeverityType.Error)
                throw new Exception(args.Message);
        }

        /// <summary>
        /// GetActivites Function
        /// </summary>
        /// <param name="processID"></param>
        /// <returns></returns>
        public Activities GetActivites(int processID)
        {
            // The collection gets only the log settings, while each activity gets both.
            Activities activities = new Activities(_workflowLogDacSettings);
            // get rows from database     
            DataTable result = new DataTable("result");
            // Activities come from the workflow database.
            using (DacCommand cmd = this._workflowDacSettings.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[Server].[soGetActivities]";
                cmd.Parameters.AddWithValue("@ProcID", processID);
                result = cmd.ExecuteDataTable();
            }

            if (result.Rows.Count > 0)
            {
                foreach (DataRow activityRow in result.Rows)
                {
                    Activity activity = new Activity(_workflowLogDacSettings, this._workflowDacSettings);
                    activity.ActivityID = Int32.Parse(activityRow["ActID"].ToString());
                    // Activity names are built from _fullName plus the activity name, which is why
                    // callers set the full name before calling this.
                    activity.Name = HelperFunctions.FormatObjectName(_fullName + "_" + activityRow["ActivityName"].ToString());
                    activity.ActivityDisplayName = activityRow["ActivityDisplayName"].ToString();
                    activity.WorkflowName = activityRow["ActivityName"].ToString();
                    activity.ProcessFullName = _fullName;
                    // Events are loaded per activity, one query per row, before the activity is
                    // added.
                    activity.Events = activity.GetEvents(processID, activity.ActivityID);
                    // Version and Active come from this process's fields, not from the row.
                    activity.Version = _version;
                    activity.Active = _active;
                    activity.ProcID = processID;
                    activities.Add(activity);
                }
            }
            return activities;
        }


    }
}
