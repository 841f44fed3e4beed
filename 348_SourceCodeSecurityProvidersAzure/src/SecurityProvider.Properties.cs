/*
 * Exposes the provider's settings and its lazily resolved services: the OAuth service, the OAuth
 * resource and the realm ID, plus a graph client context built fresh from a current token on every
 * read. Settings are filled by the two Init methods, and each lazily loaded value is kept in its
 * backing field once set.
 */
using System;
using SourceCode.Azure.ActiveDirectory;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.OAuth;
using SourceCode.Security.Providers.AzureActiveDirectory.Properties;

namespace SourceCode.Security.Providers.AzureActiveDirectory
{
    public sealed partial class SecurityProvider
    {
        /// <summary>
        /// Builds a new context on each read. It yields null when building throws
        /// ArgumentNullException, which includes the case where OAuthResourceId is Guid.Empty and
        /// OAuthToken throws.
        /// </summary>
        public AADGraphClientContext AadGraphClientContext
        {
            get
            {
                try
                {
                    return new AADGraphClientContext(OAuthToken.AccessToken,
                        SecurityLabel, ResolveNestedGroups, BaseUrl);
                }
                catch (ArgumentNullException)
                {
                    return null;
                }
            }
        }
        public string SecurityLabel { get; private set; }

        public string BaseUrl { get; private set; }

        /// <summary>
        /// Throws ArgumentNullException while OAuthResourceId is empty; other failures from the
        /// OAuth service are logged and rethrown.
        /// </summary>
        public OAuthToken OAuthToken
        {
            get
            {
                if (OAuthResourceId == Guid.Empty)
                {
                    throw new ArgumentNullException(Resources.error_OAuthResourceNull);
                }

                try
                {
                    // Use the server Session so we always have a OAuthToken as long as the provider in configured.
                    // It is not our responsibility to account for insufficient security.
                    return OAuthService.GetOAuthTokenBySession(_securityManager.GetDefaultServerSession(), OAuthResourceId, OAuthResourceAudience, false);
                }
                catch (Exception ex)
                {
                    _logger.LogErrorMessage(MessageSource, ex.Message);
                    throw;
                }
            }
        }

        public string RealmId
        {
            get
            {
                if (string.IsNullOrEmpty(_realmId))
                {
                    // The realm is the entity_id value among the OAuth resource's token values; a
                    // missing key throws.
                    _realmId = OAuthResource.TokenValues["entity_id"].Value;
                }

                return _realmId;
            }

            set => _realmId = value;
        }

        public IOAuthService OAuthService
        {
            get
            {
                // Resolved once through the marshalling stored by Init and kept in a static field
                // shared by all instances.
                if (_oAuthService == null)
                {
                    _oAuthService =
                        (IOAuthService)_serviceMarshalling.GetHostedService(typeof(IOAuthService));
                }

                return _oAuthService;
            }

            set => _oAuthService = value;
        }

        public OAuthResource OAuthResource
        {
            get
            {
                if (_oAuthResource == null)
                {
                    // Loaded once; a later change to OAuthResourceId does not reload it.
                    _oAuthResource = OAuthService.GetOAuthResource(OAuthResourceId);
                }

                return _oAuthResource;
            }

            set => _oAuthResource = value;
        }

        public Guid OAuthResourceId { get; set; }

        public string OAuthResourceAudience { get; set; }

        public bool ResolveNestedGroups { get; private set; }

        /// <summary>
        /// Returns the raw cached value, which is -1 until GetTokenTimeFromConfig has run once.
        /// </summary>
        internal static int GetTokenDuration => _tokenDuration;
    }
}
