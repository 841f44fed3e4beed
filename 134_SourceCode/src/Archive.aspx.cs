/*
 * Sets up the archiving page. Page_Load reads the host server name and port from the serialized
 * xdata query value and asks WorkflowManagement whether the current user is an administrator. When
 * the user is not, or the check fails, it stores a localized message in ErrorMessage and sets
 * ErrorWasThrown. It then builds the header caption and registers the Archive and Restore toolbar
 * buttons. OnPreInit switches off all caching before the rest of the page lifecycle runs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using SourceCode.WorkSpace.Web.BOL;

public partial class Management_Plugins_K2Server_Pages_Archive : System.Web.UI.Page
{
    private long _gridCounter = 0;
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
    public string ErrorMessage;
    public bool ErrorWasThrown;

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
    public long Counter
    {
        get { return _gridCounter; }
        set { _gridCounter = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Both host keys must be in the decoded dictionary. A missing key makes the indexer throw
        // KeyNotFoundException before the try block is reached.
        Dictionary<string, string> dict = Management.DeserializeQueryString(Request.QueryString["xdata"]);

        HostServerName = dict["HostServerName"];
        HostServerPort = dict["HostServerPort"];

        try
        {
            // The using block disposes the management object right after the admin check, whether
            // or not the check throws.
            using (WorkflowManagement wfMgmt = new WorkflowManagement(HostServerName, HostServerPort))
            {
                ErrorWasThrown = !wfMgmt.IsCurrentUserAdmin();
            }
            
            // The message is the "archiving is disabled" text followed by the not-admin text, with
            // the result of Management.GetCurrentUserFQN() filled into its placeholder.
            if (ErrorWasThrown)
                ErrorMessage = GetGlobalResourceObject("Management", "Error_ArchivingIsDisabled").ToString() + string.Format(GetGlobalResourceObject("Management", "Error_UserNotAdmin").ToString(), Management.GetCurrentUserFQN());
        }
        catch (Exception ex)
        {
            // Any failure, such as an unreachable server, is reported the same way, with the
            // exception message in place of the not-admin text.
            ErrorMessage = GetGlobalResourceObject("Management", "Error_ArchivingIsDisabled").ToString() + ex.Message;
            ErrorWasThrown = true;
        }

        // Only the exact value "Functional" picks the caption that starts with "server:port". Any
        // other viewType, or none, uses the caption that starts with the workflow server label.
        if (Request.QueryString["viewType"] == "Functional")
        {
            Header1.Header = HostServerName + ":" + HostServerPort + " >> " + GetGlobalResourceObject("Management", "bcWorkflowServer").ToString() + " >> " + GetGlobalResourceObject("Management", "lblArchiving").ToString();
        }
        else
        {
            Header1.Header = GetGlobalResourceObject("Management", "bcWorkflowServer").ToString() + " >> " + string.Format("{0}:{1}", ServerName, ServerPort) + " >> " + GetGlobalResourceObject("Management", "lblArchiving").ToString();
        }

        // Each button adds one entry to each of the six lists in the same order, so entries at the
        // same index describe one button. Both buttons start with Disabled set to "disabled".
        Header1._ID.Add("btnArchive");
        Header1.Disabled.Add("disabled");
        Header1.Image.Add("../Images/Archives.gif");
        Header1.Label.Add(Resources.Management.btnArchive);
        Header1.OnClick.Add("javascript:Archive();");
        Header1.IsSearch.Add(false);
        Header1._ID.Add("btnRestore");
        Header1.Disabled.Add("disabled");
        Header1.Image.Add("../Images/Restore.gif");
        Header1.Label.Add(Resources.Management.btnRestore);
        Header1.OnClick.Add("javascript:Restore();");
        Header1.IsSearch.Add(false);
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
}
