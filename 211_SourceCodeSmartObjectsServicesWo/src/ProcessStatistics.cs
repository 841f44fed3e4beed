/*
 * Produces per-process summary statistics from the workflow log database. Each ProcessStatistic
 * row holds the process name and folder, instance count and total duration, and the names and
 * times of the best and worst instances plus the average time. ProcessStatistics holds those rows.
 * It either runs the ProcessStatistics.xml report definition directly or returns its query text
 * with parameters added to a caller's SqlExecute. Both paths give GetReportQuery the same two
 * token pairs and bind @User and @Containers along with the filter's parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.Xml;
using System.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// One summary row; the DacSettings are stored only to match the collection's constructors.
    /// </summary>
    public class ProcessStatistic
    {
        DacSettings _workflowLogDacSettings;
        DacSettings _workflowDacSettings;
        private string _processName;
        private int _instances;
        private int _duration;
        private string _folder;
        private string _bestName;
        private int _bestTime;
        private string _worstName;
        private int _worstTime;
        private int _avgTime;

        public int AvgTime
        {
            get { return _avgTime; }
            set { _avgTime = value; }
        }

        public int WorstTime
        {
            get { return _worstTime; }
            set { _worstTime = value; }
        }

        public string WorstName
        {
            get { return _worstName; }
            set { _worstName = value; }
        }

        public int BestTime
        {
            get { return _bestTime; }
            set { _bestTime = value; }
        }

        public string BestName
        {
            get { return _bestName; }
            set { _bestName = value; }
        }
        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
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

        public string ProcessName
        {
            get { return _processName; }
            set { _processName = value; }
        }

        /// <summary>
        /// Converts both connection strings with HelperFunctions.CreateDacSettings and chains to
        /// the DacSettings constructor.
        /// </summary>
        public ProcessStatistic(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }
        public ProcessStatistic(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
            : base()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }
    }

    /// <summary>
    /// Ordered list of summary rows that passes its DacSettings on to every collection and row it
    /// creates.
    /// </summary>
    public class ProcessStatistics : IEnumerable
    {

        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;

        /// <summary>
        /// Read-only positional access; an out-of-range index throws ArgumentOutOfRangeException.
        /// </summary>
        public ProcessStatistic this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        public ProcessStatistics(string workflowLogConnectionString, string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }
        /// <summary>
        /// Internal rather than private, so other code in the same assembly can read or change the
        /// list directly.
        /// </summary>
        internal List<ProcessStatistic> _list = new List<ProcessStatistic>();

        public ProcessStatistics(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
            : base()
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }


        public void Add(ProcessStatistic item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// Removes the first equal item; nothing happens if it is absent.
        /// </summary>
        public void Remove(ProcessStatistic item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Runs the summary query on the workflow log connection and returns one ProcessStatistic
        /// per result row, in result order; no rows gives an empty collection.
        /// </summary>
        public ProcessStatistics GetProcessStatistics(string user, Dictionary<string, string> filter, string containers)
        {

            ProcessStatistics objProcessStatistics = new ProcessStatistics(_workflowLogDacSettings, _workflowDacSettings);
            try
            {
                XmlDocument xmlDoc = SourceCode.Xml.XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessStatistics.xml"), false);
                // Pairs "[NOT EQUAL]" with the operator "<>" and "[IncludeDeletedStatus]" with the
                // parameter name "@InputPropIncludeDeletedStatus"; the size of 2 matches the two
                // rows filled.
                string[,] additionalArguments = new string[2, 2];
                additionalArguments[0, 0] = "[NOT EQUAL]";
                additionalArguments[0, 1] = "<>";
                additionalArguments[1, 0] = "[IncludeDeletedStatus]";
                additionalArguments[1, 1] = "@InputPropIncludeDeletedStatus";

                DataTable response = new DataTable("result");
                // Removes the "[Where Clause]" token from the built text; this path takes no
                // filterString.
                DacCommand cmd = DacCommandExtensions.CreateCommand(_workflowLogDacSettings, HelperFunctions.GetReportQuery(xmlDoc, additionalArguments, filter).Replace("[Where Clause]", ""));
                // Adds the definition and filter parameters before @User and @Containers.
                HelperFunctions.AddCommandParameters(ref cmd, xmlDoc, filter);
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);
                // Direct execution leaves the {0} database-prefix slot empty.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");
                using (cmd)
                {
                    response = cmd.ExecuteDataTable();
                }
                if (response.Rows.Count > 0)
                {
                    foreach (DataRow row in response.Rows)
                    {
                        ProcessStatistic processStatistic = new ProcessStatistic(_workflowLogDacSettings, _workflowDacSettings);
                        processStatistic.ProcessName = row["ProcessName"].ToString();
                        // Instances and Duration go straight from text to int, so decimal text
                        // throws a FormatException here; the three time columns below go through
                        // decimal and round halves to even, so "6.5" gives 6 and "7.5" gives 8.
                        processStatistic.Instances = Convert.ToInt32(row["Instances"].ToString());
                        processStatistic.Duration = Convert.ToInt32(row["Duration"].ToString());
                        processStatistic.Folder = row["Folder"].ToString();
                        processStatistic.BestName = row["BestName"].ToString();
                        processStatistic.BestTime = Convert.ToInt32(Convert.ToDecimal(row["BestTime"].ToString()));
                        processStatistic.WorstName = row["WorstName"].ToString();
                        processStatistic.WorstTime = Convert.ToInt32(Convert.ToDecimal(row["WorstTime"].ToString()));
                        processStatistic.AvgTime = Convert.ToInt32(Convert.ToDecimal(row["AvgTime"].ToString()));
                        objProcessStatistics.Add(processStatistic);
                    }
                }
                return objProcessStatistics;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Builds the summary query as text for the caller's SqlExecute and adds the matching
        /// parameters to se; a non-empty filterString is passed on to GetReportQuery.
        /// </summary>
        public string GetProcessStatisticsSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {

            ProcessStatistics objProcessStatistics = new ProcessStatistics(_workflowLogDacSettings, _workflowDacSettings);
            try
            {
                XmlDocument xmlDoc = SourceCode.Xml.XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessStatistics.xml"), false);
                string[,] additionalArguments = new string[2, 2];
                additionalArguments[0, 0] = "[NOT EQUAL]";
                additionalArguments[0, 1] = "<>";
                additionalArguments[1, 0] = "[IncludeDeletedStatus]";
                additionalArguments[1, 1] = "@InputPropIncludeDeletedStatus";

                string query = string.Empty;
                // A null or empty filterString picks the overload without it.
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc, additionalArguments, filter, filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(xmlDoc, additionalArguments, filter);
                }

                string strLogSQL = string.Empty;
                // With DifferentSQLServer set, the prefix includes the server, giving
                // "[S].[C].[dbo]." for ServerName "S" and InitialCatalog "C".
                if (se.DifferentSQLServer == true)
                {
                    strLogSQL = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    // Only items {1} and {2} are used, so the prefix is "[C].[dbo]." for catalog
                    // "C" and ServerName is ignored.
                    strLogSQL = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                // Replaces each {0} with the prefix; other unescaped braces in the query would
                // make string.Format throw a FormatException.
                query = string.Format(query, strLogSQL);



                // The parameters are added after the query text is final and do not change it.
                HelperFunctions.AddSqlQueryParameters(ref se, xmlDoc, filter);
                // A null user becomes DBNull.Value so the parameter still exists.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                // Empties the loaded report definition before returning.
                xmlDoc.RemoveAll();
                xmlDoc = null;
                return query;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Modifying the list during a foreach throws InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
