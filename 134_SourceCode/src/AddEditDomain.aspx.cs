/*
 * Reads the mode, netbiosname and parentdomain query values into properties on each load and marks
 * the response as not cacheable, so every request reflects its own query string.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Management_Plugins_UserManagers_Pages_AddEditDomain : System.Web.UI.Page
{
    #region Properties

    private string _mode;
    public string Mode
    {
        get { return _mode; }
        set { _mode = value; }
    }

    private string _netBiosName;
    public string NetBiosName
    {
        get { return _netBiosName; }
        set { _netBiosName = value; }
    }

    private string _isParentDomain;
    public string IsParentDomain
    {
        get { return _isParentDomain; }
        set { _isParentDomain = value; }
    }

    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;

        // Values stay raw strings and are null when a parameter is absent; nothing here parses or
        // checks them.
        _mode = Request.QueryString["mode"];
        _netBiosName = Request.QueryString["netbiosname"];
        _isParentDomain = Request.QueryString["parentdomain"];
    }
}
