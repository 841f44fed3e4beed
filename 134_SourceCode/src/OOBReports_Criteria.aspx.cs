/*
 * Builds the report-criteria page. It reads ReportID, ProcessFolder and ProcessName from the query
 * string and maps the report ID to a search type through an XML report catalogue held in a shared
 * cache. That type decides which of four criteria panels stays visible: at most one does, and all
 * others get display:none. The visible panel's lists are filled from resource strings and from
 * SmartObject queries run through SOExecutionResult, which opens a connection, may impersonate the
 * Windows user, and returns a reader that the caller consumes and disposes. Page_Load also sets
 * the Next button's client handler, the breadcrumb text and the help ID, which the two public
 * properties expose.
 */
using System;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.WorkSpace.Web;
using System.Xml;
using SourceCode.Data.SmartObjectsClient;
using System.Text;
using System.Security.Principal;
/// <summary>
/// Besides its server controls, the page's state is the resource-text fields, the breadcrumb and
/// help ID, and the cached XML catalogue read through OOBDoc.
/// </summary>
public class OOBReports_Criteria : System.Web.UI.Page
{
    /// <summary>
    /// Activity-statistics texts. Page_Load fills every public string field below with the resource
    /// string whose key equals the field's name. The status, chart-type and value-type texts are
    /// also used as list item labels.
    /// </summary>
    public string CriteriaMainHeadingActivityStatistics;
    public string CriteriaInformationActivityStatistics;
    public string CriteriaProcessVersion;
    public string CriteriaDateFrom;
    public string CriteriaDateTo;
    public string CriteriaOptions;
    public string CriteriaExcludeServerEvents;
	public string CriteriaStatus;
    public string CriteriaStatusActive;
    public string CriteriaStatusCompleted;
    public string CriteriaStatusExpired;
    public string CriteriaStatusWaiting;
    public string CriteriaValueType;
    public string CriteriaAverageDuration;
    public string CriteriaNumberofInstances;
    public string CriteriaChartType;
    public string CriteriaChartTypePie;
    public string CriteriaChartTypeArea;
    public string CriteriaChartTypeColumn;
    public string CriteriaChartTypeBar;


	/// <summary>
	/// Process-information texts. The error-to-deleted status texts label the options of the status
	/// check box list.
	/// </summary>
	public string CriteriaMainHeadingProcessInformation;
    public string CriteriaInformationProcessInformation;
    public string CriteriaDateRange;
    public string CriteriaFrom;
    public string CriteriaTo;
    public string CriteriaStatusError;
    public string CriteriaStatusRunning;
    public string CriteriaStatusStopped;
    public string CriteriaStatusDeleted;
    public string CriteriaSelectedProcesses;
    public string CriteriaFolder;


	/// <summary>
	/// Process-statistics texts. Page_Load assigns them but does not use any of them as list
	/// labels.
	/// </summary>
	public string CriteriaMainHeadingProcessStatistics;
    public string CriteriaInformationProcessStatistics;
    public string CriteriaPeriod;
    public string CriteriaPeriodDaily;
    public string CriteriaPeriodWeekly;
    public string CriteriaPeriodMonthly;
    public string CriteriaPeriodTotal;
    public string CriteriaPeriodDays;
    public string CriteriaPeriodMaxDays;
    public string CriteriaMonthFrom;
    public string CriteriaMonthTo;

	public string CriteriaMainHeadingUserPerformance;
    public string CriteriaInformationUserPerformance;
    public string CriteriaActivity;
    public string CriteriaView3D;

	/// <summary>
	/// Breadcrumb texts. Page_Load copies the one that matches the shown panel into _breadcrumb.
	/// </summary>
	public string CriteriaBreadCrumbActivityStatistics;
    public string CriteriaBreadCrumbUserPerformance;
    public string CriteriaBreadCrumbProcessStatistics;
    public string CriteriaBreadCrumbProcessInformation;

