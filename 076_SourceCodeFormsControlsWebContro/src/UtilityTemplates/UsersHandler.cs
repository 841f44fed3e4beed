/*
 * Serves AJAX POST requests for user, group and label lists and writes them back as hand-built
 * JSON arrays. ProcessRequest reads action, label, filterToken and textFilter from the posted
 * form, stores the two filter values in fields and dispatches on action. GetUsers and GetGroups
 * then read those fields to choose between a filtered SmartObject list call and a SQL query scoped
 * to a label. Each writer appends one object per row followed by a comma, strips the last comma
 * and closes the array.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    [ClientAjaxHandler("UsersHandler.sdk")]
    internal class UsersHandler : IHttpHandler
    {
        /// <summary>
        /// Set from the posted form on every request and read later by GetUsers and GetGroups, so
        /// they must be assigned before either runs. A null token selects the unfiltered SQL path.
        /// </summary>
        public string filterToken;
        public string textFilter;

        /// <summary>
        /// Returning false keeps ASP.NET from reusing an instance, so the per-request filter fields
        /// are never shared between requests.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var nameValueCollection = context.Request.Form;
            var action = nameValueCollection["action"];
            var labelName = nameValueCollection["label"];

            filterToken = nameValueCollection["filterToken"];
            textFilter = nameValueCollection["textFilter"];

            // The action is matched case-insensitively; an unknown or missing action falls back to
            // the combined users-and-groups list.
            if (action != null)
                switch (action.ToUpperInvariant())
                {
                    case "GETLABELS":
                        GenerateLabelsData(context);
                        break;
                    case "GETGROUPS":
                        GenerateGroupsData(context, labelName);
                        break;
                    case "GETUSERS":
                        GenerateUsersData(context, labelName);
                        break;
                    default:
                        GenerateAllData(context, labelName);
                        break;
                }
            else
            {
                GenerateAllData(context, labelName);
            }
        }

        private void GenerateLabelsData(HttpContext context)
        {
            var results = ConnectionClass.GetSmartObjectClient().ExecuteSQLQueryDataTable("SELECT * FROM UMLabel.Get_Labels");

            var responseText = new StringBuilder();
            responseText.Append("[");

            foreach (DataRow row in results.Rows)
            {
                responseText.Append("{");

                // Only the first column of each label row is sent, under Name.
                responseText.AppendFormat("\"Name\":\"{0}\"", JsonText(row[0]));

                responseText.Append("},");
            }

            // With no rows, the builder holds only the opening bracket, so nothing is removed and
            // the response is []. With rows, the last character is the trailing comma, so
            // [{"Name":"a"}, becomes [{"Name":"a"}].
            if (responseText.Length > 2)
                responseText.Remove(responseText.Length - 1, 1);
            responseText.Append("]");
            context.Response.Write(responseText.ToString());
        }

        private void GenerateGroupsData(HttpContext context, string label)
        {
            var results = GetGroups(label);

            var responseText = new StringBuilder();
            responseText.Append("[");
            // Any exception while reading rows is caught here, and the response is still closed
            // and written with whatever text was appended before it.
            try
            {
                foreach (DataRow row in results.Rows)
                {
                    // DisplayName uses the part after the first backslash of column 2, so x\y
                    // gives y and x\y\z also gives y; a name without a backslash is used whole.
                    var splitName = row[2].ToString().Split('\\');

                    responseText.Append("{");
                    responseText.AppendFormat("\"FQN\":\"{0}\",", JsonText(row[0]));
                    responseText.AppendFormat("\"Name\":\"{0}\",", JsonText(row[1]));
                    responseText.AppendFormat("\"Description\":\"{0}\",", JsonText(row[3]));
                    responseText.AppendFormat("\"DisplayName\":\"{0}\",", JsonText(splitName.Length > 1 ? splitName[1] : splitName[0]));
                    responseText.AppendFormat("\"Email\":\"{0}\",", JsonText(row[4]));
                    // Groups carry no manager or SID, so both fields are sent as empty strings to
                    // keep the same object shape as users.
                    responseText.AppendFormat("\"Manager\":\"{0}\",", string.Empty);
                    responseText.AppendFormat("\"ObjectSID\":\"{0}\"", string.Empty);
                    responseText.Append("},");
                }
            }
            catch
            {
            }

            if (responseText.Length > 2)
                responseText.Remove(responseText.Length - 1, 1);

            responseText.Append("]");
            context.Response.Write(responseText.ToString());
        }

        private DataTable GetGroups(string label)
        {
            var currentuser = ConnectionClass.GetCurrentUser();

            // When the client sends the literal string null as label and a current user is known,
            // the text before the first colon of that user is used, so x:y becomes x. Otherwise
            // the label itself is used, even when it is absent from the form.
            if (currentuser != null && currentuser != string.Empty && label == "null")
                currentuser = currentuser.Split(':')[0];
            else
                currentuser = label;

            var client = ConnectionClass.GetSmartObjectClient();

            var results = new DataTable();

            var obj = client.GetSmartObject("UMGroup");

            var prop = new PropertyExpression("GroupName", PropertyType.Text);
            var val = new ValueExpression(textFilter, PropertyType.Text);

            // The label scopes the SmartObject list call through its parameter, which is named
            // LabelName here but Label_Name on the user SmartObject.
            obj.ListMethods["GetGroups"].Parameters["LabelName"].Value = currentuser;

            obj.MethodToExecute = "GetGroups";

            // A token outside the four listed leaves no filter set, but the list call still runs
            // with only the label parameter.
            if (this.filterToken != null)
            {
                switch (filterToken.ToUpperInvariant())
                {
                    case "EQUALTO":
                        obj.ListMethods["GetGroups"].Filter = new Equals(prop, val);
                        break;
                    case "CONTAINS":
                        obj.ListMethods["GetGroups"].Filter = new Contains(prop, val);
                        break;
                    case "STARTSWITH":
                        obj.ListMethods["GetGroups"].Filter = new StartsWith(prop, val);
                        break;
                    case "ENDSWITH":
                        obj.ListMethods["GetGroups"].Filter = new EndsWith(prop, val);
                        break;
                }
                results = client.ExecuteListDataTable(obj);
            }
            else
            {
                // Single quotes in the label are doubled before it goes into the SQL literal. A
                // null label becomes an empty literal because string concatenation treats null as
                // empty.
                results = client.ExecuteSQLQueryDataTable("SELECT * FROM UMGroup.GetGroups HAVING Label_Name = '" + EscapeSqlLiteral(currentuser) + "'");
            }

            return results;
        }

        private void GenerateUsersData(HttpContext context, string label)
        {
            var results = GetUsers(label);

            var responseText = new StringBuilder();
            responseText.Append("[");

            foreach (DataRow row in results.Rows)
            {
                responseText.Append("{");
                responseText.AppendFormat("\"FQN\":\"{0}\",", JsonText(row[0]));
                responseText.AppendFormat("\"Name\":\"{0}\",", JsonText(row[1]));
                responseText.AppendFormat("\"Description\":\"{0}\",", JsonText(row[2]));
                responseText.AppendFormat("\"DisplayName\":\"{0}\",", JsonText(row[3]));
                responseText.AppendFormat("\"Email\":\"{0}\",", JsonText(row[4]));
                responseText.AppendFormat("\"Manager\":\"{0}\",", JsonText(row[5]));
                responseText.AppendFormat("\"ObjectSID\":\"{0}\"", JsonText(row[6]));
                responseText.Append("},");
            }

            if (responseText.Length > 2)
            {
                responseText.Remove(responseText.Length - 1, 1);
            }

            responseText.Append("]");
            context.Response.Write(responseText.ToString());
        }

        private DataTable GetUsers(string label)
        {
            var currentuser = ConnectionClass.GetCurrentUser();

            if (currentuser != null && currentuser != string.Empty && label == "null")
                currentuser = currentuser.Split(':')[0];
            else
                currentuser = label;

            var client = ConnectionClass.GetSmartObjectClient();
            var results = new DataTable();
            var obj = client.GetSmartObject("UMUser");
            var dispname = new PropertyExpression("DisplayName", PropertyType.Text);
            var val = new ValueExpression(textFilter, PropertyType.Text);

            obj.ListMethods["Get_Users"].Parameters["Label_Name"].Value = currentuser;
            obj.MethodToExecute = "Get_Users";

            // Unlike GetGroups, a filter is applied here only when textFilter is also non-empty;
            // otherwise the SQL path runs.
            if (filterToken != null && textFilter.Length > 0)
            {
                switch (filterToken.ToUpperInvariant())
                {
                    case "EQUALTO":
                        obj.ListMethods["Get_Users"].Filter = new Equals(dispname, val);
                        break;
                    case "CONTAINS":
                        obj.ListMethods["Get_Users"].Filter = new Contains(dispname, val);
                        break;
                    case "STARTSWITH":
                        obj.ListMethods["Get_Users"].Filter = new StartsWith(dispname, val);
                        break;
                    case "ENDSWITH":
                        obj.ListMethods["Get_Users"].Filter = new EndsWith(dispname, val);
                        break;
                }
                results = client.ExecuteListDataTable(obj);
            }
            else
            {
                results = client.ExecuteSQLQueryDataTable("SELECT * FROM UMUser.Get_Users HAVING Label_Name = '" + EscapeSqlLiteral(currentuser) + "'");

                // On the SQL path, the forms client's current user is appended as an extra row
                // with an empty SID, even if the query already returned that user, so the list can
                // contain it twice. The row fills the first seven columns of the query result.
                var newRow = results.NewRow();
                newRow[0] = ConnectionClass.GetFormsClient().User.FQN;
                newRow[1] = ConnectionClass.GetFormsClient().User.Name;
                newRow[2] = ConnectionClass.GetFormsClient().User.Description;
                newRow[3] = ConnectionClass.GetFormsClient().User.DisplayName;
                newRow[4] = ConnectionClass.GetFormsClient().User.Email;
                newRow[5] = ConnectionClass.GetFormsClient().User.Manager;
                newRow[6] = string.Empty;

                results.Rows.Add(newRow);
            }

            return results;
        }

        /// <summary>
        /// Users come first, then groups, all in one array; only one trailing comma is removed,
        /// after both loops.
        /// </summary>
        private void GenerateAllData(HttpContext context, string label)
        {
            var results = GetUsers(label);

            var responseText = new StringBuilder();
            responseText.Append("[");

            foreach (DataRow row in results.Rows)
            {
                responseText.Append("{");
                responseText.AppendFormat("\"FQN\":\"{0}\",", JsonText(row[0]));
                responseText.AppendFormat("\"Name\":\"{0}\",", JsonText(row[1]));
                responseText.AppendFormat("\"Description\":\"{0}\",", JsonText(row[2]));
                responseText.AppendFormat("\"DisplayName\":\"{0}\",", JsonText(row[3]));
                responseText.AppendFormat("\"Email\":\"{0}\",", JsonText(row[4]));
                responseText.AppendFormat("\"Manager\":\"{0}\",", JsonText(row[5]));
                responseText.AppendFormat("\"ObjectSID\":\"{0}\"", JsonText(row[6]));
                responseText.Append("},");
            }

            var groupresults = GetGroups(label);

            foreach (DataRow row in groupresults.Rows)
            {
                var splitName = row[2].ToString().Split('\\');

                responseText.Append("{");
                // Group FQNs get a [Group] suffix, so abc is sent as abc[Group], which sets them
                // apart from user entries in the mixed list.
                responseText.AppendFormat("\"FQN\":\"{0}\",", JsonText(row[0] + "[Group]"));
                responseText.AppendFormat("\"Name\":\"{0}\",", JsonText(row[1]));
                responseText.AppendFormat("\"Description\":\"{0}\",", JsonText(row[3]));
                responseText.AppendFormat("\"DisplayName\":\"{0}\",", JsonText(splitName.Length > 1 ? splitName[1] : splitName[0]));
                responseText.AppendFormat("\"Email\":\"{0}\",", JsonText(row[4]));
                responseText.AppendFormat("\"Manager\":\"{0}\",", string.Empty);
                responseText.AppendFormat("\"ObjectSID\":\"{0}\"", string.Empty);
                responseText.Append("},");
            }

            if (responseText.Length > 2)
            {
                responseText.Remove(responseText.Length - 1, 1);
            }

            responseText.Append("]");
            context.Response.Write(responseText.ToString());
        }

        /// <summary>
        /// Doubles each single quote, so a'b becomes a''b and the value stays inside a quoted SQL
        /// string; null passes through as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Database nulls and null become an empty string through Convert.ToString.
        /// JavaScriptStringEncode then escapes quotes, backslashes and control characters without
        /// adding surrounding quotes, which the callers write themselves.
        /// </summary>
        internal static string JsonText(object value)
        {
            return HttpUtility.JavaScriptStringEncode(Convert.ToString(value));
        }
    }
}
