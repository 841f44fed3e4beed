/*
 * Shows the settings page for one security label. Page_Load decodes host, port and label from the
 * xdata query parameter, builds the save button and a breadcrumb, then opens a security management
 * connection to fill txtRoleInit. UseIntegrated, HostServerName and HostServerPort must be set
 * before CreateSecurityMgmntApi runs, because it builds its connection string from them. Page_Load
 * owns the API object: it closes it and always hands it to ConnectionClass.DisposeOfBaseApi in a
 * finally block.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;
using System.Collections.Generic;

public partial class Management_Plugins_UserManagers_Pages_DomainSettings : System.Web.UI.Page
{
    #region Properties

    private string _hostServerName;
    private string _hostServerPort;
    private string _securityLabel;
    private bool _useIntegrated;


    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }

    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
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
        // The dictionary lookups below throw KeyNotFoundException if xdata lacks HostServerName,
        // HostServerPort or SecurityLabel, and nothing here catches it.
        Dictionary<string, string> qsParams = Management.DeserializeQueryString(Request.QueryString["xdata"]);
        // Only the exact value "Forms" selects non-integrated connections; any other value, or a
        // missing setting, gives UseIntegrated = true.
        if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            UseIntegrated = false;
        }
        else
        {
            UseIntegrated = true;
        }
        HostServerName = qsParams["HostServerName"];
        HostServerPort = qsParams["HostServerPort"];
        SecurityLabel = qsParams["SecurityLabel"];

        // The button is described by appending one entry to each of the six TopButtonBar1 lists,
        // so the lists grow together.
        TopButtonBar1._ID.Add("btnSaveDomainSettings");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.OnClick.Add("javascript:ConfirmNestedLoops()");
        TopButtonBar1.Image.Add("../../../../Images/save.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSave);
        TopButtonBar1.IsSearch.Add(false);

        // Server, port and label come from the query string and are HTML-encoded; the resource
        // headings are inserted unencoded.
        lblTemplateManagement.Text = string.Format("{0}:{1}", HttpUtility.HtmlEncode(HostServerName), HttpUtility.HtmlEncode(HostServerPort))
            + " > " + GetGlobalResourceObject("Management", "hdrUserManagers").ToString() + " > "
            + HttpUtility.HtmlEncode(SecurityLabel) + " > " + GetGlobalResourceObject("Management", "hdrUserManagerSettings").ToString();

        SecurityManagementAPI secApi = null;
        try
        {
            secApi = CreateSecurityMgmntApi();
            // RoleInit is read from the server's default security label, not from SecurityLabel;
            // the cast throws if the stored item is not a string.
            txtRoleInit.Value = GetRoleInit(secApi.GetDefaultSecurityLabel(), secApi);

            secApi.Connection.Close();
            secApi.DeleteConnection();
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(secApi);
        }
    }

    /// <summary>
    /// Runs before Page_Load, so the no-cache and no-store headers are set on every request,
    /// including postbacks.
    /// </summary>
    protected override void OnPreInit(EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }

    private string GetRoleInit(string labelName, SecurityManagementAPI secApi)
    {
        return (string)secApi.GetSecurityLabelItem(labelName, "RoleInit");
    }

    private SecurityManagementAPI CreateSecurityMgmntApi()
    {
        SecurityManagementAPI secApi = null;
        string connStr = string.Empty;
        secApi = new SecurityManagementAPI();
        secApi.CreateConnection();
        // Opens a connection only if CreateConnection did not already leave one connected;
        // uint.Parse throws for a port such as "abc" or "-1".
        if (!secApi.Connection.IsConnected)
        {
            if (UseIntegrated)
            {
                connStr = ConnectionClass.GetConnectionString(HostServerName, uint.Parse(HostServerPort));
            }
            else
            {
                connStr = ConnectionClass.GetConnectionString(HostServerName, uint.Parse(HostServerPort), false);
            }
            secApi.Connection.Open(connStr);
        }

        return secApi;
    }
}
