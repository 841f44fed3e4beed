/*
 * Static helpers shared by the task-list pages. They load connection defaults into a configuration
 * object, pull a named element out of callback XML and split delimited strings. They also build
 * the HTML table of delegate users, with a checkbox column for each action. LoadDelegateData and
 * AddNewRow both use AddHeader for the header row and AddRow for each user, so column order always
 * follows the actions list. Users travel as "display~~type~~action=true~..." records: AddNewRow
 * returns one through AddedUser, and LoadDelegateData parses them back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.Client;


namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class SharepointManager
    {
        //UPDATES THE PASSED SETTINGS OBJECT WITH SAVED DATA FROM YOUR SHAREPOINT WEBSERVER
        public static void GetDefaultSettings(ref TaskListConfigurationProperties props)
        {
			// Any exception is swallowed, so props keeps whatever values it already had. The
			// management port is copied only when it parses to a non-zero value. The workflow
			// server gets ":port" appended whenever its port parses; for example, server wf01 and
			// port 5252 give "wf01:5252". InstalledProduct is always set.
			try
            {
                SourceCode.SharePoint.Settings.ConnectionSettings settings = new SourceCode.SharePoint.Settings.ConnectionSettings();
                settings.LoadCurrentSettings();

                int hostServerPort = 0;
                int serverPort = 0;

                int.TryParse(settings.WorkflowManagementServerPort.ToString(), out hostServerPort);

                if (hostServerPort != 0)
                {
                    props.K2HostServerPort = hostServerPort;
                }

                props.InstalledProduct = InstallationTypes.k2belbera;

                props.K2HostServerName = settings.WorkflowManagementServer;
                
                string K2Server = settings.WorkflowServer;
                if (int.TryParse(settings.WorkflowServerPort.ToString(), out serverPort))
                {
                    props.K2Server = K2Server + ":" + serverPort.ToString();
                    props.K2ServerPort = serverPort;
                }
                else
                {
                    props.K2Server = K2Server;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Returns the HTML-decoded text between the first "&lt;label&gt;" and "&lt;/label&gt;",
        /// found case-insensitively; 7 skips past the opening tag. For example,
        /// "&lt;span&gt;&lt;/span&gt;&lt;label&gt;Jo &amp;amp; Al&lt;/label&gt;" yields "Jo &amp;
        /// Al". Both tags must be present.
        /// </summary>
        public static string GetNameFromString(string Text)
        {
            int start = Text.ToLower().IndexOf("<label>");
            int end = Text.ToLower().IndexOf("</label>");
            start = start + 7;//strlen (<label>) = 7
            return System.Web.HttpUtility.HtmlDecode(Text.Substring(start,end-start));
        }

        //takes a XML string and returns either the type or outerhtml
        public static string PullOut(string input, ReturnTypes ReturnInfo)
        {
            // Looks only at children of the document's top-level nodes. It returns the inner text
            // of the first one named like the enum value ("Data" or "Info"), otherwise an empty
            // string. For example, "<r><Info>x</Info><Data>ok</Data></r>" with Data gives "ok".
            // Input that is not well-formed XML makes LoadXml throw.
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the input are not fetched while
            // loading.
            doc.XmlResolver = null;
            doc.LoadXml(input);
            string type = string.Empty;
            string outerHTML = string.Empty;
            foreach (XmlNode node in doc.ChildNodes)
            {
                foreach(XmlNode childnode in node.ChildNodes)
                {
                    if (childnode.Name == ReturnInfo.ToString())
                    {
                            return childnode.InnerText;
                    }
                }
            }
            return type;
        }

        /// <summary>
        /// The member names are compared with element names, so they must match the XML casing
        /// exactly.
        /// </summary>
        public enum ReturnTypes
        {
            Data = 1,
            Info = 2
        }
        
        /// <summary>
        /// Adds a new users as a row to the users table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="NewUser"></param>
        /// <param name="EntityType"></param>
        /// <param name="actions"></param>
        public static void AddNewRow(ref HtmlTable table, string NewUser, string EntityType, out string AddedUser, List<string> actions, int rownumber)
        {
            // NewUser has the form "display name|presence key". A non-empty key adds the presence
            // icon; otherwise an empty span precedes the HTML-encoded name. An empty EntityType
            // becomes User.
            AddedUser = "";
            if (EntityType == string.Empty)
                EntityType = "User";

            if (NewUser != string.Empty)
            {
                

                // Every non-empty action becomes "name=true", so the new row starts with all
                // actions checked. AddedUser then reads "details~~type~~a=true~b=true~".
                List<string> newActions = new List<string>();
                foreach (string item in actions)
                {
                    if (!string.IsNullOrEmpty(item))
                        newActions.Add(item + "=true");
                }

                string[] user = NewUser.Split('|');
                string imagesPath = "/_layouts/K2/Tasklist/Images/imimages";
                string userDetails = string.Empty;
                if (!string.IsNullOrEmpty(user[1]))
                {
                    userDetails = IMContactTaskList.GeneratePresenceIcon(user[1], imagesPath) + "<label>" + System.Web.HttpUtility.HtmlEncode(user[0]) + "</label>";
                }
                else
                {
                    userDetails = @"<span></span><label>" + System.Web.HttpUtility.HtmlEncode(user[0]) + "</label>";
                }
                List<string> passActions = actions;
                
                AddedUser = userDetails + "~~" + EntityType + "~~";
                foreach (string actionOn in newActions)
                {
                    if (actionOn != string.Empty)
                    {
                        AddedUser = AddedUser + actionOn + "~";
                    }
                }

                // The full actions list goes in for the columns, and newActions decides which
                // boxes are checked.
                AddRow(ref table, passActions, userDetails, EntityType, newActions, rownumber);
                rownumber = rownumber + 1;
            }
        }

        /// <summary>
        /// populates the users table with existing worklist users from the action class "Begin"
        /// </summary>
        /// <param name="ExistingUsers"></param>
        /// <param name="Actions"></param>
        public static HtmlTable LoadDelegateData(string ExistingUsers, List<string> Actions)
        {
            
            // ExistingUsers holds "|"-separated records of the form "name~~type~~action=true~...".
            // Empty records are skipped, and each other record must contain both "~~" separators.
            // If the first record carries pageexceptionthrown, only the header row is returned.
            HtmlTable newTable = new HtmlTable();
            newTable.CellPadding = 2;
            newTable.CellSpacing = 0;
            newTable.ID = "InnerUsers";
            newTable.Width = "100%";
            int rownumber = 0;

            AddHeader(ref newTable, Actions);
            string[] fuser = ExistingUsers.Split('|');
            if (!fuser[0].Contains("pageexceptionthrown"))
            {
                for (int i = 0; i <= fuser.GetUpperBound(0); i++)
                {
                    if (fuser[i].Length > 0)
                    {
                        string[] userstring = fuser[i].Split(new string[] { "~~" }, StringSplitOptions.None);
                        string currentName = userstring[0];
                        string currentActionerType = userstring[1];
                        List<string> usersActions = ToList(userstring[2], '~', StringSplitOptions.RemoveEmptyEntries);


                        AddRow(ref newTable, Actions, currentName, currentActionerType, usersActions, rownumber);

                        // Counts only added rows, so the striping and checkbox IDs stay
                        // consecutive.
                        rownumber = rownumber + 1;
                    }
                }
            }
            return newTable;
        }
        
        /// <summary>
        /// Adds the header row into the Users table
        /// </summary>
        /// <param name="refTable"></param>
        /// <param name="Actions"></param>
        private static void AddHeader(ref HtmlTable refTable, List<string> Actions)
        {
            // Builds the header row: a blank 5% column above the selection checkboxes, Delegate at
            // 35% and Type at 10%. Then comes one column per non-empty action, with the action
            // name as both its text and its ID.
            HtmlTableRow r = new HtmlTableRow();
            refTable.Rows.Add(r);

            HtmlTableCell b = new HtmlTableCell();
            b.Attributes.Add("class", "ms-vh2");
            b.Align = "center";
            b.InnerHtml = "";
            b.Width = "5%";
            r.Cells.Add(b);

            b = new HtmlTableCell();
            b.Attributes.Add("class", "ms-vh2");
            b.InnerHtml = "Delegate";
            b.Width = "35%";
            b.Align = "left";
            r.Cells.Add(b);

            b = new HtmlTableCell();
            b.Attributes.Add("class", "ms-vh2");
            b.InnerHtml = "Type";
            b.Align = "center";
            b.Width = "10%";
            b.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
            r.Cells.Add(b);

            

            int numactions = Actions.Count;

            // The action columns share 50% of the width by integer division; for example, 4
            // actions give 12% each. No actions, or more than 50, fall back to 2%.
            int Percent_To_Use = 0;
            if (numactions <= 50 && numactions > 0)
            {
                Percent_To_Use = 50 / numactions;
            }
            else
            {
                Percent_To_Use = 2;
            }

            foreach (string currentActionName in Actions)
            {
                if (currentActionName != string.Empty)
                {
                    b = new HtmlTableCell();
                    b.Attributes.Add("class", "ms-vh2");
                    b.Width = Percent_To_Use.ToString() + "%";
                    b.InnerHtml = currentActionName;
                    b.ID = currentActionName;
                    b.Align = "center";
                    b.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    r.Cells.Add(b);
                }
            }
        }
        /// <summary>
        /// Null or empty input gives an empty list. Otherwise the pieces are returned in order; for
        /// example, "a~~b" with RemoveEmptyEntries gives [a, b].
        /// </summary>
        public static List<string> ToList(string input, char characterToSplitBy,StringSplitOptions splitOptions)
        {
            List<string> list = new List<string>();
            if(!string.IsNullOrEmpty(input))
            {
                string[] splitQuery;
                splitQuery = input.Split(new char[] { characterToSplitBy }, splitOptions);
                foreach (string splitedItem in splitQuery)
                {
                    list.Add(splitedItem);
                }
            }
            return list;
        }

        /// <summary>
        /// Adds one row whose cells line up with AddHeader. The cells are a selection checkbox with
        /// ID Boxed_n, the name markup as inner HTML, the type in a label, and then one cell per
        /// entry of mainActions.
        /// </summary>
        private static void AddRow(ref HtmlTable newTable, List<string> mainActions, string currentName, string currentActionerType, List<string> usersActions, int rownumber)
        {
            HtmlTableRow r = new HtmlTableRow();

            int actionstep = 0;
            newTable.Rows.Add(r);
            r.Attributes.Add("class", "ms-vb");
            // On odd rows the second class value replaces ms-vb, which gives alternating row
            // styles.
            if (rownumber % 2 == 1)
            {
                r.Attributes.Add("class", "ms-authoringcontrols");
            }


            HtmlTableCell b = new HtmlTableCell();
            b.Attributes.Add("class", "ms-vb");

            b.Align = "center";
            b.Width = "5%";
            r.Cells.Add(b);

            CheckBox t = new CheckBox();
            t.ID = "Boxed_" + rownumber;
            t.EnableViewState = true;
            b.Controls.Add(t);

            b = new HtmlTableCell();
            b.Attributes.Add("class", "ms-vb");
            b.InnerHtml = currentName;
            b.Align = "left";
            b.Width = "35%";
            r.Cells.Add(b);

            string name = b.InnerText;

            b = new HtmlTableCell();
            Label type = new Label();
            type.Text = currentActionerType;
            b.Attributes.Add("class", "ms-vb");
            b.Controls.Add(type);
            b.Align = "center";
            b.Width = "10%";
            r.Cells.Add(b);
            

            //action row
            int numactions = mainActions.Count;

            // Uses the same width rule as AddHeader, so the action cells match their header
            // columns.
            int Percent_To_Use = 0;
            if (numactions <= 50 && numactions > 0)
            {
                Percent_To_Use = 50 / numactions;
            }
            else
            {
                Percent_To_Use = 2;
            }
            for (int actions = 0; actions < numactions; actions++)
            {
                b = new HtmlTableCell();
                b.Attributes.Add("class", "ms-vb");
                b.Width = Percent_To_Use.ToString() + "%";
                b.Align = "center";
                r.Cells.Add(b);

                System.Web.UI.WebControls.CheckBox c = new System.Web.UI.WebControls.CheckBox();
                c.EnableViewState = true;

                string actionName = mainActions[actionstep];
                actionstep++;
                // An empty action name still gets an empty cell, which keeps the cell count equal
                // to mainActions.Count. Named actions get a checkbox with ID "action_row", for
                // example Approve_3.
                if (actionName.Length > 0)
                {
                    b.Controls.Add(c);
                    c.ID = actionName + "_" + rownumber;
                    // The first entry whose name part matches decides the state: "Approve=true"
                    // checks the box and any other value unchecks it. No match leaves it
                    // unchecked.
                    foreach (string item in usersActions)
                    {
                        if (item.Split(new char[] { '=' })[0] == actionName)
                        {
                            if (item.Split(new char[] { '=' })[1] == "true")
                            {
                                c.Checked = true;
                                break;
                            }
                            else
                            {
                                c.Checked = false;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
