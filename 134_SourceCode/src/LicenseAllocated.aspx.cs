/*
 * Sets up the license-allocation page from its query string and builds its toolbar. On load, the
 * "xdata" parameter is decoded by Management.DeserializeQueryString into a key/value dictionary.
 * The host server name and port are then copied into the two properties. After that, InitButtonBar
 * appends four buttons to the TopButtonBar1 control by adding one entry per button to each of its
 * six parallel lists.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;


using Categories = SourceCode.Categories.Client;
using EnvironmentSettings = SourceCode.EnvironmentSettings.Client;
using Security_UM = SourceCode.Security.UserRoleManager.Client;
using Workspace_Data = SourceCode.Data.SmartObjectsClient;

public partial class Management_Plugins_LicenseAllocated_Pages_LicenseAllocated : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.UI.WebControls.Label lblHeader;
    protected Management_Controls_TopButtonBar TopButtonBar1;
    /// <summary>
    /// Backing fields for HostServerName and HostServerPort; on this page they are only assigned in
    /// Page_Load.
    /// </summary>
    private string _hostServerName;
    private string _hostServerPort;

    #region Properties
    public string HostServerPort
    {
        get
        {
            return _hostServerPort;
        }
        set
        {
            _hostServerPort = value;
        }
    }

    public string HostServerName
    {
        get
        {
            return _hostServerName;
        }
        set
        {
            _hostServerName = value;
        }
    }
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        Dictionary<string, string> deserializedData = Management.DeserializeQueryString(Request.QueryString["xdata"]);
        // The Dictionary indexer throws KeyNotFoundException if the decoded data lacks
        // "HostServerName" or "HostServerPort", so both keys must be present in xdata.
        HostServerName = deserializedData["HostServerName"];
        HostServerPort = deserializedData["HostServerPort"];

        // Runs after the server values are stored, though the buttons it adds do not use them.
        InitButtonBar();
    }

    private void BuildBelbeRaTrial()
    {

    }

    private void BuildBelbeRaSeatCalPerpetual()
    {

    }

    private void BuildBelbeRaSeatCalSubscription()
    {

    }

    private void BuildBlackJaxTrial()
    {

    }

    private void BuildBlackJaxSeatCalPerpetual()
    {

    }

    private void BuildBlackJaxSeatCalSubscription()
    {

    }

    private void BuildConnectTrial()
    {

    }

    private void BuildConnectSeatCalPerpetual()
    {

    }

    private void BuildConnectSeatCalSubscription()
    {

    }

    private void BuildConnectforBPTrial()
    {

    }

    private void BuildConnectforBPSeatCalPerpetual()
    {

    }

    private void BuildConnectforBPSeatCalSubscription()
    {

    }

    private void BuildDeveloperSeatCalSubscription()
    {

    }

    private void InitButtonBar()
    {
        // Each button is six Adds made in the same order, so position i of _ID, Image, Label,
        // OnClick, Disabled and IsSearch all hold values for button i; a new button needs all six.
        TopButtonBar1._ID.Add("btnRefreshLicensedUsers");
        TopButtonBar1.Image.Add("../../../Images/refresh.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnRefresh);
        // Click behaviour is a client-side JavaScript call; no server-side handler is wired up
        // here.
        TopButtonBar1.OnClick.Add("javascript:RefreshLicensedUsers();");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnDeleteLicensedUsers");
        TopButtonBar1.Image.Add("../../../../Images/delete.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnRemoveDate);
        TopButtonBar1.OnClick.Add("javascript:DeleteLicensedUsers();");
        // The delete button is the only one of the four given "disabled"; the other three are
        // given an empty string.
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnSelectAllLicensedUsers");
        TopButtonBar1.Image.Add("../../../../Images/c.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSelectAll);
        TopButtonBar1.OnClick.Add("javascript:SelectAllLicensedUsers();");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.IsSearch.Add(false);

        TopButtonBar1._ID.Add("btnClearAllLicensedUsers");
        TopButtonBar1.Image.Add("../../../../Images/uc.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnClearAll);
        TopButtonBar1.OnClick.Add("javascript:ClearSelectedUsers();");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.IsSearch.Add(false);

    }
}
