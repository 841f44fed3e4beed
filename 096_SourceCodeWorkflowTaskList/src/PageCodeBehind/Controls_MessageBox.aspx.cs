/*
 * Shows a modal confirmation box. Its title, description and message come from the modal helper's
 * properties. When the user confirms, it forwards the pending task action to a shared task-list
 * action object. Answer_Yes builds a string of "key~value|" pairs from helper properties, passes
 * it to RaiseCallbackEvent and then reads GetCallbackResult. The outcome goes back to the opener
 * through helper.OutputData as "true~", or as "false~" plus a reason, and CloseForm is then set.
 * TaskListActions and Configuration are both created on first use and kept for the rest of the
 * page instance.
 */
using System;
using System.Data;
using SourceCode.Workflow.TaskList;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.Modal;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class Controls_MessageBox : ModalPage
    {
        protected WebModalWindowHelper helper;
        protected System.Web.UI.WebControls.Label MainDesc;
        protected System.Web.UI.WebControls.Button btnStart;
        protected System.Web.UI.WebControls.Label GoPageTile;
        protected System.Web.UI.WebControls.Label FoPageDescription;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// The button caption is set on every request. The three labels are filled only on the
        /// first request, and each missing property leaves its label as declared in markup.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            btnStart.Text = Resources.GetAvailableResources().GetString("JSOK");
            if (!IsPostBack)
            {
                if (helper.Properties["Title"] != null)
                {
                    // HtmlEncode makes any markup in the property value render as literal text.
                    GoPageTile.Text = System.Web.HttpUtility.HtmlEncode(helper.Properties["Title"].Value);
                }
                if (helper.Properties["Description"] != null)
                {
                    FoPageDescription.Text = System.Web.HttpUtility.HtmlEncode(helper.Properties["Description"].Value);
                }

                if (helper.Properties["Message"] != null)
                {
                    MainDesc.Text = System.Web.HttpUtility.HtmlEncode(helper.Properties["Message"].Value);
                }
            }
        }

        /// <summary>
        /// Reading this creates TaskListActions, and through it Configuration, if they do not exist
        /// yet.
        /// </summary>
        public string ProductVersion
        {
            get
            {
                return TaskListActions.ProductVersion;
            }
        }

        #region Propeties
        /// <summary>
        /// Backing field for TaskListActions; it is null until the first access.
        /// </summary>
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
                    // This runs the Configuration getter. If settings fail to load, the action
                    // object gets a null Configuration, and the helper has already been told to
                    // close.
                    page.Configuration = this.Configuration;
                }

                return page;
            }
        }

        private TaskListConfigurationProperties mConfiguration;
        /// <summary>
        /// Serialized settings passed with the modal take priority. Without them, a new object is
        /// filled by SharepointManager.GetDefaultSettings. On an exception the getter logs it,
        /// reports "false~" plus the message, asks the form to close and returns null.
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
                    General.EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_MessageBox] [Configuration] failed to Deserialize.",ex);
                    this.helper.OutputData = "false~" + ex.Message;
                    this.helper.CloseForm = true;
                    return null;
                }
            }
        }
        #endregion

        #region "Buttons Events"
        /// <summary>
        /// Each present property adds one "key~value|" segment. For example, suppose there is no
        /// K2Server property, the configured server is srv:5252, GenericAction is X and
        /// SerialNumber is 12_3. The string is then
        /// "K2Server~srv:5252|GenericAction~X|SerialNumber~12_3|".
        /// </summary>
        protected void Answer_Yes(object sender, EventArgs e)
        {
            try
            {
                string OutputData = string.Empty;
                if (helper.Properties["K2Server"] != null)
                    OutputData = OutputData + "K2Server~" + helper.Properties["K2Server"].Value + "|";
                else if (this.Configuration.K2Server != null)
                    OutputData = OutputData + "K2Server~" + this.Configuration.K2Server + "|";

                if (helper.Properties["GenericAction"] != null)
                    OutputData = OutputData + "GenericAction~" + helper.Properties["GenericAction"].Value + "|";

                if (helper.Properties["SerialNumber"] != null)
                    OutputData = OutputData + "SerialNumber~" + helper.Properties["SerialNumber"].Value + "|";

                if (helper.Properties["Action"] != null)
                    OutputData = OutputData + "Action~" + helper.Properties["Action"].Value + "|";

                // The key sent is OriginalDestinations, in the plural, while the property read is
                // OriginalDestination.
                if (helper.Properties["OriginalDestination"] != null)
                    OutputData = OutputData + "OriginalDestinations~" + helper.Properties["OriginalDestination"].Value + "|";

                // The callback is raised only when at least one pair was added; the result is read
                // either way.
                if (OutputData != string.Empty)
                    TaskListActions.RaiseCallbackEvent(OutputData);

                string response = TaskListActions.GetCallbackResult();
                // The result is XML. PullOut returns the inner text of the Data element, or an
                // empty string when there is none.
                response = SharepointManager.PullOut(response, SharepointManager.ReturnTypes.Data);
                // The marker pageexceptionthrown means the action failed. The whole text is passed
                // back after "false~".
                if (response.Contains("pageexceptionthrown"))
                {
                    this.helper.CloseForm = true;
                    this.helper.OutputData = "false~" + response;
                }
                else
                {
                    this.helper.OutputData = "true~";
                    this.helper.CloseForm = true;
                }
                
            }
            catch (Exception ex)
            {
                General.EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_MessageBox] [Answer_Yes] failed to execute.", ex);
                this.helper.OutputData = "false~" + ex.Message;
                this.helper.CloseForm = true;
            }
        }
        /// <summary>
        /// Cancels without touching the action object; the opener receives "false~" with an empty
        /// reason.
        /// </summary>
        protected void Answer_No(object sender, EventArgs e)
        {
            this.helper.OutputData = "false~";
            this.helper.CloseForm = true;
        }

        /// <summary>
        /// Localized caption looked up under the key JSCancel on every access.
        /// </summary>
        protected string JSCancel
        {
            get { return Resources.GetAvailableResources().GetString("JSCancel"); }
        }
        #endregion
    }
}
