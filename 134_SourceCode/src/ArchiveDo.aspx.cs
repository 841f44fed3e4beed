/*
 * Runs one archive operation when the page is first requested and shows the result. Page_Load
 * reads the host server and, on the first request only, hooks Page_LoadComplete to
 * SaveStateComplete. That handler calls DoArchive, which reads the log and archive databases and
 * the date range from the query string and calls WorkflowManagement.Archive. It then writes the
 * returned messages, plus the current archive and restore sets, into contentPanel as HTML.
 * Postbacks never start another archive.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SourceCode.WorkSpace.Web.BOL;
using WizardControl = wizardControls.wizardButton;

public partial class Management_Plugins_K2Server_Pages_ArchiveDo : System.Web.UI.Page
{
    private string _logDB;
    private string _archiveDB;
    private DateTime _fromDate;
    private DateTime _toDate;
    private string _hostServerName;
    private string _hostServerPort;
    protected bool archiveDone;

    public DateTime ToDate
    {
        get { return _toDate; }
        set { _toDate = value; }
    }
    public DateTime FromDate
    {
        get { return _fromDate; }
        set { _fromDate = value; }
    }
    public string ArchiveDB
    {
        get { return _archiveDB; }
        set { _archiveDB = value; }
    }
    public string LogDB
    {
        get { return _logDB; }
        set { _logDB = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        _hostServerName = Request.QueryString["HostServerName"];
        _hostServerPort = Request.QueryString["HostServerPort"];
        Page.ApplyStyleSheetSkin(Page);
        Focus();

        if (!Page.IsPostBack)
        {
            // SaveStateComplete fires after view state is saved but before rendering. The HTML
            // placed in contentPanel is therefore still rendered, but it is not kept in view
            // state.
            Page.SaveStateComplete += new EventHandler(Page_LoadComplete);
        }
    }

    private void Page_LoadComplete(object sender, EventArgs e)
    {
        // archiveDone starts false for every request, so it only stops the archive from running
        // twice within one request.
        if (!Page.IsPostBack)
            if (!archiveDone)
            {
                DoArchive();
                archiveDone = true;
            }
    }

    private void DoArchive()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        LogDB = Request.QueryString["logdb"];
        ArchiveDB = Request.QueryString["archivedb"];
        // DateTime.Parse runs outside the try block, so a missing or unparsable date fails the
        // request instead of showing up as an error label.
        FromDate = DateTime.Parse(Request.QueryString["fromdate"]);
        ToDate = DateTime.Parse(Request.QueryString["todate"]);

        // When the end date is earlier than the start date, Archive is never called.
        if (ToDate < FromDate)
        {
            sb.Append(Resources.Generic.js_EndDateStartDate);
        }
        else
        {
            try
            {
                string[] returnValue = null;
                using (WorkflowManagement wfMgmt = new WorkflowManagement(_hostServerName, _hostServerPort))
                {
                    wfMgmt.Archive(LogDB, ArchiveDB, FromDate, ToDate, out returnValue);
                }

                // Each returned message becomes its own label line, with the last one in bold.
                // Three messages give two plain lines and a bold third.
                for (int i = 0; i < returnValue.Length; i++)
                {
                    if (i != returnValue.Length - 1)
                        sb.AppendFormat("<label>{0}</label><br />", returnValue[i]);
                    else
                        sb.AppendFormat("<label><strong>{0}</strong></label><br />", returnValue[i]);
                }
            }
            catch (Exception ex)
            {
                sb.AppendFormat("<label>{0}:{1}</label><br />", Resources.Management.ex_Error, ex.Message);
            }

            // The archive and restore set lists are fetched even when Archive threw. They go into
            // hidden spans with the ids logTableDetails and archiveTableDetails.
            using (SourceCode.WorkSpace.Web.ArchiveHtmlHelper ahh = new SourceCode.WorkSpace.Web.ArchiveHtmlHelper())
            {
                ahh.HostServerName = _hostServerName;
                ahh.HostServerPort = _hostServerPort;
                ahh.LogDB = LogDB;
                ahh.ArchiveDB = ArchiveDB;
                sb.AppendFormat("<span id=\"logTableDetails\" style=\"display:none\">{0}</span><span id=\"archiveTableDetails\" style=\"display:none\">{1}</span>", ahh.GetArchiveSets(), ahh.GetRestoreSets());
            }

            contentPanel.InnerHtml = sb.ToString();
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
}
