/*
 * Produces per-activity statistics for a graph from an embedded XML report definition, using the
 * same two paths as the activity statistics report. GetActivityStatisticsGraph builds the query,
 * binds the caller's dates, name, version, status and event type, runs it on the workflow log
 * database, and maps each row to an ActivityStatisticGraph. GetActivityStatisticsGraphSQL builds
 * the same query and returns only its text. It adds a database prefix and puts the parameters on a
 * caller-supplied SqlExecute. The results sit in a List wrapper with Add, Remove and enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Data;
using System.Xml;
using System.Data;
using SourceCode.Data.DacClient;
using SourceCode.Xml;
using System.Data.SqlClient;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// One graph point, filled from the ActName, ActDisplayName, Duration, Instances and FullName
    /// columns of a result row.
    /// </summary>
    public class ActivityStatisticGraph
    {
        private string _activityName;
        private int _duration;
        private int _instances;
        private string _fullName;
        private string _activityDisplayName;

        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public int Instances
        {
            get { return _instances; }
            set { _instances = value; }
        }

        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public string ActivityName
        {
            get { return _activityName; }
            set { _activityName = value; }
        }

        public string ActivityDisplayName
        {
            get { return _activityDisplayName; }
            set { _activityDisplayName = value; }
        }
    }

    /// <summary>
    /// The query methods return a new collection or SQL text; the stored DacSettings are only
    /// passed on to that collection or used to create the command.
    /// </summary>
    public class ActivityStatisticsGraph : IEnumerable
    {
        /// <summary>
        /// Backing store for Add, Remove and enumeration, kept in the order items were added.
        /// </summary>
        private List<ActivityStatisticGraph> _list = new List<ActivityStatisticGraph>();

        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;

        /// <summary>
        /// Both connection strings go through the helper to become DacSettings before the other
        /// constructor stores them.
        /// </summary>
        public ActivityStatisticsGraph(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {

        }


        public ActivityStatisticsGraph(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        /// <summary>
        /// Returns a new collection, which is empty rather than null when no rows come back. The
        /// arguments are bound as parameters, not spliced into the SQL text.
        /// </summary>
        public ActivityStatisticsGraph GetActivityStatisticsGraph(string user, Dictionary<string, string> filter, string fullName, string valueType, string version,
                                                                    DateTime fromDate, DateTime toDate, string status, string eventType, string containers)
        {
            ActivityStatisticsGraph activityStatisticsGraph = new ActivityStatisticsGraph(_workflowLogDacSettings, _workflowDacSettings);

            try
            {
                XmlDocument xmldoc = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityStatisticsGraph.xml"), false);

                // Each pair maps a token in the report SQL to replacement text; [NOT EQUAL]
                // becomes <>, and the others name parameters. [DateTo] maps to @ToDate here but to
                // @InputToDate in the SQL variant below.
                string[,] specialFilters = { { "[FullName]", "@FullName" }, { "[ValueType]", "@InputValueType" }, { "[Version]", "@InputVersion" }, { "[DateTo]", "@ToDate" }, { "[Status]", "@InputStatus" }, { "[EventType]", "@InputEventType" }, { "[NOT EQUAL]", "<>" }, { "[IncludeDeletedStatus]", "@InputPropIncludeDeletedStatus" } };

                DataTable dt = new DataTable("result");

                // The [Where Clause] token is dropped before the command is created on the log
                // database settings.
                DacCommand cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(xmldoc, specialFilters, filter).Replace("[Where Clause]", ""), CommandType.Text);

                HelperFunctions.AddCommandParameters(ref cmd, xmldoc, filter);
                cmd.Parameters.AddWithValue("@FromDate", fromDate);
                cmd.Parameters.AddWithValue("@ToDate", toDate);
                cmd.Parameters.AddWithValue("@FullName", fullName);
                // version is bound twice, as @Version and as @InputVersion, so the report text can
                // refer to it by either name.
                cmd.Parameters.AddWithValue("@Version", version);
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);
                cmd.Parameters.AddWithValue("@InputValueType", valueType);
                cmd.Parameters.AddWithValue("@InputVersion", version);
                cmd.Parameters.AddWithValue("@InputStatus", status);
                cmd.Parameters.AddWithValue("@InputEventType", eventType);

                // {0} is where the SQL variant puts a "[catalog].[dbo]." prefix; removing it
                // leaves object names unqualified on the log connection.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");

                // The using block disposes the command after the table has been filled.
                using (cmd)
                {
                    dt = cmd.ExecuteDataTable();
                }

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        ActivityStatisticGraph activityStatisticGraph = new ActivityStatisticGraph();
                        activityStatisticGraph.ActivityName = dr["ActName"].ToString();
                        // Duration and Instances both pass through decimal before Convert.ToInt32,
                        // which rounds halves to even: "7.5" gives 8 and "6.5" gives 6.
                        activityStatisticGraph.Duration = Convert.ToInt32(Convert.ToDecimal(dr["Duration"].ToString()));
                        activityStatisticGraph.Instances = Convert.ToInt32(Convert.ToDecimal(dr["Instances"].ToString()));
                        activityStatisticGraph.FullName = dr["FullName"].ToString();
                        activityStatisticGraph.ActivityDisplayName = dr["ActDisplayName"].ToString();
                        activityStatisticsGraph.Add(activityStatisticGraph);
                    }
                }

                return activityStatisticsGraph;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the query text instead of data. The caller's SqlExecute receives the parameters,
        /// and the caller runs the query.
        /// </summary>
        public string GetActivityStatisticsGraphSQL(string user, Dictionary<string, string> filter, string fullName, string valueType, string version,
                                                                    DateTime fromDate, DateTime toDate, string status, string eventType, string filterString, SqlExecute se, string containers)
        {
            ActivityStatisticsGraph activityStatisticsGraph = new ActivityStatisticsGraph(_workflowLogDacSettings, _workflowDacSettings);

            try
            {
                // report definition
                XmlDocument xmldoc = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityStatisticsGraph.xml"), false);

                Dictionary<string, string> specialParameters = new Dictionary<string, string>();
                // Unlike the method above, [DateTo] maps to @InputToDate. Both @ToDate and
                // @InputToDate are added below with the same toDate value.
                string[,] specialFilters = { { "[FullName]", "@FullName" }, { "[ValueType]", "@InputValueType" }, { "[Version]", "@InputVersion" }, { "[DateTo]", "@InputToDate" }, { "[Status]", "@InputStatus" }, { "[EventType]", "@InputEventType" }, { "[NOT EQUAL]", "<>" }, { "[IncludeDeletedStatus]", "@InputPropIncludeDeletedStatus" } };

                string query = string.Empty;
                // A non-empty filterString selects the overload that takes it; otherwise only the
                // filter dictionary shapes the query.
                if (!String.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(xmldoc, specialFilters, filter, filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(xmldoc, specialFilters, filter);
                }

                string dbPrefix = string.Empty;
                // A different server gives "[S].[C].[dbo]." for server S and catalog C; otherwise
                // {0} is skipped in the format string, giving "[C].[dbo].".
                if (se.DifferentSQLServer)
                {
                    dbPrefix = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    dbPrefix = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }

                // string.Format turns every {0} into the prefix, so any literal brace in the
                // report SQL has to be written doubled.
                query = string.Format(query, dbPrefix);
                // The definition and filter parameters go in first here, followed by eleven
                // explicit ones.
                HelperFunctions.AddSqlQueryParameters(ref se, xmldoc, filter);
                se.Parameters.Add(new SqlParameter("@FromDate", fromDate));
                se.Parameters.Add(new SqlParameter("@ToDate", toDate));
                se.Parameters.Add(new SqlParameter("@FullName", fullName));
                se.Parameters.Add(new SqlParameter("@Version", version));
                // Only user is mapped to DBNull.Value when null, since a SqlParameter whose Value
                // is null counts as not supplied.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                se.Parameters.Add(new SqlParameter("@InputValueType", valueType));
                se.Parameters.Add(new SqlParameter("@InputVersion", version));
                se.Parameters.Add(new SqlParameter("@InputToDate", toDate));
                se.Parameters.Add(new SqlParameter("@InputStatus", status));
                se.Parameters.Add(new SqlParameter("@InputEventType", eventType));
                                                
                // The definition is released after both the query and the parameters have been
                // taken from it.
                xmldoc.RemoveAll();
                xmldoc = null;

                return query;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Add(ActivityStatisticGraph item)
        {
            _list.Add(item);
        }

        public void Remove(ActivityStatisticGraph item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Yields items in insertion order, typed as object through the non-generic IEnumerable.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
