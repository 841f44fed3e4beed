using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SourceCode.SharePoint.WebServices;
using System.Net;
using System.Web.Services.Protocols;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Workflow.Common.Authentication;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk;
using System.ServiceModel.Description;
using System.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Security.Principal;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using AuthenticationMode = SourceCode.SmartObjects.Services.ServiceSDK.Types.AuthenticationMode;

namespace SourceCode.SmartObjects.CRM5Functions
{
	/// <summary>
	/// Static helpers that resolve CRM organizations and endpoints, build authenticated CRM service
	/// proxies and read the credentials configured on a service instance.
	/// </summary>
	internal class Utils
	{
		#region Private static fields

		static Version _ADALAsmVersion;

		#endregion

		#region Internal static methods

		/// <summary>
		/// Impersonation and an empty security provider both use the current identity; only
		/// otherwise are the configured user name and password passed on.
		/// </summary>
		internal static CredentialCache GetCredentials(Configuration config, string SharePointSiteURL)
		{
			if (config.Impersonate) return new ADCredentials().GetCredentials(SharePointSiteURL);
			if (config.SecurityProvider == "") return new ADCredentials().GetCredentials(SharePointSiteURL);
			return new ADCredentials().GetCredentials(SharePointSiteURL, config.UserName, config.Password);
		}

		/// <summary>
		/// Adds a slash only when a lacks one: "x" and "y" give "x/y", and "x/" and "y" also give
		/// "x/y". A leading slash on b is kept, so "x/" and "/y" give "x//y".
		/// </summary>
		internal static string CombinePaths(string a, string b)
		{
			string x = a;
			if (!x.EndsWith("/")) x += "/"; x += b;
			return x;
		}

		internal static void GetCertificateForSsl(HttpWebClientProtocol proxy, Configuration configuration)
		{
			ProxyCertification proxyCertification = new ProxyCertification(configuration.ConnectionString);
			proxyCertification.GetCertificateForSsl(proxy);
		}

		/// <summary>
		/// Keeps only the text after the first ";#": "12;#Name" gives "Name" and "1;#a;#b" gives
		/// "a;#b". The test is &gt; 0, so a value that starts with ";#" comes back unchanged.
		/// </summary>
		internal static string ResolveComplexProperty(string s)
		{
			if (s.IndexOf(";#") > 0)
				return s.Substring(s.IndexOf(";#") + 2);
			else
				return s;
		}

		internal static bool IsUserOrLookupField(K2SPField fieldItem)
		{
			// The comparison ignores case because Type is upper-cased before each check.
			if (fieldItem.Type.ToUpper() == "USER" || fieldItem.Type.ToUpper() == "LOOKUP" || fieldItem.Type.ToUpper() == "LOOKUPMULTI")
				return true;
			else
				return false;
		}

