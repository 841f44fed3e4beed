/*
 * Authenticates users against an Azure AD tenant and answers user, group and membership queries
 * for a hosting server through a graph client context. The host first calls the IHostableType
 * Init, which stores the static service marshalling and logger and the instance security manager.
 * IAuthenticationProvider.Init and IRoleProvider.Init then parse XML strings into the OAuth
 * resource id, audience, client id and base URL. AuthenticateUser checks that the user exists,
 * gets an access token from the caller's string, the MSAL cache or a username/password request,
 * and validates it against signing certificates read from the tenant's federation metadata. Realm
 * id, OAuth resource and URLs are derived lazily from the OAuth resource id, so they depend on an
 * Init having set it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Security;
using System.Xml;
using System.Xml.Linq;
using System.Security.Claims;
using System.Text;
using System.Runtime.CompilerServices;
using System.IdentityModel.Tokens;
using System.IdentityModel.Metadata;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using SourceCode.Async;
using SourceCode.Azure.ActiveDirectory;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.HostClientAPI;
using SourceCode.Logging;
using SourceCode.Security.OAuth;
using SourceCode.Security.Providers.AzureActiveDirectory.Properties;
using Microsoft.Identity.Client;

namespace SourceCode.Security.Providers.AzureActiveDirectory
{
	/// <summary>
	/// Provider class that can be hosted in EventService and workflow servers.
	/// </summary>
	public sealed class SecurityProvider
		: IHostableSecurityProvider
	{
		/// <summary>
		/// Filled with RealmId by AuthorizationUrl and used as the MSAL authority in
		/// AuthenticateUser.
		/// </summary>
		const string AuthorityUriTemplate = "https://login.microsoftonline.com/{0}/oauth2/authorize";
		/// <summary>
		/// Filled with a tenant id, both by FederationMetadataUrl and directly in
		/// GetTokenValidationParameters.
		/// </summary>
		const string FederationMetadataUriTemplate = "https://login.windows.net/{0}/federationmetadata/2007-06/federationmetadata.xml";
		/// <summary>
		/// Built on first read by AuthorizationUrl and kept afterwards.
		/// </summary>
		string _authorizationUrl;
		string _federationMetadataUrl;

		internal const string MessageSource = "Azure AD Security Provider";
		/// <summary>
		/// Cache for the OAuthResource property, loaded from the OAuth service on first read.
		/// </summary>
		OAuthResource _oAuthResource;
		/// <summary>
		/// Cache for RealmId, read from the OAuth resource unless set through the property.
		/// </summary>
		string _realmId;
		/// <summary>
		/// Set by the IHostableType Init; OAuthToken uses it to get the default server session.
		/// </summary>
		ISecurityManager _securityManager;
		/// <summary>
		/// Static, so it is shared by every instance; all logging helpers dereference it, so they
		/// need the hostable Init to have run first.
		/// </summary>
		static ILogger _logger;
		static IServiceMarshalling _serviceMarshalling;
		/// <summary>
		/// Resolved once from the service marshalling by the OAuthService getter, then shared by
		/// all instances.
		/// </summary>
		static IOAuthService _oAuthService;

		#region IRoleProvider Methods

		public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties)
		{
			// Delegates with null extraData.
			return this.FindGroups(userName, properties, null);
		}

		public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties, string extraData)
		{
			try
			{
				// Each read of AadGraphClientContext builds a new context with a freshly requested
				// token. When that getter returns null, this call throws, and the exception is
				// logged and rethrown.
				return this.AadGraphClientContext.FindGroups(userName, properties, extraData);
			}
			catch (Exception ex)
			{
				this.LogErrorMessage("IRoleProvider.FindGroups()", ex);
				// A bare throw keeps the original stack trace for the caller.
				throw;
			}
		}

		public IGroup GetGroup(string name)
		{
			return this.GetGroup(name, null);
		}

		public IGroup GetGroup(string name, string extraData)
		{
			try
			{
				return this.AadGraphClientContext.GetGroup(name, extraData);
			}
			catch (Exception ex)
			{
				this.LogErrorMessage("IRoleProvider.GetGroup()", ex);
				throw;
			}
		}

		public Dictionary<string, string> QueryGroupProperties()
		{
			// Has no try/catch, so failures reach the caller without being logged here.
			return this.AadGraphClientContext.QueryGroupProperties();
		}
		#endregion

		#region Privates
		/// <summary>
		/// Set from the ClientID element by IAuthenticationProvider.Init and passed to the MSAL
		/// builder.
		/// </summary>
		string ClientID { get; set; }

		/// <summary>
		/// Set from OAuthResourceAudience by IAuthenticationProvider.Init; AuthenticateUser
		/// rewrites it and stores the result back into this property.
		/// </summary>
		string GraphResource { get; set; }

		private string AuthorizationUrl
		{
			get
			{
				// The value is built once from RealmId and then reused, so later changes to
				// RealmId do not reach it.
				if (string.IsNullOrWhiteSpace(this._authorizationUrl))
				{
					this._authorizationUrl = string.Format(SecurityProvider.AuthorityUriTemplate, this.RealmId);
				}

				return this._authorizationUrl;
			}
		}

		private string FederationMetadataUrl
		{
			get
			{
				if (string.IsNullOrWhiteSpace(this._federationMetadataUrl))
				{
					this._federationMetadataUrl = string.Format(SecurityProvider.FederationMetadataUriTemplate, this.RealmId);
				}
				return this._federationMetadataUrl;
			}
		}
		#endregion


		public bool RequiresAuthentication() => false; 

		/// <summary>
		/// Authenticates user using username/password or as a bearer token.
		/// - Does account exist in our tenant
		/// - Acquire args (AADSTS - AzureAD/MicrosoftStoreTenant)
		/// - Acquire a token: clientID/ userName / password / Scopes (GraphResource)
		/// - ValidateToken: AccessToken / results.TenantId / (GraphResource full origin)
		/// </summary>
		/// <param name="userName">UserName@AzureADTenantName.onmicrosoft.com</param>
		/// <param name="password"></param>
		/// <param name="extraData"></param>
		/// <returns></returns>
		public bool AuthenticateUser(string userName, string password, string extraData)
		{
			string accessToken = string.Empty;
			string tenantID = string.Empty;
			// True when extraData is blank or does not start with "bearer" in any letter case;
			// only then does the password check and username/password flow run. For example
			// "bearer xyz" gives false, so the token comes from extraData.
			bool useBearerToken = string.IsNullOrWhiteSpace(extraData) || !extraData.ToLower().StartsWith("bearer");

			// if username is empty log a warning and return - can't do anything with empty username and password
			if (string.IsNullOrWhiteSpace(userName))
			{
				LogWarningMessage(Resources.warning_UsernameEmpty);
				return false;
			}
			// if username has a value, but password does not
			if (useBearerToken && string.IsNullOrWhiteSpace(password)) // AD has the possibility of allowing the blank password
			{
				LogWarningMessage(Resources.warning_PasswordEmpty);
				return false;
			}

			LogDebugMessage("Using bearer token for authentication.");
			// In the password flow this value is overwritten below by the cache lookup or the
			// token request.
			accessToken = extraData?.Replace("bearer ", "");

			// Stays null unless ValidateToken succeeds, so every failure path ends in a false
			// result.
			ClaimsPrincipal principal = null;

			// Try and login the user
			try
			{
				// first check to see if the user exists
				var idService = (IIdentityService)_serviceMarshalling.GetHostedService(typeof(IIdentityService));
				// The user is looked up under this provider's label; an unknown user is only
				// logged, and the method returns false.
				if (idService.GetIdentityFromName(new FQName(this.SecurityLabel, userName), IdentityType.User, null) == null)
				{
					LogErrorMessage(new Exception(string.Format(Resources.error_UserNotFoundInAzureADTenant, userName, RealmId)));
				}
				else
				{
					// https://azure.microsoft.com/en-us/documentation/articles/active-directory-code-samples-dotnet/
					// https://code.msdn.microsoft.com/How-to-authenticate-and-78d2f016/sourcecode?fileId=173471&pathId=1417265758
					// https://github.com/AzureADSamples/NativeClient-DotNet/blob/master/UserProfile.cs
					// https://azure.microsoft.com/en-gb/documentation/articles/active-directory-authentication-libraries/#constructing-authority-urls-for-the-ad-auth-library

					AuthenticationResult results = null;

					// Bearer tokens are validated against the signing keys of the configured tenant
					tenantID = this.RealmId;

					// https://azure.microsoft.com/en-us/documentation/articles/active-directory-administer-domains/#summary
					// https://msdn.microsoft.com/en-gb/library/azure/dn645542.aspx#BKMK_REST_Auth

					// example ./.default (network browser$ resource is a success, $resource is insuccessful)
					// https://graph.microsoft.com/.default/.default
					// https://graph.microsoft/.default
					// https://graph.microsoft.com/.default
					// https://graph.microsoft.com/

					if (GraphResource.EndsWith("/.default", StringComparison.OrdinalIgnoreCase))
					{
						if (Uri.TryCreate(GraphResource, UriKind.Absolute, out var uri) && uri.PathAndQuery != "/" && uri.PathAndQuery != "/.default")
						{
							GraphResource = GraphResource.Substring(0, GraphResource.Length - "/.default".Length);
							LogDebugMessage($"Modified Resource URL: {GraphResource}");
						}
					}
					else
					{
						GraphResource += "/.default";
						LogDebugMessage($"Appended '/.default' to Resource URL: {GraphResource}");
					}

					string[] scopes = new string[] { GraphResource };

					// Builds a public client application for ClientID; the true argument asks MSAL
					// to validate the authority.
					var app = PublicClientApplicationBuilder
						.Create(ClientID)
						.WithAuthority(AuthorizationUrl, true)
						.Build();

					// Runs only in the username/password flow. A silent token from the cache is
					// tried first, and credentials are sent only when that fails.
					if (useBearerToken && !TryGetTokenFromCache(app, userName, scopes, out accessToken, out tenantID))
					{
						LogDebugMessage($"Acquiring token for {userName}...");

						// Request user token from AzureAD
						var securePassword = new NetworkCredential("", password).SecurePassword;

						// Credential failures throw from MSAL; the catch below logs them and the
						// method returns false.
						results = AsyncHelper.RunSync(() => app
							.AcquireTokenByUsernamePassword(scopes, userName, securePassword)
							.ExecuteAsync());

						// Display access token results
						LogDebugMessage($"User returned: {results?.Account.Username}");
						// With a null result both values stay null, and ValidateToken then logs an
						// empty-token warning and returns null.
						accessToken = results?.AccessToken;
						tenantID = results?.TenantId;
					}

					LogDebugMessage($"ValidateToken(<token>, {tenantID}, {GraphResource})...");
					// The audience passed here may still end in "/.default"; ValidateToken strips
					// that before comparing it with the token's audience.
					principal = ValidateToken(accessToken, tenantID, new string[] { GraphResource });
				}
			}
			catch (Exception ex)
			{
				// Every exception, from the identity lookup, MSAL or token validation, is logged
				// and turned into a false result.
				LogErrorMessage(ex);
			}

			LogDebugMessage($"Principal.Identity.Name = {principal?.Identity?.Name}");

			return (principal != null);
		}

		#region IAuthenticationProvider Methods

		void IAuthenticationProvider.Init(string label, string authInit)
		{
			// The label is set before parsing, so it survives a malformed init string.
			this.SecurityLabel = label;

			_logger.LogDebugMessage(MessageSource, $"IAuthProvider.Init({label}, {authInit}");

			try {
				XDocument doc = XDocument.Parse(authInit);
				var authInitElement = doc.Element("AuthInit");
				
				if (authInitElement != null) {
					// The Guid helper logs a bad format and returns Guid.Empty, which OAuthToken
					// later rejects.
					OAuthResourceId = 
						GetXElementValueAsGuid(authInitElement, "OAuthResourceID", Resources.error_OAuthResourceIdElementNotFound);
					GraphResource = 
						GetXElementValueAsString(authInitElement, "OAuthResourceAudience", Resources.error_OAuthResourceAudienceElmentNotFound);
					ClientID = 
						GetXElementValueAsString(authInitElement, "ClientID", Resources.error_ClientIDElementNotFound);
				}
				else {
					// Caught below like every other parse error, so properties not yet assigned
					// keep their previous values.
					throw new ArgumentNullException(Resources.error_AuthInitElementNotFound);
				}
			}
			catch (Exception ex) {
				// Errors are logged and swallowed, so the host's initialization continues.
				this.LogErrorMessage(GetType().FullName + ": Init()", ex);
				// Do not throw the exception here. We want this to succeed even if there is an error, because this is a singleton object, 
				// and if this one doesn't initialize properly, it will never properly initialize.
			}
		}

		[Obsolete("Use AuthenticateUser method")]
		public string Login(string connectionString)
		{
			throw new NotImplementedException(string.Format(CultureInfo.CurrentCulture
				, "{0}.{1}()"
				, "SecurityProvider"
				, "Login")
			);
		}

		/// <summary>
		/// Throws ArgumentException carrying the resource text when the element is absent, and logs
		/// the value it finds at debug level.
		/// </summary>
		string GetXElementValueAsString(XElement authInitElement, string elementName, string errorResource)
		{
			var element = authInitElement.Element(elementName);
			if (element == null) {
				throw new ArgumentException(errorResource);
			} 
			_logger.LogDebugMessage(MessageSource, $"{elementName}: {element.Value}");
			return element.Value;
		}
		
		Guid GetXElementValueAsGuid(XElement authInitElement, string elementName, string errorResource)
		{
			string elementValue = GetXElementValueAsString(authInitElement, elementName, errorResource);
			var OAuthResourceId = Guid.Empty;

			// TryParse leaves Guid.Empty in the out value on failure, and that is what gets
			// returned.
			if (!Guid.TryParse(elementValue, out OAuthResourceId))
			{
				_logger.LogInfoMessage(MessageSource, $"{elementName}: Invalid GUID");
			}

			return OAuthResourceId;
		}

		/// <summary>
		/// Returns null only for a blank token. Read, metadata and validation failures throw to the
		/// caller, and AuthenticateUser catches them.
		/// </summary>
		private ClaimsPrincipal ValidateToken(string jwtToken, string tenantId, string[] allowedAudiences)
		{
			// Validate null or empty JWT token
			if (string.IsNullOrWhiteSpace(jwtToken))
			{
				LogWarningMessage(Resources.warning_TokenIsEmpty);
				return null;
			}

			var tokenHandler = new JwtSecurityTokenHandler();
			// The parsed result is discarded, so a malformed token string throws here, before any
			// metadata is downloaded.
			tokenHandler.ReadToken(jwtToken);

			allowedAudiences = allowedAudiences.Select(a =>
				a.EndsWith("/.default", StringComparison.OrdinalIgnoreCase)
				? a.Substring(0, a.Length - "/.default".Length)
				: a).ToArray();

			// Create validation parameters containing allowed audiences and signing keys from required STS's metadata
			var validationParameters = GetTokenValidationParameters(tenantId, allowedAudiences);

			// Now, validate token
			SecurityToken validToken;
			// JwtSecurityTokenHandler throws when audience, issuer, signature or lifetime checks
			// fail, and returns the principal on success.
			return tokenHandler.ValidateToken(jwtToken, validationParameters, out validToken);
		}

		private TokenValidationParameters GetTokenValidationParameters(string tenantId, string[] allowedAudiences)
		{
			// The metadata is downloaded again on every validation; no copy is kept between calls.
			string tenantMetadataAddress = string.Format(FederationMetadataUriTemplate, tenantId);
			var entityDescriptor = GetEntityDescriptor(tenantMetadataAddress);
			var signingCerts = ReadSigningCertsFromMetadata(entityDescriptor);
			return new TokenValidationParameters
			{
				ValidAudiences = allowedAudiences,
				ValidIssuer = entityDescriptor?.EntityId?.Id,
				IssuerSigningTokens = signingCerts
			};
		}

		private EntityDescriptor GetEntityDescriptor(string metadataAddress)
		{
			var serializer = new MetadataSerializer
			{
				CertificateValidationMode = X509CertificateValidationMode.None
			};
			// XmlReader.Create fetches the document from the address, and the serializer parses it
			// into an EntityDescriptor.
			return (EntityDescriptor)serializer.ReadMetadata(XmlReader.Create(metadataAddress));
		}

		private List<X509SecurityToken> ReadSigningCertsFromMetadata(EntityDescriptor entityDescriptor)
		{
			var tokens = new List<X509SecurityToken>();
			// First() throws InvalidOperationException when the metadata has no
			// SecurityTokenServiceDescriptor; the else branch covers a descriptor that has no
			// keys.
			var stsd = entityDescriptor.RoleDescriptors.OfType<SecurityTokenServiceDescriptor>().First();
			if (stsd?.Keys != null)
			{
				// Keeps keys marked for signing or with no use. Each kept key must hold an X509
				// raw-data clause, or First() throws when the query runs.
				var clauses = stsd.Keys.Where(key =>
						key.KeyInfo != null
						&& (key.Use == KeyType.Signing || key.Use == KeyType.Unspecified))
					.Select(key => key.KeyInfo.OfType<X509RawDataKeyIdentifierClause>().First());

				// The deferred query runs here, turning each clause's raw bytes into an X509
				// signing token.
				tokens.AddRange(clauses.Select(clause => new X509SecurityToken(new X509Certificate2(clause.GetX509RawData()))));
			}
			else
			{
				throw new InvalidOperationException(Resources.error_MissingRoleDescriptor);
			}

			return tokens;
		}

		#endregion

		#region IRoleProvider Methods

		public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties, string extraData)
		{
			// extraData is ignored.
			return this.FindUsers(groupName, properties);
		}

		public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties)
		{
			try
			{
				return this.AadGraphClientContext.FindUsers(groupName, properties);
			}
			catch (Exception ex)
			{
				this.LogErrorMessage("IRoleProvider.FindUsers()", ex);
				throw;
			}
		}

		public IUser GetUser(string name)
		{
			return this.GetUser(name, null);
		}

		public IUser GetUser(string name, string extraData)
		{
			try
			{
				return this.AadGraphClientContext.GetUser(name, extraData);
			}
			catch (Exception ex)
			{
				this.LogErrorMessage("IRoleProvider.GetUser()", ex);
				throw;
			}
		}

		public Dictionary<string, string> QueryUserProperties()
		{
			// Like QueryGroupProperties, errors propagate without being logged here.
			return this.AadGraphClientContext.QueryUserProperties();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the AAD graph client context.
		/// </summary>
		public AADGraphClientContext AadGraphClientContext
		{
			get
			{
				try
				{
					// A new context and a new token request are made on every read. An
					// ArgumentNullException, which OAuthToken throws when the resource id is
					// empty, yields null; other exceptions propagate.
					return new AADGraphClientContext(OAuthToken.AccessToken, SecurityLabel, BaseUrl);
				}
				catch (ArgumentNullException)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Assigned by either Init method, whichever runs.
		/// </summary>
		public string SecurityLabel { get; private set; }
		/// <summary>
		/// Set only from the optional GraphClientBaseUrl element in the role init string; otherwise
		/// it stays null.
		/// </summary>
		public string BaseUrl { get; private set; }

		/// <summary>
		/// Gets the OAuth token.
		/// </summary>
		/// <value>The OAuth token.</value>
		public OAuthToken OAuthToken
		{
			get
			{
				// Precondition: one of the Init methods must have stored a non-empty resource id.
				// AadGraphClientContext turns this exception into a null context.
				if (this.OAuthResourceId == Guid.Empty)
				{
					throw new ArgumentNullException(Resources.error_OAuthResourceNull);
				}

				try
				{
					// The token is requested for the server's default session using the stored
					// resource id and audience.
					return this.OAuthService.GetOAuthTokenBySession(_securityManager.GetDefaultServerSession(), this.OAuthResourceId, this.OAuthResourceAudience, false);
				}
				catch (Exception e)
				{
					_logger.LogErrorMessage(MessageSource, e.Message);
					throw;
				}
			}
		}

		/// <summary>
		/// Gets the tenant portion of the OAuth resource.
		/// </summary>
		/// <value>The tenant portion of the OAuth resource.</value>
		public string RealmId
		{
			get
			{
				if (string.IsNullOrEmpty(_realmId))
				{
					// Derived from the resource's "entity_id" token value on first read; an
					// explicit set skips this lookup.
					_realmId = this.OAuthResource.TokenValues["entity_id"].Value;
				}

				return _realmId;
			}
			set { _realmId = value; }
		}
		#region Privates

		/// <summary>
		/// Gets or sets the OAuth service.
		/// </summary>
		/// <value>The OAuth service.</value>
		public IOAuthService OAuthService
		{
			get
			{
				// The service is resolved once, and the static field shares it across instances.
				if (_oAuthService == null)
				{
					_oAuthService = (IOAuthService)_serviceMarshalling.GetHostedService(typeof(IOAuthService));
				}

				return _oAuthService;
			}
			set
			{
				_oAuthService = value;
			}
		}

		/// <summary>
		/// Gets the OAuth resource.
		/// </summary>
		/// <value>The OAuth resource.</value>
		public  OAuthResource OAuthResource
		{
			get
			{
				if (_oAuthResource == null)
				{
					// The lookup result is cached per instance, keyed on the resource id current
					// at first read.
					_oAuthResource = this.OAuthService.GetOAuthResource(this.OAuthResourceId);
				}
				return _oAuthResource;
			}
			set
			{
				_oAuthResource = value;
			}
		}

		/// <summary>
		/// Gets or sets the OAuth resource id.
		/// </summary>
		/// <value>The OAuth resource id.</value>
		public Guid OAuthResourceId { get; set; }

		/// <summary>
		/// Gets or sets the OAuth resource value.
		/// </summary>
		/// <value>The OAuth resource value.</value>
		public string OAuthResourceAudience { get; set; }
		#endregion
		#endregion

		/// <summary>
		/// Formats provided string to the provider's format. In this case UPN.
		/// </summary>
		/// <param name="name">
		/// Example: {DOMAIN}\{Name}
		/// </param>
		/// <returns>Example: {Name}@{Domain}</returns>
		public string FormatItemName(string name)
		{
			// Conversion from a domain-style name to a UPN is done by Common.ParseUpn.
			return Common.ParseUpn(name);
		}

		#region IHostableMethods Methods

		void IHostableType.Unload()
		{
			// Only logs; the static logger, marshalling and OAuth service stay in place.
			_logger.LogDebugMessage(MessageSource, "IHostableType.Unload()");
		}

		public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
		{
			try
			{
				// Stored first because the logger below is resolved through it.
				_serviceMarshalling = serviceMarshalling;
				// The security manager context is taken from the server marshalling and kept for
				// later session lookups in OAuthToken.
				_securityManager = serverMarshalling.GetSecurityManagerContext();
				_logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));

				_logger.LogDebugMessage(MessageSource, "IHostableType.Init()");
			}
			catch (Exception ex)
			{
				this.LogErrorMessage("IHostableType.Init()", ex);
			}
		}

		#endregion

		#region IRoleProvider Methods

		void IRoleProvider.Init(string label, string roleInit)
		{
			this.SecurityLabel = label;

			try {
				// Parsed separately from the authentication init. A bad GUID here throws from
				// Guid.Parse and is logged, whereas the authentication init quietly stores
				// Guid.Empty.
				XDocument doc = XDocument.Parse(roleInit);
				XElement rolesElement = doc.Element("RoleInit");

				if (rolesElement != null) {
					XElement odataId = rolesElement.Element("OAuthResourceID");
					if (odataId != null) {
						this.OAuthResourceId = Guid.Parse(odataId.Value);
					}
					else {
						throw new ArgumentNullException(Resources.error_OAuthResourceIdElementNotFound);
					}

					XElement odataAudience = rolesElement.Element("OAuthResourceAudience");
					if (odataAudience != null) {
						this.OAuthResourceAudience = odataAudience.Value;
					}
					else {
						throw new ArgumentException(Resources.error_OAuthResourceAudienceElmentNotFound);
					}

					XElement baseUrl = rolesElement.Element("GraphClientBaseUrl");
					// Optional; when it is absent, BaseUrl keeps its current value.
					if (baseUrl != null) {
						this.BaseUrl = baseUrl.Value;
					}

				}
				else {
					throw new ArgumentNullException(Resources.error_RoleInitElementNotFound);
				}
			}
			catch (Exception ex) {
				// Failures are logged without rethrowing, so the host continues.
				this.LogErrorMessage(GetType().FullName + ": Init()", ex);
				// Do not throw the exception here. We want this to succeed even if there is an error, because this is a singleton object, 
				// and if this one doesn't initialize properly, it will never properly initialize.
			}
		}
		#endregion

		/// <summary>
		/// Resolves contents of the queue into its member pairs.
		/// </summary>
		/// <param name="data">The data.  Value of the <see cref="Queue"/> activity's display name property.</param>
		/// <returns>The resolved queue.</returns>
		public ArrayList ResolveQueue(string data)
		{
			return new ArrayList();
		}
		#region Helper Methods

		/// <summary>
		/// Logs the error message.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="ex">The ex.</param>
		void LogErrorMessage(string source, Exception ex)
		{
			var errorMsg = new StringBuilder();
			Exception innerEx = ex.InnerException;
			// The message chain is joined with newlines, for example outer "A" with inner "B"
			// gives "A" and "B" on separate lines, and the provider context follows.
			errorMsg.Append(ex.Message);

			while (innerEx != null) {
				errorMsg.Append(Environment.NewLine);
				errorMsg.Append(innerEx.Message);
				innerEx = innerEx.InnerException;
			}

			AppendProviderContext(errorMsg);

			_logger.LogErrorMessage(source, errorMsg.ToString());
		}

		private void AppendProviderContext(StringBuilder errorMsg)
		{
			errorMsg.Append(Environment.NewLine);
			errorMsg.AppendLine("SecurityProvider Context:");
			errorMsg.AppendLine($"\tLabel: {this.SecurityLabel}");
			errorMsg.AppendLine($"\tOAuthResourceId: {this.OAuthResourceId}");
			errorMsg.AppendLine($"\tOAuthAudience: {this.OAuthResourceAudience}");
			// Reading AadGraphClientContext builds a context and requests a token, so logging an
			// error also performs a token request; a null context leaves the URL blank.
			errorMsg.AppendLine($"\tGraphClientBaseUrl: {this.AadGraphClientContext?.BaseUrl}");
		}

		/// <summary>
		/// Logs the error message.
		/// </summary>
		/// <param name="ex">The ex.</param>
		/// <param name="source">The source.</param>
		/// <param name="sourcePath">The source path.</param>
		void LogErrorMessage(Exception ex, [CallerMemberName] string source = "", [CallerFilePath] string sourcePath = "")
		{
			// The compile-time file path and member name form the source. For example,
			// AuthenticateUser in this file gives
			// "SecurityProvider.IHostableMethods.AuthenticateUser".
			string message_src = Path.GetFileNameWithoutExtension(sourcePath) + "." + source;

			LogErrorMessage(message_src, ex);
		}

		/// <summary>
		/// Logs the warning message.
		/// </summary>
		/// <param name="errorMessage">The error message.</param>
		/// <param name="source">The source.</param>
		/// <param name="sourcePath">The source path.</param>
		private static void LogWarningMessage(string errorMessage, [CallerMemberName] string source = "", [CallerFilePath] string sourcePath = "")
		{
			// Static and uses the same source format; it needs _logger to be set.
			string message_src = Path.GetFileNameWithoutExtension(sourcePath) + "." + source;

			_logger.LogWarningMessage(message_src, errorMessage);
		}

		/// <summary>
		/// Logs the info message.
		/// </summary>
		/// <param name="infoMessage">The info message.</param>
		/// <param name="source">The source.</param>
		/// <param name="sourcePath">The source path.</param>
		private static void LogInfoMessage(string infoMessage, [CallerMemberName] string source = "", [CallerFilePath] string sourcePath = "")
		{
			string message_src = Path.GetFileNameWithoutExtension(sourcePath) + "." + source;

			_logger.LogInfoMessage(message_src, infoMessage);
		}

		/// <summary>
		/// Logs the debug message.
		/// </summary>
		/// <param name="debugMessage">The debug message.</param>
		/// <param name="source">The source.</param>
		/// <param name="sourcePath">The source path.</param>
		private static void LogDebugMessage(string debugMessage, [CallerMemberName] string source = "", [CallerFilePath] string sourcePath = "")
		{
			string message_src = Path.GetFileNameWithoutExtension(sourcePath) + "." + source;

			_logger.LogDebugMessage(message_src, debugMessage);
		}

		#endregion

		#region IIdentityProvider Methods
		/// <summary>
		/// Return a map of identities to their immediate containers.
		/// </summary>
		/// <param name="identities">The identities for which containers are required.</param>
		/// <returns>
		/// A map of the identities to a collection containers.
		/// </returns>
		/// <example>
		/// A map of a user to a collection of roles that they belong to.
		/// </example>
		public IDictionary<IdentityReference, ICollection<IdentityData>> GetContainers(IEnumerable<IdentityReference> identities)
		{
			// Every identity gets an entry, and types other than user and group map to an empty
			// list. A repeated identity makes Dictionary.Add throw.
			IDictionary<IdentityReference, ICollection<IdentityData>> results = new Dictionary<IdentityReference, ICollection<IdentityData>>();

			foreach (IdentityReference identity in identities)
			{
				ICollection<IdentityData> containers = new List<IdentityData>();

				if (identity.Type == IdentityType.User)
				{
					// Containers are looked up by full name, and each result is labelled with the
					// queried identity's label.
					foreach (IGroup group in this.AadGraphClientContext.GetUserContainers(identity.FullyQualifiedName.FullName))
					{
						containers.Add(new IdentityData(new FQName(identity.FullyQualifiedName.Label, group.GroupName), IdentityType.Group, group.Properties));
					}
				}
				else if (identity.Type == IdentityType.Group)
				{
					foreach (IGroup group in this.AadGraphClientContext.GetGroupContainers(identity.FullyQualifiedName.FullName))
					{
						containers.Add(new IdentityData(new FQName(identity.FullyQualifiedName.Label, group.GroupName), IdentityType.Group, group.Properties));
					}
				}

				results.Add(identity, containers);
			}

			return results;
		}

		/// <summary>
		/// Return a map of identities to their immediate members.
		/// </summary>
		/// <param name="identities">The identities for which members are required.</param>
		/// <returns>
		/// A map of the identities to a collection of their immediate members.
		/// </returns>
		/// <example>
		/// A map of a role to a collection of users who belong to the role.
		/// </example>
		public IDictionary<IdentityReference, ICollection<IdentityData>> GetMembers(IEnumerable<IdentityReference> identities)
		{
			IDictionary<IdentityReference, ICollection<IdentityData>> results = new Dictionary<IdentityReference, ICollection<IdentityData>>();
			// One empty property filter is shared by all lookups in the loop.
			IDictionary<string, object> properties = new Dictionary<string, object>();
			foreach (IdentityReference identity in identities)
			{
				ICollection<IdentityData> containers = new List<IdentityData>();

				if (identity.Type == IdentityType.Group)
				{
					// Members are looked up by the short Name, whereas GetContainers uses
					// FullName. Only groups are expanded; users map to an empty list.
					foreach (IUser user in this.AadGraphClientContext.FindUsers(identity.FullyQualifiedName.Name, properties))
					{
						containers.Add(new IdentityData(new FQName(identity.FullyQualifiedName.Label, user.UserName), IdentityType.User, user.Properties));
					}
				}

				results.Add(identity, containers);
			}
			return results;
		}
		#endregion

		private bool TryGetTokenFromCache(IPublicClientApplication app, string userName, string[] scopes, out string accessToken, out string tenantID)
		{
			// Nulls are set first, so every false return leaves both out values null.
			accessToken = null;
			tenantID = null;

			try
			{
				var accounts = AsyncHelper.RunSync(() => app.GetAccountsAsync());
				var userAccount = accounts.FirstOrDefault(
					account => account.Username.Equals(userName, StringComparison.OrdinalIgnoreCase));

				if (userAccount == null)
					return false;

				var results = AsyncHelper.RunSync(() => app
					.AcquireTokenSilent(scopes, userAccount).ExecuteAsync());

				accessToken = results.AccessToken;
				// The tenant comes from the account's home account id rather than from the
				// configured realm.
				tenantID = results.Account.HomeAccountId.TenantId;

				// Succeeds only when both values are present; otherwise the caller falls back to
				// the username/password request.
				return (accessToken != null) && (tenantID != null);
			}
			catch (MsalUiRequiredException)
			{
				// MSAL throws this when no silent token is possible, such as when consent or a new
				// sign-in is needed.
				return false;
			}
			catch (Exception)
			{
				// Any other failure is also treated as a cache miss, so the caller falls back to
				// the password flow.
				return false;
			}
		}
	}
}
