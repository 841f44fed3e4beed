using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.IdentityModel.Tokens.JWT;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.OAuth;

namespace SourceCode.Security.OAuth.Extensions
{
	/// <summary>
	/// Provides an OAuth extension for Microsoft Online and SharePoint that supports app-only tokens
	/// </summary>
	public sealed class MicrosoftOnlineAppOnly : OAuthExtensionBase, IHostableType		
	{
		private IOAuthService _oAuthService;
		private ISecurityManager _securityManager;
		private ILogger _logger;

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
		{
            _securityManager = serverMarshaling.GetSecurityManagerContext();

            // The logger is only taken when the logging service is hosted.
            if (serviceMarshalling.IsServiceHosted(typeof(SourceCode.Logging.Logger).ToString()))
            {
                this._logger = (SourceCode.Logging.ILogger)serviceMarshalling.GetHostedService(typeof(SourceCode.Logging.ILogger));
            }
             // The OAuth service is matched by type name string; when it is not hosted the field
             // stays null.
             if (serviceMarshalling.IsServiceHosted("SourceCode.Security.OAuth.Service.OAuthService"))
            {
                this._oAuthService = (SourceCode.Hosting.Server.Interfaces.IOAuthService)serviceMarshalling.GetHostedService(typeof(SourceCode.Hosting.Server.Interfaces.IOAuthService));
            }

		}

		public void Unload()
		{
        }

		///<summary>
		///<para>Whether or not the API associated with the token server makes use of app-only tokens.</para>
		///<para>This is specified for every token server and is configurable from CALRELIO Custom OAuth Integration.</para>
		///</summary>
		public override bool IssuesAppOnlyToken
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Allow the extension to make modifications to the authorization request URL
		/// </summary>
		/// <param name="authorizationRequest">The outgoing authorization request URL</param>
		/// <param name="oAuthResource">The OAuthResource object to make the request against</param>
		/// <returns>The authorization request URL, with admin consent prompted when no app-only token is stored</returns>
		public override string CustomizeAuthorizationRequest(string authorizationRequest, OAuthResource oAuthResource)
		{
            // Requires the resource to have a "resource" authorization value; the lookup uses it
            // with the resource ID to find a stored token.
            OAuthToken token = _oAuthService.GetOAuthAppOnlyTokenFromDB(oAuthResource.ResourceID, oAuthResource.AuthorizationValues["resource"].Value);

            if (token == null || string.IsNullOrWhiteSpace(token.AccessToken))
            {
                // Without a stored app-only token, the tenant administrator must consent before
                // the app can get tokens; this assumes the URL already has a query string, since
                // the parameter is appended with an ampersand.
                return authorizationRequest + "&prompt=admin_consent";
            }

            return authorizationRequest;
		}

        public override OAuthToken IssueToken(System.Guid primaryCredentialID, OAuthResource oAuthResource, string resourceAudience, bool appOnly, OAuthToken primaryOAuthToken=null)
        {
            // Every issue request is served with an app-only token, whatever the appOnly flag or
            // primary credential says; the resource ID and audience are then stamped on it.
            OAuthToken token = IssueAppOnlyToken(oAuthResource, resourceAudience);
            token.ResourceID = oAuthResource.ResourceID;
            token.ResourceAudience = resourceAudience;
            return token;
        }

