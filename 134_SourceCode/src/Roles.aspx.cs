/*
 * Sets up the roles page for one process. Page_Load reads the host name, port, process folder and
 * process name from the xdata query value and builds a breadcrumb ending in Roles. It then adds
 * Add, Save and Refresh buttons, which only call client-side scripts; no role data is loaded on
 * the server here.
 */
#region using

using System;
using System.Web;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Client;
using System.Collections.Generic;
using Management=SourceCode.Workspace.Management.Management;

#endregion using

public partial class Management_Plugins_K2Server_Pages_Roles : System.Web.UI.Page
{
    #region declaration

    private string _hostServerName;

    private string _hostServerPort;

    private string _processFolder;

    private string _processName;

    #endregion declaration

    #region Properties

    public string ProcessName
    {
        get
        {
            return _processName;
        }
        set
        {
            _processName = value;
        }
    }

    public string ProcessFolder
    {
        get { return _processFolder; }
        set
        {
            _processFolder = value;
        }
    }

    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
    }

    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }

    #endregion Properties

    #region Events

    protected void Page_Load(object sender, EventArgs e)
    {
        // All four keys must be present in the decoded xdata, because the dictionary indexer
        // throws KeyNotFoundException for a missing key.
        Dictionary<string, string> dict = Management.DeserializeQueryString(Request.QueryString["xdata"]);
        HostServerName = dict["HostServerName"];
        HostServerPort = dict["HostServerPort"];
        ProcessFolder = dict["ProcessFolder"];
        ProcessName = dict["ProcessName"]; 

        // Only an explicit Functional viewType puts host:port first; a missing viewType takes the
        // else branch. Both branches HTML-encode the host, port, folder and name but not the
        // resource text or the Roles suffix.
        if (Request.QueryString["viewType"] == "Functional")
        {
            lblHeader.Text = HttpUtility.HtmlEncode(HostServerName + ":" + HostServerPort) + " > " + GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + GetGlobalResourceObject("Management", "bcProcesses") + " > " + HttpUtility.HtmlEncode(ProcessFolder) + " > " + HttpUtility.HtmlEncode(ProcessName)  + " > Roles";
        }
        else
        {
            lblHeader.Text = GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", HostServerName, HostServerPort)) + " > " + GetGlobalResourceObject("Management", "bcProcesses") + " > " + HttpUtility.HtmlEncode(ProcessFolder) + " > " + HttpUtility.HtmlEncode(ProcessName) + " > Roles";
        }

        // Each button adds one entry to every TopButtonBar1 list in the same order. All three
        // buttons start enabled, with an empty Disabled value.
        TopButtonBar1._ID.Add("btnAdd"); TopButtonBar1.Disabled.Add(""); TopButtonBar1.OnClick.Add("javascript:doRolesPopup();"); TopButtonBar1.Image.Add("../../../../Images/add.gif"); TopButtonBar1.Label.Add(Resources.Management.btnAdd); TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1._ID.Add("btnRetrieve"); TopButtonBar1.Disabled.Add(""); TopButtonBar1.OnClick.Add("javascript:SaveRoleData();"); TopButtonBar1.Image.Add("../../../../Images/save.gif"); TopButtonBar1.Label.Add(Resources.Management.btnSave); TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1._ID.Add("btnRetrieve"); TopButtonBar1.Disabled.Add(""); TopButtonBar1.OnClick.Add("javascript:RefreshInterval();"); TopButtonBar1.Image.Add("../../../../Images/refresh_green2.gif"); TopButtonBar1.Label.Add(Resources.Management.btnRefresh); TopButtonBar1.IsSearch.Add(false);
    }

    #endregion Events
    
}
