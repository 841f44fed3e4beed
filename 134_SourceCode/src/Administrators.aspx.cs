/*
 * Builds the out-of-office management page for a workflow server. On load it registers the page's
 * client scripts and wraps the query string in a K2OtherItem, taking the name either as given or
 * through EncodeText.Decode64 with a deserialized xdata dictionary. It then configures a
 * TaskListOOOControl from that dictionary and the user's profile, adds it to OOOEditScreenHolder,
 * and emits script variables. It also writes the breadcrumb and fills TopButtonBar1 with five
 * buttons. Any exception during load is shown on the page as a bold alert label and written to the
 * application log.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;

using System.DirectoryServices;
using System.Web.Services ;
using SourceCode.Management;
using SourceCode.WorkSpace.Web;

public partial class Management_Plugins_OutOfOffice_Pages_Administrators : System.Web.UI.Page
{
    #region Class Variables
    string _domain = string.Empty;
    /// <summary>
    /// Set only from the xdata dictionary in Page_Load; when the Data query value is used instead,
    /// the host name and port stay empty.
    /// </summary>
    private string _hostServerName = string.Empty;
    private string _hostServerPort = string.Empty;
    string _connectionString = string.Empty;
    string _searchFilter = string.Empty;
    string _user = string.Empty;
    string _group = string.Empty;

    #endregion
    #region public properties
    public string Domain
	{
		get{ return this._domain; }
		set{ this._domain = value; }
	}
    public string HostServerPort
    {
        get { return this._hostServerPort; }
        set { this._hostServerPort = value; }
    }
    public string HostServerName 
    {
        get { return this._hostServerName; }
        set { this._hostServerName = value; }
    }
    public string ConnectionString
    {
        get { return this._connectionString; }
        set { this._connectionString = value; }   
    }
    public string SearchFilter
    {
        get { return this._searchFilter; }
        set { this._searchFilter = value; }
    }
    public string User
    {
        get
        {
            return _user;
        }
        set
        {
            _user = value;
        }
    }
    public string Group
    {
        get
        {
            return _group;
        }
        set
        {
            _group = value;
        }
    }

    #endregion
    #region Public Methods
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            ClientScriptManager cs = this.Page.ClientScript;


            // Each include URL carries Common.FileVersion in its query string, so the URL changes
            // whenever that value changes.
            cs.RegisterClientScriptInclude("PageAJAX", "../../../../Script/PageAJAX.js?=" + Common.FileVersion);
            cs.RegisterClientScriptInclude("Generic", "../../../../Script/Generic.js?=" + Common.FileVersion);
            cs.RegisterClientScriptInclude("HostServer", "../../HostServer/Script/HostServer.js?=" + Common.FileVersion);
            cs.RegisterClientScriptInclude("ManagementGeneric", "../../../Script/ManagementGeneric.js?=" + Common.FileVersion);

            cs.RegisterClientScriptInclude("OUTOFOFFICE", "../Script/OUTOFOFFICE.js?=" + Common.FileVersion);
            
            SourceCode.Management.Plugins.K2Server.K2OtherItem item = null;
            Dictionary<string, string> reverseYellowPages = null;
            // A non-empty Data value selects the plain branch, which leaves reverseYellowPages
            // null, so the server settings block below is skipped.
            if (!string.IsNullOrEmpty(Request.QueryString["Data"]))
            {
                item = new SourceCode.Management.Plugins.K2Server.K2OtherItem(Request.QueryString["Name"], Request.QueryString["Data"]);
            }
            else
            {
                // In this branch Name is passed through EncodeText.Decode64, while the Data branch
                // uses it unchanged.
                reverseYellowPages = Management.DeserializeQueryString(Request.QueryString["xdata"]);
                item = new SourceCode.Management.Plugins.K2Server.K2OtherItem(EncodeText.Decode64(Request.QueryString["Name"]), reverseYellowPages);
            }


            SourceCode.Workflow.TaskList.PageCodeBehind.TaskListOOOControl taskListControl = new SourceCode.Workflow.TaskList.PageCodeBehind.TaskListOOOControl();
            if (reverseYellowPages != null)
            {
                // The dictionary indexer throws KeyNotFoundException for a missing key; the catch
                // below turns that into the on-page message.
                HostServerName = reverseYellowPages["HostServerName"];
                HostServerPort = reverseYellowPages["HostServerPort"];
                taskListControl.K2Server = reverseYellowPages["ServerName"];
                // Convert.ToUInt16 accepts 0 to 65535; "70000" throws OverflowException and a
                // non-numeric value throws FormatException, and both land in the catch.
                taskListControl.K2HostServerPort = Convert.ToUInt16(HostServerPort);
            }
            // Assigned outside the null check, so in the Data branch the control receives an empty
            // host name.
            taskListControl.K2HostServer = HostServerName;
            taskListControl.ImagePath = "../../../../TasklistControl/Images/";
            taskListControl.StyleSheetPath = "../../../../Styles/";
            taskListControl.JavascriptPath = "../../../../TasklistControl/Script/";
            // A missing SecurityLabel profile value makes ToString throw, which the catch reports.
            taskListControl.SecurityLabel = HttpContext.Current.Profile["SecurityLabel"].ToString();
            // The control is added to the placeholder before its ClientID is read at the Create
            // button, so that ID reflects its place in the page's control tree.
            OOOEditScreenHolder.Controls.Add(taskListControl);
            // Builds one script block that declares global JavaScript variables for the OK and
            // Cancel captions and the control's ParentUniqueId.
            System.Text.StringBuilder script = new System.Text.StringBuilder();
            script.Append(string.Format("var JSOK='{0}';", GetGlobalResourceObject("Management", "btnOK")));
            script.Append(string.Format("var JSCancel='{0}';", GetGlobalResourceObject("Management", "btnOK")));
            script.Append(String.Format("var _clientID='{0}';", taskListControl.ParentUniqueId));
            // The key check keeps the block from being registered twice under "OutOfOfficeUsers"
            // for this page type.
            if (!cs.IsClientScriptBlockRegistered("OutOfOfficeUsers"))
            {
                cs.RegisterClientScriptBlock(GetType(), "OutOfOfficeUsers", script.ToString(), true);
            }
            // The "Functional" view puts host:port first in the breadcrumb, and any other view
            // puts it after the workflow server crumb. Only the query-derived host values are
            // HTML-encoded; the resource strings are inserted as they are.
            if (Request.QueryString["viewType"] == "Functional")
            {
                
                lblProcName.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > " + GetGlobalResourceObject("Management","bcWorkflowServer") + " > "
                        + GetGlobalResourceObject("Management", "bcUsersGroups") + " > " + GetGlobalResourceObject("Management", "titleOutOfOfficeUsersManagement");
            }
            else
            {
                lblProcName.Text = GetGlobalResourceObject("Management", "bcWorkflowServer")  + " > " +
                    HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > " + GetGlobalResourceObject("Management", "bcUsersGroups") + " > "
                        + GetGlobalResourceObject("Management", "titleOutOfOfficeUsersManagement");
            }




            // Each button adds one entry to each of the six lists, so entries at the same index
            // across the lists describe one button.
            TopButtonBar1._ID.Add("btnCreate");
            TopButtonBar1.Image.Add("../../../../Images/add.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnAdd);
            // Passes the task list control's client ID so the script can find the control.
            TopButtonBar1.OnClick.Add("javascript:FindUsersOOOManagement('" + taskListControl.ClientID + "');");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.IsSearch.Add(false);

            TopButtonBar1._ID.Add("btnEdit");
            TopButtonBar1.Image.Add("../../../../Images/Edit.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnConfigureSettings);
            TopButtonBar1.OnClick.Add("javascript:EditOOOUsers();");
            // Edit and Delete start with "disabled", while Create, Save and Refresh get an empty
            // string.
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.IsSearch.Add(false);

            TopButtonBar1._ID.Add("btnSave");
            TopButtonBar1.Image.Add("../../../../Images/save.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnSave);
            TopButtonBar1.OnClick.Add("javascript:SaveOOOUsers();");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.IsSearch.Add(false);

            TopButtonBar1._ID.Add("btnDelete");
            TopButtonBar1.Image.Add("../../../../Images/delete.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnDelete);
            TopButtonBar1.OnClick.Add("javascript:DeleteOOOUsersConfirmation();");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.IsSearch.Add(false);

            TopButtonBar1._ID.Add("btnRefresh");
            TopButtonBar1.Image.Add("../../../../Images/refresh_green2.gif");
            // Unlike the other buttons, this label is a literal rather than a resource string.
            TopButtonBar1.Label.Add("Refresh");
            TopButtonBar1.OnClick.Add("javascript:GetUsers();");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.IsSearch.Add(false);

        }
        catch (Exception ex)
        {

            // The label goes into the same placeholder, after any controls added before the
            // failure.
            Label messageLabel = new Label();
            messageLabel.Font.Bold = true;
            messageLabel.CssClass = "ms-alerttext";
            // "\\n" matches a literal backslash followed by n in the message, not a newline; each
            // such pair becomes an HTML line break.
            messageLabel.Text = ex.Message.ToString().Replace("\\n", "<br>") + "<br>";
            OOOEditScreenHolder.Controls.Add(messageLabel);

            Logging.WriteToLog(Logging.CategoryType.Application, "Out Of Office Management", "Out Of Office", ex.Message, Logging.LogType.Error);
        }
    }
    #endregion

}
