/*
 * Talks to an OpenID Connect provider over HTTP. It builds the authorization request URL, posts an
 * authorization code to a token endpoint, and validates a returned JWT access token against the
 * provider's published metadata. The static URL builder needs no instance. The exchange and
 * validation methods use the instance's HttpClient and metadata address format, and they read
 * client_id, return_uri or entity_id and the audience from the OAuthState saved for the session.
 */
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using SourceCode.Security.OAuth;
using SourceCode.Web.Api.Common.Logging;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Security.Identity.WebServices.DataContext
{
    public class OidcClientContext
    {
        /// <summary>
        /// A composite format string whose {0} is filled with the session's entity_id in
        /// ValidateAccessTokenAsync.
        /// </summary>
        private readonly string _openIdConnectMetadataEndpointFormat = string.Empty;
        /// <summary>
        /// One client per context instance, reused for every token post that instance makes.
        /// </summary>
        private HttpClient _httpClient = new HttpClient();
        public OidcClientContext(string openIdConnectMetadataEndpointFormat)
        {
            _openIdConnectMetadataEndpointFormat = openIdConnectMetadataEndpointFormat;
        }

        /// <summary>
        /// Starts from the supplied values and then sets fixed fields, so the endpoint, prompt,
        /// redirect, scope, state and nonce always override the same names in authValues.
        /// </summary>
        public static string GetAuthorizationRequestUrl(string authorizationEndpointUrl, string returnUrl, string state, IEnumerable<KeyValuePair<string, string[]>> authValues)
        {
            DevLog.Debug($"{nameof(OidcClientContext)}.{nameof(GetAuthorizationRequestUrl)}({authorizationEndpointUrl}, {returnUrl}, {state}");
            var openIdConnectMessage = new OpenIdConnectMessage(authValues);
            openIdConnectMessage.IssuerAddress = authorizationEndpointUrl;
            openIdConnectMessage.Prompt = "admin_consent";
            openIdConnectMessage.RedirectUri = returnUrl;
            openIdConnectMessage.Scope = "openid";
            openIdConnectMessage.State = state;
            // The state doubles as the nonce, so a state of "abc" puts both state=abc and
            // nonce=abc in the request.
            openIdConnectMessage.Nonce = state;
            return openIdConnectMessage.CreateAuthenticationRequestUrl();
        }

        /// <summary>
        /// Posts a form-encoded authorization_code grant to message.TokenEndpoint and parses the
        /// response body into a new message. The code comes from the incoming message, the client
        /// and redirect address from the saved custom values, and the resource from the saved
        /// audience.
        /// </summary>
        public async Task<OpenIdConnectMessage> ExchangeCodeAsync(OAuthState oAuthState, OpenIdConnectMessage message)
        {
            DevLog.Debug($"{nameof(OidcClientContext)}.{nameof(ExchangeCodeAsync)}([{nameof(OAuthState)}], [{nameof(OpenIdConnectMessage)}])");

            if (null == oAuthState)
                throw new ArgumentNullException(nameof(oAuthState));

            // A null or empty custom-value collection is rejected here; a collection lacking
            // client_id or return_uri still throws KeyNotFoundException from the indexers below.
            if(null == oAuthState.CustomValues || oAuthState.CustomValues.Count.Equals(0))
                throw new ArgumentOutOfRangeException(nameof(oAuthState));

            if (null == message)
                throw new ArgumentNullException(nameof(message));

            var tokenRequestParameters = new Dictionary<string, string>
            {
                { "client_id", oAuthState.CustomValues["client_id"] },
                { "redirect_uri", oAuthState.CustomValues["return_uri"] },
                { "resource", oAuthState.ResourceAudience },
                { "code", message.Code },
                { "grant_type", "authorization_code" }
            };

            // The code is masked in the log, while the other request values are written in full.
            DevLog.Debug($"{nameof(tokenRequestParameters)}: client_id = {oAuthState.CustomValues["client_id"]}, " +
                $"redirect_uri = {oAuthState.CustomValues["return_uri"]}, resource = {oAuthState.ResourceAudience}, " +
                $"code = ***, grant_type = authorization_code");

            var content = new FormUrlEncodedContent(tokenRequestParameters);

            DevLog.Debug($"Post message to {message.TokenEndpoint}");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, message.TokenEndpoint);
            httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpRequestMessage.Content = content;

            var response = await _httpClient.PostAsync(message.TokenEndpoint, content);
            // The body is read and parsed whatever the status code, so a provider error response
            // comes back as a message holding its error fields.
            var body = await response.Content.ReadAsStringAsync();

            return new OpenIdConnectMessage(body);
        }

        /// <summary>
        /// Formats a response as "Status: ...;Headers: ...;Body: ...;", blocking until the body has
        /// been read.
        /// </summary>
        public string Display(HttpResponseMessage response)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Status: " + response.StatusCode + ";");
            stringBuilder.Append("Headers: " + response.Headers.ToString() + ";");
            stringBuilder.Append("Body: " + response.Content.ReadAsStringAsync().Result + ";");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reads the token as a JWT and fetches the provider's discovery document for the session's
        /// entity_id. It then validates the signature, issuer and audience and returns the
        /// resulting principal.
        /// </summary>
        public async Task<ClaimsPrincipal> ValidateAccessTokenAsync(OAuthState oAuthState, string accessToken)
        {
            DevLog.Debug($"{nameof(OidcClientContext)}.{nameof(ValidateAccessTokenAsync)}([{nameof(oAuthState)}], [{nameof(accessToken)}])");
            string openIdConnectMetadataEndpoint = string.Format(_openIdConnectMetadataEndpointFormat, oAuthState.CustomValues["entity_id"]);

            var validator = new JwtSecurityTokenHandler();

            DevLog.Debug($"Attempting to read the access token using the {nameof(JwtSecurityTokenHandler)}");
            var token = (JwtSecurityToken)validator.ReadToken(accessToken);

            DevLog.Debug($"{nameof(OpenIdConnectConfigurationRetriever)}.{nameof(OpenIdConnectConfigurationRetriever.GetAsync)}({openIdConnectMetadataEndpoint})");
            // The discovery document is fetched again on every call; nothing here caches it.
            OpenIdConnectConfiguration discoveryDocument = await OpenIdConnectConfigurationRetriever.GetAsync(openIdConnectMetadataEndpoint, CancellationToken.None);
            
            // The audience is the saved ResourceAudience, and the issuer and signing keys come
            // from the discovery document. Audience and lifetime checks stay on through the
            // library defaults.
            var parameters = new TokenValidationParameters
            {
                ValidAudience = oAuthState.ResourceAudience,
                ValidIssuer = discoveryDocument.Issuer,
                ValidateIssuer = true,
                IssuerSigningKeys = discoveryDocument.SigningKeys
            };

            DevLog.Debug($"{nameof(TokenValidationParameters)}: {nameof(parameters.ValidateAudience)} = {parameters.ValidateAudience}, " +
                         $"{nameof(parameters.ValidIssuer)} = {parameters.ValidIssuer}, {nameof(parameters.ValidateIssuer)} = {parameters.ValidateIssuer}, " +
                         $"{nameof(parameters.IssuerSigningKeys)} = {string.Join(", ", parameters.IssuerSigningKeys.Select(key => ", " + key.KeyId))}");

            SecurityToken validatedToken = null;
            DevLog.Debug($"Attempting to validate token.");
            // ValidateToken throws when any check fails, so a returned principal means the token
            // passed every check.
            var principal = validator.ValidateToken(accessToken, parameters, out validatedToken);
            
            return principal;
        }
    }
}
