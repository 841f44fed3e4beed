/*
 * Modal page that redirects a task to one user chosen in the embedded user picker. Page_Load
 * attaches to the picker's AddingUser event and passes the shared action object on every request.
 * On the first load only, it also fills the title, the description and a "~"-separated label list
 * that the picker turns into its dropdown. When AddingUser fires, the handler requires exactly one
 * user who differs from the original destination. It then sends a PerformActionRedirect callback
 * through TaskListActions and closes the form on success. Errors appear in red in the description
 * label, and the form stays open.
 */
using System;
using System.Data.SqlClient;
using SourceCode.Workflow.TaskList;
using SourceCode.Workflow.TaskList.Modal;
using SourceCode.Workflow.TaskList.Configuration;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class Controls_Redirect : ModalPage
    {
        protected Controls_userPicker userPicker1;
        protected WebModalWindowHelper helper;
        protected System.Web.UI.WebControls.Label GoPageTile;
        protected System.Web.UI.WebControls.Label FoPageDescription;
        protected System.Web.UI.WebControls.Label ErrorMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
			try
            {
                // Hidden on each request; errors are shown through ShowErrorMsg in the description
                // label instead.
                ErrorMessage.Visible = false;
                // The handler must be attached on every request, postbacks included, because event
                // subscriptions do not survive between requests and the event is raised during the
                // submitting postback.
                userPicker1.AddingUser += new Controls_userPicker.AddingUserHandler(userPicker1_AddingUser);
                // A redirect has exactly one target. The picker applies this flag to its editor on
                // its first load, which runs after this page's load.
                userPicker1.CanMultiSelect = false;
                // Set on every request, because the picker copies the description into its section
                // on each of its loads.
                if (helper.Properties["PeoplePickerDescription"] != null)
                {
                    userPicker1.PeoplePickerDescription = helper.Properties["PeoplePickerDescription"].Value;
                }
                if (!IsPostBack)
                {
                    if (helper.Properties["Title"] != null)
                    {
                        GoPageTile.Text = System.Web.HttpUtility.HtmlEncode(helper.Properties["Title"].Value);
                    }
                    if (helper.Properties["Description"] != null)
                    {
                        FoPageDescription.Text = System.Web.HttpUtility.HtmlEncode(helper.Properties["Description"].Value);
                    }
                    
                   
                    // GetLabels returns all labels and also one label through OOfSlab. That label
                    // is placed first and skipped in the loop, so it appears once, at the head.
                    // For example, labels [A, B] with OOfSlab B give "B~A~".
                    string OOfSlab = string.Empty;
           
                    string[] labels = TaskListActions.GetLabels(this.Configuration, out OOfSlab);
                    string labelString = "";
                    if (!string.IsNullOrEmpty(OOfSlab))
                        labelString = labelString + OOfSlab + "~";
                    foreach (string label in labels)
                    {
                        // The comparison ignores case, so a label "b" is also dropped when OOfSlab
                        // is "B".
                        if (!label.Equals(OOfSlab, StringComparison.OrdinalIgnoreCase))
                            labelString = labelString + label + "~";
                    }

                    // The picker's LoadSecurityLabels splits this attribute on "~" and ignores the
                    // empty piece after the trailing separator.
                    userPicker1.Attributes.Add("Labels", labelString);
                }
                // Set on every request, outside the first-load block, so the picker always holds
                // this page's action object.
                userPicker1.TaskListActions = TaskListActions;
            }
            catch (Exception ex)
            {
                General.EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_Redirect] [Page_Load] failed to execute.", ex);
                ShowErrorMsg("Could not load user data. Please check the error logs for more information.");
                // Keeps the form open so the error text stays visible.
                this.helper.CloseForm = false;
            }
        }

        /// <summary>
        /// The branch depends on item.Count. One user goes ahead with the redirect, more than one
        /// sets a picker error, and none simply keeps the form open.
        /// </summary>
        void userPicker1_AddingUser(object sender, PeoplePickerItems item)
        {
            try
            {
                if (item.Count == 1)
                {
                    foreach (PeoplePickerItem entity in item)
                    {
                        string accountName = entity.Name;
                        string emailAddress = entity.Email;
                        string securitylabel = null;

                        securitylabel = entity.SecurityLabel;

                        // GetResolvedUser gives unresolved entities an empty Name, so they are
                        // skipped here.
                        if (accountName != string.Empty)
                        {

                            // The target is written as "label:account", the same form the original
                            // destination is compared in. For example, label LBL and account
                            // dom\jo give "LBL:dom\jo".
                            string AccountandLabel = securitylabel + ":" + accountName;

                            // Both sides are trimmed and upper-cased, so the comparison ignores
                            // case and surrounding whitespace.
                            if (!AccountandLabel.Trim().ToUpper().Equals(helper.Properties["OriginalDestination"].Value.Trim().ToUpper()))
                            {
                                // Uses the same "key~value|" layout as the message box. The action
                                // is fixed to Redirect, the security label comes from
                                // configuration, and the last pair has no trailing "|".
                                string TempRedirect = "K2Server~" + helper.Properties["K2Server"].Value + "|" +
                                        "GenericAction~" + "PerformActionRedirect" + "|" +
                                        "SerialNumber~" + helper.Properties["SerialNumber"].Value + "|" +
                                        "Action~" + "Redirect" + "|" +
                                        "selectedUser~" + AccountandLabel + "|" +
                                        "securityLabel~" + this.Configuration.SecurityLabel + "|" +
                                        "OriginalDestinations~" + helper.Properties["OriginalDestination"].Value;

                                TaskListActions.RaiseCallbackEvent(TempRedirect);

                                string response = TaskListActions.GetCallbackResult();
                                response = SharepointManager.PullOut(response, SharepointManager.ReturnTypes.Data);
                                if (response.Contains("pageexceptionthrown"))
                                {
                                    // The failure text is shown on the page, and the form stays
                                    // open for another choice.
                                    this.helper.CloseForm = false;
                                    ShowErrorMsg(response);
                                }
                                else
                                {
                                    this.helper.CloseForm = true;
                                    // The opener receives "true~" only after a redirect that
                                    // reported no exception.
                                    this.helper.OutputData = "true~";
                                }


                            }
                            else
                            {
                                this.helper.CloseForm = false;
                                // Shown inside the picker, and the form stays open.
                                userPicker1.PeoplePickerErrorLabel = "The original destination user cannot be selected.";
                            }
                        }
                    }
                }
                else if (item.Count > 1)
                {
                    this.helper.CloseForm = false;
                    userPicker1.PeoplePickerErrorLabel = "Can only redirect this item to one user.";
                    
                }
                else if (item.Count < 1)
                {
                    this.helper.CloseForm = false;
                }
            }
            catch (Exception ex)
            {
                General.EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_Redirect] [userPicker1_AddingUser] failed to execute.", ex);
                ShowErrorMsg("Could not save user data. Please check the error logs for more information.");
                // OutputData is filled, but CloseForm stays false, so the message is shown on this
                // page.
                this.helper.OutputData = "false~" + ex.Message;
                this.helper.CloseForm = false;
            }
        }

        public string ProductVersion
        {
            get
            {
                return TaskListActions.ProductVersion;
            }
        }

        /// <summary>
        /// Reuses the description label in red rather than the ErrorMessage label; the message is
        /// HTML-encoded.
        /// </summary>
        private void ShowErrorMsg(string errorMessage)
        {
            FoPageDescription.Text = System.Web.HttpUtility.HtmlEncode(errorMessage);
            FoPageDescription.ForeColor = System.Drawing.Color.Red;
        }

        #region Propeties
        TaskListControlPage page;
        /// <summary>
        /// This is the classic TaskListControlPage class being used for most functions
        /// </summary>
        TaskListControlPage TaskListActions
        {
            get
            {
                if (page == null)
                {
                    page = new TaskListControlPage();
                    page.Configuration = this.Configuration;
                }

                return page;
            }
        }

        private TaskListConfigurationProperties mConfiguration;
        /// <summary>
        /// Settings are deserialized from the helper once per page instance, or taken from
        /// SharepointManager.GetDefaultSettings when none were passed. A failure is logged,
        /// reported as "false~" plus the message, closes the form and returns null.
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
                catch(Exception ex)
                {
                    General.EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_Redirect] [Configuration] failed to Deserialize.",ex);
                    this.helper.OutputData = "false~" + ex.Message;
                    this.helper.CloseForm = true;
                    return null;
                }
            }
        }
        #endregion
    }
}
