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
    /// The instance defines the properties of an instance of a user performance object
    /// </summary>
    public class UserPerformance
    {
        private string _processName;
        private Int32 _instances;
        private Int32 _duration;
        private string _folder;
        private string _bestName;
        private string _bestFolder;
        private Int32 _bestTime;
        private string _worstName;
        private string _worstFolder;
        private Int32 _worstTime;
        private Int32 _avgTime;

        /// <summary>
        /// The average duration
        /// </summary>
        public Int32 AvgTime
        {
            get { return _avgTime; }
            set { _avgTime = value; }
        }
        /// <summary>
        /// The duration of the process with the worst performance time
        /// </summary>
        public Int32 WorstTime
        {
            get { return _worstTime; }
            set { _worstTime = value; }
        }
        /// <summary>
        /// The folder of the process with the worst performance TIme
        /// </summary>
        public string WorstFolder
        {
            get { return _worstFolder; }
            set { _worstFolder = value; }
        }
        /// <summary>
        /// The name of the process with the worst performance time
        /// </summary>
        public string WorstName
        {
            get { return _worstName; }
            set { _worstName = value; }
        }
        /// <summary>
        /// The duration of the instance that had the shortest duration per activity for this user
        /// </summary>
        public Int32 BestTime
        {
            get { return _bestTime; }
            set { _bestTime = value; }
        }

        /// <summary>
        /// The folder name of the process that had the shortest duration per activity for this user.
        /// </summary>
        public string BestFolder
        {
            get { return _bestFolder; }
            set { _bestFolder = value; }
        }

        /// <summary>
        /// The name of the process that had the shortest duration per activity for this user.
        /// </summary>
        public string BestName
        {
            get { return _bestName; }
            set { _bestName = value; }
        }
        /// <summary>
        /// The folder name where this processesinstance was started.
        /// </summary>
        public string Folder
        {
            get
            {
                return _folder;
            }
            set
            {
                _folder = value;
            }
        }
        /// <summary>
        /// The average amount of time a user took to execute instances of this workflow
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
        /// The name of the process
        /// </summary>
        public string ProcessName
        {
            get
            {
                return _processName;
            }
            set
            {
                _processName = value;
            }
        }
    }

    /// <summary>
    /// Collection class that contains UserPerformance instances.
    /// </summary>
    public class UsersPerformance : IEnumerable
    {
        private DacSettings _workflowLogDacSettings;
        private DacSettings _workflowDacSettings;

        /// <summary>
        /// Handles all the reports about Performance
        /// </summary>
        public UsersPerformance(String workflowLogConnectionString, string workflowConnectionString) :this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }

        /// <summary>
        /// Handles event logging report
        /// </summary>
        public UsersPerformance(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        private List<UserPerformance> _list = new List<UserPerformance>();

        /// <summary>
        /// Add item to the collection
        /// </summary>
        public void Add(UserPerformance item)
        {
            _list.Add(item);
        }
        /// <summary>
        /// Remove item from the collection
        /// </summary>
        public void Remove(UserPerformance item)
        {
            _list.Remove(item);
        }
        /// <summary>
        /// Gets user perfomance resultset
        /// </summary>
        public UsersPerformance GetUsersPerformance(string user, Dictionary<string, string> filter, string containers)
        {
            UsersPerformance userPerformance = new UsersPerformance(_workflowLogDacSettings,_workflowDacSettings);
            try
            {
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.UserPerformance.xml"), false);
                // Each row pairs a template token with the text that replaces it in the query.
                string[,] replacements = new string[2, 2];
                replacements[0, 0] = "[NOT EQUAL]"; replacements[0, 1] = "<>";
                replacements[1, 0] = "[IncludeDeletedStatus]"; replacements[1, 1] = "@InputPropIncludeDeletedStatus";

                DataTable Documentation = new DataTable("result");
                DacCommand Command = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, replacements, filter).Replace("[Where Clause]", ""), CommandType.Text);
                HelperFunctions.AddCommandParameters(ref Command, doc, filter);
                Command.Parameters.AddWithValue("@User", user);
                Command.Parameters.AddWithValue("@Containers", containers);
                // The server-name placeholder is removed, so tables are named without a server or
                // database prefix.
                Command.CommandText = Command.CommandText.Replace("{0}", "");
                using (Command)
                {
                    Documentation = Command.ExecuteDataTable();
                }
                // An empty result gives an empty collection, not null.
                if (Documentation.Rows.Count > 0)
                {
                    foreach (DataRow dr in Documentation.Rows)
                    {
                        UserPerformance u = new UserPerformance();
                        u.ProcessName = dr["ProcessName"].ToString();
                        u.Instances = Convert.ToInt32(dr["Instances"].ToString());
                        // Duration values go through decimal before int, so a value such as "12.7"
                        // does not fail; Convert.ToInt32 rounds it to 13, and a NULL column makes
                        // Convert.ToDecimal throw.
                        u.Duration = Convert.ToInt32(Convert.ToDecimal(dr["Duration"].ToString()));
                        u.Folder = dr["Folder"].ToString();
                        u.BestName = dr["BestName"].ToString();
                        u.BestFolder = dr["BestFolder"].ToString();
                        u.BestTime = Convert.ToInt32(Convert.ToDecimal(dr["BestTime"].ToString()));
                        u.WorstName = dr["WorstName"].ToString();
                        u.WorstFolder = dr["WorstFolder"].ToString();
                        u.WorstTime = Convert.ToInt32(Convert.ToDecimal(dr["WorstTime"].ToString()));
                        u.AvgTime = Convert.ToInt32(Convert.ToDecimal(dr["AvgTime"].ToString()));
                        userPerformance.Add(u);
                    }
                }
                return userPerformance;
            }
            catch (Exception ex)
            {
                // "throw ex" starts the stack trace again at this line.
                throw ex;
            }
        }

        /// <summary>
        /// Gets user perfomance resultset
        /// </summary>
        public string GetUsersPerformanceSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            UsersPerformance userPerformance = new UsersPerformance("","");
            try
            {
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.UserPerformance.xml"), false);
                string[,] replacements = new string[2, 2];
                replacements[0, 0] = "[NOT EQUAL]"; replacements[0, 1] = "<>";
                replacements[1, 0] = "[IncludeDeletedStatus]"; replacements[1, 1] = "@InputPropIncludeDeletedStatus";
                string query = string.Empty;
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(doc, replacements, filter, filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(doc, replacements, filter);
                }
                string serverName = string.Empty;
                // The prefix has three parts when the log database is on another SQL Server, e.g.
                // "[srv].[db].[dbo].", and two parts otherwise, e.g. "[db].[dbo].".
                if (se.DifferentSQLServer)
                    serverName = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                else
                    serverName = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                // The query is expected to hold a {0} placeholder for the prefix; any other braces
                // in it would break String.Format.
                query = String.Format(query, serverName);
                // Filter parameters are added before @User and @Containers, so a template
                // parameter with one of those names clashes with them.
                HelperFunctions.AddSqlQueryParameters(ref se, doc, filter);
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                doc.RemoveAll();
                doc = null;
                return query;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets enumerator object
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
