/*
 * Summarizes claim type mappings per security label and records for each label whether it counts
 * as a service account. One path converts mappings one to one and takes the flag from
 * ClaimTypeInfo. The other reads every mapping from the claims management API and groups the
 * mappings by label.
 */
using SourceCode.Security.Claims;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Security.Claims
{
    public class SecurityLabelClaimsMap
    {
        public string SecurityLabel { get; set; }

        public bool ServiceAccount { get; set; }

        public static SecurityLabelClaimsMap Convert(SourceCode.Security.Claims.ClaimTypeMapping value)
        {
            return new SecurityLabelClaimsMap()
            {
                SecurityLabel = value.SecurityLabel,
                ServiceAccount = value.ClaimTypeInfo
            };
        }

        /// <summary>
        /// Returns null, not an empty sequence, when the API is null or reports no mappings. A
        /// label is flagged only when exactly two mappings share it, so labels K2, K2 and SP give
        /// K2 true and SP false.
        /// </summary>
        public static IEnumerable<SecurityLabelClaimsMap> GetEnumerator(ClaimsManagement claimsManagementAPI)
        {
            IEnumerable<SecurityLabelClaimsMap> securityLabelClaimsMaps = null;

            if (claimsManagementAPI != null)
            {
                IEnumerable<SourceCode.Security.Claims.ClaimTypeMapping> claimTypes = claimsManagementAPI.GetClaimTypeMappings().EmptyIfNull();
                if (claimTypes.Count() > 0)
                {
                    // The grouping is deferred, so it runs over claimTypes again each time the
                    // result is enumerated.
                    securityLabelClaimsMaps = claimTypes.GroupBy(ctm => ctm.SecurityLabel).Select(grp => new SecurityLabelClaimsMap { SecurityLabel = grp.Key, ServiceAccount = grp.Count() == 2 });
                }
            }
            return securityLabelClaimsMaps;
        }

        /// <summary>
        /// Produces one result per mapping with no merging, unlike the API overload, which groups
        /// by label.
        /// </summary>
        public static IEnumerable<SecurityLabelClaimsMap> GetEnumerator(IEnumerable<SourceCode.Security.Claims.ClaimTypeMapping> values)
        {
            foreach (SourceCode.Security.Claims.ClaimTypeMapping value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }
    }
}
