/*
 * Returns a paged JSON array of workflow instance rows for a grid, queried from the
 * ProcessInstanceDetail SmartObject. ProcessRequest normalizes the participation, process-name and
 * sort fields from the posted form. It then builds one SQL string with an optional WHERE on
 * instance ids and a HAVING clause for date range, status, process set, users, version and
 * participation, and streams the reader into JSON. Per-row tokens for item count, page count and
 * the next-page flag are filled in after the loop, once an extra row has shown whether another
 * page exists. The users list reaches the query through buildStringUsersSingle, which expands
 * [Group] entries by querying UMUser.Get_Group_Users.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Web;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range;
using SourceCode.Forms.Controls.Web.Utilities;
using System.Data.Common;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Grids
{
	using SDK.Attributes;
	using System.Linq;

	/// <summary>
	/// Summary description for WorkflowInstancesHandler
	/// </summary>
	[ClientAjaxHandler("WorkflowInstancesGridHandler.sdk")]
	class WorkflowInstancesGridHandler : IHttpHandler
	{
		#region IHttpHandler Members

		/// <summary>
		/// Returning true allows one instance to serve many requests, since the class holds no
		/// fields and all request state is local.
		/// </summary>
		public bool IsReusable
		{
			get { return true; }
		}
		/// <summary>
		/// Quotes each ';'-separated status and joins them with commas, so "A;B" becomes 'A','B'.
		/// The Substring removes the last comma.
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
		/// Builds OR terms on pi.originator, expanding [Group] entries. When allUsers is false, a
		/// trailing " AND" is added so another condition can follow. Removing the last " OR "
		/// throws if no term was added.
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
						usersStringBuilder.Append("pi.originator = '" + EscapeSqlValue(user) + "' OR ");
					}
				}
			}

			usersStringBuilder.Remove(usersStringBuilder.Length - 4, 4);
			if(!allUsers)
			{
				usersStringBuilder.Append(" AND");
			}

			return usersStringBuilder.ToString();
		}

		/// <summary>
		/// Produces the UserCsv value. "(All)" or null gives "scnull" when the participation field
		/// is "all" and "" otherwise. A list gives its non-empty users joined by ';', so "a;;b"
		/// becomes "a;b".
		/// </summary>
		private string buildStringUsersSingle(string users, string participateall)
		{
			if (participateall == "all")
			{
				if (users == "(All)" || users == null)
				{
					return "scnull";
				}
			}

			if (users == "(All)" || users == null)
			{
				return "";
			}

			string[] usersArray = users.Split(';');
			StringBuilder usersStringBuilder = new StringBuilder();

			if (usersArray.Length > 0)
			{
				foreach (string user in usersArray)
				{
					if (user != string.Empty)
					{
						if (user.Contains("[Group]"))
						{
							string formattedUser = user.Replace("[Group]", string.Empty);
							// GetGroupUsers already ends each member with ';', so group members
							// and plain users share one separator. A group with members x and y
							// adds "x;y;", which the final Substring trims to "x;y".
							usersStringBuilder.Append(GetGroupUsers(formattedUser));
						}
						else
						{
							// Users are joined with ';' and the final separator is trimmed on
							// return; an empty result returns an empty string.
							usersStringBuilder.Append(user + ";");
						}
					}
				}
			}

			return usersStringBuilder.Length > 0 ? usersStringBuilder.ToString().Substring(0, usersStringBuilder.Length - 1) : string.Empty;
		}

		private string GetGroupUsers(string group)
		{
			SourceCode.SmartObjects.Client.SmartObjectClientServer _soClient = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
			_soClient = Utilities.ConnectionClass.GetSmartObjectClient();
			string[] splitGroup = group.Split(':');

			// The label is the text before the first ':', and the group name is the rest. With no
			// ':' the whole text is used for both.
			string gSQL = string.Format("SELECT * FROM UMUser.Get_Group_Users Having Label_Name = '{0}' AND Group_name = '{1}'", EscapeSqlValue(splitGroup[0]), EscapeSqlValue(splitGroup.Length > 1 ? group.Substring(splitGroup[0].Length + 1) : group));
			DataTable dt = _soClient.ExecuteSQLQueryDataTable(gSQL);

			StringBuilder sbusers = new StringBuilder();

			foreach (DataRow row in dt.Rows)
			{
				// Column 4 of each row is taken as the member name, followed by ';' to fit the
				// joined list built by buildStringUsersSingle.
				sbusers.Append(row[4] + ";");
			}

			_soClient.Connection.Close();

			return sbusers.ToString();
		}

		/// <summary>
		/// Runs the same group lookup but returns only column 4 of the first row, or "" when the
		/// group has no members.
		/// </summary>
		private string GetGroupUsersSingle(string group)
		{
			SourceCode.SmartObjects.Client.SmartObjectClientServer _soClient = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
			_soClient = Utilities.ConnectionClass.GetSmartObjectClient();
			string[] splitGroup = group.Split(':');

			string gSQL = string.Format("SELECT * FROM UMUser.Get_Group_Users Having Label_Name = '{0}' AND Group_name = '{1}'", EscapeSqlValue(splitGroup[0]), EscapeSqlValue(splitGroup.Length > 1 ? group.Substring(splitGroup[0].Length + 1) : group));
			DataTable dt = _soClient.ExecuteSQLQueryDataTable(gSQL);

			StringBuilder sbusers = new StringBuilder();

			if (dt.Rows.Count > 0)
			{
				sbusers.Append(dt.Rows[0][4]);
			}

			_soClient.Connection.Close();

			return sbusers.ToString();
		}

		/// <summary>
		/// Turns "A,B" into " ProcFullName = 'A' OR ProcFullName = 'B' ". The Substring cuts the
		/// final "OR" and leaves a trailing space.
		/// </summary>
		private string formatProcess(string processstring)
		{
			string[] plist = processstring.Split(',');

			string result = string.Empty;

			foreach (var procname in plist)
			{
				result = result + " ProcFullName = '" + procname + "' OR";
			}

			result = result.Substring(0, result.Length - 2);
			return result;
		}

		/// <summary>
		/// Joins ';'-separated ids into OR terms, so "5;7" becomes ProcessInstanceID = 5 OR
		/// ProcessInstanceID = 7. Every id must parse as a long, so an empty entry such as one
		/// after a trailing ';' throws ArgumentException.
		/// </summary>
		private string formatWorkflowInstanceID(string workflowinstanceid)
		{
			string[] processInstanceIds = workflowinstanceid.Split(';');

			string result = string.Empty;
			int i = 0;
			foreach (var procinstanceid in processInstanceIds)
			{
				if (i != 0)
				{
					result = result + " OR ProcessInstanceID = " + FormatSqlNumber(procinstanceid);
				}
				else
				{
					result = result + "ProcessInstanceID = " + FormatSqlNumber(procinstanceid);
				}
				i++;
			}

			return result;
		}

		/// <summary>
		/// Doubling single quotes keeps a value inside its '...' literal, so O'Neil becomes
		/// O''Neil. A null value is returned as null.
		/// </summary>
		private static string EscapeSqlValue(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Accepts only a long, with optional whitespace and sign, and writes it back in invariant
		/// form. Anything else throws ArgumentException.
		/// </summary>
		private static string FormatSqlNumber(string value)
		{
			long number;
			if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				throw new ArgumentException("Invalid numeric value.", "value");
			}
			return number.ToString(CultureInfo.InvariantCulture);
		}

		public void ProcessRequest(HttpContext context)
		{
			NameValueCollection form = context.Request.Form;

			// The invariant culture keeps double.Parse, DateTime.Parse and date formatting
			// independent of the server's regional settings.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

			string processfullname = form["fullprocname"];
			int processidcount = int.Parse(form["proccount"]);
			string workflowinstanceid = form["workflowinstanceid"];
			string startedonly = form["startedonly"];
			string status = form["status"];
			string SortVar = form["SortVar"];
			string dateRangeText = form["RangeToken"];

			// These values are sent back as given, unless both are -1, in which case they are
			// computed after the loop.
			int pageCount = int.Parse(form["pageCount"]);
			int itemSize = int.Parse(form["itemSize"]);

			string versionNumber = form["versionnumber"];

			int curpageIndex = int.Parse(form["curPageIndex"]);

			int newpageIndex = int.Parse(form["newPageIndex"]);
			int pageSize = int.Parse(form["pageSize"]);

			bool sortDefault = bool.Parse(form["sortDefault"]);
			bool usePaging = bool.Parse(form["usePaging"]);

			string users = form["Users"];

			// "all" clears startedonly so no Participation filter is added. "started" or "true",
			// in any letter case, maps to "Started", and anything else maps to "Participated". A
			// missing field throws NullReferenceException before the try.
			if (startedonly == "all")
			{
				startedonly = string.Empty;
			}
			else
			{
				startedonly = startedonly.ToLowerInvariant();
				if (startedonly == "started" || startedonly == "true")
				{
					startedonly = "Started";
				}
				else
				{
					startedonly = "Participated";
				}
			}

			DateRange dateRange = new DateRange(dateRangeText);
			//This controls if its single or advance
			string mode = form["mode"];

			SourceCode.SmartObjects.Client.SmartObjectClientServer client = Forms.Controls.Web.Utilities.ConnectionClass.GetSmartObjectClient();

			// The workflow server's time zone is used to convert each row's start and derived
			// finish times to UTC.
			TimeZoneInfo info = Utilities.ConnectionClass.GetWorkflowManager(false).Connection.ServerInfo.TimeZoneInfo;
			string procnames = string.Empty;

			// One trailing ';' is removed from both processfullname and procnames. A null or empty
			// value leaves procnames empty.
			if (!string.IsNullOrEmpty(processfullname))
			{
				if (processfullname.LastIndexOf(';') == (processfullname.Length - 1))
				{
					procnames = processfullname = processfullname.Remove(processfullname.Length - 1, 1);
				}
				else
				{
					procnames = processfullname;
				}
			}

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

			DataTable summary = new DataTable();

			try
			{
				// The procname and actname sort codes, in either direction, are rewritten to
				// ProcSetFullName with the same direction. A null SortVar throws here and is
				// reported by the catch.
				if (SortVar.ToLower() == "procname asc")
				{
					SortVar = "ProcSetFullName Asc";
				}

				if (SortVar.ToLower() == "procname desc")
				{
					SortVar = "ProcSetFullName Desc";
				}

				if (SortVar.ToLower() == "actname asc")
				{
					SortVar = "ProcSetFullName Asc";
				}

				if (SortVar.ToLower() == "actname desc")
				{
					SortVar = "ProcSetFullName Desc";
				}

				SourceCode.SmartObjects.Client.SmartObjectReader reader;

				string sqlString = "SELECT ProcessInstanceID,ProcessSetName as ProcName,ProcessSetFullName As ProcFullName, ProcessInstanceFolio, StartDate, Status, Duration, Priority, ProcessVersion, ProcessInstanceOriginator, ProcessInstanceOriginatorDisplay FROM WorkflowReportingService_WorkflowInstanceReport.ProcessInstanceDetail ";

				// -1 means no instance filter. Otherwise the ids go through
				// formatWorkflowInstanceID and are placed in parentheses in a WHERE before the
				// HAVING part.
				if (workflowinstanceid != "-1")
				{
					sqlString = sqlString + " WHERE (" + formatWorkflowInstanceID(workflowinstanceid) + ")";
				}
				// RangeEndDate is always sent: the range end, or the current time when the token
				// is "all". UserCsv is always present too and carries buildStringUsersSingle's
				// result, for example "scnull" for all users with participation "all". Rows are
				// ordered by ProcessInstanceID.
				sqlString = sqlString + " HAVING RangeStartDate = '" + dateRange.StartDate.ToString(@"yyyy-MM-ddTHH:mm:ss") + "'"
						+ ((status != "(All)") ? (" AND Status = '" + EscapeSqlValue(status) + "'") : string.Empty)
						+ ((procnames != "(All)") ? (" AND ProcessSetFullName = '" + EscapeSqlValue(procnames) + "'") : string.Empty)
						+
						((dateRange.DateRangeToken != "all")
							? (" AND RangeEndDate = '" + dateRange.EndDate.ToString(@"yyyy-MM-ddTHH:mm:ss") + "'")
							: " AND RangeEndDate = '" + DateTime.Now.ToString(@"yyyy-MM-ddTHH:mm:ss") + "'")
						+     " AND UserCsv = '" + EscapeSqlValue(buildStringUsersSingle(users, form["startedonly"])) + "'"
						+     ((versionNumber != "-1") ? (" AND ProcessVersion = '" + EscapeSqlValue(versionNumber) + "'") : string.Empty)
						+     ((!string.IsNullOrEmpty(startedonly)) ? (" AND Participation = '" + startedonly + "'") : string.Empty) + " ORDER BY ProcessInstanceID";

				if (usePaging)
				{
					reader = client.ExecuteSQLQueryReader(sqlString, pagingOptions);
				}
				else
				{
					reader = client.ExecuteSQLQueryReader(sqlString, nopagingOptions);
				}

				bool ItemMoreRemove = false;
				int countRecs = 1;

				StringBuilder sb = new StringBuilder();

				sb.Append("[");

				// The ViewFlow link prefix is built once per request, and each row appends its
				// ProcessInstanceID.
				var url = ControlPackBase.GetUrlFromEnvironmentField(context.Request.Url.Scheme) + "/ViewFlow/ViewFlow.aspx?ProcessID=";

				//begin loop
				while (reader.Read())
				{
					// countRecs starts at 1, so row pageSize + 1 only sets ItemMoreRemove and is
					// not written.
					if ((usePaging == true && countRecs > pageSize))
					{
						ItemMoreRemove = true;
						break;
					}

					// Only whole days, hours, minutes and seconds are shown, so 3661.5 seconds is
					// shown as 00:01:01:01.
					double doubleDuration = double.Parse(reader["Duration"].ToString());

					TimeSpan tsDuration = TimeSpan.FromSeconds(doubleDuration);

					string stringDuration = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", tsDuration.Days, tsDuration.Hours, tsDuration.Minutes, tsDuration.Seconds);

					// The finish time is not read from the row. It is StartDate plus Duration
					// seconds, converted to UTC like the start, so a 09:00 start with 5400 seconds
					// gives 10:30 before conversion.
					DateTime finishDate = DateTime.Parse(reader["StartDate"].ToString());
					DateTime finishDateUTC = DateTime.Parse(reader["StartDate"].ToString());

					TimeZoneInfo userTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(info.Id);
					DateTime startDateUTC = TimeZoneInfo.ConvertTimeToUtc(finishDateUTC, userTimeZoneInfo);

					finishDate = finishDate.AddSeconds(doubleDuration);

					finishDate = TimeZoneInfo.ConvertTimeToUtc(finishDate, userTimeZoneInfo);

					string strfinishDate = finishDate.ToShortDateString();

					// Rows whose Status contains "Active" get an empty FinishDate. Other rows use
					// the MM/dd/yyyy HH:mm:ss form, so the ToShortDateString value above is always
					// replaced.
					if (reader["Status"].ToString().Contains("Active"))
						strfinishDate = string.Empty;
					else
						strfinishDate = finishDate.ToString(@"MM/dd/yyyy HH:mm:ss");

					sb.Append("{");
					sb.AppendFormat("\"ProcInstID\":\"{0}\",", reader["ProcessInstanceID"]);
					sb.AppendFormat("\"ProcName\":\"{0}\",", HttpUtility.JavaScriptStringEncode(reader["ProcName"].ToString()));
					sb.AppendFormat("\"ProcFullName\":\"{0}\",", HttpUtility.JavaScriptStringEncode(reader["ProcFullName"].ToString()));
					// The originator's display name is shown when present, with a fallback to the
					// raw originator, which is also sent as ProcOriginatorFQN.
					sb.AppendFormat("\"ProcOriginator\":\"{0}\",", HttpUtility.JavaScriptStringEncode(reader["ProcessInstanceOriginatorDisplay"].ToString() == string.Empty ? reader["ProcessInstanceOriginator"].ToString() : reader["ProcessInstanceOriginatorDisplay"].ToString()));
					sb.AppendFormat("\"ProcOriginatorFQN\":\"{0}\",", HttpUtility.JavaScriptStringEncode(reader["ProcessInstanceOriginator"].ToString()));
					sb.AppendFormat("\"Folio\":\"{0}\",", HttpUtility.JavaScriptStringEncode(reader["ProcessInstanceFolio"].ToString()));
					sb.AppendFormat("\"StartDate\":\"{0}\",", startDateUTC.ToString(@"MM/dd/yyyy HH:mm:ss"));
					sb.AppendFormat("\"FinishDate\":\"{0}\",", strfinishDate);
					sb.AppendFormat("\"Status\":\"{0}\",", reader["Status"]);
					// ActName is always an empty string in this grid.
					sb.AppendFormat("\"ActName\":\"{0}\",", string.Empty);
					sb.AppendFormat("\"Priority\":\"{0}\",", reader["Priority"]);
					sb.AppendFormat("\"Duration\":\"{0}\",", stringDuration);
					sb.AppendFormat("\"Version\":\"{0}\",", reader["ProcessVersion"]);
					sb.AppendFormat("\"ViewFlow\":\"{0}\"", HttpUtility.JavaScriptStringEncode(url + reader["ProcessInstanceID"].ToString()));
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

				// The page count rounds up. For example, int.MaxValue / 10 is 214748364 with
				// remainder 7, so 214748365 is sent. A pageSize of 0 throws DivideByZeroException
				// and its message is written.
				if (pageCount == -1 && itemSize == -1)
				{
					pageCount = (int.MaxValue / pageSize) + ((int.MaxValue % pageSize == 0) ? 0 : 1);
					itemSize = int.MaxValue;
				}

				sb.Replace("[ITEMCOUNT]", "\"" + itemSize + "\"");
				sb.Replace("[PAGECOUNT]", "\"" + pageCount + "\"");
				sb.Replace("[HASNEXTPAGE]", "\"" + ItemMoreRemove.ToString() + "\"");

				// An empty processfullname writes [] even when rows were read. A null
				// processfullname is not equal to string.Empty and returns the built array.
				context.Response.Write(processfullname == string.Empty ? "[]" : sb.ToString());
			}
			catch (Exception ex)
			{
				// Errors are written as plain message text, not JSON, preferring the inner
				// exception's message.
				context.Response.Write(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
			}
			// The connection is closed after success or a caught exception. An exception thrown
			// after the client is created but before the try skips this close.
			if (client.Connection != null)
			{
				client.Connection.Close();
				client.Connection.Dispose();
			}
		}

		#endregion
	}
}
