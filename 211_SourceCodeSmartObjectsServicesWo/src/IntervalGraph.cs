/*
 * Defines IntervalGraph, one row of a per-period chart with two period labels, a duration and an
 * instance count, and IntervalGraphList, which fills a list of these rows from the log database or
 * returns equivalent SQL text. GetIntervalGraph loads the IntervalGraph.xml template and strips
 * its [Where Clause] token. It then adds filter-derived parameters plus date range, period, user
 * and containers, executes, and maps each row. GetIntervalGraphSQL builds the query with a token
 * table for FullName and ProcStatus markers, pushes every parameter into the caller's SqlExecute
 * and fills {0} with a database prefix. Both paths log failures to debug output and rethrow.
 */
using System;
using System.Data;
using System.Collections;
using System.Xml;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Xml;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    #region IntervalGraph

    /// <summary>
    /// Plain data holder filled column by column from a report row, with no validation.
    /// </summary>
    public class IntervalGraph
    {
        #region Properties

        /// <summary>
        /// Period labels are kept as the strings the query returned, without date parsing.
        /// </summary>
        private string _period1;
        private string _period2;
        private int _duration;
        private int _instanceCount;

        public string Period1
        {
            get { return _period1; }
            set { _period1 = value; }
        }

        public string Period2
        {
            get { return _period2; }
            set { _period2 = value; }
        }

        public int InstanceCount
        {
            get { return _instanceCount; }
            set { _instanceCount = value; }
        }

        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        public IntervalGraph()
        {
        }

        #endregion


    }

    #endregion

    #region IntervalGraphList

    /// <summary>
    /// Non-generic enumerable of IntervalGraph rows; it also carries the database settings used to
    /// load them.
    /// </summary>
    public class IntervalGraphList : IEnumerable
    {
        #region Properties

        private DacSettings _workflowLogDacSettings;
        /// <summary>
        /// Only stored and passed to result lists; the queries here use the log settings alone.
        /// </summary>
        private DacSettings _workflowDacSettings;

        #endregion

        #region Constructors


        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        /// <param name="workflowLogConnectionString">The connection string for the WorkflowLog database.</param>
        /// <param name="workflowConnectionString">The connection string for the Workflow database.</param>
        public IntervalGraphList(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        { }
        /// <summary>
        /// Backing list for Add, Remove and enumeration.
        /// </summary>
        private List<IntervalGraph> _list = new List<IntervalGraph>();
        public IntervalGraphList(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends without any duplicate check.
        /// </summary>
        public void Add(IntervalGraph item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// Removes only the first matching item and ignores items that are absent.
        /// </summary>
        public void Remove(IntervalGraph item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Get the interval graph data according to the filter
        /// </summary>
        /// <param name="user">The username for the DAC connection string builder - Integrated Security Flag. If provided - Workflow Log agent will be used, if left NULL - Server log agent will be used.</param>
        /// <param name="filter">A dictionary of key/value pairs. The key is the database table column name and the value is the value of that column.</param>
        /// <param name="fromDate">The fromDate filter.</param>
        /// <param name="toDate">The toDate filter.</param>
        /// <returns>Return Collection of interval graph entries</returns>
        public IntervalGraphList GetIntervalGraph(string user, Dictionary<string, string> filter, string fullName, DateTime fromDate, DateTime toDate, int period, string containers)
        {
            // Rows go into a new list built from the same settings, so this instance's list is
            // untouched.
            IntervalGraphList intervalGraphsCollection = new IntervalGraphList(_workflowLogDacSettings, _workflowDacSettings);

            try
            {
                XmlDocument xmlReportQuerySchemaDoc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.IntervalGraph.xml").CreateXmlDocument(ignoreInlineSchema: false);

                DataTable dtReport = new DataTable("result");

                //Create Dynamic query and filter by
                DacCommand dacCommand = _workflowLogDacSettings.CreateCommand(query: HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filter: filter).Replace("[Where Clause]", ""), commandType: System.Data.CommandType.Text);

                //Add command parameters based on the filters
                HelperFunctions.AddCommandParameters(command: ref dacCommand, xmlDoc: xmlReportQuerySchemaDoc, filter: filter);

                // These names must match markers in the template; the filter parameters were
                // already added by AddCommandParameters above.
                dacCommand.Parameters.AddWithValue(parameterName: "@FromDate", value: fromDate);
                dacCommand.Parameters.AddWithValue(parameterName: "@ToDate", value: toDate);
                dacCommand.Parameters.AddWithValue(parameterName: "@Period", value: period);
                dacCommand.Parameters.AddWithValue(parameterName: "@User", value: user);
                dacCommand.Parameters.AddWithValue(parameterName: "@Containers", value: containers);

                // Strips the {0} placeholders that the SQL path fills with a database prefix, so
                // object names here stay unqualified.
                dacCommand.CommandText = dacCommand.CommandText.Replace("{0}", "");

                // The command is disposed right after the table is read.
                using (dacCommand)
                {
                    dtReport = dacCommand.ExecuteDataTable();
                }

                if (dtReport.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtReport.Rows)
                    {
                        IntervalGraph it = new IntervalGraph();
                        it.Period1 = dr["Period1"].ToString();
                        it.Period2 = dr["Period2"].ToString();
                        // Duration is parsed through decimal and then rounded by Convert.ToInt32,
                        // which rounds halves to even. For example, 12.5 becomes 12, 13.5 becomes
                        // 14, and 12.7 becomes 13. A NULL column gives an empty string and a
                        // FormatException.
                        it.Duration = Convert.ToInt32(Convert.ToDecimal(dr["Duration"].ToString()));
                        // Same decimal-then-round conversion as Duration, so a fractional count
                        // such as 3.5 becomes 4.
                        it.InstanceCount = Convert.ToInt32(Convert.ToDecimal(dr["InstanceCount"].ToString()));
                        intervalGraphsCollection.Add(item: it);
                    }
                }

                // An empty result produces an empty list, not null.
                return intervalGraphsCollection;
            }
            catch (Exception ex)
            {
                // Debug-only logging; throw rethrows with the original stack trace.
                Debug.WriteLine($"IntervalGraph: {ex}");
                throw;
            }
        }

        public string GetIntervalGraphSQL(string user, Dictionary<string, string> filter, string fullName, DateTime fromDate, DateTime toDate, int period, int status, string filterString, SqlExecute se, string containers)
        {
            IntervalGraphList newProcessInformationList = new IntervalGraphList("", ""); ;
            try
            {
                XmlDocument xmlReportQuerySchemaDoc = GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.IntervalGraph.xml").CreateXmlDocument(ignoreInlineSchema: false);


                // Three token pairs for GetReportQuery: [FullName] with @InputFullName,
                // [ProcStatus] with @InputProcStatus, and [NOT EQUAL] with the <> operator. The
                // two named parameters are added to se below.
                var filters = new string[3, 2];
                filters[0, 0] = "[FullName]";
                filters[0, 1] = "@InputFullName";
                filters[1, 0] = "[ProcStatus]";
                filters[1, 1] = "@InputProcStatus";
                filters[2, 0] = "[NOT EQUAL]";
                filters[2, 1] = "<>";

                //Create Dynamic query and filter by
                string query = string.Empty;
                // A non-empty filterString picks the overload that also takes it; otherwise only
                // the token pairs and filter dictionary are used.
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filters: filters, filter: filter, filterString: filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc: xmlReportQuerySchemaDoc, filters: filters, filter: filter);
                }


                var server = string.Empty;
                // These are added before the prefix is chosen; their order does not matter, since
                // SqlClient binds parameters by name.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FromDate", fromDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ToDate", toDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Period", period));
                // A null user becomes DBNull.Value so that SqlClient sends NULL instead of
                // treating the parameter as not supplied.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputFullName", fullName));
                // Sent as the string form of status; for example, 3 becomes "3".
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputProcStatus", status.ToString()));
                // The prefix is [Server].[Catalog].[dbo]. when the database is on a different
                // server, otherwise [Catalog].[dbo].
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
                // Empties the XML document once the query and parameters are built.
                xmlReportQuerySchemaDoc.RemoveAll();
                xmlReportQuerySchemaDoc = null;
                return query;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"IntervalGraph: {ex}");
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