    /// <summary>
    /// Server control fields, which ASP.NET assigns from the controls with matching IDs in the page
    /// markup.
    /// </summary>
    protected HtmlHead Head1;
    protected HtmlForm form1;
    protected OOBReports_Controls_ReportListControl reportList1;
    protected HtmlTable QuickSearch;
    protected HtmlGenericControl ActivityStatistics;
    protected HtmlGenericControl lblProcessActivityStatisticsHeader;
    protected HtmlSelect selVersionActivityStatistics;
    protected HtmlSelect selStatusActivityStatistics;
    protected RadioButtonList radValueTypeActivityStatistics;
    protected HtmlSelect selChartTypeActivityStatistics;
    protected HtmlGenericControl ProcessInformation;
    protected CheckBoxList radStatusProcessInformation;
    protected HtmlInputCheckBox chkExcludeServerEventsProcessInformation;
    protected RadioButtonList selValueTypeProcessInformation;
    protected HtmlSelect selChartTypeProcessInformation;
    protected HtmlSelect selFolderProcessInformation;
    protected HtmlSelect selProcessesAvailable;
    protected HtmlSelect selProcessesLoaded;
    protected HtmlGenericControl ProcessStatistics;
    protected HtmlGenericControl lblProcessStatisticsHeader;
    protected HtmlSelect ddlMonthFromProcessStatistics;
    protected HtmlSelect ddlYearFromProcessStatistics;
    protected HtmlSelect ddlMonthToProcessStatistics;
    protected HtmlSelect ddlYearToProcessStatistics;
    protected RadioButtonList selValueTypeProcessStatistics;
    protected HtmlGenericControl UserPerformance;
    protected HtmlGenericControl lblUserPerformanceHeader;
    protected HtmlSelect selActivityUserPerformance;
    protected RadioButtonList radValueTypeUserPerformance;
    /// <summary>
    /// Hidden inputs that Page_Load sets to the report ID, process name and folder actually used,
    /// whether these came from the query string or from the defaults.
    /// </summary>
    protected HtmlInputHidden hidReportID;
    protected HtmlInputHidden hidCurrentInstance;
    protected HtmlInputHidden hidCurrentFolder;
    /// <summary>
    /// Of the three wizard buttons, only Next is configured here: it gets a client-side function
    /// call chosen by the shown panel.
    /// </summary>
    protected wizardControls.wizardButton Back;
    protected wizardControls.wizardButton Next;
    protected wizardControls.wizardButton Cancel;

    /// <summary>
    /// The order of steps matters. Resource texts are read first because the panel sections use
    /// them as list labels, and the report type must be resolved before any panel is shown or
    /// hidden.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {


        CriteriaMainHeadingActivityStatistics = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaMainHeadingActivityStatistics");
        CriteriaInformationActivityStatistics = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaInformationActivityStatistics");
        CriteriaProcessVersion = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaProcessVersion");
        CriteriaDateFrom = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaDateFrom");
        CriteriaDateTo = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaDateTo");
        CriteriaOptions = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaOptions");
        CriteriaExcludeServerEvents = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaExcludeServerEvents");
        CriteriaStatus = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaStatus");
        CriteriaStatusActive = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaStatusActive");
        CriteriaStatusCompleted = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaStatusCompleted");
        CriteriaStatusExpired = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaStatusExpired");
        CriteriaStatusWaiting = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaStatusWaiting");
        CriteriaValueType = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaValueType");
        CriteriaAverageDuration = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaAverageDuration");
        CriteriaNumberofInstances = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaNumberofInstances");
        CriteriaChartType = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaChartType");
        CriteriaChartTypePie = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaChartTypePie");
        CriteriaChartTypeArea = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaChartTypeArea");
        CriteriaChartTypeColumn = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaChartTypeColumn");
        CriteriaChartTypeBar = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaChartTypeBar");
        CriteriaMainHeadingProcessInformation = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaMainHeadingProcessInformation");
        CriteriaInformationProcessInformation = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaInformationProcessInformation");
        CriteriaDateRange = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaDateRange");
        CriteriaFrom = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaFrom");
        CriteriaTo = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaTo");
        CriteriaStatusError = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaStatusError");
        CriteriaStatusRunning = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaStatusRunning");
        CriteriaStatusStopped = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaStatusStopped");
        CriteriaStatusDeleted= SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaStatusDeleted");
        CriteriaSelectedProcesses = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaSelectedProcesses");
        CriteriaFolder = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaFolder");
        CriteriaMainHeadingProcessStatistics = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaMainHeadingProcessStatistics");
        CriteriaInformationProcessStatistics = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaInformationProcessStatistics");
        CriteriaPeriod = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaPeriod");
        CriteriaPeriodDaily = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaPeriodDaily");
        CriteriaPeriodWeekly = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaPeriodWeekly");
        CriteriaPeriodMonthly = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaPeriodMonthly");
        CriteriaPeriodTotal = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaPeriodTotal");
        CriteriaPeriodDays = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaPeriodDays");
        CriteriaPeriodMaxDays = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaPeriodMaxDays");
        CriteriaMonthFrom = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaMonthFrom");
        CriteriaMonthTo = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaMonthTo");
        CriteriaMainHeadingUserPerformance = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaMainHeadingUserPerformance");
        CriteriaInformationUserPerformance = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaInformationUserPerformance");
        CriteriaActivity = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaActivity");
        CriteriaView3D = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaView3D");
        CriteriaBreadCrumbActivityStatistics = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaBreadCrumbActivityStatistics");
        CriteriaBreadCrumbUserPerformance = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaBreadCrumbUserPerformance");
        CriteriaBreadCrumbProcessStatistics = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaBreadCrumbProcessStatistics");
        CriteriaBreadCrumbProcessInformation = SourceCode.Workspace.OOBReports.OOBResources.GetAvailableResources().GetString("CriteriaBreadCrumbProcessInformation");

