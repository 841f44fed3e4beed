/*
 * Builds one STS configuration per web application and keeps it in Application state under a fixed
 * key. Its constructor looks up the issuer by the IssuerName and Thumbprint settings, loads the
 * signing certificate and sets token lifetimes. WsFedControllerBase asks it for a TokenService per
 * sign-in, and FederationMetadataHandler asks it for metadata. The metadata entity is built on
 * first request and reused afterwards.
 */
using System;
using System.Configuration;
using System.IdentityModel.Metadata;
using System.IdentityModel.Tokens;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Configuration;
using SourceCode.Security.Claims;
using SourceCode.Security.Cryptography;
using SourceCode.Security.Claims.Web.Shared;


namespace SourceCode.Security.Claims.Sts.TokenService
{
    public class TokenServiceConfig : System.IdentityModel.Configuration.SecurityTokenServiceConfiguration
    {
        static readonly object _syncRoot = new object();


        static readonly string _customSecurityTokenServiceConfigurationKey =
            "CustomSecurityTokenServiceConfigurationKey";

        /// <summary>
        /// Set once in the constructor. TokenService uses its ID to choose realms, and metadata
        /// uses its name and URI.
        /// </summary>
        internal Issuer Issuer { get; private set; }
        
        /// <summary>
        /// Needs a current HttpContext. The unlocked read serves the common case, and the second
        /// read inside the lock ensures concurrent first requests create only one instance.
        /// </summary>
        public static TokenServiceConfig Current
        {
            get
            {
                var appState = HttpContext.Current.Application;
                var tokenServiceConfig = appState.Get(_customSecurityTokenServiceConfigurationKey) as TokenServiceConfig;
                if (tokenServiceConfig == null)
                {
                    lock (_syncRoot)
                    {
                        tokenServiceConfig = appState.Get(_customSecurityTokenServiceConfigurationKey) as TokenServiceConfig;
                        if (tokenServiceConfig == null)
                        {
                            tokenServiceConfig = new TokenServiceConfig();
                            appState.Add(_customSecurityTokenServiceConfigurationKey, tokenServiceConfig);
                        }
                    }
                }
                return tokenServiceConfig;
            }
        }

        /// <summary>
        /// The base class receives IssuerName from ConfigurationManager, and the same setting is
        /// read again for the issuer lookup.
        /// </summary>
        public TokenServiceConfig() : base(ConfigurationManager.AppSettings["IssuerName"])
        {
            var issuerName = WebConfigurationManager.AppSettings["IssuerName"];
            var issuerThumbprint = WebConfigurationManager.AppSettings["Thumbprint"];

            Issuer = ConnectionClass.GetClaimsManagement(true).GetIssuer(issuerName, issuerThumbprint);
            // Without a matching issuer record no configuration can be built, so Current throws on
            // every call.
            if (Issuer == null)
                throw new ArgumentNullException("Issuer");


            // Looked up by the issuer record's thumbprint from the default store, not by the
            // Thumbprint app setting.
            SigningCredentials = new X509SigningCredentials(X509Certificates.GetCertificateFromStore(X509FindType.FindByThumbprint, Issuer.Thumbprint));

            // Tells WIF which class CreateSecurityTokenService instantiates, passing this
            // configuration to its constructor.
            SecurityTokenService = typeof(TokenService);
            // Double.Parse throws if SessionTokenLifetime is missing or not numeric. For example,
            // 3600 gives a one-hour default lifetime.
            double tokenLifeTimeInSecond = Double.Parse(WebConfigurationManager.AppSettings["SessionTokenLifetime"]);
            // Set token lifetime to session lifetime
            DefaultTokenLifetime = TimeSpan.FromSeconds(tokenLifeTimeInSecond);

            // Set maximum signing token lifetime to 1 day
            MaximumTokenLifetime = TimeSpan.FromDays(1);
        }
        public void SerializeMetadata(Stream stream)
        {
            var serializer = new MetadataSerializer();
            serializer.WriteMetadata(stream, generateEntities());
        }

        /// <summary>
        /// Cached metadata. It is set without the lock, so it reflects the issuer and signing
        /// credentials from construction.
        /// </summary>
        EntityDescriptor _entity;

        EntityDescriptor generateEntities()
        {
            if (_entity != null)
                return _entity;

            var sts = new SecurityTokenServiceDescriptor();

            //Offered claims
            FillOfferedClaimTypes(sts.ClaimTypesOffered);

            //Endpoints
            FillEndpoints(sts);

            //protocols
            FillSupportedProtocols(sts);

            //Keys
            FillSigningKey(sts);

            // Setting SigningCredentials makes the serializer sign the metadata document with the
            // issuer certificate.
            _entity = new EntityDescriptor(new EntityId(Issuer.IssuerName)) { SigningCredentials = SigningCredentials };
            _entity.RoleDescriptors.Add(sts);
            return _entity;
        }

        void FillSigningKey(SecurityTokenServiceDescriptor sts)
        {
            // Publishes the signing key so relying parties can verify tokens issued by this STS.
            var signingKey = new KeyDescriptor(SigningCredentials.SigningKeyIdentifier) { Use = KeyType.Signing };
            sts.Keys.Add(signingKey);
        }

        void FillSupportedProtocols(SecurityTokenServiceDescriptor sts)
        {
            // Advertises the WS-Federation protocol namespace.
            sts.ProtocolsSupported.Add(new Uri("http://docs.oasis-open.org/wsfed/federation/200706"));
        }

        void FillEndpoints(SecurityTokenServiceDescriptor sts)
        {
            // The same issuer URI is published as both the passive and the token service endpoint.
            var endpointAddress = new System.IdentityModel.Protocols.WSTrust.EndpointReference(Issuer.Uri);

            sts.PassiveRequestorEndpoints.Add(endpointAddress);
            sts.SecurityTokenServiceEndpoints.Add(endpointAddress);
        }

        /// <summary>
        /// Lists claim types advertised in metadata. GetOutputClaimsIdentity is not limited to
        /// these.
        /// </summary>
        void FillOfferedClaimTypes(System.Collections.Generic.ICollection<DisplayClaim> claimTypes)
        {
            //These are the claims that we are offering to our consumers ie we serve these type of claims
            claimTypes.Add(
                new DisplayClaim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn", "UPN", "UPN of the user"));
            claimTypes.Add(new DisplayClaim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "Name", "The display name for the user"));
            claimTypes.Add(
                new DisplayClaim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname", "Given Name", "First name of the user"));
            claimTypes.Add(
                new DisplayClaim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname", "Surname", "Last name of the user"));

            claimTypes.Add(
                new DisplayClaim(
                    "http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationinstant", "Authentication Instant",
                    "The time (UTC) at which the user authenticated to the identity provider"));
            claimTypes.Add(
                new DisplayClaim(
                    "http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod", "Authentication Method",
                    "The method of authentication used by the identity provider"));
            claimTypes.Add(
                new DisplayClaim(
                    "http://schemas.microsoft.com/identity/claims/tenantid", "TenantId",
                    "Identifier for the user's tenant"));
            claimTypes.Add(
                new DisplayClaim(
                    "http://schemas.microsoft.com/identity/claims/identityprovider", "IdentityProvider",
                    "Identity provider for the user"));
        }
    }
}
