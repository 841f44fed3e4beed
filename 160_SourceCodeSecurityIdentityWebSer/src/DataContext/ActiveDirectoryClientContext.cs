/*
 * Builds the caller's memberOf URL from the OAuth state and fetches it with the given bearer
 * token. Each directory object marked as a role becomes a role claim on the principal's identity.
 * That identity is changed in place, and the same instance is returned.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Security.OAuth;
using SourceCode.Web.Api.Common.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;

namespace SourceCode.Security.Identity.WebServices.DataContext
{
    /// <summary>
    /// Reads the signed-in user's directory roles from the directory Graph API (the resource the consent
    /// token was issued for) and adds them to the user's identity as role claims.
    /// </summary>
    public static class ActiveDirectoryClientContext
    {
        /// <summary>
        /// {0} is the resource audience without its trailing slash and {1} is the entity_id value;
        /// audience "A/" and id "T" give "A/T/me/memberOf?api-version=1.6".
        /// </summary>
        private const string MemberOfFormat = "{0}/{1}/me/memberOf?api-version=1.6";
        /// <summary>
        /// One client shared by every call; headers are set on each request message, not on this
        /// shared client, so concurrent calls do not mix tokens.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public static async Task<ClaimsIdentity> AddDirectoryRoles(ClaimsPrincipal claimsPrincipal, OAuthState oAuthState, string accessToken)
        {
            if (null == claimsPrincipal)
                throw new ArgumentNullException(nameof(claimsPrincipal));

            if (null == oAuthState)
                throw new ArgumentNullException(nameof(oAuthState));

            // TrimEnd strips any trailing slashes so the separator in the format string is not
            // doubled.
            string memberOfUri = string.Format(MemberOfFormat, oAuthState.ResourceAudience.TrimEnd('/'), oAuthState.CustomValues["entity_id"]);
            DevLog.Debug($"{nameof(ActiveDirectoryClientContext)}.{nameof(AddDirectoryRoles)}: GET {memberOfUri}");

            var request = new HttpRequestMessage(HttpMethod.Get, memberOfUri);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var response = await _httpClient.SendAsync(request);
            // A non-success status throws here, so no claims are added and the exception reaches
            // the caller.
            response.EnsureSuccessStatusCode();
            var memberOf = JObject.Parse(await response.Content.ReadAsStringAsync());

            // Assumes the primary identity is a ClaimsIdentity; claims go onto it directly, so the
            // caller's principal sees them.
            var identity = (ClaimsIdentity)claimsPrincipal.Identity;
            // A body with no value array yields no roles; objects whose objectType is not Role are
            // skipped.
            foreach (var directoryObject in memberOf["value"] ?? new JArray())
            {
                if ((string)directoryObject["objectType"] == "Role")
                {
                    // Uses the identity's own role claim type so that IsInRole checks see these
                    // roles; calling again adds the same claims a second time.
                    identity.AddClaim(new Claim(identity.RoleClaimType, (string)directoryObject["displayName"]));
                }
            }

            return identity;
        }
    }
}
