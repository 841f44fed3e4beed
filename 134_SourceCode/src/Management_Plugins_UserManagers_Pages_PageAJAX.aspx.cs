/*
 * Answers script-driven POSTs from a user-manager management page. Page_Load copies the server,
 * port, domain, label and site fields from the form into properties, then runs one action chosen
 * by the PageType field. Domain actions read or write the AuthInit and RoleInit items of the
 * default security label. Group-provider actions add, update or remove providers on a label and
 * then send back a fresh provider grid. Every connection comes from CreateSecurityMgmntApi and is
 * released through ConnectionClass.DisposeOfBaseApi. Grids are built by binding DataTables to a
 * DataGrid and rendering it to a string, and errors go back as text markers, not HTTP status
 * codes.
 */
#region  ' USING DIRECTIVES
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;
using System.Xml;
using System.Web.Configuration;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint;
using System.Net;
using System.Linq;


using System.Xml.Linq;
using System.DirectoryServices;
#endregion


public partial class Management_Plugins_UserManagers_Pages_PageAJAX : System.Web.UI.Page
{

    #region "Private and Protected Variables"
    string _serverName;
    string _serverPort;
    string _domain;
    string _securityLabel;
    /// <summary>
    /// Holds the AuthInit XML read by GetDomainData or DeleteDomain, so the domain grid's header
    /// handler can put it in a hidden input during rendering.
    /// </summary>
    string _authInitXml;
    /// <summary>
    /// Holds the RoleInit XML in the same way; GetDomainData must set both fields before it calls
    /// GenerateDataSet.
    /// </summary>
    string _roleInitXml;
    /// <summary>
    /// Holds the raw init XML of the last provider read in GetGroupProviderData; the provider
    /// grid's header handler copies it into both of its hidden inputs.
    /// </summary>
    string _siteNameXml;
    string _url;
    string _defaultSecurityLabel = "CALRELIO";
    /// <summary>
    /// Makes the row ids in the rendered grid unique, for example domain_0 and domain_1; both row
    /// handlers increase it once for each data row they render.
    /// </summary>
    protected long _gridCounter = 0;
    bool _useIntegrated;
    /// <summary>
    /// Holds the provider names of a label as returned by GetLabelGroupProviders;
    /// GetGroupProviderData and GroupProviderExists each refill it.
    /// </summary>
    List<String> _list;

    #endregion

    #region "Public Properties"

    public string ServerName
    {
        get { return _serverName; }
        set { _serverName = value; }
    }

    /// <summary>
    /// CreateSecurityMgmntApi and UpdateServiceInstance read this with uint.Parse, so a missing,
    /// non-numeric or negative value throws there and comes back as a pageexception reply.
    /// </summary>
    public string ServerPort
    {
        get { return _serverPort; }
        set { _serverPort = value; }
    }

    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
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

    public string Url
    {
        get { return _url; }
        set { _url = value; }
    }

    #endregion




    /// <summary>
    /// Runs on every request; the chosen action writes its whole reply through Response.Write.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Any authenticationMode other than "Forms", including a missing setting, picks
            // integrated authentication for the connection string.
            if (WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                UseIntegrated = false;
            }
            else
            {
                UseIntegrated = true;
            }

