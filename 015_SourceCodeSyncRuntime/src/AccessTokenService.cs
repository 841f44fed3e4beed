using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Runtime
{
    /// <summary>
    /// Gets a provider its app-only token from the host server's OAuth service, for the resource
    /// (and audience) that the provider names under "oauthresourceid" and "oauthresourceaudience".
    /// </summary>
    internal sealed class AccessTokenService : IAccessTokenService
    {
        private readonly IOAuthService _oauthService;

        public AccessTokenService(IOAuthService oauthService)
        {
            _oauthService = oauthService ?? throw new ArgumentNullException(nameof(oauthService));
        }

        public string GetAppOnlyAccessToken(IDictionary<string, object> parameters)
        {
            if (parameters == null || !parameters.TryGetValue("oauthresourceid", out object resourceId) || resourceId == null)
            {
                throw new ArgumentException("oauthresourceid", nameof(parameters));
            }

            parameters.TryGetValue("oauthresourceaudience", out object audience);
            var resourceGuid = resourceId is Guid guid ? guid : Guid.Parse(resourceId.ToString());
            return _oauthService.GetOAuthAppOnlyToken(resourceGuid, audience as string, false)?.AccessToken;
        }
    }
}
