/*
 * Serves an AJAX chart request by reading filter fields from the posted form, turning them into a
 * SmartObject SQL query over a workflow instance summary, and writing the rows back as a JSON
 * array. ProcessRequest normalises the participation value and calls ProcessData to build and run
 * the query. ProcessData gets its user list from buildStringUsersSingle, which expands group
 * entries through GetGroupUsersSingle, and quotes text values through EscapeSqlValue. Maxima
 * across all rows are only known after the last row, so each JSON object carries placeholder
 * tokens that are replaced once the loop ends.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Web;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Charts
{
    [ClientAjaxHandler("WorkflowInstancesHandle.sdk")]
    class WorkflowInstancesHandle : IHttpHandler
    {
        /// <summary>
        /// The handler keeps no instance fields, so every request works only with its own locals.
        /// </summary>
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {


            NameValueCollection data = context.Request.Form;
            string process = data["Process"];
            // The range token gives the start and end dates, and ProcessData reads the token again
            // to choose the end date.
            DateRange dateRange = new DateRange(data["RangeToken"]);
            bool showComplete;
            // A missing or unparsable value leaves showComplete false.
            bool.TryParse(data["ShowComplete"], out showComplete);
            bool startedonly = true;
            string starteditem = data["startedonly"];
            string users = data["Users"];
            string status = data["Status"];
            string versionnumber = data["versionnumber"];
            // Any value other than "all" is reduced to one of two participation labels. For
            // example, "TRUE" becomes "Started", and "PARTICIPATED" or any other text becomes
            // "Participated".
            if (starteditem != "all")
            {
                starteditem = starteditem.ToLowerInvariant();
                if ((starteditem == "started") || (starteditem == "true"))
                {
                    starteditem = "Started";
                    startedonly = true;
                }
                else
                {
                    starteditem = "Participated";
                    startedonly = false;
                }
            }
            else
            {
                // "all" is sent as an empty participation value, which buildStringUsersSingle
                // reads as "all".
                starteditem = string.Empty;
            }
            SmartObjectReader reader = null;

            reader = ProcessData(process, dateRange.StartDate, dateRange.EndDate, showComplete, users, status, startedonly, starteditem, dateRange, versionnumber);

            StringBuilder sb = new StringBuilder();
            sb.Append("[");

            bool explodeItem = true;
            // Starting at the smallest positive double keeps each maximum above zero even when
            // every row reports zero.
            double maxDuration = double.Epsilon;
            double maxCount = double.Epsilon;
            int acceptedRecordCount = 0;



            while (reader.Read())
            {

                long inscount = 0;
                string pversion = string.Empty;

                // A version number of "-1" means all versions, so no version suffix is added.
                // Otherwise version 3 gives the suffix "(3)".
                if (versionnumber != "-1")
                {
                    pversion = "(" + reader["ProcessVersion"] + ")";
                }
                inscount = long.Parse(reader["InstanceCount"].ToString());
                if (inscount > maxCount)
                {
                    maxCount = (double)inscount;
                }
                long dur = 0;
                dur = long.Parse(reader["Duration"].ToString());
                if (dur > maxDuration)
                {
                    maxDuration = (double)dur;
                }
                // Duration is in seconds. For example, 93784 seconds is 1 day, 2 hours, 3 minutes
                // and 4 seconds, which is written as "01:02:03:04". Days above 99 simply print
                // with more digits.
                TimeSpan totaldays = TimeSpan.FromSeconds(double.Parse(reader["Duration"].ToString()));
                string FormattedDuration = String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}",
                                                  totaldays.Days,
                                                  totaldays.Hours, totaldays.Minutes, totaldays.Seconds);


                // Column indexes follow the SELECT order in ProcessData: 0 set name, 1 full name,
                // 2 duration, 3 instance count, 4 version. The count is written into the JSON
                // unquoted, as raw text.
                var FormatInstances = reader[3].ToString();
                sb.Append("{");
                // The name carries the version suffix, for example "Leave(3)".
                sb.AppendFormat("\"ProcName\":\"{0}\",", HttpUtility.JavaScriptStringEncode(reader[0] + "" + pversion));
                sb.AppendFormat("\"FullProcName\":\"{0}\",", HttpUtility.JavaScriptStringEncode(Convert.ToString(reader[1], CultureInfo.InvariantCulture)));
                // Trimming the parentheses turns "(3)" back into "3". When all versions are
                // requested, the value is empty.
                sb.AppendFormat("\"ProcessVersion\":\"{0}\",", HttpUtility.JavaScriptStringEncode(pversion.Trim(new char[] { '(', ')' })) );
                sb.AppendFormat("\"Duration\":{0},", GetDays(totaldays, reader));
                sb.AppendFormat("\"InstanceCount\":{0},", inscount.ToString(CultureInfo.InvariantCulture));
                sb.AppendFormat("\"FormattedDuration\":\"{0}\",", FormattedDuration);
                // bool.ToString gives "True", so it is lower-cased to form a valid JSON literal.
                sb.AppendFormat("\"ExplodeFeild\":{0},", explodeItem.ToString().ToLower());
                sb.AppendFormat("\"FormattedInstances\":{0},", FormatInstances.ToString(CultureInfo.InvariantCulture));
                // These tokens are placeholders, filled in after the loop once the maxima over
                // every row are known.
                sb.Append("\"MaxInstanceCount\":[MAXINSTANCECOUNT],");
                sb.Append("\"MaxDuration\":[MAXDURATION],");
                sb.Append("\"NoRecords\":\"[NORECORDS]\"");
                // Each object ends with a comma, and the last one is removed after the loop.
                sb.Append("},");
                acceptedRecordCount++;
            }

            // The builder starts with only "[", so a length above 2 means at least one object, and
            // its trailing comma is removed.
            if (sb.Length > 2)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            sb.Append("]");
            sb.Replace("[MAXINSTANCECOUNT]", maxCount.ToString(CultureInfo.InvariantCulture));
            sb.Replace("[MAXDURATION]", maxDuration.ToString(CultureInfo.InvariantCulture));
            // When no rows were read, the literal "[]" is sent instead of the builder contents.
            if (acceptedRecordCount == 0)
            {
                sb.Replace("[NORECORDS]", "'true'");
                context.Response.Write("[]");
            }
            else
            {
                sb.Replace("[NORECORDS]", "'false'");
                context.Response.Write(sb.ToString());
            }

        }

        /// <summary>
        /// A non-positive duration gives a fixed 1000. Otherwise the raw Duration column (index 2)
        /// is multiplied by 1000, so a duration of 90 gives 90000.
        /// </summary>
        private double GetDays(TimeSpan totaldays, SmartObjectReader row)
        {
            if (totaldays.TotalDays <= 0)
            {
                return 1000.00;
            }
            return (long)row[2] * 1000L;

        }

        /// <summary>
        /// Joins the users into an OR chain of originator comparisons. For example, "a;b" gives
        /// "originator = 'a' OR originator = 'b'", and the final " OR " is cut off by removing its
        /// four characters. Group entries are expanded through GetGroupUsers. A string of "(All)"
        /// or null gives an empty string, and when allUsers is false " AND" is appended so another
        /// condition can follow.
        /// </summary>
        private string buildStringUsers(string users, bool allUsers)
        {
            if ((users == "(All)") || (users == null))
            {

                return string.Empty;
            }
            string[] usersarray = users.Split(';');
            StringBuilder mystring = new StringBuilder();
            foreach (string user in usersarray)
            {
                if (user != string.Empty)
                {
                    if (user.Contains("[Group]"))
                    {
                        string groupname = user.Replace("[Group]", string.Empty);
                        mystring.Append(GetGroupUsers(groupname));
                    }
                    else
                    {
                        mystring.Append("originator = '" + user + "' OR ");
                    }
                }
            }
            mystring.Remove(mystring.Length - 4, 4);
            if (!allUsers)
            {
                mystring.Append(" AND");
            }
            return mystring.ToString();

        }

        /// <summary>
        /// Returns one "originator = '…' OR " fragment for each member of the group, taken from
        /// column 4 of the query result.
        /// </summary>
        private string GetGroupUsers(string group)
        {
            SmartObjectClientServer cnn = new SmartObjectClientServer();
            cnn = Forms.Controls.Web.Utilities.ConnectionClass.GetSmartObjectClient();
            // When the group text has no ':', the whole text is used for both Label_Name and
            // Group_name.
            string[] split = group.Split(':');
            // Label_Name is the text before the first ':' of the group, and Group_name receives
            // the rest of the text after that label.
            string sql = string.Format("SELECT * FROM UMUser.Get_Group_Users Having Label_Name = '{0}' AND Group_name = '{1}'", EscapeSqlValue(split[0]), EscapeSqlValue(split.Length > 1 ? group.Substring(split[0].Length + 1) : group));
            DataTable tableData = cnn.ExecuteSQLQueryDataTable(sql);
            StringBuilder userList = new StringBuilder();
            foreach (DataRow row in tableData.Rows)
            {
                userList.Append("originator = '" + row[4] + "' OR ");
            }
            // The connection is closed only after the whole result table has been copied into the
            // string.
            cnn.Connection.Close();
            return userList.ToString();
        }
        /// <summary>
        /// Expects the folder at index 0 and the process name at index 1. "(All)" gives no clause.
        /// </summary>
        private string GetProcQuery(string[] stringQuery, string fullprocname)
        {
            if (fullprocname == "(All)")
            {
                return string.Empty;
            }
            return string.Format(" Folder = '{0}' AND ProcessName = '{1}'", stringQuery[0], stringQuery[1]);
        }
        /// <summary>
        /// Turns "a;b" into "'a','b'" by quoting each item, adding a comma after each one, and then
        /// cutting off the last comma.
        /// </summary>
        private string formatStatus(string status)
        {
            string[] splitstatus = status.Split(';');
            string sqlstatus = string.Empty;
            foreach (String item in splitstatus)
            {
                sqlstatus = sqlstatus + "'" + item + "',";
            }
            sqlstatus = sqlstatus.Substring(0, sqlstatus.Length - 1);
            return sqlstatus;
        }

        /// <summary>
        /// Produces a semicolon-separated user list for the UserCsv filter. For example,
        /// "u1;[Group]L:G", where G has members m1 and m2, becomes "u1;m1;m2;", and the trailing
        /// ';' is then dropped.
        /// </summary>
        private string buildStringUsersSingle(string users, string participateAll)
        {
            if (participateAll == string.Empty)
            {
                if ((users == "(All)") || (users == null))
                {

                    // "scnull" is the user value sent when participation is "all" (empty here) and
                    // no users are chosen. Otherwise no selection gives an empty string.
                    return "scnull";
                }
            }
            if ((users == "(All)") || (users == null))
            {

                return "";
            }
            string[] usersarray = users.Split(';');
            StringBuilder mystring = new StringBuilder();
            if (usersarray.Length != 0)
            {
                foreach (string user in usersarray)
                {
                    if (user != string.Empty)
                    {
                        if (user.Contains("[Group]"))
                        {
                            // Get users in this group
                            string groupname = user.Replace("[Group]", string.Empty);
                            mystring.Append(GetGroupUsersSingle(groupname));
                        }
                        else
                        {
                            // As is
                            mystring.Append(user + ";");
                        }
                    }
                }
            }

            // Fewer than two characters means only empty entries or empty groups were found, so an
            // empty list is returned.
            if (mystring.Length < 2)
            {
                return string.Empty;
            }



            return mystring.ToString().Substring(0, mystring.Length - 1);

        }

        /// <summary>
        /// Works the same way as GetGroupUsers, but returns bare member names, each followed by
        /// ';', for buildStringUsersSingle to join.
        /// </summary>
        private string GetGroupUsersSingle(string group)
        {
            SmartObjectClientServer cnn = new SmartObjectClientServer();
            cnn = Forms.Controls.Web.Utilities.ConnectionClass.GetSmartObjectClient();
            string[] split = group.Split(':');
            string sql = string.Format("SELECT * FROM UMUser.Get_Group_Users Having Label_Name = '{0}' AND Group_name = '{1}'", EscapeSqlValue(split[0]), EscapeSqlValue(split.Length > 1 ? group.Substring(split[0].Length + 1) : group));
            DataTable tableData = cnn.ExecuteSQLQueryDataTable(sql);
            StringBuilder userList = new StringBuilder();
            foreach (DataRow row in tableData.Rows)
            {
                userList.Append(row[4] + ";");
            }
            cnn.Connection.Close();
            return userList.ToString();
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal. For example,
        /// "O'Brien" becomes "O''Brien". Null is returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a HAVING filter with Procs fixed at 1 and the start date written as
        /// "yyyy-MM-ddTHH:mm:ss" without a zone. When the range token is "all", the current time is
        /// used as the end date. Participation and UserCsv are always included, while process,
        /// version and status are only added when they are not "(All)" or "-1". Results are ordered
        /// by ProcessSetID. If the connection or query throws, the exception is swallowed and null
        /// is returned.
        /// </summary>
        private SmartObjectReader ProcessData(string FullProcName, DateTime StartDate, DateTime FinishDate, bool ShowComplete, string users, string Status, bool startedonly, string participation, DateRange dateRange, string versionnumber)
        {
            SmartObjectReader reader = null;
            SmartObjectClientServer cnn = new SmartObjectClientServer();
            // OmitRecordsAffected is set on the reader options because only the result rows are
            // read.
            ExecuteSQLQueryReaderOptions queryOptions = new ExecuteSQLQueryReaderOptions() { OmitRecordsAffected =  true } ;
            try
            {
                cnn = Forms.Controls.Web.Utilities.ConnectionClass.GetSmartObjectClient();
                string sql = "SELECT ProcessSetName, ProcessSetFullName, Duration, InstanceCount, ProcessVersion FROM WorkflowReportingService_WorkflowInstanceReport.ProcessInstanceSummaryByProcessSet " +
                            " HAVING Procs= " + 1 +
                            ((FullProcName != "(All)") ? " AND ProcessSetFullName = '" + EscapeSqlValue(FullProcName) + "'" : string.Empty) +
                            " AND RangeStartDate = '" + StartDate.ToString("yyyy-MM-ddTHH:mm:ss") + "'" +
                            ((dateRange.DateRangeToken != "all") ? " AND RangeEndDate = '" + FinishDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' " :
                            " AND RangeEndDate = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "'") +
                            " AND Participation = '" + EscapeSqlValue(participation) + "' AND UserCsv = '" + EscapeSqlValue(buildStringUsersSingle(users, participation)) + "'" +
                            ((versionnumber != "-1") ? " AND ProcessVersion = '" + EscapeSqlValue(versionnumber) + "'" : string.Empty) + ((Status != "(All)") ? " AND Status =  '" + EscapeSqlValue(Status) + "'" : string.Empty) + " ORDER BY ProcessSetID ASC";

                reader = cnn.ExecuteSQLQueryReader(sql,queryOptions);
            }
            catch
            {
                // suppress error
            }


            return reader;
        }
    }
}
