/*
 * Supplies the time-series data behind a process statistics graph for one process name and folder
 * over a date or month range. ProcessStatisticGraph holds one returned row: a date label with
 * duration, instance count, maximum value and status. ProcessStatisticsGraph is the list of those
 * rows. It either runs the ProcessStatisticsGraph.xml report definition on the workflow log
 * connection, or returns the query text with its parameters added to a caller's SqlExecute. Both
 * paths pass the same twelve token pairs to HelperFunctions.GetReportQuery and bind the date,
 * period and range inputs twice: once as typed values and once as text.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// A plain holder for one graph row; the two DacSettings it is built with are stored but not
    /// read by the members shown here.
    /// </summary>
    public class ProcessStatisticGraph
    {
        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;
        private string _dateValue;
        private int _duration;
        private int _instances;
        private int _maxValue;
        private int _status;

        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }
        public int MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }

        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public int Instances
        {
            get { return _instances; }
            set { _instances = value; }
        }

        public string DateValue
        {
            get { return _dateValue; }
            set { _dateValue = value; }
        }

        /// <summary>
        /// Converts both connection strings with HelperFunctions.CreateDacSettings and chains to
        /// the DacSettings constructor.
        /// </summary>
        public ProcessStatisticGraph(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }
        public ProcessStatisticGraph(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
            : base()
        {
            _workflowDacSettings = workflowDacSettings;
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        public ProcessStatisticGraph GetProcessStatisticGraph()
        {
            ProcessStatisticGraph objProcessStatisticsGraph = null;
            return objProcessStatisticsGraph;
        }
    }

    /// <summary>
    /// Ordered list of graph rows; the DacSettings are passed on to the new collection and rows
    /// that GetProcessStatsGraphs creates.
    /// </summary>
    public class ProcessStatisticsGraph : IEnumerable
    {
        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;
        /// <summary>
        /// Read-only positional access; an index out of range throws ArgumentOutOfRangeException.
        /// </summary>
        public ProcessStatisticGraph this[int index]
        {
            get
            {
                return _list[index];
            }
        }


        public ProcessStatisticsGraph(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }
        private List<ProcessStatisticGraph> _list = new List<ProcessStatisticGraph>();

        public ProcessStatisticsGraph(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
            : base()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        public ProcessStatisticsGraph GetProcessStatsGraphs(string user, Dictionary<string, string> filter, string procName, string procFolder, string period, string valueType, DateTime fromDate, DateTime toDate, int fromMonth, int fromYear, int totalMonths, string containers)
        {
            ProcessStatisticsGraph objProcessStatisticsGraph = new ProcessStatisticsGraph(_workflowLogDacSettings, _workflowDacSettings);

            try
            {
                XmlDocument xmlDoc = SourceCode.Xml.XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessStatisticsGraph.xml"), false);
                // Each row pairs a bracketed token in column 0 with the text in column 1 and is
                // handed to GetReportQuery; the array size of 12 matches the twelve rows filled
                // below.
                string[,] additionalArguments = new string[12, 2];
                additionalArguments[0, 0] = "[ProcName]";
                additionalArguments[0, 1] = "@ProcName";
                additionalArguments[1, 0] = "[ProcFolder]";
                additionalArguments[1, 1] = "@ProcFolder";
                additionalArguments[2, 0] = "[Period]";
                additionalArguments[2, 1] = "@InputPeriod";
                additionalArguments[3, 0] = "[ValueType]";
                additionalArguments[3, 1] = "@InputValueType";
                additionalArguments[4, 0] = "[FromDate]";
                additionalArguments[4, 1] = "@InputFromDate";
                additionalArguments[5, 0] = "[ToDate]";
                additionalArguments[5, 1] = "@InputToDate";
                additionalArguments[6, 0] = "[FromMonth]";
                additionalArguments[6, 1] = "@InputFromMonth";
                additionalArguments[7, 0] = "[FromYear]";
                additionalArguments[7, 1] = "@InputFromYear";
                additionalArguments[8, 0] = "[TotalMonths]";
                additionalArguments[8, 1] = "@InputTotalMonths";
                // The last three pairs map word tokens to comparison operators, for example
                // "[Smaller and Equal]" to "<=" and "[Greater]" to ">".
                additionalArguments[9, 0] = "[Smaller and Equal]";
                additionalArguments[9, 1] = "<=";
                additionalArguments[10, 0] = "[Greater and Equal]";
                additionalArguments[10, 1] = ">=";
                additionalArguments[11, 0] = "[Greater]";
                additionalArguments[11, 1] = ">";
                // Only a placeholder; it is replaced by the table that ExecuteDataTable returns.
                DataTable response = new DataTable("result");
                // The "[Where Clause]" token is removed from the built query text, and this path
                // never uses a filterString.
                DacCommand cmd = DacCommandExtensions.CreateCommand(_workflowLogDacSettings, HelperFunctions.GetReportQuery(xmlDoc, additionalArguments, filter).Replace("[Where Clause]", ""));

                // Adds the parameters from the report definition and filter before the fixed
                // parameters below.
                HelperFunctions.AddCommandParameters(ref cmd, xmlDoc, filter);
                cmd.Parameters.AddWithValue("@TDate", toDate);
                cmd.Parameters.AddWithValue("@StartDate", fromDate);
                cmd.Parameters.AddWithValue("@EndDate", toDate);
                cmd.Parameters.AddWithValue("@CalcDate", fromDate);
                cmd.Parameters.AddWithValue("@ProcName", procName);
                cmd.Parameters.AddWithValue("@ProcFolder", procFolder);
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);
                cmd.Parameters.AddWithValue("@InputPeriod", period);
                cmd.Parameters.AddWithValue("@InputValueType", valueType);
                // ToShortDateString formats with the current culture, so the text of these two
                // parameters depends on the server's regional settings.
                cmd.Parameters.AddWithValue("@InputFromDate", fromDate.ToShortDateString());
                cmd.Parameters.AddWithValue("@InputToDate", toDate.ToShortDateString());
                // Month, year and month count are bound as strings, not integers.
                cmd.Parameters.AddWithValue("@InputFromMonth", fromMonth.ToString());
                cmd.Parameters.AddWithValue("@InputFromYear", fromYear.ToString());
                cmd.Parameters.AddWithValue("@InputTotalMonths", totalMonths.ToString());
                // Direct execution leaves the {0} database-prefix slot empty.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");
                // Disposing the command here leaves the already filled DataTable usable below.
                using (cmd)
                {
                    response = cmd.ExecuteDataTable();
                }
                if (response.Rows.Count > 0)
                {
                    foreach (DataRow row in response.Rows)
                    {
                        ProcessStatisticGraph processStatisticsGraph = new ProcessStatisticGraph(_workflowLogDacSettings, _workflowDacSettings);
                        // The value is parsed as a decimal with the current culture, then rounded
                        // to an int by Convert.ToInt32, which rounds halves to even: "12.5" gives
                        // 12, "13.5" gives 14 and "12.6" gives 13.
                        processStatisticsGraph.Duration = Convert.ToInt32(Convert.ToDecimal(row["Duration"].ToString()));
                        processStatisticsGraph.Instances = Convert.ToInt32(Convert.ToDecimal(row["Instances"].ToString()));
                        // The date label is kept as the text the query returned, not parsed into a
                        // DateTime.
                        processStatisticsGraph.DateValue = row["DateValue"].ToString();
                        processStatisticsGraph.MaxValue = Convert.ToInt32(Convert.ToDecimal(row["MaxValue"].ToString()));
                        // Status is converted straight from text, so a value such as "1.0" throws
                        // a FormatException where the decimal route above would not.
                        processStatisticsGraph.Status = Convert.ToInt32(row["Status"].ToString());
                        objProcessStatisticsGraph.Add(processStatisticsGraph);
                    }
                }
                return objProcessStatisticsGraph;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same graph query as text for the caller's SqlExecute instead of running it.
        /// Unlike GetProcessStatsGraphs, it passes a non-empty filterString on to GetReportQuery.
        /// </summary>
        public string GetProcessStatsGraphsSQL(string user, Dictionary<string, string> filter, string procName, string procFolder, string period, string valueType, DateTime fromDate, DateTime toDate, int fromMonth, int fromYear, int totalMonths, string filterString, SqlExecute se, string containers)
        {
            ProcessStatisticsGraph objProcessStatisticsGraph = new ProcessStatisticsGraph(_workflowLogDacSettings, _workflowDacSettings);

            try
            {
                XmlDocument xmlDoc = SourceCode.Xml.XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessStatisticsGraph.xml"), false);
                string[,] additionalArguments = new string[12, 2];
                additionalArguments[0, 0] = "[ProcName]";
                additionalArguments[0, 1] = "@ProcName";
                additionalArguments[1, 0] = "[ProcFolder]";
                additionalArguments[1, 1] = "@ProcFolder";
                additionalArguments[2, 0] = "[Period]";
                additionalArguments[2, 1] = "@InputPeriod";
                additionalArguments[3, 0] = "[ValueType]";
                additionalArguments[3, 1] = "@InputValueType";
                additionalArguments[4, 0] = "[FromDate]";
                additionalArguments[4, 1] = "@InputFromDate";
                additionalArguments[5, 0] = "[ToDate]";
                additionalArguments[5, 1] = "@InputToDate";
                additionalArguments[6, 0] = "[FromMonth]";
                additionalArguments[6, 1] = "@InputFromMonth";
                additionalArguments[7, 0] = "[FromYear]";
                additionalArguments[7, 1] = "@InputFromYear";
                additionalArguments[8, 0] = "[TotalMonths]";
                additionalArguments[8, 1] = "@InputTotalMonths";
                additionalArguments[9, 0] = "[Smaller and Equal]";
                additionalArguments[9, 1] = "<=";
                additionalArguments[10, 0] = "[Greater and Equal]";
                additionalArguments[10, 1] = ">=";
                additionalArguments[11, 0] = "[Greater]";
                additionalArguments[11, 1] = ">";
                string query = string.Empty;
                // A null or empty filterString picks the overload of GetReportQuery without it.
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc, additionalArguments, filter, filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc, additionalArguments, filter);
                }
                string strLogSQL = string.Empty;
                if (se.DifferentSQLServer == true)
                {
                    strLogSQL = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    strLogSQL = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                // Adds the report definition and filter parameters to se first, followed by the
                // fixed parameters in the order listed.
                HelperFunctions.AddSqlQueryParameters(ref se, xmlDoc, filter);
                se.Parameters.Add(new SqlParameter("@TDate", toDate));
                se.Parameters.Add(new SqlParameter("@StartDate", fromDate));
                se.Parameters.Add(new SqlParameter("@EndDate", toDate));
                se.Parameters.Add(new SqlParameter("@CalcDate", fromDate));
                se.Parameters.Add(new SqlParameter("@ProcName", procName));
                se.Parameters.Add(new SqlParameter("@ProcFolder", procFolder));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                // A null user is sent as DBNull.Value so the parameter is still present.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                se.Parameters.Add(new SqlParameter("@InputPeriod", period));
                se.Parameters.Add(new SqlParameter("@InputValueType", valueType));
                // The date parameters use the current culture's short date format, as in
                // GetProcessStatsGraphs.
                se.Parameters.Add(new SqlParameter("@InputFromDate", fromDate.ToShortDateString()));
                se.Parameters.Add(new SqlParameter("@InputToDate", toDate.ToShortDateString()));
                se.Parameters.Add(new SqlParameter("@InputFromMonth", fromMonth.ToString()));
                se.Parameters.Add(new SqlParameter("@InputFromYear", fromYear.ToString()));
                se.Parameters.Add(new SqlParameter("@InputTotalMonths", totalMonths.ToString()));

                // Empties the loaded report definition before the query text is returned.
                xmlDoc.RemoveAll();
                xmlDoc = null;
                return query;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Add(ProcessStatisticGraph item)
        {
            _list.Add(item);
        }
        /// <summary>
        /// Removes the first equal item; an absent item is ignored.
        /// </summary>
        public void Remove(ProcessStatisticGraph item)
        {
            _list.Remove(item);
        }
        /// <summary>
        /// Changing the list during a foreach over this enumerator throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