		internal static string GetImpersonateGuid(string CRMServerUrl, string OrganizationName, string Domain, string User)
		{
			string strUserId = null;

			try
			{
				IServiceConfiguration<IDiscoveryService> discoveryService;
				discoveryService = ServiceConfigurationFactory.CreateConfiguration<IDiscoveryService>(GetDiscoveryServiceUri(CRMServerUrl));
				var credentials = new ClientCredentials();

				var proxy = new DiscoveryServiceProxy(discoveryService, credentials);

				proxy.Authenticate();

				// Create request objects
				var orgRequest = new RetrieveOrganizationsRequest();

				//Execute Organization request to get org list
				var response = proxy.Execute(orgRequest) as RetrieveOrganizationsResponse;
				OrganizationDetailCollection orgs = response.Details;

				// Find orgination bsed on UniqueName
				OrganizationDetail crmOrg = null;
				// Organizations match on UniqueName with exact, case-sensitive comparison. If
				// several match, the last one wins.
				foreach (var item in orgs)
				{
					if (item.UniqueName == OrganizationName)
						crmOrg = item;
				}

				if (crmOrg == null)
				{
					throw new Exception(Resources.InvalidOrg);
				}
				else
				{

					// Execute Organization Service proxy to get systemuserid
					var serviceConfiguration = ServiceConfigurationFactory.CreateConfiguration<IOrganizationService>(new Uri(crmOrg.Endpoints[EndpointType.OrganizationService]));

					//Get Org Services
					var orgProxy = new OrganizationServiceProxy(serviceConfiguration, credentials);

					// The name is XML-escaped before it goes into the fetch XML, so characters
					// such as quotes or angle brackets cannot break the query.
					string userFullDomainName = Domain + @"\" + User;

					// Calls FetchXml Content to get systemUserId. Replaces [FullDomainName] in settings/Resources to domain/user
					EntityCollection entCol = ((IOrganizationService)orgProxy).RetrieveMultiple(new FetchExpression(Resources.FetchSytemUserId.Replace("[FullDomainName]", System.Security.SecurityElement.Escape(userFullDomainName))));

					// When several users match, the first returned record's id is used. No match
					// throws instead of returning null.
					if (entCol.Entities.Count > 0)
					{
						strUserId = entCol[0].Id.ToString();
					}
					else
					{
						throw new Exception(Resources.InvalidImpersonateUser);
					}
				}
			}
			catch
			{
				throw;
			}
			finally
			{
			}

			return strUserId;
		}

		/// <summary>
		/// Plain concatenation: a server URL that ends in "/" yields
		/// "//XRMServices/2011/Discovery.svc".
		/// </summary>
		internal static Uri GetDiscoveryServiceUri(string serverName)
		{
			var apiEndPoint = "/XRMServices/2011/Discovery.svc";
			return new Uri(string.Format("{0}{1}", serverName, apiEndPoint));
		}

