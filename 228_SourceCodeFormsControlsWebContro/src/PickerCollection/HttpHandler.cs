/*
 * Two AJAX handlers build JSON arrays by hand from SmartObject data for a picker.
 * UserLabelProvider runs a SQL query over UMLabel.Get_Labels. It writes one object for every label
 * except the default security label, then appends a final object carrying that default.
 * UserListProvider reads label, filterToken and textFilter from the posted form and keeps the
 * filter values in instance fields, which GetUsers reads when it runs the UMUser Get_Users list
 * method. It then writes one object per returned row, escaping each value with EncodeJsString.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack.PickerCollection
{
    [ClientAjaxHandler("PickerCollectionGetUserLabel.sdk")]
    class UserLabelProvider : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            SmartObjectClientServer client = ConnectionClass.GetSmartObjectClient();
            ConnectionClass.GetDefaultSecurityLabel();

            // Rows come back sorted by name ascending, so the array keeps that order; only column
            // 0 of each row is read.
            System.Data.DataTable dt = client.ExecuteSQLQueryDataTable(@"SELECT Name FROM UMLabel.Get_Labels ORDER BY Name ASC");
            string dtName = ConnectionClass.GetDefaultSecurityLabel();

            StringBuilder jsonData = new StringBuilder();
            jsonData.Append("[");
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // The default label is skipped here so it appears only once, as the trailing
                // Default entry. Example: rows A, B, C with default B give
                // [{"Name":"A"},{"Name":"C"},{"Default":"B"}].
                if (dr[0].ToString() != dtName)
                {
                    jsonData.Append("{");
                    jsonData.AppendFormat("\"Name\":\"{0}\"", dr[0]);
                    jsonData.Append("},");
                }
            }

            jsonData.Append("{");
            jsonData.AppendFormat("\"Default\":\"{0}\"", dtName);
            jsonData.Append("},");

            // Every object is written with a trailing comma, and removing the last character drops
            // the one after the final object. A builder holding only "[" has length 1 and is left
            // alone.
            if (jsonData.Length > 2)
            {
                jsonData.Remove(jsonData.Length - 1, 1);
            }
            jsonData.Append("]");

            // This runs over the finished text, so every backslash in a label name or in the
            // default is doubled. A value such as domain\group then parses back with a single
            // backslash.
            jsonData.Replace("\\", "\\\\");

            context.Response.SetNoCaching();
            context.Response.Write(jsonData.ToString());
        }
    }

    [ClientAjaxHandler("PickerCollectionGetUserList.sdk")]
    class UserListProvider : IHttpHandler
    {
        private string filterToken;
        private string textFilter;
        /// <summary>
        /// Returning false makes ASP.NET create a fresh instance for each request, which keeps
        /// filterToken and textFilter from being shared between requests.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            NameValueCollection vars = context.Request.Form;
            string label = vars["label"];
            filterToken = vars["filterToken"];
            // Trimming makes a whitespace-only filter count as empty in the length test in
            // GetUsers.
            this.textFilter = vars["textFilter"].Trim();
            System.Data.DataTable dt = this.GetUsers(label);

            StringBuilder jsonData = new StringBuilder();
            jsonData.Append("[");

            foreach (System.Data.DataRow dr in dt.Rows)
            {
                jsonData.Append("{");
                // Columns are read by position, so these indexes assume the order FQN, Name,
                // Description, DisplayName, Email, Manager, ObjectSID in the returned table.
                jsonData.AppendFormat("\"FQN\":\"{0}\",", EncodeJsString(dr[0].ToString()));
                jsonData.AppendFormat("\"Name\":\"{0}\",", EncodeJsString(dr[1].ToString()));
                // Description is URL-encoded rather than JS-escaped, so the client has to
                // URL-decode it. For example, a space arrives as "+".
                jsonData.AppendFormat("\"Description\":\"{0}\",", HttpUtility.UrlEncode(dr[2].ToString()));
                jsonData.AppendFormat("\"DisplayName\":\"{0}\",", EncodeJsString(dr[3].ToString()));
                jsonData.AppendFormat("\"Email\":\"{0}\",", EncodeJsString(dr[4].ToString()));
                jsonData.AppendFormat("\"Manager\":\"{0}\",", EncodeJsString(dr[5].ToString()));
                jsonData.AppendFormat("\"ObjectSID\":\"{0}\"", EncodeJsString(dr[6].ToString()));
                jsonData.Append("},");
            }

            // With no rows the builder holds only "[", nothing is trimmed, and the response is
            // "[]".
            if (jsonData.Length > 2)
            {
                jsonData.Remove(jsonData.Length - 1, 1);
            }

            jsonData.Append("]");

            context.Response.SetNoCaching();
            context.Response.Write(jsonData.ToString());
        }

        /// <summary>
        /// Chooses the label to query, configures the Get_Users list method on UMUser, and returns
        /// its rows. A missing label is signalled by the literal text "null", not by a null
        /// reference.
        /// </summary>
        private System.Data.DataTable GetUsers(string label)
        {
            string currentUser = ConnectionClass.GetCurrentUser();
            if (currentUser == null || currentUser == string.Empty || label != "null")
            {
                currentUser = label;
            }
            else
            {
                currentUser = currentUser.Split(new[] { ':' })[0];
            }

            SmartObjectClientServer client = ConnectionClass.GetSmartObjectClient();
            // The table starts empty and is replaced only inside the filter branch. When there is
            // no filter token or the text is empty, the method returns no rows and the client
            // receives "[]".
            System.Data.DataTable toRetDt = new System.Data.DataTable();
            SmartObject usersSmartObject = client.GetSmartObject("UMUser");
            usersSmartObject.ListMethods["Get_Users"].Parameters["Label_Name"].Value = currentUser;
            usersSmartObject.MethodToExecute = "Get_Users";

            if (this.filterToken != null && this.textFilter.Length > 0)
            {
                var displayNameFilter = new SourceCode.SmartObjects.Client.Filters.PropertyExpression("DisplayName", PropertyType.String);
                var nameFiltername = new SourceCode.SmartObjects.Client.Filters.PropertyExpression("Name", PropertyType.String);
                var filterValue = new SourceCode.SmartObjects.Client.Filters.ValueExpression(textFilter, PropertyType.String);

                // The token is upper-cased with invariant culture so it matches
                // case-insensitively; for example, "begins with" hits the "BEGINS WITH" case.
                var filterTokenCleaned = this.filterToken.ToUpperInvariant();

                // Each case applies the same test to DisplayName and Name and joins the two with
                // Or, so a user matches if either property does. An unrecognised token sets no
                // filter, and the list method below still runs unfiltered.
                switch (filterTokenCleaned)
                {
                    case "EQUALS":
                        SourceCode.SmartObjects.Client.Filters.Equals equals = new SourceCode.SmartObjects.Client.Filters.Equals(displayNameFilter, filterValue);
                        SourceCode.SmartObjects.Client.Filters.Equals nameEquals = new SourceCode.SmartObjects.Client.Filters.Equals(nameFiltername, filterValue);
                        usersSmartObject.ListMethods["Get_Users"].Filter = new SourceCode.SmartObjects.Client.Filters.Or(equals, nameEquals);
                        break;
                    case "CONTAINS":
                        SourceCode.SmartObjects.Client.Filters.Contains contains = new SourceCode.SmartObjects.Client.Filters.Contains(displayNameFilter, filterValue);
                        SourceCode.SmartObjects.Client.Filters.Contains nameContains = new SourceCode.SmartObjects.Client.Filters.Contains(nameFiltername, filterValue);
                        usersSmartObject.ListMethods["Get_Users"].Filter = new SourceCode.SmartObjects.Client.Filters.Or(contains, nameContains);
                        break;
                    case "BEGINS WITH":
                        SourceCode.SmartObjects.Client.Filters.StartsWith startsWith = new SourceCode.SmartObjects.Client.Filters.StartsWith(displayNameFilter, filterValue);
                        SourceCode.SmartObjects.Client.Filters.StartsWith nameStartsWith = new SourceCode.SmartObjects.Client.Filters.StartsWith(nameFiltername, filterValue);
                        usersSmartObject.ListMethods["Get_Users"].Filter = new SourceCode.SmartObjects.Client.Filters.Or(startsWith, nameStartsWith);
                        break;
                    case "ENDS WITH":
                        SourceCode.SmartObjects.Client.Filters.EndsWith endsWith = new SourceCode.SmartObjects.Client.Filters.EndsWith(displayNameFilter, filterValue);
                        SourceCode.SmartObjects.Client.Filters.EndsWith nameEndsWith = new SourceCode.SmartObjects.Client.Filters.EndsWith(nameFiltername, filterValue);
                        usersSmartObject.ListMethods["Get_Users"].Filter = new SourceCode.SmartObjects.Client.Filters.Or(endsWith, nameEndsWith);
                        break;
                    case "NOT EQUALS":
                        SourceCode.SmartObjects.Client.Filters.Equals nEquals = new SourceCode.SmartObjects.Client.Filters.Equals(displayNameFilter, filterValue);
                        SourceCode.SmartObjects.Client.Filters.Equals nNameEquals = new SourceCode.SmartObjects.Client.Filters.Equals(nameFiltername, filterValue);
                        // Negating the whole Or returns a user only when neither DisplayName nor
                        // Name equals the filter text.
                        SourceCode.SmartObjects.Client.Filters.Not theFilter = new SourceCode.SmartObjects.Client.Filters.Not(new SourceCode.SmartObjects.Client.Filters.Or(nEquals, nNameEquals));
                        usersSmartObject.ListMethods["Get_Users"].Filter = theFilter;
                        break;
                    default:
                        break;
                }

                // Executes the method set in MethodToExecute with the Label_Name parameter and any
                // filter attached above.
                toRetDt = client.ExecuteListDataTable(usersSmartObject);
            }

            return toRetDt;
        }

        /// <summary>
        /// Escapes a value for use inside a double-quoted JSON or JavaScript string literal.
        /// Quotes, backslashes and the common control characters get their short backslash forms.
        /// </summary>
        public static string EncodeJsString(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        if (c < ' ' || c > '\u007F')
                        {
                            sb.AppendFormat("\\u{0:X04}", (int)c);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
