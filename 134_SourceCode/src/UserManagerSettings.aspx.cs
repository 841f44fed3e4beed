/*
 * Shows the user limit held in the FindUsersDefaultFilter setting of one fixed service instance.
 * Page_Load decodes the xdata query string to get the host server name and port, adds a single
 * save button, and writes an HTML-encoded breadcrumb. It then calls GetExistingServiceInstance,
 * which needs that name and port. That method opens a service management connection, loads the
 * instance XML and passes the filter text to ExtractSize. The SIZE= value it returns sets the
 * limit radio buttons and text box, with "0" meaning no limit. The connection is disposed in a
 * finally block whether or not the read succeeds.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.SmartObjects.Services.Management;

using SourceCode.Hosting.Client.BaseAPI;


/// <summary>
/// Code Behind Class for the UserManagerSettings.aspx        
/// </summary>
public partial class Management_Plugins_UserManagers_Pages_UserManagerSettings : System.Web.UI.Page
{
    /// <summary>
    /// Page_Load always passes this instance GUID to GetExistingServiceInstance. Changing it points
    /// the page at a different service instance.
    /// </summary>
    private Guid _serviceInstanceGuid = new Guid("4C2F62EA-BE8D-4600-A2B5-185902BDD20A");
    private Guid _serviceTypeGuid = new Guid("11717CEC-D8EA-400D-842B-C3989F6A46D4");
    private string _hostServerName;
    /// <summary>
    /// Filled from the xdata dictionary in Page_Load. The port must parse as a uint when the
    /// connection string is built, or GetExistingServiceInstance throws.
    /// </summary>
    private string _hostServerPort;

    /// <summary>
    /// Holds the text after SIZE= in the filter. It is empty when the filter has no SIZE= part.
    /// </summary>
    private string _filterSize;

    public string FilterSize
    {
        set { _filterSize = value; }
        get { return _filterSize; }
    }
    public Guid ServiceInstanceGuid
    {
        get { return _serviceInstanceGuid; }
        set { _serviceInstanceGuid = value; }
    }

    public Guid ServiceTypeGuid
    {
        get { return _serviceTypeGuid; }
        set { _serviceTypeGuid = value; }
    }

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

    /// <summary>
    /// Sets the caching and expiration policy for the Http response.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPreInit(EventArgs e)
    {
        // Expires of -1 with no-cache makes the browser treat the page as already expired, so each
        // visit shows the setting as it is now stored.
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
    }

    /// <summary>
    /// Setup the context of the page
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">Event Param</param>
    protected void Page_Load(object sender, EventArgs e)
    {


        // The indexers below throw KeyNotFoundException if the decoded dictionary lacks either
        // key.
        Dictionary<string, string> test = Management.DeserializeQueryString(Request.QueryString["xdata"]);

        HostServerName = test["HostServerName"];
        HostServerPort = test["HostServerPort"];


        //setup the buttons
        TopButtonBar1._ID.Add("btnSaveDomainSettings");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.OnClick.Add("javascript:SaveUserManagerLimit();");
        TopButtonBar1.Image.Add("../../../../Images/save.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSave);
        TopButtonBar1.IsSearch.Add(false);
        // Host name and port come from the query string and are HTML-encoded. The two resource
        // strings are appended as they are.
        lblTemplateManagement.Text = string.Format("{0}:{1}", HttpUtility.HtmlEncode(HostServerName), HttpUtility.HtmlEncode(HostServerPort)) + " > " + this.GetGlobalResourceObject("Management", "hdrUserManagers").ToString() + " > " + this.GetGlobalResourceObject("Management", "hdrUserManagerSettings").ToString();

        GetExistingServiceInstance(ServiceInstanceGuid);
    }

    /// <summary>
    /// Gets an existing service instance.
    /// </summary>
    /// <param name="serviceInstanceGuid">Service Instance guid</param>
    private void GetExistingServiceInstance(Guid serviceInstanceGuid)
    {
        ServiceManagementServer serviceMgmntServer = null;
        try
        {
            serviceMgmntServer = new ServiceManagementServer();

            // CreateConnection must run before Connection.Open. If uint.Parse or Open throws, the
            // finally block still disposes the server object.
            serviceMgmntServer.CreateConnection();
            serviceMgmntServer.Connection.Open(ConnectionClass.GetConnectionString(HostServerName, uint.Parse(HostServerPort)));
            String serviceInstanceString = serviceMgmntServer.GetServiceInstance(serviceInstanceGuid);
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // returned instance XML.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(serviceInstanceString);

            XmlNode serviceConfigNode = xmlDoc.SelectSingleNode("serviceinstance/serviceconfig");

            // The key must exist and have non-empty text; otherwise the limit controls keep their
            // markup defaults.
            if (serviceConfigNode.SelectSingleNode("settings/key[@name=\"FindUsersDefaultFilter\"]") != null)
            {
                if (serviceConfigNode.SelectSingleNode("settings/key[@name=\"FindUsersDefaultFilter\"]").InnerXml.Length > 0)
                {
                    string filter = serviceConfigNode.SelectSingleNode("settings/key[@name=\"FindUsersDefaultFilter\"]").InnerXml;
                    FilterSize = ExtractSize(filter);

                    // "0" clears and disables the text box and hides the required marker. Any
                    // other result, including an empty one when the filter has no SIZE=, is put in
                    // the box with the specify-limit option selected.
                    if (FilterSize == "0")
                    {
                        txtLimit.Value = string.Empty;
                        rdoNoLimit.Checked = true;
                        txtLimit.Disabled = true;
                        imgLimitReq.Style.Add(HtmlTextWriterStyle.Display, "none");
                    }
                    else
                    {
                        txtLimit.Value = FilterSize;
                        rdoSpecifyLimit.Checked = true;
                    }
                }
            }
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(serviceMgmntServer);
        }
    }

    /// <summary>
    /// Check to ensure the size parameter exists and if so, extract its value.
    /// </summary>
    /// <param name="filter">The current FindUsersDefaultFilter.</param>
    /// <returns></returns>
    private string ExtractSize(string filter)
    {
        // The search ignores case through ToUpper, but the slicing uses the original string, and 5
        // is the length of "SIZE=". For "Scope=Sub;Size=50;X=1", index is 10 and the semicolon is
        // at 17, so Substring(15, 2) gives "50". For "Size=100" with no semicolon the rest, "100",
        // is returned.
        int index = filter.ToUpper().IndexOf("SIZE=");
        if (index != -1)
        {
            int semiColonIndex = filter.IndexOf(";", index);
            if (semiColonIndex == -1)
            {
                return filter.Substring(index + 5);
            }
            else
            {
                return filter.Substring(index + 5, semiColonIndex - index - 5);
            }
        }
        return string.Empty;
    }


    /// <summary>
    /// Controls bound from the markup. The radio buttons, limit box and marker image are set only
    /// by GetExistingServiceInstance.
    /// </summary>
    protected Label lblTemplateManagement;
    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected Management_Controls_TopButtonBar TopButtonBar1;
    protected System.Web.UI.HtmlControls.HtmlInputRadioButton rdoNoLimit;
    protected System.Web.UI.HtmlControls.HtmlInputRadioButton rdoSpecifyLimit;
    protected System.Web.UI.HtmlControls.HtmlImage imgLimitReq;
    protected System.Web.UI.HtmlControls.HtmlInputText txtLimit;
}
