using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;

/// <summary>
/// Page that lists the running instances of one process set, with buttons to start, stop, delete,
/// jump to an activity, start new ones, and select or clear all rows.
/// </summary>
public class Management_Plugins_K2Server_Pages_ProcInstances : System.Web.UI.Page
{
    #region Declarations
    protected HtmlHead Head1;
    protected HtmlForm form1;
    protected Label lblInstanceName;
    protected Management_Controls_TopButtonBar TopButtonBar1;
    protected Management_Controls_FilterCriteriaBar FilterCriteriaBar1;
    protected HiddenField hdnUniquePage;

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
    private string _isWebExport;
    private string _selectedProcID;
    private string _executingProcID;


    private long _gridCounter = 0;
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets or sets the is web export.
    /// </summary>
    /// <value>The is web export.</value>
    public string IsWebExport
    {
        get { return _isWebExport; }
        set { _isWebExport = value; }
    }

    /// <summary>
    /// Gets or sets the proc id.
    /// </summary>
    /// <value>The proc id.</value>
    public string ProcId
    {
        get { return _procId; }
        set { _procId = value; }
    }
    /// <summary>
    /// Gets or sets the domain.
    /// </summary>
    /// <value>The domain.</value>
    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }

    /// <summary>
    /// Gets or sets the current process.
    /// </summary>
    /// <value>The current process.</value>
    public string CurrentProcess
    {
        get { return _currentProcess; }
        set { _currentProcess = value; }
    }

    /// <summary>
    /// Gets or sets the proc set id.
    /// </summary>
    /// <value>The proc set id.</value>
    public int ProcSetId
    {
        get { return _procSetId; }
        set { _procSetId = value; }
    }
    /// <summary>
    /// Gets or sets the name of the process.
    /// </summary>
    /// <value>The name of the process.</value>
    public string ProcessName
    {
        get { return _processName; }
        set { _processName = value; }
    }

    /// <summary>
    /// Gets or sets the process folder.
    /// </summary>
    /// <value>The process folder.</value>
    public string ProcessFolder
    {
        get { return _processFolder; }
        set { _processFolder = value; }
    }

    /// <summary>
    /// Gets or sets the conn string.
    /// </summary>
    /// <value>The conn string.</value>
    public string ConnString
    {
        get { return _connString; }
        set { _connString = value; }
    }

    /// <summary>
    /// Gets or sets the server port.
    /// </summary>
    /// <value>The server port.</value>
    public string ServerPort
    {
        get { return _serverPort; }
        set { _serverPort = value; }
    }

    /// <summary>
    /// Gets or sets the name of the server.
    /// </summary>
    /// <value>The name of the server.</value>
    public string ServerName
    {
        get { return _serverName; }
        set { _serverName = value; }
    }

    /// <summary>
    /// Gets or sets the counter.
    /// </summary>
    /// <value>The counter.</value>
    public long Counter
    {
        get { return _gridCounter; }
        set { _gridCounter = value; }
    }

    /// <summary>
    /// Gets or sets the selected proc id.
    /// </summary>
    /// <value>The selected proc id.</value>
    public string SelectedProcId
    {
        get { return _selectedProcID; }
        set { _selectedProcID = value; }
    }

    /// <summary>
    /// Gets or sets the host server port.
    /// </summary>
    /// <value>The host server port.</value>
    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
    }

    /// <summary>
    /// Gets or sets the name of the host server.
    /// </summary>
    /// <value>The name of the host server.</value>
    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }

    /// <summary>
    /// Gets or sets the executing proc ID.
    /// </summary>
    /// <value>The executing proc ID.</value>
    public string ExecutingProcID
    {
        get { return _executingProcID; }
        set { _executingProcID = value; }
    }


    #endregion
    #region Page Event Handlers
    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {

        
        Dictionary<string, string> xmlDictionary = null;
        
        // As on the rights page, any missing xdata key other than ExecutingProcID throws before
        // the try block in DefineFilterBar, and a non-numeric ProcSetId makes int.Parse throw.
        xmlDictionary = Management.DeserializeQueryString(Request.QueryString["xdata"]);

        //Setup Properties
        ProcessFolder = xmlDictionary["ProcessFolder"].Replace(@"\", @"\\");
        ProcessName = xmlDictionary["ProcessName"];
        ProcSetId = int.Parse(xmlDictionary["ProcSetId"]);
        HostServerName = xmlDictionary["HostServerName"];
        HostServerPort = xmlDictionary["HostServerPort"];

        ProcId = xmlDictionary["ProcId"];
        // Lower-cased here, so the later check for "true" ignores case. A missing key throws, and
        // a null value throws on ToLower.
        IsWebExport = xmlDictionary["IsWebExport"].ToLower();
        // ExecutingProcID is optional and falls back to ProcId, so both always hold a value after
        // this step.
        if (xmlDictionary.ContainsKey("ExecutingProcID"))
        {
            ExecutingProcID = xmlDictionary["ExecutingProcID"];
        }
        else
        {
            ExecutingProcID = xmlDictionary["ProcId"];
        }


        // Joins the already-doubled folder and the name with a literal double backslash, for
        // example "A\\B" and "P" give "A\\B\\P".
        CurrentProcess = ProcessFolder + @"\\" + ProcessName;


        // Assigns the field to itself, so the counter stays 0.
        Counter = _gridCounter;

        // The "Functional" view leads with the host server and port. The other view uses
        // ServerName and ServerPort, which this page never sets.
        if (Request.QueryString["viewType"] == "Functional")
            lblInstanceName.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > " + GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + GetGlobalResourceObject("Management", "bcProcesses") + " > " + HttpUtility.HtmlEncode(ProcessFolder) + " > " + HttpUtility.HtmlEncode(ProcessName) + " > " + GetGlobalResourceObject("Management", "bcInstances");
        else
            lblInstanceName.Text = GetGlobalResourceObject("Management", "bcWorkflowServer") + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", ServerName, ServerPort)) + " > " + GetGlobalResourceObject("Management", "bcProcesses") + " > " + HttpUtility.HtmlEncode(ProcessFolder) + " > " + HttpUtility.HtmlEncode(ProcessName) + " > " + GetGlobalResourceObject("Management", "bcInstances");

        #region Top buttons
        // The button bar uses parallel lists: each button must add one entry to every list, in the
        // same order. Start, Stop, Delete and Goto begin disabled, before any row is selected.
        TopButtonBar1._ID.Add("btnStart");
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.Image.Add("../Images/StartProcessInstance.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnStart);
        TopButtonBar1.OnClick.Add("javascript:StartProcInstance();");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnStop");
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.Image.Add("../Images/StopProcessInstance.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnStop);
        TopButtonBar1.OnClick.Add("javascript:StopProcInstance();");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnDelete");
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.Image.Add("../Images/DeleteProcessInstance.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnDelete);
        TopButtonBar1.OnClick.Add("javascript:DeleteProcInstance();");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnGoto");
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.Image.Add("../Images/GoToActivity.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnGoto);
        TopButtonBar1.OnClick.Add("javascript:ShowGotoActivity();");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnStartNew");
        // Start New is disabled when IsWebExport is "true", in any letter case.
        if (IsWebExport.ToLower() == "true")
            TopButtonBar1.Disabled.Add("disabled");
        else
            TopButtonBar1.Disabled.Add("");
        TopButtonBar1.Image.Add("../Images/StartNewProcessInstance.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnStartNew);
        TopButtonBar1.OnClick.Add("javascript:StartNewProcessInstance();");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnSelectAll");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.Image.Add("../../../../Images/c.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSelectAll);
        TopButtonBar1.OnClick.Add("javascript:SelectAllPInst();");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnDeSelectAll");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.Image.Add("../../../../Images/uc.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnClearAll);
        TopButtonBar1.OnClick.Add("javascript:ClearAllPInst();");
        TopButtonBar1.IsSearch.Add(false);
        #endregion

        // Any exception from the filter setup is handled inside DefineFilterBar by redirecting to
        // the error page.
        DefineFilterBar();
    }

    /// <summary>
    /// Sets up the filter bar for the instance list and puts the first page of the grid into it. On
    /// any exception it redirects to the error page with the message Base64-encoded.
    /// </summary>
    private void DefineFilterBar()
    {
        #region Define Filter

        try
        {
            FilterCriteriaBar1.UniquePage = FilterCriteriaBar1.UniqueID;
            hdnUniquePage.Value = FilterCriteriaBar1.UniqueID;

            FilterCriteriaBar1.Table = ProcessInstanceAccess.WorkspaceTable;
            FilterCriteriaBar1.DivHeight = "expression(document.documentElement.clientHeight - 152)";
            // A CSS expression() value, which only older Internet Explorer evaluates.
            FilterCriteriaBar1.HelpID = "35103";

            //Add First Item to the list (build Grid)
            string dg = AddFirstList();
            if (dg != "")
            {
                FilterCriteriaBar1.FilterHTML = dg;
            }

        }
        catch (Exception g)
        {
            Response.Redirect("~/GenericError.aspx?ErrorMessage=" + EncodeText.Encode64("Error: " + g.Message));
        }
        #endregion
    }
    /// <summary>
    /// Adds the first list.
    /// </summary>
    /// <returns></returns>
    private string AddFirstList()
    {
        int filterID = -1;
        string userXML = UserPreferences.GetUserPreferenceXML(ProcessInstanceAccess.ListName);
        CriteriaCollection qc = null;
        CriteriaFilter q = null;
        if (userXML != string.Empty)
        {
            qc = CriteriaCollection.DeserializeQueryCollection(userXML);
            FilterCriteriaBar1.QueryXML = userXML;
        }
        else
        {
            //Start Default Grid and XML
            qc = new CriteriaCollection();
            FilterCriteriaBar1.QueryXML = qc.SerializeQueryCollection();
        }

        // "(None)" always comes first with value -1, the start value of filterID.
        FilterCriteriaBar1.AddFilterItem(new ListItem("(None)", "-1"));

        foreach (CriteriaFilter qd in qc)
        {
            ListItem filterListItem = new ListItem(qd.QueryName, qd.GUID.ToString());
            // With several defaults, the last one in the collection wins.
            if (qd.DefaultFilter)
            {
                filterListItem.Selected = true;
                filterID = qd.GUID;
            }
            FilterCriteriaBar1.AddFilterItem(filterListItem);
        }


        // GUIDs below 1 fall back to a new, empty filter.
        if (filterID >= 1)//This is the default
        {
            q = qc.FindQueryByGuid(filterID);
        }
        else
        {
            //This should not be used (just in case)
            q = new CriteriaFilter();
            q.SetLists();
        }

        //Set Page
        try
        {
            int pageSize = 0;
            pageSize = TopQueryBuilder.GetUserPageSize();

            q.PageSize = pageSize;
            // Always opens on the first page.
            q.PageIndex = 0;
            FilterCriteriaBar1.PageSize = pageSize;

            int totalPages = 0;
            string sortBy = string.Empty;
            string sortDirect = string.Empty;

            if (q.OrderByCollection.Count > 0)
            {
                // Only the last order entry is used.
                foreach (OrderBy o in q.OrderByCollection)
                {
                    sortBy = o.ColumnName;
                    sortDirect = o.SortDirection;
                }
            }
            else
            {
                // With no saved order, the first column flagged as default order is used,
                // ascending. If none is flagged, the sort stays empty.
                foreach (CriteriaColumn fc in ProcessInstanceAccess.WorkspaceTable.Columns)
                {
                    if (fc.IsDefaultOrder)
                    {
                        q.ORDER_BY(fc, "ASC");

                        sortBy = fc.Name;
                        sortDirect = "ASC";
                        break;
                    }
                }
            }

            FilterCriteriaBar1.OrderBy = sortBy;
            FilterCriteriaBar1.SortDirection = sortDirect;


            // Starts as "" so a ProcSetId of -1 still reaches the empty-grid messages below.
            string tableGrid = "";
            if (ProcSetId != -1)
            {
                DataTable dt = null;
                //Create Datatable
                using (WorkflowManagement wfManager = new WorkflowManagement(HostServerName, HostServerPort))
                {
                    // The trailing true is passed through to the manager call unchanged.
                    dt = wfManager.GetProcessInstanceDataTable(ProcSetId, out totalPages, wfManager.CreateProcessInstanceCriteriaFilter(q, sortBy, sortDirect), true);
                }
                FilterCriteriaBar1.TotalPages = totalPages;


                //Create DataGrid from datatable and add to webpage
                Dictionary<string, string> funcCols = new Dictionary<string, string>();
                // Maps the Status column to the Error key for the grid builder.
                funcCols.Add("Status", "Error");
                // FunctionColumn.Check adds a selection column handled by
                // ProcessInstanceAccess.CheckFunction; the top buttons act on the rows it selects.
                tableGrid = FilterToFilterConvertion.BuildDataGridwithToolTips(dt, ProcessInstanceAccess.WorkspaceTable, "", "", q, totalPages, "../../../../", FunctionColumn.Check, ProcessInstanceAccess.CheckFunction, funcCols, true);

                dt.Dispose();
            }


            // The message is "no match for the filter" when the filter has conditions, and "no
            // items" otherwise.
            if (tableGrid == "" && q.RegularFilterCollection.Count > 0)
            {
                return "<br />&nbsp; " + Resources.Management.Filter_Empty_Items;
            }
            else if (tableGrid == "")
            {
                return "<br />&nbsp; " + Resources.Management.Filter_No_Items;
            }
            else
            {
                return tableGrid;
            }

        }
        catch (Exception ex)
        {
            // Only the message is kept; DefineFilterBar catches this and redirects.
            throw new Exception("Could not load the grid: " + ex.Message);
        }

    }
    #endregion

    #region Overloaded Methods

    /// <summary>
    /// <see cref="M:System.Web.UI.Control.OnPreInit"/>. Disables caching of the page.
    /// </summary>
    /// <param name="e">A <see cref="T:System.EventArgs"/> object that contains the event data.</param>
    protected override void OnPreInit(EventArgs e)
    {
        // No browser, proxy or server caching, so instance states are always current; Expires of
        // -1 means it is already past.
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }


    #endregion

}
