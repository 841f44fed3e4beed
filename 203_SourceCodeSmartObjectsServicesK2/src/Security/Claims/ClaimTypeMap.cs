/*
 * Mirrors a claim type map from SourceCode.Security.Claims as a plain property bag and converts
 * between the two shapes. The two Convert overloads copy the same five fields (ID, OriginalIssuer,
 * ClaimType, ClaimValue, ClaimMappingType) in opposite directions. GetEnumarable applies the
 * API-to-local conversion across a sequence, one item at a time.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Security.Claims
{
    public class ClaimTypeMap
    {
        public string ClaimMappingType
        {
            get; set;
        }

        public string ClaimType
        {
            get; set;
        }

        public string ClaimValue
        {
            get; set;
        }

        public int ID
        {
            get; set;
        }

        public string OriginalIssuer
        {
            get; set;
        }

        /// <summary>
        /// Builds the security API object that the claims ManagementService passes to
        /// AddClaimTypeMap and UpdateClaimTypeMap. There is no null check, so a null argument
        /// throws NullReferenceException when its first property is read.
        /// </summary>
        internal static SourceCode.Security.Claims.ClaimTypeMap Convert(ClaimTypeMap ClaimTypeMap)
        {
            return new SourceCode.Security.Claims.ClaimTypeMap()
            {
                ID = ClaimTypeMap.ID,
                OriginalIssuer = ClaimTypeMap.OriginalIssuer,
                ClaimType = ClaimTypeMap.ClaimType,
                ClaimValue = ClaimTypeMap.ClaimValue,
                ClaimMappingType = ClaimTypeMap.ClaimMappingType
            };
        }

        /// <summary>
        /// Does the reverse copy for values read from the server. A null argument throws in the
        /// same way.
        /// </summary>
        internal static ClaimTypeMap Convert(SourceCode.Security.Claims.ClaimTypeMap claimTypeMap)
        {
            return new ClaimTypeMap()
            {
                ID = claimTypeMap.ID,
                OriginalIssuer = claimTypeMap.OriginalIssuer,
                ClaimType = claimTypeMap.ClaimType,
                ClaimValue = claimTypeMap.ClaimValue,
                ClaimMappingType = claimTypeMap.ClaimMappingType
            };
        }

        /// <summary>
        /// The conversion is deferred by yield return, so the source is read only while the result
        /// is enumerated. This is why callers finish it with ToArray while their connection is
        /// still open.
        /// </summary>
        internal static IEnumerable<ClaimTypeMap> GetEnumarable(IEnumerable<SourceCode.Security.Claims.ClaimTypeMap> claimTypeMaps)
        {
            foreach (SourceCode.Security.Claims.ClaimTypeMap claimTypeMap in claimTypeMaps)
            {
                yield return ClaimTypeMap.Convert(claimTypeMap);
            }
        }
    }
}
