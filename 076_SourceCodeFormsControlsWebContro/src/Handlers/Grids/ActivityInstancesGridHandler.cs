/*
 * Serves an AJAX request for one page of activity instances. It reads paging, sorting and filter
 * values from the posted form, has GetResults build and run a SmartObject SQL query, and turns the
 * reader's rows into a hand-built JSON array. Each row's duration becomes a DD:HH:MM:SS string,
 * and its start and computed finish times are converted from the workflow server's time zone to
 * UTC. Count, page-count and next-page values are written as placeholders in every row and filled
 * in after the loop, because whether another page exists is only known once the extra row has been
 * read. The client's connection is closed after the response is written, on both the success and
 * error paths. The other private helpers build quoted SQL fragments for users, groups, statuses,
 * processes, activity names and end dates, and all but getEndDate pass values through
 * EscapeSqlValue.
 */
using System;
using System.Data;
using System.Text;
using System.Globalization;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Threading;

using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Grids
{
    [ClientAjaxHandler("ActivityInstancesGridHandler.sdk")]
    internal class ActivityInstancesGridHandler : IHttpHandler
    {
        /// <summary>
        /// Returning true lets one instance serve many requests; the class has no instance fields,
        /// and all per-request values live in locals.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }
        public void ProcessRequest(HttpContext context)
        {
            var coll = context.Request.Form;

            // With the invariant culture, the int, double and DateTime parsing below uses fixed
            // separators, and so does the "MM/dd/yyyy" output; for example, the '/' in that format
            // stays '/' instead of becoming the thread culture's date separator.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            int pageCount = -1;
            int itemSize = -1;
            var showSystemValues = false;

            // These int.Parse calls run before the try block, so a missing or non-numeric field
            // throws out of ProcessRequest before any output is written.
            var workflowinstanceid = int.Parse(coll["workflowinstanceid"]);
            var processes = coll["fullprocname"];
            var proccount = int.Parse(coll["proccount"]);
            var status = coll["status"];
            var sortVar = coll["SortVar"];
            var rangeToken = coll["RangeToken"];
            // showSystemValues stays false when the field is absent or is not a boolean, and it
            // reaches GetResults as its dontshowSystemValues argument.
            bool.TryParse(coll["showSystemValues"], out showSystemValues);
            pageCount = int.Parse(coll["pageCount"]);
            itemSize = int.Parse(coll["itemSize"]);
            var curIndex = int.Parse(coll["curPageIndex"]);
            int.Parse(coll["newPageIndex"]);
            var pagesize = int.Parse(coll["pageSize"]);
            bool.Parse(coll["sortDefault"]);
            var sortDefault = true;
            var usePaging = bool.Parse(coll["usePaging"]);
            var groupValue = coll["groupValue"];
            var users = coll["Users"];
            var actname = coll["ActName"];
            var versionnumber = coll["versionnumber"];
            var dateRange = new DateRange(rangeToken);
            var client = ConnectionClass.GetSmartObjectClient();

            BaseAPI api = ConnectionClass.GetWorkflowManager(false);
            // Row start dates are treated as times in this server zone before they are converted
            // to UTC.
            TimeZoneInfo serverZoneInfo = api.Connection.ServerInfo.TimeZoneInfo;

            string processesstring = string.Empty;
            // A trailing ';' is stripped from both variables, e.g. "Folder\Proc;" becomes
            // "Folder\Proc"; a lone ";" becomes empty, which later forces a "[]" response.
            if (!string.IsNullOrEmpty(processes))
            {
                if (processes.LastIndexOf(';') == (processes.Length - 1))
                {
                    processesstring = processes = processes.Remove((processes.Length - 1), 1);
                }
                else
                {
                    processesstring = processes;
                }
            }
            var resultsTable = new DataTable();

            try
            {
                // With paging on, the reader returns up to pagesize + 1 rows starting at curIndex;
                // the extra row only signals that a further page exists.
                var results = GetResults(client, proccount, dateRange, status, sortDefault, groupValue, sortVar, processesstring, false, users, actname, curIndex, pagesize, usePaging, pagesize, pageCount, itemSize, workflowinstanceid, ref resultsTable, showSystemValues, versionnumber);
                bool hasNextPage = false;

                System.Text.StringBuilder objectStr = new System.Text.StringBuilder();
                objectStr.Append("[");
                int indx = 1;
                while (results.Read())
                {
                    if (usePaging)
                    {
                        // Example: with pagesize 10 and 11 rows returned, rows 1 to 10 are
                        // written, and the 11th sets hasNextPage and is left out.
                        if (indx > pagesize)
                        {
                            hasNextPage = true;
                            break;
                        }
                    }
                    // Duration is in seconds and is truncated to whole seconds for display. For
                    // example, 93784.7 becomes 1 day 2 h 3 min 4 s, written "01:02:03:04"; more
                    // than 99 days gives three day digits.
                    var duration = double.Parse(results["Duration"].ToString());
                    var calctime = TimeSpan.FromSeconds((int)duration);
                    var durationString = String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", calctime.Days, calctime.Hours, calctime.Minutes, calctime.Seconds);

                    var finishDateString = string.Empty;
                    var s = DateTime.Parse(results["StartDate"].ToString());
                    var s2 = DateTime.Parse(results["StartDate"].ToString());

                    // The server zone is looked up by its Id in this machine's time zone list; an
                    // unknown Id throws TimeZoneNotFoundException, which the catch below writes
                    // out as the response text.
                    var destZone2 = TimeZoneInfo.FindSystemTimeZoneById(serverZoneInfo.Id);
                    DateTime startConvert = TimeZoneInfo.ConvertTimeToUtc(s2, destZone2);

                    // The finish value is the start plus the full fractional duration, and it gets
                    // the same server-zone-to-UTC conversion as startConvert.
                    s = s.AddSeconds(duration);
                    s = TimeZoneInfo.ConvertTimeToUtc(s, destZone2);

                    try
                    {
                        finishDateString = s.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    catch
                    {
                        finishDateString = string.Empty;
                    }
                    // For any status containing "Active", the finish date is sent as an empty
                    // string.
                    if (results["Status"].ToString().Contains("Active"))
                    {
                        finishDateString = string.Empty;
                    }

                    objectStr.Append("{");
                    // Text columns go through JsonText; Duration and the two dates are built here
                    // from digits and separators only.
                    objectStr.AppendFormat("\"ActivityName\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(results["ActivityName"]));
                    objectStr.AppendFormat("\"ActivityDisplayName\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(results["ActivityDisplayName"]));
                    objectStr.AppendFormat("\"Duration\":\"{0}\",", durationString);
                    objectStr.AppendFormat("\"StartDate\":\"{0}\",", startConvert.ToString("MM/dd/yyyy HH:mm:ss"));
                    objectStr.AppendFormat("\"FinishDate\":\"{0}\",", finishDateString);
                    objectStr.AppendFormat("\"Priority\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(results["Priority"]));
                    objectStr.AppendFormat("\"Status\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(results["Status"]));
                    objectStr.AppendFormat("\"ActInstID\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(results["ActivityInstanceID"]));
                    objectStr.AppendFormat("\"ProcName\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(results["ProcessSetName"]));
                    objectStr.AppendFormat("\"Version\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(results["ProcessVersion"]));
                    // WorkflowName joins folder and set name with a backslash, e.g. "Folder" and
                    // "Proc" give "Folder\Proc" before JSON escaping.
                    objectStr.AppendFormat("\"WorkflowName\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(results["ProcessSetFolder"] + "\\" + results["ProcessSetName"]));
                    objectStr.Append(",\"count\":[ITEMCOUNT]");
                    objectStr.Append(",\"pagecount\":[PAGECOUNT]");
                    objectStr.Append(",\"hasNextPage\":[HASNEXTPAGE]");
                    objectStr.Append("},");
                    indx++;
                }
                // This drops the comma after the last object; with no rows the builder holds only
                // "[", nothing is removed, and the result is "[]".
                if (objectStr.Length > 2)
                {
                    objectStr.Remove(objectStr.Length - 1, 1);
                }
                objectStr.Append("]");

                // Count is reported as int.MaxValue and page count as int.MaxValue / pagesize,
                // e.g. 107374182 for a page size of 20; a page size of 0 throws
                // DivideByZeroException, which the catch below handles.
                objectStr.Replace("[ITEMCOUNT]", string.Concat("\"", int.MaxValue, "\""));
                objectStr.Replace("[PAGECOUNT]", string.Concat("\"", int.MaxValue / pagesize, "\""));
                objectStr.Replace("[HASNEXTPAGE]", "\"" + hasNextPage.ToString() + "\"");


                // Only an empty process value forces "[]"; a missing (null) one still writes the
                // built array.
                context.Response.Write(processes == string.Empty ? "[]" : objectStr.ToString());
            }
            catch (Exception ex)
            {
                // A failure is written as plain message text, not JSON, using the inner
                // exception's message when there is one.
                context.Response.Write((ex.InnerException ?? ex).Message);
            }

            // This runs after both paths because the catch above handles every exception thrown
            // inside the try.
            if (client.Connection != null)
            {
                client.Connection.Close();
                client.Connection.Dispose();
            }
        }
        /// <summary>
        /// Builds an OR chain of aid.Destination comparisons from a ';'-separated user list and
        /// expands "[Group]" entries through GetGroupUsers. For example, "ann;;bob" gives
        /// "aid.Destination = 'ann' OR aid.Destination = 'bob'", plus " AND" when allUsers is
        /// false; "(All)" or null gives an empty string.
        /// </summary>
        private string buildStringUsers(string users, bool allUsers)
        {
            if (users == "(All)" || users == null)
            {
                return string.Empty;
            }
            var userstring = users.Split(';');
            StringBuilder objectStr = new StringBuilder();
            foreach (var user in userstring)
            {
                if (user != string.Empty)
                {
                    if (user.Contains("[Group]"))
                    {
                        string usergroup = user.Replace("[Group]", string.Empty);
                        objectStr.Append(GetGroupUsers(usergroup));
                    }
                    else
                    {
                        objectStr.Append("aid.Destination = '" + EscapeSqlValue(user) + "' OR ");
                    }
                }
            }
            // Removes the 4-character " OR " after the last clause; at least one clause must have
            // been added, otherwise Remove throws ArgumentOutOfRangeException.
            objectStr.Remove(objectStr.Length - 4, 4);
            if (!allUsers)
            {
                objectStr.Append(" AND");
            }
            return objectStr.ToString();
        }
        /// <summary>
        /// Returns one "aid.Destination = '...' OR " clause per group member, each ending in " OR "
        /// so that the caller's final trim covers the last one; a group with no members returns an
        /// empty string.
        /// </summary>
        private string GetGroupUsers(string group)
        {
            SmartObjectClientServer client = new SmartObjectClientServer();
            client = ConnectionClass.GetSmartObjectClient();
            string[] splits = group.Split(':');
            // The label is the text before the first ':' in the group name, and the rest of the
            // string is passed as the group name.
            var query = string.Format("SELECT * FROM UMUser.Get_Group_Users Having Label_Name = '{0}' AND Group_name = '{1}'", EscapeSqlValue(splits[0]), EscapeSqlValue(splits.Length > 1 ? group.Substring(splits[0].Length + 1) : group));
            var groupusersTbl = client.ExecuteSQLQueryDataTable(query);
            StringBuilder objectStr = new StringBuilder();
            foreach (DataRow w in groupusersTbl.Rows)
            {
                // Column index 4 of each Get_Group_Users row supplies the member name that is
                // compared with aid.Destination.
                objectStr.Append("aid.Destination = '" + EscapeSqlValue(w[4].ToString()) + "' OR ");
            }
            client.Connection.Close();

            return objectStr.ToString();
        }
        /// <summary>
        /// Turns "Active;Completed" into "'Active','Completed'" for an IN list. Split always yields
        /// at least one item, so there is always a final comma to trim; an empty status gives "''".
        /// </summary>
        private string formatStatus(string status)
        {
            string returnvalue = string.Empty;
            var splits = status.Split(';');
            foreach (string stat_item in splits)
            {
                returnvalue = returnvalue + "'" + EscapeSqlValue(stat_item) + "',";
            }

            returnvalue = returnvalue.Substring(0, returnvalue.Length - 1);
            return returnvalue;
        }
        /// <summary>
        /// Quotes like formatStatus but splits on commas, so "A,B" gives "'A','B'"; each item adds
        /// at least three characters, so the length check always passes.
        /// </summary>
        private string formatProcess(string processstring)
        {
            string[] sr = processstring.Split(',');
            string stringValue = string.Empty;
            foreach (string s in sr)
            {
                stringValue = stringValue + "'" + EscapeSqlValue(s) + "',";
            }
            if (stringValue.Length > 2)
            {
                stringValue = stringValue.Substring(0, stringValue.Length - 1);
            }
            return stringValue;
        }
        /// <summary>
        /// Expects "Folder\Process\Activity" and produces ProcFullName = 'Folder\Process' AND
        /// ActivityName = 'Activity'. A name without a backslash returns empty, exactly two parts
        /// throw IndexOutOfRangeException, and parts after the third are ignored.
        /// </summary>
        private string formatActName(string actname)
        {
            string returnvalue = string.Empty;
            string[] actList = actname.Split('\\');
            if (actList.Length > 1)
            {
                returnvalue = returnvalue + " ProcFullName = '" + EscapeSqlValue(actList[0]) + "\\" + EscapeSqlValue(actList[1]) + "' AND ActivityName = '" + EscapeSqlValue(actList[2]) + "' ";
            }
            return returnvalue;
        }
        /// <summary>
        /// Adds an upper bound on ai.StartDate unless the range token is "all"; EndDate is written
        /// in its default string form.
        /// </summary>
        private string getEndDate(DateRange dateRange)
        {
            if (dateRange.DateRangeToken != "all") { return "AND ai.StartDate <= '" + dateRange.EndDate + "'"; }
            return string.Empty;
        }
        private SourceCode.SmartObjects.Client.SmartObjectReader GetResults(SourceCode.SmartObjects.Client.SmartObjectClientServer client, int proccount, DateRange dateRange, string status, bool groupDefault, string groupValue, string sortVar, string processesstring, bool selectedProcs, string users, string actnames, int curIndex, int newIndex, bool usepaging, int pagesize, int pageCount, int itemSize, int workflowinstanceid, ref DataTable Rows, bool dontshowSystemValues, string versionnumber)
        {
            // Asking for pagesize + 1 records lets the caller detect a further page without
            // running a separate count.
            var xOptions = new ExecuteSQLQueryReaderOptions { OmitRecordsAffected = true, StartRecord = curIndex, MaxRecords = (pagesize + 1) };
            var xOptions2 = new ExecuteSQLQueryReaderOptions { OmitRecordsAffected = true };
            SmartObjectReader results = null;
            var subquery = string.Empty;
            // Maps the grid's procname sort, in any letter case, onto the report property
            // ProcessSetFullName.
            if (sortVar.ToLower() == "procname asc") { sortVar = "ProcessSetFullName Asc"; }
            if (sortVar.ToLower() == "procname desc") { sortVar = "ProcessSetFullName Desc"; }
            // sortVar is inserted unescaped as {5}, so any character other than letters, digits,
            // underscores, whitespace and commas clears it, and the Order By clause is left out.
            if (!Regex.IsMatch(sortVar, @"^[\w\s,]*$")) { sortVar = string.Empty; }

            // Each filter is added only when its value differs from the catch-all: "(All)" for
            // users, processes and status, -1 for the instance id and "-1" for the version. A true
            // dontshowSystemValues adds IncludeServerEvents = 'false'. Example: processes
            // "Folder\Proc", every other filter at its catch-all, the flag true and sort "procname
            // asc" end in "AND ProcessSetFullName = 'Folder\Proc' AND IncludeServerEvents =
            // 'false' Order By ProcessSetFullName Asc". All eight arguments are always supplied,
            // so a placeholder left out of the string is simply never referenced.
            subquery = string.Format("SELECT * FROM WorkflowReportingService_ActivityInstanceReport.ActivityInstanceDetail HAVING RangeStartDate = '{0}' AND RangeEndDate = '{1}'" +
                (users == "(All)" ? string.Empty : " AND UserCsv='{2}'") +
                (processesstring == "(All)" ? string.Empty : " AND ProcessSetFullName = '{3}'") +
                (status == "(All)" ? string.Empty : " AND Status = '{4}'") +
                (workflowinstanceid != -1 ? " AND ProcessInstanceID = {6}" : string.Empty) +
                (versionnumber != "-1" ? " AND ProcessVersion = '{7}'" : string.Empty) +
                (dontshowSystemValues ? " AND IncludeServerEvents = 'false'" : " AND IncludeServerEvents = 'true'") +
                (!string.IsNullOrEmpty(sortVar) ? " Order By {5}" : string.Empty), dateRange.StartDate.ToString("yyyy-MM-ddTHH:mm:ss"), dateRange.EndDate.ToString("yyyy-MM-ddTHH:mm:ss"), EscapeSqlValue(users), EscapeSqlValue(processesstring), EscapeSqlValue(status), sortVar, workflowinstanceid, EscapeSqlValue(versionnumber));

            if (usepaging) { results = client.ExecuteSQLQueryReader(subquery, xOptions); } else { results = client.ExecuteSQLQueryReader(subquery, xOptions2); }

            return results;
        }
        /// <summary>
        /// Doubles single quotes so a value stays inside its '...' literal, e.g. O'Neil becomes
        /// O''Neil; null stays null, and string.Format renders null as empty.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
