/*
 * Runs a restore through WorkflowManagement on the first load and writes the outcome into
 * contentPanel. Page_Load hooks Page_LoadComplete onto SaveStateComplete only on a non-postback
 * request, and that handler calls DoArchive once, guarded by restoreDone. DoArchive takes the
 * server, databases and archive GUID from the query string, then lists the messages returned by
 * Restore. It also appends hidden spans holding the current archive and restore sets.
 */
#region using

using System;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using System.Text;

#endregion using

public partial class Management_Plugins_K2Server_Pages_RestoreDo : System.Web.UI.Page
{
    #region declaration

    private string _logDB;
    private string _archiveDB;
    private string _guid;

    private string _hostServerName;

    private string _hostServerPort;

    /// <summary>
    /// Set after DoArchive runs, so a second call of the handler in the same request does not
    /// restore again. It is not kept between requests.
    /// </summary>
    protected bool restoreDone;
    #endregion declaration

    #region Properties

    public string Guid
    {
        get { return _guid; }
        set { _guid = value; }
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
    #endregion Properties

    protected void Page_Load(object sender, EventArgs e)
    {
        this.Focus();

        if (!this.Page.IsPostBack)
        {
            // Subscribing to SaveStateComplete makes the restore run late in the page cycle, after
            // view state is saved. Postbacks never subscribe, so they never restore.
            this.Page.SaveStateComplete += new EventHandler(Page_LoadComplete);
        }
    }

    void Page_LoadComplete(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            if (!restoreDone)
            {
                DoArchive();
                restoreDone = true;
            }
        }
    }

    private void DoArchive()
    {
        StringBuilder sb = new StringBuilder();

        _hostServerName = Request.QueryString["HostServerName"];
        _hostServerPort = Request.QueryString["HostServerPort"];

        LogDB = Request.QueryString["logdb"];
        ArchiveDB = Request.QueryString["archivedb"];
        Guid = Request.QueryString["arcguid"];

        // Parsed before the try block, so a missing or malformed arcguid throws out of DoArchive
        // instead of being written into the panel.
        System.Guid guid = new System.Guid(Guid);

        try
        {
            string[] errors = null;
            using (WorkflowManagement wfm = new WorkflowManagement(_hostServerName, _hostServerPort))
            {
                wfm.Restore(LogDB, ArchiveDB, guid, out errors);
            }
            // Every message gets its own label and the last one is bold. For example, with three
            // messages the first two are plain and the third is bold.
            for (int i = 0; i < errors.Length; i++)
            {
                if (i == (errors.Length - 1))
                    sb.AppendFormat("<label><strong>{0}</strong></label><br />", errors[i]);
                else
                    sb.AppendFormat("<label>{0}</label><br />", errors[i]);
            }
            using (ArchiveHtmlHelper helper = new ArchiveHtmlHelper())
            {
                helper.HostServerName = _hostServerName;
                helper.HostServerPort = _hostServerPort;
                helper.LogDB = LogDB;
                helper.ArchiveDB = ArchiveDB;
                // Both spans are hidden and carry the helper's archive and restore set HTML. The
                // helper uses the same server and databases as the restore.
                sb.AppendFormat("<span id=\"logTableDetails\" style=\"display:none\">{0}</span><span id=\"archiveTableDetails\" style=\"display:none\">{1}</span>",helper.GetArchiveSets(),helper.GetRestoreSets());
            }
        }
        catch (Exception exc)
        {
            // Any failure from Restore or the helper is shown as one error label in place of the
            // message list.
            sb.AppendFormat("<label>{0}:{1}</label><br />", Resources.Management.ex_Error, exc.Message);
        }

        contentPanel.InnerHtml = sb.ToString();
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
