/*
 * Validates SAML 1.1 and SAML 2.0 token XML and maps the resulting claims identities to a user
 * name of the form label:value. Both public validators lead into GetTokenIdentities. It answers
 * from a cache keyed by the exact XML text until the token's ValidTo passes. Otherwise, under one
 * lock, it merges the caller's issuers into the single shared issuing authority and reads and
 * validates the token with the matching handler. ResolveClaimsToUserFullyQualifiedName then walks
 * identities and mappings, using GetClaim for case-insensitive claim lookups, and throws a
 * ClaimsException carrying the collected claim data when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Xml;

using SourceCode.Caching;

namespace SourceCode.Security.Claims
{
	/// <summary>
	/// Provides services to resolve security tokens and claims.
	/// </summary>
	public static class ClaimsResolver
	{
		// SAML1.1 token
		private static List<IssuingAuthority> _issuingAuthorities = new List<IssuingAuthority>();
		/// <summary>
		/// Guards _issuingAuthorities and both handlers while the issuers are merged and a token is
		/// read and validated.
		/// </summary>
		private static readonly object _issuersLock = new object();
		/// <summary>
		/// One configuration object is given to both handlers, so the settings made in the static
		/// constructor apply to SAML 1.1 and SAML 2.0 tokens alike.
		/// </summary>
		private static SecurityTokenHandlerConfiguration _configuration = new SecurityTokenHandlerConfiguration();

		private static SamlSecurityTokenHandler _securityTokenHandler = new SamlSecurityTokenHandler();
		// SAML2 token
		private static Saml2SecurityTokenHandler _securityTokenHandler2 = new Saml2SecurityTokenHandler();

		/// <summary>
		/// Static constructor sets up the Configuration for the security token handlers.
		/// </summary>
		static ClaimsResolver()
		{
			// Audience URIs are not checked and no X509 certificate validator is applied; issuer
			// checking goes through the registry set just below.
			_configuration.AudienceRestriction.AudienceMode = AudienceUriMode.Never;
			_configuration.CertificateValidator = X509CertificateValidator.None;
			// The registry is built over _issuingAuthorities, the same list that CombineIssuers
			// adds to before every uncached validation.
			_configuration.IssuerNameRegistry =
				new ValidatingIssuerNameRegistry(_issuingAuthorities);
			_securityTokenHandler.Configuration =
				_configuration;
			_securityTokenHandler2.Configuration =
				_configuration;
		}

		#region Public static functions for the service to execute.

		/// <summary>
		/// Maps the exact token XML, compared ordinally, to the token's ValidTo paired with its
		/// validated identities; the predicate treats an entry whose ValidTo is before the current
		/// UTC time as expired.
		/// </summary>
		private static Caching.Cache<string, KeyValuePair<DateTime, ReadOnlyCollection<ClaimsIdentity>>> _tokenIdentitiesCache = new Caching.Cache<string, KeyValuePair<DateTime, ReadOnlyCollection<ClaimsIdentity>>>("SourceCode.Security.Claims.ClaimsResolver.TokenToIdentitiesCache", 300, 300, 0, 0, StringComparer.Ordinal, (key, value) => value.Key < DateTime.UtcNow);
		
		/// <summary>
		/// Parses the token, validates it and returns an Enumerable of ClaimsIdentity objects.
		/// </summary>
		/// <param name="tokenXml">Saml2.0 token as an XML string.</param>
		/// <param name="issuers">CALRELIO issuer to validate the token.</param>
		/// <returns>Returns an Enumerable of ClaimsIdentity objects from the validated token.</returns>
		public static ReadOnlyCollection<ClaimsIdentity> ValidateSaml2TokenXml(string tokenXml, IList<Issuer> issuers)
		{
			// Uses the SAML2 handler; caching, the issuer merge and validation all happen in
			// GetTokenIdentities.
			return GetTokenIdentities(tokenXml, issuers, _securityTokenHandler2);
		}

		/// <summary>
		/// Parses the token, validates it and returns an Enumerable of ClaimsIdentity objects.
		/// </summary>
		/// <param name="tokenXml">Saml1.1 token as an XML string.</param>
		/// <param name="issuers">CALRELIO issuer to validate the token.</param>
		/// <returns>Returns an Enumerable of ClaimsIdentity objects from the validated token.</returns>
		public static ReadOnlyCollection<ClaimsIdentity> ValidateSaml11TokenXml(string tokenXml, IList<Issuer> issuers)
		{
			return GetTokenIdentities(tokenXml, issuers, _securityTokenHandler);
		}

		/// <summary>
		/// On a cache hit the issuers argument is never consulted, so issuers passed on a later
		/// call only take effect for token XML that is not cached.
		/// </summary>
		private static ReadOnlyCollection<ClaimsIdentity> GetTokenIdentities(string tokenXml, IList<Issuer> issuers, SecurityTokenHandler handler)
		{
			KeyValuePair<DateTime, ReadOnlyCollection<ClaimsIdentity>> valueTuple = default(KeyValuePair<DateTime, ReadOnlyCollection<ClaimsIdentity>>);
			ReadOnlyCollection<ClaimsIdentity> tokenIdentities = null;
			// A hit needs the cache enabled, the exact XML stored and a stored ValidTo still in
			// the future; for example a token valid to 10:00 UTC is served from the cache at 09:59
			// and revalidated at 10:01.
			if (_tokenIdentitiesCache.Configuration.Enabled && _tokenIdentitiesCache.TryGetValue(tokenXml, out valueTuple) && valueTuple.Key > DateTime.UtcNow)
				tokenIdentities = valueTuple.Value;
			if (tokenIdentities == null)
			{
				// Creates instance of XmlReader object and functions that are available to read token xml
				using (var sr = new StringReader(tokenXml))
				using (var xr = XmlReader.Create(sr))
				// The issuer lists are shared by every call, so they are refreshed and read under one lock.
				lock (_issuersLock)
				{
					// Refresh allowed issuers and thumbprints
					CombineIssuers(issuers);
					// Reads the token and returns an instance of the type of token reader
					var token =
						handler.ReadToken(xr);
					// Validates a token and returns the ClaimsIdentity objects that represent the claims in the token
					tokenIdentities =
						handler.ValidateToken(token);
					// The bootstrap context is set on the first identity only, keeping the parsed
					// token and handler so SecurityClaims.AuthenticateIIdentity can write the
					// token back out; ValidateToken must return at least one identity for this
					// index.
					tokenIdentities[0].BootstrapContext =
						new BootstrapContext(token, handler);
					// The entry is stored with the token's own ValidTo, so the check above stops
					// serving it once the token's validity ends.
					if (_tokenIdentitiesCache.Configuration.Enabled)
						_tokenIdentitiesCache[tokenXml] = new KeyValuePair<DateTime, ReadOnlyCollection<ClaimsIdentity>>(token.ValidTo, tokenIdentities);
				}
			}
			return tokenIdentities;
		}

		/// <summary>
		/// Parses the token, validates it and returns the CALRELIO built-in user name resolved from the configured mapping entries.
		/// </summary>
		/// <param name="identityCollection">A read only collection of ClaimIdentity.</param>
		/// <param name="mappings">A collection of mapping entries to resolve the CALRELIO user name from the passed collection of identities (tokens).</param>
		/// <returns>Returns the CALRELIO builtin user's fully qualified name.</returns>
		public static string ResolveClaimsToUserFullyQualifiedName(ReadOnlyCollection<ClaimsIdentity> identityCollection, IList<ClaimTypeMapping> mappings)
		{
			// Identities are tried in order, then mappings in order, then each mapping's
			// IdentityClaim maps in order, and the first claim found wins; for example label SP
			// and matching claim value user1 give SP:user1.
			var claimsDataList = new List<ClaimsCollectionData>();

			// data collection to use for throwing an ClaimsException exception.
			string claimName = null;
			// These keep the first non-blank name, issuer and original issuer seen across all
			// identities and fill the exception message when no mapping matches.
			string claimIssuer = null;
			string claimOriginalIssuer = null;

			foreach (var claim in identityCollection)
			{
				// collect for logging
				ClaimsCollectionData ccdCurrent =
					collectClaimsDataForLogging(ref claimName, ref claimIssuer, ref claimOriginalIssuer, claim);
				// Data is added for every identity visited, so when the method throws the list
				// covers all of them.
				claimsDataList.Add(ccdCurrent);


				foreach (var claimTypeMapping in mappings)
				{
					string securityLabel = claimTypeMapping.SecurityLabel;
					// Only IdentityClaim maps decide a match; this filter compares the mapping
					// type ordinally and case-sensitively, unlike the case-insensitive compares in
					// GetClaim.
					foreach (var claimTypeMap in claimTypeMapping.ClaimTypeMaps.Where(map => map.ClaimMappingType.Equals("IdentityClaim")).ToArray())
					{
						// Get the Claim Mapping "Identity Claim" - mandatory one.
						var claimMatch = GetClaim(claim.Claims, claimTypeMap.ClaimType, claimTypeMap.OriginalIssuer, null, claimTypeMap.ClaimValue);
						if (claimMatch != null)
						{
							// Try to get from Claim Mapping, "Security label Claim". If not existent, get it from the Claim type defines
							// and eventually, as a last resort, take it from the type mapping.
							ClaimTypeMap securityLabelClaimMap = claimTypeMapping.GetClaimTypeMap("SecurityLabelClaim");
							if (securityLabelClaimMap != null)
							{
								// The mapping's issuer name is passed with no value, so GetClaim
								// also requires claim.Issuer to match when that name is not blank;
								// without a match the mapping's own SecurityLabel is kept.
								var secLabelMatch = GetClaim(claim.Claims, securityLabelClaimMap.ClaimType, securityLabelClaimMap.OriginalIssuer, securityLabelClaimMap.ClaimTypeMapping.Issuer.IssuerName);
								if (secLabelMatch != null)
									securityLabel = secLabelMatch.Value;
							}
							// We found a match, let's provide a mapping (delegation is allowed).
							string userWithSource = String.Format("{0}:{1}", securityLabel, claimMatch.Value);
							return userWithSource;
						}
					}
				}
			}



			// Reached only after every identity was checked against every mapping without a match.
			var cex = new ClaimsException(String.Format(Properties.Resources.exTokenNotVerified, claimName, claimIssuer, claimOriginalIssuer));
			cex.ClaimsCollectionDataList = claimsDataList;

			throw cex;
		}

		/// <summary>
		/// Type and original issuer must always match; issuer and value are added to the filter
		/// depending on which are given. All compares are ordinal ignoring case, and the first
		/// match in enumeration order is returned, or null when none match.
		/// </summary>
		public static Claim GetClaim(this IEnumerable<Claim> collection, string claimType, string originalIssuer, string issuer, string value = null)
		{
			// Neither value nor issuer given: type and original issuer only.
			if (String.IsNullOrWhiteSpace(value) && String.IsNullOrWhiteSpace(issuer))
				return collection.Where(claim => String.Equals(claim.Type, claimType, StringComparison.OrdinalIgnoreCase) &&
									   String.Equals(claim.OriginalIssuer, originalIssuer, StringComparison.OrdinalIgnoreCase)
								).FirstOrDefault();
			// Value given, issuer blank: the value must match as well.
			if (!String.IsNullOrWhiteSpace(value) && String.IsNullOrWhiteSpace(issuer))
				return collection.Where(claim => String.Equals(claim.Type, claimType, StringComparison.OrdinalIgnoreCase) &&
									   String.Equals(claim.OriginalIssuer, originalIssuer, StringComparison.OrdinalIgnoreCase) &&
									   String.Equals(claim.Value, value, StringComparison.OrdinalIgnoreCase)
								).FirstOrDefault();
			// Issuer is given here; a whitespace-only value passes this IsNullOrEmpty test and is
			// compared literally, so value " " matches only a claim whose value is a single space.
			if (!String.IsNullOrEmpty(value))
				return collection.Where(claim => String.Equals(claim.Type, claimType, StringComparison.OrdinalIgnoreCase) &&
									   String.Equals(claim.OriginalIssuer, originalIssuer, StringComparison.OrdinalIgnoreCase) &&
									   String.Equals(claim.Issuer, issuer, StringComparison.OrdinalIgnoreCase) &&
									   String.Equals(claim.Value, value, StringComparison.OrdinalIgnoreCase)
								).FirstOrDefault();
			// Issuer given, value null or empty: issuer must match and the value is ignored.
			return collection.Where(claim => String.Equals(claim.Type, claimType, StringComparison.OrdinalIgnoreCase) &&
								   String.Equals(claim.OriginalIssuer, originalIssuer, StringComparison.OrdinalIgnoreCase) &&
								   String.Equals(claim.Issuer, issuer, StringComparison.OrdinalIgnoreCase)
							).FirstOrDefault();

		}

		#endregion

		#region Private functions

		/// <summary>
		/// Adds the given issuers and their thumbprints to the issuing authority used to validate tokens.
		/// </summary>
		/// <param name="issuers">The trusted issuers and thumbprints to add.</param>
		private static void CombineIssuers(IEnumerable<Issuer> issuers)
		{
			// A null list throws before any authority state is touched.
			if (issuers == null)
				throw new ArgumentNullException("issuers", Properties.Resources.exTrustedIssuersConfigNotExist);

			// Only one authority is ever kept; it is created on the first call and extended on
			// later ones.
			var authority = _issuingAuthorities.FirstOrDefault();
			if (authority == null)
				_issuingAuthorities.Add(authority = new IssuingAuthority("K2Issuers"));

			// Names and thumbprints are added only when absent and never removed, so the trusted
			// set only grows over the life of the process.
			foreach (var issuer in issuers)
			{
				if (!authority.Issuers.Contains(issuer.IssuerName))
					authority.Issuers.Add(issuer.IssuerName);
				foreach (var thumbprint in issuer.Thumbprints)
					if (!authority.Thumbprints.Contains(thumbprint))
						authority.Thumbprints.Add(thumbprint);
			}
		}

		#region Methods & Functions

		/// <summary>
		/// Each ref parameter is set only while still blank, so across repeated calls it keeps the
		/// first non-blank value found.
		/// </summary>
		private static ClaimsCollectionData collectClaimsDataForLogging(
			ref string claimName, ref string claimIssuer, ref string claimOriginalIssuer, ClaimsIdentity currentClaim)
		{
			ClaimsCollectionData ccdCurrent = new ClaimsCollectionData();
			ccdCurrent.AuthenticationType = currentClaim.AuthenticationType;
			ccdCurrent.IsAuthenticated = currentClaim.IsAuthenticated;
			ccdCurrent.Label = currentClaim.Label;
			ccdCurrent.Name = currentClaim.Name;
			ccdCurrent.NameClaimType = currentClaim.NameClaimType;
			ccdCurrent.RoleClaimType = currentClaim.RoleClaimType;

			if (String.IsNullOrWhiteSpace(claimName))
				claimName = currentClaim.Name;

			foreach (Claim cl in currentClaim.Claims)
			{
				ClaimData cdCurrent = new ClaimData(cl.Issuer,
										 cl.OriginalIssuer,
										 cl.Type,
										 cl.Value);
				ccdCurrent.ClaimsData.Add(cdCurrent);

				// Issuer and original issuer come from the first claim with a non-blank value,
				// which may belong to an earlier identity.
				if (String.IsNullOrWhiteSpace(claimIssuer))
					claimIssuer = cl.Issuer;
				if (String.IsNullOrWhiteSpace(claimOriginalIssuer))
					claimOriginalIssuer = cl.OriginalIssuer;
			}

			return ccdCurrent;
		}

		#endregion

		#endregion
	}
}
