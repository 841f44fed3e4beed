/*
 * Shows the roles search page with a single enabled Find button on TopButtonBar1 that calls the
 * client-side FindRoles script.
 */
#region using

using System;

#endregion using

public partial class Management_Plugins_K2Server_Pages_RolesFilter : System.Web.UI.Page
{
    #region declaration

    private string _hostServerName;

    private string _hostServerPort;

    #endregion declaration

    #region Properties

    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
    }

    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }
    #endregion Properties

    #region Events

    protected void Page_Load(object sender, EventArgs e)
    {
        // The statements for this one button are split over two lines, but they still add exactly
        // one entry to each of the six lists.
        TopButtonBar1._ID.Add("btnFind"); TopButtonBar1.Disabled.Add(""); TopButtonBar1.OnClick.Add("javascript:FindRoles();"); 
        TopButtonBar1.Image.Add("../../../Images/gosearch.gif"); TopButtonBar1.Label.Add(Resources.Management.btnFind); TopButtonBar1.IsSearch.Add(false);

    }

    #endregion Events
}
