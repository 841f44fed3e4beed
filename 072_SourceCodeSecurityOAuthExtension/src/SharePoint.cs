namespace SourceCode.Security.OAuth.Extensions
{
    #region Using Directives

    using Microsoft.IdentityModel.Clients.ActiveDirectory;
    using Microsoft.IdentityModel.S2S.Protocols.OAuth2;
    using Microsoft.IdentityModel.Tokens.JWT;
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Security.OAuth;
    using SourceCode.Logging;

    #endregion Using Directives

    public sealed class SharePoint : OAuthExtensionBase, IHostableType
    {
        #region Private Fields

        private IOAuthService _oAuthService;
        private ISecurityManager _securityManager;
        private ILogger _logger;
        #endregion

        #region IHostableType Implementation

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _securityManager = serverMarshaling.GetSecurityManagerContext();

            // The logger is resolved only when the host exposes it; otherwise nothing is logged.
            if (serviceMarshalling.IsServiceHosted(typeof(Logger).ToString()))
                _logger = serviceMarshalling.GetHostedService(typeof(ILogger)) as ILogger;

            // If the OAuth service is not hosted, _oAuthService stays null.
            if (serviceMarshalling.IsServiceHosted("SourceCode.Security.OAuth.Service.OAuthService"))
                _oAuthService = (IOAuthService)serviceMarshalling.GetHostedService(typeof(IOAuthService));
        }

        public void Unload()
        {
        }

        #endregion

        #region OAuthExtensionBase Implementation

        /// <summary>
        /// Gets the id of the user associated with the access token
        /// </summary>
        /// <param name="accessToken">The decoded access token</param>
        /// <returns></returns>
        public override string GetObjectID(string accessToken)
        {
            // This extension issues only app-only tokens, so there is no user object id to return.
            return null;
        }

        /// <summary>
        /// Gets whether or not this extension issues app only tokens or not
        /// </summary>
        public override bool IssuesAppOnlyToken
        {
            get { return true; }
        }

        /// <summary>
        /// Issues an app only context token.
        /// </summary>
        /// <param name="oAuthResource"></param>
        /// <param name="resourceAudience"></param>
        /// <returns>OAuthToken for app only context</returns>
        public override OAuthToken IssueAppOnlyToken(OAuthResource oAuthResource, string resourceAudience)
        {
            OAuthToken oAuthToken = new OAuthToken();

            string clientID = null;
            string clientSecret = null;
            try
            {
                // "client_id" is required; a missing value fails here before either branch runs.
                clientID = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "client_id");

                //See if we have a client secret.
                clientSecret = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "client_secret", false, "");

                //If we don't, use the signing certificate.
                if (string.IsNullOrWhiteSpace(clientSecret))
                {
                    byte[] certificateData = null;
                    string certificatePassword = null;
                    try
                    {
                        AuthenticationContext authContext = new AuthenticationContext(oAuthResource.TokenEndpoint, false);

                        X509Certificate2 x509Certificate = null;

                        //Get the certificate that contains the private key
                        certificateData = Convert.FromBase64String(_securityManager.GetHostServerConfigurationValue("[K2_SIGNING_CERTIFICATE_PRIVATE]"));
                        certificatePassword = _securityManager.GetHostServerConfigurationValue("[K2_SIGNING_PASSWORD]");

                        // The certificate is loaded only when both the data and the password are
                        // present; otherwise a null certificate is passed to
                        // ClientAssertionCertificate below.
                        if (certificateData != null && certificateData.Length > 0 && !String.IsNullOrEmpty(certificatePassword))
                            x509Certificate = new X509Certificate2(certificateData, certificatePassword, X509KeyStorageFlags.Exportable);

                        ClientAssertionCertificate cac = new ClientAssertionCertificate(clientID, x509Certificate);
                        AuthenticationResult authenticationResult = authContext.AcquireTokenAsync(resourceAudience, cac).Result;

                        oAuthToken = new OAuthToken()
                        {
                            AccessToken = authenticationResult.AccessToken,
                            ExpiresIn = Convert.ToInt32((authenticationResult.ExpiresOn - DateTimeOffset.UtcNow).TotalSeconds),
                            TokenUpdatedUtc = DateTime.UtcNow,
                        };
                    }
                    catch (Exception ex)
                    {
                        // _logger is set in Init only when the logging service is hosted.
                        _logger?.LogErrorMessage(this.GetType().ToString() + ".IssueAppOnlyToken", ex.Message);
                        throw;
                    }
                }
                else
                {
                    //Handle the S2S case, which requires using a different endpoint, and passing the realm in as well.
                    string realm = ParseRealmFromResource(resourceAudience);
                    oAuthToken = DoS2SAppOnlyRequest(oAuthResource, clientID, clientSecret, resourceAudience, realm);
                }
            }
            catch 
            {
                throw;
            }

            return oAuthToken;
        }

        /// <summary>
        /// Decodes an access_token that has been JWT encoded
        /// </summary>
        /// <param name="accessToken">The access token to decode. This may be empty.</param>
        /// <returns>
        /// The decoded string representation of the security token or empty if it could not be decoded or was empty
        /// </returns>
        public override string DecodeAccessToken(string accessToken)
        {
            // Stays null for null, empty, whitespace or undecodable input, so callers get null
            // rather than an empty string.
            string decodedAccessToken = null;
            JWTSecurityToken token = null;
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                try
                {
                    token = new JWTSecurityToken(accessToken);
                }
                catch (Exception) { }

                if (token != null)
                    decodedAccessToken = token.ToString();
            }

            return decodedAccessToken;
        }

        /// <summary>
        /// Does a s2s client credentials request for an app only context token. This is not in the SDK yet, so we manually do this.
        /// </summary>
        /// <param name="oAuthResource"></param>
        /// <param name="clientID"></param>
        /// <param name="clientSecret"></param>
        /// <param name="resource"></param>
        /// <param name="realm"></param>
        /// <returns></returns>
        private static OAuthToken DoS2SAppOnlyRequest(OAuthResource oAuthResource, string clientID, string clientSecret, string resource, string realm)
        {
            OAuthToken oAuthToken = new OAuthToken();

            OAuthResourceValue oauthResourceValue = null;
            oAuthResource.TokenValues.TryGetValue("client_secret", out oauthResourceValue);
            // The realm becomes a path segment of the token endpoint, so a resource with no '@'
            // puts the whole resource string into the URL.
            string acsEndpoint = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/tokens/OAuth/2", "https://accounts.accesscontrol.windows.net", realm);

            // Overwrites the clientSecret argument with the raw stored value; if the
            // "client_secret" entry is absent, oauthResourceValue stays null and this line throws.
            clientSecret = oauthResourceValue.Value;

            OAuth2AccessTokenRequest oauthTokenRequest = OAuth2MessageFactory.CreateAccessTokenRequestWithClientCredentials(clientID, clientSecret, resource);
            oauthTokenRequest.Resource = resource;

            OAuth2S2SClient client = new OAuth2S2SClient();

            OAuth2AccessTokenResponse oAuth2AccessTokenResponse;
            try
            {
                oAuth2AccessTokenResponse = client.Issue(acsEndpoint, oauthTokenRequest) as OAuth2AccessTokenResponse;
            }
            catch (WebException wex)
            {
                // Without a response there is no body to read, so the original exception is
                // rethrown unchanged.
                if (wex.Response == null)
                    throw;

                using (StreamReader sr = new StreamReader(wex.Response.GetResponseStream()))
                {
                    string responseText = sr.ReadToEnd();

                    // The server's error body is appended to the message and the original
                    // exception is kept as the inner one, so callers see why the request was
                    // rejected.
                    throw new WebException(wex.Message + " - " + responseText, wex);
                }
            }

            oAuthToken.AccessToken = oAuth2AccessTokenResponse.AccessToken;
            // Convert.ToInt32 throws FormatException or OverflowException if ExpiresIn is not a
            // whole number that fits in an int.
            oAuthToken.ExpiresIn = Convert.ToInt32(oAuth2AccessTokenResponse.ExpiresIn);
            oAuthToken.TokenUpdatedUtc = DateTime.UtcNow;

            return oAuthToken;
        }

        private static string ParseRealmFromResource(string resource)
        {
            return resource.Substring(resource.LastIndexOf('@') + 1);
        }

        private static string ParseApplicationFromResource(string resource)
        {
            return resource.Substring(0, resource.IndexOf('/'));
        }

        /// <summary>
        /// Deserializes the WebResponse from Authorization server into OAuthToken.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>OAuthToken</returns>
        public override OAuthToken DeserializeTokenResponse(System.Net.WebResponse response)
        {
            string tokenResponse = null;

            using (Stream stream = response.GetResponseStream())
            {
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    tokenResponse = streamReader.ReadToEnd();
                }
            }

            return OAuthToken.ReadJsonToObject(tokenResponse);
        }

        /// <summary>
        /// Builds a resource for the provided audience.
        /// </summary>
        /// <param name="oAuthResource"></param>
        /// <param name="resourceAudience"></param>
        /// <returns></returns>
        public override string BuildResourceAudience(OAuthResource oAuthResource, string resourceAudience)
        {
            //This is configured as sp/*@Realm
            //ie. sp/*@abcdefg-7f64-4489-9c64-e6fda2176099

            string oauthResourceValue = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "resource");

            //If we don't have one, just return the default one.
            if (string.IsNullOrEmpty(resourceAudience))
                return oauthResourceValue;

            // The configured resource must contain a '/' or this call throws before any audience
            // is built.
            string targetHost = ParseApplicationFromResource(oauthResourceValue);
            string targetRealm = ParseRealmFromResource(oauthResourceValue);

            //Also, if the string already contains the default URL, just return that
            if (resourceAudience.Contains(targetHost) && resourceAudience.Contains(targetRealm))
                return resourceAudience;

            //Is it a url?
            Uri resourceUrl;
            var isUrl = Uri.TryCreate(resourceAudience, UriKind.Absolute, out resourceUrl);

            if (isUrl)
                resourceAudience = resourceUrl.Authority;
            else
                _logger?.LogErrorMessage(this.GetType().ToString() + ".BuildResourceAudience", string.Format(Resources.InvalidAudienceUri, resourceAudience));

            // Rebuilds the audience in the configured shape, e.g. host "sp", audience
            // "contoso.example:8443" and realm "r1" give "sp/contoso.example:8443@r1".
            return string.Format("{0}/{1}@{2}", targetHost, resourceAudience, targetRealm);
        }
        #endregion
    }
}
