/*
 * Maps claim type mappings between the platform's SourceCode.Security.Claims model and this flat
 * service model, field by field and in both directions, and converts whole platform sequences
 * lazily. The platform fields UserSPStsRstr and GroupSPStsRstr appear here as UserTokenIdentifier
 * and GroupTokenIdentifier.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Security.Claims
{
    public class ClaimTypeMapping
    {
        public bool ClaimTypeInfo { get; set; }

        public string GroupTokenIdentifier { get; set; }

        public int ID { get; set; }

        public string IssuerName { get; set; }

        public string NameIdentityIssuer { get; set; }

        public string SecurityLabel { get; set; }

        public string UserTokenIdentifier { get; set; }

        /// <summary>
        /// The platform issuer is reduced to its Name, so a platform mapping whose Issuer is null
        /// throws NullReferenceException here.
        /// </summary>
        public static ClaimTypeMapping Convert(SourceCode.Security.Claims.ClaimTypeMapping value)
        {
            return new ClaimTypeMapping()
            {
                ID = value.ID,
                SecurityLabel = value.SecurityLabel,
                IssuerName = value.Issuer.Name,
                ClaimTypeInfo = value.ClaimTypeInfo,
                NameIdentityIssuer = value.NameIdentityIssuer,
                UserTokenIdentifier = value.UserSPStsRstr,
                GroupTokenIdentifier = value.GroupSPStsRstr
            };
        }

        public static SourceCode.Security.Claims.ClaimTypeMapping Convert(ClaimTypeMapping value)
        {
            return new SourceCode.Security.Claims.ClaimTypeMapping()
            {
                ID = value.ID,
                SecurityLabel = value.SecurityLabel,
                ClaimTypeInfo = value.ClaimTypeInfo,
                NameIdentityIssuer = value.NameIdentityIssuer,
                UserSPStsRstr = value.UserTokenIdentifier,
                GroupSPStsRstr = value.GroupTokenIdentifier
            };
        }

        /// <summary>
        /// Nothing is converted until the result is enumerated. A null sequence is not replaced, so
        /// enumerating the result of a null argument throws NullReferenceException.
        /// </summary>
        internal static IEnumerable<ClaimTypeMapping> GetEnumarable(IEnumerable<SourceCode.Security.Claims.ClaimTypeMapping> claimTypeMappings)
        {
            foreach (SourceCode.Security.Claims.ClaimTypeMapping claimTypeMapping in claimTypeMappings)
            {
                yield return Convert(claimTypeMapping);
            }
        }
    }
}
