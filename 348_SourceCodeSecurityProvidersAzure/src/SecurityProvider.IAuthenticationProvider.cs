/*
 * Authenticates users against Azure AD in one of two ways: a username and password exchanged
 * through MSAL for an access token, or a bearer token passed in extraData. The user is accepted
 * only when the token validates against the tenant's federation metadata. AuthenticateUser first
 * checks that the name exists through the host's identity service. In basic mode it then reuses a
 * token from the static cache, keyed by a hash of name and password, or acquires a new one and
 * stores it there. ValidateToken takes the issuer from the downloaded metadata's entity ID and the
 * signing keys from its X.509 certificates. Init reads the label's AuthInit XML and sets the
 * client ID, resource and OAuth resource ID that the rest of the code reads, so it has to run
 * first.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Metadata;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net;
using System.ServiceModel.Security;
using System.Security;
using SourceCode.Async;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Identity.Client;
using SourceCode.Azure.ActiveDirectory;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.OAuth;
using SourceCode.Security.Providers.AzureActiveDirectory.Properties;

namespace SourceCode.Security.Providers.AzureActiveDirectory
{
    public sealed partial class SecurityProvider : IAuthenticationProvider
    {
        /// <summary>
        /// Source name given to the logger by calls that log directly rather than through the
        /// caller-named helpers.
        /// </summary>
        internal const string MessageSource = "Azure AD Security Provider";
        #region Constants

        // The Authority URL that points to the common Microsoft tenant.
        private const string AuthorityUriTemplate = @"https://login.microsoftonline.com/{0}/oauth2/authorize";

        /// <summary>
        /// Tenant federation metadata location; {0} is filled with the realm, or with the tenant ID
        /// that goes with the token.
        /// </summary>
        private const string FederationMetadataUriTemplate =
            "https://login.windows.net/{0}/federationmetadata/2007-06/federationmetadata.xml";

        #endregion Constants

        #region Class Variables

        /// <summary>
        /// Cache behind AuthorizationUrl, filled on first read.
        /// </summary>
        private string _authorizationUrl;

        private string _federationMetadataUrl;

        /// <summary>
        /// Backing field for OAuthResource, loaded on first read from the OAuth service.
        /// </summary>
        private OAuthResource _oAuthResource;

        /// <summary>
        /// Backing field for RealmId; while it is empty, RealmId reads the value from the OAuth
        /// resource.
        /// </summary>
        private string _realmId;

        /// <summary>
        /// Security manager captured in Init; OAuthToken takes the default server session from it.
        /// </summary>
        private ISecurityManager _securityManager;

        // Needed for logging - cannot get with ServiceMarshalling instance
        private static ILogger _logger;

        /// <summary>
        /// Static, so the hosted-service lookup stored by Init is shared by every instance of the
        /// provider.
        /// </summary>
        private static IServiceMarshalling _serviceMarshalling;

        /// <summary>
        /// Static cache for OAuthService, shared by all instances once resolved.
        /// </summary>
        private static IOAuthService _oAuthService;

        #endregion Class Variables

        #region Properties

        /// <summary>
        /// Application (client) ID read from AuthInit; MSAL builds the public client with it.
        /// </summary>
        private string ClientID { get; set; }

        /// <summary>
        /// Resource or scope from the AuthInit OAuthResourceAudience element; AuthenticateUser may
        /// rewrite it, and it also serves as the allowed token audience.
        /// </summary>
        private string GraphResource { get; set; }

        /// <summary>
        /// Authorization endpoint for the realm, formatted once; a later change of RealmId does not
        /// alter it after the first read.
        /// </summary>
        private string AuthorizationUrl
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_authorizationUrl))
                {
                    _authorizationUrl = string.Format(AuthorityUriTemplate, RealmId);
                }

                return _authorizationUrl;
            }
        }

        /// <summary>
        /// Realm's metadata URL, formatted once from RealmId and then cached.
        /// </summary>
        private string FederationMetadataUrl
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_federationMetadataUrl))
                {
                    _federationMetadataUrl = string.Format(FederationMetadataUriTemplate, RealmId);
                }

                return _federationMetadataUrl;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <inheritdoc />
        public bool RequiresAuthentication()
        {
            return false;
        }

        /// <summary>
        /// Returns true only when token validation yields a claims principal. Every failure,
        /// including exceptions from the identity service, MSAL or validation, is logged and
        /// becomes false. Basic mode is used when extraData is empty or does not start with
        /// "bearer" in any letter case; it then requires a password to exchange for a token.
        /// Otherwise extraData carries the token.
        /// </summary>
        public bool AuthenticateUser(string userName, string password, string extraData)
        {
            string token = string.Empty;
            string tenantId = string.Empty;
            // For example, extraData "Bearer abc" selects bearer mode, while null, "" or any other
            // text selects basic mode.
            bool useBasic = string.IsNullOrWhiteSpace(extraData) || !extraData.ToLower().StartsWith("bearer");

            if (string.IsNullOrWhiteSpace(userName))
            {
                LogWarningMessage(Resources.warning_UsernameEmpty);
                return false;
            }

            if (useBasic && string.IsNullOrWhiteSpace(password))
            {
                LogWarningMessage(Resources.warning_PasswordEmpty);
                return false;
            }

            if (!useBasic)
            {
                LogDebugMessage("Using bearer token for authentication.");
                token = extraData.Replace("bearer ", "");
                // For a name of the form name@domain, the part after the first '@' is used as the
                // tenant ID for metadata lookup.
                tenantId = userName.Split('@').GetValue(1).ToString();
            }

            ClaimsPrincipal Principal = null;

            try
            {
                // Check the userName here that the SVC is passing in, and see if it is a valid User within the Directory
                var idSvc = (IIdentityService)_serviceMarshalling.GetHostedService(typeof(IIdentityService));
                // The name must resolve as a user under this provider's label before any token
                // work; if it does not, an error is logged and Principal stays null.
                var identity = idSvc.GetIdentityFromName(new FQName(SecurityLabel, userName), IdentityType.User, null);
                if (identity == null)
                {
                    LogErrorMessage(new Exception(string.Format(Resources.error_UserNotFoundInAzureADTenant,
                        userName, RealmId)));
                }
                else
                {
                    AuthenticationResult result = null;

                    // The cache key is the SHA-256 hex of the name followed by the password, so a
                    // changed password misses the cache.
                    string key = ComputeSha256Hash(userName + password);
                    // In basic mode a valid cached entry fills token and tenantId and skips MSAL
                    // entirely; bearer mode never enters this block.
                    if (useBasic && !TryGetTokenFromCustomCache(key, out token, out tenantId))
                    {
                        //check to see if Resource URL ends with "/.default" and remove if it is scoped to the App Registration Level.
                        if (GraphResource.EndsWith("/.default", StringComparison.OrdinalIgnoreCase))
                        {
                            Uri uri;

                            // The suffix is removed only from an absolute URI that has a real path
                            // before it: a resource whose path is /api/.default becomes one whose
                            // path is /api, while a bare host followed by /.default (PathAndQuery
                            // "/.default") is left unchanged.
                            if (Uri.TryCreate(GraphResource, UriKind.Absolute, out uri) && uri.PathAndQuery != "/" && uri.PathAndQuery != "/.default")
                            {
                                GraphResource = GraphResource.Substring(0, GraphResource.Length - "/.default".Length);
                                
                                LogDebugMessage($"Modified Resource URL: {GraphResource}");
                            }
                        }
                        else
                        {
                            // Append "/.default" if not already present
                            GraphResource += "/.default";
                            LogDebugMessage($"Appended '/.default' to Resource URL: {GraphResource}");
                        }

                        // Consider causes of replay attacks, see https://docs.microsoft.com/en-us/azure/active-directory/develop/active-directory-oauth-plaintext-considerations.
                        string[] scopes = new[] { GraphResource };

                        // A new public client with a validated authority is built for every
                        // acquisition, so reuse across calls comes from the static tokenCache.
                        var app = PublicClientApplicationBuilder
                        .Create(ClientID)
                        .WithAuthority(AuthorizationUrl, true)
                        .Build();

                        LogDebugMessage($"Acquiring token for {userName}...");

                        // Wraps the plain password in a SecureString, the form the MSAL
                        // username/password call takes.
                        var securePassword = new NetworkCredential("", password).SecurePassword;

                        // RunSync blocks the calling thread until the async MSAL call completes,
                        // because AuthenticateUser is synchronous.
                        result = AsyncHelper.RunSync(async () => await
                            app.AcquireTokenByUsernamePassword(scopes, userName, securePassword)
                                .ExecuteAsync()
                        );

                        LogDebugMessage("User returned: " + result?.Account.Username);
                        token = result?.AccessToken;
                        tenantId = result?.TenantId;

                        // Only a result with both token and tenant is cached; add and update both
                        // store a fresh entry, replacing any older token for the same key.
                        if (result?.AccessToken != null && result?.TenantId != null)
                        {
                            tokenCache.AddOrUpdate(key,
                                new UserTokenCache(result.AccessToken, result.TenantId, result.ExpiresOn),
                                (existingKey, existingValue) => new UserTokenCache(result.AccessToken,
                                    result.TenantId, result.ExpiresOn));
                        }
                    }

                    LogDebugMessage($"ValidateToken(<token>, {tenantId}, {GraphResource})...");
                    // Throws when the token, its issuer, signature or audience fail to validate;
                    // the catch below turns that into false.
                    Principal = ValidateToken(token, tenantId, new[] { GraphResource });

                    // A bearer token can validate and still belong to another user, so in bearer
                    // mode one of its name claims must match the supplied user name.
                    if (!useBasic && Principal != null && !IsTokenIssuedToUser(Principal, userName))
                    {
                        LogWarningMessage($"Bearer token was not issued to {userName}.");
                        Principal = null;
                    }
                }
            }
            catch (Exception ex)
            {
                LogErrorMessage(ex);
            }

            LogDebugMessage($"Principal.Identity.Name = {Principal?.Identity?.Name}");

            return Principal != null;
        }

        /// <summary>
        /// Reads AuthInit XML with OAuthResourceID, OAuthResourceAudience and ClientID children. A
        /// missing root or child throws and is logged but not rethrown, so the provider keeps
        /// whatever settings were set before the failure.
        /// </summary>
        void IAuthenticationProvider.Init(string label, string authInit)
        {
            SecurityLabel = label;
            _logger.LogDebugMessage(MessageSource, $"IAuthProvider.Init({@label}, {authInit}");
            try
            {
                XElement authInitElement = XDocument.Parse(authInit).Element("AuthInit");
                if (authInitElement != null)
                {
                    // Text that is not a GUID becomes Guid.Empty, which later makes OAuthToken
                    // throw.
                    OAuthResourceId = GetXElementValueAsGuid(authInitElement, "OAuthResourceID",
                        Resources.error_OAuthResourceIdElementNotFound);

                    // The audience element is stored in GraphResource, not in
                    // OAuthResourceAudience.
                    GraphResource = GetXElementValueAsString(authInitElement, nameof(OAuthResourceAudience),
                        Resources.error_OAuthResourceAudienceElmentNotFound);

                    ClientID = GetXElementValueAsString(authInitElement, nameof(ClientID),
                        Resources.error_ClientIDElementNotFound);
                }
                else
                {
                    throw new ArgumentNullException(Resources.error_AuthInitElementNotFound);
                }
            }
            catch (Exception ex)
            {
                LogErrorMessage(GetType().FullName + ": Init()", ex);
            }
        }

        /// <summary>
        /// Always throws; callers must use AuthenticateUser.
        /// </summary>
        [Obsolete("Use AuthenticateUser method")]
        public string Login(string connectionString)
        {
            throw new NotImplementedException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                "{0}.{1}()", nameof(SecurityProvider), nameof(Login)));
        }

        /// <summary>
        /// Returns the element's text. A missing element throws ArgumentException with the given
        /// resource message, which Init's catch logs.
        /// </summary>
        private string GetXElementValueAsString(XElement authInitElement, string elementName, string errorResource)
        {
            XElement element = authInitElement.Element(elementName);
            if (element == null)
            {
                throw new ArgumentException(errorResource);
            }

            _logger.LogDebugMessage(MessageSource, $"{nameof(elementName)}: {element.Value}");
            return element.Value;
        }

        /// <summary>
        /// Bad text does not throw here: a value that is not a GUID is logged at info level and
        /// Guid.Empty is returned.
        /// </summary>
        private Guid GetXElementValueAsGuid(XElement authInitElement, string elementName, string errorResource)
        {
            var elementGuidValueAsString = GetXElementValueAsString(authInitElement, elementName, errorResource);
            Guid elementGuidValue = Guid.Empty;
            if (!Guid.TryParse(elementGuidValueAsString, out elementGuidValue))
            {
                _logger.LogInfoMessage(MessageSource, $"{nameof(elementName)}: Invalid GUID");
            }

            return elementGuidValue;
        }


        /// <summary>
        /// Returns null after a warning for an empty token; otherwise it returns the validated
        /// principal or lets the handler's exception propagate.
        /// </summary>
        private ClaimsPrincipal ValidateToken(string jwtToken, string tenantId, string[] allowedAudiences)
        {
            if (string.IsNullOrWhiteSpace(jwtToken))
            {
                LogWarningMessage(Resources.warning_TokenIsEmpty);
                return null;
            }

            var tokenHandler = new JwtSecurityTokenHandler();

            // ReadToken throws on text that is not a well-formed token, before any metadata is
            // downloaded.
            tokenHandler.ReadToken(jwtToken);

            //manage audience Uri, some has 'app' or '.default' and others don't
            allowedAudiences = allowedAudiences
                .Select(a => a.EndsWith("/.default", StringComparison.OrdinalIgnoreCase)
                    ? a.Substring(0, a.Length - "/.default".Length)
                    : a)
                .ToArray();

            var validationParameter = GetTokenValidationParameters(tenantId, allowedAudiences);

            return tokenHandler.ValidateToken(jwtToken, validationParameter, out _);
        }

        /// <summary>
        /// Metadata is fetched on each call for the tenant passed in (from the user name in bearer
        /// mode, or from the token result or cache in basic mode), not from the configured realm.
        /// </summary>
        private TokenValidationParameters GetTokenValidationParameters(string tenantId, string[] allowedAudiences)
        {
            string metadataAddress = string.Format(FederationMetadataUriTemplate, tenantId);
            EntityDescriptor descriptor = GetEntityDescriptor(metadataAddress);
            List<X509SecurityToken> signingCertificates = ReadSigningCertsFromMetadata(descriptor);

            return new TokenValidationParameters
            {
                ValidAudiences = allowedAudiences,
                ValidIssuer = descriptor?.EntityId?.Id,
                IssuerSigningTokens = signingCertificates
            };
        }

        /// <summary>
        /// XmlReader.Create on the address fetches the document over the network each time; the
        /// serializer parses it into an EntityDescriptor.
        /// </summary>
        private EntityDescriptor GetEntityDescriptor(string metadataAddress)
        {
            var reader = XmlReader.Create(metadataAddress);
            var metadataSerializer = new MetadataSerializer { CertificateValidationMode = X509CertificateValidationMode.None };
            return (EntityDescriptor)metadataSerializer.ReadMetadata(reader);
        }

        /// <summary>
        /// Collects one certificate for each STS key marked for signing or unspecified use; keys
        /// with any other use are skipped. First() throws when the metadata has no STS role
        /// descriptor, or when a qualifying key has no raw X.509 clause.
        /// </summary>
        private List<X509SecurityToken> ReadSigningCertsFromMetadata(EntityDescriptor entityDescriptor)
        {
            List<X509SecurityToken> certificates = new List<X509SecurityToken>();
            SecurityTokenServiceDescriptor securityTokenServiceDescriptor = entityDescriptor.RoleDescriptors.OfType<SecurityTokenServiceDescriptor>().First();

            if (securityTokenServiceDescriptor?.Keys != null)
            {
                IEnumerable<X509RawDataKeyIdentifierClause> x509DataClauses = from key in securityTokenServiceDescriptor.Keys
                                                                              where key.KeyInfo != null &&
                                                                                  (key.Use == KeyType.Signing ||
                                                                                      key.Use == KeyType.Unspecified)
                                                                              select key.KeyInfo.OfType<X509RawDataKeyIdentifierClause>()
                                                                                  .First();
                certificates.AddRange(
                    from clause in x509DataClauses
                    select
                        new X509SecurityToken(new System.Security.Cryptography.X509Certificates.X509Certificate2(
                            clause.GetX509RawData())));
            }
            else
            {
                throw new InvalidOperationException(Resources.error_MissingRoleDescriptor);
            }

            return certificates;
        }

        /// <summary>
        /// True when any name-like claim (UPN, name, upn, unique_name or preferred_username) equals
        /// the user name, ignoring case.
        /// </summary>
        private static bool IsTokenIssuedToUser(ClaimsPrincipal principal, string userName)
        {
            return principal.Claims.Any(c =>
                (c.Type == ClaimTypes.Upn || c.Type == ClaimTypes.Name || c.Type == "upn" ||
                 c.Type == "unique_name" || c.Type == "preferred_username") &&
                string.Equals(c.Value, userName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Lowercase hex of the SHA-256 digest of the UTF-8 bytes: 32 bytes give 64 characters, and
        /// a byte 0x0A appends "0a".
        /// </summary>
        private static string ComputeSha256Hash(string rawData)
        {
            using (var sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                var sb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    sb.Append(bytes[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }

        #endregion Helper Methods
    }
}
