/*
 * Sets up a string table management page for one process. Page_Load takes the process and host
 * values from the deserialized xdata parameter, or uses the plain Data form, which sets none of
 * them. It then builds the CurrentProcess title and an HTML-encoded breadcrumb and adds an Edit
 * button that calls the client script EditSTEntry. All properties are plain field-backed, so
 * nothing set here carries over to a postback and each request rebuilds them from the query
 * string.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using SourceCode.Management.Plugins.K2Server;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using WSXML = SourceCode.WorkSpace.Web.Xml;
using WSBOL = SourceCode.WorkSpace.Web.BOL;
using K2 = SourceCode.Management.Plugins.K2Server;


public partial class Management_Plugins_K2Server_Pages_StringTable : System.Web.UI.Page
{
    private long _gridCounter = 0;
    #region Properties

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
    private string _stringTableName;



    public string StringTableName
    {
        get { return _stringTableName; }
        set { _stringTableName = value; }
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
    #endregion

    protected void Page_Load(object sender, System.EventArgs e)
    {        
        
        K2OtherItem K2Item = null;
        Dictionary<string, string> QueryString = null;
        if (!String.IsNullOrEmpty(Request.QueryString["Data"]))
        {
            K2Item = new K2OtherItem(Request.QueryString["Name"], Request.QueryString["Data"]);
        }
        else
        {
            QueryString = Management.DeserializeQueryString(this.Request.QueryString["xdata"]);
            K2Item = new K2OtherItem(EncodeText.Decode64(Request.QueryString["Name"]), QueryString);
        }

        // On the xdata path every key is read with the dictionary indexer, so a missing key throws
        // KeyNotFoundException. int.Parse also throws on a ProcSetId that is not a whole number.
        if (QueryString != null)
        {
            ProcessFolder = QueryString["ProcessFolder"];
            ProcessName = QueryString["ProcessName"];
            ProcSetId = int.Parse(QueryString["ProcSetId"]);
            HostServerName = QueryString["HostServerName"];
            HostServerPort = QueryString["HostServerPort"];

            StringTableName = QueryString["StringTable"];
        }

        // With ProcessFolder "Sales" this yields "Sales - String Table Management". On the Data
        // path ProcessFolder is null and the text is just " - String Table Management".
        CurrentProcess = ProcessFolder + " - String Table Management";
        Counter = _gridCounter;

        // Request values are HTML-encoded before going into the label, while resource strings are
        // added as they are. For example, host srv, port 5555, folder F and name P give "srv:5555
        // > <server> > <processes> > F > P > <string table>".
        lblStringTable.Text = HttpUtility.HtmlEncode(string.Format("{0}:{1}", HostServerName, HostServerPort)) + " > " + GetGlobalResourceObject("Management", "bcWorkflowServer").ToString() + " > " + GetGlobalResourceObject("Management", "bcProcesses").ToString() + " > " + HttpUtility.HtmlEncode(ProcessFolder) + " > " + HttpUtility.HtmlEncode(ProcessName) + " > " + GetGlobalResourceObject("Management", "bcStringTable").ToString();

        TopButtonBar1._ID.Add("btnEdit");
        // The Edit button is added with Disabled set to "disabled", so it starts unusable.
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.OnClick.Add("javascript:EditSTEntry();");
        TopButtonBar1.Image.Add("../../../../Images/edit.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnEdit);
        TopButtonBar1.IsSearch.Add(false);
    }
}
