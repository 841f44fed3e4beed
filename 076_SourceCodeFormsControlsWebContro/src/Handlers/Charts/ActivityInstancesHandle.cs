/*
 * Answers a chart request with a JSON array of activity-instance summary rows. ProcessRequest
 * reads the filters from the posted form and turns the range token into dates through DateRange.
 * ProcessData builds one SQL query against the activity instance report and returns an open
 * reader, or null if anything in it throws. ProcessRequest then writes one JSON object per row,
 * with placeholder tokens for the maxima. Once every row has been read, it replaces those tokens
 * with the final maxima. A null reader or zero rows both produce "[]".
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Text;
using System.Web;

using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Charts
{
    [ClientAjaxHandler("ActivityInstancesHandle.sdk")]
    class ActivityInstancesHandle : IHttpHandler
    {
        /// <summary>
        /// Returning true lets ASP.NET reuse one instance across requests; the class has no fields,
        /// so each request's state lives only in locals.
        /// </summary>
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
          

            #region Request Variables
            NameValueCollection formvariables = context.Request.Form;
            var FullProcName = formvariables["Process"];
            var rangeToken = formvariables["RangeToken"];
            bool ShowComplete, ShowServerEvents;
            // TryParse leaves the flag false when the field is missing or not "true"/"false".
            bool.TryParse(formvariables["ShowComplete"], out ShowComplete);
            // The ShowSystemValues field lands in ShowServerEvents, which ProcessData receives as
            // dontshowSystemValues, so true here sends IncludeServerEvents = 'false'.
            bool.TryParse(formvariables["ShowSystemValues"], out ShowServerEvents);
            var currentSelection = formvariables["CurrentSelection"];
            var effect = formvariables["SelectEffect"];
            var user = formvariables["Users"];
            var status = formvariables["Status"];
            var mode = formvariables["Mode"];
            var parameter = formvariables["Params"];
            var controlid = formvariables["ControlID"];
            var version = formvariables["versionnumber"];
            // This parse is outside any try block, so a missing or non-numeric field fails the
            // request before a query runs; -1 means no instance filter.
            int workflowinstanceid = int.Parse(formvariables["workflowinstanceid"]);

            #endregion

            var dateRange = new DateRange(rangeToken);

            SmartObjectReader reader = null;

            // ProcessData formats its query from dateRange's own dates, so the separate start and
            // end arguments give the same values.
            reader = ProcessData(FullProcName, dateRange.StartDate, dateRange.EndDate, ShowComplete, ShowServerEvents, user, status, dateRange, workflowinstanceid, version);
            
            var sb = new StringBuilder();
            var rowCount = 0;
            sb.Append("[");
            // Starting at Epsilon means any positive value replaces it; if every row has zero
            // duration, Epsilon itself is written as the maximum.
            var max_val = double.Epsilon;
            var maxInstanceCount = double.Epsilon;
            // The flag is never changed here, so every row gets NoRecords "False" from
            // bool.ToString.
            var noRecords = false;
            if ((reader != null))
            {
                    while (reader.Read())
                    {

                        // Both maxima are running values and are only final after the loop, which
                        // is why the JSON uses placeholders instead of writing them inline.
                        if (double.Parse(reader["InstanceCount"].ToString()) > maxInstanceCount)
                            maxInstanceCount = double.Parse(reader["InstanceCount"].ToString());

                        if (double.Parse(reader["Duration"].ToString()) > max_val)
                            max_val = double.Parse(reader["Duration"].ToString());

                        // Duration is in seconds; for example 93784 seconds is 1 day 2 h 3 m 4 s
                        // and formats as "01:02:03:04".
                        TimeSpan totaldays = TimeSpan.FromSeconds(double.Parse(reader["Duration"].ToString()));
                        var stringDays = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}"
                                      , totaldays.Days
                                      , totaldays.Hours
                                      , totaldays.Minutes
                                      , totaldays.Seconds);

                        var InstanceCount = reader["InstanceCount"].ToString();
                        string versionString = string.Empty;
                        var versionPass = "-1";
                        // Version "-1" means all versions; otherwise names get a version suffix,
                        // e.g. "Approve" becomes "Approve(3)", and the row's version number is
                        // sent instead of -1.
                        if (version != "-1")
                        {
                            versionString = "(" + reader["ProcessVersion"].ToString() + ")";
                            versionPass = reader["ProcessVersion"].ToString();
                        }
                        sb.Append("{");
                        // JavaScriptStringEncode escapes quotes and backslashes so the value can
                        // sit inside a JSON string literal.
                        sb.AppendFormat("\"ActName\":\"{0}\",", HttpUtility.JavaScriptStringEncode((reader["ActivityName"]) + versionString));
                        sb.AppendFormat("\"ActDisplayName\":\"{0}\",", HttpUtility.JavaScriptStringEncode((reader["ActivityDisplayName"]) + versionString));
                        sb.AppendFormat("\"FullProcName\":\"{0}\",", HttpUtility.JavaScriptStringEncode((reader["ProcessSetFullName"]) + versionString));
                        // GetDays turns the duration into milliseconds, or 1000 when it is zero or
                        // less.
                        sb.AppendFormat("\"Duration\":{0},", GetDays(totaldays, ref reader));
                        // InstanceCount is written unquoted, so its text must already be a valid
                        // JSON number.
                        sb.AppendFormat("\"InstanceCount\":{0},", reader["InstanceCount"]);
                        sb.AppendFormat("\"ProcessVersion\":{0},", versionPass);
                        sb.AppendFormat("\"FormattedDuration\":\"{0}\",", stringDays);
                        // The backslash joining set name and activity becomes "\\" after encoding,
                        // so the client sees a single backslash.
                        sb.AppendFormat("\"FullName\":\"{0}\",", HttpUtility.JavaScriptStringEncode(reader["ProcessSetFullName"] + "\\" + reader["ActivityName"]));
                        sb.AppendFormat("\"FullProcActName\":\"{0}\",", HttpUtility.JavaScriptStringEncode(reader["ProcessSetFullName"] + "\\" + reader["ActivityName"]));
                        sb.AppendFormat("\"FormattedInstances\":{0},", InstanceCount.ToString(CultureInfo.InvariantCulture));
                        sb.Append("\"MaxInstanceCount\":" + "[MAXINSTANCECOUNT],");
                        sb.Append("\"MaxDuration\":" + "[MAXDURATION],");
                        sb.Append("\"NoRecords\":" + "\"" + "[NORECORDS]" + "\"");

                        // Every object ends with a comma; the one after the last object is trimmed
                        // once the loop ends.
                        sb.Append("},");
                        rowCount = rowCount + 1;
                    }

            }
            // The builder holds just "[" when no row was added, so only a length above 2 has a
            // trailing comma to remove.
            if (sb.Length > 2)
                sb.Remove(sb.Length - 1, 1);
            sb.Append("]");
            // Invariant culture keeps '.' as the decimal separator, whatever the server's culture
            // is.
            sb.Replace("[MAXINSTANCECOUNT]", maxInstanceCount.ToString(CultureInfo.InvariantCulture));
            sb.Replace("[MAXDURATION]", max_val.ToString(CultureInfo.InvariantCulture));
            sb.Replace("[NORECORDS]", noRecords.ToString());
            // Both a null reader and a reader with zero rows produce "[]", so the client never
            // receives the placeholder text.
            if ((reader != null))
            {
                if (rowCount == 0)
                {
                    context.Response.Write("[]");
                }
                else
                    context.Response.Write(sb.ToString());
            }
            else
                context.Response.Write("[]");
        }

        /// <summary>
        /// A duration of zero or less seconds gives 1000; otherwise, for example, 90 seconds gives
        /// 90000. The cast unboxes the raw column value, so it works only when the reader holds
        /// Duration as a long.
        /// </summary>
        private double GetDays(TimeSpan totaldays, ref SmartObjectReader row)
        {
            if (totaldays.TotalDays <= 0)
                return 1000;
            return (long) row["Duration"]*1000;
        }

        /// <summary>
        /// Turns "alice;bob" into "aid.Destination = 'alice' OR aid.Destination = 'bob'". Empty
        /// entries are skipped, and entries marked "[Group]" expand into one clause per member.
        /// </summary>
        private string buildStringUsers(String users, bool allUsers)
        {
        string [] strUsers = users.Split(';');
        StringBuilder Sb = new StringBuilder();
        foreach (var user in strUsers)
        {
            if (user != string.Empty)
            {

                if (user.Contains("[Group]"))
                {
                    var group = user.Replace("[Group]", string.Empty);
                    Sb.Append(GetGroupUsers(group));
                }
                else
                {
                    Sb.Append("aid.Destination = '" + user + "' OR ");
                }

            }
        }
        // Drops the trailing " OR " (4 characters). If no clause was appended at all, for example
        // when the input is ";", the builder is shorter than 4 and Remove throws.
        Sb.Remove(Sb.Length - 4, 4);
        // The trailing " AND" lets a caller append a further condition after the user clauses.
        if (allUsers)
        {
            Sb.Append(" AND");
        }
        return Sb.ToString();
    }

    /// <summary>
    /// For "Sales:Team:East", the label is "Sales" and the group name is "Team:East". With no ':',
    /// the whole entry serves as both label and group name.
    /// </summary>
    private string GetGroupUsers(string group)
    {
        SmartObjectClientServer resport = new SmartObjectClientServer();
        resport = ConnectionClass.GetSmartObjectClient();
        string[] groupsplit = group.Split(':');
        // The label is the text before the first ':', and the rest of the entry is matched as
        // the group name.
        string SQLGroupQuery = string.Format("SELECT * FROM UMUser.Get_Group_Users Having Label_Name = '{0}' AND Group_name = '{1}'", EscapeSql(groupsplit[0]), EscapeSql(groupsplit.Length > 1 ? group.Substring(groupsplit[0].Length + 1) : group));
        DataTable GroupUsers = resport.ExecuteSQLQueryDataTable(SQLGroupQuery);
        StringBuilder sb = new StringBuilder();
        foreach (DataRow dr in GroupUsers.Rows)
        {
            // Column index 4, the fifth column, of each group-member row is the value matched
            // against aid.Destination.
            sb.Append("aid.Destination = '" + dr[4] + "' OR ");
        }
        resport.Connection.Close();
        return sb.ToString();
    }

        /// <summary>
        /// "Open;Closed" becomes "'Open','Closed'"; an empty input becomes "''" because Split still
        /// returns one empty entry.
        /// </summary>
        private string formatStatus(string status)
        {
            var splited = status.Split(';');
            string returnStatus = string.Empty;
            foreach (var Suser in splited)
            {
                returnStatus += "'" + Suser + "',";
            }
            returnStatus = returnStatus.Substring(0, returnStatus.Length - 1);
            return returnStatus;
        }

        /// <summary>
        /// Processes are separated by ',' here. "A\P1,A\P2" produces two equality clauses joined by
        /// OR, and the final two characters "OR" are cut off, leaving a trailing space.
        /// </summary>
        private string formatProcess(string processstring)
        {
            var splitprocesses = processstring.Split(',');
            var formatedprocesses = string.Empty;
            foreach (var process in splitprocesses)
            {
                formatedprocesses += " pi.folder+'\\'+pi.ProcessName = '" + process + "' OR";
            }
            formatedprocesses = formatedprocesses.Substring(0, formatedprocesses.Length - 2);
            return formatedprocesses;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private SmartObjectReader ProcessData(string FullProcName, DateTime StartDate, DateTime FinishDate, bool ShowComplete, bool dontshowSystemValues, string users, string Status, DateRange dateRange, int workflowinstanceid, string versionnumber)
        {
            var processname = string.Empty;
            if (!string.IsNullOrEmpty(FullProcName))
            {
                // Removes one trailing ';', e.g. "Folder\Proc;" becomes "Folder\Proc".
                // FullProcName is reassigned too, so the "(All)" check later sees the trimmed
                // text.
                if (FullProcName.LastIndexOf(';') == FullProcName.Length - 1)
                {
                    processname = FullProcName = FullProcName.Remove(FullProcName.Length - 1, 1);
                }
                else
                {
                    processname = FullProcName;
                }
            }
            // OmitRecordsAffected asks the client not to return a records-affected count with the
            // result.
            var options = new ExecuteSQLQueryReaderOptions
            {
                OmitRecordsAffected = true,
            };
            SmartObjectReader Dt = null;
            SmartObjectClientServer reportingServer = new SmartObjectClientServer();
            try
            {
                // The client from ConnectionClass replaces the one created just above, which is
                // only the initial value.
                reportingServer = ConnectionClass.GetSmartObjectClient();

                string sqlstring = string.Empty;
                // Placeholders {2}–{4} appear only when their filter is active; string.Format
                // ignores unused arguments. Users "(All)" becomes UserCsv = 'scnull', and commas
                // in users and status become ';'. A null or empty process name still adds
                // ProcessSetFullName = ''.
                sqlstring = string.Format("SELECT * FROM WorkflowReportingService_ActivityInstanceReport.ActivityInstanceSummaryByActivity HAVING RangeStartDate = '{0}' AND RangeEndDate = '{1}'" +
                                                                            ((users != "(All)") ? " AND UserCsv = '{2}'" : " AND UserCsv = 'scnull'") +
                                                                            ((Status != "(All)") ? " AND Status = '{3}'" : string.Empty) +
                                                                            ((FullProcName != "(All)") ? " AND ProcessSetFullName = '{4}'" : string.Empty) +
                                                                            ((workflowinstanceid != -1) ? " AND ProcessInstanceID = " + workflowinstanceid : string.Empty) +
                                                                            (((versionnumber != "-1") ? " AND ProcessVersion = '" + EscapeSql(versionnumber) + "'" : string.Empty) as string) +
                                                                            ((dontshowSystemValues) ? " AND IncludeServerEvents = 'false'" : " AND IncludeServerEvents = 'true'")


                                                                      , dateRange.StartDate.ToString("yyyy-MM-ddTHH:mm:ss")
                                                                        , dateRange.EndDate.ToString("yyyy-MM-ddTHH:mm:ss")
                                                                        , EscapeSql(users.Replace(',', ';'))
                                                                        , EscapeSql(Status.Replace(',', ';'))
                                                                        , EscapeSql(processname)
                                                                        );
                // The reader is returned open for the caller to read. Any exception, such as a
                // null users or Status value reaching Replace, leaves Dt null.
                Dt = reportingServer.ExecuteSQLQueryReader(sqlstring, options);
            }
            catch { }

            return Dt;
        }
    }
}
