/*
 * Code-behind for a set of web pages and a user control that manage service instances. Three
 * classes have empty load handlers, and the two BaseForm pages do the work. On first load, each
 * BaseForm page builds a ServicesInstanceItem from the query string, using either a Data value or
 * an xdata list of key!value pairs closed by asterisks. It then calls GetServiceInstanceData and
 * copies the item's server and type into public properties, plus its stored settings when the
 * instance already exists. The configuration page also fills an authentication-mode list from an
 * enum and an OAuth resource list fetched over a connection built by GetConnectionString. A
 * failure inside the load's try block is sent back as one tilde-separated pageexception line, and
 * the response ends.
 */
using System;

public partial class Management_Plugins_SmartObjects_Pages_ServerMgmnt_Control : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e) {}
}

public partial class Management_Plugins_SmartObjects_Pages_ServerMgmnt : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e) {}
}

public partial class Management_Plugins_SmartObjects_Pages_ServiceDefinition : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
public partial class Management_Plugins_SmartObjects_Pages_ServiceInstanceConfig : BaseForm
{
    #region Globals

    /// <summary>
    /// Page state is filled only in Page_Load on the first request. On a postback that fill is
    /// skipped, so these fields keep their defaults (null or false) for that request.
    /// </summary>
    private string _hostServerName;

    /// <summary>
    /// Gets or sets the port for the host server
    /// </summary>
    /// <value>The port for the host server</value>
    public string HostServerPort
    {
        get
        {
            return this._hostServerPort;

        }
        set
        {
            this._hostServerPort = value;
        }
    }

    private string _hostServerPort;
    /// <summary>
    /// Gets or sets the name of the host server for supplying to the inputxml.
    /// </summary>
    /// <value>The name of the host server.</value>
    public string HostServerName
    {
        get
        {
            return this._hostServerName;
        }
        set
        {
            this._hostServerName = value;
        }
    }

    private string _brokerName;
    /// <summary>
    /// Gets or sets the name of the broker named i.e RDSP name.
    /// </summary>
    /// <value>The name of the broker.</value>
    public string BrokerName
    {
        get
        {
            return this._brokerName;
        }
        set
        {
            this._brokerName = value;
        }
    }

    private string _servicetypeguid;
    private string _serviceinstanceguid;
    /// <summary>
    /// Stays false unless Page_Load finds an existing instance.
    /// </summary>
    private bool _update;
    private string _systemname;
    private string _displayname;
    private string _description;
    private string _securityprovider;
    private string _username;
    private string _password;
    private string _extra;
    /// <summary>
    /// Impersonate, EnforceImpersonation, Disabled and ReqImageVisible hold literal words such as
    /// "checked", "disabled" or "visibility:hidden" rather than flags, so null means the word is
    /// absent.
    /// </summary>
    private string _impersonate;
    private string _authresource;
    private string _authResourceAudience;
    private string _enforceImpersonation;
    private string _config;
    private string _providerreq;
    private string _disabled;
    private string _reqImageVisible;

    /// <summary>
    /// Gets or sets the name of the service instance's system.
    /// </summary>
    /// <value>The name of the system item.</value>
    public string SystemName
    {
        get
        {
            return this._systemname;
        }
        set
        {
            this._systemname = value;
        }
    }

    /// <summary>
    /// Gets or sets the display name of the service instance.
    /// </summary>
    /// <value>The display name.</value>
    public string DisplayName
    {
        get
        {
            return this._displayname;
        }
        set
        {
            this._displayname = value;
        }
    }

