/*
 * Validates SAML 1.1 and SAML 2.0 token XML against a list of configured issuers, then turns the
 * resulting claims identities into a "label:value" user name. The two Validate methods each pick a
 * handler and pass it to GetTokenIdentities. That method first checks a process-wide cache keyed
 * by the exact token XML. On a miss it configures the handler and has GetSecurityToken find a
 * token whose issuer name and signing certificate thumbprint match a configured issuer, then
 * validates it and caches the identities until the token's ValidTo.
 * ResolveClaimsToUserFullyQualifiedName walks those identities against claim type mappings, using
 * GetClaim for each lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.IdentityModel.Tokens;
using System.IO;
using Microsoft.IdentityModel.Claims;
using System.IdentityModel.Tokens;
using System.Diagnostics;
using Microsoft.IdentityModel.Protocols.WSTrust;
using System.Security.Principal;
using Microsoft.IdentityModel.Tokens.Saml11;
using System.Collections;
using Microsoft.IdentityModel.Tokens.Saml2;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Web;
using System.Web;
using System.IdentityModel.Selectors;
using SourceCode.Caching;

namespace SourceCode.Security.Claims
{
    public static class ClaimsResolver
    {
        /// <summary>
        /// Maps the raw token XML to a pair of the token's ValidTo time and the identities
        /// validated from it; the static field is shared by every caller in the process.
        /// </summary>
        private static Cache<string, KeyValuePair<DateTime, ClaimsIdentityCollection>> _tokenIdentitiesCache;

        static ClaimsResolver()
        {
            // Keys compare ordinally, so two token strings that differ only in case or whitespace
            // are cached separately. The last argument treats an entry as removable once its
            // stored ValidTo is earlier than the current UTC time.
            _tokenIdentitiesCache = new Cache<string, KeyValuePair<DateTime, ClaimsIdentityCollection>>(
                     "SourceCode.Security.Claims.ClaimsResolver.TokenToIdentitiesCache",
                     300,
                     300,
                     0,
                     0,
                     StringComparer.Ordinal,
                     (key, value) => value.Key < DateTime.UtcNow);
        }

        [Obsolete("Method does not handle multiple issuers with the same thumbprint. Method not used anymore.")]
        public static ConfigurationBasedIssuerNameRegistry BuildIssuerNameRegistry(IList<Issuer> issuers)
        {
            try
            {
                if (issuers != null)
                {
                    int issuerGroup = issuers.GroupBy(iss => iss.Thumbprints).Count();

                    if (issuerGroup > 1)
                    {
                        throw new NotSupportedException("There are more than one issuer with the same thumbprint.");
                    }

                    ConfigurationBasedIssuerNameRegistry issuerNameRegistry
                       = new ConfigurationBasedIssuerNameRegistry();

                    // To workaround an issue where the ValidateToken method seemed to append configured issuers we clear it up before adding the issuers.
                    issuerNameRegistry.ConfiguredTrustedIssuers.Clear();

                    foreach (Issuer issuer in issuers)
                    {
                        foreach (string thumbprint in issuer.Thumbprints)
                        {
                            try
                            {
                                // Turns an InvalidOperationException from registering a thumbprint
                                // into an exception whose message carries that thumbprint, keeping
                                // the original as the inner exception.
                                issuerNameRegistry.AddTrustedIssuer(thumbprint, issuer.IssuerName);
                            }
                            catch (InvalidOperationException ioe)
                            {
                                throw new Exception(string.Format(Resources.exTrustedIssuersExist, thumbprint), ioe);
                            }
                        }
                    }

                    return issuerNameRegistry;
                }
                else
                {
                    // A null issuer list is reported as missing trusted issuer configuration
                    // rather than returning an empty registry.
                    throw new Exception(Resources.exTrustedIssuersConfigNotExist);
                }
            }
            catch
            {
                // The bare rethrow keeps the original stack trace, so the try/catch leaves the
                // exceptions above unchanged.
                throw;
            }
        }

        /// <summary>
        /// A new handler is created on every call because GetTokenIdentities replaces the handler's
        /// configuration and issuer registry, so no handler state is shared between calls.
        /// </summary>
        public static ClaimsIdentityCollection ValidateSaml2TokenXml(string tokenXml, IList<Issuer> issuers)
        {
            Saml2SecurityTokenHandler tokenHandler = new Saml2SecurityTokenHandler();

            return GetTokenIdentities(tokenXml, issuers, tokenHandler);
        }

        public static ClaimsIdentityCollection ValidateSaml11TokenXml(string tokenXml, IList<Issuer> issuers)
        {
            Saml11SecurityTokenHandler handler = new Saml11SecurityTokenHandler();

            return GetTokenIdentities(tokenXml, issuers, handler);
        }

        /// <summary>
        /// Returns on the first mapping that fits, in identity order and then mapping order. A
        /// mapping fits an identity when that identity holds its IdentityProviderClaim; the result
        /// is then the security label, a colon and the value of the IdentityClaim. If no mapping
        /// fits any identity, a ClaimsException carries the claim data of every identity.
        /// </summary>
        public static string ResolveClaimsToUserFullyQualifiedName(ClaimsIdentityCollection identityCollection, IList<ClaimTypeMapping> mappings)
        {
            List<ClaimsCollectionData> claimsCollectionList = new List<ClaimsCollectionData>();

            string firstIdentityName = null;
            // These keep the first non-empty issuer and original issuer seen across all claims so
            // the final exception message can name them.
            string originalIssuers = null, issuers = null;

            foreach (IClaimsIdentity claimIdentity in identityCollection)
            {
                ClaimsIdentity identity = (ClaimsIdentity)claimIdentity;

                ClaimsCollectionData claimsCollection = new ClaimsCollectionData();
                claimsCollection.AuthenticationType = identity.AuthenticationType;
                claimsCollection.IsAuthenticated = identity.IsAuthenticated;
                claimsCollection.Label = identity.Label;
                claimsCollection.Name = identity.Name;
                claimsCollection.NameClaimType = identity.NameClaimType;
                claimsCollection.RoleClaimType = identity.RoleClaimType;

                // Takes the first non-empty identity name, so identities without a name are
                // skipped for the error message.
                if (string.IsNullOrEmpty(firstIdentityName))
                {
                    firstIdentityName = identity.Name;
                }

                foreach (Claim claim in identity.Claims)
                {
                    ClaimData claimData = new ClaimData(claim.Issuer, claim.OriginalIssuer, claim.ClaimType, claim.Value);

                    claimsCollection.ClaimsData.Add(claimData);

                    // Keep the first issuer. This is for debug purposes
                    if (string.IsNullOrEmpty(issuers))
                    {
                        issuers = claim.Issuer;
                    }

                    // Keep the first original issuer. This is for debug purposes
                    if (string.IsNullOrEmpty(originalIssuers))
                    {
                        originalIssuers = claim.OriginalIssuer;
                    }
                }

                // Save the claim data, this is for debug purposes
                claimsCollectionList.Add(claimsCollection);

                // Map cliams ..
                foreach (ClaimTypeMapping mapping in mappings)
                {
                    // The mapping's own label is the default; a SecurityLabelClaim found below
                    // overrides it.
                    string securityLabel = mapping.SecurityLabel;

                    ClaimTypeMap identityProviderClaimMap = mapping.GetClaimTypeMap("IdentityProviderClaim");
                    // The issuer name compared here comes from the mapping's configured issuer, so
                    // a claim from another issuer with the same type and value does not select
                    // this mapping.
                    if (identityProviderClaimMap != null &&
                        GetClaim(identity.Claims, identityProviderClaimMap.ClaimType, identityProviderClaimMap.OriginalIssuer, identityProviderClaimMap.ClaimTypeMapping.Issuer.IssuerName, identityProviderClaimMap.ClaimValue) != null)
                    {
                        ClaimTypeMap identityMap;

                        identityMap = identityMap = mapping.GetClaimTypeMap("IdentityClaim");

                        // An empty OriginalIssuer becomes null so that it matches claims whose
                        // OriginalIssuer is null; string.Equals treats "" and null as different.
                        // No value is passed, so any value of that claim type is accepted.
                        Claim identityClaim = GetClaim(identity.Claims, identityMap.ClaimType, !string.IsNullOrEmpty(identityMap.OriginalIssuer) ? identityMap.OriginalIssuer : null, identityMap.ClaimTypeMapping.Issuer.IssuerName, null);
                        ClaimTypeMap securityLabelMap = mapping.GetClaimTypeMap("SecurityLabelClaim");

                        if (securityLabelMap != null)
                        {
                            Claim securityLabelClaim = GetClaim(identity.Claims, securityLabelMap.ClaimType, securityLabelMap.OriginalIssuer, securityLabelMap.ClaimTypeMapping.Issuer.IssuerName, null);
                            if (securityLabelClaim != null)
                            {
                                // Example: a mapping labelled "K2" whose label claim on this
                                // identity has the value "Corp" yields "Corp:" followed by the
                                // identity claim value.
                                securityLabel = securityLabelClaim.Value;
                            }
                        }

                        if (identityClaim != null)
                        {
                            // Example: label "K2" and identity claim value "user1" give
                            // "K2:user1".
                            return string.Format("{0}:{1}", securityLabel, identityClaim.Value);
                        }
                        else
                        {
                            // The exception carries only the current identity's claim data,
                            // because the provider matched but the identity claim was absent.
                            throw new ClaimsException(Resources.exNoClaimMapping)
                            {
                                ClaimsCollectionDataList = { claimsCollection }
                            };
                        }
                    }
                }
            }

            // Reached only when no mapping's provider claim was found on any identity; it also
            // covers an empty identity collection, with null name and issuers in the message.
            throw new ClaimsException(string.Format(Resources.exTokenNotVerified, firstIdentityName, issuers, originalIssuers))
            {
                ClaimsCollectionDataList = claimsCollectionList
            };
        }

        /// <summary>
        /// Finds the first claim whose type and OriginalIssuer match, ignoring case. Issuer and
        /// value are also compared only when they are non-empty. A null originalIssuer matches only
        /// claims whose OriginalIssuer is null.
        /// </summary>
        public static Claim GetClaim(this IEnumerable<Claim> collection, string claimType, string originalIssuer, string issuer, string value)
        {
            Claim foundClaim;

            // Example: GetClaim(claims, "role", null, null, "admin") takes the second branch and
            // matches type, original issuer and value but ignores the Issuer.
            if (string.IsNullOrEmpty(value) && string.IsNullOrEmpty(issuer))
            {
                foundClaim = collection.Where(claim => string.Equals(claim.ClaimType, claimType, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(claim.OriginalIssuer, originalIssuer, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }
            else if (!string.IsNullOrEmpty(value) && string.IsNullOrEmpty(issuer))
            {
                foundClaim = collection.Where(claim => string.Equals(claim.ClaimType, claimType, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(claim.OriginalIssuer, originalIssuer, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(claim.Value, value, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }
            else if (!string.IsNullOrEmpty(value))
            {
                foundClaim = collection.Where(claim => string.Equals(claim.ClaimType, claimType, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(claim.OriginalIssuer, originalIssuer, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(claim.Issuer, issuer, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(claim.Value, value, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }
            else
            {
                foundClaim = collection.Where(claim => string.Equals(claim.ClaimType, claimType, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(claim.OriginalIssuer, originalIssuer, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(claim.Issuer, issuer, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }

            return foundClaim;
        }

        [Obsolete("Method threw a NullRefenceException if token is expired. Method not used anymore.")]
        public static DateTime GetSaml11TokenExpiration(string tokenXml, IList<Issuer> issuers)
        {
            Saml11SecurityTokenHandler securityTokenHandler = new Saml11SecurityTokenHandler();

            return GetTokenExpiry(tokenXml, issuers, securityTokenHandler);
        }

        [Obsolete("Method threw a NullRefenceException if token is expired. Method not used anymore.")]
        public static DateTime GetSaml2TokenExpiration(string tokenXml, IList<Issuer> issuers)
        {
            Saml2SecurityTokenHandler securityTokenHandler = new Saml2SecurityTokenHandler();

            return GetTokenExpiry(tokenXml, issuers, securityTokenHandler);
        }


        /// <summary>
        /// Returns DateTime.MinValue when no configured issuer matched the token, because
        /// GetSecurityToken then returns null.
        /// </summary>
        private static DateTime GetTokenExpiry(string tokenXml, IList<Issuer> issuers, SecurityTokenHandler securityTokenHandler)
        {
            // The configuration has to be created first, because GetSecurityToken writes its
            // IssuerNameRegistry into it.
            SetTokenHandlerConfig(securityTokenHandler);
            DateTime tokenExpiry = DateTime.MinValue;

            System.IdentityModel.Tokens.SecurityToken token = GetSecurityToken(tokenXml, issuers, securityTokenHandler);

            if (token != null)
            {
                tokenExpiry = token.ValidTo;
            }

            return tokenExpiry;
        }

        /// <summary>
        /// Replaces the handler's configuration with a fresh one so that settings from an earlier
        /// use do not carry over; audience URIs are never checked.
        /// </summary>
        private static void SetTokenHandlerConfig(SecurityTokenHandler securityTokenHandler)
        {
            securityTokenHandler.Configuration = new SecurityTokenHandlerConfiguration();
            securityTokenHandler.Configuration.AudienceRestriction.AudienceMode = AudienceUriMode.Never;
            securityTokenHandler.Configuration.CertificateValidator = X509CertificateValidator.None;
        }

        /// <summary>
        /// Tries every issuer and every thumbprint in order and returns the first token whose
        /// assertion issuer equals the issuer's name and whose signing certificate has that
        /// thumbprint, both compared without case. Returns null when no pair matches.
        /// </summary>
        private static System.IdentityModel.Tokens.SecurityToken GetSecurityToken(string tokenXml, IList<Issuer> issuers, SecurityTokenHandler securityTokenHandler)
        {
            foreach (Issuer issuer in issuers)
            {
                // One registry per issuer, so its thumbprints accumulate on each pass of the inner
                // loop while thumbprints of earlier issuers are not included.
                ConfigurationBasedIssuerNameRegistry issuerNameRegistry = new ConfigurationBasedIssuerNameRegistry();

                foreach (string thumbprint in issuer.Thumbprints)
                {
                    issuerNameRegistry.AddTrustedIssuer(thumbprint, issuer.IssuerName);
                    securityTokenHandler.Configuration.IssuerNameRegistry = issuerNameRegistry;

                    // A new reader over the same XML is created for every thumbprint because
                    // ReadToken consumes the reader it is given.
                    XmlReader reader = XmlReader.Create(new StringReader(tokenXml));

                    System.IdentityModel.Tokens.SecurityToken token = securityTokenHandler.ReadToken(reader);

                    if (token != null)
                    {
                        if (token is System.IdentityModel.Tokens.SamlSecurityToken)
                        {
                            // The SAML 1.1 path expects the assertion to be a Saml11Assertion
                            // whose issuer token is an X509 token; the certificate is taken from
                            // that token.
                            X509Certificate2 cert = ((System.IdentityModel.Tokens.X509SecurityToken)(((Microsoft.IdentityModel.Tokens.Saml11.Saml11Assertion)((System.IdentityModel.Tokens.SamlSecurityToken)token).Assertion).IssuerToken)).Certificate;
                            if ((token as System.IdentityModel.Tokens.SamlSecurityToken).Assertion.Issuer.Equals(issuer.IssuerName, StringComparison.OrdinalIgnoreCase) && cert.Thumbprint.Equals(thumbprint, StringComparison.OrdinalIgnoreCase))
                            {
                                return token;
                            }
                        }
                        else if (token is Microsoft.IdentityModel.Tokens.Saml2.Saml2SecurityToken)
                        {
                            X509Certificate2 cert = ((System.IdentityModel.Tokens.X509SecurityToken)((Microsoft.IdentityModel.Tokens.Saml2.Saml2SecurityToken)token).IssuerToken).Certificate;
                            if ((token as Microsoft.IdentityModel.Tokens.Saml2.Saml2SecurityToken).Assertion.Issuer.Value.Equals(issuer.IssuerName, StringComparison.OrdinalIgnoreCase) && cert.Thumbprint.Equals(thumbprint, StringComparison.OrdinalIgnoreCase))
                            {
                                return token;
                            }
                        }
                    }
                }
            }

            // Every issuer/thumbprint pair was tried without a match; the failure is only traced,
            // and the caller receives null.
            Trace.WriteLine(string.Format(DateTime.UtcNow + ": Failed to retrieve a SecurityToken Issuer."), "SourceCode.Security.Claims.ClaimsResolver");

            return null;
        }

        /// <summary>
        /// Returns cached identities for identical token XML while the cached token is still valid.
        /// Otherwise it reads, matches, validates and, when caching is enabled, stores the result.
        /// </summary>
        private static ClaimsIdentityCollection GetTokenIdentities(string tokenXml, IList<Issuer> issuers, SecurityTokenHandler handler)
        {
            KeyValuePair<DateTime, ClaimsIdentityCollection> value = default(KeyValuePair<DateTime, ClaimsIdentityCollection>);
            ClaimsIdentityCollection identityCollection = null;

            // A hit needs caching enabled, an entry for this exact XML, and a stored ValidTo still
            // in the future; otherwise the token is validated again.
            if (_tokenIdentitiesCache.Configuration.Enabled && _tokenIdentitiesCache.TryGetValue(tokenXml, out value) && value.Key > DateTime.UtcNow)
            {
                identityCollection = value.Value;
            }

            if (identityCollection == null)
            {
                SetTokenHandlerConfig(handler);
                System.IdentityModel.Tokens.SecurityToken token = GetSecurityToken(tokenXml, issuers, handler);
                identityCollection = handler.ValidateToken(token);
                // The token just validated is attached as the bootstrap token of the first
                // identity, so later code can reach the raw token.
                identityCollection[0].BootstrapToken = token;

                if (_tokenIdentitiesCache.Configuration.Enabled)
                {
                    // The entry expires with the token itself: its key is the token's ValidTo,
                    // which the lookup above and the cache's predicate both compare against the
                    // current UTC time.
                    _tokenIdentitiesCache[tokenXml] = new KeyValuePair<DateTime, ClaimsIdentityCollection>(token.ValidTo, identityCollection);
                }
            }

            return identityCollection;
        }
    }
}