        public override OAuthToken IssueAppOnlyToken(OAuthResource oAuthResource, string resourceAudience)
        {
            OAuthToken oAuthToken = new OAuthToken();
            string clientID = null;
            byte[] certificateValue = null;
            string certificatePassword = null;

            
            try
            {
                clientID = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "client_id");

                var authenticationContext = new AuthenticationContext(oAuthResource.AuthorizationEndpoint, false);

                X509Certificate2 clientAssertionCertPfx = null;

                // The host's signing certificate is stored as Base64 text; a value that is not
                // valid Base64 throws here and is logged and rethrown below.
                certificateValue = Convert.FromBase64String(_securityManager.GetHostServerConfigurationValue("[K2_SIGNING_CERTIFICATE_PRIVATE]"));
                certificatePassword = _securityManager.GetHostServerConfigurationValue("[K2_SIGNING_PASSWORD]");

                // The certificate is loaded only when both the key bytes and the password are
                // present; otherwise a null certificate is passed on to the assertion.
                if (certificateValue != null && certificateValue.Length > 0 && !string.IsNullOrEmpty(certificatePassword))
                {
                    clientAssertionCertPfx = new X509Certificate2(certificateValue, certificatePassword, X509KeyStorageFlags.Exportable);
                }
                var cert = new ClientAssertionCertificate(clientID, clientAssertionCertPfx);
                // Blocks on the asynchronous call with .Result, so a failure arrives wrapped in an
                // AggregateException and reaches the general handler below, not the
                // AdalServiceException handler.
                var accessTokenResult = authenticationContext.AcquireTokenAsync(resourceAudience, cert).Result;

                oAuthToken = new OAuthToken()
                {
                    AccessToken = accessTokenResult.AccessToken,
                    ExpiresIn = Convert.ToInt32((accessTokenResult.ExpiresOn - DateTimeOffset.UtcNow).TotalSeconds),
                    TokenUpdatedUtc = DateTime.UtcNow,
                };
            }
            catch (AdalServiceException adalEx)
            {
                string message = string.Format(Resources.Adal_Error_Message, adalEx.ErrorCode, adalEx.Message, adalEx.StatusCode);
                _logger?.LogExceptionMsg(this.GetType().ToString() + ".IssueAppOnlyToken", 1, new string[] { message }, adalEx);
                // Both handlers log and rethrow, so callers still see the failure and never
                // receive the empty token created above.
                throw;
            }
            catch (Exception ex)
            {
                _logger?.LogExceptionMsg(this.GetType().ToString() + ".IssueAppOnlyToken", 1, new string[] { ex.Message }, ex);
                throw;
            }

            return oAuthToken;
        }

        public override string GetObjectID(string accessToken)
        {
            // Reads the "oid" claim; SingleOrDefault returns null when the claim is absent and
            // throws when it appears more than once.
            return new JWTSecurityToken(accessToken).Claims.Where(c => c.Type == "oid").SingleOrDefault()?.Value;
        }

        /// <summary>
        /// Extension hook to allow a developer to translate the access_token provided by the resource to a CALRELIO supported format (e.g. JWT)
        /// </summary>
        /// <param name="accessToken">Non JWT formatted access_token provided by the service</param>
        /// <returns>JWT formatted access_token</returns>
        public override string DecodeAccessToken(string accessToken)
		{
            string returnValue = null;

            JWTSecurityToken jwtToken = null;

            // Empty or unparseable tokens are not treated as errors: the method returns null
            // instead of throwing.
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                try
                {
                    jwtToken = new JWTSecurityToken(accessToken);
                }
                catch { }
            }
            
            if (jwtToken != null)
            {
                returnValue = jwtToken.ToString();
            }

			return returnValue;
		}

        /// <summary>
        /// Given a response from a OAuth Token Server, deserialize the JSON response into a OAuthToken object
        /// </summary>
        /// <param name="response">The response from the OAuth Token Server</param>
        /// <returns>Returns an OAuthToken object populated with values from the response</returns>
        public override OAuthToken DeserializeTokenResponse(WebResponse response)
		{
			string jsonRequest = null;
			using (Stream dataStream = response.GetResponseStream())
			{
				using (var reader = new StreamReader(dataStream))
				{
					jsonRequest = reader.ReadToEnd();
				}
			}

            return OAuthToken.ReadJsonToObject(jsonRequest);
        }

        public override bool ValidateRefreshedAccessToken(OAuthResource oAuthResource, string oldAccessToken, string refreshedAccessToken)
        {
            bool validateRefreshedToken = false;
            Boolean.TryParse(OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "validate_refreshed_access_token_user", false, ""), out validateRefreshedToken);

            // When validation is on, a token whose object ID differs from the old one, ignoring
            // case, is rejected; when the setting is missing or not a valid boolean, TryParse
            // leaves the flag false and every refreshed token is accepted.
            if (validateRefreshedToken && !this.GetObjectID(oldAccessToken).Equals(this.GetObjectID(refreshedAccessToken), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }
    }
}
