/*
 * Gets OAuth tokens through the client credentials grant by posting a resource's token values as a
 * form to its token endpoint and reading the JSON reply into an OAuthToken. The token is stamped
 * with the current UTC time and with the "oid" claim of its access token. Init must run first to
 * pick up the hosted logger and OAuth service and to set the process-wide TLS protocol. Other
 * overrides read JWTs and token responses, and can reject a refreshed token whose object ID
 * differs from the old one.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.OAuth;

namespace SourceCode.Security.OAuth.Extensions
{
    public sealed class ClientCredentials : OAuthExtensionBase, IHostableType
    {
        private const string ClientCredentialGrantTypeLabel = "client_credentials";

        /// <summary>
        /// These stay null when Init finds the matching service is not hosted.
        /// </summary>
        private IOAuthService _oAuthService;
        private ISecurityManager _securityManager;
        private ILogger _logger;

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _securityManager = serverMarshaling.GetSecurityManagerContext();

            // The check uses the concrete Logger type name, but the service is fetched by the
            // ILogger interface.
            if (serviceMarshalling.IsServiceHosted(typeof(Logger).ToString()))
            {
                _logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));
            }

            if(serviceMarshalling.IsServiceHosted("SourceCode.Security.OAuth.Service.OAuthService"))
            {
                _oAuthService = (IOAuthService)serviceMarshalling.GetHostedService(typeof(IOAuthService));
            }

            // ServicePointManager is static, so this forces TLS 1.2 for every WebRequest-based
            // connection in the process, not just this extension's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public void Unload()
        {
        }

        public override bool IssuesUserToken
        {
            get { return true; }
        }

        /// <summary>
        /// Requests a client credential token. The primaryCredentialID and refreshToken are not used for this grant type.
        /// </summary>
        public override OAuthToken IssueUserToken(Guid primaryCredentialID, OAuthResource oAuthResource, string resourceAudience, string refreshToken)
        {
            try
            {
                // Blocking on Result wraps any failure in an AggregateException, so that wrapper
                // is what gets logged and rethrown.
                return RequestClientCredentialsAsync(oAuthResource).Result;
            }
            catch (Exception ex)
            {
                // Logs only when a logger was hosted at Init.
                _logger?.LogExceptionMsg(GetType() + ".IssueAppOnlyToken", 1, new string[] { ex.Message }, ex);
                throw;
            }
        }

        private async Task<OAuthToken> RequestClientCredentialsAsync(OAuthResource oAuthResource)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(oAuthResource.TokenEndpoint);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // Each token value becomes one form field, keyed by its Name; two entries with the
                // same Name make ToDictionary throw before any request is sent.
                var content = new FormUrlEncodedContent(oAuthResource.TokenValues.ToDictionary(res => res.Value.Name, res => res.Value.Value));

                // An empty relative URI posts to the BaseAddress itself, which is the token
                // endpoint.
                var result = await httpClient.PostAsync(string.Empty, content);
                var responseContent = result.Content.ReadAsStringAsync().Result;

                if (result.IsSuccessStatusCode)
                {
                    var token = OAuthToken.ReadJsonToObject(responseContent);
                    token.TokenUpdatedUtc = DateTime.UtcNow;
                    // ObjectID is null when the access token is not a readable JWT or has no
                    // single "oid" claim.
                    token.ObjectID = GetObjectID(token.AccessToken);

                    return token;
                }

                // A non-success status throws with the raw response body as the message, which
                // IssueUserToken logs and rethrows.
                throw new Exception(responseContent);
            }
        }

        public override WebRequest CustomizeTokenWebRequest(WebRequest tokenRequest, OAuthResource oAuthResource)
        {
            return base.CustomizeTokenWebRequest(tokenRequest, oAuthResource);
        }

        /// <summary>
        /// Get objectId from access token claims
        /// </summary>
        /// <returns>Null on empty or invalid access token.</returns>
        public override string GetObjectID(string accessToken)
        {
            try
            {
                var jwtToken = new JwtSecurityToken(accessToken);
                // SingleOrDefault throws when the token carries more than one "oid" claim; the
                // catch below turns that into null as well.
                var objectId = jwtToken.Claims.Where(c => c.Type == "oid").SingleOrDefault();

                if (objectId != null)
                {
                    return objectId.Value;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        public override string DecodeAccessToken(string accessToken)
        {
            string jwt = null;
            JwtSecurityToken jwtSecurityToken = null;

            // Null or blank input skips parsing and yields null.
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                try
                {
                    jwtSecurityToken = new JwtSecurityToken(accessToken);
                }
                catch
                {
                    //Unable to read valid JWT from provided string.
                }
            }

            if (jwtSecurityToken != null)
            {
                // ToString gives the decoded header and payload as JSON text, not the encoded
                // token.
                jwt = jwtSecurityToken.ToString();
            }

            return jwt;
        }

        public override OAuthToken DeserializeTokenResponse(WebResponse response)
        {
            string responseString = null;

            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                responseString = reader.ReadToEnd();
            }

            OAuthToken token = OAuthToken.ReadJsonToObject(responseString);

            return token;
        }

        public override bool ValidateRefreshedAccessToken(OAuthResource oAuthResource, string oldAccessToken, string refreshedAccessToken)
        {
            bool validateRefreshedAccessToken;

            // A missing setting falls back to "", which fails TryParse and leaves the flag false,
            // so validation is off unless the value parses, e.g. "True".
            bool.TryParse(
                OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues,
                "validate_refreshed_access_token_user",
                false, "")
                , out validateRefreshedAccessToken);

            if (validateRefreshedAccessToken)
            {
                // Compared case-insensitively. Two tokens without a readable oid both give null,
                // which counts as equal, so only two different object IDs fail the check.
                if (!string.Equals(GetObjectID(oldAccessToken), GetObjectID(refreshedAccessToken), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
