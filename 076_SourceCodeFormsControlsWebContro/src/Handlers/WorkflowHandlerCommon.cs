/*
 * Builds a semicolon-separated user filter from a selection string, expanding each group entry
 * into its members' FQNs by running a SQL query through the SmartObject client. It also formats an
 * hour number as a clock label for the time-based chart dictionaries. GetUserCsvFilterString calls
 * GetGroupUsers once for each group entry, so each group costs one query.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using SourceCode.SmartObjects.Client;
using System.Text;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers
{
    internal class WorkflowHandlerCommon
    {
        /// <summary>
        /// Blank input or "(All)", in any case, returns an empty string, meaning no user
        /// restriction. Otherwise the input is split on ';' and whitespace-only entries are
        /// skipped, though the other entries are not trimmed.
        /// </summary>
        internal static string GetUserCsvFilterString(string users, string participateAll, SmartObjectClientServer client)
        {
            if (string.IsNullOrWhiteSpace(users) || 
                string.Equals(users, "(All)", StringComparison.OrdinalIgnoreCase))
                return string.Empty;

            var breakdown = users.Split(new[] { ';' });

            var sb = new StringBuilder();

            foreach (var user in breakdown)
            {
                if (string.IsNullOrWhiteSpace(user))
                    continue;

                // The "[Group]" marker is removed wherever it occurs, so "[Group]Lab:Sales" is
                // looked up as "Lab:Sales".
                if (user.Contains("[Group]"))
                {
                    var groupUser = user.Replace("[Group]", string.Empty);
                    sb.Append(GetGroupUsers(groupUser, client));
                }
                else
                    sb.Append(user + ";");
            }

            // Each appended user ends in ';', so the trailing separators are trimmed: "a;b;"
            // becomes "a;b", and a group with no members adds nothing.
            return sb.ToString().TrimEnd(new[] {';'});
        }

        internal static string GetGroupUsers(string group, SmartObjectClientServer client)
        {
            // The label is the text before the first colon, and the group name is everything after
            // it, so "L:a:b" gives label L and group "a:b". Without a colon, both filters take the
            // whole string.
            var groupname = group.Split(new[] {':'});
            const string query = "SELECT * FROM UMUser.Get_Group_Users Having LabelName = @LabelNameFilter AND Group_name = @GroupNameFilter";
            var parameters = new List<DbParameter>();
            parameters.Add(new SqlParameter("@LabelNameFilter", groupname[0]));
            parameters.Add(new SqlParameter("@GroupNameFilter", groupname.Length > 1 ? group.Substring(groupname[0].Length + 1) : group));

            var result = client.ExecuteSQLQueryDataTable(query, parameters.ToArray());

            var returnvalue = new StringBuilder();
            // Each row's FQN is appended with a trailing ';', and the caller trims the last one.
            foreach (System.Data.DataRow dr in result.Rows)
            {
                returnvalue.Append(dr["FQN"] + ";");
            }

            return returnvalue.ToString();
        }

        /// <summary>
        /// The 24-hour form zero-pads, so 7 gives "07:00". In the 12-hour form, hours below 12 are
        /// AM and unchanged, so 0 gives "00:00 AM". Hour 12 stays "12:00 PM", and 13 becomes "01:00
        /// PM".
        /// </summary>
        public static string FormatHour(int hour, bool twentyFourHourClock)
        {
            if (twentyFourHourClock)
                return hour.ToString("D2") + ":00";

            var zone = " PM";
            if (hour < 12)
            {
                zone = " AM";
            }   
            else if (hour > 12)
            {
                hour = hour - 12;
            }

            return hour.ToString("D2") + ":00" + zone;
        }

    }
}
