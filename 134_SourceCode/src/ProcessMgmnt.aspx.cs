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
/// Page that lists and edits the access rights of one process set, shown in a saved, pageable and
/// sortable filter grid.
/// </summary>
public class Management_Plugins_K2Server_Pages_ProcessMgmnt : System.Web.UI.Page
{
    #region Declarations  
    protected HtmlHead Head1;
    protected HtmlForm form1;
    protected HiddenField ProcSetNumber;
    protected Label lblProcName;
    protected Management_Controls_TopButtonBar TopButtonBar1;
    protected Management_Controls_FilterCriteriaBar FilterCriteriaBar1;
    protected HiddenField hdnUniquePage;
    protected HiddenField hdnIsNew;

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

    private long _gridCounter = 0;
    #endregion

    #region Public Properties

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
    /// Gets or sets the counter.
    /// </summary>
    /// <value>The counter.</value>
    public long Counter
    {
        get { return _gridCounter; }
        set { _gridCounter = value; }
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
        Dictionary<string, string> xmlDictionary;
        // The page is driven entirely by the "xdata" query value; a missing key makes the indexer
        // throw KeyNotFoundException before any try block, and a non-numeric ProcSetId makes
        // int.Parse throw FormatException.
        xmlDictionary = Management.DeserializeQueryString(Request.QueryString["xdata"]);

        //Setup Properties
        ProcessFolder = xmlDictionary["ProcessFolder"];
        ProcessName = xmlDictionary["ProcessName"];
        // ProcSetId of -1 is the "no process set" value: AddFirstList then builds no grid and the
        // filter bar keeps its default HTML.
        ProcSetId = int.Parse(xmlDictionary["ProcSetId"]);
        ProcSetNumber.Value = xmlDictionary["ProcSetId"].ToString();

        HostServerName = xmlDictionary["HostServerName"];
        HostServerPort = xmlDictionary["HostServerPort"];

        // Display-only path such as "Folder > Name"; it is HTML-encoded wherever it is written
        // into the label.
        CurrentProcess = ProcessFolder + " > " + ProcessName;

        // Assigns the field to itself through the property, so the counter stays 0 on every
        // request.
        Counter = _gridCounter;

        // The "Functional" view starts the breadcrumb with the host server and port from xdata;
        // any other view uses ServerName and ServerPort, which this page never sets, so that part
        // renders as ":".
        if (Request.QueryString["viewType"] == "Functional")
            lblProcName.Text = HttpUtility.HtmlEncode(HostServerName) + ":" + HttpUtility.HtmlEncode(HostServerPort) + " > " + Resources.Management.bcWorkflowServer + " > " + Resources.Management.bcProcesses + " > " + HttpUtility.HtmlEncode(CurrentProcess) + " > " + Resources.Management.bcProcessRights;
        else
            lblProcName.Text = Resources.Management.bcWorkflowServer + " > " + HttpUtility.HtmlEncode(string.Format("{0}:{1}", ServerName, ServerPort)) + " > " + Resources.Management.bcProcesses + " > " + HttpUtility.HtmlEncode(CurrentProcess) + " > " + Resources.Management.bcProcessRights;

        #region Top buttons

        // The button bar keeps parallel lists, so each button must add exactly one entry to _ID,
        // Disabled, Image, Label, OnClick and IsSearch in the same order, or the entries of later
        // buttons shift onto the wrong button.
        TopButtonBar1._ID.Add("btnAdd");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.Image.Add("../../../../Images/add.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnAdd);
        // The onclick strings name client-side script functions on the page markup; renaming one
        // side breaks the button.
        TopButtonBar1.OnClick.Add("javascript:showK2UserPopup();");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnSave");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.Image.Add("../Images/save.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSave);
        TopButtonBar1.OnClick.Add("javascript:saveProcessRightsData();");
        TopButtonBar1.IsSearch.Add(false);
        #endregion

        #region Define Filter

        try
        {
            // The filter bar's own UniqueID is used as the page key and also copied to a hidden
            // field, so client script posts the same key the server used.
            FilterCriteriaBar1.UniquePage = FilterCriteriaBar1.UniqueID;
            hdnUniquePage.Value = FilterCriteriaBar1.UniqueID;

            FilterCriteriaBar1.Table = ProcessRightsAccess.WorkspaceTable;
            // A CSS expression() value, which only older Internet Explorer evaluates; other
            // browsers ignore it.
            FilterCriteriaBar1.DivHeight = "expression(document.documentElement.clientHeight - 152)";
            FilterCriteriaBar1.HelpID = "35102";

            //Add First Item to the list (build Grid))
            string dg = AddFirstList();
            // An empty string means no grid was built, when ProcSetId is -1, so the bar keeps
            // whatever FilterHTML it already had.
            if (dg != "")
            {
                FilterCriteriaBar1.FilterHTML = dg;
            }

        }
        catch (Exception g)
        {
            // Any failure sends the user to the error page with the message Base64-encoded so it
            // survives the query string. Response.Redirect ends the request, so nothing after it
            // runs.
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
        string userXML = UserPreferences.GetUserPreferenceXML(ProcessRightsAccess.ListName);
        CriteriaCollection qc = null;
        CriteriaFilter q = null;
        // No saved preference gives an empty collection, so the drop-down holds only "(None)" and
        // the fallback filter below is used.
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

        // "(None)" always comes first with value -1, the same value filterID starts at.
        FilterCriteriaBar1.AddFilterItem(new ListItem("(None)", "-1"));

        foreach (CriteriaFilter qd in qc)
        {
            ListItem filterListItem = new ListItem(qd.QueryName, qd.GUID.ToString());
            // If several saved filters are marked default, each is selected as the loop reaches it
            // and filterID keeps the last one.
            if (qd.DefaultFilter)
            {
                filterListItem.Selected = true;
                filterID = qd.GUID;
            }
            FilterCriteriaBar1.AddFilterItem(filterListItem);
        }

        // Only a GUID of 1 or more counts as a real saved filter; 0, negatives and the -1 start
        // value fall back to a new, empty filter.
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
            // Page index is reset to 0, so the page always opens on the first page, whatever page
            // the saved filter was on.
            q.PageIndex = 0;
            FilterCriteriaBar1.PageSize = pageSize;

            int totalPages = 0;
            string sortBy = string.Empty;
            string sortDirect = string.Empty;

            if (q.OrderByCollection.Count > 0)
            {
                // Only the last entry of a multi-column order is passed on as the sort column and
                // direction; earlier entries are overwritten.
                foreach (OrderBy o in q.OrderByCollection)
                {
                    sortBy = o.ColumnName;
                    sortDirect = o.SortDirection;
                }
            }
            else
            {
                // When there is no saved order, the first column flagged as default order is used,
                // ascending. If no column has the flag, sortBy and sortDirect stay empty.
                foreach (CriteriaColumn fc in ProcessRightsAccess.WorkspaceTable.Columns)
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



            if (ProcSetId != -1)
            {
                DataTable dt = null;
                //Create Datatable
                    using (WorkflowManagement wfManager = new WorkflowManagement(HostServerName, HostServerPort))
                    {
                        // The manager is disposed at the end of the using block, so the data table
                        // is fetched inside it and totalPages is read through the out parameter.
                        dt = wfManager.GetProcessRightsDataTable(ProcSetId, out totalPages, wfManager.CreateProcessRightsCriteriaFilter(q, sortBy, sortDirect));
                    }

                FilterCriteriaBar1.TotalPages = totalPages;
               
                //Create DataGrid from datatable and add to webpage
                string tableGrid = FilterToFilterConvertion.BuildDataGrid(dt, ProcessRightsAccess.WorkspaceTable, "", "", q, totalPages, "../../../../", FunctionColumn.None, "", true, 0, 0);

                dt.Dispose();
                // An empty grid is reported as "no match for the filter" when the filter has
                // conditions, and as "no items" otherwise.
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
            else
            {
                return string.Empty;
            }

        }
        catch (Exception ex)
        {
            // Rethrows with only the message, so the stack trace and inner exception are lost;
            // Page_Load catches this and redirects.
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
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }
    #endregion
}
