/*
 * Builds and runs workflow reporting queries from SQL templates embedded in the assembly as XML
 * resources. Every query method loads one template and fills a placeholder table. It also turns a
 * comma-separated list of process names into a one-column table and passes all of this, with the
 * caller's filter, to HelperFunctions.GetReportQuery. ConcatQuery or one of the FormatQuery
 * methods then rewrites the user, status, participation and grouping markers, and the matching SQL
 * parameters are bound. GetProcessActivityInstances runs its query directly on the workflow log
 * connection and returns a DataTable. The SQL methods instead return finished text and append
 * their parameters to the SqlExecute passed in, so the text and that object's parameters must be
 * used together.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Text;
using System.Xml;
using SourceCode.Xml;
using System.Security.Principal;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Data.DacClient;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// Holds an in-memory list of ProcessActivityInstances that callers fill through Add and Remove
    /// and read through enumeration. The list is independent of the query methods, which use only
    /// the stored connection settings and their own arguments.
    /// </summary>
    public class ProcessActivityInstancesAllList : IEnumerable
    {
        /// <summary>
        /// Converts both connection strings with HelperFunctions.CreateDacSettings and hands the
        /// results to the other constructor, so both ways of building the object store settings the
        /// same way.
        /// </summary>
        public ProcessActivityInstancesAllList(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }

        /// <summary>
        /// Connection settings for the workflow log database; GetProcessActivityInstances creates
        /// its command from these.
        /// </summary>
        DacSettings _workflowLogDacSettings;
        DacSettings _workflowDacSettings;
        /// <summary>
        /// Backing store for Add, Remove and GetEnumerator, created empty with the object; no query
        /// method reads or writes it.
        /// </summary>
        List<ProcessActivityInstances> _list = new List<ProcessActivityInstances>();

        public ProcessActivityInstancesAllList(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        /// <summary>
        /// Appends to the list without any check, so the same item can be held more than once.
        /// </summary>
        public void Add(ProcessActivityInstances item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// Removes only the first entry equal to item; if no entry matches, List.Remove returns
        /// false and nothing changes.
        /// </summary>
        public void Remove(ProcessActivityInstances item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Runs the process activity report against the workflow log database and returns the rows.
        /// It resolves the query text from the embedded template, qualifies no object names, and
        /// binds every parameter on a DacCommand before executing it.
        /// </summary>
        public DataTable GetProcessActivityInstances(string user, Dictionary<string, string> filter, int procs, string fullName, DateTime fromDate, DateTime toDate, int status, Boolean startedOnly, string containers, string selectedUser, string viewFlow)
        {
            try
            {
                XmlDocument xdoc;

                // The resource name must match the embedded resource's full name exactly;
                // GetManifestResourceStream returns null when no resource has that name.
                xdoc = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessActivityInstancesAll.xml"), false);

                // Each row pairs a placeholder token in column 0 with the text that replaces it in
                // column 1. All five rows are filled below before the array is handed to
                // GetReportQuery.
                string[,] replacements = new string[5, 2];
                replacements[0, 0] = "[Procs]";
                replacements[0, 1] = "@InputProcs";
                // One-column table of process full names that is later bound as a table-valued
                // parameter, so the query can match names as a set.
                DataTable procNameList = new DataTable("ProcNameList");
                procNameList.Columns.Add("FullName", typeof(string));
                DacCommand command;
                if (!string.IsNullOrEmpty(fullName))
                {
                    // Names are split only on commas and are not trimmed. For example "P1,P2"
                    // gives two rows, while "P1, P2" gives "P1" and " P2" with a leading space.
                    foreach (string proc in fullName.Split(','))
                    {
                        DataRow nRow = procNameList.NewRow();
                        nRow["FullName"] = proc;
                        procNameList.Rows.Add(nRow);
                    }

                }
                else
                {
                    // Turns a null name list into an empty string so the @FullName parameter below
                    // always receives a string; procNameList then stays empty.
                    fullName = string.Empty;
                }

                replacements[1, 0] = "[FullName]";
                // The [FullName] token becomes a subquery over the table-valued parameter
                // @InputFullNameTable, so the template compares against the rows of procNameList.
                replacements[1, 1] = "SELECT FullName FROM @InputFullNameTable";
                replacements[2, 0] = "[Status]";
                replacements[2, 1] = "@InputStatus";
                replacements[3, 0] = "[StartedOnly]";
                replacements[3, 1] = "@InputStartedOnly";
                replacements[4, 0] = "[NOT EQUAL]";
                // The SQL inequality operator is supplied as replacement text for the [NOT EQUAL]
                // token.
                replacements[4, 1] = "<>";

                // The order of steps matters here. The template is resolved first, then the
                // "[Where Clause]" marker is removed because this method adds no extra filter
                // text, and then ConcatQuery expands the selected-user list. Only after that is
                // the command created on the log database as plain text.
                command = _workflowLogDacSettings.CreateCommand(ConcatQuery(HelperFunctions.GetReportQuery(xdoc, replacements, filter).Replace("[Where Clause]", ""), selectedUser), CommandType.Text);

                // Parameters derived from the filter and the template are added first; the fixed
                // report parameters follow.
                HelperFunctions.AddCommandParameters(ref command, xdoc, filter);
                command.Parameters.AddWithValue("@FromDate", fromDate);
                command.Parameters.AddWithValue("@ToDate", toDate);
                command.Parameters.AddWithValue("@FullName", fullName);
                command.Parameters.AddWithValue("@User", user);
                command.Parameters.AddWithValue("@Containers", containers);
                // The process and status selectors are bound as their decimal text, for example 3
                // becomes "3", not as integers.
                command.Parameters.AddWithValue("@InputProcs", procs.ToString());
                command.Parameters.AddWithValue("@InputStatus", status.ToString());
                command.Parameters.AddWithValue("@InputStartedOnly", startedOnly);
                command.Parameters.AddWithValue("@ViewFlow", viewFlow);
                // Wraps procNameList with a table type name so the command can pass it as a table
                // value. When no names were given, the table is empty and the [FullName] subquery
                // returns no rows.
                command.Parameters.AddWithValue("@InputFullNameTable", DbArrayValue.FromTable("[ServerLog].[ProcSetType]",procNameList));
                // With no selected user, only @SelectedUser is bound, and it is bound to NULL.
                // This matches the " = @SelectedUser" form that ConcatQuery writes in that case.
                if (string.IsNullOrEmpty(selectedUser))
                {
                    command.Parameters.AddWithValue("@SelectedUser", DBNull.Value);
                }
                else
                {
                    // Semicolons are tried first. If that gives fewer than two items, commas are
                    // used instead. For example "a;b" gives [a, b], "a,b" gives [a, b], and "a"
                    // gives [a].
                    string[] selected_users = selectedUser.Split(';');
                    if (selected_users.Length < 2)
                        selected_users = selectedUser.Split(',');
                    int i = 0;
                    foreach (string s in selected_users)
                    {
                        // Binds @SelectedUser0, @SelectedUser1 and so on in list order. This
                        // numbering must match the names that ConcatQuery placed in the IN list
                        // for the same input.
                        command.Parameters.AddWithValue("@SelectedUser" + i, s);
                        i++;
                    }
                    // The plain @SelectedUser is also bound, to the first user, so any reference
                    // to the single name left in the template still has a value.
                    command.Parameters.AddWithValue("@SelectedUser", selected_users[0]);
                }
                // Removes the "{0}" object-name prefix marker, so tables resolve in the log
                // connection's own database. The SQL methods below fill the same marker with a
                // catalog or server prefix instead.
                command.CommandText = command.CommandText.Replace("{0}", "");

                // The command is disposed once ExecuteDataTable returns or throws.
                using (command)
                    return command.ExecuteDataTable();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public string ConcatQuery(string query,string selected_user)
        {
            if (!string.IsNullOrEmpty(selected_user))
            {
                // Uses the same split rule as the parameter binding, so names and parameters line
                // up one for one.
                string[] selected_users = selected_user.Split(';');
                if (selected_users.Length < 2)
                    selected_users = selected_user.Split(',');
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (string s in selected_users)
                {
                    // Every name is followed by a comma, and the final one is cut off below. The
                    // list is never empty at this point, because Split always returns at least one
                    // element.
                    sb.Append("@SelectedUser" + i + ",");
                    i++;
                }
                query = query.Replace("[@SelectedUser]", sb.ToString().Substring(0, sb.Length - 1));
            }
            else
            {
                // String.Replace is case-sensitive, so this works only where the template spells
                // the clause exactly as "in ([@SelectedUser])".
                query = query.Replace("in ([@SelectedUser])", " = @SelectedUser");
            }
            return query;
        }

        /// <summary>
        /// Rewrites an activity graph template and wraps it in an aggregate. The outer SELECT
        /// counts instances and averages Duration per activity and process. The template supplies
        /// the inner rows and the rest of the statement.
        /// </summary>
        public string FormatQueryActivityGraph(string query, string selected_user, string statuses, bool participateAll)
        {
            // The prefix opens a derived table with "FROM (". The rewritten template must close it
            // and supply the alias and GROUP BY, because this method appends nothing after it.
            string query2 = "SELECT ActivityName, ProcFullName, Count(1) AS InstanceCount, AVG(Convert(bigint,Duration)) AS Duration FROM (";
            if (!string.IsNullOrEmpty(selected_user))
            {
                string[] selected_users = selected_user.Split(';');
                if (selected_users.Length < 2)
                    selected_users = selected_user.Split(',');
                StringBuilder sb = new StringBuilder();
                // Writes a comma before every name except the first, which gives the same list as
                // ConcatQuery without trimming afterward.
                for (int i=0;i < selected_users.Length;i++)
                {
                    if (i > 0)
                        sb.Append(",");
                    sb.Append("@SelectedUser" + i);
                }
                query = query.Replace("[@SelectedUser]", sb.ToString());
            }
            else
            {
                query = query.Replace("in ([@SelectedUser])", " = @SelectedUser");
            }
            
            // Replacing the "[participateAll]" marker with "--" turns the rest of that template
            // line into a SQL comment, which switches that condition off. Removing the marker
            // keeps the line active.
            if (participateAll)
            {
                query = query.Replace("[participateAll]", "--");
            }
            else
            {
                query = query.Replace("[participateAll]", string.Empty);
            }
            // "(All)" collapses the status IN clause to " = @Statuses". Here, unlike the user
            // list, the status text must be written as "IN ([@Statuses])" in upper case.
            if (statuses == "(All)")
            {
                query = query.Replace("IN ([@Statuses])", " = @Statuses");
            }
            else if (!string.IsNullOrEmpty(statuses))
            {
                // Statuses are placed in the SQL as quoted literals, not as parameters. For
                // example "Active;Done" becomes "'Active','Done'".
                string[] strStatuses = statuses.Split(';');
                if (strStatuses.Length < 1)
                    strStatuses = statuses.Split(',');
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (string s in strStatuses)
                {
                    if (i > 0)
                        sb.Append(",");
                    // Each single quote in a status is doubled so it stays inside its literal. For
                    // example O'Neil becomes 'O''Neil'.
                    sb.Append("'" + s.Replace("'", "''") + "'");
                    i++;
                }
                query = query.Replace("[@Statuses]", sb.ToString());
            }
            else
            {
                // An empty or null status list falls back to " = @Statuses". The caller then binds
                // @Statuses to NULL.
                query = query.Replace("IN ([@Statuses])", " = @Statuses");
            }

            // The aggregate prefix is placed in front of the rewritten inner query, and the result
            // is returned unformatted. The "{0}" marker is filled later by the caller.
            return query2 + query;
        }

        /// <summary>
        /// Works like FormatQueryActivityGraph but groups by process rather than by activity. The
        /// user, participation and status rewrites are the same, including inlining statuses as
        /// quoted literals.
        /// </summary>
        public string FormatQueryGraph(string query, string selected_user, string statuses, bool participateAll)
        {
            // The outer SELECT returns ProcName, ProcFullName, an instance count and the average
            // Duration converted to bigint. The template must provide those columns and close the
            // derived table.
            string query2 = "SELECT ProcName, ProcFullName, Count(1) AS InstanceCount, AVG(Convert(bigint,Duration)) AS Duration FROM (";
            if (!string.IsNullOrEmpty(selected_user))
            {
                string[] selected_users = selected_user.Split(';');
                if (selected_users.Length < 2)
                    selected_users = selected_user.Split(',');
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (string s in selected_users)
                {
                    if (i > 0)
                        sb.Append(",");
                    sb.Append("@SelectedUser" + i);
                    i++;
                }
                query = query.Replace("[@SelectedUser]", sb.ToString());
            }
            else
            {
                query = query.Replace("in ([@SelectedUser])", " = @SelectedUser");
            }

            // Uses the same "--" switch as the activity graph, so the [participateAll] marker must
            // sit where commenting out the rest of its line leaves valid SQL.
            if (participateAll)
            {
                query = query.Replace("[participateAll]", "--");
            }
            else
            {
                query = query.Replace("[participateAll]", string.Empty);
            }
            if (statuses == "(All)")
            {
                query = query.Replace("IN ([@Statuses])", " = @Statuses");
            }
            else if (!string.IsNullOrEmpty(statuses))
            {
                string[] strStatuses = statuses.Split(';');
                if (strStatuses.Length < 1)
                    strStatuses = statuses.Split(',');
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (string s in strStatuses)
                {
                    if (i > 0)
                        sb.Append(",");
                    sb.Append("'" + s.Replace("'", "''") + "'");
                    i++;
                }
                query = query.Replace("[@Statuses]", sb.ToString());
            }
            else
            {
                query = query.Replace("IN ([@Statuses])", " = @Statuses");
            }
            return query2 + query;
        }

        /// <summary>
        /// Rewrites a duration-over-time template. Unlike the other graph formatters, it binds
        /// statuses as numbered parameters and inserts a grouping expression, and it has no
        /// participation switch.
        /// </summary>
        public string FormatQueryGraphDuration(string query,string selected_user,string statuses,string groupby)
        {
            // Besides the count and average duration, the outer SELECT returns Measure and Hour
            // through Year. The template must produce those columns for every grouping choice.
            string query2 = "SELECT ProcName, ProcFullName, Count(1) as InstanceCount, AVG(Convert(bigint,Duration)) as Duration, Measure, Hour, Day, DayYear, Week, Month, Quarter, Year  FROM (";
            if (!string.IsNullOrEmpty(selected_user))
            {
                string[] selected_users = selected_user.Split(';');
                if (selected_users.Length < 2)
                    selected_users = selected_user.Split(',');
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (string s in selected_users)
                {
                    if (i > 0)
                        sb.Append(",");
                    // The format string contains no placeholders, so AppendFormat appends the text
                    // as is, for example "@SelectedUser1".
                    sb.AppendFormat("@SelectedUser" + i);
                    i++;
                }
                query = query.Replace("[@SelectedUser]", sb.ToString());
            }
            else
            {
                query = query.Replace("in ([@SelectedUser])", " = @SelectedUser");
            }

            // Statuses become @Statuses0, @Statuses1 and so on, not literals.
            // GetProcessActivityInstancesGraphDurationSQL binds exactly these names using the same
            // semicolon split.
            if (!string.IsNullOrEmpty(statuses))
            {
                string[] strStatuses = statuses.Split(';');
                if (strStatuses.Length < 1)
                    strStatuses = statuses.Split(',');
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (string s in strStatuses)
                {
                    if (i > 0)
                        sb.Append(",");
                    sb.AppendFormat("@Statuses" + i);
                    i++;
                }
                query = query.Replace("[@Statuses]", sb.ToString());
            }
            else
            {
                // With no statuses, the IN clause becomes " = @Statuses", which the caller binds
                // to NULL.
                query = query.Replace("IN ([@Statuses])", " = @Statuses");
            }            
            // The grouping text is inserted into the SQL exactly as passed, so it must already be
            // a valid expression for the "[GROUPBY]" position.
            query = query.Replace("[GROUPBY]", groupby);

            return query2 + query;
        }

        /// <summary>
        /// Builds the process activity report SQL for execution through the given SqlExecute. It
        /// returns the query text and appends all parameters to se.Parameters, so one SqlExecute
        /// should serve one generated query; a second call adds the same names again.
        /// </summary>
        public string GetProcessActivityInstancesSQL(string user, Dictionary<string, string> filter, int procs, string fullName, DateTime fromDate, DateTime toDate, int status, Boolean startedOnly, string filterString, SqlExecute se, string containers, string selectedUser)
        {
            ProcessInformationList procInfoList = new ProcessInformationList(string.Empty, string.Empty);
            try
            {
                XmlDocument xdoc;
                // Uses the same embedded template as GetProcessActivityInstances, so both paths
                // return the same report shape.
                xdoc = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessActivityInstancesAll.xml"), false);

                string[,] replacements = new string[5, 2];
                replacements[0, 0] = "[Procs]";
                replacements[0, 1] = "@InputProcs";
                DataTable procNameList = new DataTable("ProcNameList");
                procNameList.Columns.Add("FullName", typeof(string));
                string query, serverString;

                if (!string.IsNullOrEmpty(fullName))
                {
                    foreach (string proc in fullName.Split(','))
                    {
                        DataRow nRow = procNameList.NewRow();
                        nRow["FullName"] = proc;
                        procNameList.Rows.Add(nRow);
                    }

                }
                else
                {
                    fullName = string.Empty;
                }

                replacements[1, 0] = "[FullName]";
                replacements[1, 1] = "SELECT FullName FROM @InputFullNameTable";
                replacements[2, 0] = "[Status]";
                replacements[2, 1] = "@InputStatus";
                replacements[3, 0] = "[StartedOnly]";
                replacements[3, 1] = "@InputStartedOnly";
                replacements[4, 0] = "[NOT EQUAL]";
                replacements[4, 1] = "<>";

                query = null;
                // When filterString is given, the four-argument GetReportQuery overload receives
                // it; otherwise the three-argument overload is used. In both cases ConcatQuery
                // then expands the user list.
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = ConcatQuery(HelperFunctions.GetReportQuery(xdoc, replacements, filter, filterString),selectedUser);
                }
                else
                {
                    query = ConcatQuery(HelperFunctions.GetReportQuery(xdoc, replacements, filter),selectedUser);
                }

                serverString = string.Empty;

                // These names must match the @ names used in the template and produced by
                // ConcatQuery, because only the text with these parameters forms a runnable
                // statement.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FromDate", fromDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ToDate", toDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FullName", fullName));
                // A null user is sent as DBNull, because a SqlParameter whose Value is null is
                // treated as not supplied.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputProcs", procs.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStatus", status.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStartedOnly", startedOnly));
                // A table-valued parameter needs SqlDbType.Structured and a TypeName naming the
                // table type. The DataTable's single FullName column must fit that type.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputFullNameTable", procNameList) { SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[ProcSetType]" }); 
                if (string.IsNullOrEmpty(selectedUser))
                {
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser", DBNull.Value));
                }
                else
                {
                    string[] selected_users = selectedUser.Split(';');
                    if (selected_users.Length < 2)
                        selected_users = selectedUser.Split(',');
                    int i = 0;
                    foreach (string s in selected_users)
                    {
                        // The numbering follows the same split as ConcatQuery, so @SelectedUser0
                        // through @SelectedUserN match the names in the IN list.
                        se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser" + i, s));
                        i++;
                    }
                    // The plain @SelectedUser is also bound, to the first user, for any remaining
                    // single-name reference.
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser", selected_users[0]));
                }

                // The prefix fills the "{0}" marker in the template. When se.DifferentSQLServer is
                // set, names get four parts. For example server S2 and catalog Rpt give
                // "[S2].[Rpt].[dbo].".
                if (se.DifferentSQLServer)
                {
                    serverString = string.Format("[{0}].[{1}].[{2}].",
                        se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    // Only format items 1 and 2 are used, so the server name is ignored here and
                    // catalog Rpt gives "[Rpt].[dbo].".
                    serverString = string.Format("[{1}].[{2}].",
                        se.ServerName, se.InitialCatalog, "dbo");
                }

                // string.Format fills every "{0}" with the prefix. Any other unescaped brace in
                // the query would make Format throw a FormatException.
                query = string.Format(query, serverString);
                // Filter-derived parameters are appended after the fixed ones, on the same se,
                // with the same xdoc and filter used to build the text.
                HelperFunctions.AddSqlQueryParameters(ref se, xdoc, filter);

                // Clears the loaded template's nodes once the query text and parameters no longer
                // need it.
                xdoc.RemoveAll();
                xdoc = null;

                return query;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Same steps and parameters as GetProcessActivityInstancesSQL, but built from the
        /// activity-level template. The returned text therefore lists activity instances rather
        /// than process activity rows.
        /// </summary>
        public string GetActivityInstancesSQL(string user, Dictionary<string, string> filter, int procs, string fullName, DateTime fromDate, DateTime toDate, int status, Boolean startedOnly, string filterString, SqlExecute se, string containers, string selectedUser)
        {
            ProcessInformationList procInfoList = new ProcessInformationList(string.Empty, string.Empty);
            try
            {
                XmlDocument xdoc;
                // Uses the ActivityInstancesAll template, and the resource name must match the
                // embedded name exactly.
                xdoc = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityInstancesAll.xml"), false);

                string[,] replacements = new string[5, 2];
                replacements[0, 0] = "[Procs]";
                replacements[0, 1] = "@InputProcs";
                DataTable procNameList = new DataTable("ProcNameList");
                procNameList.Columns.Add("FullName", typeof(string));
                string query, serverString;

                if (!string.IsNullOrEmpty(fullName))
                {
                    foreach (string proc in fullName.Split(','))
                    {
                        DataRow nRow = procNameList.NewRow();
                        nRow["FullName"] = proc;
                        procNameList.Rows.Add(nRow);
                    }

                }
                else
                {
                    fullName = string.Empty;
                }

                replacements[1, 0] = "[FullName]";
                replacements[1, 1] = "SELECT FullName FROM @InputFullNameTable";
                replacements[2, 0] = "[Status]";
                replacements[2, 1] = "@InputStatus";
                replacements[3, 0] = "[StartedOnly]";
                replacements[3, 1] = "@InputStartedOnly";
                replacements[4, 0] = "[NOT EQUAL]";
                replacements[4, 1] = "<>";

                query = string.Empty;
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = ConcatQuery(HelperFunctions.GetReportQuery(xdoc, replacements, filter, filterString), selectedUser);
                }
                else
                {
                    query = ConcatQuery(HelperFunctions.GetReportQuery(xdoc, replacements, filter), selectedUser);
                }

                serverString = string.Empty;

                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FromDate", fromDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ToDate", toDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FullName", fullName));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputProcs", procs.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStatus", status.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStartedOnly", startedOnly));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputFullNameTable", procNameList) { SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[ProcSetType]" });
                if (string.IsNullOrEmpty(selectedUser))
                {
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser", DBNull.Value));
                }
                else
                {
                    string[] selected_users = selectedUser.Split(';');
                    if (selected_users.Length < 2)
                        selected_users = selectedUser.Split(',');
                    int i = 0;
                    foreach (string s in selected_users)
                    {
                        se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser" + i, s));
                        i++;
                    }
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser", selected_users[0]));
                }


                if (se.DifferentSQLServer)
                {
                    serverString = string.Format("[{0}].[{1}].[{2}].",
                        se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    serverString = string.Format("[{1}].[{2}].",
                        se.ServerName, se.InitialCatalog, "dbo");
                }

                // Fills the server or catalog prefix exactly as the process version does, so both
                // queries run through se resolve objects in the same place.
                query = string.Format(query, serverString);
                HelperFunctions.AddSqlQueryParameters(ref se, xdoc, filter);

                xdoc.RemoveAll();
                xdoc = null;

                return query;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Builds the duration-over-time graph SQL. FormatQueryGraphDuration wraps the template in
        /// the aggregate and inserts the grouping, and this method binds the user and status
        /// parameters that wrapper refers to.
        /// </summary>
        public String GetProcessActivityInstancesGraphDurationSQL(string user, Dictionary<string, string> filter, int procs, string fullName, DateTime fromDate, DateTime toDate, int status, Boolean startedOnly, string filterString, SqlExecute se, string containers, string selectedUser, string statuses, string groupby)
        {
            ProcessInformationList procInfoList = new ProcessInformationList(string.Empty, string.Empty);
            try
            {
                XmlDocument xdoc;
                xdoc = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessActivityInstancesAllGraphDuration.xml"), false);

                string[,] replacements = new string[5, 2];
                replacements[0, 0] = "[Procs]";
                replacements[0, 1] = "@InputProcs";
                DataTable procNameList = new DataTable("ProcNameList");
                procNameList.Columns.Add("FullName", typeof(string));
                string query, serverString;

                if (!string.IsNullOrEmpty(fullName))
                {
                    foreach (string proc in fullName.Split(','))
                    {
                        DataRow nRow = procNameList.NewRow();
                        nRow["FullName"] = proc;
                        procNameList.Rows.Add(nRow);
                    }

                }
                else
                {
                    fullName = string.Empty;
                }

                replacements[1, 0] = "[FullName]";
                replacements[1, 1] = "SELECT FullName FROM @InputFullNameTable";
                replacements[2, 0] = "[Status]";
                replacements[2, 1] = "@InputStatus";
                replacements[3, 0] = "[StartedOnly]";
                replacements[3, 1] = "@InputStartedOnly";
                replacements[4, 0] = "[NOT EQUAL]";
                replacements[4, 1] = "<>";

                query = null;
                if (!string.IsNullOrEmpty(filterString))
                {
                    // statuses and groupby go only to FormatQueryGraphDuration. The status names
                    // it writes are bound below.
                    query = FormatQueryGraphDuration(HelperFunctions.GetReportQuery(xdoc, replacements, filter, filterString),selectedUser,statuses,groupby);
                }
                else
                {
                    query = FormatQueryGraphDuration(HelperFunctions.GetReportQuery(xdoc, replacements, filter),selectedUser,statuses,groupby);
                }

                serverString = string.Empty;

                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FromDate", fromDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ToDate", toDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FullName", fullName));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputProcs", procs.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStatus", status.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStartedOnly", startedOnly));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputFullNameTable", procNameList) { SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[ProcSetType]" });
                if (string.IsNullOrEmpty(selectedUser))
                {
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser", DBNull.Value));
                }
                else
                {
                    string[] selected_users = selectedUser.Split(';');
                    if (selected_users.Length < 2)
                        selected_users = selectedUser.Split(',');
                    int i = 0;
                    foreach (string s in selected_users)
                    {
                        se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser" + i, s));
                        i++;
                    }
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser", selected_users[0]));
                }
                // An empty status list binds only @Statuses, to NULL, matching the " = @Statuses"
                // form the formatter wrote.
                if (string.IsNullOrEmpty(statuses))
                {
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Statuses", DBNull.Value));
                }
                else
                {
                    string[] strStatuses = statuses.Split(';');
                    if (strStatuses.Length < 1)
                        strStatuses = statuses.Split(',');
                    int i = 0;
                    foreach (string s in strStatuses)
                    {
                        // Binds @Statuses0, @Statuses1 and so on in the same order the formatter
                        // listed them. For example "A;B" binds @Statuses0 = A and @Statuses1 = B.
                        se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Statuses" + i, s));
                        i++;
                    }
                    // The plain @Statuses also gets the first status, so a single-name reference
                    // in the template still has a value.
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Statuses", strStatuses[0]));
                }

                if (se.DifferentSQLServer)
                {
                    serverString = string.Format("[{0}].[{1}].[{2}].",
                        se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    serverString = string.Format("[{1}].[{2}].",
                        se.ServerName, se.InitialCatalog, "dbo");
                }

                // The aggregate prefix written by the formatter contains no braces, so the only
                // "{0}" items filled here come from the template.
                query = string.Format(query, serverString);
                HelperFunctions.AddSqlQueryParameters(ref se, xdoc, filter);

                xdoc.RemoveAll();
                xdoc = null;

                return query;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Builds the per-process count and average-duration graph SQL through FormatQueryGraph.
        /// Statuses are written into the text as literals, and numbered status parameters are still
        /// appended to se.
        /// </summary>
        public String GetProcessActivityInstancesGraphSQL(string user, Dictionary<string, string> filter, int procs, string fullName, DateTime fromDate, DateTime toDate, int status, Boolean startedOnly, string filterString, SqlExecute se, string containers, string selectedUser, string statuses, bool participateAll)
        {
            ProcessInformationList procInfoList = new ProcessInformationList(string.Empty, string.Empty);
            try
            {
                XmlDocument xdoc;
                xdoc = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessActivityInstancesAllGraph.xml"), false);

                string[,] replacements = new string[5, 2];
                replacements[0, 0] = "[Procs]";
                replacements[0, 1] = "@InputProcs";
                DataTable procNameList = new DataTable("ProcNameList");
                procNameList.Columns.Add("FullName", typeof(string));
                string query, serverString;

                if (!string.IsNullOrEmpty(fullName))
                {
                    foreach (string proc in fullName.Split(','))
                    {
                        DataRow nRow = procNameList.NewRow();
                        nRow["FullName"] = proc;
                        procNameList.Rows.Add(nRow);
                    }

                }
                else
                {
                    fullName = string.Empty;
                }

                replacements[1, 0] = "[FullName]";
                replacements[1, 1] = "SELECT FullName FROM @InputFullNameTable";
                replacements[2, 0] = "[Status]";
                replacements[2, 1] = "@InputStatus";
                replacements[3, 0] = "[StartedOnly]";
                replacements[3, 1] = "@InputStartedOnly";
                replacements[4, 0] = "[NOT EQUAL]";
                replacements[4, 1] = "<>";

                query = string.Empty;
                if (!string.IsNullOrEmpty(filterString))
                {
                    // participateAll decides whether the "[participateAll]" line of the template
                    // is commented out.
                    query = FormatQueryGraph(HelperFunctions.GetReportQuery(xdoc, replacements, filter, filterString), selectedUser, statuses, participateAll);
                }
                else
                {
                    query = FormatQueryGraph(HelperFunctions.GetReportQuery(xdoc, replacements, filter), selectedUser, statuses, participateAll);
                }

                serverString = string.Empty;

                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FromDate", fromDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ToDate", toDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FullName", fullName));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputProcs", procs.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStatus", status.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStartedOnly", startedOnly));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputFullNameTable", procNameList) { SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[ProcSetType]" });

                if (string.IsNullOrEmpty(selectedUser))
                {
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser", DBNull.Value));
                }
                else
                {
                    string[] selected_users = selectedUser.Split(';');
                    if (selected_users.Length < 2)
                        selected_users = selectedUser.Split(',');
                    int i = 0;
                    foreach (string s in selected_users)
                    {
                        se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser" + i, s));
                        i++;
                    }
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser", selected_users[0]));
                }

                // The same status split is used as in the duration graph. Each item becomes
                // @StatusesN, and the plain @Statuses gets the first item or NULL when the list is
                // empty.
                if (string.IsNullOrEmpty(statuses))
                {
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Statuses", DBNull.Value));
                }
                else
                {
                    string[] strStatuses = statuses.Split(';');
                    if (strStatuses.Length < 1)
                        strStatuses = statuses.Split(',');
                    int i = 0;
                    foreach (string s in strStatuses)
                    {
                        se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Statuses" + i, s));
                        i++;
                    }
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Statuses", strStatuses[0]));
                }

                if (se.DifferentSQLServer)
                {
                    serverString = string.Format("[{0}].[{1}].[{2}].",
                        se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    serverString = string.Format("[{1}].[{2}].",
                        se.ServerName, se.InitialCatalog, "dbo");
                }

                query = string.Format(query, serverString);
                HelperFunctions.AddSqlQueryParameters(ref se, xdoc, filter);

                xdoc.RemoveAll();
                xdoc = null;

                return query;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Builds the per-activity graph SQL, optionally narrowed to one process instance and
        /// filtered by event type. It uses a six-row replacement table and
        /// FormatQueryActivityGraph.
        /// </summary>
        public String GetActivityInstancesGraphSQL(string user, Dictionary<string, string> filter, int procs, string fullName, DateTime fromDate, DateTime toDate, int status, Boolean startedOnly, string filterString, SqlExecute se, string containers, string selectedUser, string statuses, bool participateAll, string eventType, int processInstanceID)
        {
            ProcessInformationList procInfoList = new ProcessInformationList(string.Empty, string.Empty);
            try
            {
                XmlDocument xdoc;
                xdoc = XmlExtensions.CreateXmlDocument(this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ActivityInstancesAllGraph.xml"), false);

                // Six rows are needed here because the [EventType] token is added. Every row is
                // filled before the array is used.
                string[,] replacements = new string[6, 2];
                replacements[0, 0] = "[Procs]";
                replacements[0, 1] = "@InputProcs";
                DataTable procNameList = new DataTable("ProcNameList");
                procNameList.Columns.Add("FullName", typeof(string));
                string query, serverString;

                if (!string.IsNullOrEmpty(fullName))
                {
                    foreach (string proc in fullName.Split(','))
                    {
                        DataRow nRow = procNameList.NewRow();
                        nRow["FullName"] = proc;
                        procNameList.Rows.Add(nRow);
                    }

                }
                else
                {
                    fullName = string.Empty;
                }

                replacements[1, 0] = "[FullName]";
                replacements[1, 1] = "SELECT FullName FROM @InputFullNameTable";
                replacements[2, 0] = "[Status]";
                replacements[2, 1] = "@InputStatus";
                replacements[3, 0] = "[StartedOnly]";
                replacements[3, 1] = "@InputStartedOnly";
                replacements[4, 0] = "[NOT EQUAL]";
                replacements[4, 1] = "<>";
                replacements[5, 0] = "[EventType]";
                // The [EventType] token becomes the @InputEventType parameter, which is bound to
                // the eventType argument below.
                replacements[5, 1] = "@InputEventType";

                query = string.Empty;
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = FormatQueryActivityGraph(HelperFunctions.GetReportQuery(xdoc, replacements, filter, filterString), selectedUser, statuses, participateAll);
                }
                else
                {
                    query = FormatQueryActivityGraph(HelperFunctions.GetReportQuery(xdoc, replacements, filter), selectedUser, statuses, participateAll);
                }

                serverString = string.Empty;

                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FromDate", fromDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ToDate", toDate));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FullName", fullName));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputProcs", procs.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStatus", status.ToString()));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputStartedOnly", startedOnly));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputEventType", eventType));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@InputFullNameTable", procNameList) { SqlDbType = System.Data.SqlDbType.Structured, TypeName = "[SmartBroker].[ProcSetType]" });
                // -1 means no particular process instance and binds @ProcInst to NULL. Any other
                // value, including 0, is bound as given.
                if (processInstanceID == -1)
                {
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProcInst", DBNull.Value));
                }
                else
                {
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProcInst", processInstanceID));
                }
                if (string.IsNullOrEmpty(selectedUser))
                {
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser", DBNull.Value));
                }
                else
                {
                    string[] selected_users = selectedUser.Split(';');
                    if (selected_users.Length < 2)
                        selected_users = selectedUser.Split(',');
                    int i = 0;
                    foreach (string s in selected_users)
                    {
                        se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser" + i, s));
                        i++;
                    }
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SelectedUser", selected_users[0]));
                }

                if (string.IsNullOrEmpty(statuses))
                {
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Statuses", DBNull.Value));
                }
                else if (statuses == "(All)")
                {
                    // "(All)" is bound as NULL, like an empty list. This matches the " =
                    // @Statuses" form that FormatQueryActivityGraph writes for that value.
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Statuses", DBNull.Value));
                }
                else
                {
                    // Only the first semicolon-separated status is bound as @Statuses. A list such
                    // as "A;B" binds A, while the formatter has already inlined both as literals.
                    string[] strStatuses = statuses.Split(';');
                    se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Statuses", strStatuses[0]));
                }

                if (se.DifferentSQLServer)
                {
                    serverString = string.Format("[{0}].[{1}].[{2}].",
                        se.ServerName, se.InitialCatalog, "dbo");
                }
                else
                {
                    serverString = string.Format("[{1}].[{2}].",
                        se.ServerName, se.InitialCatalog, "dbo");
                }

                // Fills the "{0}" prefix the same way as the other SQL methods, so every "{0}" in
                // the activity graph template receives the catalog or server prefix.
                query = string.Format(query, serverString);
                HelperFunctions.AddSqlQueryParameters(ref se, xdoc, filter);

                xdoc.RemoveAll();
                xdoc = null;

                return query;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        // Implement this method because a class implementing IEnumerable must implement this method.
        public IEnumerator GetEnumerator()
        {
            // Enumerates the stored items in insertion order. Changing the list through Add or
            // Remove during enumeration makes the List enumerator throw on its next step.
            return _list.GetEnumerator();
        }

    }
}
