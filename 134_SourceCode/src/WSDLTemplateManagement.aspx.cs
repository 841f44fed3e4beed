/*
 * Answers AJAX posts from the workspace settings page. Page_Load copies the posted fields into the
 * protected fields. When PageType is SaveUserPageSize it writes the result of
 * TopQueryBuilder.SaveUserpageSize as the response. Any exception becomes a plain text reply the
 * caller can tell apart by its prefix. UsrSvr lazily opens a UserRoleManagerServer connection from
 * the posted host name and port, so it can only be read after Page_Load has filled them. OnUnload
 * disposes that connection if it was ever created.
 */
using System;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Hosting.Client.BaseAPI;

/// <summary>
/// Serves the ajax calls of the Workspace settings page;
/// the save method for the user page size can be found here
/// </summary>    
public partial class Management_Plugins_WorkspaceSettings_Pages_PageAJAX : System.Web.UI.Page
{
    /// <summary>
    /// A unique key for the label spans that get created
    /// </summary>
    protected int _gridCounter = 0;

    private string _zoneDesc = string.Empty;
    private string _zoneOffset = string.Empty;
    private string _zoneExDates = string.Empty;
    private string _zoneSpecDates = string.Empty;

    /// <summary>
    /// Page_Load sets this to the posted SecurityLabel plus ":". A missing field gives just ":".
    /// </summary>
    private string _securityLabel;
    /// <summary>
    /// Gets or sets the Label of the Security permissions for the currently logged on Host Server User.
    /// </summary>
    /// <value>The Security Label.</value>
    public string SecurityLabel
    {
        get { return this._securityLabel; }
        set { this._securityLabel = value; }
    }

    /// <summary>
    /// Gets or sets the teh default security zone.
    /// </summary>
    /// <value>The default zone.</value>
    public string DefZone
    {
        get { return this._defZone; }
        set { this._defZone = value; }
    }

    /// <summary>
    /// The real location of the ConnString
    /// </summary>
    protected string serverName = string.Empty;
    protected string serverPort = string.Empty;
    protected string connString = string.Empty;
    protected string processFolder = string.Empty;
    protected string processName = string.Empty;
    protected string procSetId = string.Empty;
    protected string procId = string.Empty;
    protected string domain = string.Empty;
    /// <summary>
    /// Filled from the posted form and used by UsrSvr to build its connection string.
    /// </summary>
    protected string hostServerName = string.Empty;
    protected string hostServerPort = string.Empty;
    protected bool isRadioButton = false;
    protected string actID = string.Empty;
    protected bool deleteLogEntries = false;
    protected int version = 0;
    private string _folio = string.Empty;

    private string _defZone;
    private bool _useIntegrated;
    private UserRoleManagerServer _usrSvr;

    /// <summary>
    /// Gets a value indicating whether [use integrated].
    /// </summary>
    /// <value><c>true</c> if [use integrated]; otherwise, <c>false</c>.</value>
    public bool UseIntegrated
    {
        get { return this._useIntegrated; }
        set { this._useIntegrated = value; }
    }

    /// <summary>
    /// Gets the instance of the UserRoleManagerServer for the Security Management
    /// </summary>
    /// <value>The USR SVR.</value>
    public SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer UsrSvr
    {
        get
        {

            string connectionString = string.Empty;

            // One server object is created per page instance and reused on later reads.
            // CreateConnection still runs on every read, while Open runs only when it is not yet
            // connected.
            if (this._usrSvr == null)
                this._usrSvr = new SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer();

            this._usrSvr.CreateConnection();

            if (!this._usrSvr.Connection.IsConnected)
            {
                //We don't want to use the Windows/Kerberos/Integrated connection string, so we need to construct a new one.
                if (!UseIntegrated)
                {
                    // uint.Parse throws if no HostServerPort was posted or it is not numeric, so
                    // reading UsrSvr then fails.
                    connectionString = ConnectionClass.GetConnectionString(hostServerName, uint.Parse(hostServerPort));
                }
                else
                {
                    // Same host and port, using the overload that takes true as a third argument.
                    connectionString = ConnectionClass.GetConnectionString(hostServerName, uint.Parse(hostServerPort), true);
                }

                //Connect to the server using the Connection String.
                this._usrSvr.Connection.Open(connectionString);
            }

            return this._usrSvr;
        }
    }

    /// <summary>
    /// Check and setup the params that are required for AJAX calls
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">Event Params</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // A request with no form fields leaves every field empty and returns an empty body.
            if (Request.Form.Count > 0)
            {
                processFolder = Request.Form["ProcessFolder"];
                processName = Request.Form["ProcessName"];
                procSetId = Request.Form["ProcSetId"];
                domain = Request.Form["Domain"];
                hostServerName = Request.Form["HostServerName"];
                hostServerPort = Request.Form["HostServerPort"];
                actID = Request.Form["ActID"];
                procId = Request.Form["ProcID"];
                this.SecurityLabel = Request.Form["SecurityLabel"] + ":";

                // SaveUserPageSize is the only PageType handled; any other value writes nothing.
                if (Request.Form["PageType"] == "SaveUserPageSize")
                {
                    string results = TopQueryBuilder.SaveUserpageSize();
                    Response.Write(results);
                }
            }
        }
        catch (Exception ex)
        {
            // The message text alone picks the reply. A message containing "does not have" comes
            // back as "INFORMATION:" followed by the message.
            if (ex.Message.Contains("does not have"))
            {
                Response.Write("INFORMATION:" + ex.Message);
            }
            else
            {
                // Source, message and stack trace are joined with "~" so the caller can split them
                // apart.
                Response.Write("pageexception:~Error Occurred~" + ex.Source + "~" + ex.Message + "~" + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Called when [unload].
    /// </summary>
    /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
    protected override void OnUnload(EventArgs e)
    {
        // The server is disposed only if UsrSvr was read during the request. Base unload then
        // runs.
        if (this._usrSvr != null)
        {
            ConnectionClass.DisposeOfBaseApi(this._usrSvr);
        }
        base.OnUnload(e);
    }
}
