/*
 * Builds the group provider page's breadcrumb and its Add and Edit toolbar from the xdata query
 * parameter, logging any failure during load instead of rethrowing it. GetGroupProviders asks the
 * server for its available group providers through a SecurityManagementAPI opened by
 * CreateSecurityMgmntApi. It always passes that API to ConnectionClass.DisposeOfBaseApi
 * afterwards. CreateSecurityMgmntApi relies on ServerName and ServerPort having been set from
 * xdata first.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

public partial class Management_Plugins_UserManagers_Pages_GroupProviders : System.Web.UI.Page
{
    #region Properties

    private string _serverName;
    private string _serverPort;
    private string _connString;
    private string _domain;
    private string _securityLabel;
    private bool _useIntegrated;

    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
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

    public string SecurityLabel
    {
        get { return _securityLabel; }
        set { _securityLabel = value; }
    }

    public bool UseIntegrated
    {
        get { return _useIntegrated; }
        set { _useIntegrated = value; }
    }
    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Without xdata the server, port and label stay null and appear as empty text in the
            // breadcrumb.
            if (!String.IsNullOrEmpty(Request.QueryString["xdata"]))
            {
                Dictionary<string, string> qsParams = Management.DeserializeQueryString(Request.QueryString["xdata"]);
                ServerName = qsParams["HostServerName"];
                ServerPort = qsParams["HostServerPort"];
                SecurityLabel = qsParams["SecurityLabel"];
            }
            // Each of the two buttons appends one entry to all six TopButtonBar1 lists; Add starts
            // enabled and Edit starts with "disabled".
            TopButtonBar1._ID.Add("btnAdd");
            TopButtonBar1.Disabled.Add("");
            TopButtonBar1.Image.Add("../../../../Images/add.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnAdd);
            TopButtonBar1.OnClick.Add("javascript:showAddGroupProviderPopup()");
            TopButtonBar1.IsSearch.Add(false);

            TopButtonBar1._ID.Add("btnEdit");
            TopButtonBar1.Disabled.Add("disabled");
            TopButtonBar1.Image.Add("../../../../Images/edit.gif");
            TopButtonBar1.Label.Add(Resources.Management.btnEdit);
            TopButtonBar1.OnClick.Add("javascript:showEditGroupProviderPopup()");
            TopButtonBar1.IsSearch.Add(false);

            lblTemplateManagement.Text = string.Format("{0}:{1}", HttpUtility.HtmlEncode(ServerName), HttpUtility.HtmlEncode(ServerPort))
                + " > " + GetGlobalResourceObject("Management", "hdrUserManagers").ToString() + " > "
                + HttpUtility.HtmlEncode(SecurityLabel) + " > " + GetGlobalResourceObject("Management", "hdrGroupProviders").ToString();
        }
        catch (Exception ex)
        {
            // Only the message is logged; the page goes on to render whatever was built before the
            // exception.
            Logging.WriteToLog(Logging.CategoryType.Application, "Group Providers Management", "Group Providers", ex.Message, Logging.LogType.Error);
        }
    }

    private SourceCode.Hosting.Client.SecurityManagementAPI CreateSecurityMgmntApi()
    {
        SourceCode.Hosting.Client.SecurityManagementAPI secApi = null;
        string connStr = string.Empty;
        secApi = new SourceCode.Hosting.Client.SecurityManagementAPI();
        secApi.CreateConnection();
        // A connection is opened only if CreateConnection did not already leave one connected; the
        // caller owns the returned API and must dispose of it.
        if (!secApi.Connection.IsConnected)
        {
            // UseIntegrated picks between the two- and three-argument GetConnectionString
            // overloads; uint.Parse throws for ports like "abc" or "70000000000".
            if (UseIntegrated)
            {
                connStr = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort));
            }
            else
            {
                connStr = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), false);
            }
            secApi.Connection.Open(connStr);
        }

        return secApi;
    }

    private List<string> GetGroupProviders()
    {
        SourceCode.Hosting.Client.SecurityManagementAPI secApi = null;
        List<string> providers = null;

        try
        {
            secApi = CreateSecurityMgmntApi();
            // If connecting or listing fails, providers stays null and the error text is written
            // straight into the response after a "pageexception:" prefix.
            providers = secApi.GetAvailableGroupProviders();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
        finally
        {
            // Runs on success and failure alike; if CreateSecurityMgmntApi itself threw, secApi is
            // still null at this point.
            ConnectionClass.DisposeOfBaseApi(secApi);
        }

        return providers;
    }
}