            // A request with no form fields runs no action.
            if (Request.Form.Count > 0)
            {
                // These properties are filled before any action runs, because
                // CreateSecurityMgmntApi builds its connection string from ServerName and
                // ServerPort.
                ServerName = Request.Form["HostServerName"];
                ServerPort = Request.Form["HostServerPort"];
                Domain = Request.Form["Domain"];
                SecurityLabel = Request.Form["SecurityLabel"];
                Url = Request.Form["SiteName"];

                // PageType is compared ignoring case, so "getdomaindata" also matches. A value
                // that matches no branch writes nothing.
                if (string.Equals(Request.Form["PageType"], "GetDomainData", StringComparison.InvariantCultureIgnoreCase))
                {
                    GetDomainData();
                }
                else if (string.Equals(Request.Form["PageType"], "DeleteDomain", StringComparison.InvariantCultureIgnoreCase))
                {
                    DeleteDomain();
                }
                else if (string.Equals(Request.Form["PageType"], "UpdateDomain", StringComparison.InvariantCultureIgnoreCase))
                {
                    UpdateDomain();
                }
                else if (string.Equals(Request.Form["PageType"], "UpdateDomainSettings", StringComparison.InvariantCultureIgnoreCase))
                {
                    UpdateDomainSettings();
                }
                else if (string.Equals(Request.Form["PageType"], "LdapPathExists", StringComparison.InvariantCultureIgnoreCase))
                {
                    LdapPathExists();
                }
                else if (string.Equals(Request.Form["PageType"], "UpdateServiceInstance", StringComparison.InvariantCultureIgnoreCase))
                {
                    UpdateServiceInstance();
                }
                else if (string.Equals(Request.Form["PageType"], "GetGroupProviderData", StringComparison.InvariantCultureIgnoreCase))
                {
                    // SecurityLabelName is passed on exactly as posted; the group-provider actions
                    // below decode it from Base64 first.
                    GetGroupProviderData(Request.Form["SecurityLabelName"]);
                }
                else if (string.Equals(Request.Form["PageType"], "GroupProviderExists", StringComparison.InvariantCultureIgnoreCase))
                {
                    GroupProviderExists();
                }
                else if (string.Equals(Request.Form["PageType"], "GroupProviderUpdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    GroupProviderUpdate();
                }
                else if (string.Equals(Request.Form["PageType"], "GroupProviderDelete", StringComparison.InvariantCultureIgnoreCase))
                {
                    GroupProviderDelete();
                }
                else if (string.Equals(Request.Form["PageType"], "CheckValidURL", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Url still holds the Base64 SiteName field at this point; ValidateURL decodes
                    // it.
                    ValidateURL(Url);
                }

            }
        }
        catch (Exception ex)
        {
            // Returns five fields joined by "~": the marker, the localized error text, the
            // exception source, its message and its stack trace.
            Response.Write("pageexception:~" + Resources.Management.ex_Error + "~" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
        }
    }

    #region "Load DataSource"
    /// <summary>
    /// Renders the domain grid from the default label's RoleInit: one row for each data source,
    /// with IsDefaultDomain set on the row whose LDAP path equals RoleInit's LDAPPath.
    /// </summary>
    private void GetDomainData()
    {
        DataTable dt = GenerateDomainDataTable();
        SecurityManagementAPI secApi = null;

        try
        {
            secApi = CreateSecurityMgmntApi();
            // Both items are read before the grid is built, because the header row puts them in
            // hidden inputs.
            _authInitXml = GetAuthInit(secApi.GetDefaultSecurityLabel(), secApi);
            _roleInitXml = GetRoleInit(secApi.GetDefaultSecurityLabel(), secApi);

            RoleInitXML roleInit = new RoleInitXML(_roleInitXml);

            // The connection is closed early because only the parsed XML is needed after this
            // point; the finally block still disposes the API object.
            secApi.Connection.Close();
            secApi.DeleteConnection();

            foreach (DomainAttribute currentDomain in roleInit.DataSources)
            {
                // The default flag needs an exact, case-sensitive string match, so a path that
                // differs only in letter case gives no default row.
                AddDomainDataToTable(ref dt, currentDomain.NetBiosName, currentDomain.Ldap, currentDomain.Ldap == roleInit.LDAPPath);
            }

            string domainGrid = GenerateDataSet(dt, new DataGridItemEventHandler(domainNewDataGrid_ItemDataBound), "tbDomain", Unit.Percentage(100));
            Response.Write(domainGrid);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(secApi);
        }
    }

    /// <summary>
    /// Column order matters: AddDomainDataToTable fills the row by index and the row handler reads
    /// cells 0 to 3 by position.
    /// </summary>
    private DataTable GenerateDomainDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("Selected", Type.GetType("System.Boolean"));
        dt.Columns.Add("NetBiosName");
        dt.Columns.Add("LDAPPath");
        dt.Columns.Add("IsDefaultDomain", Type.GetType("System.Boolean"));
        return dt;
    }

    /// <summary>
    /// Every row starts with Selected set to false; the ref keyword has no effect here, because
    /// rows are added to the same table object.
    /// </summary>
    private void AddDomainDataToTable(ref DataTable dtDomains, string netBiosName, string ldapPath, bool isDefaultDomain)
    {
        DataRow drSecurityDomains = dtDomains.NewRow();
        drSecurityDomains[0] = false;
        drSecurityDomains[1] = netBiosName;
        drSecurityDomains[2] = ldapPath;
        drSecurityDomains[3] = isDefaultDomain;
        dtDomains.Rows.Add(drSecurityDomains);
    }

    /// <summary>
    /// Runs for each header and data item of the domain grid, before dg_ItemDataBound. It turns the
    /// plain cell text into divs with numbered ids that the page script uses.
    /// </summary>
    private void domainNewDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int cnt = e.Item.Cells.Count;
        DataGridItem item = e.Item;


        #region Set the visibility of Default Domin field as hidden
        // Hides the IsDefaultDomain column on every item, the header included, so the flag reaches
        // the client only through the hidden isDefault_ div.
        item.Cells[3].Style.Add(HtmlTextWriterStyle.Display, "none");
        #endregion

        #region "Set Header Columns"
        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrSelected;
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[1].Text = Resources.Management.hdr_NetBiosName;
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[2].Text = Resources.Management.hdr_LdapPath;
            item.Cells[2].Font.Bold = false;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Left;

            // The header's first cell gets the raw RoleInit and AuthInit XML as hidden inputs with
            // the ids txtRoleInit and txtAuthInit, so the client side has the current settings.
            HtmlInputHidden txtRoleInit = new HtmlInputHidden();
            txtRoleInit.Value = _roleInitXml;
            txtRoleInit.Attributes.Add("id", "txtRoleInit");
            item.Cells[0].Controls.Add(txtRoleInit);

