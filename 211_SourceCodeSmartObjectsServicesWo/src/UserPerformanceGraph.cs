/*
 * Loads per-user rows for a performance chart, each holding a duration, an instance count, a
 * maximum value and an activity display name. The query comes from the embedded
 * UserPerformanceGraph.xml report definition through HelperFunctions.GetReportQuery, after
 * bracketed tokens are swapped for SQL text or parameter names. GetUserPerformanceGraph runs the
 * query at once with a DacCommand against the workflow log settings and fills a new collection.
 * GetUserPerformanceGraphSQL instead fills the "{0}" placeholder with a server and catalog prefix.
 * It adds the parameters to the caller's SqlExecute and returns the text for the caller to run.
 * Both paths bind the same fixed parameters plus the parameters that HelperFunctions derives from
 * the filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Xml;
using SourceCode.Data.DacClient;
using SourceCode.Data;
using System.Data.SqlClient;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Xml;


namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// The instance defines the properties of an instance of a user performance graph object
    /// </summary>
    public class UserPerformanceGraph
    {
        private string _destUser;
        private Int32 _duration;
        private Int32 _instances;
        /// <summary>
        /// Filled from the "MaxValue" column of each row; the query decides what it holds.
        /// </summary>
        private Int32 _maxValue;
        private string _activityDisplayName;

        /// <summary>
        /// The max value for the duration or instances.
        /// </summary>
        public Int32 MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }

        /// <summary>
        /// THe duration of an activity instance
        /// </summary>
        public Int32 Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }
        /// <summary>
        /// The number of instances a user was involved in
        /// </summary>
        public Int32 Instances
        {
            get
            {
                return _instances;
            }
            set
            {
                _instances = value;
            }
        }
        /// <summary>
        /// The user
        /// </summary>
        public string DestUser
        {
            get
            {
                return _destUser;
            }
            set
            {
                _destUser = value;
            }
        }

        /// <summary>
        /// The activity display name (status)
        /// </summary>
        public string ActivityDisplayName
        {
            get { return _activityDisplayName; }
            set { _activityDisplayName = value; }
        }
    }

    /// <summary>
    /// Collection class that contains UserPerformanceGraph instances.
    /// </summary>
    public class UserPerformanceGraphs : IEnumerable
    {
        /// <summary>
        /// Both settings are passed on to each collection that GetUserPerformanceGraph returns, but
        /// only the log settings are used to create a command.
        /// </summary>
        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;

        /// <summary>
        /// Handles all the reports about Performance
        /// </summary>
        public UserPerformanceGraphs(String workflowLogConnectionString, string workflowConnectionString) :this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }

        /// <summary>
        /// Handles event logging report
        /// </summary>
        public UserPerformanceGraphs(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        /// <summary>
        /// Gets user perfomance resultset
        /// </summary>
        public UserPerformanceGraphs GetUserPerformanceGraph(string user, Dictionary<string, string> filter, string procName, string procFolder, string actName, DateTime fromDate, DateTime toDate, int valueType, string containers)
        {
            // Rows go into this new collection, not into the instance the method is called on,
            // whose own list stays unchanged.
            UserPerformanceGraphs userPerformanceGraph = new UserPerformanceGraphs(_workflowLogDacSettings,_workflowDacSettings);
            try 
            {
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.UserPerformanceGraph.xml"), false);
                // Each row pairs a token in the report definition with its replacement;
                // [IncludeDeletedStatus] becomes a parameter name, so the filter parameters must
                // supply it.
                string[,] replacements = new string[3, 2];
                replacements[0, 0] = "[SMALLER THAN]"; replacements[0, 1] = " < ";
                replacements[1, 0] = "[NOT EQUAL]"; replacements[1, 1] = "<>";
                replacements[2, 0] = "[IncludeDeletedStatus]"; replacements[2, 1] = "@InputPropIncludeDeletedStatus";
                            
                // The "[Where Clause]" token is removed outright, so this path adds no extra where
                // clause beyond what the definition and filter produce.
                DacCommand Command = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, replacements, filter).Replace("[Where Clause]", ""), CommandType.Text);
                // Filter-derived parameters are added first; the fixed parameters follow, so their
                // names must not clash with names that HelperFunctions adds.
                HelperFunctions.AddCommandParameters(ref Command, doc, filter);
                Command.Parameters.AddWithValue("@DateFrom", fromDate);
                Command.Parameters.AddWithValue("@DateTo", toDate);
                Command.Parameters.AddWithValue("@User", user);
                Command.Parameters.AddWithValue("@ActName", actName);
                Command.Parameters.AddWithValue("@ProcName", procName);
                Command.Parameters.AddWithValue("@ProcFolder", procFolder);
                Command.Parameters.AddWithValue("@ValueType", valueType);
                Command.Parameters.AddWithValue("@Containers", containers);
                // Removing "{0}" leaves table names without a server or catalog prefix, so they
                // resolve in the database of the log connection.
                Command.CommandText = Command.CommandText.Replace("{0}", "");
                // The using blocks dispose the reader and then the command once all rows are read,
                // including when a conversion throws.
                using (Command)
                {
                    using (IDataReader reader = Command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            UserPerformanceGraph u = new UserPerformanceGraph();
                            u.DestUser = reader["DestUser"].ToString();
                            // Values go through decimal so fractional results are accepted, for
                            // example "12.5" becomes 12.5m and Convert.ToInt32 rounds to the even
                            // 12, while "13.5" becomes 14. A null column gives "", and
                            // Convert.ToDecimal("") throws FormatException.
                            u.Duration = Convert.ToInt32(Convert.ToDecimal(reader["Duration"].ToString()));
                            u.Instances = Convert.ToInt32(Convert.ToDecimal(reader["Instances"].ToString()));
                            u.MaxValue = Convert.ToInt32(Convert.ToDecimal(reader["MaxValue"].ToString()));
                            u.ActivityDisplayName = reader["ActivityDisplayName"].ToString();
                            userPerformanceGraph.Add(u);
                        }
                    }
                }
                return userPerformanceGraph;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets user perfomance resultset
        /// </summary>
        public string GetUserPerformanceGraphSQL(string user, Dictionary<string, string> filter, string procName, string procFolder, string actName, DateTime fromDate, DateTime toDate, int valueType, string filterString, SqlExecute se, string containers)
        {
            UserPerformanceGraphs userPerformanceGraph = new UserPerformanceGraphs("",string.Empty);
            try 
            {
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.UserPerformanceGraph.xml"), false);
                // Only the [SMALLER THAN] pair is supplied here, compared with the three pairs in
                // GetUserPerformanceGraph.
                string[,] replacements = new string[1, 2];
                replacements[0, 0] = "[SMALLER THAN]"; replacements[0, 1] = " < ";
                string query = string.Empty;
                // A non-empty filterString selects the four-argument GetReportQuery overload; null
                // or empty uses the filter dictionary alone.
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(doc, replacements, filter, filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(doc, replacements, filter);
                }
                string serverName = string.Empty;
                // Example with ServerName "S" and InitialCatalog "C": a different server gives
                // "[S].[C].[dbo].", otherwise the format skips argument 0 and gives "[C].[dbo].".
                if (se.DifferentSQLServer)
                    serverName = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                else
                    serverName = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                // String.Format puts the prefix in place of every "{0}" in the query, so the table
                // names point at the chosen catalog and, if needed, the other server.
                query = String.Format(query, serverName);
                se.Parameters.Add(new SqlParameter("@DateFrom", fromDate));
                se.Parameters.Add(new SqlParameter("@DateTo", toDate));
                // A null user is passed as DBNull.Value so the parameter is sent as SQL NULL
                // rather than left without a value.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@ActName", actName));
                se.Parameters.Add(new SqlParameter("@ProcName", procName));
                se.Parameters.Add(new SqlParameter("@ProcFolder", procFolder));
                se.Parameters.Add(new SqlParameter("@ValueType", valueType));
                se.Parameters.Add(new SqlParameter("@Containers", containers));            
                // Filter-derived parameters are appended to the same SqlExecute after the fixed
                // ones, so the caller's SqlExecute ends up holding every parameter the returned
                // text needs.
                HelperFunctions.AddSqlQueryParameters(ref se, doc, filter);
                // The XML document is cleared and released before the method returns; only the
                // query string leaves the method.
                doc.RemoveAll();
                doc = null;
                return query;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private List<UserPerformanceGraph> _list = new List<UserPerformanceGraph>();

        /// <summary>
        /// Add item to the collection
        /// </summary>
        public void Add(UserPerformanceGraph item)
        {
            _list.Add(item);
        }
        /// <summary>
        /// Remove item from the collection
        /// </summary>
        public void Remove(UserPerformanceGraph item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Gets enumerator object
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Items are enumerated in the order they were added, which for a loaded collection is
            // the order of the reader rows.
            return _list.GetEnumerator();
        }
    }
}
