/*
 * Answers picker requests for labels, groups and users, choosing the branch from the posted
 * "action" field and writing a JSON array hand-built from DataTable rows. Group and user lookups
 * first resolve a label name: the posted label, or else the part of the current user name before
 * ':'. They then either call the UMGroup or UMUser list method with an optional name filter, or
 * run a plain SQL query when the filter text is empty. The filter comes from the filterToken and
 * textFilter fields, which ProcessRequest assigns before any lookup runs. In the combined listing,
 * group FQNs get a "[Group]" suffix, the marker that ActivityInstancesGridHandler.buildStringUsers
 * expands into group members.
 */
using System.Data;
using System.Text;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Pickers
{
    [ClientAjaxHandler("UsersHandler.sdk")]
    internal class UsersHandler : IHttpHandler
    {
        /// <summary>
        /// Not reusable: filterToken and textFilter are instance fields written on each request, so
        /// a fresh instance keeps one request's filter from reaching another.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Match mode for the name filter, compared case-insensitively against EQUALTO, CONTAINS,
        /// STARTSWITH and ENDSWITH; any other non-null value still runs the list method, only
        /// without a filter.
        /// </summary>
        public string filterToken;
        /// <summary>
        /// Value the filter compares against; only an empty string switches the lookups to the
        /// unfiltered SQL query.
        /// </summary>
        public string textFilter;

        public void ProcessRequest(HttpContext context)
        {
            var coll = context.Request.Form;
            var action = coll["action"];
            var label = coll["label"];
            filterToken = coll["filterToken"];
            textFilter = coll["textFilter"];
            if(action != null)
            {
                // Actions match case-insensitively; a missing or unrecognised action returns users
                // and groups together through GetAll.
                switch (action.ToUpperInvariant())
                {
                    case "GETLABELS":
                        GetLabels(context);
                        break;
                    case "GETGROUPS":
                        GetGroups(context, label);
                        break;
                    case "GETUSERS":
                        GetUsers(context, label);
                        break;
                    default:
                        GetAll(context, label);
                        break;
                }
            }
            else
            {
                GetAll(context, label);
            }
        }

        /// <summary>
        /// Emits [{"Name": ...}] using column 0 of each label row.
        /// </summary>
        private void GetLabels(HttpContext context)
        {
            var labelTbl = ConnectionClass.GetSmartObjectClient().ExecuteSQLQueryDataTable("SELECT * FROM UMLabel.Get_Labels");
            var objectStr = new StringBuilder();
            objectStr.Append("[");
            foreach (DataRow l in labelTbl.Rows)
            {
                objectStr.Append("{");
                objectStr.AppendFormat("\"Name\":\"{0}\"", l[0]);
                objectStr.Append("},");
            }
            if (objectStr.Length > 2)
            {
                objectStr.Remove(objectStr.Length - 1, 1);
            }
            objectStr.Append("]");

            // Label names do not go through JsonText, so backslashes are doubled across the whole
            // output, e.g. A\B becomes A\\B in the JSON text.
            objectStr.Replace(@"\", @"\\");
            context.Response.Write(objectStr.ToString());	
        }

        /// <summary>
        /// Maps group columns 0, 1, 3 and 4 to FQN, Name, Description and Email; Manager and
        /// ObjectSID are always empty here.
        /// </summary>
        private void GetGroups(HttpContext context, string label)
        {
            var tbl = GetGroups(label);
            var objectStr = new StringBuilder();
            objectStr.Append("[");
            try
            {
                foreach (DataRow w in tbl.Rows)
                {
                    // DisplayName is the part after the first backslash of column 2, e.g.
                    // "DOMAIN\Sales" gives "Sales"; with no backslash the whole value is used, and
                    // any later parts are dropped.
                    string[] groupNameSplits = w[2].ToString().Split('\\');
                    objectStr.Append("{");
                    objectStr.AppendFormat("\"FQN\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[0]));
                    objectStr.AppendFormat("\"Name\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[1]));
                    objectStr.AppendFormat("\"Description\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[3]));
                    objectStr.AppendFormat("\"DisplayName\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(groupNameSplits.Length > 1 ? groupNameSplits[1] : groupNameSplits[0]));
                    objectStr.AppendFormat("\"Email\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[4]));
                    objectStr.AppendFormat("\"Manager\":\"{0}\",", string.Empty);
                    objectStr.AppendFormat("\"ObjectSID\":\"{0}\"", string.Empty);
                    objectStr.Append("},");
                }
            }
            catch { 
                //do nothing
            }
            if (objectStr.Length > 2)
            {
                objectStr.Remove(objectStr.Length - 1, 1);
            }
            objectStr.Append("]");

            context.Response.Write(objectStr.ToString());
        }

        private DataTable GetGroups(string label)
        {
            //get all groups associated with selected label
            var currentUser = ConnectionClass.GetCurrentUser();
            // The default label is the text before the first ':' of the current user name, e.g.
            // "LBL:domain\ann" gives "LBL".
            string[] currentusersplits = currentUser.Split(':');
            currentUser = currentusersplits[0];
            // Only the literal string "null" keeps the default label; any other value, including
            // an absent field (null), replaces it.
            if(label != "null")
            {
                currentUser = label;
            }
                var client = ConnectionClass.GetSmartObjectClient();
                var tbl = new DataTable();

                SmartObject userManagementObject = client.GetSmartObject("UMGroup");
                var sProp = new PropertyExpression("GroupName", PropertyType.String);
                var sValue = new ValueExpression(textFilter, PropertyType.String);
                userManagementObject.ListMethods["GetGroups"].Parameters["LabelName"].Value = currentUser;
                userManagementObject.MethodToExecute = "GetGroups";
                // With a filter token and a non-empty text filter the list method runs with an
                // optional GroupName filter; an unknown token still runs it, just without a filter.
                if (filterToken != null && textFilter != string.Empty)
                {
                    switch (filterToken.ToUpperInvariant())
                    {
                        case "EQUALTO":
                            userManagementObject.ListMethods["GetGroups"].Filter = new Equals(sProp, sValue);
                            break;
                        case "CONTAINS":
                            userManagementObject.ListMethods["GetGroups"].Filter = new Contains(sProp, sValue);
                            break;
                        case "STARTSWITH":
                            userManagementObject.ListMethods["GetGroups"].Filter = new StartsWith(sProp, sValue);
                            break;
                        case "ENDSWITH":
                            userManagementObject.ListMethods["GetGroups"].Filter = new EndsWith(sProp, sValue);
                            break;
                    }
                    // The list method runs with the LabelName parameter and with whatever filter
                    // the switch assigned.
                    tbl = client.ExecuteListDataTable(userManagementObject);

                }
                else
                {
                    // Without filter text, the label's groups come from a SQL query that quotes
                    // the label through EscapeSqlValue.
                    tbl = client.ExecuteSQLQueryDataTable("SELECT * FROM UMGroup.GetGroups HAVING Label_Name = '" + EscapeSqlValue(currentUser) + "'");
                }
            return tbl;
        }

        /// <summary>
        /// Writes columns 0 to 6 of each user row, in order, as FQN, Name, Description,
        /// DisplayName, Email, Manager and ObjectSID.
        /// </summary>
        private void GetUsers(HttpContext context, string label)
        {
            var tbl = GetUsers(label);
            var objectStr = new StringBuilder();
            objectStr.Append("[");
            foreach (DataRow w in tbl.Rows)
            {
                objectStr.Append("{");
                objectStr.AppendFormat("\"FQN\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[0]));
                objectStr.AppendFormat("\"Name\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[1]));
                objectStr.AppendFormat("\"Description\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[2]));
                objectStr.AppendFormat("\"DisplayName\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[3]));
                objectStr.AppendFormat("\"Email\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[4]));
                objectStr.AppendFormat("\"Manager\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[5]));
                objectStr.AppendFormat("\"ObjectSID\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(w[6]));
                objectStr.Append("},");
            }
            if (objectStr.Length > 2)
            {
                objectStr.Remove(objectStr.Length - 1, 1);
            }
            objectStr.Append("]");

            context.Response.Write(objectStr.ToString());
        }

        /// <summary>
        /// Resolves the label the same way as GetGroups(string); the filter is tested against both
        /// DisplayName and Name, joined with Or, so a match on either returns the user.
        /// </summary>
        private DataTable GetUsers(string label)
        {
            //get all users associated with selected label
            var currentUser = ConnectionClass.GetCurrentUser();
            string[] splits = currentUser.Split(':');
            currentUser = splits[0];

            if (label != "null")
            {
                currentUser = label;
            }
            var client = ConnectionClass.GetSmartObjectClient();
            var tbl = new DataTable();
            SmartObject userManagementObject = client.GetSmartObject("UMUser");
            var sProp = new PropertyExpression("DisplayName", PropertyType.String);
            var sProp2 = new PropertyExpression("Name", PropertyType.String);
            var sValue = new ValueExpression(textFilter, PropertyType.String);
            userManagementObject.ListMethods["Get_Users"].Parameters["Label_Name"].Value = currentUser;
            userManagementObject.MethodToExecute = "Get_Users";
            if (filterToken != null && textFilter != string.Empty)
            {
                switch (filterToken.ToUpperInvariant())
                {
                    case "EQUALTO":
                        var pd = new Equals(sProp, sValue);
                        var pn = new Equals(sProp2, sValue);
                        userManagementObject.ListMethods["Get_Users"].Filter = new Or(pd, pn);
                        break;
                    case "CONTAINS":
                        var pdc = new Contains(sProp, sValue);
                        var pnc = new Contains(sProp2, sValue);
                        userManagementObject.ListMethods["Get_Users"].Filter = new Or(pdc, pnc);
                        break;
                    case "STARTSWITH":
                        var pdsw = new StartsWith(sProp, sValue);
                        var pnsw = new StartsWith(sProp2, sValue);
                        userManagementObject.ListMethods["Get_Users"].Filter = new Or(pdsw, pnsw);
                        break;
                    case "ENDSWITH":
                        var pdew = new EndsWith(sProp, sValue);
                        var pnew = new EndsWith(sProp2, sValue);
                        userManagementObject.ListMethods["Get_Users"].Filter = new Or(pdew, pnew);
                        break;
                }
                tbl = client.ExecuteListDataTable(userManagementObject);

            }
            else
            {
                tbl = client.ExecuteSQLQueryDataTable("SELECT * FROM UMUser.Get_Users HAVING Label_Name = '" + EscapeSqlValue(currentUser) + "'");
                // Appends the signed-in forms user as an extra row, so the unfiltered list
                // includes it even when that user is outside the label; a user already returned by
                // the query appears twice. The row needs the query result to have at least seven
                // columns in the order written to below.
                var logInUser = tbl.NewRow();
                logInUser[0] = ConnectionClass.GetFormsClient().User.FQN;
                logInUser[1] = ConnectionClass.GetFormsClient().User.Name;
                logInUser[2] = ConnectionClass.GetFormsClient().User.Description;
                logInUser[3] = ConnectionClass.GetFormsClient().User.DisplayName;
                logInUser[4] = ConnectionClass.GetFormsClient().User.Email;
                logInUser[5] = ConnectionClass.GetFormsClient().User.Manager;
                // The signed-in user's ObjectSID is sent empty.
                logInUser[6] = string.Empty;
                tbl.Rows.Add(logInUser);
            }
            return tbl;
        }

        /// <summary>
        /// Lists users first and then groups in one array. Both lookups share the same label and
        /// the same filterToken and textFilter, matched against a user's DisplayName or Name and a
        /// group's GroupName.
        /// </summary>
        private void GetAll(HttpContext context, string label)
        {
            var tblu = GetUsers(label);
            var tblg = GetGroups(label);
            var objectStr = new StringBuilder();
            objectStr.Append("[");
            foreach (DataRow w in tblu.Rows)
            {
                objectStr.Append("{");
                objectStr.AppendFormat("\"FQN\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[0]));
                objectStr.AppendFormat("\"Name\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[1]));
                objectStr.AppendFormat("\"Description\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[2]));
                objectStr.AppendFormat("\"DisplayName\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[3]));
                objectStr.AppendFormat("\"Email\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[4]));
                objectStr.AppendFormat("\"Manager\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[5]));
                objectStr.AppendFormat("\"ObjectSID\":\"{0}\"", UtilityTemplates.UsersHandler.JsonText(w[6]));
                objectStr.Append("},");
            }
            foreach (DataRow w in tblg.Rows)
            {
                string[] groupNameSplits = w[2].ToString().Split('\\');
                objectStr.Append("{");
                // The "[Group]" suffix marks group entries;
                // ActivityInstancesGridHandler.buildStringUsers removes it and expands the group
                // into its members.
                objectStr.AppendFormat("\"FQN\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[0] + "[Group]"));
                objectStr.AppendFormat("\"Name\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[1]));
                objectStr.AppendFormat("\"Description\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[3]));
                objectStr.AppendFormat("\"DisplayName\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(groupNameSplits.Length > 1 ? groupNameSplits[1] : groupNameSplits[0]));
                objectStr.AppendFormat("\"Email\":\"{0}\",", UtilityTemplates.UsersHandler.JsonText(w[4]));
                objectStr.AppendFormat("\"Manager\":\"{0}\",", string.Empty);
                objectStr.AppendFormat("\"ObjectSID\":\"{0}\"", string.Empty);
                objectStr.Append("},");
            }
            // Removes the trailing comma; when both tables are empty only "[" is present, so the
            // response is "[]".
            if (objectStr.Length > 2)
            {
                objectStr.Remove(objectStr.Length - 1, 1);
            }
            objectStr.Append("]");

            context.Response.Write(objectStr.ToString());
        }

        /// <summary>
        /// Doubles single quotes in the label name inserted into the SQL queries above; null stays
        /// null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
