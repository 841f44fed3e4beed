/*
 * Reads the host server name and port and the role's name and description from the serialized
 * xdata query value into public properties. All four keys must be present, because a missing key
 * makes the dictionary indexer throw KeyNotFoundException and the page fails to load.
 */
using System;
using System.Collections.Generic;
using System.Web;

public partial class Management_Plugins_HostServer_Pages_RolesEdit : System.Web.UI.Page
{
    private string _hostServerName;
    private string _hostServerPort;
    private string _domain;
    private string _roleName;
    private string _roleDesc;

    public string RoleDesc
    {
        get { return _roleDesc; }
        set { _roleDesc = value; }
    }
    public string RoleName
    {
        get { return _roleName; }
        set { _roleName = value; }
    }
    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }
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

    protected void Page_Load(object sender, EventArgs e)
    {
        Dictionary<string, string> dict = Management.DeserializeQueryString(Request.QueryString["xdata"]);

        HostServerName = dict["HostServerName"];
        HostServerPort = dict["HostServerPort"];
        RoleName = dict["RoleName"];
        RoleDesc = dict["RoleDesc"];
    }
}
