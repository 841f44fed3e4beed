/*
 * Holds per-process activity statistics, built from an embedded XML report definition in one of
 * two ways. GetActivityStatistics builds the query, runs it on the workflow log database through a
 * DacCommand, and copies each row into an ActivityStatistic in a new collection.
 * GetActivityStatisticsSQL builds the same query but returns only its text. It fills in a database
 * prefix and adds the parameters to a SqlExecute that the caller runs. The collection is a List
 * wrapper that can be indexed and enumerated.
 */
using System;
using SourceCode.Data;
using System.Xml;
using SourceCode.Data.DacClient;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Xml;
using System.Reflection;
using System.Data.SqlClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// One result row: a process with its instance count and duration, a best and a worst entry
    /// each with name, folder and time, and an average time. Each is filled from the result column
    /// of the same name.
    /// </summary>
    public class ActivityStatistic
    {
        private string _processName;
        private int _instances;
        private int _duration;
        private string _folder;
        private string _bestName;
        private string _bestFolder;
        private int _bestTime;
        private string _worstName;
        private string _worstFolder;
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

        public string WorstFolder
        {
            get { return _worstFolder; }
            set { _worstFolder = value; }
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

        public string BestFolder
        {
            get { return _bestFolder; }
            set { _bestFolder = value; }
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
    }

    /// <summary>
    /// Neither query method fills this instance's list. Each returns a new collection or SQL text,
    /// and the stored DacSettings are only passed on or used to create the command.
    /// </summary>
    public class ActivityStatistics : IEnumerable
    {
        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;
        /// <summary>
        /// Backing store for Add, Remove, the indexer and enumeration; items stay in the order they
        /// were added.
        /// </summary>
        private List<ActivityStatistic> _list = new List<ActivityStatistic>();

        public ActivityStatistic this[int index]
        {
            get
            {
                // An index outside 0 to the item count minus one throws, as List indexing does.
                return _list[index];
            }
        }

        /// <summary>
        /// Each connection string is turned into DacSettings by the helper before the other
        /// constructor stores both.
        /// </summary>
        public ActivityStatistics(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {

        }

        public ActivityStatistics(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;

        }

        public void Add(ActivityStatistic item)
        {
            _list.Add(item);
        }

        public void Remove(ActivityStatistic item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Returns a new collection and leaves this one untouched; when the query returns no rows,
        /// the result is an empty collection, not null.
        /// </summary>
        public ActivityStatistics GetActivityStatistics(string user, Dictionary<string, string> filter, string containers)
        {
            ActivityStatistics activityStatistics = new ActivityStatistics(_workflowLogDacSettings, _workflowDacSettings);

            try
            {
                // report definition
                // Each pair swaps a token in the report query for its SQL text; the second one
                // points at a parameter name.
                string[,] specialFilters = { {"[NOT EQUAL]", "<>"}, {"[IncludeDeletedStatus]", "@InputPropIncludeDeletedStatus" } };

                // The definition is read from a resource embedded in this assembly. GetReportQuery
                // then builds the SQL from it, swapping the special tokens and applying the
                // caller's filter.
                XmlDocument xmldoc = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityStatistics.xml"), false);

                // The [Where Clause] token is replaced with nothing before the command is created
                // on the log database settings.
                SourceCode.Data.DacClient.DacCommand cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(xmldoc, specialFilters, filter).Replace("[Where Clause]", ""), CommandType.Text);
                // Parameters drawn from the definition and the filter go in first, followed by
                // @User and @Containers.
                HelperFunctions.AddCommandParameters(ref cmd, xmldoc, filter);
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);

                // In GetActivityStatisticsSQL, {0} receives a database prefix such as
                // "[C].[dbo]."; here it is removed, so object names stay unqualified on the log
                // connection.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");
                DataTable dt = new DataTable("result");

                // The using block disposes the command once the table has been filled.
                using (cmd)
                {
                    dt = cmd.ExecuteDataTable();
                }

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        ActivityStatistic activityStatistic = new ActivityStatistic();
                        activityStatistic.ProcessName = dr["ProcessName"].ToString();
                        // Instances is converted straight from its string, so its value has to be
                        // a whole number.
                        activityStatistic.Instances = Convert.ToInt32(dr["Instances"].ToString());
                        // Duration and the three time columns go through decimal first, so "12.6"
                        // converts. Convert.ToInt32(decimal) rounds halves to the even neighbour:
                        // "12.6" gives 13, "12.5" gives 12 and "13.5" gives 14.
                        activityStatistic.Duration = Convert.ToInt32(Convert.ToDecimal(dr["Duration"].ToString()));
                        activityStatistic.Folder = dr["Folder"].ToString();
                        activityStatistic.BestName = dr["BestName"].ToString();
                        activityStatistic.BestFolder = dr["BestFolder"].ToString();
                        activityStatistic.BestTime = Convert.ToInt32(Convert.ToDecimal(dr["BestTime"].ToString()));
                        activityStatistic.WorstName = dr["WorstName"].ToString();
                        activityStatistic.WorstFolder = dr["WorstFolder"].ToString();
                        activityStatistic.WorstTime = Convert.ToInt32(Convert.ToDecimal(dr["WorstTime"].ToString()));
                        activityStatistic.AvgTime = Convert.ToInt32(Convert.ToDecimal(dr["AvgTime"].ToString()));
                        activityStatistics.Add(activityStatistic);
                    }
                }

                return activityStatistics;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns SQL text instead of data: the parameters go onto the caller's SqlExecute, and
        /// the caller runs the query.
        /// </summary>
        public string GetActivityStatisticsSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            ActivityStatistics activityStatistics = new ActivityStatistics("", "");
            try
            {
                // report definition
                Dictionary<string, string> specialParameters = new Dictionary<string, string>();
                string[,] specialFilters = { { "[NOT EQUAL]", "<>" }, { "[IncludeDeletedStatus]", "@InputPropIncludeDeletedStatus" } };

                XmlDocument xmldoc = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityStatistics.xml"), false);
                
                string query = string.Empty;
                // A non-empty filterString selects the overload that also takes it; a null or
                // empty one leaves only the filter dictionary to shape the query.
                if (!String.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(xmldoc, specialFilters, filter, filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(xmldoc, specialFilters, filter);
                }

                string dbPrefix = string.Empty;
                // With a different server, the prefix has three bracketed parts: server S and
                // catalog C give "[S].[C].[dbo].". Otherwise format item {0} is skipped and the
                // result is "[C].[dbo].".
                if (se.DifferentSQLServer)
                {
                    dbPrefix = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    dbPrefix = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                }

                // Every {0} in the report SQL becomes the prefix; because this is string.Format,
                // any literal brace in the report text has to be written doubled.
                query = string.Format(query, dbPrefix);

                // A null user is sent as DBNull.Value, because a SqlParameter whose Value is null
                // counts as not supplied.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                // Here the definition and filter parameters come after @User and @Containers, the
                // reverse of the order in GetActivityStatistics.
                HelperFunctions.AddSqlQueryParameters(ref se, xmldoc, filter);

                // The definition is cleared once both the query and its parameters have been read
                // from it.
                xmldoc.RemoveAll();
                xmldoc = null;

                return query;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Yields the stored items in insertion order, typed as object through the non-generic
        /// IEnumerable.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

}
