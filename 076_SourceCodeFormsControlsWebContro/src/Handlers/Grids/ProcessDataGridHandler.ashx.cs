/*
 * Serves a paged JSON array of process data rows (name, value and process instance id) for a grid,
 * read from the Process_Data table through a SmartObject SQL query. ProcessRequest parses the
 * paging fields from the posted form, gets a reader from GetResults and writes one object per row.
 * Placeholder tokens for count, page count and the next-page flag are filled in after the loop,
 * once it is known whether an extra row came back. FormatSqlNumber keeps the instance id numeric
 * before it enters the query text, and any exception inside the try produces an empty array.
 */
using System;
using System.Text;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Globalization;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Grids
{
	using SDK.Attributes;
	using System.Data.Common;

	[ClientAjaxHandler("ProcessDataGridHandler.sdk")]
	class ProcessDataGridHandler : IHttpHandler
	{
		#region IHttpHandler Members

		/// <summary>
		/// Returning true lets ASP.NET reuse one instance for many requests, which works because
		/// the class has no fields and all state is local to ProcessRequest.
		/// </summary>
		public bool IsReusable
		{
			get { return true; }
		}

		/// <summary>
		/// Example of HOW TO SMART OBJECT CALL
		/// </summary>
		/// <param name="context"></param>
		public void ProcessRequest(HttpContext context)
		{
			NameValueCollection form = context.Request.Form;

			string procid = form["procinstanceid"];
			// These parses run before the try, so a missing or non-numeric paging field throws to
			// the host instead of producing [].
			int curpageIndex = int.Parse(form["curPageIndex"]);
			int newpageIndex = int.Parse(form["newPageIndex"]);
			int pageSize = int.Parse(form["pageSize"]);

			bool usepaging = bool.Parse(form["usePaging"]);

			SourceCode.SmartObjects.Client.SmartObjectClientServer client = Forms.Controls.Web.Utilities.ConnectionClass.GetSmartObjectClient();

			SourceCode.SmartObjects.Client.SmartObjectReader reader = null;

			try
			{
				reader = this.GetResults(client, procid, curpageIndex, pageSize, usepaging);
				bool ItemRemove = false;
				int countRecs = 1;


				StringBuilder sb = new StringBuilder();

				sb.Append("[");

				int count = 0;
				while (reader.Read())
				{
					// GetResults asks for pageSize + 1 records when paging. Reaching that extra
					// record means another page exists. For example, with pageSize 10 and 11 rows
					// returned, 10 objects are written and hasNextPage is True.
					if ((usepaging == true && countRecs > pageSize))
					{
						ItemRemove = true;
						break;
					}

					++count;
					sb.Append("{");
					sb.AppendFormat("\"ProcInstID\":\"{0}\",", HttpUtility.JavaScriptStringEncode(Convert.ToString(reader["ProcessInstanceID"])));
					sb.AppendFormat("\"Name\":\"{0}\",", HttpUtility.JavaScriptStringEncode(Convert.ToString(reader["Name"])));
					sb.AppendFormat("\"Value\":\"{0}\"", HttpUtility.JavaScriptStringEncode(Convert.ToString(reader["Value"])));
					// The totals are not known while streaming, so literal tokens are written into
					// each row and swapped for real values by the Replace calls after the loop.
					sb.Append(",\"count\":" + "[ITEMCOUNT]");
					sb.Append(",\"pagecount\":" + "[PAGECOUNT]");
					sb.Append(",\"hasNextPage\":" + "[HASNEXTPAGE]");
					sb.Append("},");

					countRecs++;
				}


				// This drops the comma after the last object. With no rows the builder holds only
				// "[" and is left unchanged, giving [].
				if (sb.Length > 2)
				{
					sb.Remove(sb.Length - 1, 1);
				}

				sb.Append("]");
				sb.Replace("[ITEMCOUNT]", "\"" + int.MaxValue + "\"");
				// The count is always int.MaxValue and the page count is int.MaxValue / pageSize,
				// for example 2147483647 / 10 = 214748364. A pageSize of 0 throws
				// DivideByZeroException, which the catch turns into [].
				sb.Replace("[PAGECOUNT]", "\"" + int.MaxValue / pageSize + "\"");
				// bool.ToString gives "True" or "False", so hasNextPage is sent as a capitalized
				// string, not a JSON boolean.
				sb.Replace("[HASNEXTPAGE]", "\"" + ItemRemove.ToString() + "\"");

				context.Response.Write(sb.ToString());
			}
			catch
			{
				context.Response.Write("[]");
			}
			finally
			{
				// reader is null only when GetResults threw. Otherwise it is closed whether the
				// rows were written or an exception was caught.
				if (reader != null)
				{
					reader.Close();
				}
			}

		}


		/// <summary>
		/// Get the results for the preview
		/// </summary>
		/// <param name="client"></param>
		/// <param name="procid"></param>
		/// <param name="curindex"></param>
		/// <param name="pagesize"></param>
		/// <param name="usePaing"></param>
		/// <returns></returns>
		private SourceCode.SmartObjects.Client.SmartObjectReader GetResults(SourceCode.SmartObjects.Client.SmartObjectClientServer client, string procid, int curindex, int pagesize, bool usePaing)
		{
			// StartRecord takes curPageIndex exactly as the client sent it. MaxRecords is one more
			// than the page size so the caller can detect that another page follows.
			var pagingOptions = new SourceCode.SmartObjects.Client.ExecuteSQLQueryReaderOptions()
			{
				OmitRecordsAffected = true,
				StartRecord = curindex,
				MaxRecords = pagesize + 1
			};

			var nopagingOptions = new SourceCode.SmartObjects.Client.ExecuteSQLQueryReaderOptions()
			{
				OmitRecordsAffected = true
			};

			SourceCode.SmartObjects.Client.SmartObjectReader reader;

			string sql = string.Empty;

			// The ids "-3" and "-1" read every Process_Data row with no filter. Any other value
			// must parse as a long.
			if (procid == "-3" || procid == "-1")
			{
				sql = string.Format("SELECT DataName As 'Name', DataValue As 'Value', ProcessInstanceID FROM Process_Data");
			}
			else
			{
				// FormatSqlNumber rejects non-integers with ArgumentException and writes the
				// number back in invariant form, so only an optional sign and digits reach the SQL
				// text.
				sql = string.Format("SELECT DataName As 'Name', DataValue As 'Value', ProcessInstanceID FROM Process_Data where processinstanceid  = {0}", FormatSqlNumber(procid));
			}

			if (usePaing)
			{
				reader = client.ExecuteSQLQueryReader(sql, pagingOptions);
			}
			else
			{
				reader = client.ExecuteSQLQueryReader(sql, nopagingOptions);
			}

			return reader;
		}

		private static string FormatSqlNumber(string value)
		{
			long number;
			// NumberStyles.Integer allows surrounding whitespace and a leading sign. For example,
			// " 42 " becomes "42", while "4.2" or "abc" throws.
			if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				throw new ArgumentException("Invalid numeric value.", "value");
			}
			return number.ToString(CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