    /// <summary>
    /// Gets or sets the service instance's description.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
        get
        {
            return this._description;
        }
        set
        {
            this._description = value;
        }
    }

    /// <summary>
    /// Gets or sets the service type GUID.
    /// </summary>
    /// <value>The service type GUID.</value>
    public string ServiceTypeGuid
    {
        get
        {
            return this._servicetypeguid;
        }
        set
        {
            this._servicetypeguid = value;
        }
    }

    /// <summary>
    /// Gets or sets the service instance item GUID.
    /// </summary>
    /// <value>The service instance GUID.</value>
    public string ServiceInstanceGuid
    {
        get
        {
            return this._serviceinstanceguid;
        }
        set
        {
            this._serviceinstanceguid = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this service instance is new or an update.
    /// </summary>
    /// <value><c>true</c> if update; otherwise, <c>false</c>.</value>
    public bool Update
    {
        get
        {
            return this._update;
        }
        set
        {
            this._update = value;
        }
    }

    /// <summary>
    /// Gets or sets the security provider.
    /// </summary>
    /// <value>The security provider.</value>
    public string SecurityProvider
    {
        get
        {
            return this._securityprovider;
        }
        set
        {
            this._securityprovider = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the user.
    /// </summary>
    /// <value>The name of the user.</value>
    public string UserName
    {
        get
        {
            return this._username;
        }
        set
        {
            this._username = value;
        }
    }

    /// <summary>
    /// Gets or sets the password for the user.
    /// </summary>
    /// <value>The password.</value>
    public string Password
    {
        get
        {
            return this._password;
        }
        set
        {
            this._password = value;
        }
    }

    /// <summary>
    /// Gets or sets any extra information.
    /// </summary>
    /// <value>The extra.</value>
    public string Extra
    {
        get
        {
            return this._extra;
        }
        set
        {
            this._extra = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [impersonate].
    /// </summary>
    /// <value><c>true</c> if [impersonate]; otherwise, <c>false</c>.</value>
    public string Impersonate
    {
        get
        {
            return this._impersonate;
        }
        set
        {
            this._impersonate = value;
        }
    }

    public string AuthResource
    {
        get
        {
            return this._authresource;
        }
        set
        {
            this._authresource = value;
        }
    }

    public string AuthResourceAudience
    {
        get
        {
            return this._authResourceAudience;
        }
        set
        {
            this._authResourceAudience = value;
        }
    }


    /// <summary>
    /// Assigned only from an existing instance; a new instance keeps false.
    /// </summary>
    private bool _useauth = false;
    public bool UseAuth
    {
        get
        {
            return this._useauth;
        }
        set
        {
            this._useauth = value;
        }
    }

    public string EnforceImpersonation
    {
        get
        {
            return this._enforceImpersonation;
        }
        set
        {
            this._enforceImpersonation = value;
        }
    }

    /// <summary>
    /// Fixed relative path with no setter; it climbs four folders up from the page's location.
    /// </summary>
    public string ReqImage
    {
        get
        {
            return "../../../../Images/required.gif";
        }
    }

    public string ProviderReq
    {
        get
        {
            return this._providerreq;
        }
        set
        {
            this._providerreq = value;
        }
    }
    public string Disabled
    {
        get
        {
            return this._disabled;
        }
        set
        {
            this._disabled = value;
        }
    }

    public string ConfigSettings
    {
        get
        {
            return this._config;
        }
        set
        {
            this._config = value;
        }
    }

    public string ReqImageVisible
    {
        get
        {
            return this._reqImageVisible;
        }
        set
        {
            this._reqImageVisible = value;
        }
    }
    #endregion

    /// <summary>
    /// Fills the two selection lists, then loads the service instance named in the query string and
    /// copies its values into the properties, using defaults for a new instance.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)    {
        // Runs on every request, postbacks included, unlike the rest of the method.
        TransformResourceToJSVar("Generic");
        if (!this.Page.IsPostBack) {
            // Both lists are filled outside the try, so a failure here, for example from the OAuth
            // connection, is not turned into a pageexception line and propagates out of Page_Load.
            PopulateAuthList();
            PopulateOauthResourceList();

            try {
                System.Collections.Generic.Dictionary<string , string> _xdataCol;

                SourceCode.Management.Plugins.SmartObjects.Services.ServicesInstanceItem si = null;
                // A non-empty Data value takes priority; xdata is read only when Data is missing
                // or empty.
                if (!String.IsNullOrEmpty(Request.QueryString["Data"])) {
                    si = new SourceCode.Management.Plugins.SmartObjects.Services.ServicesInstanceItem(Request.QueryString["Name"], Request.QueryString["Data"]);
                }
                else {
                    _xdataCol = new System.Collections.Generic.Dictionary<string, string>();
                    // If xdata is absent, Split is called on null, and the resulting
                    // NullReferenceException lands in the catch below.
                    string[] _alldata = Request.QueryString["xdata"].Split("*".ToCharArray());
                    // Length - 1 drops the last piece, which is the empty string after the
                    // trailing asterisk: "a!1*b!2*" splits into "a!1", "b!2" and "", which gives
                    // two entries.
                    for (int i = 0; i < _alldata.Length - 1; i++) {
                        string[] _data = _alldata[i].Split("!".ToCharArray());
                        // A piece without "!" throws IndexOutOfRangeException on _data[1], and a
                        // repeated key makes Add throw ArgumentException; both end in the catch.
                        // Any text after a second "!" is dropped.
                        _xdataCol.Add(_data[0], _data[1]);
                    }
                    si = new SourceCode.Management.Plugins.SmartObjects.Services.ServicesInstanceItem(Request.QueryString["Name"], _xdataCol);
                }

                // Must run before the reads below, which take the item's server, port, type and
                // stored settings.
                si.GetServiceInstanceData();
                this.HostServerName = si.ServerName;
                this.HostServerPort = si.ServerPort;
                this.ServiceTypeGuid = si.ServiceTypeGuid;

                // A non-integrated item yields "disabled"; an integrated one sets an empty string,
                // so the property is never null after a successful load.
                if (!si.Integrated)
                {
                    this.Disabled = "disabled";
                }
                else
                {
                    this.Disabled = "";
                }


                // Existing instance: every stored setting is copied so the form shows the current
                // values.
                if (si.Update)
                {
                    this.SecurityProvider = si.SecurityProvider;
                    // The required-field image is hidden in both branches.
                    this.ReqImageVisible = "visibility:hidden";
                    this.UserName = si.UserName;
                    this.Password = si.Password;
                    this.Extra = si.Extra;
                    this.UseAuth = si.UseAuth;
                    this.AuthResource = si.AuthResource;
                    this.AuthResourceAudience = si.AuthResouceAudience;
                    // Set only when true; a false value leaves the property null rather than
                    // writing "unchecked".
                    if (si.Impersonate) this.Impersonate = "checked";
                    if (si.EnforceImpersonation) this.EnforceImpersonation = "checked";
                    this.ConfigSettings = si.ConfigSettings;

                    // Update and the instance GUID are copied only in this branch, so a new
                    // instance leaves ServiceInstanceGuid null.
                    this.Update = si.Update;
                    this.ServiceInstanceGuid = si.ServiceInstanceGuid;
                    this.SystemName = si.SystemName;
                    this.DisplayName = si.DisplayName;
                    this.Description = si.Description;
                }
                else
                {
                    // New-instance defaults: impersonation on, enforcement explicitly "unchecked",
                    // and Update false to mark the item as new.
                    this.ReqImageVisible = "visibility:hidden";
                    this.Impersonate = "checked";
                    this.EnforceImpersonation = "unchecked";
                    this.Update = false;
                }
            }
            catch (Exception exp) {
                // Title and Type are fixed, so a failure yields
                // "pageexception~GetNewServiceInstanceConfig~Server~" followed by the message, a
                // tilde and the stack trace.
                string val = CreateException("GetNewServiceInstanceConfig", "Server", exp.Message, exp.StackTrace);
                Response.Write(val);
                // Response.End throws to abort the request, so only the error line is sent and no
                // page rendering follows.
                Response.End();
            }
        }
    }

    /// <summary>
    /// Joins the four arguments behind the pageexception marker, each separated by a tilde. A tilde
    /// inside the message or trace adds extra fields for whatever splits the line.
    /// </summary>
    private string CreateException(string Title, string Type, string Description, string Trace) {
        string val = "pageexception~" + Title;
        val = val + "~" + Type;
        val = val + "~" + Description;
        val = val + "~" + Trace;

        return val;
    }

    /// <summary>
    /// Static, so it needs no page instance. It builds the hosting server connection string from
    /// app settings, adding the signed-in user's profile credentials in Forms mode and using
    /// integrated security otherwise.
    /// </summary>
    public static string GetConnectionString()
    {
        SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder connection = null;
        try
        {
            string host = string.Empty;
            uint port = 0;


            connection = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder();

            host = System.Configuration.ConfigurationManager.AppSettings["HostingService"];
            // uint.Parse throws on a missing, empty, non-numeric or negative port setting such as
            // "-1"; the catch below rethrows it to the caller.
            port = uint.Parse(System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"]);

            connection.Host = host;
            connection.Port = port;

            // Exact, case-sensitive match on "Forms"; any other value, including a missing
            // setting, selects integrated security.
            if (System.Configuration.ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                //configure connection based on app settings and parameters
                connection.UserID = System.Web.HttpContext.Current.Profile["CurrentUser"].ToString();
                // Each profile value goes through ToString, so a null profile value throws
                // NullReferenceException.
                connection.Password = System.Web.HttpContext.Current.Profile["Access"].ToString();
                connection.SecurityLabelName = System.Web.HttpContext.Current.Profile["SecurityLabel"].ToString();
                connection.AuthData = "1";
                connection.Integrated = false;
            }
            else
            {
                connection.Integrated = true;
            }

            // Both modes set authentication and primary login the same way.
            connection.Authenticate = true;
            connection.IsPrimaryLogin = true;
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
        }
        return connection.ConnectionString;
    }

    private void PopulateAuthList()
    {
        // Adds one name per enum value in the order Enum.GetValues returns them, so the list
        // mirrors AuthenticationMode. A second call would add duplicates, which Page_Load avoids
        // by calling this only on first load.
        foreach (SourceCode.SmartObjects.Services.Management.AuthenticationMode mode in Enum.GetValues(typeof(SourceCode.SmartObjects.Services.Management.AuthenticationMode)))
        {
            this.selAuthMode.Items.Add(mode.ToString());
        }
    }

    /// <summary>
    /// Opens a hosting connection with GetConnectionString and adds each OAuth resource name to
    /// selAuthRes in the order returned.
    /// </summary>
    private void PopulateOauthResourceList()
    {
        SourceCode.Security.OAuth.OAuthManagement om = new SourceCode.Security.OAuth.OAuthManagement();

        SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder cs = null;

        using (om.Connection)
        {
            om.CreateConnection();
            // CreateConnection comes first so that Connection exists before Open is called on it;
            // connection-string errors surface here.
            om.Connection.Open(GetConnectionString());

            foreach (string s in om.GetListOfOAuthResources())
            {
                this.selAuthRes.Items.Add(s);
            }
        }
    }
}

public partial class Management_Plugins_SmartObjects_Pages_ServiceInstanceCredentials : BaseForm
{
    #region Globals

    /// <summary>
    /// Same state as the configuration page, limited to server, identity and credential fields,
    /// with no authentication or display flags.
    /// </summary>
    private string _hostServerName;

    /// <summary>
    /// Gets or sets the port for the host server
    /// </summary>
    /// <value>The port for the host server</value>
    public string HostServerPort
    {
        get
        {
            return this._hostServerPort;

        }
        set
        {
            this._hostServerPort = value;
        }
    }

    private string _hostServerPort;
    /// <summary>
    /// Gets or sets the name of the host server for supplying to the inputxml.
    /// </summary>
    /// <value>The name of the host server.</value>
    public string HostServerName
    {
        get
        {
            return this._hostServerName;
        }
        set
        {
            this._hostServerName = value;
        }
    }

    private string _brokerName;
    /// <summary>
    /// Gets or sets the name of the broker named i.e RDSP name.
    /// </summary>
    /// <value>The name of the broker.</value>
    public string BrokerName
    {
        get
        {
            return this._brokerName;
        }
        set
        {
            this._brokerName = value;
        }
    }

    private string _servicetypeguid;
    private string _serviceinstanceguid;
    private string _systemname;
    private string _displayname;
    private string _description;
    private string _securityprovider;
    private string _username;
    private string _password;
    private string _extra;

    /// <summary>
    /// Gets or sets the name of the service instance's system.
    /// </summary>
    /// <value>The name of the system item.</value>
    public string SystemName
    {
        get
        {
            return this._systemname;
        }
        set
        {
            this._systemname = value;
        }
    }

    /// <summary>
    /// Gets or sets the display name of the service instance.
    /// </summary>
    /// <value>The display name.</value>
    public string DisplayName
    {
        get
        {
            return this._displayname;
        }
        set
        {
            this._displayname = value;
        }
    }

    /// <summary>
    /// Gets or sets the service instance's description.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
        get
        {
            return this._description;
        }
        set
        {
            this._description = value;
        }
    }

    /// <summary>
    /// Gets or sets the service type GUID.
    /// </summary>
    /// <value>The service type GUID.</value>
    public string ServiceTypeGuid
    {
        get
        {
            return this._servicetypeguid;
        }
        set
        {
            this._servicetypeguid = value;
        }
    }

    /// <summary>
    /// Gets or sets the service instance item GUID.
    /// </summary>
    /// <value>The service instance GUID.</value>
    public string ServiceInstanceGuid
    {
        get
        {
            return this._serviceinstanceguid;
        }
        set
        {
            this._serviceinstanceguid = value;
        }
    }

    /// <summary>
    /// Gets or sets the security provider.
    /// </summary>
    /// <value>The security provider.</value>
    public string SecurityProvider
    {
        get
        {
            return this._securityprovider;
        }
        set
        {
            this._securityprovider = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the user.
    /// </summary>
    /// <value>The name of the user.</value>
    public string UserName
    {
        get
        {
            return this._username;
        }
        set
        {
            this._username = value;
        }
    }

    /// <summary>
    /// Gets or sets the password for the user.
    /// </summary>
    /// <value>The password.</value>
    public string Password
    {
        get
        {
            return this._password;
        }
        set
        {
            this._password = value;
        }
    }

    /// <summary>
    /// Gets or sets any extra information.
    /// </summary>
    /// <value>The extra.</value>
    public string Extra
    {
        get
        {
            return this._extra;
        }
        set
        {
            this._extra = value;
        }
    }
    #endregion

    /// <summary>
    /// Same query-string parsing and error path as the configuration page, but without the
    /// authentication and OAuth lists, so every failure here is caught.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e) {
        TransformResourceToJSVar("Generic");
        if (!this.Page.IsPostBack) {
            try {
                System.Collections.Generic.Dictionary<string , string> _xdataCol;

                SourceCode.Management.Plugins.SmartObjects.Services.ServicesInstanceItem si = null;
                if (!String.IsNullOrEmpty(Request.QueryString["Data"])) {
                    si = new SourceCode.Management.Plugins.SmartObjects.Services.ServicesInstanceItem(Request.QueryString["Name"], Request.QueryString["Data"]);
                }
                else {
                    _xdataCol = new System.Collections.Generic.Dictionary<string, string>();
                    string[] _alldata = Request.QueryString["xdata"].Split("*".ToCharArray());
                    // Same rule: the piece after the trailing asterisk is skipped, so "k!v*" gives
                    // one entry.
                    for (int i = 0; i < _alldata.Length - 1; i++) {
                        string[] _data = _alldata[i].Split("!".ToCharArray());
                        _xdataCol.Add(_data[0], _data[1]);
                    }
                    si = new SourceCode.Management.Plugins.SmartObjects.Services.ServicesInstanceItem(Request.QueryString["Name"], _xdataCol);
                }

                si.GetServiceInstanceData();
                this.HostServerName = si.ServerName;
                this.HostServerPort = si.ServerPort;
                this.ServiceTypeGuid = si.ServiceTypeGuid;

                // Only an existing instance copies credentials and identity. For a new one, only
                // server, port and type are set, and the rest stay null.
                if (si.Update) {
                    this.SecurityProvider = si.SecurityProvider;
                    this.UserName = si.UserName;
                    this.Password = si.Password;
                    this.Extra = si.Extra;
                    this.ServiceInstanceGuid = si.ServiceInstanceGuid;
                    this.SystemName = si.SystemName;
                    this.DisplayName = si.DisplayName;
                    this.Description = si.Description;
                }
            }
            catch (Exception exp) {
                // Reuses the configuration page's title and type, so errors from both pages
                // produce identical lines.
                string val = CreateException("GetNewServiceInstanceConfig", "Server", exp.Message, exp.StackTrace);
                Response.Write(val);
                Response.End();
            }
        }
    }

    /// <summary>
    /// Private copy of the configuration page's formatter, producing the same tilde-separated line.
    /// </summary>
    private string CreateException(string Title, string Type, string Description, string Trace) {
        string val = "pageexception~" + Title;
        val = val + "~" + Type;
        val = val + "~" + Description;
        val = val + "~" + Trace;

        return val;
    }
}
