/*
 * Lets a user pick a licensable product on a host server that has no license key yet and shows
 * that product's server key. On the first load, Page_Load runs GetServerSystemKeys, which collects
 * the keys already licensed. It then runs GetNewDetails, which lists only the products not in that
 * collection. Each method opens its own API connection from the server and port in the query
 * string and disposes of it in a finally block. The two drop-downs are filled side by side, so a
 * selected index in ddlServerName finds its key at the same index in DropDownList1.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Data;
using SourceCode.Hosting.Client;

public partial class Management_Plugins_Licensing_Pages_LicenseAdd : System.Web.UI.Page
{
    #region Controls

    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.UI.WebControls.DropDownList ddlServerName;
    protected System.Web.UI.WebControls.DropDownList DropDownList1;
    protected System.Web.UI.WebControls.Label SystemKey;
    protected System.Web.UI.HtmlControls.HtmlInputText currentServer;
    protected System.Web.UI.HtmlControls.HtmlInputText currentPort;
    protected System.Web.UI.WebControls.TextBox NewLicenseKey;

    #endregion Controls

    #region Private Fields

    /// <summary>
    /// Maps each product name to its server key, as returned by GetLicenseProductsWithServerKeys.
    /// </summary>
    private Dictionary<string, string> licenseModel;
    private ArrayList arlServerSystem = new ArrayList();
    /// <summary>
    /// Product names that already have a license; filled by GetServerSystemKeys before
    /// GetNewDetails reads it.
    /// </summary>
    private List<string> existingKeys = new List<string>();
    private string _hostServerName;
    #endregion Private Fields

    #region Properties

    public bool ShowRibbonBar
    {
        get { return _showRibbonBar; }
        set { _showRibbonBar = value; }
    }
    private bool _showRibbonBar;

    public string RelativePath
    {
        get { return _relativePath; }
        set { _relativePath = value; }
    }
    private string _relativePath;

    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { this._hostServerPort = value; }
    }
    private string _hostServerPort;

    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }

    public bool SearchOnRoles
    {
        get { return _searchOnRoles; }
        set { _searchOnRoles = value; }
    }
    private bool _searchOnRoles;

    public bool ExcludeGroups
    {
        get { return _excludeGroups; }
        set { _excludeGroups = value; }
    }
    private bool _excludeGroups;


    private string MachineCode
    {
        get { return _machineCode; }
        set { this._machineCode = value; }
    }
    private string _machineCode;

    #endregion Properties
    
    #region Private Methods

    protected void Page_Load(object sender, EventArgs e)
    {
        RelativePath = "../../../../";
        ShowRibbonBar = true;
        HostServerName = Request.QueryString["server"];
        HostServerPort = Request.QueryString["port"];
        // On a postback the drop-downs come back from view state, and existingKeys stays empty
        // because these loads are skipped.
        if (!IsPostBack)
        {
            currentServer.Value = Request.QueryString["currServer"];
            currentPort.Value = Request.QueryString["currPort"];

            ddlServerName.CssClass = "dropdown01";

            // Must run first, because GetNewDetails filters against the existingKeys list that
            // this call fills.
            GetServerSystemKeys();
            GetNewDetails();
        }

    }

    private void GetNewDetails()
    {
        LicenseManagementAPI hlmAPI = null;

        try
        {
            hlmAPI = new LicenseManagementAPI();
            hlmAPI.CreateConnection();
            // uint.Parse throws if the port is missing or not numeric; the catch below rethrows
            // it.
            hlmAPI.Connection.Open(ConnectionClass.GetConnectionString(HostServerName, uint.Parse(HostServerPort)));
            licenseModel = hlmAPI.GetLicenseProductsWithServerKeys();

            foreach (string key in licenseModel.Keys)
            {
                // Skipping already-licensed names keeps the two drop-downs at the same length and
                // order.
                if (!existingKeys.Contains(key))
                {
                    ddlServerName.Items.Add(key);
                    // Keeps the key at the same index as its name, which the selection handler
                    // relies on.
                    DropDownList1.Items.Add(licenseModel[key].ToString());
                }
            }

            // Shows the key of the first listed product, matching the drop-down's default
            // selection.
            if (ddlServerName.Items.Count > 0)
            {
                SystemKey.Text = licenseModel[ddlServerName.Items[0].ToString()].ToString();
            }
            else
            {
                // With every product already licensed, there is nothing to pick or license, so
                // both inputs are disabled.
                ddlServerName.Enabled = false;
                NewLicenseKey.Enabled = false;
            }
        }
        catch (Exception ex)
        {
            // Rethrown as a plain Exception that carries only the message, not the inner exception
            // or its stack.
            throw new Exception(ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(hlmAPI);
        }
    }

    private void GetServerSystemKeys()
    {

        LicenseManagementAPI hlmAPI = null;
        try
        {
            hlmAPI = new LicenseManagementAPI();
            hlmAPI.CreateConnection();
            hlmAPI.Connection.Open(ConnectionClass.GetConnectionString(HostServerName, uint.Parse(HostServerPort)));
            
            DataTable licenseKeysTable = hlmAPI.GetLicenseKeysTable();

            foreach (DataRow row in licenseKeysTable.Rows)
            {
                // Reads column 8 of each key row and strips square brackets, so "[X]" becomes "X"
                // to match the dictionary keys.
                existingKeys.Add(row[8].ToString().Replace("[", String.Empty).Replace("]", String.Empty));
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(hlmAPI);
        }
    }

    protected void ddlServerName_SelectedIndexChanged(object sender, EventArgs e)
    {

        int index = ddlServerName.SelectedIndex;

        // Uses the same index in DropDownList1, which holds the key for each listed name in the
        // same order.
        SystemKey.Text = DropDownList1.Items[index].ToString(); 

    }

    #endregion Private Methods

}
