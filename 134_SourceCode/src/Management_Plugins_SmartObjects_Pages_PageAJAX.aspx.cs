/*
 * Answers form posts from a browser page that manage service types, service instances and user or
 * group action mappings on a remote management server, and writes HTML fragments or error strings
 * straight into the response. Page_Load reads svcRequest, copies the host name, port and sometimes
 * Domain and SecurityLabel into page properties, sets IsIntegrated from the authenticationMode app
 * setting, may impersonate the Windows caller, and dispatches to one handler. Handlers open their
 * own server connection from ServerName and ServerPort, dispose it in finally, and render
 * DataGrids or HtmlTables to strings. Failures are wrapped into a tilde-delimited "pageexception"
 * string and rethrown so Page_Load writes that text. Grid row handlers share _gridCounter to
 * number element ids, and the action grids rely on Actions being filled from the posted ActionKeys
 * and ActionValues before their tables are built.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Principal;
using System.Drawing;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Management.Plugins.SmartObjects.Services;
using System.Collections.Generic;
using System.Security.Policy;
using System.Diagnostics;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;

public partial class Management_Plugins_SmartObjects_Pages_PageAJAX : System.Web.UI.Page
{
	/// <summary>
	/// Maps each action key to its display label; its enumeration order fixes the boolean column
	/// order in GenerateActionsDataTable and the cell order read back in
	/// actionsDataGrid_ItemDataBound, so both must see the same dictionary.
	/// </summary>
	protected Dictionary<string, string> _actions;
	private string _serverName;
	private string _serverPort;
	private string _domain;
	/// <summary>
	/// Holds a label prefix that already ends in a colon: Page_Load stores the posted value plus
	/// ":", and AddMappingsToDataTable overwrites it per row from the name it is processing.
	/// </summary>
	private string _securityLabel;

	#region Properties
	/// <summary>
	/// Prefix prepended to user names that arrive without one, for example "X:" turning "bob" into
	/// "X:bob" in AddExistingUsersToTable.
	/// </summary>
	public string SecurityLabel
	{
		get
		{
			return this._securityLabel;
		}
		set
		{
			this._securityLabel = value;
		}
	}
	/// <summary>
	/// Kept as a string and parsed with uint.Parse at every connection, so a missing or non-numeric
	/// port surfaces as an exception inside the handler and is reported through its error wrapper.
	/// </summary>
	public string ServerPort
	{
		get
		{
			return this._serverPort;
		}
		set
		{
			this._serverPort = value;
		}
	}

	public string ServerName
	{
		get
		{
			return this._serverName;
		}
		set
		{
			this._serverName = value;
		}
	}

	public string Domain
	{
		get
		{
			return this._domain;
		}
		set
		{
			this._domain = value;
		}
	}

	/// <summary>
	/// Set by Page_Load before any handler runs; Impersonate and CreateServiceInstanceConfigXML
	/// both read it, so calling them earlier would see the field's default of false.
	/// </summary>
	public bool IsIntegrated
	{
		get
		{
			return this._isintegrated;
		}
		set
		{
			this._isintegrated = value;
		}
	}
	/// <summary>
	/// The setter expects "name=something,data": for "inst=Foo,a!1*b!2*" it keeps "a!1*b!2*" as the
	/// data and sets instanceName to "Foo". A value without a comma or without "=" in its first
	/// part throws IndexOutOfRangeException, null throws NullReferenceException, and text after a
	/// second comma is dropped.
	/// </summary>
	public string xData
	{
		get
		{
			return this._xdata;
		}
		set
		{
			string[] temp = value.Split(",".ToCharArray());
			this._xdata = temp[1];
			// Setting xData therefore also overwrites instanceName; only the piece right after the
			// first "=" is kept.
			this.instanceName = temp[0].Split("=".ToCharArray())[1].ToString();
		}

	}
	public string instanceName
	{
		get
		{
			return this._instanceName;
		}
		set
		{
			this._instanceName = value;
		}
	}

	/// <summary>
	/// Creates an empty dictionary on first read so callers never see null; the action handlers
	/// replace the backing field directly with the parsed form values.
	/// </summary>
	public Dictionary<string, string> Actions
	{
		get
		{
			if(this._actions == null)
			{
				this._actions = new Dictionary<string, string>();
			}
			return this._actions;
		}
		set
		{
			this._actions = value;
		}
	}
	#endregion

	#region Page Events

	/// <summary>
	/// Starts at 0 on each page instance and is shared by every ItemDataBound handler; it advances
	/// once per data row and is never reset, so a second grid rendered in the same response would
	/// continue the numbering.
	/// </summary>
	protected long _gridCounter = 0;

	/// <summary>
	/// Does nothing unless the request carries form fields; every branch below runs inside one try
	/// so any handler exception is written as text and the impersonation, if started, is undone in
	/// finally.
	/// </summary>
	protected void Page_Load(object sender, System.EventArgs e)
	{
		WindowsImpersonationContext impContext = null;

		try
		{
            if (Request.Form.Count > 0)
            {
 
				// Any value other than exactly "Forms", including a missing key, counts as
				// integrated Windows authentication.
				if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
				{
					this.IsIntegrated = false;
				}
				else
				{
					this.IsIntegrated = true;
				}


				// Each branch first stores the posted host name and port, because the handlers
				// build their connection strings from these properties rather than from the form.
				if(Request.Form["svcRequest"] == "CreateServiceType")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					string sDisplay = Request.Form["DisplayName"];
					// Display name and description are posted encoded and passed through
					// EncodeText.Decode64 before use; a missing field reaches Decode64 as null.
					sDisplay = EncodeText.Decode64(sDisplay);
					string sDescription = Request.Form["Description"];
					sDescription = EncodeText.Decode64(sDescription);
					string sPath = Request.Form["Path"];
					string sClass = Request.Form["Class"];
					// Impersonation starts only after the form has been read and just before the
					// server call; the returned context is undone in the finally block.
					impContext = Impersonate();
					this.CreateServiceType(sDisplay, sDescription, sPath, sClass);
				}
				else if(Request.Form["svcRequest"] == "UpdateServiceType")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					string sName = Request.Form["SystemName"];
					string sDisplay = Request.Form["DisplayName"];
					sDisplay = EncodeText.Decode64(sDisplay);
					string sDescription = Request.Form["Description"];
					sDescription = EncodeText.Decode64(sDescription);
					string sPath = Request.Form["Path"];
					string sSystemGuid = Request.Form["ServiceTypeGuid"];
					string sClass = Request.Form["Class"];
					impContext = Impersonate();
					// new Guid throws FormatException for a malformed ServiceTypeGuid, which lands
					// in the outer catch before any server call is made.
					this.UpdateServiceType(new Guid(sSystemGuid), sClass, sDisplay, sDescription, sPath, sClass);
				}
				else if(Request.Form["svcRequest"] == "GetServiceTypes")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];

					impContext = Impersonate();
					this.GetServiceTypes();
				}
				else if(Request.Form["svcRequest"] == "LoadServiceType")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					string sName = Request.Form["SystemName"];
					string sDisplay = Request.Form["DisplayName"];
					string sDescription = Request.Form["Description"];
					string sPath = Request.Form["Path"];
				}
				else if(Request.Form["svcRequest"] == "DeleteServiceType")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					string sSystemGuid = Request.Form["ServiceTypeGuid"];
					impContext = Impersonate();
					// Passes false for IgnoreDependancy; a DependancyException from the server is
					// reported by DeleteServiceType without a stack trace.
					this.DeleteServiceType(new Guid(sSystemGuid), false);
				}
				else if(Request.Form["svcRequest"] == "GetAvailableServiceTypes")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					string sPath = Request.Form["Path"];
					impContext = Impersonate();
					this.GetAvailableServiceTypes(sPath);
				}
				else if(Request.Form["svcRequest"] == "GetServiceInstances")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					string sGuid = Request.Form["ServiceTypeGuid"];
					impContext = Impersonate();
					this.GetServiceInstances(new Guid(sGuid));
				}
				else if(Request.Form["svcRequest"] == "GetServiceInstanceConfig")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					string sServGuid = Request.Form["ServiceTypeGuid"];
					string sSerInstGuid = Request.Form["ServiceInstanceGuid"];
                    // Parsed through the xData setter before impersonating, so a missing or
                    // malformed xdata field fails here and never reaches the server.
                    this.xData = Request.Form["xdata"];
					impContext = Impersonate();
					// An empty ServiceInstanceGuid selects the defaults of the service type; a
					// non-empty one merges the existing instance's values into those defaults. A
					// missing field is null and throws on Length.
					if(sSerInstGuid.Length < 1)
					{
						this.GetNewServiceInstanceConfig(new Guid(sServGuid));
					}
					else
					{
						this.GetExistingServiceInstanceConfig(new Guid(sServGuid), new Guid(sSerInstGuid));
					}
				}
				else if(Request.Form["svcRequest"] == "CreateServiceInstanceConfig")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					impContext = Impersonate();
					// Builds the instance configuration from the posted fields and returns the
					// rendered name, display name and description form for it.
					this.GetServiceInstanceSchemaMeta();
				}
				else if(Request.Form["svcRequest"] == "UpdateServiceInstanceConfig")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					impContext = Impersonate();
					this.GetExistingServiceInstanceSchemaMeta();
				}
				else if(Request.Form["svcRequest"] == "CreateServiceInstance")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					impContext = Impersonate();
					this.CreateServiceInstance();
				}
				else if(Request.Form["svcRequest"] == "UpdateServiceInstance")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					impContext = Impersonate();
					this.UpdateServiceInstance();
				}
				else if(Request.Form["svcRequest"] == "DeleteServiceInstance")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					impContext = Impersonate();
					this.DeleteServiceInstance(false);
				}
				else if(Request.Form["svcRequest"] == "CacheCredentials")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					impContext = Impersonate();
					this.CacheCredentials();
				}
				else if(Request.Form["svcRequest"] == "SysActions")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					this.Domain = Request.Form["Domain"];
					// The colon is appended here, so a posted "X" becomes "X:", the form that
					// AddExistingUsersToTable prepends.
					this.SecurityLabel = Request.Form["SecurityLabel"] + ":";
					impContext = Impersonate();
					this.GetManagementData();
				}
				else if(Request.Form["svcRequest"] == "SaveSysActions")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					this.Domain = Request.Form["Domain"];
					// Runs without calling Impersonate, so the connections opened by
					// SaveObjectMappings use the process identity.
					this.SaveObjectMappings();
				}
				else if(Request.Form["svcRequest"] == "ShowExistingUsers")
				{
					// Reads the ServerName and ServerPort fields, not the Host-prefixed ones the
					// other branches use.
					this.ServerName = Request.Form["ServerName"];
					this.ServerPort = Request.Form["ServerPort"];
					this.Domain = Request.Form["Domain"];
					this.SecurityLabel = Request.Form["SecurityLabel"] + ":";
					// This handler returns its HTML instead of writing it, so the branch writes
					// the result itself.
					string result = this.ShowExistingUsers();
					Response.Write(result);
				}
				else if(Request.Form["svcRequest"] == "AddSOUMData")
				{
					this.ServerName = Request.Form["HostServerName"];
					this.ServerPort = Request.Form["HostServerPort"];
					this.Domain = Request.Form["Domain"];
					this.SecurityLabel = Request.Form["SecurityLabel"] + ":";
					string result = this.AddSOUMData();
					Response.Write(result);
                }
                else if (Request["svcRequest"] == "GetEndpoints")
                {
                    GetEndpoints(); 
                }
			}
		}
		catch(Exception ex)
		{
			string sError = null;
			// Messages already wrapped by a handler start with "pageexception~" and are written
			// unchanged; only a raw message beginning with VALIDATION is wrapped here, with every
			// occurrence of that word removed.
			if (ex.Message.StartsWith("VALIDATION"))
			{
				sError = this.CreateValidationError(ex.Message.Replace("VALIDATION", ""));
			}
			else
			{
				sError = ex.Message;
			}
			Response.Write(sError);
		}
		finally
		{
			// impContext stays null in forms mode and in branches that never impersonate, so Undo
			// runs only when a Windows identity was actually assumed.
			if(impContext != null)
			{
				impContext.Undo();
			}
		}
	}

	private void GetEndpoints()
	{
	}
	#endregion
	#region Exception Handling
	/// <summary>
	/// Joins four fields with "~" after a "pageexception" marker: ("GetServiceTypes", "Server",
	/// "boom", "at X") gives "pageexception~GetServiceTypes~Server~boom~at X". A description
	/// starting with VALIDATION forces the title to "Validation Error" and the type to VALIDATION,
	/// and Replace strips every occurrence of the word, not only the prefix.
	/// </summary>
	private string CreateException(string Title, string Type, string Description, string Trace)
	{
		if(Description.StartsWith("VALIDATION"))
		{
			Title = "Validation Error";
			Type = "VALIDATION";
			Description = Description.Replace("VALIDATION", "");
		}
		string ExceptionMessage = "pageexception~" + Title;
		ExceptionMessage += "~" + Type;
		ExceptionMessage += "~" + Description;
		ExceptionMessage += "~" + Trace;

		return ExceptionMessage;
	}

	/// <summary>
	/// The caller has already stripped the prefix, so the title stays "ValidationError": " Name
	/// taken" becomes "pageexception~ValidationError~VALIDATION~ Name taken~" with an empty trace
	/// field.
	/// </summary>
	private string CreateValidationError(string Description)
	{
		return this.CreateException("ValidationError", "VALIDATION", Description, "");
	}
	#endregion

	#region Service Type
	private void SaveServiceType()
	{

	}

	/// <summary>
	/// Reads the service type XML, copies name, guid, display name and description of each child
	/// into a table, sorts it by display name, and renders it as grid tblServiceTypes with
	/// servicetypeDataGrid_ItemDataBound. A child missing any of these nodes throws
	/// NullReferenceException, which is wrapped with the stack trace.
	/// </summary>
	private void GetServiceTypes()
	{
		ServiceManagementServer mgtServer = null;

		try
		{
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));

			string sServiceTypes = mgtServer.GetServiceTypes();
			XmlDocument xdoc = new XmlDocument();
			xdoc.LoadXml(sServiceTypes);
			XmlNodeList xSVCs = xdoc.SelectSingleNode("servicetypes").ChildNodes;

			DataTable dtServiceType = this.GenerateServiceTypeDataTable();

			// Rows are collected in this second table and then imported into the first in sorted
			// order; both come from the same generator, so the columns line up by position.
			DataTable dtSortServiceType = this.GenerateServiceTypeDataTable();
			for(int i = 0; i < xSVCs.Count; i++)
			{
				string sSystemName = xSVCs[i].Attributes["name"].Value;
				string sGuid = xSVCs[i].Attributes["guid"].Value;
				// InnerXml keeps entities escaped, so a name "A & B" is stored as "A &amp; B"; the
				// row handler later HtmlDecodes it for display.
				string sDisplayName = xSVCs[i].SelectSingleNode("metadata/display/displayname").InnerXml;
				string sDescription = xSVCs[i].SelectSingleNode("metadata/display/description").InnerXml;
				this.AddServiceTypeToDataTable(ref dtSortServiceType, sSystemName, sGuid.ToString(), sDisplayName, sDescription);
			}
			// An empty filter selects every row, and the sort string orders them ascending by
			// DisplayName as text, since the column is untyped.
			DataRow[] drSorted = dtSortServiceType.Select("", "DisplayName");
			for(int i = 0; i < drSorted.Length; i++)
			{
				dtServiceType.ImportRow(drSorted[i]);
			}
			string sHTML = this.GenerateDataSet(dtServiceType, new DataGridItemEventHandler(servicetypeDataGrid_ItemDataBound), "tblServiceTypes", Unit.Percentage(100), true );
			Response.Write(sHTML);
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("GetServiceTypes", "Server",ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			// Runs after the catch block has wrapped the error, so the connection is released
			// whether the method succeeds or throws.
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// Builds a connection string for the given host and port from either forms profile credentials
	/// or integrated Windows login, opens a new server connection if it is not already connected,
	/// and returns it; the caller owns disposal.
	/// </summary>
	private ServiceManagementServer GetServer(string ServerName, string ServerPort)
	{
		ServiceManagementServer mgtServer = new ServiceManagementServer();

		SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder sb = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder();
		sb.Host = ServerName;
		sb.Port = uint.Parse(ServerPort);

		WindowsImpersonationContext impContext = null;
		if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] == "Forms")
		{
			string userName = "";

			// Loads the session details when _globalUser is absent; the next line still throws if
			// loading leaves it null.
			if (System.Web.HttpContext.Current.Session["_globalUser"] == null)
			{
				SourceCode.WorkSpace.Web.Generic.loadUserAndSessionDetail();
			}

			if (System.Web.HttpContext.Current.Session["_globalUser"].ToString().Length > 0)
			{
				// Resolves the user through the membership provider named in session
				// "_providerName", looking it up by the SID stored in "_globalUser".
				userName = Membership.Providers[System.Web.HttpContext.Current.Session["_providerName"].ToString()].GetUser(new System.Security.Principal.SecurityIdentifier(System.Web.HttpContext.Current.Session["_globalUser"].ToString()), true).UserName.ToString();
			}

			string Password = System.Web.HttpContext.Current.Profile["Access"].ToString();
			string Domain = System.Web.HttpContext.Current.Profile["Domain"].ToString();			
			
			// Forms mode takes user, password and label from the profile properties CurrentUser,
			// Access and SecurityLabel, and sets AuthData to "1".
			sb.UserID = System.Web.HttpContext.Current.Profile["CurrentUser"].ToString();
			sb.Password = System.Web.HttpContext.Current.Profile["Access"].ToString();
			sb.SecurityLabelName = System.Web.HttpContext.Current.Profile["SecurityLabel"].ToString();
			sb.AuthData = "1";
		}
		else
		{
			sb.Integrated = true;
			sb.IsPrimaryLogin = true;
            // Impersonates the caller so the integrated login uses their Windows identity; the
            // finally block undoes it right after the open attempt.
            impContext = Impersonate();
		}




		try
		{
			mgtServer.CreateConnection();
			// Open is skipped when CreateConnection already left the connection connected.
			if (!mgtServer.Connection.IsConnected)
				mgtServer.Connection.Open(sb.ConnectionString);
		}
		catch (Exception ex)
		{
			throw ex;
		}
		finally
		{
			if (impContext != null)
			{
				impContext.Undo();
			}
		}

		return mgtServer;
	}

	/// <summary>
	/// Turns the posted instance settings into a serviceconfig document: a serviceauthentication
	/// element with provider, required, impersonation and OAuth attributes plus username, password
	/// and extra children, followed by a settings element with one key per posted setting.
	/// CreateServiceInstance, UpdateServiceInstance and GetServiceInstanceSchemaMeta send its
	/// OuterXml to the server.
	/// </summary>
	private string CreateServiceInstanceConfigXML()
	{
		string sProvider = Request.Form["Provider"];
		// ProviderReq must be exactly "checked" and the other flags exactly "true"; any other
		// value, including a missing field, yields false.
		bool bProviderReq = (Request.Form["ProviderReq"] == "checked" ? true : false);
		bool bImpersonate = (Request.Form["Impersonate"] == "true" ? true : false);
		bool bEnforceImpersonation = (Request.Form["EnforceImpersonation"] == "true" ? true : false);

        // Forms mode always sends impersonate="false" whatever the browser posted.
        if (!this.IsIntegrated)
        {
            bImpersonate = false;
        }
		string sUserName = Request.Form["UserName"];
		string sPassword = Request.Form["Password"];
		string sExtra = Request.Form["Extra"];
		sExtra = EncodeText.Decode64(sExtra);
        // ConfigSettings is required: a missing field throws NullReferenceException, and a
        // trailing ";" leaves an empty last entry that the length check below skips.
        string[] aSettings = Request.Form["ConfigSettings"].Split(";".ToCharArray());
        

		string sAuthRes = Request.Form["AuthResource"];
		bool bUseAuth = (Request.Form["UseAuth"] == "true" ? true : false);
		string sAuthResAud = Request.Form["AuthResourceAudience"];

		XmlDocument xdoc = new XmlDocument();
		XmlElement xroot = xdoc.CreateElement("serviceconfig");
		XmlElement xauth = xdoc.CreateElement("serviceauthentication");

		xauth.SetAttribute("securityprovider", sProvider);
		string sReq = (bProviderReq ? "true" : "false");
		xauth.SetAttribute("isrequired", sReq);
        string sImp = (bImpersonate ? "true" : "false");
		xauth.SetAttribute("impersonate", sImp);
		string sEnforceImp = (bEnforceImpersonation ? "true" : "false");
		xauth.SetAttribute("enforceimpersonation", sEnforceImp);


		xauth.SetAttribute("oauthresourcename", sAuthRes);
		string sUseAuth = (bUseAuth ? "true" : "false");
		xauth.SetAttribute("useoauth", sUseAuth);
		xauth.SetAttribute("oauthresourceaudience", sAuthResAud);

		XmlElement xuser = xdoc.CreateElement("username");
		xuser.InnerText = sUserName;
		XmlElement xpass = xdoc.CreateElement("password");
		xpass.InnerText = sPassword;
		XmlElement xextra = xdoc.CreateElement("extra");
		xextra.InnerText  = sExtra;
		xauth.AppendChild(xuser);
		xauth.AppendChild(xpass);
		xauth.AppendChild(xextra);
		xroot.AppendChild(xauth);

		XmlElement xsetts = xdoc.CreateElement("settings");
		for(int i = 0; i < aSettings.Length; i++)
		{
			// Each entry is name, encoded value and required flag separated by ☺, so
			// "Url☺<encoded>☺true" makes one key and any entry with fewer than three parts is
			// ignored.
			string[] keyvalue = aSettings[i].Split("☺".ToCharArray());
            if (keyvalue.Length > 2)
            {
                string sKey = keyvalue[0];
                string sValue = EncodeText.Decode64(keyvalue[1]);
                string sKeyReq = keyvalue[2];
                
                XmlElement xchild = xdoc.CreateElement("key");
                xchild.SetAttribute("name", sKey);
                xchild.SetAttribute("isrequired", sKeyReq);
                try
                {
                    // The decoded value becomes InnerXml, so "<a/>" turns into a child element and
                    // plain text stays text; malformed markup throws and is reported with the
                    // errorInvalidXmlValue message including the value.
                    xchild.InnerXml = sValue;
                }
                catch
                {
                    throw new Exception(string.Format(Resources.BrokerManagement.errorInvalidXmlValue, sValue));
                }

                xsetts.AppendChild(xchild);
            }
		}
		xroot.AppendChild(xsetts);
		xdoc.AppendChild(xroot);
		return xdoc.OuterXml;
	}

	#region System Action Methods

	/// <summary>
	/// Builds a servicetype element carrying name and guid attributes, a metadata/display block
	/// with displayname and description, and a config/assembly element with path and class;
	/// InnerText and SetAttribute escape the text values.
	/// </summary>
	private string CreateServiceTypeXML(string SystemName, string SystemGUID, string DisplayName, string Description, string Path, 
		string ServiceClass)
	{
		XmlDocument xdoc = new XmlDocument();
		XmlElement xType = xdoc.CreateElement("servicetype");
		xType.SetAttribute("name", SystemName);
		xType.SetAttribute("guid", SystemGUID);

		XmlElement xMeta = xdoc.CreateElement("metadata");
		XmlElement xDisplay = xdoc.CreateElement("display");
		XmlElement xDName = xdoc.CreateElement("displayname");
		xDName.InnerText = DisplayName;
		XmlElement xDesc = xdoc.CreateElement("description");
		xDesc.InnerText = Description;
		xDisplay.AppendChild(xDName);
		xDisplay.AppendChild(xDesc);
		xMeta.AppendChild(xDisplay);

		XmlElement xConf = xdoc.CreateElement("config");
		XmlElement xAssembly = xdoc.CreateElement("assembly");
		xAssembly.SetAttribute("path", Path);
		xAssembly.SetAttribute("class", ServiceClass);
		xConf.AppendChild(xAssembly);

		xType.AppendChild(xMeta);
		xType.AppendChild(xConf);


		xdoc.AppendChild(xType);
		return xdoc.OuterXml;
	}
	/// <summary>
	/// Registers a type under a fresh random GUID and, when the server reports success, writes the
	/// refreshed type list through GetServiceTypes, which opens its own second connection; a false
	/// result writes nothing.
	/// </summary>
	private void CreateServiceType(string DisplayName, string Description, string Path, string ClassName)
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			Guid SystemGUID = Guid.NewGuid();
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));
			bool bRes = mgtServer.RegisterServiceType(SystemGUID, DisplayName, Description, Path, ClassName);
			if(bRes)
			{
				this.GetServiceTypes();
			}
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("CreateServiceType", "Server", ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// Updates the type identified by the GUID and, on success, writes the refreshed type list; the
	/// form does not re-check any field before the call.
	/// </summary>
	private void UpdateServiceType(Guid ServiceTypeGUID, string SystemName, string DisplayName, string Description, string Path, string ClassName)
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));
			bool bRes = mgtServer.UpdateServiceType(ServiceTypeGUID, SystemName, DisplayName, Description, Path, ClassName);
			if(bRes)
			{
				this.GetServiceTypes();
			}
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("UpdateServiceType", "Server",ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// DependancyException is caught before the general handler so a dependency refusal is reported
	/// with its message only and no stack trace.
	/// </summary>
	private void DeleteServiceType(Guid ServiceTypeGUID, bool IgnoreDependancy)
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));
			bool bRes = mgtServer.DeleteServiceType(ServiceTypeGUID, IgnoreDependancy);
			if(bRes)
			{
				this.GetServiceTypes();
			}
		}
		catch (DependancyException dex)
		{
			string sError = this.CreateException("DeleteServiceType", "Server", dex.Message, "");
			throw new Exception(sError);
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("DeleteServiceType", "Server", ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}
	#endregion

	/// <summary>
	/// Renders a select element with id selTypes listing every service the server can register: the
	/// option text is the dictionary key and the value is its path. The option whose path equals
	/// the posted path, compared after ToLower, is preselected. A null path throws only when the
	/// dictionary has at least one entry.
	/// </summary>
	private void GetAvailableServiceTypes(string path)
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			HtmlSelect sel = new HtmlSelect();
			sel.Attributes.Add("id", "selTypes");
			sel.Attributes.Add("class", "controls");
			sel.Style.Add("width", "99%");
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));
			Dictionary<string, string> dicServices = mgtServer.GetRegisterableServices();
			foreach (KeyValuePair<string, string> availableService in dicServices)
			{
				ListItem item = new ListItem();
				item.Value = availableService.Value;
				item.Text = availableService.Key;
				if (availableService.Value.ToLower() == path.ToLower()) item.Selected = true;
				sel.Items.Add(item);
			}

			StringWriter strWriter = new StringWriter();
			HtmlTextWriter htmlWriter = new HtmlTextWriter(strWriter);
			sel.RenderControl(htmlWriter);
			string strOutput = strWriter.ToString();
			Response.Write(strOutput);
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("GetAvailableServiceTypes", "Server",ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}
	#endregion

	#region Service Instance
	/// <summary>
	/// Column order is fixed: AddServiceTypeToDataTable writes by index and
	/// servicetypeDataGrid_ItemDataBound reads cells 0 to 4 by position.
	/// </summary>
	private DataTable GenerateServiceTypeDataTable()
	{
		DataTable dtServiceType = new DataTable();
		dtServiceType.Columns.Add("Selected");
		dtServiceType.Columns.Add("SystemName");
		dtServiceType.Columns.Add("Guid");
		dtServiceType.Columns.Add("DisplayName");
		dtServiceType.Columns.Add("Description");
		return dtServiceType;
	}

	private void AddServiceTypeToDataTable(ref DataTable dtServiceType, string SystemName, string SystemGUID, string DisplayName, 
		string Description)
	{
		DataRow dr = dtServiceType.NewRow();
		// The columns are untyped, so false is stored as the text "False"; the row handler
		// replaces cell 0 with a radio button anyway.
		dr[0] = false;
		dr[1] = SystemName;
		dr[2] = SystemGUID;
		dr[3] = DisplayName;
		dr[4] = Description;
		dtServiceType.Rows.Add(dr);
	}

	/// <summary>
	/// Renders the table through its own DataGrid with id tbVersions and the service type row
	/// handler; adding the table to a new DataSet throws ArgumentException if it already belongs to
	/// another one.
	/// </summary>
	private string GenerateServiceTypeDataSet(DataTable dtServiceType)
	{
		DataSet dsXML = new DataSet();
		dsXML.Tables.Add(dtServiceType);
		DataGrid dg = new DataGrid();
		dg.ItemDataBound += new DataGridItemEventHandler(servicetypeDataGrid_ItemDataBound);
		dg.AutoGenerateColumns = true;
		dg.ShowFooter = false;
		dg.PagerStyle.Visible = false;
		dg.HeaderStyle.CssClass = "browserBackground tableHeader";
		dg.ItemStyle.CssClass = "normalTableItem";
		dg.AlternatingItemStyle.CssClass = "normalTableItem";
		dg.CellPadding = 5;
		dg.ID = "tbVersions";
		dg.Width = Unit.Percentage(100);
		dg.Style.Add("table-layout", "fixed");
		dg.DataSource = dsXML;
		dg.DataBind();
		StringWriter strWriter = new StringWriter();
		HtmlTextWriter htmlWriter = new HtmlTextWriter(strWriter);
		dg.RenderControl(htmlWriter);
		string strOutput = strWriter.ToString();
		return strOutput;
	}

	/// <summary>
	/// Header rows get resource labels and hide SystemName and Guid; data rows get hover scripts, a
	/// radio button plus hidden guid input in cell 0, and each value wrapped in a div whose id ends
	/// in the shared counter, for example DisplayName_0 for the first data row.
	/// </summary>
	private void servicetypeDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
	{
		int cellCount = e.Item.Cells.Count;
		DataGridItem row = e.Item;
		if(e.Item.ItemType == ListItemType.Header)
		{
			row.Cells[0].Text = Resources.BrokerManagement.lblSelected;
			row.Cells[0].Font.Bold = false;
			row.Cells[0].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[0].Visible = true;
			row.Cells[0].Width = Unit.Pixel(50);
			row.Cells[0].Style.Add("padding-bottom", "7px");
			row.Cells[1].Text = Resources.BrokerManagement.lblSystemName;
			row.Cells[1].Font.Bold = false;
			row.Cells[1].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[1].Visible = false;
			row.Cells[2].Text = Resources.BrokerManagement.lblGuid;
			row.Cells[2].Font.Bold = false;
			row.Cells[2].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[2].Visible = false;
			row.Cells[2].Width = Unit.Pixel(0);
			row.Cells[3].Text = Resources.BrokerManagement.hdgDisplayName;
			row.Cells[3].Font.Bold = false;
			row.Cells[3].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[4].Text = Resources.BrokerManagement.hdgDescription;
			row.Cells[4].Font.Bold = false;
			row.Cells[4].HorizontalAlign = HorizontalAlign.Left;
		}
		if ((e.Item.ItemType == ListItemType.Item) || 
			(e.Item.ItemType == ListItemType.AlternatingItem) || 
			(e.Item.ItemType == ListItemType.SelectedItem))
		{
			e.Item.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(this);");
			e.Item.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(this);");

			row.ID = "row_" + _gridCounter;

			row.Cells[0].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[0].Width = Unit.Pixel(60);
			// All radios share the name "stable", so the browser allows one selected row; the
			// hidden input takes the guid text from cell 2 before that cell is rebuilt below.
			string sRadio = "<input onclick=\"javascript:EnableSTButtons();\" type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\" />";
			sRadio += "<input type=\"hidden\" name=\"systemguid\" id=\"SystemGuid_" + _gridCounter + "\" value =\"" + row.Cells[2].Text + "\"/>";
			row.Cells[0].Text = sRadio;
			HtmlGenericControl div1 = new HtmlGenericControl();
			div1.TagName = "div";
			div1.Attributes.Add("id", "SystemName_" + _gridCounter);
			row.Cells[1].Controls.Add(div1);
			row.Cells[1].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[1].Width = Unit.Percentage(0);
			div1.InnerText = HttpUtility.HtmlEncode(row.Cells[1].Text);
			row.Cells[1].Visible = false;


			HtmlGenericControl div2 = new HtmlGenericControl();
			div2.TagName = "div";
			div2.Attributes.Add("id", "SystemGuid_" + _gridCounter);
			row.Cells[2].Controls.Add(div2);
			row.Cells[2].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[2].Width = Unit.Percentage(0);
			div2.InnerText = row.Cells[2].Text;
			row.Cells[2].Visible = false;

			HtmlGenericControl div3 = new HtmlGenericControl();
			div3.TagName = "div";
			div3.Style.Add("width", "99%");
			div3.Attributes.Add("id", "DisplayName_" + _gridCounter);
			div3.Style.Add("text-overflow", "ellipsis");
			div3.Style.Add("overflow", "hidden");
			div3.Style.Add("white-space", "nowrap");
			row.Cells[3].Controls.Add(div3);
			row.Cells[3].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[3].Width = Unit.Percentage(30);
            
            
            // The title gets the full cell text so hovering shows it, while the div below clips
            // long values with an ellipsis.
            row.Cells[3].Attributes.Add("title", row.Cells[3].Text);
			div3.InnerText = HttpUtility.HtmlDecode(row.Cells[3].Text);

			HtmlGenericControl div4 = new HtmlGenericControl();
			div4.TagName = "div";
			div4.Style.Add("width", "99%");
			div4.Attributes.Add("id", "Description_" + _gridCounter);
			div4.Style.Add("text-overflow", "ellipsis");
			div4.Style.Add("overflow", "hidden");
			div4.Style.Add("white-space", "nowrap");
			row.Cells[4].Controls.Add(div4);
			row.Cells[4].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[4].Width = Unit.Percentage(70);
			// The grid renders an empty value as "&nbsp;"; mapping it to an empty string keeps a
			// literal nbsp out of the div and its title.
			if (row.Cells[4].Text == "&nbsp;")
			{
				div4.InnerText = "";
			}
			else
				div4.InnerText = HttpUtility.HtmlDecode(row.Cells[4].Text);
            
            
            row.Cells[4].Attributes.Add("title", div4.InnerText);
			// Only data rows advance the counter, so the first data row gets suffix 0.
			_gridCounter++;
		}
	}

	/// <summary>
	/// Reads the compact instance XML for one type and renders grid tblServiceInstances with
	/// serviceinstanceDataGrid_ItemDataBound, one row per instance with name, guid, display name,
	/// description and security provider. An empty reply skips parsing and renders the grid with no
	/// data rows; an instance lacking serviceconfig/serviceauthentication throws
	/// NullReferenceException.
	/// </summary>
	private void GetServiceInstances(Guid ServiceTypeGuid)
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));

			string sInstances = mgtServer.GetServiceInstancesCompact(ServiceTypeGuid);
			DataTable dtServiceInstance = GenerateServiceInstanceDataTable();

			if(sInstances != String.Empty)
			{
				XmlDocument xdoc = new XmlDocument();
				xdoc.LoadXml(sInstances);
				XmlNodeList xSVCs = xdoc.SelectSingleNode("serviceinstances").ChildNodes;
				for(int i = 0; i < xSVCs.Count; i++)
				{
					string sSystemName = xSVCs[i].Attributes["name"].Value;
					string sGuid = xSVCs[i].Attributes["guid"].Value;
					string sDisplayName = xSVCs[i].SelectSingleNode("metadata/display/displayname").InnerXml;
					string sDescription = xSVCs[i].SelectSingleNode("metadata/display/description").InnerXml;
					string sSecurityProvider = xSVCs[i].SelectSingleNode("serviceconfig/serviceauthentication").Attributes["securityprovider"].Value;
					string sExtra = xSVCs[i].SelectSingleNode("serviceconfig/serviceauthentication/extra").InnerXml;
					this.AddServiceInstanceToDataTable(ref dtServiceInstance, sSystemName, sGuid, sDisplayName, sDescription, sSecurityProvider);
				}
			}

			string sResult = this.GenerateDataSet(dtServiceInstance, new DataGridItemEventHandler(serviceinstanceDataGrid_ItemDataBound), "tblServiceInstances", Unit.Percentage(100), true);
			Response.Write(sResult);
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("GetServiceInstances", "Server", ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// Sends the configuration built from the posted fields to the server for the posted type GUID
	/// and writes the returned metadata as the edit form; errors are titled "Validation Error" with
	/// type Server.
	/// </summary>
	private void GetServiceInstanceSchemaMeta()
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			string sServiceTypeGuid = Request.Form["ServiceTypeGuid"];
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));

			string xConfig = this.CreateServiceInstanceConfigXML();
			string sConfig = mgtServer.GetServiceInstanceMetadata(new Guid(sServiceTypeGuid), xConfig);
			string sResult = this.GenerateServiceInstanceMetadata(sConfig);
			Response.Write(sResult);
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("Validation Error", "Server", ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// Integrated mode casts the current user's identity to WindowsIdentity and impersonates it,
	/// which throws InvalidCastException when the request was not Windows-authenticated; forms mode
	/// returns null so callers must check before Undo.
	/// </summary>
	private WindowsImpersonationContext Impersonate()
	{
		if (this.IsIntegrated)
		{
			IIdentity id = HttpContext.Current.User.Identity;
			WindowsIdentity wi = (WindowsIdentity)id;
			return wi.Impersonate();
		}
		else
		{
			return null;
		}
	}
	/// <summary>
	/// Fetches the stored metadata of the instance named by the posted ServiceInstanceGuid and
	/// writes it as the edit form through GenerateServiceInstanceMetadata.
	/// </summary>
	private void GetExistingServiceInstanceSchemaMeta()
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			string sInstanceGuid = Request.Form["ServiceInstanceGuid"];
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));

			string xConfig = this.CreateServiceInstanceConfigXML();
			string sConfig = mgtServer.GetExistingServiceInstanceMetadata(new Guid(sInstanceGuid));
			string sResult = this.GenerateServiceInstanceMetadata(sConfig);
			Response.Write(sResult);
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("Validation Error", "Server", ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	private void GetServiceInstanceMeta()
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			string sServiceTypeGuid = Request.Form["ServiceTypeGuid"];
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));

			string sConfig = "";
			string sMeta = mgtServer.GetServiceInstanceMetadata(new Guid(sServiceTypeGuid), sConfig);
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("GetServiceInstanceMeta", "Server", ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// Creates an instance under a new random GUID: it decodes the names, rejects a system name the
	/// server reports as taken, builds the configuration XML, registers the instance, and on
	/// success writes the refreshed instance list for the type.
	/// </summary>
	private void CreateServiceInstance()
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			Guid ServiceInstanceGuid = Guid.NewGuid();
			string sServiceTypeGuid = Request.Form["ServiceTypeGuid"];
			string sSystemName = Request.Form["SystemName"];
			string sDisplayName = Request.Form["DisplayName"];
			sDisplayName = EncodeText.Decode64(sDisplayName);
			string sDescription = Request.Form["Description"];
			sDescription = EncodeText.Decode64(sDescription);
			
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));
			// The uniqueness check runs before the configuration is built, so a duplicate name is
			// reported without reading ConfigSettings.
			bool bUnique = mgtServer.IsServiceInstanceNameUnique(sSystemName);
			if(!bUnique)
				throw new Exception("VALIDATION " + Resources.BrokerManagement.errSystemNameUnique);

			string sConfig = CreateServiceInstanceConfigXML();
			bool bRes = mgtServer.RegisterServiceInstance(new Guid(sServiceTypeGuid), ServiceInstanceGuid, sSystemName, sDisplayName, sDescription, sConfig);
			if(bRes)
			{
				this.GetServiceInstances(new Guid(sServiceTypeGuid));
			}
		}
		catch(Exception ex)
		{
			string sError = "";
			// The "VALIDATION " prefix thrown above is caught here and turned into a validation
			// error string instead of a server error with stack trace.
			if (ex.Message.StartsWith("VALIDATION"))
			{
				sError = this.CreateValidationError(ex.Message.Replace("VALIDATION", ""));
			}
			else
			{
				sError = this.CreateException("CreateServiceInstance", "Server",ex.Message, ex.StackTrace);
			}
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// Updates the instance with the posted names and configuration; the uniqueness check runs only
	/// when SystemName differs from hidSystemName, the original name rendered into the form by
	/// GenerateServiceInstanceMetadata.
	/// </summary>
	private void UpdateServiceInstance()
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			string sServiceTypeGuid = Request.Form["ServiceTypeGuid"];
			string sServiceInstanceGuid = Request.Form["ServiceInstanceGuid"];
			string sSystemName = Request.Form["SystemName"];
			string sOldSystemName = Request.Form["hidSystemName"];
			string sDisplayName = Request.Form["DisplayName"];
			sDisplayName = EncodeText.Decode64(sDisplayName);
			string sDescription = Request.Form["Description"];
			sDescription = EncodeText.Decode64(sDescription);

			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));

			// Equals is ordinal and case-sensitive, so renaming "Abc" to "abc" still triggers the
			// uniqueness check; a missing hidSystemName throws NullReferenceException.
			if(!sOldSystemName.Equals(sSystemName))
			{
				bool bUnique = mgtServer.IsServiceInstanceNameUnique(sSystemName);
				if(!bUnique)
					throw new Exception("VALIDATION " + Resources.BrokerManagement.errSystemNameUnique);
			}

			string sConfig = CreateServiceInstanceConfigXML();
			bool bRes = mgtServer.UpdateServiceInstance(new Guid(sServiceTypeGuid), new Guid(sServiceInstanceGuid),
				sSystemName, sDisplayName, sDescription, sConfig);
			if(bRes)
			{
				this.GetServiceInstances(new Guid(sServiceTypeGuid));
			}
		}
		catch(Exception ex)
		{
			string sError = "";
			if (ex.Message.StartsWith("VALIDATION"))
			{
				sError = this.CreateValidationError(ex.Message.Replace("VALIDATION", ""));
			}
			else
			{
				sError = this.CreateException("UpdateServiceInstance", "Server",ex.Message, ex.StackTrace);
			}
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// Deletes the posted instance and, on success, writes the refreshed list for the posted type;
	/// GUID parsing of either field throws before the delete on malformed input.
	/// </summary>
	private void DeleteServiceInstance(bool IgnoreDependancy)
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			string sServiceTypeGuid = Request.Form["ServiceTypeGuid"];
			string sServiceInstanceGuid = Request.Form["ServiceInstanceGuid"];
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));
			bool bRes = mgtServer.DeleteServiceInstance(new Guid(sServiceInstanceGuid), IgnoreDependancy);
			if(bRes)
			{
				this.GetServiceInstances(new Guid(sServiceTypeGuid));
			}
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("DeleteServiceInstance", "Server", ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// Builds a non-integrated connection string from the posted user, password, decoded extra data
	/// and provider as the label, and asks the open connection to authenticate with it. Success
	/// writes nothing itself; a false result becomes a validation error.
	/// </summary>
	private void CacheCredentials()
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			string sServiceTypeGuid = Request.Form["ServiceTypeGuid"];
			string sServiceInstanceGuid = Request.Form["ServiceInstanceGuid"];
			string sSystemName = Request.Form["SystemName"];
			string sProvider = Request.Form["Provider"];
			string sUserName = Request.Form["UserName"];
			string sPassword = Request.Form["Password"];
			string sExtra = Request.Form["Extra"];
			sExtra = EncodeText.Decode64(sExtra);

			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));

			SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder sb = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder();
			sb.Host = ServerName;
			sb.Port = uint.Parse(this.ServerPort);
			sb.Integrated = false;
			sb.IsPrimaryLogin = false;
			sb.UserID = sUserName;
			sb.Password = sPassword;
			sb.AuthData = sExtra;
			sb.SecurityLabelName = sProvider;
			
			bool bRes = mgtServer.Connection.Authenticate(sb.ToString());

            if (!bRes)
			{
				// No space follows VALIDATION, so after the prefix is removed the message reads
				// "Invalid Credentials for X" for provider X.
				throw new Exception("VALIDATION" + "Invalid Credentials for " + sProvider);
			}

		}
		catch(Exception ex)
		{
			string sError = "";
			if (ex.Message.StartsWith("VALIDATION"))
			{
				sError = this.CreateValidationError(ex.Message.Replace("VALIDATION", ""));
			}
			else
			{
				sError = this.CreateException("CacheCredentials", "Server", ex.Message, ex.StackTrace);
			}
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// Same five columns as the type table plus Provider at index 5, which the row handler copies
	/// into a hidden input before hiding the cell.
	/// </summary>
	private DataTable GenerateServiceInstanceDataTable()
	{
		DataTable dtServiceInstance = new DataTable();
		dtServiceInstance.Columns.Add("Selected");
		dtServiceInstance.Columns.Add("SystemName");
		dtServiceInstance.Columns.Add("Guid");
		dtServiceInstance.Columns.Add("DisplayName");
		dtServiceInstance.Columns.Add("Description");
		dtServiceInstance.Columns.Add("Provider");
		return dtServiceInstance;
	}

	private void AddServiceInstanceToDataTable(ref DataTable dtServiceInstance, string SystemName, string SystemGUID, 
		string DisplayName, string Description, string Provider)
	{
		DataRow dr = dtServiceInstance.NewRow();
		dr[0] = false;
		dr[1] = SystemName;
		dr[2] = SystemGUID;
		dr[3] = DisplayName;
		dr[4] = Description;
		dr[5] = Provider;
		dtServiceInstance.Rows.Add(dr);
	}

	/// <summary>
	/// Renders the instance table through its own DataGrid with the instance row handler and the
	/// AlternateRow style on alternating rows.
	/// </summary>
	private string GenerateServiceInstanceDataSet(DataTable dtServiceInstance)
	{
		DataSet dsXML = new DataSet();
		dsXML.Tables.Add(dtServiceInstance);
		DataGrid dg = new DataGrid();
		dg.ItemDataBound += new DataGridItemEventHandler(serviceinstanceDataGrid_ItemDataBound);
		dg.AutoGenerateColumns = true;
		dg.ShowFooter = false;
		dg.PagerStyle.Visible = false;
		dg.HeaderStyle.CssClass = "ms-vh2";
		dg.ItemStyle.CssClass = "normalTableItem";
		dg.AlternatingItemStyle.CssClass = "AlternateRow";
		dg.CellPadding = 5;
		dg.ID = "tbVersions";
		dg.Width = Unit.Percentage(100);
		dg.Style.Add("table-layout", "fixed");
		dg.DataSource = dsXML;
		dg.DataBind();
		StringWriter strWriter = new StringWriter();
		HtmlTextWriter htmlWriter = new HtmlTextWriter(strWriter);
		dg.RenderControl(htmlWriter);
		string strOutput = strWriter.ToString();
		return strOutput;
	}

	/// <summary>
	/// Works like the service type row handler, but the radio calls EnableSIButtons, cell 0 also
	/// gets a hidden Provider_n input, and the Provider column is hidden in header and data rows.
	/// </summary>
	private void serviceinstanceDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
	{
		int cellCount = e.Item.Cells.Count;
		DataGridItem row = e.Item;
		if(e.Item.ItemType == ListItemType.Header)
		{
			row.Cells[0].Text = Resources.BrokerManagement.lblSelected;
			row.Cells[0].Font.Bold = false;
			row.Cells[0].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[0].Visible = true;
			row.Cells[0].Width = Unit.Pixel(50);
			row.Cells[0].Style.Add("padding-bottom", "7px");
			row.Cells[1].Text = Resources.BrokerManagement.lblSystemName;
			row.Cells[1].Font.Bold = false;
			row.Cells[1].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[1].Visible = false;
			row.Cells[1].Width = Unit.Pixel(1);
			row.Cells[2].Text = Resources.BrokerManagement.lblGuid;
			row.Cells[2].Font.Bold = false;
			row.Cells[2].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[2].Visible = false;
			row.Cells[1].Width = Unit.Pixel(1);
			row.Cells[3].Text = Resources.BrokerManagement.hdgDisplayName;
			row.Cells[3].Font.Bold = false;
			row.Cells[3].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[1].Width = Unit.Percentage(20);
			row.Cells[4].Text = Resources.BrokerManagement.hdgDescription;
			row.Cells[4].Font.Bold = false;
			row.Cells[4].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[1].Width = Unit.Percentage(70);
			row.Cells[5].Text = "";
			row.Cells[5].Font.Bold = false;
			row.Cells[5].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[5].Visible = false;
			row.Cells[1].Width = Unit.Pixel(1);
		}
		if ((e.Item.ItemType == ListItemType.Item) || 
			(e.Item.ItemType == ListItemType.AlternatingItem) || 
			(e.Item.ItemType == ListItemType.SelectedItem))
		{
			e.Item.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(this);");
			e.Item.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(this);");

			row.ID = "row_" + _gridCounter;
			row.Cells[0].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[0].Width = Unit.Pixel(50);
			string sRadio = "<input onclick=\"javascript:EnableSIButtons();\" type=\"radio\" name=\"stable\" id=\"rdoSelected_" + _gridCounter + "\" />";
			sRadio += "<input type=\"hidden\" name=\"systemguid\" id=\"SystemGuid_" + _gridCounter + "\" value =\"" + row.Cells[2].Text + "\"/>";
			// The provider value is read from cell 5 while that cell still holds its bound text;
			// the cell is hidden afterwards.
			sRadio += "<input type=\"hidden\" name=\"provider\" id=\"Provider_" + _gridCounter + "\" value =\"" + row.Cells[5].Text + "\"/>";
			row.Cells[0].Text = sRadio;

			HtmlGenericControl div1 = new HtmlGenericControl();
			div1.TagName = "div";
			div1.Attributes.Add("id", "SystemName_" + _gridCounter);
			row.Cells[1].Controls.Add(div1);
			row.Cells[1].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[1].Width = Unit.Percentage(0);
			div1.InnerText = HttpUtility.HtmlEncode(row.Cells[1].Text);
			row.Cells[1].Visible = false;


			HtmlGenericControl div2 = new HtmlGenericControl();
			div2.TagName = "div";
			div2.Attributes.Add("id", "SystemGuid_" + _gridCounter);
			row.Cells[2].Controls.Add(div2);
			row.Cells[2].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[2].Width = Unit.Percentage(0);
			div2.InnerText = row.Cells[2].Text;
			row.Cells[2].Visible = false;

			HtmlGenericControl div3 = new HtmlGenericControl();
			div3.TagName = "div";
			div3.Style.Add("width", "99%");
			div3.Attributes.Add("id", "DisplayName_" + _gridCounter);
			div3.Style.Add("text-overflow", "ellipsis");
			div3.Style.Add("overflow", "hidden");
			div3.Style.Add("white-space", "nowrap");
			row.Cells[3].Controls.Add(div3);
			row.Cells[3].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[3].Width = Unit.Percentage(30);
			row.Cells[3].Attributes.Add("title", row.Cells[3].Text);
			div3.InnerText = HttpUtility.HtmlDecode(row.Cells[3].Text);

			HtmlGenericControl div4 = new HtmlGenericControl();
			div4.TagName = "div";
			div4.Style.Add("width", "99%");
			div4.Attributes.Add("id", "Description_" + _gridCounter);
			div4.Style.Add("text-overflow", "ellipsis");
			div4.Style.Add("overflow", "hidden");
			div4.Style.Add("white-space", "nowrap");
			row.Cells[4].Controls.Add(div4);
			row.Cells[4].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[4].Width = Unit.Percentage(70);
			if (row.Cells[4].Text == "&nbsp;")
			{
				div4.InnerText = "";
			}
			else
				div4.InnerText = HttpUtility.HtmlDecode(row.Cells[4].Text);
			row.Cells[4].Attributes.Add("title", div4.InnerText);
			row.Cells[5].Visible = false;
			_gridCounter++;
		}
	}

	/// <summary>
	/// Parses serviceinstance XML for the system name, display name and description and renders a
	/// three-row edit table: label, a required marker cell, and an input. Description has a blank
	/// marker cell so the columns line up.
	/// </summary>
	private string GenerateServiceInstanceMetadata(string Metadata)
	{
		XmlDocument xdoc = new XmlDocument();
		xdoc.LoadXml(Metadata);
		string sSystemName = xdoc.SelectSingleNode("serviceinstance").Attributes["name"].Value;
		string sDisplayName = xdoc.SelectSingleNode("serviceinstance/metadata/display/displayname").InnerText;
		string sDescription = xdoc.SelectSingleNode("serviceinstance/metadata/display/description").InnerText;

		HtmlTable hTbl = new HtmlTable();
		hTbl.Style.Add(HtmlTextWriterStyle.MarginLeft, "2px");
		hTbl.Attributes.Add("width", "700px;");
		hTbl.Border = 0;
		hTbl.CellPadding = 0;
		hTbl.CellSpacing = 0;
		HtmlTableRow hRow = new HtmlTableRow();
		HtmlTableCell hClmn = new HtmlTableCell();
		hClmn.Attributes.Add("width", "150px");
		hClmn.Attributes.Add("class", "black_bdtxt");
		hClmn.InnerHtml = Resources.BrokerManagement.lblSystemName;
		hClmn.Style.Add("padding", "2px");
		hRow.Cells.Add(hClmn);
		
		HtmlImage reqImg = new HtmlImage();
			reqImg.Src = "../../../../Images/required.gif";
			reqImg.Style.Add("width","5px");
			reqImg.Style.Add("height","20px");
			reqImg.Style.Add("vertical-align","top");
			reqImg.Style.Add("horizontal-align","right");
			reqImg.Style.Add("padding-top","1px");
			reqImg.Style.Add("padding-right","1px");
			reqImg.Alt = "";
		
		hClmn = new HtmlTableCell();
		
		hClmn.Controls.Add(reqImg);
		hClmn.Style.Add("width","5px");
		hRow.Cells.Add(hClmn);
		
		HtmlInputText hInput = new HtmlInputText();
		hInput.ID = "txtSystemName";
		// Spaces are removed from the visible name while the hidden hidSystemName keeps the
		// original, so "My Svc" shows "MySvc" and UpdateServiceInstance sees the names differ and
		// runs the uniqueness check.
		hInput.Value = sSystemName.Replace(" ", "");
		hInput.Attributes.Add("class", "controls");
		hInput.Style.Add("width", "530px");
		hInput.MaxLength = 250;
		hClmn = new HtmlTableCell();
		hClmn.Controls.Add(hInput);
		HtmlInputHidden hInputHid = new HtmlInputHidden();
		hClmn.Style.Add("padding", "2px");
		hClmn.Style.Add("padding-left", "0px");
		hInputHid.ID = "hidSystemName";
		hInputHid.Value = sSystemName;
		hClmn.Controls.Add(hInputHid);
		hClmn.Attributes.Add("width", "530px");
		hRow.Cells.Add(hClmn);
		hTbl.Rows.Add(hRow);

		hRow = new HtmlTableRow();
		hClmn = new HtmlTableCell();
		hClmn.InnerHtml = Resources.BrokerManagement.lblDisplayName;
		hClmn.Attributes.Add("class", "black_bdtxt");
		hClmn.Style.Add("padding", "2px");
		hRow.Cells.Add(hClmn);
		
		reqImg = new HtmlImage();
			reqImg.Src = "../../../../Images/required.gif";
			reqImg.Style.Add("width","5px");
			reqImg.Style.Add("height","20px");
			reqImg.Style.Add("vertical-align","top");
			reqImg.Style.Add("horizontal-align","right");
			reqImg.Style.Add("padding-top","1px");
			reqImg.Style.Add("padding-right","1px");
			reqImg.Alt = "";
		hClmn = new HtmlTableCell();
		
		hClmn.Controls.Add(reqImg);
		hClmn.Style.Add("width","5px");
		
		hRow.Cells.Add(hClmn);
		hInput = new HtmlInputText();
		hInput.ID = "txtDisplayName";
		hInput.Value = sDisplayName;
		hInput.MaxLength = 250;
		hInput.Attributes.Add("class", "controls");
		hInput.Style.Add("width", "530px");
		hClmn = new HtmlTableCell();
		hClmn.Controls.Add(hInput);
		hClmn.Style.Add("padding", "2px");
		hClmn.Style.Add("padding-left", "0px");
		hRow.Cells.Add(hClmn);
		hTbl.Rows.Add(hRow);

		hRow = new HtmlTableRow();
		hClmn = new HtmlTableCell();
		hClmn.Attributes.Add("class", "black_bdtxt");
		hClmn.InnerHtml = Resources.BrokerManagement.lblDescription;
		hClmn.VAlign = "top";
		hClmn.Style.Add("padding", "2px");
		hRow.Cells.Add(hClmn);
		hClmn = new HtmlTableCell();
		hClmn.Style.Add("width", "5px");
		hRow.Cells.Add(hClmn);
		HtmlTextArea ta = new HtmlTextArea();
		ta.ID = "txtDescription";
		ta.Value = sDescription;
		ta.Attributes.Add("class", "controls");
		ta.Style.Add("width", "530px");
		ta.Style.Add("height", "100px");
		// A textarea has no MaxLength property, so the limit of 250 is set as a plain attribute
		// for the browser.
		ta.Attributes.Add("maxlength", "250");
		ta.Attributes.Add("wrap", "hard");
		hClmn = new HtmlTableCell();
		hClmn.Controls.Add(ta);
        
		hClmn.Style.Add("padding", "2px");
		hClmn.Style.Add("padding-left", "0px");
		hRow.Cells.Add(hClmn);
		hTbl.Rows.Add(hRow);


		StringWriter strWriter = new StringWriter();
		HtmlTextWriter htmlWriter = new HtmlTextWriter(strWriter);
		hTbl.RenderControl(htmlWriter);
		string strOutput = strWriter.ToString();
		return strOutput;

	}

	/// <summary>
	/// Merges instance values into the type's default settings: for each setting of the type, a
	/// non-empty key with the same name in the instance replaces the default InnerXml. If the type
	/// has Url "" and Timeout "30" and the instance has Url "abc" and Timeout "", the grid shows
	/// Url "abc" and Timeout "30". Settings that exist only on the instance are not shown.
	/// </summary>
	private void GetExistingServiceInstanceConfig(Guid ServiceTypeGuid, Guid ServiceInstanceGuid)
	{

		ServiceManagementServer mgtServer = null;
		try
		{
            mgtServer = new ServiceManagementServer();
            mgtServer.CreateConnection();
            mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));
            string sServInstConfig = mgtServer.GetServiceInstance(ServiceInstanceGuid);
			XmlDocument xINST = new XmlDocument();
			xINST.LoadXml(sServInstConfig);
			XmlNode serviceinstconfig = xINST.SelectSingleNode("serviceinstance/serviceconfig");

			string sServConfig = mgtServer.GetServiceInstanceConfig(ServiceTypeGuid);
			XmlDocument xdoc = new XmlDocument();
			xdoc.LoadXml(sServConfig);
			XmlNode serviceconfig = xdoc.SelectSingleNode("serviceconfig");

			XmlNodeList serviceconfigsettings = serviceconfig.SelectSingleNode("settings").ChildNodes;

			foreach (XmlNode n in serviceconfigsettings)
			{
				// Keys are matched by exact, case-sensitive name through an XPath attribute test.
				if (serviceinstconfig.SelectSingleNode("settings/key[@name=\"" + n.Attributes["name"].Value + "\"]") != null)
				{
					if (serviceinstconfig.SelectSingleNode("settings/key[@name=\"" + n.Attributes["name"].Value + "\"]").InnerXml.Length > 0)
					{
						n.InnerXml = serviceinstconfig.SelectSingleNode("settings/key[@name=\"" + n.Attributes["name"].Value + "\"]").InnerXml;
					}
				}

			}

			DataTable dtConfig = this.GenerateServiceInstanceConfigTable();
			this.GetConfigSettings(serviceconfig, ref dtConfig);
			// The grid is 680 pixels wide and has no header row, and uses the same row handler as
			// the new-instance path.
			string sHTML = this.GenerateDataSet(dtConfig, new DataGridItemEventHandler(serviceinstanceconfigDataGrid_ItemDataBound), 
				"tblServiceInstanceConfig", Unit.Pixel(680), false);
            if(this.xData != null)
            {
                ServicesInstanceItem item = null;
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                // The data is pieces separated by "*" with a trailing "*", and the last piece is
                // skipped: "a!1*b!2*" gives {a:1, b:2}. A repeated key throws ArgumentException
                // and a piece without "!" throws IndexOutOfRangeException.
                string[] array = xData.Split("*".ToCharArray());
                for (int i = 0; i < array.Length - 1; i++)
                {
                    string[] array3 = array[i].Split("!".ToCharArray());
                    dictionary.Add(array3[0], array3[1]);
                }
                item = new ServicesInstanceItem(instanceName, dictionary);
                item.GetServiceInstanceData();
                // The grid HTML is followed by ten fields, each preceded by "<seperator/>":
                // provider, impersonate, enforce impersonation, user name, password, extra, use
                // auth, auth resource, auth mode and audience.
                sHTML = sHTML + "<seperator/>" + item.SecurityProvider + "<seperator/>" +
                    item.Impersonate + "<seperator/>" + item.EnforceImpersonation + "<seperator/>" +
                    item.UserName + "<seperator/>" + item.Password +
                    "<seperator/>" + item.Extra + "<seperator/>" +
                    item.UseAuth + "<seperator/>" + item.AuthResource + "<seperator/>" +
                    item.AuthMode + "<seperator/>" + item.AuthResouceAudience;

            }
			Response.Write(sHTML);
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("GetExistingServiceInstanceConfig", "Server",ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}

	/// <summary>
	/// Renders the configuration grid from the type's defaults and appends nine authentication
	/// fields, each preceded by "&lt;seperator/&gt;", in the order provider, impersonate,
	/// enforceimpersonation, username, password, extra, oauthresourcename, useoauth,
	/// oauthresourceaudience. A missing attribute throws NullReferenceException and is wrapped.
	/// </summary>
	private void GetNewServiceInstanceConfig(Guid ServiceTypeGuid)
	{
		ServiceManagementServer mgtServer = null;
		try
		{
			mgtServer = new ServiceManagementServer();
			mgtServer.CreateConnection();
			mgtServer.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));
			string sServXML = mgtServer.GetServiceInstanceConfig(ServiceTypeGuid);
			XmlDocument xdoc = new XmlDocument();
			xdoc.LoadXml(sServXML);
			XmlNode serviceconfig = xdoc.SelectSingleNode("serviceconfig");
			DataTable dtConfig = this.GenerateServiceInstanceConfigTable();
			this.GetConfigSettings(serviceconfig, ref dtConfig);

			string sHTML = this.GenerateDataSet(dtConfig, new DataGridItemEventHandler(serviceinstanceconfigDataGrid_ItemDataBound), 
				"tblServiceInstanceConfig", Unit.Pixel(680), false);
			
			XmlNode xAuth = serviceconfig.SelectSingleNode("serviceauthentication");
			sHTML += "<seperator/>";
			sHTML += xAuth.Attributes["securityprovider"].Value;
			sHTML += "<seperator/>";
			sHTML += xAuth.Attributes["impersonate"].Value;
			sHTML += "<seperator/>";
			sHTML +=xAuth.Attributes["enforceimpersonation"].Value;
			sHTML +="<seperator/>";
			sHTML += xAuth.SelectSingleNode("username").Value;
			sHTML += "<seperator/>";
			sHTML += xAuth.SelectSingleNode("password").Value;
			sHTML += "<seperator/>";
			sHTML += xAuth.SelectSingleNode("extra").Value;
			sHTML += "<seperator/>";
			sHTML += xAuth.Attributes["oauthresourcename"].Value;
			sHTML += "<seperator/>";
			sHTML += xAuth.Attributes["useoauth"].Value;
			sHTML += "<seperator/>";
			sHTML += xAuth.Attributes["oauthresourceaudience"].Value;
			Response.Write(sHTML);
		}
		catch(Exception ex)
		{
			string sError = this.CreateException("GetNewServiceInstanceConfig", "Server",ex.Message, ex.StackTrace);
			throw new Exception(sError);
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgtServer);
		}
	}
	
	/// <summary>
	/// Each child of settings becomes one row of name, InnerXml value and isrequired flag; every
	/// child must be an element carrying both attributes or the lookup throws.
	/// </summary>
	private void GetConfigSettings(XmlNode ServiceConfig, ref DataTable dtConfig)
	{
		XmlNodeList xChilds = ServiceConfig.SelectSingleNode("settings").ChildNodes;
		for(int i = 0; i < xChilds.Count; i++)
		{
			string sSetting = xChilds[i].Attributes["name"].Value;
			string sValue = xChilds[i].InnerXml;
			string sReq = xChilds[i].Attributes["isrequired"].Value;
			this.AddServiceInstanceConfigToDataTable(ref dtConfig, sSetting, sValue, sReq);
		}
	}

	/// <summary>
	/// Columns 0 and 2 are named from resource strings and the two blank names get automatic names
	/// such as Column1; the header handler overwrites all header texts anyway.
	/// </summary>
	private DataTable GenerateServiceInstanceConfigTable()
	{
		DataTable dtConfig = new DataTable();
		dtConfig.Columns.Add(Resources.BrokerManagement.colConfigSetting);
		dtConfig.Columns.Add("");
		dtConfig.Columns.Add(Resources.BrokerManagement.colConfigValue);
		dtConfig.Columns.Add("");
		return dtConfig;
	}

	private void AddServiceInstanceConfigToDataTable(ref DataTable dtConfig, string Setting, string Value, string Required)
	{
		DataRow dr = dtConfig.NewRow();
		dr[0] = Setting;
		// Required goes into column 1, which decides the required marker, and column 3, whose text
		// the row handler replaces with a hidden input.
		dr[1]= Required;
		dr[2] = Value;
		dr[3]= Required;
		dtConfig.Rows.Add(dr);
	}

	private string GenerateServiceInstanceConfigDataSet(DataTable dtConfig)
	{
		DataSet dsXML = new DataSet();
		dsXML.Tables.Add(dtConfig);
		DataGrid dg = new DataGrid();
		dg.ItemDataBound += new DataGridItemEventHandler(serviceinstanceconfigDataGrid_ItemDataBound);
		dg.AutoGenerateColumns = true;
		dg.ShowFooter = false;
		dg.PagerStyle.Visible = false;
		dg.HeaderStyle.CssClass = "ms-vh2";
		dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
		dg.HeaderStyle.BorderStyle = BorderStyle.None;
		dg.ItemStyle.CssClass = "normalItem";
		dg.AlternatingItemStyle.CssClass = "AlternateRow";
		dg.CellPadding = 5;
		dg.ID = "tbConfig";
		dg.Width = Unit.Percentage(100);
		dg.Style.Add("table-layout", "fixed");
		dg.DataSource = dsXML;
		dg.DataBind();
		StringWriter strWriter = new StringWriter();
		HtmlTextWriter htmlWriter = new HtmlTextWriter(strWriter);
		dg.RenderControl(htmlWriter);
		string strOutput = strWriter.ToString();
		return strOutput;
	}

	/// <summary>
	/// Data rows show the setting name as a clipped label with a trailing colon and a settingName
	/// attribute, a required marker when flagged, a text input txtValue_n prefilled with the value,
	/// and a hidden chkReq_n input carrying the flag.
	/// </summary>
	private void serviceinstanceconfigDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
	{
		int cellCount = e.Item.Cells.Count;
		DataGridItem row = e.Item;

		if(e.Item.ItemType == ListItemType.Header)
		{
			row.Cells[0].Text = Resources.BrokerManagement.colConfigSetting;
			row.Cells[0].Font.Bold = false;
			row.Cells[0].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[0].Width = Unit.Pixel(130);
			row.Cells[0].Style.Add("padding-bottom", "10px");
			row.Cells[1].Text = "";
			row.Cells[1].Font.Bold = false;
			row.Cells[1].HorizontalAlign = HorizontalAlign.Right;
			row.Cells[1].Width = Unit.Pixel(1);
			row.Cells[2].Text = Resources.BrokerManagement.colConfigValue;
			row.Cells[2].Font.Bold = false;
			row.Cells[2].HorizontalAlign = HorizontalAlign.Left;	
			row.Cells[2].Width = Unit.Pixel(480);
			row.Cells[3].Text = "";
			row.Cells[3].Font.Bold = false;
			row.Cells[3].HorizontalAlign = HorizontalAlign.Center;	
			row.Cells[3].Width = Unit.Pixel(5);
		}
		if ((e.Item.ItemType == ListItemType.Item) || 
			(e.Item.ItemType == ListItemType.AlternatingItem) || 
			(e.Item.ItemType == ListItemType.SelectedItem))
		{
			row.ID = "row_" + _gridCounter;

			HtmlGenericControl div1 = new HtmlGenericControl();
			div1.TagName = "div";
			div1.Style.Add("width", "150px");
			div1.Attributes.Add("id", "Setting_" + _gridCounter);
			div1.Style.Add("text-overflow", "ellipsis");
			div1.Style.Add("overflow", "hidden");
			div1.Style.Add("white-space", "nowrap");
			row.Cells[0].Controls.Add(div1);
			row.Cells[0].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[0].Width = Unit.Pixel(130);
			row.Cells[0].CssClass = "black_bdtxt";
			// An empty name leaves the label blank and adds no settingName attribute.
			if (row.Cells[0].Text == "&nbsp;")
			{
				div1.InnerText = "";
			}
			else
			{
				div1.InnerText = row.Cells[0].Text + ":";
				div1.Attributes.Add("settingName", row.Cells[0].Text);
			}
			
			row.Cells[0].Attributes.Add("title", div1.InnerText);
			
			HtmlImage reqImg = new HtmlImage();
			reqImg.Src = "../../../../Images/required.gif";
			reqImg.Style.Add("width","5px");
			reqImg.Style.Add("height","20px");
			reqImg.Style.Add("vertical-align","top");
			reqImg.Style.Add("horizontal-align","right");
			reqImg.Style.Add("padding-top","1px");
			reqImg.Style.Add("padding-right","1px");
			reqImg.Alt = "";
			row.Cells[1].Width = Unit.Pixel(1);
			// Only the exact text "true" shows the marker; any other value, such as "True" or
			// "false", clears the cell text.
			if (row.Cells[1].Text == "true")
			{
				row.Cells[1].Controls.Add(reqImg);
			}
			else
			{
				row.Cells[1].Text = "";
			}
			row.Cells[1].HorizontalAlign = HorizontalAlign.Right;

			HtmlInputText ht = new HtmlInputText();
			ht.ID = "txtValue_" + _gridCounter;
			if (row.Cells[2].Text == "&nbsp;")
			{
				ht.Value = "";
			}
			else
			{
				ht.Value = row.Cells[2].Text;
			}
			ht.Style.Add("width", "530px");
			ht.Style.Add("border", "solid 1px black");
			row.Cells[2].Controls.Add(ht);
			row.Cells[2].HorizontalAlign = HorizontalAlign.Left;
			row.Cells[2].Width = Unit.Pixel(490);
			row.Cells[3].Width = Unit.Pixel(5);
            // Built from cell 1 after the step above, so the hidden value is "true" for required
            // settings and empty for all others.
            row.Cells[3].Text = "<input type=\"hidden\" name=\"required\" id=\"chkReq_" + _gridCounter + "\" value =\"" + row.Cells[1].Text + "\"/>";
			_gridCounter++;
		}
	}
	#endregion
	/// <summary>
	/// Splits the posted action table by its Type column: rows typed as groups are saved as role
	/// mappings, rows typed as users as user mappings, each after the Type column is removed.
	/// Returns the result of the last save performed, or false when neither kind of row exists.
	/// </summary>
	private bool SaveActionData(DataTable dtActions)
	{
		SourceCode.Hosting.Client.SecurityManagementAPI mgt = null;
		try
		{
			bool result = false;
			mgt = new SourceCode.Hosting.Client.SecurityManagementAPI();
			mgt.CreateConnection();
			mgt.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));
			DataTable dtApp = new DataTable();
			// Clone copies the schema only, so rows are imported one by one below.
			dtApp = dtActions.Clone();

			string typeGroup = "Type='" + Resources.Management.typeGroup + "'";
			DataRow[] foundGroups = dtActions.Select(typeGroup);
			for (int existingGroup = 0; existingGroup < foundGroups.Length; existingGroup++)
			{
				dtApp.ImportRow(foundGroups[existingGroup]);
			}
			if (dtApp.Rows.Count > 0)
			{
				dtApp.Columns.Remove("Type");
				result = mgt.SaveApplicationRoleMappings(dtApp, "", this.objectType, this.Domain);
			}
			dtApp.Clear();
			dtApp.Dispose();
			foundGroups = null;
			DataTable dtImport = new DataTable();

			string typeUser = "Type='" + Resources.Management.typeUser + "'";
			DataRow[] foundUsers = dtActions.Select(typeUser);
			dtImport = dtActions.Clone();
			for (int existingUser = 0; existingUser < foundUsers.Length; existingUser++)
			{
				dtImport.ImportRow(foundUsers[existingUser]);
			}
			if (dtImport.Rows.Count > 0)
			{
				dtImport.Columns.Remove("Type");
				result = mgt.SaveApplicationUserMappings(dtImport, this.objectType, this.Domain);
			}
			return result;
		}
		catch(Exception ex)
		{
			throw ex;
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgt);
		}
	}

	protected string userName = string.Empty;
	/// <summary>
	/// Passed as the application argument to every role and user mapping call in this page.
	/// </summary>
	protected string objectType = "SmartObjects";
	private bool _isintegrated = false;
    private string _xdata = string.Empty;
    private string _instanceName = string.Empty;

	private void GetManagementData()
	{

		DataTable dtActions = null;

		// Load up the actions.
		this._actions = this.GetActionsFromQueryString(null, null);
		// Must follow the assignment above, because GenerateActionsDataTable builds one column per
		// entry of Actions.
		dtActions = this.GenerateActionsDataTable();

		// After generating the Actions, set the user to whom you are attributing them.
		this.AddActionsDataToTable(ref dtActions, "", "users", "", "", "", "", this.objectType);

		string result = this.GenerateDataSet(dtActions, new DataGridItemEventHandler(actionsDataGrid_ItemDataBound), "tbActions", Unit.Percentage(100), true);
		Response.Write(result);
	}

	/// <summary>
	/// The first column is UsersGroups, then one Boolean column per action key in dictionary order;
	/// a key named UsersGroups would throw DuplicateNameException.
	/// </summary>
	private DataTable GenerateActionsDataTable()
	{
		DataTable dtActions = new DataTable();
		dtActions.Columns.Add("UsersGroups");
		foreach (KeyValuePair<string, string> action in this.Actions)
		{

			dtActions.Columns.Add(action.Key, Type.GetType("System.Boolean"));
		}
		return dtActions;
	}

	/// <summary>
	/// With null keys it reads ActionKeys and ActionValues from the form, splits both on ";", and
	/// drops the last element, expecting a trailing separator: "Read;Write;" and
	/// "Read_It;Write_It;" give {Read: Read_It, Write: Write_It}. Fewer values than keys throws
	/// IndexOutOfRangeException and a repeated key throws ArgumentException.
	/// </summary>
	private Dictionary<string, string> GetActionsFromQueryString(string[] keys, string[] values)
	{        
		Dictionary<string, string> actions = null;
		string[] stringKeys = null;
		string[] stringValues = null;

		if (keys == null)
		{
			stringKeys = Request.Form["ActionKeys"].Split(";".ToCharArray());
			stringValues = Request.Form["ActionValues"].Split(";".ToCharArray());
		}
		else
		{
			stringKeys = keys;
			stringValues = values;
		}
		actions = new Dictionary<string, string>();
		for(int i = 0; i < stringKeys.Length - 1; i++)
		{
			actions.Add(stringKeys[i], stringValues[i]);
		}

		return actions;
	}

	/// <summary>
	/// Fetches role mappings and user mappings for the application and Domain, tags user rows with
	/// typeUser and group rows with typeGroup, merges the group rows into the user table, and
	/// returns it; the caller's table reference is replaced through ref as well.
	/// </summary>
	private DataTable AddActionsDataToTable(ref DataTable dtActions, string userName, string group, string name, string desc, string email, string manager, string application)
	{
		SourceCode.Hosting.Client.SecurityManagementAPI mgt = null;
		try
		{
			mgt = new SourceCode.Hosting.Client.SecurityManagementAPI();
			mgt.CreateConnection();
			mgt.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));
			
			DataTable dtUsers = new DataTable();
			dtUsers.Columns.Add("UsersGroups");
			foreach (KeyValuePair<string, string> action in this.Actions)
			{
				dtUsers.Columns.Add(action.Key, Type.GetType("System.Boolean"));
			}
			dtUsers = mgt.GetApplicationRoleMappings(dtActions, application, this.Domain);
			dtActions = mgt.GetApplicationUserMappings(dtActions, application, this.Domain);

			//Create Type column if it doesn't exist yet
			if (dtActions.Columns["Type"] == null)
			{
				// The mapping calls may return tables without a Type column, so it is added on
				// demand before tagging the rows.
				dtActions.Columns.Add("Type", Type.GetType("System.String"));
			}
				if (dtUsers.Columns["Type"] == null)
				{
					dtUsers.Columns.Add("Type", Type.GetType("System.String"));
				}
			foreach (DataRow r in dtActions.Rows)
			{
                r["Type"] = Resources.Management.typeUser;
			}
				foreach (DataRow r in dtUsers.Rows)
				{
                    r["Type"] = Resources.Management.typeGroup;
				}
			// AcceptChanges before and after the merge leaves every returned row Unchanged.
			dtUsers.AcceptChanges();
			dtActions.AcceptChanges();

            dtActions.Merge(dtUsers);
			dtActions.AcceptChanges();
			return dtActions;
		}
		finally 
		{
			ConnectionClass.DisposeOfBaseApi(mgt);
		}
	}

	/// <summary>
	/// Header: the first cell gets the user/group label, then one cell per action with underscores
	/// turned into spaces ("Read_It" shows "Read It"), and the cell after the actions gets the Type
	/// label. Data rows wrap the name in a div, put a checkbox chk_i_n in each action cell, and
	/// wrap the type in div Type_n. Cell i must match the i-th action, so column order and Actions
	/// order must agree.
	/// </summary>
	private void actionsDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
	{
		int cellCount = e.Item.Cells.Count;
		DataGridItem row = e.Item;
		if(e.Item.ItemType == ListItemType.Header)
		{
			row.Cells[0].Text = Resources.Management.hdrUserGroup;
			row.Cells[0].Font.Bold = false;
			row.Cells[0].HorizontalAlign = HorizontalAlign.Center;
			int i = 1;
			foreach (KeyValuePair<string, string> action in this.Actions)
			{
				row.Cells[i].Text = action.Value.Replace("_", " ");
				row.Cells[i].Font.Bold = false;
				row.Cells[i].HorizontalAlign = HorizontalAlign.Center;
				i++;
			}
			row.Cells[i].Text = Resources.Management.hdrType;
		}

		if ((e.Item.ItemType == ListItemType.Item) ||
			(e.Item.ItemType == ListItemType.AlternatingItem) ||
			(e.Item.ItemType == ListItemType.SelectedItem))
		{
			HtmlGenericControl div1 = new HtmlGenericControl();
			div1.TagName = "div";
			div1.Attributes.Add("id", "userName_" + _gridCounter);
			row.Cells[0].Controls.Add(div1);
			row.Cells[0].HorizontalAlign = HorizontalAlign.Left;
			div1.InnerText = HttpUtility.HtmlEncode(row.Cells[0].Text);
			int i = 1;
			foreach (KeyValuePair<string, string> action in this.Actions)
			{
				HtmlInputCheckBox cb = new HtmlInputCheckBox();
				cb.Attributes.Add("id", "chk_" + i.ToString() + "_" + _gridCounter);
				row.Cells[i].Controls.Add(cb);
                row.Cells[i].HorizontalAlign = HorizontalAlign.Center;
				// An empty Boolean cell renders as "&nbsp;" and leaves the box unchecked;
				// otherwise bool.Parse accepts "True" or "False" in any case and throws
				// FormatException on other text.
				if(!String.Equals(row.Cells[i].Text, "&nbsp;", StringComparison.InvariantCultureIgnoreCase))
				{
					cb.Checked = bool.Parse(row.Cells[i].Text);
				}
				i++;
			}
			HtmlGenericControl div2 = new HtmlGenericControl();
			div2.TagName = "div";
			div2.Attributes.Add("id", "Type_" + _gridCounter);
			div2.InnerText = row.Cells[i].Text;
			row.Cells[i].Controls.Add(div2);
			_gridCounter++;
		}
	}
	
	/// <summary>
	/// Splits the posted UsersList on ";", adds each entry with its action columns skipped, and
	/// returns a headerless grid tbExistUsers; a missing UsersList throws NullReferenceException,
	/// which Page_Load writes as text.
	/// </summary>
	private string ShowExistingUsers()
	{
		DataTable dtActionUserList = null;
		dtActionUserList = this.GenerateExistingUsersDataTable();
		string[] existingUsers = Request.Form["UsersList"].Split(";".ToCharArray());
		if (existingUsers.Length != 0)
		{
			this.AddExistingUsersToTable(ref dtActionUserList, existingUsers, false);
		}
		string result = this.GenerateDataSet(dtActionUserList, new DataGridItemEventHandler(usersDataGrid_ItemDataBound), "tbExistUsers", Unit.Percentage(100), false);
		return result;
	}

	private DataTable GenerateExistingUsersDataTable()
	{
		DataTable dtActionUserList = new DataTable();
		dtActionUserList.Columns.Add("UsersGroups");
		dtActionUserList.Columns.Add("Selected", Type.GetType("System.Boolean"));
		dtActionUserList.Columns.Add("Type", Type.GetType("System.String"));
		return dtActionUserList;
	}
	/// <summary>
	/// Each entry is split on ☺; an empty name is skipped, and a name already in the table, looked
	/// up as posted with apostrophes doubled for the filter, is skipped too. Names without ":" get
	/// the SecurityLabel prefix. With three or more parts, all=true parses parts 1 to Count-2 as
	/// booleans into the action columns and the last part goes to the last column: for columns
	/// UsersGroups, A, B, Type, "X:bob☺True☺False☺User" gives X:bob, True, False, User.
	/// </summary>
	private void AddExistingUsersToTable(ref DataTable dtActionUserList, string[] existingUsers, bool all)
	{
		bool Duplicate = false;
		for (int i = 0; i < existingUsers.Length; i++)
		{
			string[] keyvalue = existingUsers[i].Split("☺".ToCharArray());
			if (!string.IsNullOrEmpty(keyvalue[0]))
			{
				DataRow[] foundRows = dtActionUserList.Select("UsersGroups='" + keyvalue[0].ToString().Replace("'", "''") + "'");
				if (foundRows.Length != 0) Duplicate = true;
				if (!Duplicate)
				{
					DataRow dr = dtActionUserList.NewRow();
					if (keyvalue[0].Contains(":"))
					{
						dr[0] = keyvalue[0];
					}
					else
						dr[0] = SecurityLabel + keyvalue[0];

					if (keyvalue.Length > 2)
					{
						if (all)
						{
							for (int j = 1; j < dtActionUserList.Columns.Count - 1; j++)
							{
								dr[j] = bool.Parse(keyvalue[j]);
							}
						}
						else
						{
							dr[1] = false;
						}
						dr[dtActionUserList.Columns.Count - 1] = keyvalue[keyvalue.Length - 1];
					}
					else
					{
						// Entries with two parts are name and type: with label "X:", "bob☺User"
						// becomes X:bob, False, User; a single part would throw on index 1.
						if (keyvalue[0].Contains(SecurityLabel))
						{
							dr[0] = keyvalue[0];
						}
						else
							dr[0] = SecurityLabel + keyvalue[0];
						dr[1] = false;
						dr[2] = keyvalue[1];
					}
					dtActionUserList.Rows.Add(dr);
				}
				Duplicate = false;
			}

		}
	}
	/// <summary>
	/// Skips the last element, expecting a trailing ☺, and reads name and type from each entry
	/// split on ";": "bob;User☺ann;Group☺" adds bob and ann. Only the name and the last column are
	/// set, so the action columns stay DBNull and render unchecked.
	/// </summary>
	private void AddSelectedUsersToTable(ref DataTable dtActionUserList, string[] selectedUsers)
	{
		for (int i = 0; i < selectedUsers.Length - 1; i++)
		{
			bool Duplicate = false;
			string[] keyvalue = selectedUsers[i].Split(";".ToCharArray());
			string type = string.Empty;
			if (keyvalue == null)
			{
				keyvalue = selectedUsers[i].Split("☺".ToCharArray());
				type = keyvalue[keyvalue.Length - 1];
			}
			else
			{
				type = keyvalue[1];
			}
			DataRow[] foundRows = dtActionUserList.Select("UsersGroups='" + keyvalue[0].ToString().Replace("'", "''") + "'");
			if (foundRows.Length != 0) Duplicate = true;
			if (!Duplicate)
			{
				DataRow dr = dtActionUserList.NewRow();
				dr[0] = keyvalue[0];
				dr[dtActionUserList.Columns.Count - 1] = type;
				dtActionUserList.Rows.Add(dr);
			}
			Duplicate = false;
		}
	}
	/// <summary>
	/// Data rows show the name in div userNameExist_n, a hidden checkbox chkSelectedExist_n checked
	/// from the Selected column, and the type in div TypeExist_n; the Selected column must hold a
	/// boolean text or bool.Parse throws.
	/// </summary>
	private void usersDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
	{
		int cellCount = e.Item.Cells.Count;
		DataGridItem row = e.Item;
		if (e.Item.ItemType == ListItemType.Header)
		{
			row.Cells[0].Text = Resources.Management.hdrUserGroup;
			row.Cells[0].Font.Bold = false;
			row.Cells[0].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[1].Text = "";
			row.Cells[1].Font.Bold = false;
			row.Cells[1].HorizontalAlign = HorizontalAlign.Center;
			row.Cells[1].Width = Unit.Percentage(0);
			row.Cells[2].Text = Resources.Management.hdrType;
			row.Cells[2].Font.Bold = false;
			row.Cells[2].HorizontalAlign = HorizontalAlign.Center;
		}
		if ((e.Item.ItemType == ListItemType.Item) ||
			(e.Item.ItemType == ListItemType.AlternatingItem) ||
			(e.Item.ItemType == ListItemType.SelectedItem))
		{
			row.ID = "row_" + _gridCounter;

			HtmlGenericControl div1 = new HtmlGenericControl();
			div1.TagName = "div";
			div1.Attributes.Add("id", "userNameExist_" + _gridCounter);
			row.Cells[0].Controls.Add(div1);
			row.Cells[0].HorizontalAlign = HorizontalAlign.Left;
			div1.InnerText = row.Cells[0].Text;

			HtmlInputCheckBox cb = new HtmlInputCheckBox();
			cb.Attributes.Add("id", "chkSelectedExist_" + _gridCounter);
			cb.Style.Add(HtmlTextWriterStyle.Display, "none");
            cb.Style.Add(HtmlTextWriterStyle.Width, "0px");
			row.Cells[1].Controls.Add(cb);
			row.Cells[1].HorizontalAlign = HorizontalAlign.Center;
			cb.Checked = bool.Parse(row.Cells[1].Text);

			HtmlGenericControl div2 = new HtmlGenericControl();
			div2.TagName = "div";
			div2.Attributes.Add("id", "TypeExist_" + _gridCounter);
			row.Cells[2].Controls.Add(div2);
			row.Cells[2].HorizontalAlign = HorizontalAlign.Left;
			div2.InnerText = row.Cells[2].Text;
			_gridCounter++;
		}
	}

	/// <summary>
	/// Parses the posted actions, builds the action table, fills it from UsersList and saves it,
	/// then reloads the stored mappings so the rendered grid shows what the server now holds rather
	/// than what was posted.
	/// </summary>
	private void SaveObjectMappings()
	{
		DataTable dtActions;
		this._actions = this.GetActionsFromQueryString(null, null);
		dtActions = new DataTable();
		dtActions = this.GenerateActionsDataTable();
		this.AddMappingsToDataTable(ref dtActions);
		SaveActionData(dtActions);
		// Rows are cleared before reloading; AddActionsDataToTable then replaces the table
		// reference with the server's merged result.
		dtActions.Clear();
		this.AddActionsDataToTable(ref dtActions, "", Request.Form["Groups"], Request.Form["Users"], "", "", "", this.objectType);
		string result = this.GenerateDataSet(dtActions, new DataGridItemEventHandler(actionsDataGrid_ItemDataBound), "tbActions", Unit.Percentage(100), true
);
		Response.Write(result);
	}

	private void AddMappingsToDataTable(ref DataTable dtActions)
	{
		// UsersList is HtmlDecoded and split on ";" and every entry must have at least four
		// ☺-separated parts, so the list must not end with ";" or the empty entry throws on index
		// 3.
		string[] users = HttpUtility.HtmlDecode(Request.Form["UsersList"].ToString()).Split(";".ToCharArray());
		dtActions.Columns.Add("Type");
		for (int i = 0; i < users.Length; i++)
		{
			string[] keyvalue = users[i].Split("☺".ToCharArray());
			string userName = string.Empty;
			if (string.Equals(keyvalue[3].ToLower(), Resources.Management.typeUser.ToLower()))
			{
				if (keyvalue[0].Contains(":"))
				{
					// The label is taken from the text before the first ":" and stored back into
					// the SecurityLabel property: "X:bob" sets it to "X:" and keeps "bob", then
					// rebuilds "X:bob" below; a name without ":" clears it.
					SecurityLabel = keyvalue[0].Split(":".ToCharArray())[0].ToString() + ":";
					if (keyvalue[0].Contains(SecurityLabel))
					{
						keyvalue[0] = keyvalue[0].Replace(SecurityLabel, "");
					}
				}
				else
					SecurityLabel = string.Empty;
				userName = SecurityLabel + keyvalue[0];

			}
			else
			{
				userName = keyvalue[0];
			}
			DataRow r = dtActions.NewRow();
			r[0] = userName;
			// Parts from index 1 fill the following columns in order, so the text must convert to
			// the Boolean action columns and the last part lands in Type; more parts than columns
			// throws.
			for (int j = 1; j < keyvalue.Length; j++)
			{
				r[j] = keyvalue[j];
			}

			dtActions.Rows.Add(r);
		}
	}

	/// <summary>
	/// Builds the action table with a Type column, adds the current users from CurUserList with
	/// their action flags, then the newly selected users from UserList with empty flags, and
	/// returns the actions grid without saving anything.
	/// </summary>
	private string AddSOUMData()
	{
		string result = string.Empty;

		try
		{
			DataTable dtActions = null;
			this._actions = this.GetActionsFromQueryString(null, null);
			dtActions = this.GenerateActionsDataTable();
			string[] existingUsers = Request.Form["CurUserList"].Split(";".ToCharArray());
			// The selected list is split on ☺ while each existing entry is split on ";" at this
			// level, matching the two different formats the helper methods parse.
			string[] selectedUsers = Request.Form["UserList"].Split("☺".ToCharArray());
			dtActions.Columns.Add("Type", Type.GetType("System.String"));
			if (existingUsers.Length != 0)
			{
				this.AddExistingUsersToTable(ref dtActions, existingUsers, true);
			}
			if (selectedUsers.Length != 0)
			{
				this.AddSelectedUsersToTable(ref dtActions, selectedUsers);
			}
            result = this.GenerateDataSet(dtActions, new DataGridItemEventHandler(actionsDataGrid_ItemDataBound), "tbActions", Unit.Percentage(100), true);
			return result;
		}
		catch(Exception ex)
		{
			throw ex;
		}
	}

	/// <summary>
	/// Builds the same three-column shape as GenerateExistingUsersDataTable: name, a Boolean
	/// Selected column and a string Type column.
	/// </summary>
	private DataTable GenerateSOUMDataTable()
	{
		DataTable dtActionUserList = new DataTable();
		dtActionUserList.Columns.Add("UsersGroups");
		dtActionUserList.Columns.Add("Selected", Type.GetType("System.Boolean"));
		dtActionUserList.Columns.Add("Type", Type.GetType("System.String"));
		return dtActionUserList;
	}

	/// <summary>
	/// Adds the hover scripts only to data rows, leaving header and footer rows untouched.
	/// </summary>
	private void dg_ItemDataBound(object sender, DataGridItemEventArgs e)
	{
		DataGridItem row = e.Item;
		if ((e.Item.ItemType == ListItemType.Item) ||
			(e.Item.ItemType == ListItemType.AlternatingItem) ||
			(e.Item.ItemType == ListItemType.SelectedItem))
		{
			e.Item.Attributes.Add("onmouseover", "javascript:showSelectedPluginx(this);");
			e.Item.Attributes.Add("onmouseleave", "javascript:hideSelectedPluginx(this);");
		}
	} 
	#region Methods for Datasets
	/// <summary>
	/// Renders with zero cell padding and spacing.
	/// </summary>
	private string GenerateDataSet(DataTable dt, DataGridItemEventHandler handlerToCall, string id, Unit width, bool showHeader)
	{
		return GenerateDataSet(dt, handlerToCall, id, width, 0, 0, showHeader);
	}

	private string GenerateDataSet(DataTable dt, DataGridItemEventHandler handlerToCall, string id, Unit width, int cellPadding, int cellSpacing, bool showHeader)
	{
		DataSet dsXML = new DataSet();

		DataGrid dg = new DataGrid();

		dsXML.Tables.Add(dt);

		// Wraps the passed delegate's Invoke in a new handler, so the given handler runs once per
		// grid item.
		dg.ItemDataBound += new DataGridItemEventHandler(handlerToCall.Invoke);
		dg.AutoGenerateColumns = true;
		dg.ShowFooter = false;
		dg.HeaderStyle.CssClass = "ms-vh2";
		dg.HeaderStyle.BorderWidth = Unit.Pixel(1);
		dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
		dg.HeaderStyle.BorderStyle = BorderStyle.None;
		dg.ShowHeader = showHeader;
		dg.PagerStyle.Visible = false;
		dg.ItemStyle.CssClass = "normalItem";
		dg.CellPadding = cellPadding;
		dg.CellSpacing = cellSpacing;
		dg.ID = id;
		dg.GridLines = GridLines.None;
		if (width.IsEmpty)
		{
			dg.Width = Unit.Percentage(100);
		}
		else
		{
			dg.Width = width;
		}

		dg.DataSource = dsXML;
		dg.DataBind();
		// Set after binding but still before rendering, so the wrap style applies to the output.
		dg.ItemStyle.Wrap = true;
		StringWriter strWriter = new StringWriter();
		HtmlTextWriter htmlWriter = new HtmlTextWriter(strWriter);
		dg.RenderControl(htmlWriter);
		string strOutput = strWriter.ToString();
		return strOutput;
	}
	#endregion
}
