/*
 * Produces activity graph data from the workflow log database: activity names with process full
 * names, durations and instance counts. It can also build the same query for a SqlExecute. Both
 * methods load the ActivityGraph query template from an embedded XML resource and turn a
 * comma-separated list of process full names into a one-column DataTable passed as a table-valued
 * parameter. They also swap bracketed placeholders in the template for parameter names or
 * operators through extendedReplaceStrings. GetActivityGraph runs the query and maps rows into a
 * new list, while GetActivityGraphSQL fills se with parameters and returns the formatted query
 * text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Data;
using SourceCode.Data.DacClient;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityGraphList : IEnumerable
    {
        #region Database Settings

        DacSettings _workflowLogDacSettings;
        DacSettings _workflowDacSettings;
        #endregion

        public ActivityGraphList(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }
        public ActivityGraphList(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        /// <summary>
        /// Backing store for the enumerable list; entries stay in the order they were added.
        /// </summary>
        private List<ActivityGraph> _list = new List<ActivityGraph>();

        /// <summary>
        /// Adds an element to the ActivityGraphList.
        /// </summary>
        /// <param name="item"></param>
        public void Add(ActivityGraph item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// Removes an element from the ActivityGraphList.
        /// </summary>
        /// <param name="item"></param>
        public void Remove(ActivityGraph item)
        {
            _list.Remove(item);
        }

        #region Class Methods
        /// <summary>
        /// Returns a new ActivityGraphList holding one entry per result row. The instance it is
        /// called on is left unchanged, and an empty result gives an empty list.
        /// </summary>
        public ActivityGraphList GetActivityGraph(string user, Dictionary<string, string> filter, string fullName, DateTime fromDate, DateTime toDate, int status, int EventType, string containers)
        {
            ActivityGraphList actGraphList = new ActivityGraphList(_workflowLogDacSettings, _workflowDacSettings);
            try
            {
                // Retrieves the XML query invoked.
                XmlDocument document = GetType().Assembly.GetManifestResourceStream(@"SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityGraph.xml").CreateXmlDocument();
                // Create a SQL parameter and dataable to pass Definition Names.
                DataTable procNames = new DataTable("ProcNameList");
                // A single FullName column, the shape carried by the table-valued parameter.
                procNames.Columns.Add("FullName", typeof(string));

                // Checks if a full name is specified.
                if (!string.IsNullOrEmpty(fullName))
                {
                    // Split does not trim, so A,B gives rows A and B, while A, B gives A and a
                    // value with a leading space.
                    string[] p = fullName.Split(',');

                    for (int i = 0; i < p.Length; i++)
                    {
                        DataRow procNameRow = procNames.NewRow();
                        procNameRow["FullName"] = p[i];
                        procNames.Rows.Add(procNameRow);
                    }
                }
                else
                    fullName = string.Empty;

                // Apply the extend replace strings to the query placeholders (or search keys).

                string[,] extendedReplaceStrings = new string[4, 2];
                // Each pair maps a placeholder in the template to its replacement. For example,
                // [NOT EQUAL] becomes the <> operator, and [TableFullName] becomes a select over
                // the full-name table parameter.
                extendedReplaceStrings[0, 0] = "[TableFullName]";
                extendedReplaceStrings[0, 1] = "SELECT FullName FROM @InputFullNameTable";
                extendedReplaceStrings[1, 0] = "[InputStatus]";
                extendedReplaceStrings[1, 1] = "@InputStatus";
                extendedReplaceStrings[2, 0] = "[EventType]";
                extendedReplaceStrings[2, 1] = "@InputEventType";
                extendedReplaceStrings[3, 0] = "[NOT EQUAL]";
                extendedReplaceStrings[3, 1] = "<>";

                // Query the database.
                DataTable result = new DataTable("result");
                // Any [Where Clause] placeholder left after GetReportQuery is removed, so this
                // method adds no text at that spot.
                DacCommand cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(document, extendedReplaceStrings, filter).Replace("[Where Clause]", ""), CommandType.Text);

                HelperFunctions.AddCommandParameters(ref cmd, document, filter);

                cmd.Parameters.AddWithValue("@FromDate", fromDate);
                cmd.Parameters.AddWithValue("@ToDate", toDate);
                // fullName is the empty string here when none was given, because the else branch
                // above replaced it.
                cmd.Parameters.AddWithValue("@FullName", fullName.ToString());
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);

                // Status and event type are sent as their decimal text forms; for example, 2
                // becomes the string 2.
                cmd.Parameters.AddWithValue("@InputStatus", status.ToString());
                cmd.Parameters.AddWithValue("@InputEventType", EventType.ToString());
                // The process name rows go in as a table value of type [ServerLog].[ProcSetType];
                // with no names given, the table has no rows.
                cmd.Parameters.AddWithValue("@InputFullNameTable", DbArrayValue.FromTable("[ServerLog].[ProcSetType]", procNames));
                // Clears the {0} prefix slot that GetActivityGraphSQL fills, so names resolve in
                // the connection's own database.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");

                using (cmd)
                {
                    result = cmd.ExecuteDataTable();
                }

                if (result.Rows.Count > 0)
                {
                    foreach (DataRow row in result.Rows)
                    {
                        // Query returns the following:
                        // 1. Activity Name.
                        // 2. Definition Full Name.
                        // 3. Duration.
                        // 4. Instance count.

                        ActivityGraph actGraph = new ActivityGraph();
                        actGraph.ActivityName = row["ActName"].ToString();
                        actGraph.ProcessFullName = row["ProcFullName"].ToString();
                        // Convert.ToInt32 on a decimal rounds to the nearest whole number with
                        // ties to even, so 12.7 gives 13 and 12.5 gives 12. A DBNull becomes an
                        // empty string, and Convert.ToDecimal then throws FormatException.
                        actGraph.Duration = Convert.ToInt32(Convert.ToDecimal(row["Duration"].ToString()));
                        actGraph.InstanceCount = Convert.ToInt32(Convert.ToDecimal(row["InstanceCount"].ToString()));

                        actGraphList.Add(actGraph);
                    }
                }
                return actGraphList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Runs nothing: it adds parameters to se and returns the query text with {0} replaced by a
        /// server and catalog prefix, and se.SqlQuery is not set here.
        /// </summary>
        public string GetActivityGraphSQL(string user, Dictionary<string, string> filter, string fullName, DateTime fromDate, DateTime toDate, int status, int EventType, string filterString, SourceCode.SmartObjects.Services.ServiceSDK.Objects.SqlExecute se, string containers)
        {
            new ActivityGraphList("", "");

            try
            {
                // Retrieves the XML query invoked.
                XmlDocument document = GetType().Assembly.GetManifestResourceStream(@"SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityGraph.xml").CreateXmlDocument();

                // Create a SQL parameter and dataable to pass Definition Names.
                DataTable procNames = new DataTable("ProcNameList");
                procNames.Columns.Add("FullName", typeof(String));

                // Checks if a full name is specified.
                if (!string.IsNullOrEmpty(fullName))
                {
                    // Same comma splitting as GetActivityGraph: one untrimmed row per name.
                    string[] p = fullName.Split(',');

                    for (int i = 0; i < p.Length; i++)
                    {
                        DataRow procNameRow = procNames.NewRow();
                        procNameRow["FullName"] = p[i];
                        procNames.Rows.Add(procNameRow);
                    }
                }
                else
                    fullName = string.Empty;

                // Apply the extend replace strings to the query placeholders (or search keys).
                string[,] extendedReplaceStrings = new string[4, 2];

                extendedReplaceStrings[0, 0] = "[TableFullName]";
                extendedReplaceStrings[0, 1] = "SELECT FullName FROM @InputFullNameTable";
                extendedReplaceStrings[1, 0] = "[InputStatus]";
                extendedReplaceStrings[1, 1] = "@InputStatus";
                extendedReplaceStrings[2, 0] = "[NOT EQUAL]";
                extendedReplaceStrings[2, 1] = "<>";
                extendedReplaceStrings[3, 0] = "[EventType]";
                extendedReplaceStrings[3, 1] = "@InputEventType";

                // Query the database.
                string queryString = null;
                // A non-empty filterString is passed on to GetReportQuery; otherwise only the
                // filter dictionary shapes the query.
                if (!String.IsNullOrEmpty(filterString))
                    queryString = HelperFunctions.GetReportQuery(document, extendedReplaceStrings, filter, filterString);
                else
                    queryString = HelperFunctions.GetReportQuery(document, extendedReplaceStrings, filter);

                String serverSchema = String.Empty;

                se.Parameters.Add(new SqlParameter("@FromDate", fromDate));
                se.Parameters.Add(new SqlParameter("@ToDate", toDate));
                se.Parameters.Add(new SqlParameter("@FullName", fullName));
                // A null user is sent as DBNull.Value so the parameter is still supplied.
                se.Parameters.Add(new SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new SqlParameter("@Containers", containers));
                se.Parameters.Add(new SqlParameter("@InputStatus", status.ToString()));
                se.Parameters.Add(new SqlParameter("@InputEventType", EventType.ToString()));
                // Setting SqlDbType.Structured with a TypeName sends the DataTable as a
                // table-valued parameter of that SQL Server table type.
                se.Parameters.Add(new SqlParameter("@InputFullNameTable", procNames) { SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[ProcSetType]" });
                // With ServerName S and InitialCatalog K the prefix is [S].[K].[dbo]. for a
                // different server, and otherwise [K].[dbo].
                if (se.DifferentSQLServer)
                    serverSchema = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
                else
                    serverSchema = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");

                // string.Format treats every unescaped brace as a format item, so the template may
                // contain only the {0} slot or escaped braces, or a FormatException is thrown.
                queryString = string.Format(queryString, serverSchema);
                HelperFunctions.AddSqlQueryParameters(ref se, document, filter);

                document.RemoveAll();
                document = null;

                return queryString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
        #endregion
    }
}
