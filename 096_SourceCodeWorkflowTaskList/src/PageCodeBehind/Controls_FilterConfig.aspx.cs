/*
 * Runs a modal page where a user manages saved task-list filters and out-of-office settings. On
 * the first request it reads the stored filter and configuration from the modal helper. It then
 * builds the filter editor HTML as one string, filled with resource labels, and puts it into
 * CriteriaVacum; a lazily built out-of-office control is added to SecondDiv. Client callbacks are
 * routed by looking for a GenericAction~SaveSetting pair: those go to the task list control and
 * all others to the out-of-office control. On close, Close_Me checks the out-of-office forwarding,
 * sends the filter and out-of-office XML through the task list control, persists the filter and
 * reports back through helper.OutputData and helper.CloseForm.
 */
using System;
using System.Text;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Xml;
using System.Web;
using System.Xml.Xsl;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.IO;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.TaskList.Modal;
using SourceCode.Workflow.TaskList.General;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    /// <summary>
    /// Implements ICallbackEventHandler, so a client callback calls RaiseCallbackEvent and then
    /// GetCallbackResult on the same page instance. The per-request FromOOOControl flag carries the
    /// routing choice from the first call to the second. Configuration, TaskListControl and
    /// MyTaskListOOOControl are each created on first access and then reused for the rest of the
    /// request.
    /// </summary>
    public class Controls_FilterConfig : ModalPage, ICallbackEventHandler
    {
        /// <summary>
        /// Client id of SecondDiv's parent, assigned in OnLoad on every request. It prefixes the
        /// element ids that RenderFilterConfig writes and is passed to the XSLT as ClientID. With a
        /// parent id of p, the editor container becomes p_FilterConfig and the field list
        /// p_ddlFilterField. Code that runs before OnLoad sees an empty string.
        /// </summary>
        private string ParentID = string.Empty;
        /// <summary>
        /// Filled on the first read of Configuration. If deserializing throws, it stays null, so
        /// the next read of Configuration tries again.
        /// </summary>
        private TaskListConfigurationProperties   mConfiguration = null;
        /// <summary>
        /// Created by the TaskListControl getter and given the current Configuration once, when it
        /// is first built.
        /// </summary>
        private TaskListControlPage tlControl = null;
        /// <summary>
        /// Created and configured by the MyTaskListOOOControl getter. SetConfigTaskListOOOControl
        /// writes to this field directly, so the field has to be assigned before that method runs.
        /// </summary>
        private TaskListOOOControl _taskListOOOControl = null;
        /// <summary>
        /// Filter set deserialized in LoadUserFilter. When the FilterCriteria helper property is
        /// absent it stays null, and RenderFilterConfig then writes no saved filter rows.
        /// </summary>
        private SerializableFilter filterCriteria = null;
        private string otherUniqueONID = "";

        #region VARIABLES
        protected System.Web.UI.HtmlControls.HtmlGenericControl innerFirstData;
        protected System.Web.UI.WebControls.TextBox NewID;
        protected System.Web.UI.HtmlControls.HtmlInputControl btnStarter;
        protected System.Web.UI.WebControls.Button Zapper;
        /// <summary>
        /// Holds the serialized filter text. It is filled from the helper on the first load, and
        /// its posted Value is what Close_Me saves. Its UniqueID is given to the XSLT, to the
        /// generated markup and to the out-of-office control as its StateObject.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputControl _txtFilterTextID;
        /// <summary>
        /// Its posted Value is the out-of-office XML that Close_Me validates and sends with the
        /// save request. An empty value skips the forwarding check entirely.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputControl OutOfOfficeXml;
        /// <summary>
        /// SetConfigTaskListOOOControl replaces this with a new HiddenField whose value is
        /// OutOfOfficeXml's client id, and Render writes it out ahead of the page.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField OutOfOfficeXMLID;
        protected System.Web.UI.WebControls.Label ErrorMessage;
        protected System.Web.UI.HtmlControls.HtmlGenericControl _BodyID_FilterConfig;
        protected System.Web.UI.HtmlControls.HtmlGenericControl FilterCriteriaConfig;
        /// <summary>
        /// Receives the filter editor HTML as InnerHtml on the first request. It is always shown or
        /// hidden as the opposite of SecondDiv.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl CriteriaVacum;
        /// <summary>
        /// Hosts the out-of-office control, which CreateChildControls adds. The client id of this
        /// div's parent becomes ParentID.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl SecondDiv;

        /// <summary>
        /// Carries data in and out of the modal. Properties and SerializedSettings are read from
        /// it, and OutputData plus CloseForm report the outcome. OutputData values set here are
        /// "Refresh", "Refresh~", "true~" or "false~" followed by a message.
        /// </summary>
        protected SourceCode.Workflow.TaskList.Modal.WebModalWindowHelper helper;
        protected System.Web.UI.WebControls.MultiView MultiView1;
        protected System.Web.UI.WebControls.View Second;
        protected System.Web.UI.WebControls.Label GoPageTile;

        /// <summary>
        /// Shows the page description, and also the error text from ShowErrorMsg in red.
        /// </summary>
        protected System.Web.UI.WebControls.Label FoPageDescription;

        /// <summary>
        /// People picker set up in OnLoad. Its Labels attribute is filled on the first request
        /// only; its actions object and button options are set on every request.
        /// </summary>
        protected Controls_userPicker userPicker1;
        #endregion

        #region JavaScripts

        /// <summary>
        /// Looks up the localized cancel text from the resource set each time it is read; nothing
        /// is cached.
        /// </summary>
        protected string JSCancel
        {
            get { return Resources.GetAvailableResources().GetString("JSCancel"); }
        }

        #endregion

        #region EVENTS

        #region Page Load
        /// <summary>
        /// Runs on every request but builds the filter editor only when the page is not a postback.
        /// Any exception, including one thrown while reading configuration or rendering, is logged
        /// and turned into a message in FoPageDescription, so the page still renders.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                string oofid = OutOfOfficeXml.ClientID;
                string oofparentId = OutOfOfficeXml.Parent.ClientID;

                // Button and picker captions are reset from resources on every request, postbacks
                // included, and the error label is hidden each time.
                userPicker1.CloseText = Resources.GetAvailableResources().GetString("JSClose");

                ErrorMessage.Visible = false;
                btnStarter.Value = Resources.GetAvailableResources().GetString("JSOK");
                Zapper.Text = Resources.GetAvailableResources().GetString("JSOK");
                if (!Page.IsPostBack)
                {
                    // Must run before RenderFilterConfig, because the render writes saved filter
                    // rows only when LoadUserFilter has set filterCriteria.
                    LoadUserFilter();
                    
                    // RenderFilterConfig writes through an HtmlTextWriter over a StringWriter, so
                    // the whole editor is gathered into one string and placed in InnerHtml instead
                    // of being rendered as controls.
                    StringWriter strWriter = new StringWriter();
                    HtmlTextWriter htmlWriter = new HtmlTextWriter(strWriter);
                    RenderFilterConfig(htmlWriter);
                    CriteriaVacum.InnerHtml = strWriter.ToString();
                    strWriter.Dispose();
                    htmlWriter.Dispose();

                    // The title is optional and HTML-encoded before display; the description uses
                    // FilterDescription, which falls back to an empty string.
                    if (helper.Properties["Title"] != null)
                    {
                        GoPageTile.Text = HttpUtility.HtmlEncode(helper.Properties["Title"].Value);
                    }

                    FoPageDescription.Text = HttpUtility.HtmlEncode(FilterDescription);
                }
            }
            catch (Exception ex)
            {
                EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_FilterConfig] [Page_Load] failed to execute.", ex);
                ShowErrorMsg("Form could not load. Please check the error logs for more information.");
            }
        }


        protected override void OnPreInit(EventArgs e)
        {
            Response.CacheControl = "no-cache";
            Response.AddHeader("Pragma", "no-cache");
            Response.Expires = -1;
            Response.Cache.SetNoStore();
            Response.Cache.SetNoServerCaching();
            base.OnPreInit(e);
        }

        /// <summary>
        /// ParentID is assigned before base.OnLoad raises the Load event, so Load handlers such as
        /// Page_Load already have the id prefix they need for rendering.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            ParentID = this.SecondDiv.Parent.ClientID;
            if (!Page.IsPostBack)
            {
                userPicker1.PeoplePickerDescription = "Select an exception user.";
                string userLabel = string.Empty;
                // Builds a "~"-terminated label list with the user label first, and drops any
                // other label equal to it, ignoring case. For example, a user label A with labels
                // {a, B} gives "A~B~". With an empty user label, only empty labels are dropped.
                string[] selectLabels = TaskListControl.GetLabels(Configuration, out userLabel);
                string strLabels = "";
                if (!string.IsNullOrEmpty(userLabel))
                {
                    strLabels += userLabel + "~";
                }

                foreach (string s in selectLabels)
                {
                    if (!s.Equals(userLabel, StringComparison.OrdinalIgnoreCase))
                    {
                        strLabels += s + "~";
                    }
                }
                userPicker1.Attributes.Add("Labels", strLabels);
            }
            // Set on every request, unlike the labels, so the picker always has the task list
            // actions and shows multi-select without its own buttons.
            userPicker1.TaskListActions = TaskListControl;
            userPicker1.ShowButtons = false;
            userPicker1.CanMultiSelect = true;

            base.OnLoad(e);
        }

        /// <summary>
        /// Reading MyTaskListOOOControl here creates and configures the out-of-office control on
        /// first use. This also replaces OutOfOfficeXMLID, so the control and the hidden field
        /// exist whenever child controls are built.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            SecondDiv.Controls.Add(MyTaskListOOOControl);
        }

        /// <summary>
        /// Writes OutOfOfficeXMLID ahead of the page's own markup, so the hidden field holding
        /// OutOfOfficeXml's client id appears in every rendered response.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.OutOfOfficeXMLID.RenderControl(writer);
            base.Render(writer);
        }

        #endregion

        #region Internal Code for call back events
        /// <summary>
        /// Called after RaiseCallbackEvent in the same request. For out-of-office requests it
        /// returns that control's result. For save-setting requests it marks the modal to close
        /// with "Refresh" and returns the fixed text "DoNothing" to the client script.
        /// </summary>
        string ICallbackEventHandler.GetCallbackResult()
        {
            if (FromOOOControl)
            {
                return MyTaskListOOOControl.GetCallbackResult();
            }
            else
            {
                helper.OutputData = "Refresh";
                helper.CloseForm = true;

                return "DoNothing";
            }
        }

        /// <summary>
        /// Starts by assuming the out-of-office control. It splits the argument into "|"-separated
        /// pairs and each pair on "~", and switches to the task list control only when a pair is
        /// exactly GenericAction~SaveSetting. For example, "GenericAction~SaveSetting|SaveValue~x"
        /// goes to TaskListControl, while an argument with no such pair goes to the out-of-office
        /// control. Empty pairs are skipped.
        /// </summary>
        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            FromOOOControl = true;
            //Detect out of office request
            string[] objEventSplitArray = eventArgument.Split('|');
            foreach (string keyValuePair in objEventSplitArray)
            {
                if (keyValuePair != null && keyValuePair != "")
                {
                    //get the action request
                    string[] objData = keyValuePair.Split('~');

                    if (objData[0] == "GenericAction" && objData[1] == "SaveSetting")
                    {
                        FromOOOControl = false;
                        break;
                    }
                }
            }

            if (FromOOOControl)
            {
                MyTaskListOOOControl.RaiseCallbackEvent(eventArgument);
            }
            else
            {
                TaskListControl.RaiseCallbackEvent(eventArgument);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Passes through the task list control's product version, creating that control and
        /// loading configuration if neither exists yet.
        /// </summary>
        public String ProductVersion
        {
            get
            {
                return TaskListControl.ProductVersion;
            }
        }

        public String UniqueONID
        {
            get
            {
                return otherUniqueONID;
            }
            set
            {
                otherUniqueONID = "";
            }
        }

        public string OOBDescription
        {
            get { return Resources.GetAvailableResources().GetString("JSOOOConfiguration") + " (" + this.Configuration.SecurityLabel + ":" + this.Configuration.CurrentTasklistUser.Replace(@"\", @"\\") + ")"; }
        }

        /// <summary>
        /// Returns the modal's Description property, or an empty string when it is absent.
        /// Page_Load HTML-encodes the result before display.
        /// </summary>
        public string FilterDescription
        {
            get {
                if (helper.Properties["Description"] != null)
                {
                    return helper.Properties["Description"].Value;
                }
                else return "";            
            }
        }

        private SerializableFilter FilterCriteria
        {
            get { return filterCriteria; }
            set { filterCriteria = value; }
        }

        #region OOO
        /// <summary>
        /// The first read creates the control and then configures it through
        /// SetConfigTaskListOOOControl. That order matters because the configuring method writes to
        /// _taskListOOOControl directly. Later reads return the same instance.
        /// </summary>
        private TaskListOOOControl MyTaskListOOOControl
        {
            get {

                if (_taskListOOOControl == null)
                {
                    _taskListOOOControl = new TaskListOOOControl();
                    SetConfigTaskListOOOControl();
                }
                return _taskListOOOControl;
            }
            set { _taskListOOOControl = value;}
        }
        #endregion

        /// <summary>
        /// Creates the task list control once and gives it Configuration at that moment. If
        /// Configuration failed and returned null, the control keeps that null.
        /// </summary>
        private TaskListControlPage TaskListControl
        {
            get
            {
                if (tlControl == null)
                {
                    tlControl = new TaskListControlPage();
                    tlControl.Configuration = Configuration;
                }
                return tlControl;
            }
        }

        /// <summary>
        /// Loads settings once: it deserializes helper.SerializedSettings when present, and
        /// otherwise starts from defaults filled by SharepointManager. On an exception it logs,
        /// sets OutputData to "false~" plus the message, asks the modal to close and returns null.
        /// Because the field stays null, the next read tries again.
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
                    EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_FilterConfig] [Configuration] failed to Deserialize.", ex);
                    return null;
                }
            }
        }

        #endregion

        #region USER DATA
        /// <summary>
        /// Reads the stored filter from the FilterCriteria helper property and HTML-decodes it. The
        /// decoded text goes into the hidden filter textbox and is also deserialized into
        /// filterCriteria, so the client state and the rendered rows start from the same data.
        /// </summary>
        private void LoadUserFilter()
        {
            if (helper.Properties["FilterCriteria"] != null)
            {
                _txtFilterTextID.Value = HttpUtility.HtmlDecode(helper.Properties["FilterCriteria"].Value);
                FilterCriteria = SerializableFilter.Deserialize(_txtFilterTextID.Value);   
            }
        }

        #endregion

        #endregion

        #region Additional functions

        #region Oof
        /// <summary>
        /// Copies connection, path, label and permission settings from Configuration onto the new
        /// out-of-office control. It also creates the hidden field that tells client code the
        /// client id of OutOfOfficeXml. The control gets a fixed ID and this page's UniqueID as its
        /// parent id.
        /// </summary>
        void SetConfigTaskListOOOControl()
        {
            OutOfOfficeXMLID = new HiddenField();
            OutOfOfficeXMLID.ID = "OutOfOfficeXMLID";
            OutOfOfficeXMLID.Value = OutOfOfficeXml.ClientID;

            _taskListOOOControl.K2Server = Configuration.K2Server;
            _taskListOOOControl.K2HostServer = Configuration.K2HostServerName;
            // Converts the configured port to a 16-bit unsigned value; a port above 65535 or below
            // zero throws an OverflowException here.
            _taskListOOOControl.K2HostServerPort = Convert.ToUInt16(Configuration.K2HostServerPort);
            _taskListOOOControl.ConnectionString = Configuration.ConnectionString;
            _taskListOOOControl.StateObject = _txtFilterTextID.UniqueID;
            _taskListOOOControl.ParentUniqueId = UniqueID;
            _taskListOOOControl.ID = "MyOOFControl";
            // An authenticationMode app setting, when present, is used as given. Otherwise the
            // mode is chosen by detection in order: Windows, then Claims, and Forms when neither
            // applies.
            if (System.Configuration.ConfigurationManager.AppSettings["authenticationMode"] != null)
            {
                _taskListOOOControl.AuthentificationMode = System.Configuration.ConfigurationManager.AppSettings["authenticationMode"];
            }
            else
            {
                if (Utils.IsWindowsAuthentication())
                {
                    _taskListOOOControl.AuthentificationMode = "Windows";
                }
                else if (Utils.IsClaimsAuthentication())
                {
                    _taskListOOOControl.AuthentificationMode = "Claims";
                }
                else
                {
                    _taskListOOOControl.AuthentificationMode = "Forms";
                }
            }

            // Image, script and stylesheet paths come from the task list control, so both controls
            // resolve resources from the same locations.
            _taskListOOOControl.ImagePath = TaskListControl.GetImagePath();
            _taskListOOOControl.JavascriptPath = TaskListControl.GetJavascriptPath();
            _taskListOOOControl.StyleSheetPath = TaskListControl.GetStyleSheetPath();
            _taskListOOOControl.RenderTabs = false;
            _taskListOOOControl.IsInSharePoint = true;
            _taskListOOOControl.InstalledProduct = Configuration.InstalledProduct;
            _taskListOOOControl.SecurityLabel = Configuration.SecurityLabel;
            // The layout tab is rendered only when a table header divider style is configured, the
            // same test that RenderFilterConfig uses to add divider columns.
            _taskListOOOControl.RenderLayoutTab = Configuration.Styles.TableHeaderCellDivider != "" ? true : false;
            // Editing in the out-of-office control follows the same CanSaveFilters permission that
            // switches the filter editor between read-only and editable.
            _taskListOOOControl.CanEdit = Configuration.CanSaveFilters;
            // A managed user in the criteria overrides the control's user name; otherwise the
            // control keeps its own default.
            if (Configuration.Criteria.ManagedUser != null)
            {
                _taskListOOOControl.UserName = Configuration.Criteria.ManagedUser;
            }
        }

        #endregion

        /// <summary>
        /// Build the filter row HTML
        /// </summary>
        /// <returns></returns>
        private string BuildFilerRows()
        {
            // The XSLT receives the filter textbox UniqueID, the ParentID prefix and the image
            // path as parameters, so the generated rows can point at the same elements as the
            // surrounding markup.
            XsltArgumentList argList = new XsltArgumentList();
            argList.AddParam("FilterTextboxID", "", _txtFilterTextID.UniqueID);
            argList.AddParam("ClientID", "", ParentID);
            argList.AddParam("ImagePath", "", TaskListControl.GetImagePath());

            XmlDocument docFilterCriteria = new XmlDocument();

            // Serializes filterCriteria back to XML and loads it for the transform. The caller
            // writes rows only when filterCriteria is not null, which is what this line relies on.
            docFilterCriteria.LoadXml(filterCriteria.Serialize().Trim());
            return TaskListControl.WriteXslToString(docFilterCriteria, argList);
        }

        /// <summary>
        /// Builds the modal filter config location
        /// </summary>
        /// <param name="writer"></param>
        private void RenderFilterConfig(HtmlTextWriter writer)
        {
            String strAlternateRow = "";
            String strNormalRow = "";

            // Each writer.Write here uses a composite format string, so every literal brace in the
            // markup must be doubled or formatting throws. The conditional fragments are
            // concatenated before formatting, so placeholders such as {1} inside them are replaced
            // too. In this first block, {0} is ParentID, {1} the image path, {2} the filter
            // textbox UniqueID, and {3} to {5} the Add, Name and Default labels. Divider header
            // cells appear only when TableHeaderCellDivider is not empty.
            writer.Write(@"<div id=""{0}_FilterConfig"" style=""z-index:9050; height: 378px;"">
                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"" onmouseover=""ClosePopups()"">
                                
                                <tr" + strAlternateRow + @">
                                    <td>
                                        <table class=""ms-toolbar"" cellpadding=""2"" cellspacing=""0"" width=""100%"" style=""margin-bottom: 1px;"">
                                            <tr>                                                
                                               <td onclick=""AddFilter('{0}','{2}');"" style=""cursor: hand;"" nowrap=""nowrap"">
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                        <tr>
                                                            <td class=""ms-toolbar"">
                                                              <table cellpadding=""1"" cellspacing=""0"">
                                                                 <tr>
                                                                    <td class=""ms-toolbar"">
                                                                        <img src=""{1}add_large.gif""/>
                                                                    </td>                                                            
                                                                    <td class=""ms-toolbar"">
                                                                        {3}
                                                                    </td>
                                                                    <td width=""100%"" class=""ms-toolbar"">
                                                                    </td>
                                                                 </tr>
                                                              </table>
                                                            </td>
                                                        </tr>
                                                    </table>
                                                </td>                                                                                                            
                                               
                                            </tr>
                                        </table> 
                                    </td>
                                </tr>




                                <tr" + strNormalRow + @">
                                    <td valign=""middle"" align=""left"" width=""100%"">
                                        <div id=""{0}_HeaderID_FilterConfig"">
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                            <tr>" +
                                                (Configuration.Styles.TableHeaderCellDivider != "" ? "<th style=\"WHITE-SPACE: nowrap\" valign=\"middle\" class=\"ms-vh-div\"><img src=\"{1}column_left.gif\" align=\"left\"/></th>" : "") +
                                                "<th style=\"WHITE-SPACE: nowrap;padding-bottom:0px\" width=\"62%\" class=\"ms-vh2\">{4}</th>" +
                                                (Configuration.Styles.TableHeaderCellDivider != "" ? "<th style=\"WHITE-SPACE: nowrap\" valign=\"middle\" class=\"ms-vh-div\">\r\n                                                    <img src=\"{1}column_devider.gif\" /></th>" : "") +
                                                "<th class=\"ms-vh2\" style=\"WHITE-SPACE: nowrap;padding-bottom:0px\">{5}</th>\r\n                                                <th class=\"ms-vh2\" style=\"WHITE-SPACE: nowrap;padding:0px;width:20px\"></th>\r\n                                                <th class=\"ms-vh2\" style=\"WHITE-SPACE: nowrap;padding:0px;width:20px\"></th>" + 
                                                (Configuration.Styles.TableHeaderCellDivider != "" ? "<th style=\"WHITE-SPACE: nowrap\"  valign=\"middle\" class=\"ms-vh-div\"><img src=\"{1}column_right.gif\" align=\"right\"/></th>" : "") +
                                            @"</tr>
                                        </table>
                                        </div>
                                     </td>
                                </tr>
                                

                               
                                 <tr" + strNormalRow + @">
                                    <td style=""width: 100%;"" valign=""top"">
                                   
                                        <div style=""height: 324px; overflow-y: scroll; overflow-x: hidden;  width: 100%;"" id=""{0}_BodyID_FilterConfig"">
                                               <table id=""{0}_FilterTable"" width=""100%"" cellspacing=""0"" cellpadding=""1"">", ParentID, TaskListControl.GetImagePath(), _txtFilterTextID.UniqueID, Resources.GetAvailableResources().GetString("lblAdd"), Resources.GetAvailableResources().GetString("lblName"), Resources.GetAvailableResources().GetString("lblDefault"),Resources.GetAvailableResources().GetString("tabFilters"),  Resources.GetAvailableResources().GetString("tabColumns"),  Resources.GetAvailableResources().GetString("tabOOO"), TaskListControl.IsUserScope ? Resources.GetAvailableResources().GetString("lblFiltersDisabledPersonal") : Resources.GetAvailableResources().GetString("lblFiltersDisabledShared"));

            //write the loaded filters
            if (filterCriteria != null)
            {
                // Saved filters are inserted as XSLT-generated rows inside the open FilterTable.
                // The next write closes that table, so the two writes must stay in this order.
                writer.Write(BuildFilerRows());
            }

            // Closes the filter list and writes hidden context-menu divs for filters, criteria
            // items and delegates. When CanSaveFilters is false, the filter menu has only one
            // item, labelled by {5} (the disabled-view text). When it is true, the filter menu
            // offers edit ({3}) and delete ({4}).
            writer.Write(@"</table>
                                        </div>
                                 
                                    </td>
                                </tr>
                            </table>
                                                
                        </div>
                        <div id=""FilterRowPopupDiv"" style=""display: none; width: 96px; position: absolute;z-index:10000"">
                            <table class=""context_menu_main"">
                                <tr>
                                    <td class=""context_menu_second"">" +
                                        (!Configuration.CanSaveFilters ?
                                        @"<table cellpadding=""0"" cellspacing=""0"" style=""width: 72px; margin: 2px"" >
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}edit.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('EditFilter(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{5}</td></tr>
                                        </table>"
                                        :
                                        @"<table cellpadding=""0"" cellspacing=""0"" style=""width: 72px; margin: 2px"" >
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}edit.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('EditFilter(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{3}</td></tr>
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}delete.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('ConfirmDeleteFilter(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{4}</td></tr>
                                        </table>")+@"
                                    </td>
                                </tr>
                            </table>
                        </div>
                        <div id=""FilterCriteriaItemRowPopupDiv"" style=""display: none; width: 96px; position: absolute;z-index:10000"">
                            <table class=""context_menu_main"">
                                <tr>
                                    <td class=""context_menu_second"">
                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 72px; margin: 2px"" >
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}edit.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('EditFilterCriteriaItem(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{3}</td></tr>
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}delete.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('ConfirmDeleteFilterCriteriaItem(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{4}</td></tr>                            
                                        </table>
                                    </td>
                                </tr>
                            </table>
                        </div>
                        <div id=""DelegateRowPopupDiv"" style=""display: none; width: 96px; position: absolute;z-index:10000"">
                            <table class=""context_menu_main"">
                                <tr>
                                    <td class=""context_menu_second"">
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 72px; margin: 2px"" >
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}delete.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('ConfirmDeleteDelegate(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{4}</td></tr>                            
                                        </table>
                                    </td>
                                </tr>
                            </table>
                        </div>", ParentID, TaskListControl.GetImagePath(), _txtFilterTextID.UniqueID, Resources.GetAvailableResources().GetString("lblEdit"), Resources.GetAvailableResources().GetString("lblDelete"), Resources.GetAvailableResources().GetString("lblDisableFilterViewContextMenu"));
            // Writes the hidden criteria editor. Here {10} is the filter name label, {3} Add, {4}
            // to {7} the Field, Compare, Value and Logical column labels, {8} and {9} Edit and
            // Delete, and {11} the disabled message. When saving is not allowed, the name input is
            // read-only and the message replaces the add toolbar.
            writer.Write(@"<div id=""{0}_FilterCriteria"" class=""ms-WPBody"" style=""display: none; width:620px;height:255px;z-index:9054;"">
                            <table id=""ModFilterTable"" cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"" onmouseover=""ClosePopups()"">
                                <tr>
                                    <td>
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                            <tr>
                                                <td>
                                                    <table cellpadding=""0"" cellspacing=""5"" style=""width: 100%;"">
                                                        <tr>
                                                            <td nowrap>{10}:</td>
                                                            <td><input id=""{0}_txtFilterName"" " + (!Configuration.CanSaveFilters ? "readonly=readonly" : "") + @" friendlyname=""{0}_txtFilterName"" class=""ms-input"" maxlength=""30""/></td>
                                                            <td style=""width:100%"">&nbsp;</td>
                                                        </tr>
                                                    </table>
                                                </td>
                                            </tr>" +
                                            (!Configuration.CanSaveFilters ?
                                            @"<tr><td>
                                                       <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                        <tr style='height: 33px;'>
                                                            <td style='width:11px;valign:middle;'></td>
                                                            <td style='valign:middle;' class='ms-consoleerror'>{11}</td>
                                                        <tr>
                                                      </table>
                                                     </tr></td>"
                                            :
                                            @"<tr>
                                                <td align=""left"">
                                                    <table class=""ms-toolbar"" id=""moderation"" cellpadding=""2"" cellspacing=""0"" style=""width: 100%;"">
                                                        <tr>                                                             
                                                               <td onclick=""AddFilterCriteria('{0}_FilterCriteriaItem');"" style=""cursor: hand;"" nowrap=""nowrap"">
                                                                <table cellpadding=""1"" cellspacing=""0"" style=""width: 100%;"">
                                                                    <tr>                                                                 
                                                                        
                                                                        <td class=""ms-toolbar"">
                                                                            <img src=""{1}add_large.gif""/>
                                                                        </td>                                                                      
                                                                        <td class=""ms-toolbar"">
                                                                            {3}
                                                                        </td>
                                                                        <td width=""100%"" class=""ms-toolbar"">
                                                                        </td>
                                                                    </tr>
                                                                </table>
                                                            </td>
                                                            <td>&nbsp;<td>                                                       
                                                                                                                     
                                                        </tr>
                                                    </table> 
                                                </td>
                                            </tr>") +
                                            @"
                                            <tr>
                                                <td style=""height:1px""></td>
                                            </tr>
                                            <tr>
                                                <td valign=""middle"" align=""left"" class=""list_heading_repeat"" width=""100%"">
                                                    <div id=""{0}_HeaderID_FilterCriteriaConfig"">
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                        <tr>" +
                                                            (Configuration.Styles.TableHeaderCellDivider != "" ? "<th style=\"WHITE-SPACE: nowrap\" valign=\"middle\" class=\"ms-vh-div\"><img src=\"{1}column_left.gif\" align=\"left\"></th>" : "") +
                                                            "<th style=\"width:24%;WHITE-SPACE: nowrap;padding-bottom:0px\" class=\"ms-vh2\">\r\n                                                                {4}</th>" + 
                                                            (Configuration.Styles.TableHeaderCellDivider != "" ? "<th style=\"WHITE-SPACE: nowrap\" valign=\"middle\" class=\"ms-vh-div\"><img src=\"{1}column_devider.gif\" /></th>" : "") +
                                                            "<th style=\"width:24%;WHITE-SPACE: nowrap;padding-bottom:0px\"\" class=\"ms-vh2\">\r\n                                                                {5}</th>" + 
                                                            (Configuration.Styles.TableHeaderCellDivider != "" ? "<th style=\"WHITE-SPACE: nowrap\" valign=\"middle\" class=\"ms-vh-div\"><img src=\"{1}column_devider.gif\" /></th>" : "") +
                                                            "<th style=\"width:24%;WHITE-SPACE: nowrap;padding-bottom:0px\"\" class=\"ms-vh2\">\r\n                                                                {6}</th>" + 
                                                            (Configuration.Styles.TableHeaderCellDivider != "" ? "<th style=\"WHITE-SPACE: nowrap\" valign=\"middle\" class=\"ms-vh-div\"><img src=\"{1}column_devider.gif\" /></th>" : "") +
                                                            "<th style=\"WHITE-SPACE: nowrap;padding-bottom:0px\"\" class=\"ms-vh2\">\r\n                                                                {7}\r\n                                                              </th>\r\n                                                              <th class=\"ms-vh2\" style=\"WHITE-SPACE: nowrap;padding-bottom:0px\"></th>\r\n                                                              <th class=\"ms-vh2\" style=\"WHITE-SPACE: nowrap;padding-bottom:0px\"></th>" + 
                                                              (Configuration.Styles.TableHeaderCellDivider != "" ? "<th style=\"WHITE-SPACE: nowrap\" valign=\"middle\" class=\"ms-vh-div\"><img src=\"{1}column_right.gif\" align=\"right\" /></th>" : "") +
                                                        @"</tr>
                                                    </table>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td style=""height: 100%; width: 100%;"" class=""darkerTableBorder"" valign=""top"">
                                                    <div style=""height: 173px; overflow-y: scroll; overflow-x: hidden;
                                                        width: 100%;"" id=""{0}_BodyID_FilterCriteriaConfig"">
                                                        <table id=""{0}_FilterCriteriaTable"" width=""602px"" cellspacing=""0"" cellpadding=""0"">
                                                        </table>
                                                    </div>
                                                </td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                            </table>
                        </div>
                        <div id=""FilterCriteriaRowPopupDiv"" style=""display: none; width: 96px; position: absolute;z-index:10000"">
                            <table class=""context_menu_main"">
                                <tr>
                                    <td class=""context_menu_second"">
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 72px; margin: 2px"" >
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}edit.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('EditFilterCriteria()');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{8}</td></tr>
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}delete.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('ConfirmDeleteFilterCriteria()');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{9}</td></tr>                            
                                        </table>
                                    </td>
                                </tr>
                            </table>
                       </div>", ParentID, TaskListControl.GetImagePath(), _txtFilterTextID.UniqueID, Resources.GetAvailableResources().GetString("lblAdd"), Resources.GetAvailableResources().GetString("lblField"), Resources.GetAvailableResources().GetString("lblCompareOperator"), Resources.GetAvailableResources().GetString("lblValue"), Resources.GetAvailableResources().GetString("lblLogicalOperator"), Resources.GetAvailableResources().GetString("lblEdit"), Resources.GetAvailableResources().GetString("lblDelete"), Resources.GetAvailableResources().GetString("lblFilterName"), TaskListControl.IsUserScope? Resources.GetAvailableResources().GetString("lblFiltersDisabledPersonal") : Resources.GetAvailableResources().GetString("lblFiltersDisabledShared"));

            // Opens the single-criterion dialog. This write uses its own argument list, so {1} is
            // the Field label here, not the image path as in the other blocks.
            writer.Write(@"<div id=""{0}_FilterCriteriaItem"" style=""display:none;width:350px;height:160px;z-index:9058;"">
                           <table cellpadding=""0"" cellspacing=""5"" border=""0"" style=""width:100%;"">
                                <tr>
                                    <td class=""ms-sectionheader"">
                                        <h3 class=""ms-standardheader"">{1}:</h3>
                                    </td>
                                    <td>", ParentID, Resources.GetAvailableResources().GetString("lblField"));

            // The field, compare and logical lists are built as detached DropDownLists and
            // rendered straight into the writer. They are not added to the page's control tree, so
            // they are read only by client script and not as server controls on postback.
            DropDownList fields = new DropDownList();

            fields.ID = ParentID + "_ddlFilterField";
            fields.Attributes.Add("friendlyname", ParentID + "_ddlFilterField");

            fields.Attributes.Add("onchange", "FilterField_Changed()");

            fields.CssClass = "ms-input";
            fields.Width = new Unit(100, UnitType.Percentage);


            // The filter scheme XML lists the selectable fields; each Filters/Filter node becomes
            // one option in the field list.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(TaskListControl.GetFilterXmlScheme());

            XmlNodeList nodeFilters = xmlDoc.SelectNodes("Filters/Filter");
            DropDownList ddlCompare;
            foreach (XmlNode value in nodeFilters)
            {
                // Each option is named after the filter's Name attribute and carries its operators
                // as a comma-joined attribute. For example, operators Equal and NotEqual give
                // Operators="Equal,NotEqual", with the trailing comma trimmed.
                ListItem li = new ListItem(value.Attributes["Name"].InnerText);
                XmlNodeList Operators = value.SelectNodes("Operators/Operator");
                String strOperators = "";
                foreach (XmlNode op in Operators)
                {
                    strOperators = strOperators + op.Attributes["Name"].InnerText + ",";
                }
                li.Attributes.Add("Operators", strOperators.TrimEnd(','));

                XmlNodeList OpUITypes = value.SelectNodes("Operators/Operator");
                String strOperatorsUIType = "";
                foreach (XmlNode op in OpUITypes)
                {
                    // UIType collects values only from operators that have one, and the attribute
                    // is omitted when none do. Its positions match Operators only when every
                    // operator defines a UIType.
                    strOperatorsUIType = strOperatorsUIType + ((op.Attributes["UIType"] != null) ? op.Attributes["UIType"].InnerText + "," : "");
                }
                if (strOperatorsUIType != "")
                {
                    li.Attributes.Add("UIType", strOperatorsUIType.TrimEnd(','));
                }

                // Only lookup and date fields get a LookUpValues attribute, which lists their
                // lookup names comma-joined in scheme order.
                if (value.Attributes["Type"].InnerText == "lookup" || value.Attributes["Type"].InnerText == "date")
                {
                    XmlNodeList nodeLookUp = value.SelectNodes("LookUpValues/LookUpValue");
                    String strLookUpValues = "";
                    foreach (XmlNode lookup in nodeLookUp)
                    {
                        strLookUpValues = strLookUpValues + lookup.Attributes["Name"].InnerText + ",";
                    }
                    li.Attributes.Add("LookUpValues", strLookUpValues.TrimEnd(','));
                }


                // Every option records its field type, so the client can tell lookup, date and
                // plain fields apart after the onchange handler fires.
                li.Attributes.Add("Type", value.Attributes["Type"].InnerText);

                fields.Items.Add(li);
            }

            fields.RenderControl(writer);
            writer.Write(@"</td>
                                </tr>
                                <tr>
                                    <td class=""ms-sectionheader"">
                                        <h3 class=""ms-standardheader"">{0}:</h3>
                                    </td>
                                    <td>", Resources.GetAvailableResources().GetString("lblCompareOperator"));
            // The compare list is rendered with no items; its options are not set on the server.
            ddlCompare = new DropDownList();
            ddlCompare.ID = ParentID + "_ddlFilterCompare";
            ddlCompare.Attributes.Add("friendlyname", ParentID + "_ddlFilterField");

            ddlCompare.Attributes.Add("onchange", "FilterCompare_Changed()");

            ddlCompare.CssClass = "ms-input";
            ddlCompare.Width = new Unit(100, UnitType.Percentage);
            ddlCompare.RenderControl(writer);
            // Writes the value row. It holds a text input, a value select and three hidden date
            // layouts (optional specific or relative date, single date, and between two dates),
            // with their calendar inputs disabled and paired hidden fields. Here {1} is the image
            // path again, {2} the Value label, {3} Specific date, {5} And, and {6} Relative date.
            writer.Write(@"</td>
                                </tr>
                                <tr>
                                    <td id=""{0}_lblFilterValue"" style=""vertical-align:top"" class=""ms-sectionheader"">
                                        <h3 class=""ms-standardheader"">{2}:</h3>
                                    </td>
                                    <td>
                                        <input id=""{0}_txtFilterValue"" style=""width: 165px;"" class=""ms-input""  friendlyname=""{0}_txtFilterValue"" maxlength=""250""/>
                                        <Select id=""{0}_ddlFilterValue"" class=""ms-input"" friendlyname=""{0}_ddlFilterValue"" style=""display:none; width: 170px;""></Select>
                                        <Div id=""{0}_caldOptional"" style=""display:none"">
                                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                                <tr>
                                                    <td>
                                                        <INPUT id=""{0}_SpecificDateValue"" onclick=""SpecificDateValue_Click('{0}')"" type=""radio"" CHECKED name=""{0}_DateValue""/>
                                                        <LABEL for=""{0}_SpecificDateValue"" class=""ms-vb"">{3}</LABEL>
                                                    </td>
                                                </tr>
                                                <tr>
                                                    <td>
                                                        <input type=""text"" id=""{0}_caldOptionalValue"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width: 140px;""/>
                                                        <img id=""{0}_child_caldOptionalValue"" src=""{1}WL_Calendar.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left;vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""{0}_hid_caldOptionalValue""/>
                                                    </td>
                                                </tr>
                                                <tr>
                                                    <td>
                                                        <INPUT id=""{0}_RelativeDateValue"" onclick=""RelativeDateValue_Click('{0}')"" type=""radio"" name=""{0}_DateValue""/><LABEL class=""ms-vb"" for=""{0}_RelativeDateValue"">{6}</LABEL>
                                                    </td>
                                                </tr>
                                                <tr>
                                                    <td>
                                                        <Select id=""{0}_ddlDateFilterValue"" style=""width: 170px;"" class=""ms-input"" friendlyname=""{0}_ddlDateFilterValue""></Select>
                                                    </td>
                                                </tr>
                                            </table>
                                        </Div>
                                        <Div id=""{0}_caldSingle"" style=""display:none"">
                                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                                <tr>
                                                    <td>
                                                        <input type=""text"" id=""{0}_caldSingleValue"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width: 140px;""/>
                                                        <img id=""{0}_child_caldSingleValue"" src=""{1}WL_Calendar.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left;vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""{0}_hid_caldSingleValue""/>
                                                    </td>
                                                </tr>
                                            </table>                                                
                                        </Div>
                                        <Div id=""{0}_caldBetween"" style=""display:none"">
                                           <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                                <tr>
                                                    <td>
                                                        <input type=""text"" id=""{0}_caldBetween1"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width: 140px;""/>
                                                        <img id=""{0}_child_caldBetween1"" src=""{1}WL_Calendar.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left;vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""{0}_hid_caldBetween1""/>
                                                    </td>
                                                </tr>
                                                <tr>
                                                     <td class=""ms-vb"">{5}</td>
                                                </tr>
                                                <tr>
                                                    <td>
                                                        <input type=""text"" id=""{0}_caldBetween2"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width: 140px;""/>
                                                        <img id=""{0}_child_caldBetween2"" src=""{1}WL_Calendar.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left;vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""{0}_hid_caldBetween2""/>
                                                    </td>
                                                </tr>
                                            </table>
                                        </Div>
                                    </td>
                                </tr>
                                <tr>
                                    <td id =""{0}_tdFilterLogical"" class=""ms-sectionheader"">
                                        <h3 class=""ms-standardheader"">{4}:</h3>
                                    </td>
                                    <td>", ParentID, TaskListControl.GetImagePath(), Resources.GetAvailableResources().GetString("lblValue"), Resources.GetAvailableResources().GetString("lblSpecificDate"), Resources.GetAvailableResources().GetString("lblLogicalOperator"), Resources.GetAvailableResources().GetString("lblAnd"), Resources.GetAvailableResources().GetString("lblRelativeDate"));
            DropDownList ddlLogical;
            ddlLogical = new DropDownList();
            ddlLogical.ID = ParentID + "_ddlFilterLogical";
            ddlLogical.Attributes.Add("friendlyname", ParentID + "_ddlFilterLogical");
            ddlLogical.CssClass = "ms-input";
            ddlLogical.Width = new Unit(100, UnitType.Percentage);
            // Enum.GetNames returns the WCLogical names ordered by their underlying values, and
            // each name becomes both the text and the value of an option.
            foreach (string value in Enum.GetNames(typeof(SourceCode.Workflow.Client.WCLogical)))
            {
                ListItem li = new ListItem(value);
                ddlLogical.Items.Add(li);
            }
            ddlLogical.RenderControl(writer);

            // Closes the cell, row, table and dialog div that the opening write of this dialog
            // left open.
            writer.Write("</td></tr></table></div>");
        }


        /// <summary>
        /// Handles the OK action. It first checks that an out-of-office user has a live forward
        /// destination, then saves only if CanSaveFilters allows it, and otherwise just closes with
        /// "true~". Any exception outside the inner save block, such as malformed XML or a missing
        /// UserStatus element, is logged, shown as a message and keeps the form open.
        /// </summary>
        protected void Close_Me(object sender, System.EventArgs e)
        {
            try
            {
                bool blValidateOOFUser = true;
                // The check applies only when out-of-office XML was posted and its UserStatus is
                // "oof", compared ignoring case. Empty XML or any other status passes.
                if (!string.IsNullOrEmpty(OutOfOfficeXml.Value))
                {
                    XmlDocument oooXml = new XmlDocument();
                    // With no resolver, loading the posted XML does not fetch any external
                    // resources that the document refers to.
                    oooXml.XmlResolver = null;
                    oooXml.LoadXml(OutOfOfficeXml.Value);
                    if (oooXml.GetElementsByTagName("UserStatus").Item(0).InnerText.ToLower() == "oof")
                    {
                        XmlNodeList nodes = oooXml.GetElementsByTagName("WorkType");
                        if (nodes.Count > 0)
                        {
                            // Only WorkType nodes with children whose type is "normal" (ignoring
                            // case) are checked. With no WorkType nodes at all, the check fails.
                            foreach (XmlNode work in nodes)
                            {
                                if (work.HasChildNodes && work.Attributes["type"].Value.ToLower() == "normal")
                                {
                                    XmlNode destinations = work.SelectSingleNode("Destinations");

                                    // A normal work type without destinations fails the check and
                                    // stops the scan of the remaining work types.
                                    if (destinations.HasChildNodes)
                                    {
                                        int max = 0;
                                        // Counts until it finds the first destination that is not
                                        // marked Deleted (ignoring case), so max ends as 0 or 1.
                                        // Two destinations both marked Deleted="deleted" leave max
                                        // at 0 and fail the check. One without a Deleted attribute
                                        // passes at once.
                                        foreach (XmlNode dest in destinations)
                                        {
                                            if (dest.Attributes["Deleted"] != null)
                                            {
                                                if (dest.Attributes["Deleted"].Value.ToLower() == "Deleted".ToLower())
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    max++;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                max++;
                                                break;
                                            }
                                        }
                                        if (max == 0)
                                        {
                                            blValidateOOFUser = false;
                                        }
                                    }
                                    else
                                    {
                                        blValidateOOFUser = false;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            blValidateOOFUser = false;
                        }
                    }
                }
                // On failure the form stays open with the out-of-office section shown and the
                // criteria hidden. A startup script call to RunOOB runs on the client when the
                // page loads.
                if (!blValidateOOFUser)
                {
                    ShowErrorMsg("Please ensure you have added at least one forward user");
                    helper.CloseForm = false;
                    this.CriteriaVacum.Style.Add(HtmlTextWriterStyle.Display, "none");
                    this.SecondDiv.Style.Add(HtmlTextWriterStyle.Display, "");

                    Page.ClientScript.RegisterStartupScript(Page.GetType(), "SetOOBTabs", "RunOOB();", true);
                }
                else if (Configuration.CanSaveFilters)
                {
                    
                    string strData = string.Empty;

                    // Builds a callback argument in the same "key~value" pairs joined by "|" that
                    // RaiseCallbackEvent parses: GenericAction~SaveSetting, the filter text, the
                    // out-of-office XML and OOOAction~true. This is the shape that routes to the
                    // task list control.
                    strData = strData + "GenericAction~SaveSetting|SaveValue~" + _txtFilterTextID.Value;
                    strData = strData + "|OOOsharingSettings~" + OutOfOfficeXml.Value;
                    strData = strData + "|OOOAction~true";


                    if (strData != string.Empty)
                    {
                        try
                        {
                            // Calls the task list control directly, raise then get result, in the
                            // same order the callback interface uses.
                            TaskListControl.RaiseCallbackEvent(strData);
                            string result = TaskListControl.GetCallbackResult();
                            // A result containing "pageexceptionthrown" is turned into an
                            // exception whose message is the second "~|~"-separated part. For
                            // example, "pageexceptionthrown~|~Timeout" raises "Timeout", which the
                            // catch below reports.
                            if (result.Contains("pageexceptionthrown"))
                            {
                                throw new Exception(result.Split(new string[] { "~|~" }, StringSplitOptions.RemoveEmptyEntries)[1]);
                            }
                            else
                            {
                                // The filter is persisted only after the settings call succeeds.
                                // On success the modal closes with "Refresh~" so the caller
                                // reloads.
                                if (SaveFilter(_txtFilterTextID.Value))
                                {
                                    helper.OutputData = "Refresh~";
                                    helper.CloseForm = true;
                                }
                                else
                                {
                                    ShowErrorMsg("Could not save filter data. Please check the error logs for more information.");
                                    helper.OutputData = "false~Could not save the user data";
                                    helper.CloseForm = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Save failures keep the form open, show a generic message on the page
                            // and return "false~" plus the exception message to the caller.
                            EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_FilterConfig] [SaveFilter] failed to execute.", ex);
                            ShowErrorMsg("Could not save user data. Please check the error logs for more information.");
                            helper.OutputData = "false~" + ex.Message;
                            helper.CloseForm = false;
                        }
                    }
                }
                else
                {
                    // Without permission to save, nothing is sent; the modal just closes and
                    // reports "true~".
                    helper.OutputData = "true~";
                    helper.CloseForm = true;
                }
            }
            catch (Exception ex)
            {
                // OutputData is left unchanged here; only CloseForm is cleared, so the form stays
                // open with the error message.
                EventLogFactory.WriteError("[SourceCode.Workflow.TaskList.PageCodeBehind.Controls_FilterConfig] [Close_Form] failed to execute.", ex);
                ShowErrorMsg("Could not save user data. Please check the error logs for more information.");
                helper.CloseForm = false;
            }
        }

        #region HELPER FUNCTIONS

        /// <summary>
        /// Errors reuse the description label, in red, instead of the ErrorMessage label, which
        /// Page_Load hides on every request.
        /// </summary>
        private void ShowErrorMsg(string errorMessage)
        {           
            FoPageDescription.Text = errorMessage;
            FoPageDescription.ForeColor = Color.Red;
        }

        /// <summary>
        /// Defaults to true when the IsUserScope property is absent. When the property is present
        /// but not parseable, TryParse sets the value to false, so "yes" gives false and "True"
        /// gives true.
        /// </summary>
        private bool IsUserScope
        {
            get
                {
                    bool isUserScope = true;
                    if (helper.Properties["IsUserScope"] != null)
                    {
                        Boolean.TryParse(helper.Properties["IsUserScope"].Value, out isUserScope);
                    }
                    return isUserScope;
                }
        }

        /// <summary>
        /// Returns true whenever the client call finishes. Failures surface as exceptions, which
        /// Close_Me catches, not as a false result; the using block disposes the client either way.
        /// </summary>
        private bool SaveFilter(string UserFilter)
        {
            bool result = false;
            using (SmartObjectClient client = new SmartObjectClient(Configuration.K2HostServerName, Configuration.K2HostServerPort))
            {
                // The final argument is false for a user-scope save and true otherwise, while the
                // filter text, web part id and current user are the same in both branches.
                if (IsUserScope)
                {
                    client.SaveFilter(UserFilter, WebPartID, Utils.GetCurrentUser(Configuration), false);
                }
                else
                {
                    client.SaveFilter(UserFilter, WebPartID, Utils.GetCurrentUser(Configuration), true);
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Reads the web part id from the modal's WebpartID property. SaveFilter uses it as the key
        /// under which the filter is stored.
        /// </summary>
        private string WebPartID
        {
            get
            {
                return helper.Properties["WebpartID"].Value;
            }
        }

        #endregion

        /// <summary>
        /// Starts true on each page instance; RaiseCallbackEvent sets it and GetCallbackResult
        /// reads it within the same callback.
        /// </summary>
        private bool FromOOOControl = true;
        /// <summary>
        /// The "First" item shows the filter criteria and hides the out-of-office section, with the
        /// description restored. Any other item does the reverse and shows the out-of-office
        /// heading, but only when a current task-list user is set. Both texts are HTML-encoded.
        /// </summary>
        protected void ThisMenuItem_Click(object sender, MenuEventArgs e)
        {
            if (e.Item.Value == "First")
            {
                CriteriaVacum.Style.Add(HtmlTextWriterStyle.Display, "");
                SecondDiv.Style.Add(HtmlTextWriterStyle.Display, "none");
                FoPageDescription.Text = HttpUtility.HtmlEncode(helper.Properties["Description"].Value);
            }
            else
            {
                CriteriaVacum.Style.Add(HtmlTextWriterStyle.Display, "none");
                SecondDiv.Style.Add(HtmlTextWriterStyle.Display, "");
                if (!string.IsNullOrEmpty(Configuration.CurrentTasklistUser))
                {
                    FoPageDescription.Text = HttpUtility.HtmlEncode(Resources.GetAvailableResources().GetString("JSOOOConfiguration") + " (" + Configuration.SecurityLabel + ":" + Configuration.CurrentTasklistUser + ")");   
                }
            }
        }

        #endregion
    }
}
