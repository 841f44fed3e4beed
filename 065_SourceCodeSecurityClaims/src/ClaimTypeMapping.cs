/*
 * Holds the claim type maps for one issuer, security label and ClaimTypeInfo flag, each map keyed
 * by ClaimMappingType. Adding and removing both find entries through GetClaimTypeMap, so they
 * share its case-insensitive matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Security.Claims
{
    [Serializable]
    public class ClaimTypeMapping
    {
        #region const
        public const string IDENTITY_PROVIDER_CLAIM = "IdentityProviderClaim";
        public const string IDENTITY_CLAIM = "IdentityClaim";
        public const string ROLE_CLAIM = "RoleClaim";
        public const string SECURITYLABEL_CLAIM = "SecurityLabelClaim";
        #endregion

        #region Properties
        public int ID { get; set; }
        public string SecurityLabel { get; set; }
        public bool ClaimTypeInfo { get; set; }
        public Issuer Issuer { get; set; }
        /// <summary>
        /// The parameterless constructor creates this list, and the other constructor chains to it,
        /// so the list is non-null after construction and cannot be replaced from outside.
        /// </summary>
        public List<ClaimTypeMap> ClaimTypeMaps { get; private set; }
        public string NameIdentityIssuer { get; set; }
        public string GroupSPStsRstr { get; set; }
        public string UserSPStsRstr { get; set; }
        #endregion

        #region Constructors
        public ClaimTypeMapping()
        {
            ClaimTypeMaps = new List<ClaimTypeMap>();
        }

        public ClaimTypeMapping(int id, string securityLabel, bool claimTypeInfo, Issuer issuer)
            : this()
        {
            this.ID = id;
            this.SecurityLabel = securityLabel;
            this.ClaimTypeInfo = claimTypeInfo;
            this.Issuer = issuer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds only when no entry has the same type; an existing match is left unchanged, so
        /// "Role" is skipped when "role" is already present.
        /// </summary>
        public void AddOrUpdateClaimTypeMap(ClaimTypeMap claimTypeMap)
        {
            // An existing entry with a null ClaimMappingType matches only a null type.
            ClaimTypeMap map = GetClaimTypeMap(claimTypeMap.ClaimMappingType);
            if (map == null)
            {
                ClaimTypeMaps.Add(claimTypeMap);
            }
        }

        public ClaimTypeMap GetClaimTypeMap(string claimMappingType)
        {
            // SingleOrDefault returns null when nothing matches and throws if two entries share a
            // type ignoring case.
            return ClaimTypeMaps.SingleOrDefault(c => string.Equals(c.ClaimMappingType, claimMappingType, StringComparison.OrdinalIgnoreCase));
        }

        public void RemoveClaimTypeMaps()
        {
            ClaimTypeMaps.Clear();
        }

        /// <summary>
        /// Removes at most one entry; an unknown type does nothing.
        /// </summary>
        public void RemoveClaimTypeMap(string claimMappingType)
        {
            ClaimTypeMap map = GetClaimTypeMap(claimMappingType);
            if (map != null)
            {
                ClaimTypeMaps.Remove(map);
            }
        }
        #endregion

    }
}
