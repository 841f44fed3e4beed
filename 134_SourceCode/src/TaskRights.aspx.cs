/*
 * Prepares the task rights page for one action of a process event. Page_Load reads the process,
 * host, event, activity and action identifiers from the deserialized xdata parameter. It writes a
 * short breadcrumb into lblInstanceName with the full path as its tooltip, then adds Add and Save
 * buttons wired to the client scripts showTaskRightsUserPopup and SaveTaskRights. All properties
 * are plain field-backed, so every request must supply them again through xdata.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Web.UI.HtmlControls;
using SourceCode.Management.Plugins.K2Server;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using WSXML = SourceCode.WorkSpace.Web.Xml;
using WSBOL = SourceCode.WorkSpace.Web.BOL;
using K2 = SourceCode.Management.Plugins.K2Server;
public partial class Management_Plugins_K2Server_Pages_TaskRights : System.Web.UI.Page
{
    /// <summary>
    /// Backing field for Counter, 0 on each new page instance.
    /// </summary>
    private long _gridCounter = 0;
    #region Properties

    private string _actID;
    private string _currentProcess;
    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _processFolder;
    private string _processName;
    private int _procSetId;
    private string _domain;
    private string _procId;
    private string _hostServerName;
    private string _hostServerPort;
    private string _eventID;
    private string _eventName;
    private string _activityName;
    private string _actionName;


    public string ActionName
    {
        get { return _actionName; }
        set { _actionName = value; }
    }

    public string ActivityName
    {
        get { return _activityName; }
        set { _activityName = value; }
    }

    public string EventName
    {
        get { return _eventName; }
        set { _eventName = value; }
    }

    public string EventID
    {
        get { return _eventID; }
        set { _eventID = value; }
    }
    public string ProcId
    {
        get { return _procId; }
        set { _procId = value; }
    }
    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }
    public string CurrentProcess
    {
        get { return _currentProcess; }
        set { _currentProcess = value; }
    }

    public int ProcSetId
    {
        get { return _procSetId; }
        set { _procSetId = value; }
    }
    public string ProcessName
    {
        get { return _processName; }
        set { _processName = value; }
    }

    public string ProcessFolder
    {
        get { return _processFolder; }
        set { _processFolder = value; }
    }

    public string ConnString
    {
        get { return _connString; }
        set { _connString = value; }
    }
    public string ServerPort
    {
        get { return _serverPort; }
        set { _serverPort = value; }
    }
    public string ServerName
    {
        get { return _serverName; }
        set { _serverName = value; }
    }


    public long Counter
    {
        get { return _gridCounter; }
        set { _gridCounter = value; }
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


    public string ActID
    {
        get { return _actID; }
        set { _actID = value; }
    }
    #endregion

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Every value is read with the dictionary indexer, so all eleven keys read here must be
        // present in xdata or KeyNotFoundException is thrown. ProcSetId must also parse as an int,
        // or int.Parse throws FormatException.
        Dictionary<string, string> QueryString = Management.DeserializeQueryString(this.Request.QueryString["xdata"]);
        ProcessFolder = QueryString["ProcessFolder"];
        ProcessName = QueryString["ProcessName"];
        ProcSetId = int.Parse(QueryString["ProcSetId"]);
        HostServerName = QueryString["HostServerName"];
        HostServerPort = QueryString["HostServerPort"];
        ProcId = QueryString["ProcId"];
        ActID = QueryString["ActID"];
        EventID = QueryString["EventID"];
        EventName = QueryString["EventName"];
        ActivityName = QueryString["ActivityName"];
        ActionName = QueryString["ActionName"];

        // Assigns Counter its own backing field, so it stays 0 here.
        Counter = _gridCounter;
        
        // In the Functional view the visible text keeps host:port and the last four parts and
        // replaces the server and processes labels with "...". The tooltip spells out the whole
        // path.
        if (Request.QueryString["viewType"] == "Functional")
        {
            lblInstanceName.ToolTip = HostServerName + ":" + HostServerPort + " > " + Resources.Management.bcWorkflowServer + " > " + Resources.Management.bcProcesses + " > " + ProcessFolder + " > " + ProcessName + " > " + EventName + " > " + ActionName;
            lblInstanceName.Text = HttpUtility.HtmlEncode(HostServerName + ":" + HostServerPort) + " > ... > " + HttpUtility.HtmlEncode(ProcessFolder) + " > " + HttpUtility.HtmlEncode(ProcessName) + " > " + HttpUtility.HtmlEncode(EventName) + " > " + HttpUtility.HtmlEncode(ActionName);
        }
        else
        {
            // Other views start with the server label and collapse the next two parts to "... >
            // ...". The tooltip here uses ServerName and ServerPort, which Page_Load does not
            // assign, while the Functional branch uses the host values.
            lblInstanceName.Text = GetGlobalResourceObject("Management", "bcWorkflowServer") + " > ... > ... > " + HttpUtility.HtmlEncode(ProcessFolder) + " > " + HttpUtility.HtmlEncode(ProcessName) + " > " + HttpUtility.HtmlEncode(EventName) + " > " + HttpUtility.HtmlEncode(ActionName);
            lblInstanceName.ToolTip = GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + string.Format("{0}:{1}", ServerName, ServerPort) + " > " + GetGlobalResourceObject("Management", "bcProcesses") + " > " + ProcessFolder + " > " + ProcessName + " > " + EventName + " > " + ActionName;
        }


        // Add and Save are both enabled at load. Each button appends one value to each list of the
        // bar, keeping the lists the same length.
        TopButtonBar1._ID.Add("btnAdd");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.OnClick.Add("javascript:showTaskRightsUserPopup();");
        TopButtonBar1.Image.Add("../../../../Images/add.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnAdd);
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnSave");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.OnClick.Add("javascript:SaveTaskRights();");
        TopButtonBar1.Image.Add("../../../../Images/save.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSave);
        TopButtonBar1.IsSearch.Add(false);
    }
}
