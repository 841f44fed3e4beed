/*
 * Reads the target server, port and two user values from the query string into public properties.
 * The user values are URL-encoded and then have their apostrophes escaped with a backslash.
 */
using System;

public partial class Management_Plugins_K2Server_Pages_ActInstRights2 : System.Web.UI.Page
{
    private string _hostServerName;
    private string _hostServerPort;
    private string _originalDestination;
    private string _destination;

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
    public string DestinationUser
    {
        get { return _destination; }
        set { _destination = value; }
    }
    public string OriginalDestination
    {
        get { return _originalDestination; }
        set { _originalDestination = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        HostServerName = Request.QueryString["server"];
        HostServerPort = Request.QueryString["port"];
        // HttpUtility.UrlEncode leaves apostrophes as they are, so the Replace adds the backslash
        // afterwards: "O'Neil" becomes "O\'Neil".
        OriginalDestination = System.Web.HttpUtility.UrlEncode(Request.QueryString["origUser"]).Replace("'", "\\'");
        DestinationUser = System.Web.HttpUtility.UrlEncode(Request.QueryString["destinationUser"]).Replace("'", "\\'");
    }
}
