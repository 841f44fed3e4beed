/*
 * Builds the form for creating or editing a workflow server error profile. On the first request
 * Page_Load decodes the xdata query value and fills the process dropdown with "(All)" plus every
 * process set name. When Mode is "Edit", it loads the named profile and copies its flags, name,
 * process set and dates into the form controls. A Save button wired to the client-side
 * SaveErrorProfile function is added last. The dropdown has to be filled before the profile is
 * loaded, because loading selects the profile's process set in it.
 */
#region using
using System;
using System.Drawing;
using System.Security;
using System.Security.Principal;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.Workflow.Management;
#endregion

public partial class Management_Plugins_K2Server_Pages_ErrorProfiles : System.Web.UI.Page
{
    #region Private Variables
    private string _currentProcess;
    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _processFolder;
    private string _processName;
    private int _procSetId;
    private string _domain;
    private string _hostServerName;
    private string _hostServerPort;
    private string _mode;
    private string _errorProfileName;
    private long _gridCounter = 0;
    #endregion
    #region Access Methods
    public string ErrorProfileName
    {
        get
        {
            return _errorProfileName;
        }
        set
        {
            _errorProfileName = value;
        }
    }
    public string Mode
    {
        get
        {
            return _mode;
        }
        set
        {
            _mode = value;
        }
    }
    /// <summary>
    /// Host name and port live only in fields, unlike the view-state-backed properties below, so
    /// they hold values only on the first request.
    /// </summary>
    public string HostServerPort
    {
        get
        {
            return _hostServerPort;
        }
        set
        {
            _hostServerPort = value;
        }
    }
    public string HostServerName
    {
        get
        {
            return _hostServerName;
        }
        set
        {
            _hostServerName = value;
        }
    }
    public string Domain
    {
        get
        {
            return _domain;
        }
        set
        {
            _domain = value;
        }
    }
    public string CurrentProcess
    {
        get
        {
            return _currentProcess;
        }
        set
        {
            _currentProcess = value;
        }
    }