        // Each script URL carries FileVersion as a query value, so the URL changes whenever
        // FileVersion changes. Registering an include key that is already registered on the page
        // is ignored by ClientScriptManager.
        System.Web.UI.ClientScriptManager script = this.Page.ClientScript;
        
        script.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        script.RegisterClientScriptInclude("PageAjax", "../Script/PageAjax.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        script.RegisterClientScriptInclude("BinderCalendar", "../Script/BinderCalendar.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        script.RegisterClientScriptInclude("OOBReports", "Script/OOBReports.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        script.RegisterClientScriptInclude("WizardButton", "../Script/WizardButton.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);

        // These defaults apply when the query string leaves a key out. processID is replaced by a
        // database lookup in the activity-statistics and user-performance sections.
        string instanceName = "Expense Claim V2";
        string folderName = "Finance";
        string reportTypeID = "6";
        string reportType = "0";
        string processID = "2";
        // A query-string value replaces its default only when the key is present. A present but
        // empty value still replaces it.
        if (Request.QueryString["ProcessFolder"] != null)
        {
            folderName = Request.QueryString["ProcessFolder"].ToString();
        }

        if (Request.QueryString["ProcessName"] != null)
        {
            instanceName = Request.QueryString["ProcessName"].ToString();
        }

        if (Request.QueryString["ReportID"] != null)
        {
            reportTypeID = Request.QueryString["ReportID"].ToString();
        }

        // Resolves the panel selector. An unknown or non-numeric ReportID yields "0", and because
        // "0" matches none of the four sections, every panel is hidden.
        reportType = getReportTypeFromID(reportTypeID);

        //hidden field data
        hidReportID.Value = reportTypeID;
        // The folder and process name are written even when they are the defaults.
        hidCurrentInstance.Value = instanceName;
        hidCurrentFolder.Value = folderName;

    //------------------------------------------------
    // Activty Statistics
    //------------------------------------------------
        if (reportType != "1")
        {
            // Each section hides its panel unless the report type matches. Since reportType holds
            // a single value, at most one panel stays visible.
            ActivityStatistics.Style.Add("display", "none");
        }
        else
        {
            // Each item pairs a resource label with the value code that is submitted for it. The
            // display order does not follow the numeric codes.
            selStatusActivityStatistics.Items.Add(new ListItem(CriteriaStatusActive, "2"));
            selStatusActivityStatistics.Items.Add(new ListItem(CriteriaStatusCompleted, "4"));
            selStatusActivityStatistics.Items.Add(new ListItem(CriteriaStatusExpired, "3"));
            selStatusActivityStatistics.Items.Add(new ListItem(CriteriaStatusWaiting, "1"));

            selChartTypeActivityStatistics.Items.Add(new ListItem(CriteriaChartTypeArea, "4"));
            selChartTypeActivityStatistics.Items.Add(new ListItem(CriteriaChartTypeBar, "3"));
            selChartTypeActivityStatistics.Items.Add(new ListItem(CriteriaChartTypeColumn, "1"));
            selChartTypeActivityStatistics.Items.Add(new ListItem(CriteriaChartTypePie, "2"));
            // Index 2 is the third item added, Column (value "1"), so Column becomes the default
            // chart type.
            selChartTypeActivityStatistics.SelectedIndex = 2;

            radValueTypeActivityStatistics.Items.Add(new ListItem(CriteriaAverageDuration, "avg"));
            radValueTypeActivityStatistics.Items.Add(new ListItem(CriteriaNumberofInstances, "num"));
            // Average duration ("avg") is preselected as the value type.
            radValueTypeActivityStatistics.SelectedIndex = 0;

            // The process FullName is built as folder, backslash, name: folder F and name P give
            // "F\P". If no definition matches, loadProcessID returns 0 and the version list ends
            // up with a single "0" entry.
            processID = loadProcessID(folderName + "\\" + instanceName).ToString();
            lblProcessActivityStatisticsHeader.InnerText = instanceName;
            loadProcessVersions(processID);
            // The breadcrumb and help ID set next to the Next handler are what the BreadCrumb and
            // CurrentHelpID properties return.
            Next.onclick = "generateActivityStatistics();";
            _breadcrumb = CriteriaBreadCrumbActivityStatistics;
            _currentHelpID = "54002";
        }
    //------------------------------------------------
    // Process Information
    //------------------------------------------------
        if (reportType != "2")
        {
            ProcessInformation.Style.Add("display", "none");
        }
        else
        {
            // Same chart items and the same default Column selection as the activity panel.
            selChartTypeProcessInformation.Items.Add(new ListItem(CriteriaChartTypeArea, "4"));
            selChartTypeProcessInformation.Items.Add(new ListItem(CriteriaChartTypeBar, "3"));
            selChartTypeProcessInformation.Items.Add(new ListItem(CriteriaChartTypeColumn, "1"));
            selChartTypeProcessInformation.Items.Add(new ListItem(CriteriaChartTypePie, "2"));
            selChartTypeProcessInformation.SelectedIndex = 2;

            // This panel uses a CheckBoxList, so several statuses can be selected at once. No
            // status is preselected.
            radStatusProcessInformation.Items.Add(new ListItem(CriteriaStatusError, "0"));
            radStatusProcessInformation.Items.Add(new ListItem(CriteriaStatusRunning, "1"));
            radStatusProcessInformation.Items.Add(new ListItem(CriteriaStatusActive, "2"));
            radStatusProcessInformation.Items.Add(new ListItem(CriteriaStatusCompleted, "3"));
            radStatusProcessInformation.Items.Add(new ListItem(CriteriaStatusStopped, "4"));
            radStatusProcessInformation.Items.Add(new ListItem(CriteriaStatusDeleted, "5"));

            selValueTypeProcessInformation.Items.Add(new ListItem(CriteriaAverageDuration, "avg"));
            selValueTypeProcessInformation.Items.Add(new ListItem(CriteriaNumberofInstances, "num"));
            selValueTypeProcessInformation.SelectedIndex = 0;

            // One query fills the folder list and both process lists. This panel needs no process
            // ID lookup.
            loadProcesses();
            Next.onclick = "checkForProcs();";
            _breadcrumb = CriteriaBreadCrumbProcessInformation;
            _currentHelpID = "54004";
        }
    //------------------------------------------------
    // Process Statistics
    //------------------------------------------------
        if (reportType != "3")
        {
            ProcessStatistics.Style.Add("display", "none");
        }
        else
        {
            selValueTypeProcessStatistics.Items.Add(new ListItem(CriteriaAverageDuration, "avg"));
            selValueTypeProcessStatistics.Items.Add(new ListItem(CriteriaNumberofInstances, "num"));
            selValueTypeProcessStatistics.SelectedIndex = 0;
            // Besides the value type, only the month and year drop-downs are filled. No
            // SmartObject query runs for this panel.
            lblProcessStatisticsHeader.InnerText = instanceName;
            loadMonths();
            loadYears();
            Next.onclick = "generateProcessStatistics();";
            _breadcrumb = CriteriaBreadCrumbProcessStatistics;
            _currentHelpID = "54023";
        }
    //------------------------------------------------
    // User Performaance
    //------------------------------------------------
        if (reportType != "4")
        {
            UserPerformance.Style.Add("display", "none");
        }
        else
        {
            radValueTypeUserPerformance.Items.Add(new ListItem(CriteriaAverageDuration, "avg"));
            radValueTypeUserPerformance.Items.Add(new ListItem(CriteriaNumberofInstances, "num"));
            radValueTypeUserPerformance.SelectedIndex = 0;

            // Same lookup as in the activity panel. With no match, "0" is passed to
            // loadActivities, which then finds no activities.
            processID = loadProcessID(folderName + "\\" + instanceName).ToString();
            lblUserPerformanceHeader.InnerText = instanceName;
            loadActivities(processID);
            Next.onclick = "generateUserPerformance();";
            _breadcrumb = CriteriaBreadCrumbUserPerformance;
            _currentHelpID = "54025";
        }
    }
    /// <summary>
    /// Returns the report catalogue. On a cache miss it loads OOBReports.xml from the parent
    /// directory and stores it under "_reportXMLDoc". Later reads return the cached object instead
    /// of reading the file again.
    /// </summary>
    private XmlDocument OOBDoc
    {
        get
        {
            XmlDocument doc;

            if (SourceCode.WorkSpace.Web.BOL.GlobalCache.Get("_reportXMLDoc") == null)
            {
                doc = new XmlDocument();
                // Load throws if the file is missing or malformed. The exception goes to the
                // caller, and getReportTypeFromID catches and logs it.
                doc.Load(Server.MapPath("../OOBReports.xml"));
                // TimeSpan(30, 3, 3, 3) is 30 days, 3 hours, 3 minutes and 3 seconds, passed as
                // the sliding expiration.
                SourceCode.WorkSpace.Web.BOL.GlobalCache.SetSlidingExpiration("_reportXMLDoc", doc, new TimeSpan(30, 3, 3, 3));
            }
            else
            {
                doc = (XmlDocument)SourceCode.WorkSpace.Web.BOL.GlobalCache.Get("_reportXMLDoc");
            }
            return doc;
        }
    }
    private string getReportTypeFromID(string reportID)
    {
        string retValue = "0";
        try
        {
            // Because of int.Parse, only an integer ever reaches the XPath text. "abc" throws
            // FormatException, no matching node leaves currNode null, and a missing SearchID
            // attribute also throws. Every such failure is logged and "0" is returned.
            XmlNode currNode = OOBDoc.SelectSingleNode("/Reports/Report[@Id=" + int.Parse(reportID) + "]");
            retValue = currNode.Attributes["SearchID"].Value.ToString();

        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.ReportDesigner, "GetReportTypeFromID - OOB REPORTS: " + ex.Message, Logging.LogType.Error);
        }

