/*
 * Builds a JSON array of user performance detail rows for one activity, queried from the
 * UserPerformanceDetail SmartObject with a HAVING clause built from the posted form (date range,
 * process set, users, activity, instance, version and sort order). ProcessRequest pins the thread
 * culture, parses the paging fields and runs the query with or without paging options. It then
 * converts each row's duration, user name and dates before writing the row. Per-row placeholder
 * tokens are replaced after the loop with the item count, page count and next-page flag. The user
 * and group helpers build OR conditions on aid.Destination, expanding groups through
 * UMUser.Get_Group_Users.
 */
using System;
using System.Web;
using System.Collections.Specialized;
using System.Data;
using SourceCode.Forms.Controls.Web.Utilities;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Globalization;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range;
using System.Data.Common;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Grids
{
	using SDK.Attributes;
	using System.Linq;

	[ClientAjaxHandler("UserPerformanceGridHandler.sdk")]
	class UserPerformanceGridHandler : IHttpHandler
	{
		#region IHttpHandler Members

		/// <summary>
		/// Returning true allows one instance to serve many requests, which works because the class
		/// keeps no fields and all request state is local.
		/// </summary>
		public bool IsReusable
		{
			get { return true; }
		}
		/// <summary>
		/// Wraps each ';'-separated status in quotes and joins them with commas, so
		/// "Active;Completed" becomes 'Active','Completed'. The Substring removes the final comma.
		/// </summary>
		private string formatStatus(string status)
		{
			string statusresult = string.Empty;

			foreach (string item in status.Split(';'))
			{
				statusresult += "'" + item + "',";
			}

			statusresult = statusresult.Substring(0, statusresult.Length - 1);

			return statusresult;
		}

		/// <summary>
		/// Turns a ';' list into SQL OR terms on aid.Destination, expanding entries tagged [Group]
		/// through GetGroupUsers and skipping empty entries. "(All)" or null returns an empty
		/// string.
		/// </summary>
		private string buildStringUsers(string users, bool allUsers)
		{
			if (users == "(All)" || users == null)
			{
				return string.Empty;
			}

			string[] usersArray = users.Split(';');
			StringBuilder usersStringBuilder = new StringBuilder();

			foreach (string user in usersArray)
			{
				if (user != string.Empty)
				{
					if (user.Contains("[Group]"))
					{
						string formattedUser = user.Replace("[Group]", string.Empty);
						usersStringBuilder.Append(GetGroupUsers(formattedUser));
					}
					else
					{
						usersStringBuilder.Append("aid.Destination = '" + EscapeSqlValue(user) + "' OR ");
					}
				}
			}

			// Removes the last " OR " (4 characters), so "a;b" gives aid.Destination = 'a' OR
			// aid.Destination = 'b'. If nothing was appended, for example for an input of ";",
			// Length is under 4 and Remove throws ArgumentOutOfRangeException.
			usersStringBuilder.Remove(usersStringBuilder.Length - 4, 4);

			return usersStringBuilder.ToString();
		}

		private string GetGroupUsers(string group)
		{
			SourceCode.SmartObjects.Client.SmartObjectClientServer _soClient = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
			_soClient = Utilities.ConnectionClass.GetSmartObjectClient();
			// The text before the first ':' is used as the label name, and the rest of the string is
			// matched as the group name.
			string[] splitGroup = group.Split(':');

			// For "Label:Dom:Grp" the group name is "Dom:Grp", so any colons after the first stay
			// in the group name. When there is no ':' at all, the whole text is used as both label
			// and group name.
			string gSQL = string.Format("SELECT * FROM UMUser.Get_Group_Users Having Label_Name = '{0}' AND Group_name = '{1}'", EscapeSqlValue(splitGroup[0]), EscapeSqlValue(splitGroup.Length > 1 ? group.Substring(splitGroup[0].Length + 1) : group));
			DataTable dt = _soClient.ExecuteSQLQueryDataTable(gSQL);

			StringBuilder sbusers = new StringBuilder();

			foreach (DataRow row in dt.Rows)
			{
				// Column 4 of each Get_Group_Users row is taken as the member. Every member gets a
				// trailing " OR ", and buildStringUsers trims only the final one.
				sbusers.Append("aid.Destination = '" + EscapeSqlValue(row[4].ToString()) + "' OR ");
			}

			// This lookup uses its own client connection and closes it before returning.
			_soClient.Connection.Close();

			return sbusers.ToString();
		}

		private static string EscapeSqlValue(string value)
		{
			// Doubling single quotes keeps a value inside its '...' literal, so O'Neil becomes
			// O''Neil. A null value is returned as null.
			return value == null ? null : value.Replace("'", "''");
		}

		private static string FormatSqlNumber(string value)
		{
			long number;
			if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				throw new ArgumentException("Invalid numeric value.", "value");
			}
			return number.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Upper-cases the first character and lower-cases the rest, so "jOHN" becomes "John".
		/// Names of length 0 or 1 return an empty string.
		/// </summary>
		public string FormatName(string name)
		{
			string format = "";
			if (name.Length > 1)
			{
				format += name.Substring(0, 1).ToUpper();
				format += name.Substring(1, name.Length - 1).ToLower();
			}
			return format;
		}

		public void ProcessRequest(HttpContext context)
		{
			NameValueCollection form = context.Request.Form;

			// The invariant culture makes the later double.Parse, DateTime.Parse and
			// number-to-text conversions behave the same whatever the server's regional settings
			// are.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

			string processfullname = form["fullprocname"];
			int processidcount = int.Parse(form["proccount"]);
			string SortVar = form["SortVar"];
			string dateRangeText = form["RangeToken"];
			string ActivityName = form["ActivityName"];
			string ActivitySystemName = form["ActivitySystemName"];

			// pageCount and itemSize are sent back as given, unless both are -1, in which case
			// values are computed after the loop.
			int pageCount = int.Parse(form["pageCount"]);
			int itemSize = int.Parse(form["itemSize"]);

			int curpageIndex = int.Parse(form["curPageIndex"]);

			int newpageIndex = int.Parse(form["newPageIndex"]);
			int pageSize = int.Parse(form["pageSize"]);

			bool usePaging = bool.Parse(form["usePaging"]);
			string groupvalue = form["groupValue"];

			string users = form["Users"];

			string processstatus = form["status"];

			string procInstanceId = form["procinstanceid"];

			string versionNumber = form["versionnumber"];

			// A non-empty ActivitySystemName takes precedence over ActivityName for the
			// ActivityName filter.
			if (!string.IsNullOrEmpty(ActivitySystemName))
			{
				ActivityName = ActivitySystemName;
			}

			DateRange dateRange = new DateRange(dateRangeText);
			//This controls if its single or advance
			string mode = form["mode"];

			SourceCode.SmartObjects.Client.SmartObjectClientServer client = Forms.Controls.Web.Utilities.ConnectionClass.GetSmartObjectClient();

			// The workflow server's time zone is used below to convert each row's start and finish
			// times to UTC.
			TimeZoneInfo info = Utilities.ConnectionClass.GetWorkflowManager(false).Connection.ServerInfo.TimeZoneInfo;
			string procnames = string.Empty;

			if (!string.IsNullOrEmpty(processfullname))
			{
				// A single trailing ';' is removed from both processfullname and procnames, so
				// "A\B;" becomes "A\B". A null or empty processfullname leaves procnames empty.
				if (processfullname.LastIndexOf(';') == (processfullname.Length - 1))
				{
					procnames = processfullname = processfullname.Remove(processfullname.Length - 1, 1);
				}
				else
				{
					procnames = processfullname;
				}
			}

			// Any remaining ';' separators become commas before procnames is used as the
			// ProcessSetFullName filter.
			procnames = procnames.Replace(";", ",");
			string[] procSetParts = procnames.Split('\\');
			DataTable summary = new DataTable();

			var pagingOptions = new SourceCode.SmartObjects.Client.ExecuteSQLQueryReaderOptions()
			{
				OmitRecordsAffected = true,
				StartRecord = curpageIndex,
				MaxRecords = pageSize + 1
			};

			var nopagingOptions = new SourceCode.SmartObjects.Client.ExecuteSQLQueryReaderOptions()
			{
				OmitRecordsAffected = true
			};

			try
			{
				StringBuilder sbString = new StringBuilder();
				sbString.Append("SELECT * FROM WorkflowReportingService_UserPerformanceReport.UserPerformanceDetail HAVING");

				// RangeStartDate is always filtered. RangeEndDate is added only when the range
				// token is not "all".
				sbString.AppendFormat(" RangeStartDate = '{0}'", dateRange.StartDate.ToString(@"yyyy-MM-ddTHH:mm:ss"));

				if (dateRange.DateRangeToken != "all")
				{
					sbString.AppendFormat(" AND RangeEndDate = '{0}'", dateRange.EndDate.ToString(@"yyyy-MM-ddTHH:mm:ss"));
				}

				// "(All)" drops the process or user filter. Any other value is quote-escaped and
				// compared as one literal. A null Users field gives UserCsv = '', because
				// string.Format writes null as empty.
				if (procnames != "(All)")
				{
					sbString.AppendFormat(" AND ProcessSetFullName = '{0}'", EscapeSqlValue(procnames));
				}
				if (users != "(All)")
				{
					sbString.AppendFormat(" AND UserCsv = '{0}'", EscapeSqlValue(users));
				}

				sbString.AppendFormat(" AND ActivityName = '{0}'", EscapeSqlValue(ActivityName));

				// An empty value or -1 means no instance or version filter. The instance id must
				// parse as a long and is written unquoted, while the version is quoted.
				if (!string.IsNullOrEmpty(procInstanceId) && procInstanceId != "-1")
				{
					sbString.AppendFormat(" AND ProcessInstanceID = {0}", FormatSqlNumber(procInstanceId));
				}
				if (!string.IsNullOrEmpty(versionNumber) && versionNumber != "-1")
				{
					sbString.AppendFormat(" AND ProcessVersion = '{0}'", EscapeSqlValue(versionNumber));
				}
				
				// SortVar is inserted as raw SQL, so it is used only when it contains nothing but
				// letters, digits, underscores, spaces and commas, as in "StartDate DESC". Any
				// other value leaves the query without an ORDER BY.
				if (!string.IsNullOrEmpty(SortVar) && Regex.IsMatch(SortVar, @"^[A-Za-z0-9_ ,]+$"))
				{
					sbString.AppendFormat(" Order By {0}", SortVar);
				}
				
				
				SourceCode.SmartObjects.Client.SmartObjectReader reader;
				if (usePaging)
				{
					reader = client.ExecuteSQLQueryReader(sbString.ToString(), pagingOptions);
				}
				else
				{
					reader = client.ExecuteSQLQueryReader(sbString.ToString(), nopagingOptions);
				}

				bool ItemMoreRemove = false;
				int countRecs = 1;

				StringBuilder sb = new StringBuilder();
				sb.Append("[");

				//begin loop
				while (reader.Read())
				{
					// countRecs starts at 1, so row pageSize + 1 sets ItemMoreRemove and is not
					// written.
					if ((usePaging == true && countRecs > pageSize))
					{
						ItemMoreRemove = true;
						break;
					}

					// Duration is in seconds. The int cast drops the fraction before the value is
					// shown as days:hours:minutes:seconds, so 93784.7 becomes 01:02:03:04.
					double doubleDuration = double.Parse(reader["Duration"].ToString());

					DateTime totalDuration = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

					TimeSpan tsDuration = TimeSpan.FromSeconds((int)doubleDuration);

					string stringDuration = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", tsDuration.Days, tsDuration.Hours, tsDuration.Minutes, tsDuration.Seconds);

					string[] user = reader["DestinationUser"].ToString().Split('\\');
					string[] pureUser = reader["DestinationUser"].ToString().Split(':');
					string originator = reader["DestinationUser"].ToString();

					if (pureUser.Length > 1)
					{
						string[] pureSplitUser = pureUser[1].Split('@');

						if (pureSplitUser.Length > 1)
						{
							string beforeAt = pureSplitUser[0];
							originator = beforeAt;
						}
						else
						{
							originator = user[user.Length - 1];
						}
					}

					DateTime finishDateUTC = DateTime.Parse(reader["FinishDate"].ToString());
					DateTime startDateUTC = DateTime.Parse(reader["StartDate"].ToString());

					// Row times are read as times in the server's zone and converted to UTC. A
					// time that does not exist in that zone makes ConvertTimeToUtc throw, and the
					// catch then writes the message.
					TimeZoneInfo userTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(info.Id);
					startDateUTC = TimeZoneInfo.ConvertTimeToUtc(startDateUTC, userTimeZoneInfo);
					finishDateUTC = TimeZoneInfo.ConvertTimeToUtc(finishDateUTC, userTimeZoneInfo);


					string fullUser = (reader["DestinationUser"] != null) ? (reader["DestinationUser"].ToString()) : string.Empty;

					sb.Append("{");
					// DestinationUser and Full_User both carry the unaltered destination value,
					// JavaScript-encoded.
					sb.AppendFormat("\"DestinationUser\":\"{0}\",", (fullUser == string.Empty) ? string.Empty : HttpUtility.JavaScriptStringEncode(fullUser));
					sb.AppendFormat("\"Full_User\":\"{0}\",", HttpUtility.JavaScriptStringEncode(Convert.ToString(reader["DestinationUser"])));
					sb.AppendFormat("\"Duration\":\"{0}\",", stringDuration);
					sb.AppendFormat("\"StartDate\":\"{0}\",", startDateUTC.ToString(@"MM/dd/yyyy HH:mm:ss"));
					sb.AppendFormat("\"FinishDate\":\"{0}\",", finishDateUTC.ToString(@"MM/dd/yyyy HH:mm:ss"));
					sb.AppendFormat("\"final_action\":\"{0}\",", HttpUtility.JavaScriptStringEncode(Convert.ToString(reader["FinalAction"])));
					sb.AppendFormat("\"WorkflowInstanceID\":\"{0}\",", HttpUtility.JavaScriptStringEncode(Convert.ToString(reader["ProcessInstanceID"])));
					sb.AppendFormat("\"ActivityInstanceID\":\"{0}\",", HttpUtility.JavaScriptStringEncode(Convert.ToString(reader["ActivityInstanceID"])));
					sb.AppendFormat("\"Version\":\"{0}\",", HttpUtility.JavaScriptStringEncode(Convert.ToString(reader["ProcessVersion"])));
					sb.AppendFormat("\"ActInstDestID\":\"{0}\"", HttpUtility.JavaScriptStringEncode(Convert.ToString(reader["DestinationID"])));
					sb.Append(",\"count\":" + "[ITEMCOUNT]");
					sb.Append(",\"pagecount\":" + "[PAGECOUNT]");
					sb.Append(",\"hasNextPage\":" + "[HASNEXTPAGE]");
					sb.Append("},");

					countRecs++;
				}
				//end loop

				if (sb.Length > 2)
				{
					sb.Remove(sb.Length - 1, 1);
				}

				sb.Append("]");

				// When the client sends -1 for both, count becomes int.MaxValue and pagecount
				// becomes int.MaxValue / pageSize, for example 214748364 for a page size of 10. A
				// page size of 0 throws DivideByZeroException.
				if (pageCount == -1 && itemSize == -1)
				{
					pageCount = int.MaxValue / pageSize;
					itemSize = int.MaxValue;
				}
				
				sb.Replace("[ITEMCOUNT]", "\"" + itemSize + "\"");
				sb.Replace("[PAGECOUNT]", "\"" + pageCount + "\"");
				sb.Replace("[HASNEXTPAGE]", "\"" + ItemMoreRemove.ToString() + "\"");


				// An empty processfullname writes [] even when rows were read. A null
				// processfullname is not equal to string.Empty, so the built array is written.
				context.Response.Write(processfullname == string.Empty ? "[]" : sb.ToString());
			}
			catch (Exception ex)
			{
				// Errors are written as plain message text, not JSON, preferring the inner
				// exception's message.
				context.Response.Write(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
			}
			// The connection is closed after success and after a caught exception. An exception
			// thrown after the client is created but before the try skips this close.
			if (client.Connection != null)
			{
				client.Connection.Close();
				client.Connection.Dispose();
			}
		}

		#endregion
	}
}