    /// <summary>
    /// Reads view state on every get. If the key is missing or the value does not parse, the empty
    /// catch swallows the exception and the last field value (0 by default) is returned.
    /// </summary>
    public int ProcSetId
    {
        get
        {
            try
            {
                _procSetId = int.Parse(ViewState["ProcSetId"].ToString());
            }
            catch { }
            return _procSetId;
        }
        set
        {
            ViewState["ProcSetId"] = value;
            _procSetId = value;
        }
    }
    /// <summary>
    /// Same pattern: a missing view-state entry makes ToString throw on null, the empty catch hides
    /// it, and the getter falls back to the field.
    /// </summary>
    public string ProcessName
    {
        get
        {
            try
            {
                _processName = ViewState["ProcessName"].ToString();
            }
            catch { }
            return _processName;
        }
        set
        {
            ViewState["ProcessName"] = value;
            _processName = value;
        }
    }
    public string ProcessFolder
    {
        get
        {
            try
            {
                _processFolder = ViewState["ProcessFolder"].ToString();
            }
            catch { }
            return _processFolder;
        }
        set
        {
            ViewState["ProcessFolder"] = value;
            _processFolder = value;
        }
    }
    public string ConnString
    {
        get
        {
            try
            {
                _connString = ViewState["ConnString"].ToString();
            }
            catch { }
            return _connString;
        }
        set
        {
            ViewState["ConnString"] = value;
            _connString = value;
        }
    }
    public string ServerPort
    {
        get
        {
            try
            {
                _serverPort = ViewState["ServerPort"].ToString();
            }
            catch { }
            return _serverPort;
        }
        set
        {
            ViewState["ServerPort"] = value;
            _serverPort = value;
        }
    }
    public string ServerName
    {
        get
        {
            try
            {
                _serverName = ViewState["ServerName"].ToString();
            }
            catch { }
            return _serverName;
        }
        set
        {
            ViewState["ServerName"] = value;
            _serverName = value;
        }
    }
    /// <summary>
    /// Stored under the view-state key "UserCounter". A missing or non-numeric value leaves the
    /// field unchanged, starting at 0.
    /// </summary>
    public long Counter
    {
        get
        {
            try
            {
                _gridCounter = (long.Parse(ViewState["UserCounter"].ToString()));
            }
            catch { }
            return _gridCounter;
        }
        set
        {
            ViewState["UserCounter"] = value;
            _gridCounter = value;
        }
    }
    #endregion
    #region Events
    protected void Page_Load(object sender, System.EventArgs e)
    {
        if (this.Page.IsPostBack == false)
        {
            // Host name and port are always read from xdata. A missing Mode key means create mode.
            var tempDit = Management.DeserializeQueryString(Request.QueryString["xdata"]);

            HostServerName = tempDit["HostServerName"];
            HostServerPort = tempDit["HostServerPort"];

            if (tempDit.ContainsKey("Mode"))
            {
                Mode = tempDit["Mode"];
            }
            else
            {
                Mode = "";
                // Only a missing Mode key sets the create header here; the edit header is set
                // further down, after the processes are loaded.
                lblHeader.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > Workflow Server > Create new Error Profile";
            }


            // Must run before the edit branch, because GetErrorProfileForEditing selects the
            // profile's process set in this dropdown.
            GetAllProcesses();

            if (!string.IsNullOrEmpty(Mode))
            {
                // The comparison ignores case, so "edit" or "EDIT" also opens edit mode.
                if (string.Equals(Mode, "Edit", StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    // In edit mode the profile name comes from the ErrorLogName key, and the name
                    // box is disabled so the name used for the lookup stays as loaded.
                    ErrorProfileName = tempDit["ErrorLogName"];
                    lblHeader.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " >> Workflow Server >> Edit Error Profile - " + HttpUtility.HtmlEncode(ErrorProfileName);
                    txtName.Disabled = true;
                    GetErrorProfileForEditing();
                }
            }

            // The Save button is added with an empty Disabled entry instead of the "disabled"
            // marker used for the buttons on the other pages.
            TopButtonBar1._ID.Add("btnSave");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../Images/save.gif");
            TopButtonBar1.Label.Add(GetGlobalResourceObject("Management", "btnSave").ToString());
            TopButtonBar1.OnClick.Add("javascript:SaveErrorProfile()");
            TopButtonBar1.IsSearch.Add(false);

        }
    }

    #endregion
    /// <summary>
    /// "(All)" comes first, then one item per process set. Adding a string makes FullName both the
    /// text and the value. The WorkflowManagement instance is disposed before the list is walked.
    /// </summary>
    private void GetAllProcesses()
    {
        ddProcesses.Items.Add("(All)");

        ProcessSets o = null;
        using (WorkflowManagement wm = new WorkflowManagement(HostServerName, HostServerPort))
        {
            o = wm.GetProcSets();
        }

        foreach (ProcessSet p in o)
        {
            ddProcesses.Items.Add(p.FullName);
        }
    }

    /// <summary>
    /// Fetches the profile by ErrorProfileName and copies each Use flag into its checkbox. Setting
    /// SelectedValue needs an item whose value equals ProcessSetName; when the list has items but
    /// none matches, ASP.NET throws ArgumentOutOfRangeException.
    /// </summary>
    private void GetErrorProfileForEditing()
    {
        ErrorProfile e = null;
        using (WorkflowManagement wm = new WorkflowManagement(HostServerName, HostServerPort))
        {
            e = wm.GetErrorProfile(ErrorProfileName);
        }

        chkClientEventCodeErrors.Checked = e.UseClientEventCodeErrors;
        chkDestRuleErrors.Checked = e.UseDestinationRuleErrors;
        chkEscActErrors.Checked = e.UseEscalationActionErrors;
        chkEscRuleErrors.Checked = e.UseEscalationRuleErrors;
        chkIPCErrors.Checked = e.UseIPCErrors;
        chkLineRuleErrors.Checked = e.UseProcessLineRuleErrors;
        chkPrecRuleErrors.Checked = e.UsePrecedingRuleErrors;
        chkSerEventCodeErrors.Checked = e.UseServerEventCodeErrors;
        chkStartRuleErrors.Checked = e.UseStartRuleErrors;
        chkSucRuleErrors.Checked = e.UseSucceedingRuleErrors;

        chkProcEscalationRule.Checked = e.UseProcessEscalationRule;
        chkProcEscalationAction.Checked = e.UseProcessEscalationAction;
        chkProcStartRule.Checked = e.UseProcessStartRule;
        chkProcFinishRule.Checked = e.UseProcessFinishRule;
        chkEventEscalationRule.Checked = e.UseEventEscalationRule;
        chkEventEscalationAction.Checked = e.UseEventEscalationAction;

        txtName.Value = e.Name;
        ddProcesses.SelectedValue = e.ProcessSetName;

        // Each date is shown only when its Use flag is set, as a short date in the current
        // culture's format.
        if (e.UseFromDate == true)
        {
            fromDate_.Value = e.FromDate.ToShortDateString();
        }

        if (e.UseToDate == true)
        {
            toDate_.Value = e.ToDate.ToShortDateString();
        }
    }

    private WindowsImpersonationContext Impersonate()
    {
        System.Security.Principal.IIdentity oIdentity = HttpContext.Current.User.Identity;
        WindowsIdentity oWindowsIdentity = (WindowsIdentity)oIdentity;
        return oWindowsIdentity.Impersonate();
    }
}
