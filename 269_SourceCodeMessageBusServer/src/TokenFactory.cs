/*
 * Obtains OAuth app-only access tokens for a named resource through the host's OAuth service, and
 * reports whether a resource issues app-only tokens. Dependencies come from the
 * service-marshalling framework in the constructor, but the token methods look the OAuth service
 * up again on every call. A missing service or resource is logged when a logger exists and gives
 * null for tokens or true for the app-only check. The overload with an out parameter parses the
 * token as a JWT to report when it expires.
 */
using System;
using System.IdentityModel.Tokens;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.MessageBus.Server.Properties;
using SourceCode.Security.OAuth;

namespace SourceCode.MessageBus.Server
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another AppDomain use this instance by
    /// reference rather than by copy.
    /// </summary>
    class TokenFactory : MarshalByRefObject, ITokenFactory
    {
        private readonly IOAuthService _oAuthSvc;
        private readonly IServiceMarshalling _serviceMarshalling;
        private readonly ISecurityManager _securityManager;
        private readonly ILogger _logger;

        public TokenFactory(IServiceMarshalling serviceMarshalling)
        {
            if (serviceMarshalling == null) throw new ArgumentNullException(nameof(serviceMarshalling));
            _serviceMarshalling = serviceMarshalling;
            _securityManager = _serviceMarshalling.GetSecurityManagerContext();
            // The logger may be null, so each log call below uses the null-conditional operator.
            _logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));
            _oAuthSvc = (IOAuthService)_serviceMarshalling.GetHostedService(typeof(IOAuthService));
        }

        public string GetAccessToken(string resource, string audience, out DateTime tokenExpiryDT)
        {
            var accessToken = GetAccessToken(resource, audience);
            if (accessToken == null)
            {
                // Without a token the expiry is set just after DateTime.MinValue, so callers see
                // it as already expired.
                tokenExpiryDT = DateTime.MinValue.AddSeconds(5);
            }
            else
            {
                // The token string must be a JWT; ValidTo is read from its expiry claim.
                var securityToken = new JwtSecurityToken(accessToken);
                tokenExpiryDT = securityToken.ValidTo;
            }

            return accessToken;
        }

        public string GetAccessToken(string resource, string audience)
        {
            // The service is resolved again here instead of using the cached field, so the current
            // hosted instance is used.
            var oAuthSvc = (IOAuthService)_serviceMarshalling.GetHostedService(typeof(IOAuthService));
            if (oAuthSvc == null)
            {
                _logger?.LogMessage(typeof(TokenFactory).FullName, 1, Resources.errorAccessTokenFactoryNoOAuthService);
                return null;
            }

            var oAuthResource = oAuthSvc.GetOAuthResource(resource);
            if (oAuthResource == null)
            {
                _logger?.LogMessage(typeof(TokenFactory).FullName, 1, string.Format(Resources.errorAccessTokenFactoryNoResource, resource));
                return null;
            }

            var oauthToken = oAuthSvc.GetOAuthAppOnlyToken(oAuthResource.ResourceID, audience, false);
            // This is null when the service returns no token.
            return oauthToken?.AccessToken;
        }

        /// <summary>
        /// If the resource or service cannot be found, the method falls back to true.
        /// </summary>
        public bool IsResourceAppOnly(string resource)
        {
            var oAuthSvc = (IOAuthService)_serviceMarshalling.GetHostedService(typeof(IOAuthService));

            if (oAuthSvc == null)
            {
                _logger?.LogMessage(typeof(TokenFactory).FullName, 1, Resources.errorAccessTokenFactoryNoOAuthService);
                return true;
            }

            var oAuthResource = oAuthSvc.GetOAuthResource(resource);
            if (oAuthResource == null)
            {
                _logger?.LogMessage(typeof(TokenFactory).FullName, 1, string.Format(Resources.errorAccessTokenFactoryNoResource, resource));
                return true;
            }

            // Only a resource with an extension name can change the default; the extension's
            // IssuesAppOnlyToken flag decides.
            if (!string.IsNullOrEmpty(oAuthResource.Extension))
            {
                var oauthExtension = (IOAuthExtension)(object)_securityManager.GetOAuthExtension(oAuthResource.Extension);
                if (oauthExtension != null)
                {
                    return oauthExtension.IssuesAppOnlyToken;
                }
            }

            return true;
        }
    }
}