        return retValue;

    }
//-----------------------------------------------------------------------------
//Load Data For All Search Options
//-----------------------------------------------------------------------------
    protected void loadProcessVersions(string ProcessID)
    {
        // Fills the version drop-down with 1..N, where N is the Process_Count read for the
        // process. With N = 3 the items are "1", "2" and "3", each with text equal to its value.
        StringBuilder sb = new StringBuilder();
        int ProcCount = 0;
        int LatestVersion = 0;

        sb.Append("select Process_Count from Process_Version_Count having Process_ID = @Process_ID");

        using (SOParameterCollection param = new SOParameterCollection())
        {
            param.AddWithValue("@Process_ID", ProcessID);
            using (SODataReader dr = SOExecutionResult(sb, param))
            {
                // If several rows arrive, the last row's count wins. A non-integer value makes
                // int.Parse throw, and the exception goes out of Page_Load.
                while (dr.Read())
                {
                    ProcCount = int.Parse(dr.GetValue(0).ToString());
                }
            }
        }

        for (int i = 0; i < ProcCount; i++)
        {
            LatestVersion = i + 1;

            selVersionActivityStatistics.Items.Add(new ListItem(LatestVersion.ToString(), LatestVersion.ToString()));
        }

        // With no rows or a count of zero the list still gets one "0" item, so it is never empty.
        if (ProcCount == 0)
        {
            selVersionActivityStatistics.Items.Add(new ListItem("0", "0"));
        }
    }

    /// <summary>
    /// Builds three lists from one pass over Process_Overview: distinct folders, every process, and
    /// the processes of the first folder seen. The list order follows the reader's row order.
    /// </summary>
    protected void loadProcesses()
    {
        try
        {
            StringBuilder sb = new StringBuilder();
            int folderCount = 0;
            string prevFolderName = "";

            sb.Append("select Folder, ProcessName from Process_Overview");

            using (SOParameterCollection oParams = new SOParameterCollection())
            {
                using (SODataReader dr = SOExecutionResult(sb, oParams))
                {
                    while (dr.Read())
                    {
                        bool addFolder = false;

                        // Folder names are compared case-insensitively with the items already
                        // added, so "HR" and "hr" give one folder entry, labelled with the first
                        // spelling seen.
                        foreach (ListItem f in selFolderProcessInformation.Items)
                        {
                            if (dr.GetValue(0).ToString().ToUpper() == f.Text.ToUpper())
                            {
                                addFolder = true;
                                break;
                            }
                        }

                        if (!addFolder)
                        {
                            folderCount++;
                            selFolderProcessInformation.Items.Add(new ListItem(dr.GetValue(0).ToString(), dr.GetValue(0).ToString()));
                        }

                        // Every process goes into the loaded list, with its value formed as
                        // folder, backslash, process name.
                        selProcessesLoaded.Items.Add(new ListItem(dr.GetValue(1).ToString(), dr.GetValue(0).ToString() + "\\" + dr.GetValue(1).ToString()));

                        // prevFolderName is updated only while exactly one folder has been seen.
                        // Once a second folder appears, it stays fixed at the first folder's
                        // upper-cased name.
                        if(folderCount == 1)
                        {
                            prevFolderName = dr.GetValue(0).ToString().ToUpper();
                        }

                        // Only processes of the first folder enter the available list, including
                        // rows of that folder that arrive after other folders. Example: rows
                        // (X,A), (X,B), (Y,C), (X,D) give folders X and Y, loaded A to D, and
                        // available A, B and D.
                        if (prevFolderName == dr.GetValue(0).ToString().ToUpper())
                            selProcessesAvailable.Items.Add(new ListItem(dr.GetValue(1).ToString(), dr.GetValue(0).ToString() + "\\" + dr.GetValue(1).ToString()));


                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from the query or the list updates is rethrown, so it goes out of
            // Page_Load.
            throw ex;
        }

    }
    /// <summary>
    /// Adds the twelve month names in the current culture's "MMMM" format, January first, with
    /// values "1" to "12", to both month lists. Starting on day 1 means AddMonths never has to
    /// clamp a day that is past the end of a month.
    /// </summary>
    protected void loadMonths()
    {
        DateTime monthCalc = new DateTime(System.DateTime.Now.Year, 1, 1);

        for (int mth = 1; mth < 13; mth++)
        {
            ddlMonthFromProcessStatistics.Items.Add(new ListItem(monthCalc.ToString("MMMM"), mth.ToString()));
            ddlMonthToProcessStatistics.Items.Add(new ListItem(monthCalc.ToString("MMMM"), mth.ToString()));
            monthCalc = monthCalc.AddMonths(1);
        }
    }
    /// <summary>
    /// Adds twenty years to both year lists, from ten years before the current year to nine years
    /// after. For a current year Y the items run Y-10 through Y+9, each with text equal to its
    /// value.
    /// </summary>
    protected void loadYears()
    {
        DateTime yearCalc = new DateTime(System.DateTime.Now.Year, 1, 1);
        yearCalc = yearCalc.AddYears(-10);
        for (int mth = 0; mth < 20; mth++)
        {
            ddlYearFromProcessStatistics.Items.Add(new ListItem(yearCalc.Year.ToString(), yearCalc.Year.ToString()));
            ddlYearToProcessStatistics.Items.Add(new ListItem(yearCalc.Year.ToString(), yearCalc.Year.ToString()));
            yearCalc = yearCalc.AddYears(1);
        }
    }
    /// <summary>
    /// Adds the second column of each Process_Activities row for the process as both the text and
    /// the value of an activity option. With no rows the list stays empty.
    /// </summary>
    protected void loadActivities(string ProcessID)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("select * from Process_Activities having Process_ID = @Process_ID");

        using (SOParameterCollection param = new SOParameterCollection())
        {
            param.AddWithValue("@Process_ID", ProcessID);
            using (SODataReader dr = SOExecutionResult(sb, param))
            {
                while (dr.Read())
                {
                    selActivityUserPerformance.Items.Add(new ListItem(dr.GetValue(1).ToString(), dr.GetValue(1).ToString()));
                }
            }
        }
    }

    /// <summary>
    /// Returns the largest ProcessID among definitions whose FullName matches. For example, rows 5,
    /// 12 and 9 give 12. With no rows the result is 0, and because the running maximum starts at 0,
    /// only a positive ID can replace it.
    /// </summary>
    protected int loadProcessID(string ProcessName)
    {
        StringBuilder sb = new StringBuilder();
        int intProcIDCheck = 0;
        int intCurrProcID = 0;
        sb.Append("select ProcessID from Process_Definition where FullName = @FullName");

        using (SOParameterCollection param = new SOParameterCollection())
        {
            param.AddWithValue("@FullName", ProcessName);
            using (SODataReader dr = SOExecutionResult(sb,param))
            {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        intProcIDCheck = int.Parse(dr.GetValue(0).ToString());
                        if (intCurrProcID < intProcIDCheck)
                        {
                            intCurrProcID = intProcIDCheck;
                        }

                    }

                }
            }
        }
        return intCurrProcID;
    }
    /// <summary>
    /// Runs a SmartObject text query and returns the reader. Callers wrap the reader in using,
    /// while the connection stays open until the page unloads.
    /// </summary>
    private SODataReader SOExecutionResult(StringBuilder rptQuery, SOParameterCollection oParamCollection)
    {
        SOConnection oConnection = new SOConnection();
        // The reader does not own the connection and is read after this returns, so the
        // connection is released when the page unloads.
        this.Unload += delegate { oConnection.Dispose(); };
        // The reader starts as a new empty instance, so a failed query still returns a non-null
        // object. The error is logged, not thrown.
        SODataReader oDataReader = new SODataReader();
        WindowsImpersonationContext wic = null;

        try
        {

            // Unless authenticationMode is "Forms", the current Windows user is impersonated while
            // the connection opens and the query runs. If the identity is not a WindowsIdentity,
            // the cast throws and the exception is caught and logged.
            if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                IIdentity myid = HttpContext.Current.User.Identity;
                WindowsIdentity wid = (WindowsIdentity)myid;
                wic = wid.Impersonate();
            }
            // If HostingService is missing, ToString throws and the failure is logged like any
            // other. A missing port converts to 0.
            oConnection.Server = System.Configuration.ConfigurationManager.AppSettings["HostingService"].ToString();
            oConnection.Port = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"]);
            oConnection.Open();
            oConnection.AutoAlias = true;
            SOCommand oCommand = new SOCommand(rptQuery.ToString(), oConnection);
            oCommand.CommandType = System.Data.CommandType.Text;

            // Parameters are attached only when the collection holds any. The query text refers to
            // them by the same @ names.
            if (oParamCollection.Count > 0)
            {
                oCommand.Parameters.AddRange(oParamCollection.ToArray());
            }

            // SingleResult limits the reader to the first result set.
            oDataReader = oCommand.ExecuteReader(CommandBehavior.SingleResult);
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.ReportDesigner, "OOBREPORTS - SOExecutionResult:" + ex.Message, Logging.LogType.Error);
        }
        finally
        {
            // Impersonation ends here, before the reader is returned, so the caller reads rows
            // after the thread has reverted to its own identity.
            if (wic != null)
            {
                wic.Undo();
            }
        }

        return oDataReader;
    }

    public string BreadCrumb
    {
        get { return _breadcrumb; }
    }
    /// <summary>
    /// Keeps "My Reports" unless Page_Load shows a panel and replaces it.
    /// </summary>
    private string _breadcrumb = "My Reports";

    public string CurrentHelpID
    {
        get { return _currentHelpID; }
    }

    /// <summary>
    /// Stays at this value unless a shown panel sets its own help ID.
    /// </summary>
    private string _currentHelpID = "54000";
}
