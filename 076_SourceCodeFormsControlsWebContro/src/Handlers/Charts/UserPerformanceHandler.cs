/*
 * Answers a chart request for per-user performance on a single activity with a JSON array.
 * ProcessRequest reads the filters from the posted form and splits the process string into two
 * parts. It builds a query against the user performance summary, adding a clause only for each
 * filter that is set, and writes one JSON object per row. The maxima and no-records flag go in as
 * placeholder tokens that are replaced after the loop. Any failure inside the query-and-read block
 * produces "[]". The connection is then closed and disposed.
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
    [ClientAjaxHandler("UserPerformanceHandler.sdk")]
    class UserPerformanceHandler : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        /// <summary>
        /// "Open;Closed" becomes "'Open','Closed'"; an empty input becomes "''".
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

        private string buildStringUsers(String users, bool allUsers)
        {
            // "(All)" and null both mean no user filter and yield an empty clause.
            if (users == "(All)" || users == null)
            {
                return string.Empty;
            }
            var strUsers = users.Split(';');
            var Sb = new StringBuilder();
            foreach (var user in strUsers)
            {
                if (user != string.Empty)
                {

                    if (user.Contains("[Group]"))
                    {
                        string group = user.Replace("[Group]", string.Empty);
                        Sb.Append(GetGroupUsers(@group));
                    }
                    else
                    {
                        Sb.Append("aid.Destination = '" + user + "' OR ");
                    }

                }
            }
            // Drops the trailing " OR ". An input whose entries are all empty, such as ";", leaves
            // nothing to remove, and Remove throws.
            Sb.Remove(Sb.Length - 4, 4);

            return Sb.ToString();
        }

        private string GetGroupUsers(string group)
        {
            SmartObjectClientServer resport = new SmartObjectClientServer();
            resport = ConnectionClass.GetSmartObjectClient();
            string[] groupsplit = group.Split(':');
            // For "Sales:Team:East", the label is "Sales" and the group name is "Team:East". With
            // no ':', the whole entry is used for both.
            var SQLGroupQuery = string.Format("SELECT * FROM UMUser.Get_Group_Users Having Label_Name = '{0}' AND Group_name = '{1}'", EscapeSql(groupsplit[0]), EscapeSql(groupsplit.Length > 1 ? group.Substring(groupsplit[0].Length + 1) : group));
            DataTable GroupUsers = resport.ExecuteSQLQueryDataTable(SQLGroupQuery);
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in GroupUsers.Rows)
            {
                // The fifth column of each member row supplies the destination value.
                sb.Append("aid.Destination = '" + dr[4] + "' OR ");
            }
            resport.Connection.Close();
            return sb.ToString();
        }

        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// "jOHN" becomes "John". A name of one character or an empty name returns "", and a null
        /// name throws.
        /// </summary>
        public string FormatName(string name)
        {
            string formatedName = "";
            if (name.Length > 1)
            {
                formatedName += name.Substring(0, 1).ToUpper();
                formatedName += name.Substring(1, name.Length - 1).ToLower();
            }
            return formatedName;
        }

        public void ProcessRequest(HttpContext context)
        {
            string processName = string.Empty;
            string actName = string.Empty;
            #region Request Variables
            NameValueCollection formvariables = context.Request.Form;
            var processstring = formvariables["Process"];
            var shortActName = formvariables["ActNameShort"];
            var SysActName = formvariables["ActivitySystemName"];
            var rangeToken = formvariables["RangeToken"];
            var currentSelection = formvariables["CurrentSelection"];

            #endregion

            var dateRange = new DateRange(rangeToken);

            var effect = formvariables["SelectEffect"];
            var users = formvariables["Users"];
            var status = formvariables["Status"];
            var version = formvariables["versionnumber"];
            var workflowinstanceid = formvariables["workflowinstanceid"];
            // A non-empty system activity name takes precedence over the short display name for
            // the ActivityName filter.
            if (!string.IsNullOrEmpty(SysActName))
                shortActName = SysActName;
            if (processstring != "(All)")
            {
                // This runs before the try block, so a missing Process field (null) throws here
                // and fails the request. ';' is removed, then the string is split at the first
                // backslash, e.g. "Folder\Proc" gives actName "Folder" and processName "Proc".
                processstring = processstring.Replace(";", string.Empty);
                int slash = processstring.IndexOf('\\');
                if (slash >= 0)
                {
                    processName = processstring.Substring(slash + 1);
                    actName = processstring.Substring(0, slash);
                }
            }
                SmartObjectClientServer reportingServer = ConnectionClass.GetSmartObjectClient();
                SmartObjectReader row = null;
            var options = new ExecuteSQLQueryReaderOptions
            {
                OmitRecordsAffected = true,
            };
            try
            {
                reportingServer = ConnectionClass.GetSmartObjectClient();
                var goodQuery = new StringBuilder();
                goodQuery.Append("SELECT * FROM WorkflowReportingService_UserPerformanceReport.UserPerformanceSummaryByActivity HAVING ");
                goodQuery.AppendFormat(" RangeStartDate = '{0}'", dateRange.StartDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                // The "all" range token leaves out the end-date condition entirely.
                if (dateRange.DateRangeToken != "all")
                {
                    goodQuery.AppendFormat(" AND RangeEndDate = '{0}'", dateRange.EndDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                }

                if (processstring != "(All)")
                {
                    // The two parts are joined back in their original order, e.g. "Folder\Proc".
                    // Without a backslash, both parts are empty and the filter becomes a lone "\".
                    goodQuery.AppendFormat(" AND ProcessSetFullName = '{0}'", EscapeSql(actName + "\\" + processName));
                }
                if (users != "(All)")
                {
                    goodQuery.AppendFormat(" AND UserCsv = '{0}'", EscapeSql(users));
                }
                // A missing instance id is null, which is not "-1", so int.Parse throws and the
                // catch writes "[]".
                if (workflowinstanceid != "-1")
                {
                    goodQuery.AppendFormat(" AND ProcessInstanceID = {0}", int.Parse(workflowinstanceid));
                }
                if (version != "-1")
                {
                    goodQuery.AppendFormat(" AND ProcessVersion = '{0}'", EscapeSql(version));
                }
                // The activity filter is always added; a null name formats as an empty literal.
                goodQuery.AppendFormat(" AND ActivityName = '{0}'", EscapeSql(shortActName));
                row = reportingServer.ExecuteSQLQueryReader(goodQuery.ToString(), options);

                var sb = new StringBuilder();
                sb.Append("[");
                var max_val = double.Epsilon;
                var maxInstanceCount = double.Epsilon;
                var noRecords = false;
                var rowCount = 0;
                while (row.Read())
                {
                    if (double.Parse(row["InstanceCount"].ToString()) > maxInstanceCount)
                        maxInstanceCount = double.Parse(row["InstanceCount"].ToString());

                    if (double.Parse(row["Duration"].ToString()) > max_val)
                        max_val = double.Parse(row["Duration"].ToString());

                    // Duration is parsed as int here, so text with a fraction or beyond int range
                    // throws and the whole response becomes "[]".
                    TimeSpan totaldays = TimeSpan.FromSeconds(int.Parse(row["Duration"].ToString()));
                    var stringDays = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}"
                                  , totaldays.Days
                                  , totaldays.Hours
                                  , totaldays.Minutes
                                  , totaldays.Seconds);

                    var InstanceCount = row["InstanceCount"].ToString();

                    sb.Append("{");
                    // Display names are written without JSON encoding. Backslashes in them are
                    // doubled by the global replace after the loop, e.g. DOMAIN\bob becomes
                    // DOMAIN\\bob in the JSON text.
                    sb.AppendFormat("\"Destination_User\":\"{0}\",", row["DestinationUserDisplay"]);
                    // Milliseconds, or 1000 when the duration is zero or less, e.g. 90 seconds
                    // gives 90000.
                    sb.AppendFormat("\"Duration\":{0},", totaldays.TotalDays <= 0 ? 1000 : double.Parse(row["Duration"].ToString()) * 1000);
                    sb.AppendFormat("\"InstanceCount\":{0},", double.Parse(row["InstanceCount"].ToString()));
                    // Max_Value holds the running maximum up to this row, formatted in the current
                    // culture, unlike the final MaxDuration placeholder.
                    sb.AppendFormat("\"Max_Value\":\"{0}\",", max_val);
                    sb.AppendFormat("\"ProcessVersion\":\"{0}\",", row["ProcessVersion"]);
                    sb.AppendFormat("\"FormattedDuration\":\"{0}\",", stringDays);
                    sb.AppendFormat("\"ShortDestination_User\":\"{0}\",", row["DestinationUserDisplay"]);
                    sb.AppendFormat("\"FormattedInstances\":{0},", InstanceCount);
                    sb.Append("\"MaxInstanceCount\":" + "[MAXINSTANCECOUNT],");
                    sb.Append("\"MaxDuration\":" + "[MAXDURATION],");
                    sb.AppendFormat("\"Full_User\":\"{0}\",", row["DestinationUser"]);
                    sb.Append("\"NoRecords\":" + "\"" + "[NORECORDS]" + "\"");
                    sb.Append("},");
                    rowCount++;
                }
                // With no rows the array is just "[]", so the placeholders, and this flag, never
                // reach the output.
                if (rowCount == 0) noRecords = true;
                if (sb.Length > 2)
                    sb.Remove(sb.Length - 1, 1);
                sb.Append("]");
                // Every backslash in the whole text is doubled before the placeholders are filled;
                // the numbers and True/False that replace them contain none.
                sb.Replace(@"\", @"\\");
                sb.Replace("[MAXINSTANCECOUNT]", maxInstanceCount.ToString(CultureInfo.InvariantCulture));
                sb.Replace("[MAXDURATION]", max_val.ToString(CultureInfo.InvariantCulture));
                sb.Replace("[NORECORDS]", noRecords.ToString());
                // An empty process string sends "[]" even though the query ran.
                context.Response.Write((processstring == String.Empty ? "[]" : sb.ToString()));
            }
            catch
            {
                context.Response.Write("[]");
            }
            // Runs after both success and the catch. If GetSmartObjectClient throws before the try
            // block, the method exits before reaching this.
            if (reportingServer.Connection != null)
            {
                reportingServer.Connection.Close();
                {
                    reportingServer.Connection.Dispose();
                }
            }
        }
    }
}
