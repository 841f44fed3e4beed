/*
 * Shows a modal page that asks TaskListControlPage for a work item's data fields and splits the
 * returned HTML between two panels inside a MultiView. Page_Load builds the callback argument
 * sender1, either from the query string or from the helper's K2Server and SerialNumber properties.
 * On the first request it then calls DataBind, which raises the callback, polls for the result,
 * splits it and caches both halves in helper.Properties. On postback the cached halves are
 * restored and the server is not called again. Configuration is built lazily from the helper's
 * serialized settings or from defaults, and TaskListActions reuses one TaskListControlPage built
 * from it.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using SourceCode.Workflow.TaskList;
using SourceCode.Workflow.TaskList.K2Factory;
using SourceCode.Workflow.TaskList.Modal;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;
using System.Web.UI.WebControls;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    /// <summary>
    /// Adds no members to LayoutsPageBase; Controls_DataFields derives from it.
    /// </summary>
    public class ModalPage : LayoutsPageBase
    {
    }

    public class Controls_DataFields : ModalPage
    {
        #region Private Variables
        /// <summary>
        /// Cached settings, filled on the first read of Configuration and returned on later reads.
        /// </summary>
        private TaskListConfigurationProperties mConfiguration;
        /// <summary>
        /// Null until TaskListActions is first read, which creates it.
        /// </summary>
        private TaskListControlPage page;
        protected System.Web.UI.WebControls.Menu TopNavigationMenu;
        protected System.Web.UI.HtmlControls.HtmlGenericControl innerFirstData;
        protected System.Web.UI.HtmlControls.HtmlGenericControl innerSecondData;
        /// <summary>
        /// Supplies the Properties and SerializedSettings this page reads, and receives the
        /// OutputData and CloseForm values it writes when closing.
        /// </summary>
        protected WebModalWindowHelper helper;
        protected System.Web.UI.WebControls.MultiView MultiView1;
        protected System.Web.UI.WebControls.Label GoPageTile;
        protected System.Web.UI.WebControls.Label FoPageDescription;

        /// <summary>
        /// After the base binding, sends sender1 to TaskListActions and keeps calling
        /// GetCallbackResult until it returns a non-empty string. The data part of that string is
        /// then taken with SharepointManager.PullOut. sender1 must already be set, and Page_Load
        /// sets it before calling this.
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();

            TaskListActions.RaiseCallbackEvent(sender1);
            string tmpReturnData = string.Empty;
            // The loop ends only when a non-empty result comes back, so the request waits here
            // until then.
            while (tmpReturnData == string.Empty)
            {
                tmpReturnData = TaskListActions.GetCallbackResult();
            }

            string tmpActionResults = SharepointManager.PullOut(tmpReturnData, SharepointManager.ReturnTypes.Data);

            // Only a result containing the ~~~ marker updates the panels; any other result leaves
            // them and the cached properties as they were.
            if (tmpActionResults.Contains("~~~"))
            {
                string[] sepearaor = new string[] { "~~~" };
                string[] tmpTempData = tmpActionResults.Split(sepearaor, StringSplitOptions.RemoveEmptyEntries);

                // The split falls inside one HTML table, so the first half gets closing tags for
                // its cell, row and table, and the second half gets a matching table opening. For
                // example 'A~~~B' gives 'A</td></tr></table>' and '<table ...><tr><td>B'.
                string firstData = tmpTempData[0] + "</td></tr></table>";
                string secondData = "<table class=\"ms-listviewtable\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\" style=\"width:100%;border-collapse:collapse;\"><tr><td>" + tmpTempData[1];

                // Each key is added the first time and overwritten afterwards, so postbacks can
                // redraw both panels from helper.Properties without another callback.
                if (helper.Properties["TableData1"] == null)
                {
                    helper.Properties.Add("TableData1", firstData);
                }
                else
                {
                    helper.Properties["TableData1"].Value = firstData;
                }

                if (helper.Properties["TableData2"] == null)
                {
                    helper.Properties.Add("TableData2", secondData);
                }
                else
                {
                    helper.Properties["TableData2"].Value = secondData;
                }

                innerFirstData.InnerHtml = firstData;
                innerSecondData.InnerHtml = secondData;
            }
        }
        #endregion

        #region Page Events
        /// <summary>
        /// Reading Configuration builds and caches it if that has not happened yet; a failure while
        /// building it closes the form with the error message.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (Configuration.CSSFileRelativePath != null)
            {
                string tmpTest = Configuration.CSSFileRelativePath;
            }
        }

        /// <summary>
        /// A menu item with value 'First' shows view 0 and any other value shows view 1, so extra
        /// menu items still only switch between those two views.
        /// </summary>
        protected void ThisMenuItem_Click(object sender, MenuEventArgs e)
        {
            if (e.Item.Value == "First")
            {
                this.MultiView1.ActiveViewIndex = 0;
            }
            else
            {
                this.MultiView1.ActiveViewIndex = 1;
            }
        }

        /// <summary>
        /// Reports 'true~', the same status~text form the Configuration getter uses for 'false~',
        /// and asks the helper to close the form.
        /// </summary>
        protected void Close_Me(object sender, EventArgs e)
        {
            helper.OutputData = "true~";
            helper.CloseForm = true;
        }

        /// <summary>
        /// Callback argument shared within one request: Page_Load sets it and DataBind sends it.
        /// </summary>
        string sender1 = "";
        protected void Page_Load(object sender, EventArgs e)
        {

            sender1 = String.Empty;
            // A sender1 query string value wins. Otherwise the argument is built from
            // pipe-separated key~value pairs; for example, K2Server 'srv' and SerialNumber '12_3'
            // give 'K2Server~srv|GenericAction~displayDataFields|SerialNumber~12_3'. That branch
            // reads the Value of both properties, so both keys must exist.
            if (Request.QueryString["sender1"] != null)
            {
                sender1 = Request.QueryString["sender1"].ToString();
            }
            else
            {
                sender1 = "K2Server~" + helper.Properties["K2Server"].Value
                    + "|GenericAction~displayDataFields"
                    + "|SerialNumber~" + helper.Properties["SerialNumber"].Value;
            }


            // Only the first request sets the title and description and calls the server;
            // postbacks reuse the HTML that DataBind cached.
            if (IsPostBack == false)
            {
                if (helper.Properties["Title"] != null)
                {
                    GoPageTile.Text = helper.Properties["Title"].Value;
                }

                if (helper.Properties["Description"] != null)
                {
                    FoPageDescription.Text = helper.Properties["Description"].Value;
                }

                DataBind();
            }
            else
            {
                // TableData1 is present only after DataBind has stored both halves, so TableData2
                // is read along with it.
                if (helper.Properties["TableData1"] != null)
                {
                    innerFirstData.InnerHtml = helper.Properties["TableData1"].Value;
                    innerSecondData.InnerHtml = helper.Properties["TableData2"].Value;                                     
                }
            }


        }

        #endregion
        #region Public Properties
        /// <summary>
        /// Passes through the ProductVersion of TaskListActions, so reading it creates the
        /// TaskListControlPage and the Configuration if they do not exist yet.
        /// </summary>
        public String ProductVersion
        {
            get
            {
                return TaskListActions.ProductVersion;
            }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Creates one TaskListControlPage per page instance and gives it the Configuration; later
        /// reads return the same object.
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
        /// <summary>
        /// Built once per page instance: from helper.SerializedSettings when they are present,
        /// otherwise as a new object filled by SharepointManager.GetDefaultSettings. Any exception
        /// sets OutputData to 'false~' plus the message, closes the form and returns null.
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
                    helper.OutputData = "false~" + ex.Message;
                    helper.CloseForm = true;
                    return null;
                }
            }
        }


        #endregion
    }
}
