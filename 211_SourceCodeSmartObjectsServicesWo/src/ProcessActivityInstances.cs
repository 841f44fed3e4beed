/*
 * Defines ProcessActivityInstances, one activity row of a process-instance report, and
 * ProcessActivityInstancesList, which loads such rows from the log database or produces the
 * equivalent SQL for a caller's SqlExecute. Both loaders read the ProcessActivityInstances.xml
 * template and turn the comma-separated fullName into a one-column table that is sent as a
 * table-valued parameter. They also give GetReportQuery five token pairs, for the process, name,
 * status, started-only and not-equal markers. The direct path strips [Where Clause] and {0} and
 * executes; the SQL path fills {0} with a database prefix and returns the text. Errors are
 * debug-logged and rethrown.
 */
using System;
using System.Data;
using System.Collections;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Xml;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    #region ProcessActivityInstances

    /// <summary>
    /// Plain data holder; its DateTime fields read as DateTime.MinValue until assigned.
    /// </summary>
    public class ProcessActivityInstances
    {
        #region Properties
        private int _procID;
        private int _procInstID;
        private string _processName;
        private string _fullName;
        private string _folio;
        private int _duration;
        private DateTime _startDate;
        private DateTime _endDate;
        private string _actName;
        private string _status;

        public int ProcID
        {
            get { return _procID; }
            set { _procID = value; }
        }

        public int ProcInstID
        {
            get { return _procInstID; }
            set { _procInstID = value; }
        }

        public string ProcessName
        {
            get { return _processName; }
            set { _processName = value; }
        }

        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public string Folio
        {
            get { return _folio; }
            set { _folio = value; }
        }

        /// <summary>
        /// Holds a whole number, produced by rounding the query's decimal Duration.
        /// </summary>
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string ActName
        {
            get { return _actName; }
            set { _actName = value; }
        }
        
        #endregion

        #region Constructors

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        public ProcessActivityInstances()
        {

        }

        #endregion
    }

    #endregion

    #region ProcessActivityInstancesList

    /// <summary>
    /// Non-generic enumerable of ProcessActivityInstances, together with the settings used to load
    /// them.
    /// </summary>
    public class ProcessActivityInstancesList : IEnumerable
    {
        #region Properties

        private DacSettings _workflowLogDacSettings;
        /// <summary>
        /// Only stored and passed to result lists; the queries here run on the log settings.
        /// </summary>
        private DacSettings _workflowDacSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        /// <param name="workflowLogConnectionString">The connection string for the WorkflowLog database.</param>
        /// <param name="workflowConnectionString">The connection string for the Workflow database.</param>
        public ProcessActivityInstancesList(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        { }
        /// <summary>
        /// Backing list for Add, Remove and enumeration.
        /// </summary>
        private List<ProcessActivityInstances> _list = new List<ProcessActivityInstances>();
        public ProcessActivityInstancesList(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends without any duplicate check.
        /// </summary>
        public void Add(ProcessActivityInstances item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// Removes only the first matching item; does nothing if the item is absent.
        /// </summary>
        public void Remove(ProcessActivityInstances item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Get the activity instances of processes according to the filter
        /// </summary>
        /// <param name="user">The username for the DAC connection string builder - Integrated Security Flag. If provided - Workflow Log agent will be used, if left NULL - Server log agent will be used.</param>
        /// <param name="filter">A dictionary of key/value pairs. The key is the database table column name and the value is the value of that column.</param>
        /// <param name="fromDate">The fromDate filter.</param>
        /// <param name="toDate">The toDate filter.</param>
        /// <param name="startedOnly">bit</param>
        /// <returns>Return Collection of process activity instances</returns>
        public ProcessActivityInstancesList GetProcessActivityInstances(string user, Dictionary<string, string> filter, int procs, string fullName, DateTime fromDate, DateTime toDate, int status, bool startedOnly, string containers)
        {
            // Rows go into a new list, so this instance's list is untouched.
            ProcessActivityInstancesList processActivityInstancesList = new ProcessActivityInstancesList(_workflowLogDacSettings, _workflowDacSettings);

            try
            {
                var xmlReportQuerySchemaDoc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessActivityInstances.xml").CreateXmlDocument(ignoreInlineSchema: false);


                // Sized for five token pairs. Row 0 is filled now and rows 1 to 4 after the name
                // table is built, so all five are set before GetReportQuery reads them.
                var filters = new string[5, 2];
                filters[0, 0] = "[Procs]";
                filters[0, 1] = "@InputProcs";

            
                //Create a datatable for the procs
                DataTable dtProcNameList = new DataTable("ProcNameList");
                dtProcNameList.Columns.Add(columnName: "FullName", type: typeof(string));

                // Splits on commas without trimming. "A,B" gives rows A and B, "A, B" gives A and
                // " B" with a leading space, and "A,,B" adds an empty middle row.
                if (!string.IsNullOrEmpty(fullName))
                {
                    foreach (var name in fullName.Split(','))
                    {
                        DataRow dr = dtProcNameList.NewRow();
                        dr["FullName"] = name;
                        dtProcNameList.Rows.Add(dr);
                    }
                }
                else
                {
                    // A null fullName becomes empty, so @FullName is sent as an empty string and
                    // the name table stays empty.
                    fullName = string.Empty;
                }

                
                filters[1, 0] = "[FullName]";
                // [FullName] is paired with a subquery over the table parameter, so the name
                // filter reads every row of @InputFullNameTable rather than a single value.
                filters[1, 1] = "SELECT FullName FROM @InputFullNameTable";
                filters[2, 0] = "[Status]";
                filters[2, 1] = "@InputStatus";
                filters[3, 0] = "[StartedOnly]";
                filters[3, 1] = "@InputStartedOnly";
                filters[4, 0] = "[NOT EQUAL]";
                filters[4, 1] = "<>";

                //Create Dynamic query and filter by
                DacCommand dacCommand = _workflowLogDacSettings.CreateCommand(query: HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filters: filters, filter: filter).Replace("[Where Clause]", ""), commandType: System.Data.CommandType.Text);

                //Add command parameters based on the filters
                HelperFunctions.AddCommandParameters(command: ref dacCommand, xmlDoc: xmlReportQuerySchemaDoc, filter: filter);


                // Added after the filter-derived parameters; each name must match a marker in the
                // template or token table.
                dacCommand.Parameters.AddWithValue(parameterName: "@FromDate", value: fromDate);
                dacCommand.Parameters.AddWithValue(parameterName: "@ToDate", value: toDate);
                dacCommand.Parameters.AddWithValue(parameterName: "@FullName", value: fullName);
                dacCommand.Parameters.AddWithValue(parameterName: "@User", value: user);
                dacCommand.Parameters.AddWithValue(parameterName: "@Containers", value: containers);
                // procs and status are sent as strings; for example, 5 becomes "5".
                dacCommand.Parameters.AddWithValue(parameterName: "@InputProcs", value: procs.ToString());
                dacCommand.Parameters.AddWithValue(parameterName: "@InputStatus", value: status.ToString());
                dacCommand.Parameters.AddWithValue(parameterName: "@InputStartedOnly", value: startedOnly);
                // Binds the name table as a table-valued parameter of type
                // [ServerLog].[ProcSetType].
                dacCommand.Parameters.AddWithValue(parameterName: "@InputFullNameTable", value: DbArrayValue.FromTable(tableTypeName: "[ServerLog].[ProcSetType]", table: dtProcNameList));


                // Strips the {0} placeholders that the SQL path replaces with a database prefix.
                dacCommand.CommandText = dacCommand.CommandText.Replace("{0}", "");

                //Create new DataTable object for the result table
                DataTable dtReport = new DataTable("result");


                // The command is disposed right after the table is read.
                using (dacCommand)
                {
                    dtReport = dacCommand.ExecuteDataTable();
                }

                if (dtReport.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtReport.Rows)
                    {
                        ProcessActivityInstances pinst = new ProcessActivityInstances();
                        pinst.ProcID = Convert.ToInt32(dr["ProcID"].ToString());
                        pinst.ProcInstID = Convert.ToInt32(dr["ProcInstID"].ToString());
                        pinst.ProcessName = dr["ProcName"].ToString();
                        pinst.FullName = dr["ProcFullName"].ToString();
                        pinst.Folio = dr["Folio"].ToString();
                        // Parses the column's string form using the current culture; a NULL column
                        // gives an empty string and Convert.ToDateTime throws FormatException.
                        pinst.StartDate = Convert.ToDateTime(dr["StartDate"].ToString());
                        // Rounds halves to even through Convert.ToInt32, so 7.5 becomes 8 and 6.5
                        // becomes 6.
                        pinst.Duration = Convert.ToInt32(Convert.ToDecimal(dr["Duration"].ToString()));
                        pinst.Status = dr["Status"].ToString();
                        pinst.ActName = dr["ActName"].ToString();
                        processActivityInstancesList.Add(item: pinst);
                    }
                }
                // An empty result produces an empty list, not null.
                return processActivityInstancesList;
            }
            catch (Exception ex)
            {
                // Debug-only logging; throw keeps the original stack trace.
                Debug.WriteLine($"ProcessActivityInstances: {ex}");
                throw;
            }
        }


        /// <summary>
        /// Returns SQL text only; the name table, dates, flags and filter values are all left as
        /// parameters in se.
        /// </summary>
        public string GetProcessActivityInstancesSQL(string user, Dictionary<string, string> filter, int procs, string fullName, DateTime fromDate, DateTime toDate, int status, bool startedOnly, string filterString, SqlExecute se, string containers)
        {
            ProcessInformationList newProcessInformationList = new ProcessInformationList("", ""); ;

            try
            {
                var xmlReportQuerySchemaDoc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessActivityInstances.xml").CreateXmlDocument(ignoreInlineSchema: false);


                // The same five token pairs as the direct path, so both paths produce the same
                // WHERE logic from the template.
                var filters = new string[5, 2];
                filters[0, 0] = "[Procs]";
                filters[0, 1] = "@InputProcs";

                //Create a datatable for the procs
                DataTable dtProcNameList = new DataTable("ProcNameList");
                dtProcNameList.Columns.Add(columnName: "FullName", type: typeof(string));

                // Same comma split as the direct path, again with no trimming.
                if (!string.IsNullOrEmpty(fullName))
                {
                    foreach (var name in fullName.Split(','))
                    {
                        DataRow dr = dtProcNameList.NewRow();
                        dr["FullName"] = name;
                        dtProcNameList.Rows.Add(dr);
                    }
                }
                else
                {
                    // An empty string keeps @FullName non-null for SqlClient.
                    fullName = string.Empty;
                }


                filters[1, 0] = "[FullName]";
                filters[1, 1] = "SELECT FullName FROM @InputFullNameTable";
                filters[2, 0] = "[Status]";
                filters[2, 1] = "@InputStatus";
                filters[3, 0] = "[StartedOnly]";
                filters[3, 1] = "@InputStartedOnly";
                filters[4, 0] = "[NOT EQUAL]";
                filters[4, 1] = "<>";



                //Create Dynamic query and filter by
                string query = string.Empty;
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filters: filters, filter: filter, filterString: filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filters: filters, filter: filter);
                }

                var server = string.Empty;
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FromDate", fromDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ToDate", toDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FullName", fullName));
                // A null user is sent as DBNull.Value so SqlClient does not treat the parameter as
                // missing.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputProcs", procs.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStatus", status.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStartedOnly", startedOnly));
                // The name table goes through SqlClient as SqlDbType.Structured with type
                // [SmartBroker].[ProcSetType], a different schema from the [ServerLog] type used
                // by the direct path. SQL Server maps the DataTable's columns to that type by
                // position.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputFullNameTable", dtProcNameList) { SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[ProcSetType]" });
                // The prefix is [Server].[Catalog].[dbo]. for a different server, otherwise
                // [Catalog].[dbo].
                if (se.DifferentSQLServer)
                {
                    server = $"[{se.ServerName}].[{se.InitialCatalog}].[dbo].";
                }
                else
                {
                    server = $"[{se.InitialCatalog}].[dbo].";
                }
                // Replaces every {0} in the template with the chosen prefix.
                query = string.Format(format: query, args: server);

                //Add SQL parameters based on the filters
                HelperFunctions.AddSqlQueryParameters(se: ref se, xmlDoc: xmlReportQuerySchemaDoc, filter: filter);
                // Empties the XML document once the query is built.
                xmlReportQuerySchemaDoc.RemoveAll();
                xmlReportQuerySchemaDoc = null;
                return query;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"ProcessActivityInstances: {ex}");
                throw;
            }
        }

        #region IEnumerable Members

        /// <summary>
        /// Changing the list during enumeration makes the next MoveNext throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #endregion
    }
    #endregion
}
