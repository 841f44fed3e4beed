/*
 * Returns a JSON array describing the users named in a posted comma-separated list of delegates.
 * GetUsers looks up each name through the UMUser SmartObject and collects the results into a
 * seven-column DataTable. ProcessRequest then walks the rows and builds one JSON object per row by
 * hand, escaping every value. The two methods share column positions, so row[0] to row[6] must
 * stay in the same order in both.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Collections.Specialized;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web.ControlPack.PickerCollection
{
    [ClientAjaxHandler("PickerCollectionDelegatedUserList.sdk")]
    class DelegatedUserProvider : IHttpHandler
    {
        /// <summary>
        /// Returning false makes ASP.NET create a fresh handler for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            NameValueCollection nvCollection = context.Request.Form;

            string fQN = nvCollection["name"];
            string value = nvCollection["label"];
            string delegates = nvCollection["delegates"];

            DataTable table = GetUsers(delegates);

            var sb = new StringBuilder();
            sb.Append("[");
            foreach (DataRow row in table.Rows)
            {
                sb.Append("{");
                sb.AppendFormat("\"FQN\":\"{0}\",", JsonValue(row[0]));
                sb.AppendFormat("\"Name\":\"{0}\",", JsonValue(row[1]));
                sb.AppendFormat("\"Description\":\"{0}\",", JsonValue(row[2]));
                sb.AppendFormat("\"DisplayName\":\"{0}\",", JsonValue(row[3]));
                sb.AppendFormat("\"Email\":\"{0}\",", JsonValue(row[4]));
                sb.AppendFormat("\"Manager\":\"{0}\",", JsonValue(row[5]));
                sb.AppendFormat("\"ObjectSID\":\"{0}\"", JsonValue(row[6]));
                sb.Append("},");
            }

            if (sb.Length > 2)   // Remove the trailing comma after the last written row.
                sb.Remove(sb.Length - 1, 1);

            // For an empty table the output is "[]", because only "[" was written and the length
            // check above skips the removal.
            sb.Append("]");

            context.Response.SetNoCaching();
            context.Response.Write(sb.ToString());
        }

        /// <summary>
        /// Converts a cell to text and escapes it for a JSON string literal, so quotes and
        /// backslashes in a name or description cannot break the array.
        /// </summary>
        private static string JsonValue(object value)
        {
            return HttpUtility.JavaScriptStringEncode(Convert.ToString(value));
        }

        private DataTable GetUsers(string delegates)
        {
            // Each comma-separated entry, including an empty one, triggers its own lookup and adds
            // a row. Entries are not trimmed or de-duplicated, so a repeated name yields a
            // repeated row.
            var users = delegates.Split(',');
            SmartObjectClientServer connection = ConnectionClass.GetSmartObjectClient();

            var table = new DataTable();
            table.Columns.Add("FQN");
            table.Columns.Add("Name");
            table.Columns.Add("Description");
            table.Columns.Add("DisplayName");
            table.Columns.Add("Email");
            table.Columns.Add("Manager");
            table.Columns.Add("ObjectSID");

            // The same SmartObject instance is reused for every user: set the input FQN, select
            // the method, execute, then copy the returned properties into the row before the next
            // pass overwrites them.
            SmartObject smartObject = connection.GetSmartObject("UMUser");
            for (int count = 0; count < users.Length; count++)
            {
                smartObject.Methods["Get_User_Details"].InputProperties["FQN"].Value = users[count];
                smartObject.MethodToExecute = "Get_User_Details";
                connection.ExecuteScalar(smartObject);

                DataRow row = table.NewRow();
                ConnectionClass.GetFormsClient();

                row[0] = smartObject.Properties["FQN"].Value;
                row[1] = smartObject.Properties["Name"].Value;
                row[2] = smartObject.Properties["Description"].Value;
                row[3] = smartObject.Properties["DisplayName"].Value;
                row[4] = smartObject.Properties["Email"].Value;
                row[5] = smartObject.Properties["Manager"].Value;
                row[6] = smartObject.Properties["ObjectSID"].Value;

                table.Rows.Add(row);
            }
            return table;
        }
    }
}
