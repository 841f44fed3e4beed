/*
 * Exposes workflow worklists, tasks, process instances and directory users as service operations.
 * Each public operation opens a fresh workflow Connection through GetWorkflowClient, which checks
 * the HTTP caller and impersonates them when needed, and wraps that connection in a using block.
 * Most operations store their field-inclusion flags in the current request's ODataContext before
 * any result is converted to a data contract, and let query-string values override their
 * arguments. Identity and task operations also open a user-role-manager connection through
 * Connect, which picks claims, basic-auth or Windows credentials. Most operations rethrow
 * UnauthorizedAccessException unchanged and pass other exceptions through Helpers.CreateFailure.
 * The class holds no fields, so nothing is shared between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Threading;
using System.Web.Configuration;
using System.Xml;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Services.DataContracts;
using SourceCode.Services.DataContracts.Filter;
using SourceCode.Services.ServiceContracts;
using SourceCode.Services.Configuration;
using SourceCode.Security.UserRoleManager.Client;
using System.Web;
using ProcInst = SourceCode.Services.DataContracts.ProcessInstance;
using Resources = SourceCode.Services.Properties.Resources;
using W3cxb = SourceCode.Workflow.Client;
using IIdentityService = SourceCode.Services.ServiceContracts.IIdentityService;
using UserCollection = SourceCode.Services.DataContracts.UserCollection;

namespace SourceCode.Services
{
	/// <summary>
	/// ASP.NET compatibility is required because the operations read HttpContext.Current for the
	/// caller, headers and status codes, and that context is only populated for WCF calls when
	/// compatibility mode is on.
	/// </summary>
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	[ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
	public class Runtime : IProcessNavigationService
        , IProcessService
        , ICoreService
        , IIdentityService
        , IWorklistService
        , ITaskService
        , IWorklistNavigationService
	{


		#region Process Navigation Service

		/// <summary>
		/// ForceData turns on only the process-instance data-field flag before the instance is
		/// opened with data fields requested. The collection then goes through the context's
		/// AlterResponseCollection, as the other collection-returning navigation operations do.
		/// </summary>
		public DataFieldCollection GetProcessInstanceDataFields(string processInstanceId)
		{
			ForceData(true, false, false, false);
			DataFieldCollection dataFields = OpenProcessInstance(processInstanceId, true, false).DataFields;
			ODataContext.Current.AlterResponseCollection(dataFields);
			return dataFields;
		}

		/// <summary>
		/// The name is unescaped so that encoded path segments compare equal to stored names. The
		/// comparison is exact and case-sensitive, and the first match wins. If nothing matches, a
		/// plain KeyNotFoundException is thrown without CreateFailure.
		/// </summary>
		public DataField GetProcessInstanceDataField(string processInstanceId, string dataFieldName)
		{
			ForceData(true, false, false, false);
			dataFieldName = Helpers.Unescape(dataFieldName);
			DataFieldCollection dataFields = OpenProcessInstance(processInstanceId, true, false).DataFields;
			foreach (DataField dataField in dataFields)
			{
				if (dataField.Name == dataFieldName)
					return dataField;
			}
			throw new KeyNotFoundException(String.Format(Resources.DataFieldNotFound, dataFieldName));
		}

		/// <summary>
		/// Only the process-instance XML-field flag is forced on here, and the instance is opened
		/// with XML fields requested.
		/// </summary>
		public XmlFieldCollection GetProcessInstanceXmlFields(string processInstanceId)
		{
			ForceData(false, true, false, false);
			XmlFieldCollection xmlFields = OpenProcessInstance(processInstanceId, false, true).XmlFields;
			ODataContext.Current.AlterResponseCollection(xmlFields);
			return xmlFields;
		}

		public XmlField GetProcessInstanceXmlField(string processInstanceId, string xmlFieldName)
		{
			ForceData(false, true, false, false);
			xmlFieldName = Helpers.Unescape(xmlFieldName);
			XmlFieldCollection xmlFields = OpenProcessInstance(processInstanceId, true, false).XmlFields;
			// Linear scan, case-sensitive. The first field whose name equals the unescaped
			// argument is returned.
			foreach (XmlField xmlField in xmlFields)
			{
				if (xmlField.Name == xmlFieldName)
					return xmlField;
			}
			throw new KeyNotFoundException(String.Format(Resources.XmlFieldNotFound, xmlFieldName));
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// Returns a newly opened workflow connection that the caller owns. Every caller in this
		/// class disposes it with a using block. The connection is opened with the configured
		/// credentials and then switched to the HTTP caller's name when the two differ.
		/// </summary>
		private W3cxb.Connection GetWorkflowClient()
		{
			GC.KeepAlive(ODataContext.Current.IsNagivationService);
			// An unauthenticated request is let through only when its identity counts as a claims
			// identity under IsClaimsIdentity. Any other case gets a 401 status and an
			// UnauthorizedAccessException, which callers rethrow untouched.
			if (HttpContext.Current == null
				|| HttpContext.Current.User == null
				|| HttpContext.Current.User.Identity == null
				|| !HttpContext.Current.User.Identity.IsAuthenticated)
			{
				if (!IsClaimsIdentity(HttpContext.Current.User.Identity))
				{
					// Inside a WCF web operation the status goes on the outgoing WCF response.
					// Otherwise it is set on the ASP.NET response directly.
					if (WebOperationContext.Current != null)
						WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
					else
						HttpContext.Current.Response.StatusCode = 401;
					throw new UnauthorizedAccessException();
				}
			}

			// The server address and base credentials come from the "WorkflowServer" connection
			// string in web.config.
			W3cxb.ConnectionSetup cs = new W3cxb.ConnectionSetup();
			cs.ParseConnectionString(WebConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString);
			W3cxb.Connection conn = new SourceCode.Workflow.Client.Connection();
			conn.Open(cs);
			// The names are compared case-insensitively. For example, an open connection reporting
			// "DOM\svc" and a request from "dom\alice" differ, so the connection impersonates
			// "dom\alice". A request from "dom\SVC" would match and keep the connection as it is.
			if (conn.User == null || String.Compare(conn.User.Name, HttpContext.Current.User.Identity.Name, StringComparison.OrdinalIgnoreCase) != 0)
			{
				// When the thread principal is a claims identity, the opened connection is assumed
				// to carry the caller already, so no impersonation is applied.
				if (!IsClaimsIdentity(Thread.CurrentPrincipal.Identity))	// if this is a claims identity, then we should already be using the correct user
					conn.ImpersonateUser(HttpContext.Current.User.Identity.Name);
			}
			return conn;
		}

		/// <summary>
		/// True only when AuthenticationType equals "Federation", ignoring case, and the identity
		/// is not a WindowsIdentity. A null identity throws ArgumentNullException.
		/// </summary>
		static bool IsClaimsIdentity(System.Security.Principal.IIdentity identity)
		{
			if (identity == null) throw new ArgumentNullException("identity");

			return identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase) && !(identity is System.Security.Principal.WindowsIdentity);
		}

		/// <summary>
		/// Opens the user-role-manager connection on baseApi. The checks run in this order: a
		/// claims principal uses the configured "HostServer" string as is; a basic-auth header
		/// supplies explicit credentials; an authenticated Windows caller is impersonated while the
		/// connection opens. Anything else gets a 401 and an UnauthorizedAccessException.
		/// CreateConnection runs first so that baseApi.Connection exists for every branch.
		/// </summary>
		private void Connect(BaseAPI baseApi)
		{
			baseApi.CreateConnection();

			// If there is a ClaimsPrincipal, then use the REST credentials for the connection
			if (Thread.CurrentPrincipal.GetType().Name == "ClaimsPrincipal")
			{
				baseApi.Connection.Open(WebConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);
				return;
			}

			// If there is a basicauth Authorization header, then use that for the connection.
			string username, password;
			if (ParseBasicAuthHeader(HttpContext.Current, out username, out password))
			{
				string securityLabel = ServicesConfigurationSection.Current.BasicAuthentication.DefaultSecurityLabel;

				// check for security label added to userid
				String[] split = username.Split(new char[] { ':' }, 2);
				if (split.Length == 2)
				{
					securityLabel = split[0];
					username = split[1];
				}

				// Get the realm from the username
				String[] user = username.Split(new char[] { '\\' }, 2);
				var realm = ServicesConfigurationSection.Current.BasicAuthentication.Realm;
				if (user.Length == 2)
				{
					realm = user[0];
					username = user[1];
				}

				// The configured host string is reused for its server settings. Integrated
				// security is switched off and the label, password and realm-qualified user are
				// set explicitly. WindowsDomain is cleared so the domain comes only from UserID.
				var cs = new SCConnectionStringBuilder(WebConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);
				cs.Integrated = false;
				cs.SecurityLabelName = securityLabel;
				cs.WindowsDomain = null;
				cs.Password = password;
				cs.UserID = realm + "\\" + username;

				baseApi.Connection.Open(cs.ConnectionString);
			}
			else
			// Otherwise, if there is a windows identity, do something
			if (HttpContext.Current.User.Identity is System.Security.Principal.WindowsIdentity && HttpContext.Current.User.Identity.IsAuthenticated)
			{
				// The using block undoes the impersonation when it ends, including when Open
				// throws, so the worker thread returns to its own identity.
				using (((System.Security.Principal.WindowsIdentity)(HttpContext.Current.User.Identity)).Impersonate())
				{
					baseApi.Connection.Open(WebConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);
					return;
				}
			}
			else
			{

				// Else, fail the call.
				if (WebOperationContext.Current != null)
					WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
				else
					HttpContext.Current.Response.StatusCode = 401;
				throw new UnauthorizedAccessException();
			}
		}

		/// <summary>
		/// Closes the connection if it is open and then deletes it from the API object. It does
		/// nothing when api or its Connection is null, which lets the task operations call it from
		/// finally blocks whatever state Connect left.
		/// </summary>
		private void DisposeApi(BaseAPI api)
		{
			if (api != null && api.Connection != null)
			{
				if (api.Connection.IsConnected)
					api.Connection.Close();

				// Completely Destroy the Connection
				api.DeleteConnection();
			}
		}

		/// <summary>
		/// Returns true only when the Authorization header holds a Basic value that decodes to a
		/// non-empty user and a non-empty password. Otherwise both outputs stay null or hold
		/// partial values, and the result is false.
		/// </summary>
		static bool ParseBasicAuthHeader(HttpContext context, out string username, out string password)
		{
			username = null;
			password = null;

			// check for "Authorization" header
			if (!context.Request.Headers.AllKeys.Contains("Authorization"))
				return false;

			string authHeader = context.Request.Headers["Authorization"];
			// check for header content
			if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith("Basic") || authHeader.Length < 6)
				return false;

			// retrieve auth header
			var authString = authHeader.Substring(6);
			// decode base64 password
			string idAndPassword = Encoding.UTF8.GetString(Convert.FromBase64String(authString));

			// split out the id & password
			int seperator = idAndPassword.LastIndexOf(':');
			// The split is at the last colon, so the password cannot contain a colon but the user
			// part can. For example, "ab:pw" gives separator 2, user "ab" and password "pw".
			// "a:pw" gives separator 1 and is rejected, as is input with no colon (-1).
			if (seperator <= 1)
				return false;

			username = idAndPassword.Substring(0, seperator);
			password = idAndPassword.Substring(seperator + 1);

			// An empty password is rejected here. For example, "alice:" splits at index 5, leaving
			// password "".
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
				return false;

			return true;
		}

		/// <summary>
		/// Clears all four field-inclusion flags, for navigation results that carry no data or XML
		/// fields.
		/// </summary>
		void ForceNoData()
		{
			ForceData(false, false, false, false);
		}
		/// <summary>
		/// The parameters run in the order process data, process XML, activity data, activity XML.
		/// This differs from the order in which the flags are written, so check the argument
		/// positions at call sites.
		/// </summary>
		void ForceData(Boolean piData, Boolean piXml, Boolean actData, Boolean actXml)
		{
			ODataContext.Current.ForceBoolean("actXmlField", actXml);
			ODataContext.Current.ForceBoolean("piXmlField", piXml);
			ODataContext.Current.ForceBoolean("actDataField", actData);
			ODataContext.Current.ForceBoolean("piDataField", piData);
		}

		#endregion


		#region Core Service
		/// <summary>
		/// For a claims identity the name comes from the workflow server's view of the connection
		/// user. Otherwise it is the HTTP identity name, and a missing user, identity or name gives
		/// a 401.
		/// </summary>
		public string WhoAmI()
		{
			try
			{
				if (IsClaimsIdentity(Thread.CurrentPrincipal.Identity))
					return GetWorkflowClient().User.Name;

				if (HttpContext.Current.User == null || HttpContext.Current.User.Identity == null || string.IsNullOrEmpty(HttpContext.Current.User.Identity.Name))
				{
					WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
					throw new UnauthorizedAccessException();
				}
				return HttpContext.Current.User.Identity.Name;
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}
		#endregion

		#region Identity Service

		public UserCollection SearchUsers(String username, String displayName, String email, String manager)
		{
			var api = new UserRoleManagerServer();

			// Each search argument can be replaced by an optional query value of the same name.
			// This is how GetAllUsers can still be narrowed.
			username = ODataContext.Current.GetOptionalString("username", username);
			displayName = ODataContext.Current.GetOptionalString("displayName", displayName);
			email = ODataContext.Current.GetOptionalString("email", email);
			manager = ODataContext.Current.GetOptionalString("manager", manager);

			try
			{
				Connect(api);
				// Get the relevant properties from the manager:
				IDictionary<string, string> properties = api.QueryUserProperties("K2");

				// The filter gets one entry for every property the manager reports. The five known
				// keys get their argument or null, and unknown keys get null. For example,
				// properties {Name, Email, Dept} with email "a@x" give {Name: username, Email:
				// "a@x", Dept: null}. Because properties is a dictionary, Add never sees a
				// duplicate key.
				var filter = new Dictionary<string, object>();
				if (properties != null)
				{
					foreach (var kvp in properties)
					{
						switch (kvp.Key)
						{
							case "Name":
								filter.Add(kvp.Key, username);
								break;
							case "DisplayName":
								filter.Add(kvp.Key, displayName);
								break;
							case "Description":
								filter.Add(kvp.Key, null);
								break;
							case "Email":
								filter.Add(kvp.Key, email);
								break;
							case "Manager":
								filter.Add(kvp.Key, manager);
								break;
							default:
								filter.Add(kvp.Key, null);
								break;
						}
					}
				}

				IUserCollection users = api.FindUsers(null, filter, "K2");
				var outputCollection = new UserCollection();

				// A null result yields an empty collection, and AlterResponseCollection is then
				// skipped. Null entries inside a non-null result are dropped.
				if (users != null)
				{
					foreach (IUser user in users)
					{
						if (user != null)
						{
							outputCollection.Add(DataContracts.User.FromApi(user));
						}
					}

					ODataContext.Current.AlterResponseCollection(outputCollection);
				}

				return outputCollection;
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
			finally
			{
				// Unlike DisposeApi, this cleanup also calls Dispose on the connection before
				// deleting it.
				if (api != null && api.Connection != null)
				{
					if (api.Connection.IsConnected)
						api.Connection.Close();

					api.Connection.Dispose();

					// Completely Destroy the Connection
					api.DeleteConnection();
				}
			}
		}

		/// <summary>
		/// Passes no criteria, but SearchUsers still reads username, displayName, email and manager
		/// from the request, so query options can narrow the list.
		/// </summary>
		public UserCollection GetAllUsers()
		{
			return this.SearchUsers(null, null, null, null);
		}

		public DataContracts.User GetUser(String fqn)
		{
			// An empty or null name fails before any connection is opened.
			if (String.IsNullOrEmpty(fqn))
				throw Helpers.CreateFailure(new ArgumentNullException("fqn"));

			fqn = Helpers.Unescape(fqn);

			var api = new UserRoleManagerServer();

			try
			{
				Connect(api);
				// Get the relevant properties from the manager:
				IDictionary<string, string> properties = api.QueryUserProperties("K2");

				var filter = new Dictionary<string, object>();
				filter.Add("UserID", fqn);
				if (properties != null)
				{
					foreach (var kvp in properties)
					{

						filter.Add(kvp.Key, null);

					}
				}

				IUser user = api.GetUser(fqn, null);
				// An unknown user returns null rather than raising a failure.
				if (user == null)
					return null;

				return DataContracts.User.FromApi(user);
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
			finally
			{
				if (api != null && api.Connection != null)
				{
					if (api.Connection.IsConnected)
						api.Connection.Close();

					api.Connection.Dispose();

					// Completely Destroy the Connection
					api.DeleteConnection();
				}
			}
		}


		#endregion
		#region Worklist Service
		public SourceCode.Services.DataContracts.WorklistItemCollection OpenWorklist(Boolean actDataField, Boolean actXmlField, Boolean piDataField, Boolean piXmlField)
		{
			// The four inclusion flags are recorded before the connection opens, so they are in
			// place when the API items are converted.
			ODataContext.Current.AddBoolean("actDataField", actDataField);
			ODataContext.Current.AddBoolean("actXmlField", actXmlField);
			ODataContext.Current.AddBoolean("piDataField", piDataField);
			ODataContext.Current.AddBoolean("piXmlField", piXmlField);

			try
			{
				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					// For REST calls, a filterXml query option takes precedence. It is
					// deserialized into criteria, and $skip and $top are then ignored.
					if (ODataContext.Current.IsRestOperation)
					{
						var filterXml = ODataContext.Current.GetOptionalString("filterXml");
						if (!String.IsNullOrEmpty(filterXml))
							return WorklistItemCollection.FromApi(conn.OpenWorklist(Criteria.Deserialize(filterXml).ToApi()));
					}

					var skip = ODataContext.Current.Skip;
					// A $top of 0 falls back to the configured MaxWorklistItems. For example, no
					// $top, no $skip and a maximum of 100 give Count 100 and StartIndex 0, while
					// $skip=20&$top=10 gives Count 10 and StartIndex 20.
					var top = ODataContext.Current.Top == 0 ? ServicesConfigurationSection.Current.Inclusions.MaxWorklistItems : ODataContext.Current.Top;

					// The unpaged worklist is requested only when $skip is 0 and both $top and the
					// configured maximum are 0.
					if (skip == 0 && top == 0)
						return WorklistItemCollection.FromApi(conn.OpenWorklist());

					var criteria = new W3cxb.WorklistCriteria();

					criteria.Count = (int)top;
					criteria.StartIndex = (int)skip;

					return WorklistItemCollection.FromApi(conn.OpenWorklist(criteria));
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}

		public DataContracts.WorklistItemCollection OpenWorklistFiltered(DataContracts.Filter.Criteria filter, Boolean actDataField, Boolean actXmlField, Boolean piDataField, Boolean piXmlField)
		{
			ODataContext.Current.AddBoolean("actDataField", actDataField);
			ODataContext.Current.AddBoolean("actXmlField", actXmlField);
			ODataContext.Current.AddBoolean("piDataField", piDataField);
			ODataContext.Current.AddBoolean("piXmlField", piXmlField);

			try
			{
				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					// Paging comes only from the supplied criteria. A null filter raises an
					// exception here, which CreateFailure converts.
					W3cxb.WorklistCriteria crit = filter.ToApi();

					return WorklistItemCollection.FromApi(conn.OpenWorklist(crit));
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}

		public DataContracts.WorklistItem OpenWorklistItem(String serialNumber, Boolean allocate, Boolean actDataField, Boolean actXmlField, Boolean piDataField, Boolean piXmlField)
		{
			// Query values named allocate and serialNumber override the arguments.
			allocate = ODataContext.Current.GetBoolean("allocate", allocate);
			serialNumber = ODataContext.Current.GetString("serialNumber", serialNumber);
			ODataContext.Current.AddBoolean("actDataField", actDataField);
			ODataContext.Current.AddBoolean("actXmlField", actXmlField);
			ODataContext.Current.AddBoolean("piDataField", piDataField);
			ODataContext.Current.AddBoolean("piXmlField", piXmlField);

			try
			{

				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					return DataContracts.WorklistItem.FromApi(conn.OpenWorklistItem(serialNumber));
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}

		#endregion
		#region WorklistItem Service



		public void ExecuteActionBySerial(string serialNumber, string action, bool synchronous)
		{
			synchronous = ODataContext.Current.GetBoolean("allocate", synchronous);
			serialNumber = ODataContext.Current.GetString("serialNumber", serialNumber);
			action = ODataContext.Current.GetString("action", action);

			try
			{
				// allowNonBatch is true, so a non-batchable action still runs. The action text can
				// carry any of the prefixes that ExecuteAction recognizes.
				ExecuteAction(serialNumber, action, synchronous, true, null);
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}

		public void ExecuteActionByWorklistItem(DataContracts.WorklistItem item, String action, Boolean synchronous)
		{
			synchronous = ODataContext.Current.GetBoolean("allocate", synchronous);
			action = ODataContext.Current.GetString("action", action);

			try
			{
				// Prepending "A:" forces a plain action. For example, "R:bob" becomes "A:R:bob",
				// loses only the first prefix and runs the action named "R:bob" instead of
				// redirecting. The item's values are copied onto the server item before execution.
				ExecuteAction(item.SerialNumber, "A:" + action, synchronous, true, item);
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}

		/// <summary>
		/// Returns everything after the first colon. For example, "Redirect:dom\bob" gives
		/// "dom\bob". Text without a colon gives IndexOf -1, so the whole string is returned.
		/// </summary>
		static String RemovePrefix(String value)
		{
			int col = value.IndexOf(':');
			return value.Substring(col + 1);
		}

		/// <summary>
		/// Prefixes are matched case-insensitively on an upper-cased copy, while the remainder
		/// keeps its original case. R/REDIRECT, S/SLEEP and D/DELEGATE hand off to the public
		/// operations, each of which opens its own connection. A/ACTION, or no recognized prefix,
		/// names an action. For example, "approve" is looked up as "approve".
		/// </summary>
		void ExecuteAction(String serialNumber, String action, Boolean synchronous, Boolean allowNonBatch, DataContracts.WorklistItem item)
		{
			action = Helpers.Unescape(action);

			String unescAction = action.ToUpperInvariant();
			if (unescAction.StartsWith("A:") || unescAction.StartsWith("ACTION:"))
				action = RemovePrefix(action);
			else if (unescAction.StartsWith("R:") || unescAction.StartsWith("REDIRECT:"))
			{
				RedirectWorklistItem(serialNumber, RemovePrefix(action));
				return;
			}
			else if (unescAction.StartsWith("S:") || unescAction.StartsWith("SLEEP:"))
			{
				SleepWorklistItem(serialNumber, RemovePrefix(action));
				return;
			}
			else if (unescAction.StartsWith("D:") || unescAction.StartsWith("DELEGATE:"))
			{
				DelegateWorklistItem(serialNumber, RemovePrefix(action));
				return;
			}

			using (W3cxb.Connection conn = GetWorkflowClient())
			{
				W3cxb.WorklistItem w3cwli = conn.OpenWorklistItem(serialNumber);
				if (w3cwli == null)
					throw new InvalidOperationException(String.Format(Resources.WliNotFound, serialNumber));

				// The action is looked up by name in the item's Actions. A missing item or action
				// is reported with an InvalidOperationException naming the serial number or
				// action.
				W3cxb.Action w3cact = w3cwli.Actions[action];
				if (w3cact == null)
					throw new InvalidOperationException(String.Format(Resources.WliActNotFound, action));

				// Both callers in this class pass allowNonBatch as true, so the Batchable check
				// does not block them.
				if (w3cact.Batchable || allowNonBatch)
				{
					// The supplied item's values are written onto the server item before Execute,
					// so the action runs against the updated item.
					if (item != null)
						item.ToApi(w3cwli);
					w3cact.Execute(synchronous);
				}
				else
					throw new InvalidOperationException(String.Format(Resources.WliActNotBatchable, action));
			}
		}

		public WorklistItemCollection SearchForWorklistItems(String processFullName, String folio, Boolean actDataField, Boolean actXmlField, Boolean piDataField, Boolean piXmlField)
		{
			ODataContext.Current.AddBoolean("actDataField", actDataField);
			ODataContext.Current.AddBoolean("actXmlField", actXmlField);
			ODataContext.Current.AddBoolean("piDataField", piDataField);
			ODataContext.Current.AddBoolean("piXmlField", piXmlField);

			processFullName = Helpers.Unescape(processFullName);
			folio = Helpers.Unescape(folio);

			try
			{
				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					var skip = ODataContext.Current.Skip;
					var top = ODataContext.Current.Top == 0 ? ServicesConfigurationSection.Current.Inclusions.MaxWorklistItems : ODataContext.Current.Top;

					var criteria = new W3cxb.WorklistCriteria();
					// Count never drops to 0. With no $top and a configured maximum of 0, the page
					// size becomes 1.
					criteria.Count = (int)(top == 0 ? 1 : top);
					criteria.StartIndex = (int)skip;

					// Each filter uses a Like comparison and is added only when non-empty. With
					// both empty, the call returns one page of the whole worklist.
					if (!String.IsNullOrEmpty(processFullName))
				    {
				        criteria.AddFilterField(W3cxb.WCField.ProcessFullName, W3cxb.WCCompare.Like, processFullName);
                    }
					if (!String.IsNullOrEmpty(folio))
					{
                        criteria.AddFilterField(W3cxb.WCField.ProcessFolio, W3cxb.WCCompare.Like, folio);
                    }

					return WorklistItemCollection.FromApi(conn.OpenWorklist(criteria));
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}


		public void SleepWorklistItem(String serialNumber, Object duration)
		{
			try
			{
				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					W3cxb.WorklistItem wli = conn.OpenWorklistItem(serialNumber);
					if (wli == null)
						throw new InvalidOperationException(String.Format(Resources.WliNotFound, serialNumber));

					// A string is read first as an invariant integer number of seconds. Otherwise
					// it is read as an XML date-time. If both fail, ArgumentOutOfRangeException is
					// raised.
					if (duration is String)
					{
						String dstr = (String)duration;
						Int32 val;
						if (!Int32.TryParse(dstr, NumberStyles.Number, CultureInfo.InvariantCulture, out val))
						{
							try
							{
								// A '+' in a query string decodes to a space, so spaces are turned
								// back into '+' to restore a time-zone offset such as "+02:00".
								duration = XmlConvert.ToDateTime(dstr.Replace(" ", "+"));
							}
							catch
							{
								throw new ArgumentOutOfRangeException("duration", Resources.SleepParamInvalid);
							}
						}
						else
							duration = val;
					}

					int durationInt = 0;

					if (duration is DateTime)
					{
						// The target time is compared with now in UTC, and the seconds are
						// truncated toward zero. For example, 90.6 s ahead gives 90, and 0.5 s in
						// the past gives 0.
						TimeSpan diff = ((DateTime)duration).ToUniversalTime() - DateTime.UtcNow;
						durationInt = (int)diff.TotalSeconds;
					}
					else if (duration is Int32)
						durationInt = (int)duration;
					else if (duration is Int64)
						durationInt = (int)(long)duration;
					else
						throw new ArgumentOutOfRangeException("duration", Resources.SleepParamInvalid);

					// Any negative duration calls Sleep(false). Zero or more sleeps the item for
					// that many seconds; for example, -5 takes the Sleep(false) path and 30 sleeps
					// it for 30 s.
					if (durationInt <= -1)
						wli.Sleep(false);
					else
						wli.Sleep(true, durationInt);
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}

		public void RedirectWorklistItem(String serialNumber, String destination)
		{
			try
			{
				destination = Helpers.Unescape(destination);

				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					// The item is opened with the third argument false, the same position the
					// private overload below fills with its allocate flag.
					W3cxb.WorklistItem wli = conn.OpenWorklistItem(serialNumber, null, false);
					if (wli == null)
						throw new InvalidOperationException(String.Format(Resources.WliNotFound, serialNumber));

					wli.Redirect(destination);
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}


		public void DelegateWorklistItem(String serialNumber, String destination)
		{
			try
			{
				destination = Helpers.Unescape(destination);

				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					W3cxb.WorklistItem wli = conn.OpenWorklistItem(serialNumber, null, false);
					if (wli == null)
						throw new InvalidOperationException(String.Format(Resources.WliNotFound, serialNumber));

					W3cxb.Destination dest = new W3cxb.Destination();

					// The delegate receives every action currently on the item as an allowed
					// action, and the destination is typed as a user.
					foreach (W3cxb.Action action in wli.Actions)
					{
						if (action != null)
							dest.AllowedActions.Add(action.Name);
					}

					dest.Name = destination;
					dest.DestinationType = W3cxb.DestinationType.User;

					wli.Delegate(dest);
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}



		}

		public void ReleaseWorklistItem(String serialNumber)
		{
			try
			{
				// This check is inside the try block, so a missing serial number is converted by
				// CreateFailure like any other error.
				if (String.IsNullOrEmpty(serialNumber))
					throw new ArgumentNullException("serialNumber");

				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					W3cxb.WorklistItem wli = conn.OpenWorklistItem(serialNumber, null, false);
					if (wli == null)
						throw new InvalidOperationException(String.Format(Resources.WliNotFound, serialNumber));

					// Only items whose status is Open or Sleep can be released. Any other status
					// gives an InvalidOperationException naming the serial number.
					if (wli.Status != W3cxb.WorklistStatus.Open && wli.Status != W3cxb.WorklistStatus.Sleep)
						throw new InvalidOperationException(String.Format(Resources.WliIncorrectState, serialNumber));

					wli.Release();
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}





		#endregion

		#region Task Service

		/// <summary>
		/// Hands all parsing of the tasks collection over to comms, which will try to complete them all.
		/// </summary>
		public MultipleOperationResult UpdateTasks(UpdateTaskCollection tasks)
		{
			var returnValue = new MultipleOperationResult();
			// A null collection returns an empty result without connecting.
			if (tasks != null)
			{
				try
				{
					// If there are tasks, parse them
					using (W3cxb.Connection conn = GetWorkflowClient())
					{
						// One connection serves every task. The private UpdateTask records each
						// task's own success or failure, so one bad task does not stop the others.
						// Null entries are skipped.
						foreach (UpdateTask task in tasks)
						{
							if (task != null)
								UpdateTask(task, returnValue, conn);
						}
					}
				}
				catch (Exception ex)
				{
					// Only errors outside the per-task handling reach here, such as a connection
					// or authorization failure. They are recorded as a general failure, not
					// thrown.
					returnValue.AddFailure(ex);
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Complete a single task, if it fails, return a Fault.
		/// </summary>
		public void UpdateTask(UpdateTask task)
		{
			try
			{
				var returnValue = new MultipleOperationResult();
				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					UpdateTask(task, returnValue, conn);
					// No need to evaluate custom results, because the entity will be inserted.
					if (returnValue.Failures != null && returnValue.Failures.Count > 0)
						throw new FaultException<Failure>(returnValue.Failures[0], new FaultReason(returnValue.Failures[0].Message));
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (FaultException<Failure>)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}

		/// <summary>
		/// The first two characters select the operation and the rest is its argument. For example,
		/// "a:Approve" gives "a:" and "Approve", and "rl" gives "rl" and "". Codes are
		/// case-sensitive, so "A:x" reaches the default case. Any exception, including Substring's
		/// on an action shorter than two characters, is recorded against the task's ID.
		/// </summary>
		void UpdateTask(UpdateTask task, MultipleOperationResult result, W3cxb.Connection connection)
		{
			try
			{
				String arg = task.Action.Substring(2);
				String act = task.Action.Substring(0, 2);
				switch (act)
				{
					case "a:":
						{
							W3cxb.WorklistItem wli = OpenWorklistItem(task, result, connection);
							if (wli == null)
								return;

							task.Task.ToApi(wli);
							W3cxb.Action wliAction = wli.Actions[arg];
							wliAction.Execute();
							result.AddSuccess(task.ID);
						}
						return;
					case "r:":
						{
							// Redirect and delegate open the item without allocation. Action,
							// sleep and release go through the overload that allocates.
							W3cxb.WorklistItem wli = OpenWorklistItem(task, result, connection, false);
							if (wli == null)
								return;

							wli.Redirect(arg);
							result.AddSuccess(task.ID);
						}
						return;
					case "d:":
						{
							W3cxb.WorklistItem wli = OpenWorklistItem(task, result, connection, false);
							if (wli == null)
								return;

							W3cxb.Destination dest = new SourceCode.Workflow.Client.Destination();
							foreach (W3cxb.Action a in wli.Actions)
							{
								if (a != null)
									dest.AllowedActions.Add(a.Name);
							}

							dest.Name = arg;
							dest.DestinationType = W3cxb.DestinationType.User;
							wli.Delegate(dest);
							result.AddSuccess(task.ID);
						}
						return;

					case "s:":
						{
							int duration = 0;

							// Try to convert the string to an int.
							if (IsAllDigit(arg))
							{
								duration = XmlConvert.ToInt32(arg);
							}
							else // If this isn't an int, try datetime conversion.
							{
								// Non-numeric text is read as a local date-time. If that time has
								// already passed, the task is counted as a success without
								// touching the item.
								DateTime endSleep = XmlConvert.ToDateTime(arg, XmlDateTimeSerializationMode.Local);
								DateTime now = DateTime.Now;
								if (endSleep > now)
									duration = (int)endSleep.Subtract(now).TotalSeconds;
								else
									// We don't throw, because everyone will treat a reschedule in the past as being a success.
									// When rescheduled in the past, just issue with not executing.
								{
									result.AddSuccess(task.ID);
									return;
								}
							}

							W3cxb.WorklistItem wli = OpenWorklistItem(task, result, connection);
							if (wli != null)
							{
								wli.Sleep(true, duration);
								result.AddSuccess(task.ID);
							}
							else
								result.AddSuccess(task.ID);
						}
						return;

					case "rl":
						{
							W3cxb.WorklistItem wli = OpenWorklistItem(task, result, connection);
							if (wli == null)
								return;

							wli.Release();
							result.AddSuccess(task.ID);
						}
						return;
					default:
						{
							// An unrecognized code is recorded as a failure with the code
							// "not-supported" and status 500.
							result.AddFailure(task.ID, new DataContracts.Failure(Resources.QueryParameterNotSupported, "not-supported", 500));
						}
						return;
				}
			}
			catch (Exception ex)
			{
				result.AddFailure(task.ID, ex);
			}
		}

		/// <summary>
		/// Returns true for an empty string. char.IsDigit accepts any Unicode decimal digit, not
		/// just ASCII 0–9.
		/// </summary>
		static bool IsAllDigit(String data)
		{
			foreach (char c in data)
			{
				if (!Char.IsDigit(c)) return false;
			}
			return true;
		}

		W3cxb.WorklistItem OpenWorklistItem(UpdateTask task, MultipleOperationResult result, W3cxb.Connection connection)
		{
			return OpenWorklistItem(task, result, connection, true);
		}

		/// <summary>
		/// A missing item, or one without Actions, is recorded as a 404 "gone" failure and null is
		/// returned. Callers then stop handling that task, except in the sleep branch.
		/// </summary>
		W3cxb.WorklistItem OpenWorklistItem(UpdateTask task, MultipleOperationResult result, W3cxb.Connection connection, bool allocate)
		{
			var wli = connection.OpenWorklistItem(task.Task.SerialNumber, null, allocate);
			if (wli == null || wli.Actions == null)
			{
				result.AddFailure(task.ID, new DataContracts.Failure(Resources.FailureWLIActioned, "gone", 404));
				return null;
			}
			else
				return wli;
		}

	    public TaskCollection GetTasks(Boolean actDataField, Boolean actXmlField, Boolean piDataField, Boolean piXmlField)
		{
            ODataContext.Current.AddBoolean("actDataField", actDataField);
			ODataContext.Current.AddBoolean("actXmlField", actXmlField);
			ODataContext.Current.AddBoolean("piDataField", piDataField);
			ODataContext.Current.AddBoolean("piXmlField", piXmlField);

			var api = new UserRoleManagerServer();

			try
			{
				// The user-role-manager connection opens before the workflow connection, and the
				// finally block always hands it to DisposeApi. The open API is passed into
				// TaskCollection.FromApi along with the worklist.
				Connect(api);

				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					if (ODataContext.Current.IsRestOperation)
					{
						var filterXml = ODataContext.Current.GetOptionalString("filterXml");
						if (!String.IsNullOrEmpty(filterXml))
							return TaskCollection.FromApi(((W3cxb.Connection)conn).OpenWorklist(Criteria.Deserialize(filterXml).ToApi()), api);
					}

					var skip = ODataContext.Current.Skip;
					// Paging follows the same rules as OpenWorklist: $top of 0 falls back to
					// MaxWorklistItems, and the unpaged list is requested only when $skip and both
					// limits are 0.
					var top = ODataContext.Current.Top == 0 ? ServicesConfigurationSection.Current.Inclusions.MaxWorklistItems : ODataContext.Current.Top;

					if (skip == 0 && top == 0)
						return TaskCollection.FromApi(((W3cxb.Connection)conn).OpenWorklist(), api);

					var criteria = new W3cxb.WorklistCriteria();

					criteria.Count = (int)top;
					criteria.StartIndex = (int)skip;

					return TaskCollection.FromApi(((W3cxb.Connection)conn).OpenWorklist(criteria), api);
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
			finally
			{
				DisposeApi(api);
			}
		}

		public TaskCollection GetTasksFiltered(DataContracts.Filter.Criteria filter, Boolean actDataField, Boolean actXmlField, Boolean piDataField, Boolean piXmlField)
		{
			ODataContext.Current.AddBoolean("actDataField", actDataField);
			ODataContext.Current.AddBoolean("actXmlField", actXmlField);
			ODataContext.Current.AddBoolean("piDataField", piDataField);
			ODataContext.Current.AddBoolean("piXmlField", piXmlField);

			var api = new UserRoleManagerServer();

			try
			{
				Connect(api);

				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					W3cxb.WorklistCriteria crit = filter.ToApi();

					return TaskCollection.FromApi(((W3cxb.Connection)conn).OpenWorklist(crit), api);
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
			finally
			{
				DisposeApi(api);
			}
		}

		public Task GetTask(Boolean allocate, String serialNumber, Boolean actDataField, Boolean actXmlField, Boolean piDataField, Boolean piXmlField)
		{
			// Query values override the serial number and the allocate flag. The item is opened
			// with the fixed second argument shown and the resulting allocate flag.
			serialNumber = ODataContext.Current.GetString("serialNumber", serialNumber);
			allocate = ODataContext.Current.GetBoolean("allocate", allocate);
			ODataContext.Current.AddBoolean("actDataField", actDataField);
			ODataContext.Current.AddBoolean("actXmlField", actXmlField);
			ODataContext.Current.AddBoolean("piDataField", piDataField);
			ODataContext.Current.AddBoolean("piXmlField", piXmlField);

			var api = new UserRoleManagerServer();

			try
			{
				Connect(api);

				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					return DataContracts.Task.FromApi(((W3cxb.Connection)conn).OpenWorklistItem(serialNumber, "ASP", allocate), api);
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
			finally
			{
				DisposeApi(api);
			}
		}
		#endregion

		#region Process Service
		public Int64 StartNewProcessInstanceScalar(String fullName, String folio, Boolean synchronous)
		{
			try
			{
				// Query values override the arguments and are then unescaped.
				fullName = ODataContext.Current.GetString("fullName", fullName);
				folio = ODataContext.Current.GetString("folio", folio);
				synchronous = ODataContext.Current.GetBoolean("synchronous", synchronous);

				fullName = Helpers.Unescape(fullName);
				folio = Helpers.Unescape(folio);

				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					W3cxb.ProcessInstance w3cpi = conn.CreateProcessInstance(fullName);
					// An empty folio is replaced by the server's current local date in long
					// format, so the started instance always has a folio.
					if (!String.IsNullOrEmpty(folio))
						w3cpi.Folio = folio;
					else
						w3cpi.Folio = DateTime.Now.ToLongDateString();
					conn.StartProcessInstance(w3cpi, synchronous);
					return w3cpi.ID;
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}


        public ProcInst StartNewProcessInstance(ProcInst processInstance, Boolean synchronous, Boolean actDataField, Boolean actXmlField, Boolean piDataField, Boolean piXmlField)
        {
            try
			{
				ODataContext.Current.AddBoolean("actDataField", actDataField);
				ODataContext.Current.AddBoolean("actXmlField", actXmlField);
				ODataContext.Current.AddBoolean("piDataField", piDataField);
				ODataContext.Current.AddBoolean("piXmlField", piXmlField);
				synchronous = ODataContext.Current.GetBoolean("synchronous", synchronous);

				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					// The instance is created from the supplied full name. The contract's values
					// are copied onto it before start, and the result is converted from the same
					// API object after StartProcessInstance returns.
					W3cxb.ProcessInstance w3cpi = conn.CreateProcessInstance(processInstance.FullName);
					processInstance.ToApi(w3cpi);
					conn.StartProcessInstance(w3cpi, synchronous);
					return ProcInst.FromApi(w3cpi);
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}

        public ProcInst OpenProcessInstance(String processInstanceId, Boolean piDataField, Boolean piXmlField)
        {
            // Validation happens before the try block, so these failures come straight from
            // CreateFailure. The ID must parse as an invariant Int32; for example, "12a" or an
            // empty string is rejected.
            if (String.IsNullOrEmpty(processInstanceId))
				throw Helpers.CreateFailure(new ArgumentNullException("processInstanceId"));

			int id = 0;
			if (!Int32.TryParse(processInstanceId, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
				throw Helpers.CreateFailure(new ArgumentOutOfRangeException("processInstanceID"));

			try
			{
				// Activity flags are forced off because a process instance carries no activity
				// fields. The process flags follow the arguments.
				ODataContext.Current.ForceBoolean("actDataField", false);
				ODataContext.Current.ForceBoolean("actXmlField", false);
				ODataContext.Current.AddBoolean("piDataField", piDataField);
				ODataContext.Current.AddBoolean("piXmlField", piXmlField);
                using (W3cxb.Connection conn = GetWorkflowClient())
                {
                    return ProcInst.FromApi(conn.OpenProcessInstance(id));
                }
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}

		public void UpdateProcessInstance(ProcInst processInstance)
		{
			try
			{
				using (W3cxb.Connection conn = GetWorkflowClient())
				{
					// The stored instance is opened by the contract's ID, narrowed to int. The
					// contract's values are written over it, and then Update is called.
					W3cxb.ProcessInstance w3cpi = conn.OpenProcessInstance((int)processInstance.ID);
					processInstance.ToApi(w3cpi);
					w3cpi.Update();
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}




		#endregion
		#region WorklistItem Navigation Service

		public SourceCode.Services.DataContracts.Action OpenWorklistItemAction(String serialNumber, String actionName)
		{
			actionName = Helpers.Unescape(actionName);

			// Every navigation operation below reuses the public OpenWorklistItem with allocate
			// false and all flags false. Any ForceData or AddBoolean call comes before it. Here
			// the action name is matched exactly, and a miss is converted through CreateFailure.
			foreach (DataContracts.Action action in OpenWorklistItem(serialNumber, false, false, false, false, false).Actions)
			{
				if (action.Name == actionName)
					return action;
			}

			throw Helpers.CreateFailure(new KeyNotFoundException(String.Format(Resources.ActionNotFound, actionName, serialNumber)));
		}

		public ActionCollection OpenWorklistItemActions(String serialNumber)
		{
			ActionCollection actiona = OpenWorklistItem(serialNumber, false, false, false, false, false).Actions;
			ODataContext.Current.AlterResponseCollection(actiona);
			return actiona;
		}

		public ProcInst OpenWorklistItemProcessInstance(String serialNumber, Boolean piDataField, Boolean piXmlField)
		{
			// Only the process-instance flags come from the arguments. The item's ProcessInstance
			// member is returned.
			ODataContext.Current.AddBoolean("piDataField", piDataField);
			ODataContext.Current.AddBoolean("piXmlField", piXmlField);
			return OpenWorklistItem(serialNumber, false, false, false, false, false).ProcessInstance;
		}

		public DataFieldCollection OpenWorklistItemProcessInstanceDataFields(String serialNumber)
		{
			// Only process-instance data fields are forced on before the item is opened. The
			// collection passes through AlterResponseCollection.
			ForceData(true, false, false, false);
			DataFieldCollection datafields = OpenWorklistItem(serialNumber, false, false, false, false, false).ProcessInstance.DataFields;
			ODataContext.Current.AlterResponseCollection(datafields);
			return datafields;
		}

		public DataField OpenWorklistItemProcessInstanceDataField(String serialNumber, String dataFieldName)
		{
			ForceData(true, false, false, false);
			dataFieldName = Helpers.Unescape(dataFieldName);
			DataFieldCollection dataFields = OpenWorklistItem(serialNumber, false, false, false, false, false).ProcessInstance.DataFields;
			// Exact, case-sensitive name match against the unescaped argument. A miss becomes a
			// CreateFailure fault.
			foreach (DataField dataField in dataFields)
			{
				if (dataField.Name == dataFieldName)
					return dataField;
			}
			throw Helpers.CreateFailure(new KeyNotFoundException(String.Format(Resources.DataFieldNotFound, dataFieldName)));
		}

		public XmlFieldCollection OpenWorklistItemProcessInstanceXmlFields(String serialNumber)
		{
			// Only process-instance XML fields are forced on for this collection.
			ForceData(false, true, false, false);
			XmlFieldCollection xmlFields = OpenWorklistItem(serialNumber, false, false, false, false, false).ProcessInstance.XmlFields;
			ODataContext.Current.AlterResponseCollection(xmlFields);
			return xmlFields;
		}

		public XmlField OpenWorklistItemProcessInstanceXmlField(String serialNumber, String xmlFieldName)
		{
			ForceData(false, true, false, false);
			xmlFieldName = Helpers.Unescape(xmlFieldName);
			XmlFieldCollection xmlFields = OpenWorklistItem(serialNumber, false, false, false, false, false).ProcessInstance.XmlFields;
			foreach (XmlField xmlField in xmlFields)
			{
				if (xmlField.Name == xmlFieldName)
					return xmlField;
			}
			throw Helpers.CreateFailure(new KeyNotFoundException(String.Format(Resources.XmlFieldNotFound, xmlFieldName)));
		}

		public ActivityInstanceDestination OpenWorklistItemActivityInstanceDestination(String serialNumber, Boolean actDataField, Boolean actXmlField)
		{
			// Only the activity flags come from the arguments here. The destination's fields
			// follow them.
			ODataContext.Current.AddBoolean("actDataField", actDataField);
			ODataContext.Current.AddBoolean("actXmlField", actXmlField);
			return OpenWorklistItem(serialNumber, false, false, false, false, false).ActivityInstanceDestination;
		}

		public DataFieldCollection OpenWorklistItemActivityInstanceDestinationDataFields(String serialNumber)
		{
			// Only activity data fields are forced on, then the destination's data fields are
			// returned.
			ForceData(false, false, true, false);
			DataFieldCollection dataFields = OpenWorklistItem(serialNumber, false, false, false, false, false).ActivityInstanceDestination.DataFields;
			ODataContext.Current.AlterResponseCollection(dataFields);
			return dataFields;
		}

		public DataField OpenWorklistItemActivityInstanceDestinationDataField(String serialNumber, String dataFieldName)
		{
			ForceData(false, false, true, false);
			dataFieldName = Helpers.Unescape(dataFieldName);
			DataFieldCollection dataFields = OpenWorklistItem(serialNumber, false, false, false, false, false).ActivityInstanceDestination.DataFields;
			// Exact-name lookup in the destination's data fields. A miss raises a
			// KeyNotFoundException through CreateFailure.
			foreach (DataField dataField in dataFields)
			{
				if (dataField.Name == dataFieldName)
					return dataField;
			}
			throw Helpers.CreateFailure(new KeyNotFoundException(String.Format(Resources.DataFieldNotFound, dataFieldName)));
		}

		public XmlFieldCollection OpenWorklistItemActivityInstanceDestinationXmlFields(String serialNumber)
		{
			// Only activity XML fields are forced on before the item is opened.
			ForceData(false, false, false, true);
			XmlFieldCollection xmlFields = OpenWorklistItem(serialNumber, false, false, false, false, false).ActivityInstanceDestination.XmlFields;
			ODataContext.Current.AlterResponseCollection(xmlFields);
			return xmlFields;
		}

		public XmlField OpenWorklistItemActivityInstanceDestinationXmlField(String serialNumber, String xmlFieldName)
		{
			ForceData(false, false, false, true);
			xmlFieldName = Helpers.Unescape(xmlFieldName);
			XmlFieldCollection xmlFields = OpenWorklistItem(serialNumber, false, false, false, false, false).ActivityInstanceDestination.XmlFields;
			foreach (XmlField xmlField in xmlFields)
			{
				if (xmlField.Name == xmlFieldName)
					return xmlField;
			}
			throw Helpers.CreateFailure(new KeyNotFoundException(String.Format(Resources.XmlFieldNotFound, xmlFieldName)));
		}

		public EventInstance OpenWorklistItemEventInstance(String serialNumber)
		{
			// No field sets are needed for the event instance, so all flags are cleared.
			ForceNoData();
			return OpenWorklistItem(serialNumber, false, false, false, false, false).EventInstance;
		}

		public DestinationCollection OpenWorklistItemDestinations(String serialNumber)
		{
			ForceNoData();
			// The item's DelegatedUsers collection is returned after passing through
			// AlterResponseCollection.
			DestinationCollection destinations = OpenWorklistItem(serialNumber, false, false, false, false, false).DelegatedUsers;
			ODataContext.Current.AlterResponseCollection(destinations);
			return destinations;
		}

		public Destination OpenWorklistItemDestination(String serialNumber, String index)
		{
			int idx = 0;
			// The index must be a non-negative invariant integer. It is checked before the item is
			// opened, so a bad index never contacts the server.
			if (!Int32.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out idx) || idx < 0)
				throw Helpers.CreateFailure(new ArgumentOutOfRangeException("index"));

			ForceNoData();
			DataContracts.WorklistItem wli = OpenWorklistItem(serialNumber, false, false, false, false, false);
			try
			{
				// An index past the end, such as "2" when there are two delegated users, throws
				// from the indexer and is converted by CreateFailure.
				return wli.DelegatedUsers[idx];
			}
			catch (Exception ex)
			{
				throw Helpers.CreateFailure(ex);
			}
		}
		#endregion


	}
}
