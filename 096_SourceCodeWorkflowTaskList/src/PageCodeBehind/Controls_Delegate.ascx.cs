/*
 * Lets a user view and change which actions other users may take on one worklist item, identified
 * by the SerialNumber modal property. On the first request, LoadData fetches the item's actions
 * and delegated users from the task list back end. It stores them in the "Actions" and
 * "ExistingUsers" helper properties and renders them as a table with one checkbox per action. Each
 * postback rebuilds that table from the two properties so the event handlers can find it. The
 * people picker appends users to ExistingUsers, Remove_Delegate sends DeleteValues for rows whose
 * "Boxed" checkbox is ticked, and Save_Delegates sends SaveValues for every row. Requests go
 * through one lazily created TaskListControlPage as "Name~Value" pairs joined by "|", and results
 * reach the modal window through helper.OutputData and helper.CloseForm.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using Microsoft.SharePoint;
using System.Resources;

using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Workflow.TaskList.Modal;
using SourceCode.Workflow.TaskList.General;
using SourceCode.Workflow.TaskList.Configuration;


namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public partial class Controls_Delegate : ModalPage
    {        
        /// <summary>
        /// Recreates the delegate table on postback from the stored properties, because dynamically
        /// added controls are not rebuilt by ASP.NET between requests. Nothing is added when
        /// ExistingUsers is absent or Actions is empty, for example after LoadData found no
        /// actions.
        /// </summary>
        private void LoadMyViewState()
        {            
            if (helper.Properties["ExistingUsers"] != null)
            {
                // Actions holds action names separated by "~", as stored by LoadData.
                if (helper.Properties["Actions"].Value != string.Empty)
                {
                    string sSerial = helper.Properties["Actions"].Value;
                    HtmlTable myTable = null;

                    // Empty entries are dropped, so "A~B~" yields two items, A and B.
                    List<string> myList = SharepointManager.ToList(sSerial, '~',StringSplitOptions.RemoveEmptyEntries);

                    if (helper.Properties["ExistingUsers"].Value != string.Empty)
                        myTable = SharepointManager.LoadDelegateData(helper.Properties["ExistingUsers"].Value, myList);
                    else
                        myTable = SharepointManager.LoadDelegateData("", myList);


                    // Save_Delegates and Remove_Delegate later look inside this container for a
                    // control with ID "InnerUsers".
                    BodyID_DelegateAssignment.Controls.Add(myTable);
                }
            }
        }


        /// <summary>
        /// Localized cancel text, read from the resource set on every access so the markup can bind
        /// to it.
        /// </summary>
        protected string JSCancel 
        {
            get 
            {
                ResourceManager resource = Resources.GetAvailableResources();
                string retval = resource.GetString("JSCancel");
                return retval; 
            } 
        }

        /// <summary>
        /// Button and picker captions are set on every request, after the base load has run.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ResourceManager resource = Resources.GetAvailableResources();
            btnStart.Text = resource.GetString("JSOK");
            userPicker1.CloseText = resource.GetString("JSClose");
        }

        /// <summary>
        /// Walks the InnerUsers table and saves one record per user and action, whether the action
        /// is ticked or not. Only rows whose first cell starts with a CheckBox are processed, so
        /// other rows are skipped. Within a row, the LiteralControl (user name) and the Label (the
        /// user's action text) must come before the action checkboxes, because each record uses
        /// whatever sUser and userActions hold at the moment its checkbox is reached.
        /// </summary>
        protected void Save_Delegates(object sender, System.EventArgs e)
        {
            try
            {
                if (BodyID_DelegateAssignment.FindControl("InnerUsers") != null)
                {
                    HtmlTable myInnerTable = (HtmlTable)BodyID_DelegateAssignment.FindControl("InnerUsers");
                    string innerUsers = "<Users>";
                    string sInstancerights = "";
                    foreach (HtmlTableRow row in myInnerTable.Rows)
                    {
                        // A row that qualifies here adds one User element to the XML, even when no
                        // name is found in it.
                        if (row.Cells[0].Controls[0] is CheckBox)
                        {
                            innerUsers += "<User>";
                            string userActions = string.Empty;
                            string sUser = string.Empty;

                            string sUserName = "";
                            string sChecked = string.Empty;
                            foreach (HtmlTableCell cell in row.Cells)
                            {
                                foreach (Control myControl in cell.Controls)
                                {
                                    if (myControl is LiteralControl)
                                    {
                                        sUserName = SharepointManager.GetNameFromString(((System.Web.UI.LiteralControl)myControl).Text);
                                        // Record prefix is SerialNumber☺UserName☺.
                                        sUser = helper.Properties["SerialNumber"].Value + "☺" + sUserName + "☺";
                                    }
                                    else if (myControl is Label)
                                    {
                                        userActions = ((Label)myControl).Text;
                                    }
                                    else if (myControl is CheckBox)
                                    {
                                        // The action name is the checkbox ID up to its first
                                        // underscore, so "Approve_3" gives "Approve".
                                        string sActionName = ((CheckBox)myControl).ID.Split(new char[] { '_' })[0];

                                        // The "Boxed" checkbox is the row-selection box used by
                                        // Remove_Delegate and is not an action, so it is left out
                                        // of both the check list and the records.
                                        if (sActionName.ToUpper() != ("Boxed").ToUpper())
                                        {
                                            // Collects "true;" or "false;" for each action in the
                                            // row, for the at-least-one check below.
                                            sChecked = sChecked + ((CheckBox)myControl).Checked.ToString().ToLower() + ";";

                                            // One record per action, ending in ☻. With serial S,
                                            // user "X:jdoe", action "Approve" ticked and label
                                            // text L, the record is "S☺X:jdoe☺Approve☺True☺L☻".
                                            sInstancerights = sInstancerights + sUser + sActionName + "☺" + ((CheckBox)myControl).Checked.ToString() + "☺" + userActions + "☻";
                                        }
                                    }
                                }
                            }

                            //check that the selected actions contain true - at least one of them - else throw error

                            if (sChecked != string.Empty)
                            {
                                // A row with action checkboxes but none ticked aborts the whole
                                // save. The catch block below logs this exception, and the page
                                // shows its generic message instead of this text. Rows with no
                                // action checkboxes leave sChecked empty and skip the check.
                                if (sChecked.Contains("True".ToLower()) == false)
                                {
                                    throw new Exception("Please ensure that each user has at least one action selected.");
                                }
                            }

                            if (sUserName != string.Empty)
                            {
                                // The name is escaped so characters such as < or & cannot break
                                // the XML.
                                innerUsers += "<UserName>" + System.Security.SecurityElement.Escape(sUserName) + "</UserName></User>";
                            }
                            else
                            {
                                innerUsers += "<UserName></UserName></User>";
                            }
                        }
                    }
                    innerUsers += "</Users>";



                    // The users XML built above goes into the UsersXml pair of a
                    // GetOutOfOfficeUsers request.
                    string sParams6 = "GenericAction~GetOutOfOfficeUsers" + "|K2Server~" + helper.Properties["K2Server"].Value;
                    sParams6 = sParams6 + "|UsersXml~" + innerUsers;
                    TaskListActions.RaiseCallbackEvent(sParams6);
                    SharepointManager.PullOut(TaskListActions.GetCallbackResult(), SharepointManager.ReturnTypes.Data);


                    //save the final delegation data to the server
                    string sParams = "GenericAction~SaveUserActionInstanceRights" + "|K2Server~" + helper.Properties["K2Server"].Value + "|OriginalDestinations~" + helper.Properties["OriginalDestination"].Value + "|SerialNumber~" + helper.Properties["SerialNumber"].Value + "|SaveValues~" + sInstancerights;

                    // RaiseCallbackEvent must come before GetCallbackResult on the same
                    // TaskListControlPage instance.
                    TaskListActions.RaiseCallbackEvent(sParams);

                    string sOut1 = SharepointManager.PullOut(TaskListActions.GetCallbackResult(), SharepointManager.ReturnTypes.Data);
                    // Back-end failures come back inside the data, marked by
                    // "pageexceptionthrown". The message is the second part when the data is split
                    // on "~|~". The form stays open so the user can correct the rows.
                    if (sOut1.Contains("pageexceptionthrown"))
                    {
                        string[] arr = sOut1.Split(new string[] { "~|~" }, StringSplitOptions.RemoveEmptyEntries);
                        string error = arr[1];
                        helper.CloseForm = false;
                        ShowErrorMsg(error);
                    }
                    else
                    {
                        // On success the modal window receives "true~" followed by the server's
                        // result and closes.
                        helper.OutputData = "true" + "~" + sOut1;
                        helper.CloseForm = true;
                    }
                }
                else
                {
                    // Without an InnerUsers table, for example when only the warning label was
                    // rendered, the form closes as successful and sends nothing to the server.
                    helper.OutputData = "true" + "~";
                    //This will close the modal page
                    helper.CloseForm = true;
                }
            }
            catch (Exception ex)
            {
                EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_Delegate] [Save_Delegates] failed to execute.", ex);                
                ShowErrorMsg("Could not save user data. Please check the error logs for more information.");
            }
        }

        /// <summary>
        /// Reuses the page description label for errors, turned red. Page_Load sets it back to
        /// black only on first load.
        /// </summary>
        private void ShowErrorMsg(string errorMessage)
        {
            FoPageDescription.Text = errorMessage;
            FoPageDescription.ForeColor = System.Drawing.Color.Red;
        }

        /// <summary>
        /// Deletes the rights of rows whose "Boxed" checkbox is ticked and then removes those users
        /// from ExistingUsers. bCheck starts false in every row and is set only by the Boxed
        /// checkbox. The Boxed box must therefore come before the name, label and action checkboxes
        /// in the row, or those controls are ignored.
        /// </summary>
        protected void Remove_Delegate(object sender, System.EventArgs e)
        {
            try
            {
                //added for the table removal
                List<HtmlTableRow> UsersToRemove = new List<HtmlTableRow>();

                if (BodyID_DelegateAssignment.FindControl("InnerUsers") != null)
                {
                    HtmlTable myInnerTable = (HtmlTable)BodyID_DelegateAssignment.FindControl("InnerUsers");
                    string innerUsers = "<Users>";
                    string sInstancerights = "";
                    foreach (HtmlTableRow row in myInnerTable.Rows)
                    {
                        // Same row filter as Save_Delegates: the first control of the first cell
                        // must be a CheckBox.
                        if (row.Cells[0].Controls[0] is CheckBox)
                        {
                            innerUsers += "<User>";
                            string userActions = string.Empty;
                            string sUser = string.Empty;
                            bool bCheck = false;
                            string sUserName = "";
                            foreach (HtmlTableCell cell in row.Cells)
                            {
                                foreach (Control myControl in cell.Controls)
                                {
                                    if (myControl is LiteralControl)
                                    {
                                        if (bCheck == true)
                                        {
                                            sUserName = SharepointManager.GetNameFromString(((System.Web.UI.LiteralControl)myControl).Text);
                                            sUser = helper.Properties["SerialNumber"].Value + "☺" + sUserName + "☺";

                                            //added for the table removal
                                            UsersToRemove.Add(row);
                                        }
                                    }
                                    else if (myControl is Label)
                                    {
                                        if (bCheck == true)
                                        {
                                            userActions = ((Label)myControl).Text;
                                        }
                                    }
                                    else if (myControl is CheckBox)
                                    {
                                        string sActionName = ((CheckBox)myControl).ID.Split(new char[] { '_' })[0];

                                        if (sActionName.ToUpper() != ("Boxed").ToUpper())
                                        {
                                            if (bCheck == true)
                                            {
                                                // Same record format as in Save_Delegates, written
                                                // only for selected rows.
                                                sInstancerights = sInstancerights + sUser + sActionName + "☺" + ((CheckBox)myControl).Checked.ToString() + "☺" + userActions + "☻";
                                            }
                                        }
                                        else
                                        {
                                            bCheck = ((CheckBox)myControl).Checked;
                                        }
                                    }
                                }
                            }
                            if (sUserName != string.Empty)
                            {
                                innerUsers = innerUsers + "<UserName>" + sUserName + "</UserName></User>";
                            }
                        }
                    }
                    innerUsers += "</Users>";

                    //save the final delegation data to the server
                    string sParams = "GenericAction~SaveUserActionInstanceRights" + "|K2Server~" + helper.Properties["K2Server"].Value + "|OriginalDestinations~" + helper.Properties["OriginalDestination"].Value + "|SerialNumber~" + helper.Properties["SerialNumber"].Value + "|DeleteValues~" + sInstancerights;
                    // The request carries the collected records in a DeleteValues pair instead of
                    // SaveValues. Errors here leave CloseForm unchanged, so the page stays as it
                    // is.
                    TaskListActions.RaiseCallbackEvent(sParams);

                    string sOut1 = SharepointManager.PullOut(TaskListActions.GetCallbackResult(), SharepointManager.ReturnTypes.Data);
                    if (sOut1.Contains("pageexceptionthrown"))
                    {
                        string[] arr = sOut1.Split(new string[] { "~|~" }, StringSplitOptions.RemoveEmptyEntries);
                        string error = arr[1];
                        ShowErrorMsg(error);
                    }
                    else
                    {
                        //remove the deleted/updated users from the Existing users values also
                        if (UsersToRemove.Count > 0)
                        {
                            // ExistingUsers is a "|"-separated list. Matching entries are blanked
                            // in place by index, then the rest are joined again. With "x|y|z" and
                            // y removed, arr becomes x, empty, z, and the new value is "x|z|".
                            string[] arr = helper.Properties["ExistingUsers"].Value.Split(new char[] { '|' });
                            string newValue = "";
                            int out1 = 0;

                            foreach (string user in arr)
                            {
                                foreach (HtmlTableRow RemoveRow in UsersToRemove)
                                {
                                    // Empty entries, such as those from a trailing "|", are never
                                    // matched.
                                    if (!string.IsNullOrEmpty(user))
                                    {
                                        string FirstUser = SharepointManager.GetNameFromString(user);
                                        // The removed row's second cell is expected to hold the
                                        // user text, and both sides are reduced through
                                        // GetNameFromString before comparing.
                                        string SecondUser = SharepointManager.GetNameFromString(RemoveRow.Cells[1].InnerHtml);

                                        if (FirstUser == SecondUser)
                                        {
                                            arr[out1] = "";
                                            break;
                                        }
                                    }
                                }
                                // out1 tracks the index of user within arr, so it must advance on
                                // every entry, matched or not.
                                out1 += 1;
                            }

                            foreach (string user in arr)
                            {
                                if (user != string.Empty)
                                {
                                    newValue = newValue + user + "|";
                                }
                            }

                            helper.Properties["ExistingUsers"].Value = newValue;
                        }

                        // Rebuilds the table from the updated properties and clears the picker so
                        // the removed users disappear from the page.
                        myInnerTable.Rows.Clear();
                        LoadMyViewState();
                        userPicker1.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_Delegate] [Remove_Delegate] failed to execute.", ex);                
                ShowErrorMsg("Could not save user data. Please check the error logs for more information.");
            }
        }

        // Event handler for the page load - set up the page
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The AddingUser handler is attached on every request because event subscriptions are
            // not kept between postbacks. The first request loads data from the server through
            // DoDataBind. Later requests rebuild the table from properties, so the button
            // handlers, which run after Page_Load, can find InnerUsers.
            try
            {
                helper.AddVariables = true;

                userPicker1.AddingUser += new Controls_userPicker.AddingUserHandler(userPicker1_AddingUser);
                // Lets one pick add several users at once. userPicker1_AddingUser handles them as
                // a batch.
                userPicker1.CanMultiSelect = true;

                if (helper.Properties["PeoplePickerDescription"] != null)
                    userPicker1.PeoplePickerDescription = helper.Properties["PeoplePickerDescription"].Value;

                if (this.Page.IsPostBack == false)
                {
                    DoDataBind();
                }
                else
                {
                    userPicker1.PeoplePickerErrorLabel = "";
                    // The picker shares this page's TaskListControlPage instance.
                    userPicker1.TaskListActions = TaskListActions;
                    LoadMyViewState();
                }

                if (this.Page.IsPostBack == false)
                {
                    // Title and description are set only on the first request. After that they
                    // come from control state, and ShowErrorMsg may overwrite the description.
                    if (helper.Properties["Title"] != null)
                        GoPageTile.Text = helper.Properties["Title"].Value;

                    if (helper.Properties["Description"] != null)
                    {
                        FoPageDescription.Text = helper.Properties["Description"].Value;
                        FoPageDescription.ForeColor = System.Drawing.Color.Black;
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_Delegate] [Page_Load] failed to execute.", ex);                
                ShowErrorMsg("Form could not load. Please check the error logs for more information.");
            }
        }

        /// <summary>
        /// Validates the picked users and, if all pass, appends them to ExistingUsers and redraws
        /// the table. Each user is identified as SecurityLabel:Name, so label "X" and name "jdoe"
        /// give "X:jdoe". A user equal to OriginalDestination, or already in ExistingUsers
        /// (trimmed, case-insensitive), stops the loop with an error shown in the feedback section.
        /// In that case none of the pick is added, including valid users processed earlier.
        /// </summary>
        private void userPicker1_AddingUser(object sender, PeoplePickerItems es)
        {
            try
            {
                if (Page.IsPostBack == true)
                {
                    if (es.Count > 0)
                    {
                        string currentUsers = string.Empty;
                        int out1 = 0;
                        bool bError = false;
                        // Current action names, passed to the row builder so each new user gets a
                        // checkbox per action.
                        List<string> myCur = SharepointManager.ToList(helper.Properties["Actions"].Value, '~',StringSplitOptions.RemoveEmptyEntries);
                        foreach (PeoplePickerItem item in es)
                        {
                            string name = item.Name;
                            string domain = item.SecurityLabel;

                            name = domain + ":" + name;

                            if (name.Trim().Equals(helper.Properties["OriginalDestination"].Value.Trim(), StringComparison.OrdinalIgnoreCase) != true)
                            {
                                string sExisting = helper.Properties["ExistingUsers"].Value;

                                if (string.IsNullOrEmpty(sExisting) == false)
                                {
                                    string[] arr = sExisting.Split(new char[] { '|' });
                                    string error = string.Empty;
                                    foreach (string user in arr)
                                    {
                                        if (user != string.Empty)
                                        {
                                            string huh = SharepointManager.GetNameFromString(user);

                                            if (name.Trim().Equals(huh.Trim(), StringComparison.OrdinalIgnoreCase) == true)
                                            {
                                                error = name;
                                                bError = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (bError == true)
                                    {
                                        userPicker1.PeoplePickerErrorLabel = "The user: '" + error + "' has already been selected.";
                                    }
                                }

                                string out2 = string.Empty;
                                // Items with an empty Name are skipped silently.
                                if (item.Name != string.Empty & !bError)
                                {
                                    HtmlTable _thisTable = new HtmlTable();
                                    // The row is built in a throwaway table only to obtain the
                                    // serialized user entry in out2. The row index argument is -1
                                    // because the new table has no rows.
                                    SharepointManager.AddNewRow(ref _thisTable, name + "|" + item.Email, item.Type, out out2, myCur, (_thisTable.Rows.Count - 1));
                                    // Each entry is prefixed with "|". Existing "a|" plus "|b"
                                    // gives "a||b", and the resulting empty entries are skipped
                                    // wherever the list is read.
                                    currentUsers = currentUsers + "|" + out2;
                                    out1 += 1;
                                }
                                else if (bError)
                                {
                                    sectionFeedback.Style.Add(HtmlTextWriterStyle.Display, "");
                                    UnderMe.Style.Add(HtmlTextWriterStyle.Display, "none");
                                    break;
                                }                                
                            }
                            else
                            {
                                bError = true;
                                userPicker1.PeoplePickerErrorLabel = "The original destination user: '" + helper.Properties["OriginalDestination"].Value + "' cannot be selected.";
                                sectionFeedback.Style.Add(HtmlTextWriterStyle.Display, "");
                                UnderMe.Style.Add(HtmlTextWriterStyle.Display, "none");
                                break;
                            }
                        }

                        // Skipped when no user was valid or any error occurred, so ExistingUsers
                        // and the table stay unchanged.
                        if (out1 > 0 & !bError)
                        {
                            userPicker1.RemoveEntities();

                            sectionFeedback.Style.Add(HtmlTextWriterStyle.Display, "none");
                            UnderMe.Style.Add(HtmlTextWriterStyle.Display, "");

                            helper.Properties["ExistingUsers"].Value = helper.Properties["ExistingUsers"].Value + currentUsers;
                            
                            HtmlTable newHTML = SharepointManager.LoadDelegateData(helper.Properties["ExistingUsers"].Value,myCur);
                            if (BodyID_DelegateAssignment.Controls.Count > 0)
                            {
                                // Replaces the container's contents so the old table and any
                                // warning label are not shown alongside the new table.
                                BodyID_DelegateAssignment.Controls.Clear();
                            }
                            BodyID_DelegateAssignment.Controls.Add(newHTML);
                        }
                    }
                    else
                    {
                        //no one has been picked - show the feedback section
                        Page.ClientScript.RegisterStartupScript(Page.GetType(), "GoBackToPeoplePicker", "javascript:showFeedback();", true);
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_Delegate] [userPicker1_AddingUser] failed to execute.", ex);                
                ShowErrorMsg("Could not save user data. Please check the error logs for more information.");
            }
        }

        /// <summary>
        /// Fetches the item's actions and delegated users and stores them as the "Actions" and
        /// "ExistingUsers" properties that every later postback reads. It returns the rendered
        /// table, or null with Warning set.
        /// </summary>
        public HtmlTable LoadData(out string Warning)
        {
            string primLabel = string.Empty;
            string[] labels = TaskListActions.GetLabels(Configuration, out primLabel);
            string allLabels = "";

            // The primary label goes first. Every other label follows once, excluding a
            // case-insensitive copy of the primary, and each is followed by "~". For example,
            // primary P with labels Q and P gives "P~Q~".
            if (!string.IsNullOrEmpty(primLabel))
                allLabels = allLabels + primLabel + "~";

            foreach (string label in labels)
            {
                if (!label.Equals(primLabel, StringComparison.OrdinalIgnoreCase))
                    allLabels = allLabels + label + "~";
            }

            userPicker1.Attributes.Add("Labels", allLabels);

            Warning = string.Empty;
            string sParams = "K2Server~" + helper.Properties["K2Server"].Value + "|GenericAction~LoadUserActionInstanceRightsAndActions" + "|SerialNumber~" + helper.Properties["SerialNumber"].Value + "|OriginalDestinations~" + helper.Properties["OriginalDestination"].Value;

            TaskListActions.RaiseCallbackEvent(sParams);

            string sData = SharepointManager.PullOut(TaskListActions.GetCallbackResult(), SharepointManager.ReturnTypes.Data);

            // A valid reply is the "~"-separated action list, then "☺", then the existing-users
            // list, for example "A~B~☺u1|u2|". A reply lacking either separator is treated as
            // having no actions.
            if (sData.Contains("~") && sData.Contains("☺"))
            {
                if (!sData.Contains("pageexceptionthrown"))
                {
                    string sPeopleTable = sData.Split('☺')[0];
                    string sExistingUsers = sData.Split('☺')[1];

                    List<string> myList = SharepointManager.ToList(sPeopleTable, '~',StringSplitOptions.RemoveEmptyEntries);

                    HtmlTable _thisTable;                    

                    // Properties are added on first use and overwritten afterwards, so a reload
                    // replaces stale values.
                    if (helper.Properties["Actions"] == null)
                    {
                        helper.Properties.Add(new ModalProperty("Actions", sPeopleTable));
                    }
                    else
                    {
                        helper.Properties["Actions"].Value = sPeopleTable;
                    }

                    if (helper.Properties["ExistingUsers"] == null)
                    {
                        helper.Properties.Add(new ModalProperty("ExistingUsers", sExistingUsers));
                    }
                    else
                    {
                        helper.Properties["ExistingUsers"].Value = sExistingUsers;
                    }

                    _thisTable = SharepointManager.LoadDelegateData(sExistingUsers, myList);
                    return _thisTable;
                }
                else
                {
                    // Error replies carry the message as the second part when split on "~|~". It
                    // is shown through Warning instead of a table.
                    string[] arr = sData.Split(new string[] { "~|~" }, StringSplitOptions.RemoveEmptyEntries);
                    string error = arr[1];
                    Warning = error;
                    return null;
                }
            }
            else
            {
                // Empty values make LoadMyViewState skip rebuilding on later postbacks.
                helper.Properties.Add(new ModalProperty("Actions", ""));
                helper.Properties.Add(new ModalProperty("ExistingUsers", ""));
                Warning = "There are no actions for this worklist item.";
                return null;
            }
        }     

        /// <summary>
        /// Created on first use and then reused for the rest of the request. It carries this page's
        /// Configuration, and every RaiseCallbackEvent and GetCallbackResult pair runs on this one
        /// instance.
        /// </summary>
        private TaskListControlPage TaskListActions
        {
            get
            {
                if (page == null)
                {
                    page = new TaskListControlPage();
                    page.Configuration = Configuration;
                }
                return page;
            }
        }

        private TaskListConfigurationProperties mConfiguration = null;
        private TaskListControlPage page = null;

        /// <summary>
        /// Settings come from helper.SerializedSettings when present, otherwise from defaults
        /// filled by SharepointManager, and are cached after the first success. On a
        /// deserialization failure the error is logged, the modal is told to close with "false~"
        /// and the exception message, and null is returned. Because null is not cached, the next
        /// access tries again.
        /// </summary>
        private TaskListConfigurationProperties Configuration
        {
            get
            {
                try
                {
                    if (mConfiguration == null)
                    {
                        if (helper.SerializedSettings != null)
                        {
                            mConfiguration = TaskListConfigurationProperties.Deserialize(helper.SerializedSettings);
                        }
                        else
                        {
                            mConfiguration = new TaskListConfigurationProperties();
                            SharepointManager.GetDefaultSettings(ref mConfiguration);
                        }
                    }
                    return mConfiguration;
                }
                catch (Exception ex)
                {
                    EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_Delegate] [Configuration] failed to Deserialize.", ex);
                    helper.OutputData = "false" + "~" + ex.Message;
                    helper.CloseForm = true;
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads the product version from the TaskListControlPage instance, creating it if needed.
        /// </summary>
        public string ProductVersion
        {
            get
            {
                return TaskListActions.ProductVersion;
            }
        }    

        #region MyID
        /// <summary>
        /// Exposes the control's ASP.NET UniqueID.
        /// </summary>
        public string MyID
        {
            get { return this.UniqueID; }
        }
        #endregion

        #region Data Elements
        /// <summary>
        /// Runs only on the first request. It shows either the loaded delegate table or, when
        /// LoadData returns null, its warning in an error-styled label.
        /// </summary>
        private void DoDataBind()
        {
            string warning = string.Empty;
            HtmlTable myTable = LoadData(out warning);
            if (myTable != null)
                BodyID_DelegateAssignment.Controls.Add(myTable);
            else
            {
                Label _labelControl = new Label();
                _labelControl.CssClass = "ms-error";
                _labelControl.Text = warning;
                BodyID_DelegateAssignment.Controls.Add(_labelControl);
            }
        }
        #endregion
    }
}