		/// <summary>
		/// Returns an organization service for the named org. The online path goes through the
		/// global discovery Web API; any other URL uses the 2011 SOAP discovery service. A
		/// non-empty userGuid becomes the CallerId, so requests run as that user.
		/// </summary>
		internal static IOrganizationService GetCrmService(string CRMServerUrl, string OrganizationName, string userGuid, string crmAdminDomain, string crmAdminUser, string crmAdminPwd)
		{
			string orgProxyUrl = string.Empty;
			OrganizationServiceProxy orgProxy;

			// A substring match that ignores case, so the global discovery host may appear
			// anywhere in the URL.
			if (CRMServerUrl.IndexOf("https://globaldisco.crm.dynamics.com", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				var instances = GetInstances(crmAdminUser, crmAdminPwd, CRMServerUrl);
				// This check runs after the instances are fetched, so a blank org name still costs
				// a token request and an HTTP call.
				if (string.IsNullOrWhiteSpace(OrganizationName)) { throw new ArgumentNullException("orgUniqueName"); }

				// Validate given organization was found in matching CRM instance.
				if (instances.Count >= 1)
				{
					// Online lookup accepts either the friendly or the unique name, ignoring case;
					// the first match wins.
					var crmOrg = instances.Where(x => string.Compare(x.FriendlyName, OrganizationName, StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(x.UniqueName, OrganizationName, StringComparison.InvariantCultureIgnoreCase) == 0).FirstOrDefault();

					if (crmOrg == null)
					{
						throw new Exception(Resources.InvalidFriendlyOrg);
					}
					else
					{
						orgProxyUrl = crmOrg.ApiUrl + @"/XRMServices/2011/Organization.svc";
					}
				}
				else
				{
					throw new Exception("No CRM instances found with user credentials");
				}
			}
			else
			{
				// Obtain the discovery service proxy for on-premises environment

				// Get the URL to the Discovery Service for the on-premise organization.
				// Pass the Discovery Service URL to be used 
				// by the ServiceConfigurationFactory.
				var discoveryUrl = GetDiscoveryServiceUri(CRMServerUrl);


				IServiceManagement<IDiscoveryService> discoveryManagement;
				discoveryManagement = ServiceConfigurationFactory.CreateManagement<IDiscoveryService>(discoveryUrl);

				// The discovery endpoint reports its authentication type, and the credentials are
				// shaped to fit it.
				var credType = discoveryManagement.AuthenticationType;

				var organizationName = OrganizationName;

				var credentials = GetCredentials(credType, crmAdminUser, crmAdminPwd);

				using (var proxy = GetProxy<IDiscoveryService, DiscoveryServiceProxy>(discoveryManagement, credentials))
				{
					if (proxy != null)
					{
						// get a list of organizations available to a user
						var orgsCollection = DiscoverOrganizations(proxy);

						// On-premises lookup matches only on FriendlyName, unlike the online
						// branch above.
						orgProxyUrl = FindOrganization(organizationName, orgsCollection.ToArray()).Endpoints[EndpointType.OrganizationService];
					}
				}
			}

			orgProxy = null;
			// When no endpoint URL was found, no proxy is built and orgProxy stays null.
			if (!string.IsNullOrWhiteSpace(orgProxyUrl))
			{
				IServiceManagement<IOrganizationService> orgManagement;
				orgManagement = ServiceConfigurationFactory.CreateManagement<IOrganizationService>(new Uri(orgProxyUrl));
				AuthenticationCredentials authCredentials = GetCredentials(orgManagement.AuthenticationType, crmAdminUser, crmAdminPwd);

				orgProxy = GetProxy<IOrganizationService, OrganizationServiceProxy>(orgManagement, authCredentials);
			}

			if (!string.IsNullOrEmpty(userGuid))
			{
				orgProxy.CallerId = new Guid(userGuid);
			}

			return orgProxy;

		}

		/// <summary>
		/// A Lookup or Customer value as the CRM takes it: the record id with the logical name of
		/// the entity the attribute points to, read from the attribute's metadata. Where the
		/// attribute has several targets (a Customer takes account or contact) the first is used.
		/// </summary>
		internal static EntityReference GetLookupReference(IOrganizationService service, string entityName, string attributeName, string id)
		{
			Microsoft.Xrm.Sdk.Messages.RetrieveAttributeRequest request = new Microsoft.Xrm.Sdk.Messages.RetrieveAttributeRequest { EntityLogicalName = entityName, LogicalName = attributeName };
			Microsoft.Xrm.Sdk.Metadata.LookupAttributeMetadata lookup = (Microsoft.Xrm.Sdk.Metadata.LookupAttributeMetadata)((Microsoft.Xrm.Sdk.Messages.RetrieveAttributeResponse)service.Execute(request)).AttributeMetadata;
			return new EntityReference(lookup.Targets[0], new Guid(id));
		}

		/// <summary>
		/// Discovers the organizations that the calling user belongs to.
		/// </summary>
		/// <param name="service">A Discovery service proxy instance.</param>
		/// <returns>Array containing detailed information on each organization that 
		/// the user belongs to.</returns>
		public static OrganizationDetailCollection DiscoverOrganizations(
			IDiscoveryService service)
		{
			// Returns every organization the authenticated caller belongs to, as reported by the
			// discovery service.
			if (service == null) throw new ArgumentNullException("service");
			RetrieveOrganizationsRequest orgRequest = new RetrieveOrganizationsRequest();
			RetrieveOrganizationsResponse orgResponse =
				(RetrieveOrganizationsResponse)service.Execute(orgRequest);

			return orgResponse.Details;
		}

		/// <summary>
		/// Finds a specific organization detail in the array of organization detail
		/// returned from the discovery service.
		/// </summary>
		/// <param name="orgUniqueName">The unique name of the organization to find.</param>
		/// <param name="orgDetails">Array of organization detail returned from the discovery
		/// service.</param>
		/// <returns>Organization details; throws if the organization was not found.</returns>
		/// <seealso cref="DiscoverOrganizations"/>
		public static OrganizationDetail FindOrganization(string orgUniqueName, OrganizationDetail[] orgDetails)
		{
			// Matches FriendlyName ignoring case and takes the first hit. A missing organization
			// throws rather than returning null.
			if (string.IsNullOrWhiteSpace(orgUniqueName)) { throw new ArgumentNullException("orgUniqueName"); }
			if (orgDetails == null) { throw new ArgumentNullException("orgDetails"); }
			OrganizationDetail orgDetail = null;

			foreach (OrganizationDetail detail in orgDetails)
			{
				if (string.Compare(detail.FriendlyName, orgUniqueName, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					orgDetail = detail;
					break;
				}
			}

			if (orgDetail == null)
			{
				throw new Exception(Resources.InvalidFriendlyOrg);
			}

			return orgDetail;
		}

		#endregion

		#region Private methods

		#region Organization service proxy login

		/// <summary>
		/// Creates TProxy through reflection. For Active Directory, the proxy gets the raw
		/// ClientCredentials. Every other type first authenticates against the endpoint, and the
		/// resulting security token is handed to the proxy constructor.
		/// </summary>
		private static TProxy GetProxy<TService, TProxy>(
									IServiceManagement<TService> serviceManagement,
									AuthenticationCredentials authCredentials)
			where TService : class
			where TProxy : ServiceProxy<TService>
		{
			Type classType = typeof(TProxy);

			if (serviceManagement.AuthenticationType !=
				AuthenticationProviderType.ActiveDirectory)
			{
				AuthenticationCredentials credentials = serviceManagement.Authenticate(authCredentials);

				return (TProxy)classType
							.GetConstructor(new Type[] { typeof(IServiceManagement<TService>), typeof(SecurityTokenResponse) })
							.Invoke(new object[] { serviceManagement, credentials.SecurityTokenResponse });
			}
			else
			{
				return (TProxy)classType
							.GetConstructor(new Type[] { typeof(IServiceManagement<TService>), typeof(ClientCredentials) })
							.Invoke(new object[] { serviceManagement, authCredentials.ClientCredentials });
			}
		}

		/// <summary>
		/// For Active Directory, no user name or password is set, so the credentials stay empty.
		/// LiveId also needs device credentials as supporting credentials. Every other type gets
		/// the user name and password.
		/// </summary>
		private static AuthenticationCredentials GetCredentials(AuthenticationProviderType endpointType, string _userName, string _password)
		{
			var authCredentials = new AuthenticationCredentials();

			switch (endpointType)
			{
				case AuthenticationProviderType.ActiveDirectory:
					{
						break;
					}
				case AuthenticationProviderType.LiveId:
					{
						authCredentials.ClientCredentials.UserName.UserName = _userName;
						authCredentials.ClientCredentials.UserName.Password = _password;

						// For Microsoft account federation (i.e. live id),
						// we need to make this call in addition to the above.
						authCredentials.SupportingCredentials = new AuthenticationCredentials();
						authCredentials.SupportingCredentials.ClientCredentials =
							Microsoft.Crm.Services.Utility.DeviceIdManager.LoadOrRegisterDevice();
						break;
					}
				default:
					{
						authCredentials.ClientCredentials.UserName.UserName = _userName;
						authCredentials.ClientCredentials.UserName.Password = _password;
						break;
					}
			}

			return authCredentials;
		}

		private static ClientCredentials GetDeviceCredentials(Uri IssuerURI)
		{
			return Microsoft.Crm.Services.Utility.DeviceIdManager.LoadOrRegisterDevice(IssuerURI);
		}
		#endregion

		#region Get User and Password

		/// <summary>
		/// Fills domain, username and password from the service instance's authentication settings.
		/// Parameters that no branch touches keep the caller's values. A null password together
		/// with a domain and user signals callers to impersonate.
		/// </summary>
		internal static void GetUser(ServiceInstance serviceInstance, ref string domain, ref string username, ref string password)
		{
			ServiceAuthentication serviceAuthentication = null;
			try
			{
				serviceAuthentication = serviceInstance.ServiceConfiguration.ServiceAuthentication;
				if (serviceAuthentication != null)
				{
					// Impersonate a User
					if (serviceAuthentication.AuthenticationMode == AuthenticationMode.Impersonate)
					{
						username = serviceAuthentication.UserName;

						if (username.Contains(@"\"))
						{
							string[] usernameSplit = username.Split(new char[] { '\\' });
							username = usernameSplit[1];
							domain = usernameSplit[0];
						}
						password = serviceAuthentication.Password;
					}
					// Windows
					else if (serviceAuthentication.AuthenticationMode == AuthenticationMode.Windows)
					{
						string securityLabel = serviceAuthentication.UserName.Remove(0, serviceAuthentication.UserName.IndexOf(':') + 1);
						if (securityLabel != "")
						{
							// When the label names the process identity itself, the ref values are
							// left as they came in.
							if (!string.Equals(securityLabel, WindowsIdentity.GetCurrent().Name, StringComparison.OrdinalIgnoreCase))
							{
								//This is for another user, so we'll try to obtain credentials from AD.
								domain = securityLabel.Split(new char[] { '\\' })[0];
								username = securityLabel.Split(new char[] { '\\' })[1];
								// A null password marks the case where the user is looked up and
								// impersonated instead of signed in.
								password = null;
							}
						}
						else
						{
							domain = null;
							username = null;
							password = null;
						}
					}
					// Custom with username
					else if (serviceAuthentication.AuthenticationMode == AuthenticationMode.Static)
					{
						username = serviceAuthentication.UserName;
						password = serviceAuthentication.Password;
					}
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				serviceAuthentication = null;
			}
		}
		#endregion
		#region GetInstances()
		/// <summary>
		/// Lists the online CRM instances visible to the user, using a bearer token for the
		/// discovery resource. This blocks on .Result and allows up to two minutes.
		/// </summary>
		private static List<Instance> GetInstances(string username, string password, string globalDiscoUrl)
		{
			var httpClient = new System.Net.Http.HttpClient
			{
				DefaultRequestHeaders =
				{
					Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", GetAccessToken(username, password, new Uri("https://disco.crm.dynamics.com/api/discovery/")))
				},
				Timeout = new TimeSpan(0, 2, 0),
				BaseAddress = new Uri(globalDiscoUrl),
			};
			var response = httpClient.GetAsync("api/discovery/v2.0/Instances", System.Net.Http.HttpCompletionOption.ResponseHeadersRead).Result;
			if (response.IsSuccessStatusCode)
			{
				//Get the response, convert it from Json and extract the collection of OrganizationDetails
				var jsonResult = Newtonsoft.Json.Linq.JObject.Parse(response.Content.ReadAsStringAsync().Result);
				var instanceArray = (Newtonsoft.Json.Linq.JArray)jsonResult.GetValue("value");
				// An empty "value" array yields an empty list, which the caller turns into an
				// exception.
				if (!instanceArray.HasValues) return new List<Instance>();
				return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Instance>>(instanceArray.ToString());
			}
			else
			{
				// Throw if error on request
				throw new Exception(response.ReasonPhrase);
			}
		}
		#endregion

		#region GetAccessToken()
		/// <summary>
		/// Appends "web" unless the path already ends with it: "/api/discovery/" becomes
		/// "/api/discovery/web", and "/api" becomes "/api/web".
		/// </summary>
		private static UriBuilder GetUriBuilderWithVersion(Uri discoveryServiceUri)
		{
			var uriToBuild = new UriBuilder(discoveryServiceUri);

			//Only append if not already in the uri (non-issuer provided)
			string webAPIPath = "web";
			if (!discoveryServiceUri.AbsolutePath.EndsWith(webAPIPath))
			{
				// Append the Web API resource to the service root URL
				if (discoveryServiceUri.AbsolutePath.EndsWith("/"))
				{
					uriToBuild.Path += webAPIPath;
				}
				else
				{
					uriToBuild.Path += "/" + webAPIPath;
				}
			}

			return new UriBuilder(uriToBuild.Uri);
		}

		private static AuthenticationParameters GetAuthorityFromTargetService(Uri targetServiceUrl)
		{
			AuthenticationParameters result;

			// Check for existence of method from ADAL assemblies. This will throw if not found.
			if (_ADALAsmVersion == null)
			{
				var assembly = Assembly.GetAssembly(typeof(IPlatformParameters));
				if (assembly != null)
				{
					// Save the version of ADAL for future reflection info
					_ADALAsmVersion = assembly.GetName().Version;
				}
			}

			// 5.0.0.0+ Uses the resource and version with an API endpoint URL.
			if (_ADALAsmVersion != null && _ADALAsmVersion >= Version.Parse("5.0.0.0"))
			{
				result = CreateFromUrlAsync(
					targetServiceUrl);
			}
			else
			{ // Prior version 5.0.0.0 uses the resource with API endpoint URL.
				result = CreateFromResourceUrlAsync(
					targetServiceUrl);
			}

			if (_ADALAsmVersion != null && _ADALAsmVersion > Version.Parse("4.0.0.0"))
			{
				// ADAL 5.0.0.0+ doesn't want Authority to have the oauth2/authorize on it.
				result.Authority = result.Authority.Replace("oauth2/authorize", "");
			}

			return result;
		}

		/// <summary>
		/// Invoked through reflection because, depending on the ADAL version, only one of the two
		/// factory methods is present; the task is waited on synchronously.
		/// </summary>
		private static AuthenticationParameters CreateFromResourceUrlAsync(Uri targetServiceUrl)
		{
			var asTask = (Task<AuthenticationParameters>)typeof(AuthenticationParameters)
				.GetMethod("CreateFromResourceUrlAsync")
				.Invoke(null, new object[] { targetServiceUrl });

			return asTask.Result;
		}

		private static AuthenticationParameters CreateFromUrlAsync(Uri targetServiceUrl)
		{
			var asTask = (Task<AuthenticationParameters>)typeof(AuthenticationParameters)
				.GetMethod("CreateFromUrlAsync")
				.Invoke(null, new object[] { targetServiceUrl });

			return asTask.Result;
		}

		private static string clientId = "YOUR_CLIENT_ID";

		/// <summary>
		/// Get OAuth Access Token Helper Method
		/// </summary>
		/// <param name="userName">credential user name</param>
		///<param name="password">credential password</param>
		/// <param name="serviceRoot">uri of the discovery service - used to get active directory authority and resource</param>
		/// <returns>Auth token for user</returns>
		private static string GetAccessToken(string userName, string password, Uri serviceRoot)
		{
			//Part of ADAL for token negotiation

			AuthenticationParameters ap = GetAuthorityFromTargetService(GetUriBuilderWithVersion(serviceRoot).Uri);

			// Passing false turns off authority validation for the discovered authority.
			AuthenticationContext authContext = new AuthenticationContext(ap.Authority, false);
			//UX Client Id - either from most up-to-date client id associatd with dev sdk or a registered client id and reply url with the path to the service.

			//User Credential
			UserCredential userCred = new UserPasswordCredential(userName, password);

			// Acquires a token with the user name and password, blocking until the token request
			// completes.
			AuthenticationResult authResults = authContext.AcquireTokenAsync(ap.Resource, clientId, userCred).Result;

			string accessToken = authResults.AccessToken;
			return accessToken;
		}
		#endregion
		#endregion
	}
	// Simple object to hold data from Instances api
	class Instance
	{
		public string Id { get; set; }

		public string UniqueName { get; set; }

		public string UrlName { get; set; }

		public string FriendlyName { get; set; }

		public int State { get; set; }

		public string Version { get; set; }

		public string Url { get; set; }

		public string ApiUrl { get; set; }

		public DateTime LastUpdated { get; set; }
	}
}
