/*
 * Answers a grid request with the item references stored in process-instance XML, one JSON object
 * per item. GetResults picks one of three queries on Process_XML. When paging, it asks for
 * pageSize + 1 rows, so an extra row shows that a next page exists. Each row's XML goes through
 * GetCollectionFromXML into a table shaped by createDTSchema. An instance with no items still
 * yields one blank object. Count, page count and next-page placeholders are filled after the loop,
 * any failure writes "[]", and the reader is closed in the finally block.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Web;
using System.Xml.Linq;

using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Grids
{
	[ClientAjaxHandler("WorkflowReferencesHandler.sdk")]
	class WorkflowReferencesHandler : IHttpHandler
	{
		public bool IsReusable { get { return true; } }

		public void ProcessRequest(HttpContext context)
		{
			#region Request Variables
			NameValueCollection formVariables = context.Request.Form;
			string procInstanceID = formVariables["procinstanceid"];
			string fullProcName = formVariables["fullprocname"];
			// These parses run before the try block, so a missing or malformed paging field fails
			// the request before anything is written.
			int curIndex = int.Parse(formVariables["curPageIndex"]);
			int newIndex = int.Parse(formVariables["newPageIndex"]);
            int pageSize = int.Parse(formVariables["pageSize"]);
            bool usePaging = bool.Parse(formVariables["usePaging"]);
			#endregion

			// "-1" stands for no single instance, letting GetResults filter by process name or
			// return everything.
			if (string.IsNullOrEmpty(procInstanceID))
			{
				procInstanceID = "-1";
			}

			SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();
			SmartObjectReader row = null;

            try
            {
                row = GetResults(server, procInstanceID, fullProcName, curIndex, pageSize, usePaging);
				bool hasNextPage = false;
				// Counting starts at 1. With pageSize 10, rows 1–10 are written, and the 11th row
				// only sets hasNextPage and stops the loop.
				int count = 1;
				StringBuilder sb = new StringBuilder();
				sb.Append("[");
				while (row.Read())
				{
					if (usePaging)
					{
						if (count > pageSize)
						{
							hasNextPage = true;
							break;
						}
					}

					// XML that fails to parse throws out of GetCollectionFromXML, which sends the
					// whole response to the catch and "[]".
					DataTable collection = GetCollectionFromXML(row["XML"].ToString());
					if (collection.Rows.Count > 0)
					{
						for (int i = 0; i < collection.Rows.Count; i++)
						{
							sb.Append("{");
							sb.AppendFormat("\"Name\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(collection.Rows[i]["objectName"]));
							sb.AppendFormat(",\"DisplayName\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(collection.Rows[i]["displayName"]));
							// DataRow lookup by name falls back to a case-insensitive match, so
							// "value1" reads the Value1 column.
							sb.AppendFormat(",\"Value1\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(collection.Rows[i]["value1"]));
							sb.AppendFormat(",\"Value2\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(collection.Rows[i]["value2"]));
							sb.AppendFormat(",\"Value3\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(collection.Rows[i]["value3"]));
							sb.AppendFormat(",\"SMOMethodType\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(collection.Rows[i]["methodType"]));
							sb.AppendFormat(",\"Properties\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(collection.Rows[i]["Properties"]));
							sb.AppendFormat(",\"Parameters\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(collection.Rows[i]["Parameters"]));
							sb.AppendFormat(",\"ProcessInstanceID\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(row["ProcessInstanceID"]));
							sb.Append(",\"count\":[ITEMCOUNT]");
							sb.Append(",\"pagecount\":[PAGECOUNT]");
							sb.Append(",\"hasNextPage\":[HASNEXTPAGE]");
							sb.Append("},");
						}
					}
					else
					{
						// An instance whose XML yields no items still gets one row with empty
						// fields, so the instance id appears in the grid.
						sb.Append("{");
						sb.AppendFormat("\"Name\":\"{0}\"", "");
						sb.AppendFormat(",\"DisplayName\":\"{0}\"", "");
						sb.AppendFormat(",\"Value1\":\"{0}\"", "");
						sb.AppendFormat(",\"Value2\":\"{0}\"", "");
						sb.AppendFormat(",\"Value3\":\"{0}\"", "");
						sb.AppendFormat(",\"SMOMethodType\":\"{0}\"", "");
						sb.AppendFormat(",\"Properties\":\"{0}\"", "");
						sb.AppendFormat(",\"Parameters\":\"{0}\"", "");
						sb.AppendFormat(",\"ProcessInstanceID\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(row["ProcessInstanceID"]));
						sb.Append(",\"count\":[ITEMCOUNT]");
						sb.Append(",\"pagecount\":[PAGECOUNT]");
						sb.Append(",\"hasNextPage\":[HASNEXTPAGE]");
						sb.Append("},");
					}
					count++;
				}
				// Only a builder longer than "[" has a trailing comma to trim.
				if(sb.Length > 2)
					sb.Remove(sb.Length - 1, 1);
				sb.Append("]");
				// Values are escaped as they are written, so the filled placeholders are not
				// touched by that escaping.
				sb.Replace("[ITEMCOUNT]", "\"" + int.MaxValue + "\"");
                // The count is the fixed int.MaxValue rather than a real total, and the page count
                // derives from it, e.g. pageSize 10 gives 214748364. A pageSize of 0 divides by
                // zero and ends in "[]".
                sb.Replace("[PAGECOUNT]", "\"" + int.MaxValue / pageSize + "\"");
				sb.Replace("[HASNEXTPAGE]", "\"" + hasNextPage.ToString() + "\"");

				context.Response.Write(sb.ToString());
            }
            catch
            {
                context.Response.Write("[]");
            }
            finally
            {
                // row is null when GetResults threw, so only a reader that was actually opened is
                // closed.
                if (row != null)
                    row.Close();
            }
		}

		/// <summary>
		/// Expects an itemReferences root whose children each carry a displayName attribute,
		/// settings/method fields, and items/item properties and parameters. An error after parsing
		/// returns the rows already collected.
		/// </summary>
		private DataTable GetCollectionFromXML(string xmlstring)
		{
			DataTable itemCollection = createDTSchema();

			XDocument xdoc = XDocument.Parse(xmlstring);

			try
			{
				foreach (var u in xdoc.Element("itemReferences").Elements())
				{
					DataRow itemRow = itemCollection.NewRow();
					// A missing displayName attribute throws into the outer catch, so this item
					// and all later items are dropped.
					itemRow["displayName"] = u.Attribute("displayName").Value;
					foreach (var v in u.Element("settings").Element("method").Elements())
					{
						if (v.Name == "objectName")
							itemRow["objectName"] = v.Value;
						if (v.Name == "methodName")
							itemRow["methodName"] = v.Value;
						if (v.Name == "methodType")
							itemRow["methodType"] = v.Value;
					}

                    // Columns never assigned hold DBNull, whose text is "", so the method name is
                    // replaced only when both names were actually read. The replacement is what
                    // ControlHelper returns for the method and object names.
                    if (ControlHelper.ObfuscateMethodNames && (itemRow["objectName"] != null) && (itemRow["objectName"].ToString() != "") && (itemRow["methodName"] != null) && (itemRow["methodName"].ToString() != ""))
                    {
                        string mname = itemRow["methodName"].ToString();
                        mname = ControlHelper.EncryptSmartObjectMethodName(mname, itemRow["objectName"].ToString());
                        itemRow["methodName"] = mname;
                    }

					int x = 1;

					// Properties starts with the method entry and gains name:value pairs, e.g.
					// "method:Load;ID:5;", and the trailing ';' is trimmed below.
					itemRow["Properties"] = "method:" + itemRow["methodName"] + ";";
					itemRow["Parameters"] = "";

					// A missing items, item, properties or parameters element ends collection
					// here, but the row is still added. Properties are read first, so if they are
					// missing the parameters are not read either.
					try
					{
						foreach (var w in u.Element("items").Element("item").Element("properties").Elements())
						{
							itemRow["value" + x] = w.Value;
                            itemRow["Properties"] += w.Attribute("name").Value + ":" + w.Value + ";";
						}
						foreach (var w in u.Element("items").Element("item").Element("parameters").Elements())
						{
							itemRow["value" + x] = w.Value;
                            itemRow["Parameters"] += w.Attribute("name").Value + ":" + w.Value + ";";
						}
					}
					catch { }
					// Only a non-empty value is trimmed; Parameters stays "" when no parameter was
					// read.
					if(itemRow["Properties"].ToString().Length > 0) itemRow["Properties"] = itemRow["Properties"].ToString().Substring(0, itemRow["Properties"].ToString().Length - 1);
					if(itemRow["Parameters"].ToString().Length > 0) itemRow["Parameters"] = itemRow["Parameters"].ToString().Substring(0, itemRow["Parameters"].ToString().Length - 1);
					
					itemCollection.Rows.Add(itemRow);
				}
				return itemCollection;
			}
			catch
			{
				return itemCollection;
			}
		}

		/// <summary>
		/// All columns are untyped, so they hold strings; the Value columns start with a capital V.
		/// </summary>
		private DataTable createDTSchema()
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("objectName");
			dt.Columns.Add("displayName");
			dt.Columns.Add("methodName");
			dt.Columns.Add("methodType");
			dt.Columns.Add("Value1");
			dt.Columns.Add("Value2");
			dt.Columns.Add("Value3");
            dt.Columns.Add("Properties");
            dt.Columns.Add("Parameters");
			return dt;
		}

        /// <summary>
        /// When paging, reading starts at curIndex and asks for one row more than the page size;
        /// otherwise the reader is not limited. Three cases: all processes and no instance, named
        /// processes, or one numeric instance id, where a non-numeric id throws inside the caller's
        /// try.
        /// </summary>
        private SmartObjectReader GetResults(SmartObjectClientServer client, string procid, string fullprocname, int curIndex, int pagesize, bool usePaging)
        {
			var opts = new ExecuteSQLQueryReaderOptions
			{
				OmitRecordsAffected = true,
				StartRecord = curIndex,
				MaxRecords = pagesize + 1
			};
			var noPagingOptions = new ExecuteSQLQueryReaderOptions
			{
				OmitRecordsAffected = true
			};
			SmartObjectReader reader;
			string sql = string.Empty;
			if(procid == "-1" && fullprocname == "(All)") {
				sql = string.Format("SELECT XMLValue as 'XML', ProcessInstanceID FROM Process_XML");
			} else if (procid == "-1"){
				sql = string.Format("SELECT XMLValue as 'XML', ProcessInstanceID FROM Process_XML where processname in ({0})", formatprocs(fullprocname));
			}else{
				sql = string.Format("SELECT XMLValue as 'XML', ProcessInstanceID FROM Process_XML where processinstanceid  = {0}", int.Parse(procid));	
			}

			if (usePaging) {
				reader = client.ExecuteSQLQueryReader(sql, opts);
            } else {
				reader = client.ExecuteSQLQueryReader(sql, noPagingOptions);
            }
			return reader;
		}
		/// <summary>
		/// "A\P1;A\P2" becomes "'A\P1','A\P2'" for the IN list, with single quotes doubled; an
		/// empty input becomes "''".
		/// </summary>
		private string formatprocs(string fullprocname)
		{
			string[] procs = fullprocname.Split(';');
			StringBuilder sb = new StringBuilder();
			foreach (var proc in procs)
			{
				sb.Append("'" + proc.Replace("'", "''") + "',");
			}
			return sb.ToString().Substring(0, sb.Length - 1);
		}
	}
}