            HtmlInputHidden txtAuthInit = new HtmlInputHidden();
            txtAuthInit.Value = _authInitXml;
            txtAuthInit.Attributes.Add("id", "txtAuthInit");
            item.Cells[0].Controls.Add(txtAuthInit);
        }
        #endregion

        #region "Set Item/AlternatingItem Columns"

        if (e.Item.ItemType == ListItemType.Item
            || e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            // The text of cell 0 is the rendered Boolean. A row whose text contains "$" gets its
            // first two cells hidden and does not take a counter value.
            if (!item.Cells[0].Text.Contains("$"))
            {
                //DataGridListItems
                HtmlGenericControl plugInName = new HtmlGenericControl();
                plugInName.TagName = "div";
                // For the first data row, with the counter at 0, this creates the ids domainID_0,
                // domain_0, ldap_0 and isDefault_0, and the click handlers call
                // DomainEnableButtons(0).
                plugInName.Attributes.Add("id", "domainID_" + _gridCounter);
                plugInName.Style.Add(HtmlTextWriterStyle.Display, "none");
                item.Cells[0].Controls.Add(plugInName);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Width = Unit.Percentage(0);
                // The hidden div in the Selected cell holds a copy of the NetBIOS name from cell
                // 1.
                plugInName.InnerText = item.Cells[1].Text;


                HtmlGenericControl assemblyName = new HtmlGenericControl();
                assemblyName.TagName = "div";
                assemblyName.Attributes.Add("id", "domain_" + _gridCounter);
                item.Cells[1].Controls.Add(assemblyName);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[1].Width = Unit.Percentage(30);
                assemblyName.InnerText = item.Cells[1].Text;
                assemblyName.Attributes.Add("onclick", "javascript:DomainEnableButtons(" + _gridCounter + ");");


                HtmlGenericControl fullyQualifiedName = new HtmlGenericControl();
                fullyQualifiedName.TagName = "div";
                fullyQualifiedName.Attributes.Add("id", "ldap_" + _gridCounter);
                item.Cells[2].Controls.Add(fullyQualifiedName);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Width = Unit.Percentage(70);
                fullyQualifiedName.InnerText = item.Cells[2].Text;
                fullyQualifiedName.Attributes.Add("onclick", "javascript:DomainEnableButtons(" + _gridCounter + ");");

                HtmlGenericControl isDefaultDomain = new HtmlGenericControl();
                isDefaultDomain.TagName = "div";
                isDefaultDomain.Attributes.Add("id", "isDefault_" + _gridCounter);
                isDefaultDomain.Style.Add(HtmlTextWriterStyle.Display, "none");
                isDefaultDomain.InnerText = item.Cells[3].Text;
                item.Cells[3].Controls.Add(isDefaultDomain);
                item.Cells[3].Width = Unit.Percentage(0);
                // The counter goes up only after all four divs of this row have used the current
                // value.
                _gridCounter++;
            }
            else
            {
                item.Cells[0].Visible = false;
                item.Cells[1].Visible = false;
            }
        }
        #endregion
    }
    #endregion

    #region "Domain"



    /// <summary>
    /// Deletes the domain.
    /// </summary>
    private void DeleteDomain()
    {

        try
        {
            // If DomainId is missing, ToString throws a NullReferenceException; the outer catch
            // turns it into a "pageexception:" reply.
            string domainId = Request.Form["DomainId"].ToString();

            

            if (!string.IsNullOrEmpty(domainId))
            {
                SecurityManagementAPI secApi = null;

                try
                {

                    secApi = CreateSecurityMgmntApi();

                    string defaultLabel = secApi.GetDefaultSecurityLabel();
                    _authInitXml = GetAuthInit(defaultLabel, secApi);
                    // RoleInit is read here but not changed; only the AuthInit domains list is
                    // edited.
                    _roleInitXml = GetRoleInit(defaultLabel, secApi);

                    AuthInitXML authInit = new AuthInitXML(_authInitXml);
                    // Removes the domain entry that matches the posted DomainId from the parsed
                    // AuthInit before the XML is built again.
                    authInit.Domains.Remove(domainId);


                    // The edited AuthInit is written back to the default label without reloading
                    // any provider.
                    secApi.SetSecurityLabelItem(defaultLabel, "AuthInit", authInit.SerializeToXML());
                }
                finally
                {
                    ConnectionClass.DisposeOfBaseApi(secApi);
                }

            }
            // Sends back a fresh domain grid even when DomainId was empty; GetDomainData opens its
            // own connection.
            GetDomainData();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }

    /// <summary>
    /// Gets the auth init.
    /// </summary>
    /// <returns></returns>
    private string GetAuthInit(string labelName, SecurityManagementAPI secApi)
    {
        // The label item is cast to string, so an item of any other type throws
        // InvalidCastException; RoleInit is read the same way below.
        return (string)secApi.GetSecurityLabelItem(labelName, "AuthInit");
    }

    /// <summary>
    /// Sets the auth init.
    /// </summary>
    private void SetAuthInit(string labelName, string value, SecurityManagementAPI secApi)
    {
        secApi.SetSecurityLabelItem(labelName, "AuthInit", value);
    }

    /// <summary>
    /// Gets the role init.
    /// </summary>
    /// <returns></returns>
    private string GetRoleInit(string labelName, SecurityManagementAPI secApi)
    {
        return (string)secApi.GetSecurityLabelItem(labelName, "RoleInit");
    }

    /// <summary>
    /// Sets the role init.
    /// </summary>
    private void SetRoleInit(string labelName, string value, SecurityManagementAPI secApi)
    {
        secApi.SetSecurityLabelItem(labelName, "RoleInit", value);
    }
    /// <summary>
    /// Returns an open SecurityManagementAPI. The caller owns it and releases it with
    /// ConnectionClass.DisposeOfBaseApi in a finally block.
    /// </summary>
    internal SecurityManagementAPI CreateSecurityMgmntApi()
    {
        SecurityManagementAPI securityMgmntApi = null;
        string connectionString = string.Empty;

        securityMgmntApi = new SecurityManagementAPI();
        securityMgmntApi.CreateConnection();

        // The connection is opened only if CreateConnection has not left it connected already.
        if (!securityMgmntApi.Connection.IsConnected)
        {
            if (UseIntegrated)
            {
                // The port is parsed as an unsigned integer: "5555" gives 5555, and "-1" or an
                // empty value throws.
                connectionString = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort));
            }
            else
            {
                // The extra false argument builds the connection string used when forms
                // authentication is set.
                connectionString = ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort), false);
            }

            securityMgmntApi.Connection.Open(connectionString);
        }
        return securityMgmntApi;
    }
    /// <summary>
    /// Updates the domain.
    /// </summary>
    internal void UpdateDomain()
    {
        SecurityManagementAPI secApi = null;
        try
        {
            secApi = CreateSecurityMgmntApi();
            string defaultSecurityLabel = secApi.GetDefaultSecurityLabel();
            // Each posted field is decoded from Base64 before it is stored; a missing field throws
            // and comes back as a pageexception reply.
            SetAuthInit(defaultSecurityLabel, EncodeText.Decode64(Request.Form["AuthInitXml"].ToString()), secApi);
            SetRoleInit(defaultSecurityLabel, EncodeText.Decode64(Request.Form["RoleInitXml"].ToString()), secApi);
      
            // The reloads come after both writes, so each provider starts up with the new
            // settings.
            secApi.ReloadAuthenticationProvider(defaultSecurityLabel);
            secApi.ReloadRoleProvider(defaultSecurityLabel);
     
            secApi.Connection.Close();
            secApi.DeleteConnection();

            // GetDomainData reads the items back through a new connection, so the grid shows what
            // was actually stored.
            GetDomainData();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(secApi);
        }
    }

    /// <summary>
    /// Updates the domain settings.
    /// </summary>
    private void UpdateDomainSettings()
    {
        SecurityManagementAPI secApi = null;
        try
        {
            secApi = CreateSecurityMgmntApi();

            string defaultSecurityLabel = secApi.GetDefaultSecurityLabel();
            SetRoleInit(defaultSecurityLabel, EncodeText.Decode64(Request.Form["RoleInitXml"].ToString()), secApi);
            secApi.Connection.Close();
            secApi.DeleteConnection();
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(secApi);
        }
    }

    /// <summary>
    /// LDAPs the path exists.
    /// </summary>
    private void LdapPathExists()
    {
        try
        {

            // Both fields arrive Base64 encoded; a missing field or bad encoding lands in the
            // outer catch and gives "domainUnrechable".
            string ldapPath = EncodeText.Decode64(Request.Form["LdapPath"].ToString());
            string netBiosName = EncodeText.Decode64(Request.Form["NetbiosName"].ToString());
            string domain = string.Empty;

            if (System.DirectoryServices.DirectoryEntry.Exists(ldapPath))
            {
                DirectoryEntry root = new DirectoryEntry(ldapPath.Insert(ldapPath.LastIndexOf("/") + 1, "CN=Partitions,CN=Configuration,"));
        
                if (root != null)
                {
                    DirectorySearcher ds = new DirectorySearcher(root);
                    // Matches any object that has a nETBIOSName attribute; FindOne returns only
                    // the first match, so only one partition is compared.
                    ds.Filter = "(&(objectClass=top)(nETBIOSName=*))";
                    ds.PropertiesToLoad.Add("nETBIOSName");

                    SearchResult result;
                    try
                    {
                        // If nothing matches, FindOne returns null and the next line throws. That,
                        // like any other search failure, gives the "subdomain" reply.
                        result = ds.FindOne();
                        root = result.GetDirectoryEntry();
                        // The comparison already ignores case, so ToUpper does not change the
                        // result.
                        if (string.Equals(root.Properties["nETBIOSName"][0].ToString().ToUpper(), netBiosName, StringComparison.InvariantCultureIgnoreCase))
                        {

                            Response.Write("success");
                            return;

                        }
                        else
                        {
                            Response.Write("netBiosMismatch");
                            return;
                        }
                    }
                    catch
                    {
                        Response.Write("subdomain");
                        return;
                    }
                }
                else
                {
                    Response.Write("domainUnrechable");
                    return;
                }
            }
            else
            {
                Response.Write("domainUnrechable");
                return;
            }
        }
        catch
        {
            Response.Write("domainUnrechable");
        }
    }
    #endregion

    #region "Group Provider"

    /// <summary>
    /// On the start of the group provider tab, retrieving all the groups and set the page.
    /// </summary>
    private void GetGroupProviderData(string labelName)
    {
        DataTable dt = GenerateGroupProviderDataTable();
        SecurityManagementAPI secApi = null;
        XmlDocument siteXmldoc = null;
        try
        {
            secApi = CreateSecurityMgmntApi();
            _list = secApi.GetLabelGroupProviders(labelName);
            for (int i = 0; i < _list.Count; i++)
            {
                string siteName = secApi.GetGroupProviderInit(labelName, _list[i]);

                siteXmldoc = new XmlDocument();
                // Init XML that does not parse throws here, and the catch turns it into a
                // "pageexception:" reply.
                siteXmldoc.LoadXml(siteName);

                XmlAttribute xName = (XmlAttribute)siteXmldoc.SelectSingleNode("/init/server/@name");
                // This is overwritten on each pass, so after the loop it holds the last provider's
                // init XML, or stays null when the label has no providers.
                _siteNameXml = siteName;

                if (xName != null)
                {
                    string sn = xName.Value;
                    AddGroupProviderDataToTable(ref dt, _list[i], sn);
                }
            }

            secApi.Connection.Close();
            secApi.DeleteConnection();

            string groupProviderGrid = GenerateDataSet(dt, new DataGridItemEventHandler(groupProviderNewDataGrid_ItemDataBound), "tbGroupProvider", Unit.Percentage(100));
            Response.Write(groupProviderGrid);
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(secApi);
            siteXmldoc = null;
        }
    }

    /// <summary>
    /// Column names come from localized resources; the row handler replaces the header text anyway,
    /// but two equal resource strings would make Columns.Add throw.
    /// </summary>
    private DataTable GenerateGroupProviderDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add(Resources.Management.hdrSelected, Type.GetType("System.Boolean"));
        dt.Columns.Add(Resources.Management.hdrName);
        dt.Columns.Add(Resources.Management.hdrSite);
        return dt;
    }

    /// <summary>
    /// Fills the columns by position, matching the order in GenerateGroupProviderDataTable.
    /// </summary>
    private void AddGroupProviderDataToTable(ref DataTable dtGroupProviders, string groupProviderName, string siteName)
    {
        DataRow drGroupProviders = dtGroupProviders.NewRow();
        drGroupProviders[0] = false;
        drGroupProviders[1] = groupProviderName;
        drGroupProviders[2] = siteName;
        dtGroupProviders.Rows.Add(drGroupProviders);
    }

    /// <summary>
    /// Works like the domain grid's handler, but with three columns and no hidden flag column. Rows
    /// get the ids groupProviderID_n, groupProvider_n and siteName_n, and click handlers that call
    /// GroupProviderEnableButtons(n).
    /// </summary>
    private void groupProviderNewDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int cnt = e.Item.Cells.Count;
        DataGridItem item = e.Item;


        #region "Set Header Columns"
        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = Resources.Management.hdrSelected;
            item.Cells[0].Font.Bold = false;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[1].Text = Resources.Management.hdrName;
            item.Cells[1].Font.Bold = false;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Left;

            item.Cells[2].Text = Resources.Management.hdrSite;
            item.Cells[2].Font.Bold = false;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Left;

            // Both hidden inputs get the same value, the last provider's init XML left in
            // _siteNameXml.
            HtmlInputHidden txtProvName = new HtmlInputHidden();
            txtProvName.Value = _siteNameXml;
            txtProvName.Attributes.Add("id", "txtProvName");
            item.Cells[0].Controls.Add(txtProvName);

            HtmlInputHidden txtGroupSiteName = new HtmlInputHidden();
            txtGroupSiteName.Value = _siteNameXml;
            txtGroupSiteName.Attributes.Add("id", "txtGroupSiteName");
            item.Cells[0].Controls.Add(txtGroupSiteName);
        }
        #endregion

        #region "Set Item/AlternatingItem Columns"

        if (e.Item.ItemType == ListItemType.Item
            || e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            // As in the domain grid, a row whose first-cell text contains "$" is hidden and uses
            // no counter value.
            if (!item.Cells[0].Text.Contains("$"))
            {
                //DataGridListItems
                HtmlGenericControl plugInName = new HtmlGenericControl();
                plugInName.TagName = "div";
                plugInName.Attributes.Add("id", "groupProviderID_" + _gridCounter);
                plugInName.Style.Add(HtmlTextWriterStyle.Display, "none");
                item.Cells[0].Controls.Add(plugInName);
                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Width = Unit.Percentage(0);
                plugInName.InnerText = item.Cells[1].Text;


                HtmlGenericControl assemblyName = new HtmlGenericControl();
                assemblyName.TagName = "div";
                assemblyName.Attributes.Add("id", "groupProvider_" + _gridCounter);
                item.Cells[1].Controls.Add(assemblyName);
                item.Cells[1].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[1].Width = Unit.Percentage(30); ;
                assemblyName.InnerText = item.Cells[1].Text;
                assemblyName.Attributes.Add("onclick", "javascript:GroupProviderEnableButtons(" + _gridCounter + ");");


                HtmlGenericControl groupProviderSiteName = new HtmlGenericControl();
                groupProviderSiteName.TagName = "div";
                groupProviderSiteName.Attributes.Add("id", "siteName_" + _gridCounter);
                item.Cells[2].Controls.Add(groupProviderSiteName);
                item.Cells[2].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[2].Width = Unit.Percentage(70);
                groupProviderSiteName.InnerText = item.Cells[2].Text;
                groupProviderSiteName.Attributes.Add("onclick", "javascript:GroupProviderEnableButtons(" + _gridCounter + ");");


                _gridCounter++;
            }
            else
            {
                item.Cells[0].Visible = false;
                item.Cells[1].Visible = false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Groups the provider exists.
    /// </summary>
    private void GroupProviderExists()
    {
        SecurityManagementAPI secApi = null;
        try
        {
            // All three fields are decoded from Base64; SiteName is trimmed only when it is not
            // empty.
            string defaultLabel = EncodeText.Decode64(Request.Form["SecurityLabelName"].ToString());
            string providerName = EncodeText.Decode64(Request.Form["ProviderName"].ToString());
            string siteName = EncodeText.Decode64(Request.Form["SiteName"].ToString());
            string xmldata = string.Empty;
            
            if (!string.IsNullOrEmpty(siteName))
                siteName = siteName.Trim();

            secApi = CreateSecurityMgmntApi();
            _list = secApi.GetLabelGroupProviders(defaultLabel);

            for (int i = 0; i < _list.Count; i++)
            {
                // Names are compared in upper case, so "Sales" and "SALES" count as the same
                // provider.
                if (_list[i].ToUpper() == providerName.ToUpper())
                {
                    Response.Write("false");
                    return;
                }
            }

            // When the server already has init XML for this name, that XML is used as the basis;
            // otherwise the init is built from the posted site and label.
            string initXml = secApi.GetGroupProviderInit(defaultLabel, providerName);
            if (!string.IsNullOrEmpty(initXml))
            {
                XDocument doc = XDocument.Parse(initXml);

                var names = doc.Elements("init").Elements("server").Attributes("name").ToString();
                var label = doc.Elements("init").Elements("server").Attributes("label").ToString();
                initXml = @"<init><server name=""" + names + @""" label=""" + label + @""" /></init>";
            }
            else
            {
                initXml = @"<init><server name=""" + siteName + @""" label=""" + defaultLabel + @""" /></init>";
            }

            try
            {
                secApi = CreateSecurityMgmntApi();

                // Registers the provider under the label with a fixed provider type name and the
                // init XML built above.
                secApi.AddLabelSecurityProvider(
				                defaultLabel,
				                providerName,
				                "SourceCode.Security.Providers.SharePoint.GroupProvider",
                                initXml);

            }
                finally
            {
                ConnectionClass.DisposeOfBaseApi(secApi);
            }
            // Sends back the grid after the add, using a new connection.
            GetGroupProviderData(defaultLabel);

        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }

    /// <summary>
    /// Groups the provider update.
    /// </summary>
    private void GroupProviderUpdate()
    {
        SecurityManagementAPI secApi = null;
        try
        {
            string defaultLabel = EncodeText.Decode64(Request.Form["SecurityLabelName"].ToString());
            string providerName = EncodeText.Decode64(Request.Form["ProviderName"].ToString());
            string siteName = EncodeText.Decode64(Request.Form["SiteName"].ToString());
            string xmldata = string.Empty;

            if (!string.IsNullOrEmpty(siteName))
                siteName = siteName.Trim();

            secApi = CreateSecurityMgmntApi();

            string initXml = secApi.GetGroupProviderInit(defaultLabel, providerName);
            if (!string.IsNullOrEmpty(initXml))
            {
                string labelname = string.Empty;
                XDocument doc = XDocument.Parse(initXml);
               
                // If there are several server elements, the last one's label is kept; a missing
                // label attribute casts to null and ends up as an empty label="" attribute.
                foreach (var element in doc.Elements("init").Elements("server"))
                {
                     labelname = (string)element.Attribute("label");
                }

                initXml = @"<init><server name=""" + siteName + @""" label=""" + labelname + @""" /></init>";
            }
            else
            {
                // If the provider has no init XML yet, the posted label is used instead.
                initXml = @"<init><server name=""" + siteName + @""" label=""" + defaultLabel + @""" /></init>";
            }

            // The update is sent on the same connection that read the old init, before
            // GetGroupProviderData opens its own connection.
            secApi.UpdateLabelSecurityProvider(
			                    defaultLabel,
			                    providerName,
			                    initXml);

            GetGroupProviderData(defaultLabel);
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(secApi);
        }
    }

    /// <summary>
    /// Groups the provider delete.
    /// </summary>
    private void GroupProviderDelete()
    {
        SecurityManagementAPI secApi = null;
        try
        {
            string defaultLabel = EncodeText.Decode64(Request.Form["SecurityLabelName"].ToString());
            string providerName = EncodeText.Decode64(Request.Form["ProviderName"].ToString());
            string xmldata = string.Empty;

            try
            {
                // The inner finally releases the connection before the grid is rebuilt; if the
                // removal fails, the outer catch writes the reply.
                secApi = CreateSecurityMgmntApi();

                secApi.RemoveLabelSecurityProvider(
                                    defaultLabel,
                                    providerName);


            }
            finally
            {
                ConnectionClass.DisposeOfBaseApi(secApi);
            }
            GetGroupProviderData(defaultLabel);

        }
        catch (Exception ex)
        {
            Response.Write("pageexception:" + ex.Message);
        }
    }
    #endregion

    #region "Site"

    /// <summary>
    /// Validates the URL.
    /// </summary>
    /// <param name="url">The URL.</param>
    private void ValidateURL(string url)
    {
        StringBuilder xmldata = new StringBuilder();
        try
        {
            string webUrl = EncodeText.Decode64(url);

            // A URL that decodes to null passes this check and then throws at IndexOf, which gives
            // an "EXCEPTION:" reply.
            if (!string.IsNullOrEmpty(webUrl))
                webUrl = webUrl.Trim();

            if (webUrl.IndexOf("http://localhost", StringComparison.InvariantCultureIgnoreCase) > -1 || webUrl.IndexOf("https://localhost", StringComparison.InvariantCultureIgnoreCase) > -1 || webUrl.IndexOf("http://127.") > -1 || webUrl.IndexOf("https://127.") > -1)
            {
                Response.Write("localhostUrl");
                return;
            }


            // A relative or malformed URL throws UriFormatException here and comes back as
            // "EXCEPTION:". NotValidUri is only reached by strings the constructor accepts but the
            // well-formed check rejects, such as a path with an unescaped space.
            Uri isValidUri = new Uri(webUrl);

            if (Uri.IsWellFormedUriString(webUrl.Trim(), UriKind.RelativeOrAbsolute))
            {

                HttpWebRequest request = null;
                SecurityManagementAPI secApi = null;
                secApi = CreateSecurityMgmntApi();
                ProxyCertification cert = new ProxyCertification(ConnectionClass.GetConnectionString());

                request = WebRequest.Create(webUrl) as HttpWebRequest;
                // The request carries the default credentials of the process identity.
                request.UseDefaultCredentials = true;
                try
                {
                    if (webUrl.StartsWith("https://"))
                    {
                        cert.GetCertificateForSsl(request);
                        Response.Write("true");
                        return;
                    }

                    HttpWebResponse response = null;
                    // Error status codes throw WebException; a success other than 200, such as
                    // 204, leaves the reply empty.
                    response = request.GetResponse() as HttpWebResponse;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Response.Write("true");
                        return;
                    }

                }
                catch (WebException webEx)
                {
                    // Only a timeout gets its own marker; every other web failure returns its
                    // message.
                    if (webEx.Status == WebExceptionStatus.Timeout)
                    {
                        Response.Write("TimeOut");
                        return;
                    }
                    else
                    {
                        Response.Write("EXCEPTION:" + webEx.Message);
                        return;
                    }
                }
            }

            else
            {
                Response.Write("NotValidUri");
                return;
            }
        }
        catch (Exception ex)
        {
            Response.Write("EXCEPTION:" + ex.Message);
        }
    }

    #endregion

    #region "CALRELIO Server"
    /// <summary>
    /// Updates the service instance.
    /// </summary>
    private void UpdateServiceInstance()
    {
        SourceCode.SmartObjects.Services.Management.ServiceManagementServer smgmtServer = null;
        try
        {
            string serviceInstanceGuid = Request.Form["ServiceInstanceGuid"];
            string serviceTypeGuid = Request.Form["ServiceTypeGuid"];
            string serviceLimit = Request.Form["ServiceLimit"];

            smgmtServer = new SourceCode.SmartObjects.Services.Management.ServiceManagementServer();
            smgmtServer.CreateConnection();
            // This connection is always opened with the integrated form of the connection string,
            // whatever UseIntegrated says.
            smgmtServer.Connection.Open(ConnectionClass.GetConnectionString(ServerName, uint.Parse(ServerPort)));


            string serviceInstance = smgmtServer.GetServiceInstance(new Guid(serviceInstanceGuid));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(serviceInstance);
            // If the key is missing, the node is null and the next line throws; the catch turns
            // that into a pageexception reply.
            XmlNode defaultFilterNode = xmlDoc.SelectSingleNode("serviceinstance/serviceconfig/settings/key[@name='FindUsersDefaultFilter']");

            string oldfilter = defaultFilterNode.InnerText;
            // With the filter "a=1;size=50" and a limit of 100, the result is "a=1;size=100". With
            // "a=1" and no size part, ";size=100" is appended, giving "a=1;size=100".
            string sizeFilter = GetSize(defaultFilterNode.InnerText);
            if (sizeFilter == "")
            {
                defaultFilterNode.InnerText = oldfilter + ";size=" + serviceLimit;
            }
            else
            {
                // Replace changes every occurrence of the matched segment text, not only the
                // first.
                defaultFilterNode.InnerText = defaultFilterNode.InnerText.Replace(sizeFilter, "size=" + serviceLimit);
            }
            string serviceInstanceName = xmlDoc.SelectSingleNode("//serviceinstance").Attributes["name"].Value;
            string serviceInstanceDispName = xmlDoc.SelectSingleNode("//serviceinstance/metadata/display/displayname").InnerText;
            string serviceInstanceDesc = xmlDoc.SelectSingleNode("//serviceinstance/metadata/display/description").InnerText;
            XmlNode serviceConfigNode = xmlDoc.SelectSingleNode("serviceinstance/serviceconfig");
            // Only the serviceconfig element, with the changed filter, is sent; the other values
            // are sent back as they were read.
            bool result = smgmtServer.UpdateServiceInstance(new Guid(serviceTypeGuid), new Guid(serviceInstanceGuid), serviceInstanceName, serviceInstanceDispName, serviceInstanceDesc, serviceConfigNode.OuterXml);
            // A successful update writes nothing, so an empty reply means success.
            if (!result)
            {
                Response.Write("notupdated:~" + Resources.Management.ex_ServiceInstanceNotUpdated);
            }
        }
        catch (Exception ex)
        {
            Response.Write("pageexception:~" + Resources.Management.ex_Error + "~" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(smgmtServer);
        }
    }

    #region "Support Methods"

    /// <summary>
    /// Gets the size.
    /// </summary>
    /// <param name="defaultFilterNode">The default filter node.</param>
    /// <returns></returns>
    private string GetSize(string defaultFilterNode)
    {
        string[] filterNode = defaultFilterNode.Split(new char[] { ';' });
        for (int i = 0; i < filterNode.Length; i++)
        {
            if (filterNode[i].ToString().ToUpper().IndexOf("SIZE=") > -1)
            {
                return filterNode[i].ToString();
            }
        }

        return "";
    }

    /// <summary>
    /// Generates the data set.
    /// </summary>
    /// <param name="dt">The dt.</param>
    /// <param name="handlerToCall">The handler to call.</param>
    /// <param name="id">The id.</param>
    /// <param name="width">The width.</param>
    /// <returns></returns>
    private string GenerateDataSet(DataTable dt, DataGridItemEventHandler handlerToCall, string id, Unit width)
    {
        DataSet securityDomains = new DataSet();
        DataGrid dataGrid = new DataGrid();
        // The table is placed in a new DataSet; a table that already belongs to another DataSet
        // would throw here.
        securityDomains.Tables.Add(dt);
        dataGrid.ItemDataBound += new DataGridItemEventHandler(handlerToCall);
        dataGrid.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);
        dataGrid.AutoGenerateColumns = true;
        dataGrid.ShowFooter = false;



        dataGrid.HeaderStyle.CssClass = "ms-vh2";
        dataGrid.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dataGrid.HeaderStyle.BorderColor = Color.Black;
        dataGrid.HeaderStyle.Height = Unit.Pixel(20);
        dataGrid.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
        dataGrid.HeaderStyle.Font.Bold = true;
        dataGrid.HeaderStyle.Font.Size = FontUnit.Point(8);

        dataGrid.PagerStyle.Visible = false;
        dataGrid.ItemStyle.CssClass = "normalItem";
        dataGrid.CellPadding = 0;
        dataGrid.CellSpacing = 0;
        dataGrid.ID = id;

        dataGrid.GridLines = GridLines.None;

        // An empty width falls back to 100 percent.
        if (width.IsEmpty)
        {
            dataGrid.Width = Unit.Percentage(100);
        }
        else
        {
            dataGrid.Width = width;
        }

        dataGrid.DataSource = securityDomains;
        dataGrid.DataBind();
        // This runs after DataBind but before rendering, so it still affects the output.
        dataGrid.ItemStyle.Wrap = true;

        StringWriter swriter = new StringWriter();
        HtmlTextWriter hwriter = new HtmlTextWriter(swriter);
        dataGrid.RenderControl(hwriter);
        string sb = swriter.ToString();
        return sb;
    }
    /// <summary>
    /// Generates the data set.
    /// </summary>
    /// <param name="dv">The dv.</param>
    /// <param name="handlerToCall">The handler to call.</param>
    /// <param name="id">The id.</param>
    /// <param name="width">The width.</param>
    /// <returns></returns>
    private string GenerateDataSet(DataView dv, DataGridItemEventHandler handlerToCall, string id, Unit width)
    {
        DataSet securityDomains = new DataSet();
        DataGrid dataGrid = new DataGrid();
        dataGrid.ItemDataBound += new DataGridItemEventHandler(handlerToCall);
        dataGrid.ItemDataBound += new DataGridItemEventHandler(dg_ItemDataBound);
        dataGrid.AutoGenerateColumns = true;
        dataGrid.ShowFooter = false;
     
        dataGrid.HeaderStyle.CssClass = "ms-vh2";
        dataGrid.HeaderStyle.BorderWidth = Unit.Pixel(1);
        dataGrid.HeaderStyle.BorderColor = Color.Black;
        dataGrid.HeaderStyle.Height = Unit.Pixel(20);
        dataGrid.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
        dataGrid.HeaderStyle.Font.Bold = true;
        dataGrid.HeaderStyle.Font.Size = FontUnit.Point(8);

        dataGrid.PagerStyle.Visible = false;
        dataGrid.ItemStyle.CssClass = "normalItem";
        dataGrid.CellPadding = 0;
        dataGrid.CellSpacing = 0;
        dataGrid.ID = id;

        dataGrid.GridLines = GridLines.None;

        if (width.IsEmpty)
        {
            dataGrid.Width = Unit.Percentage(100);
        }
        else
        {
            dataGrid.Width = width;
        }

        dataGrid.DataSource = dv;
        dataGrid.DataBind();
        dataGrid.ItemStyle.Wrap = true;

        StringWriter swriter = new StringWriter();
        HtmlTextWriter hwriter = new HtmlTextWriter(swriter);
        dataGrid.RenderControl(hwriter);
        string sb = swriter.ToString();
        return sb;
    }
    /// <summary>
    /// Handles the ItemDataBound event of the dg control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Web.UI.WebControls.DataGridItemEventArgs"/> instance containing the event data.</param>
    private void dg_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        DataGridItem item = e.Item;
        if (e.Item.ItemType == ListItemType.Item
            || e.Item.ItemType == ListItemType.AlternatingItem
            || e.Item.ItemType == ListItemType.SelectedItem)
        {
            e.Item.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(this);");
            e.Item.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(this);");
        }
    }
    #endregion
    #endregion


}
