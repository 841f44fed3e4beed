/*
 * Serializable entry describing one claim type, an optional claim value and its original issuer,
 * attached to a parent ClaimTypeMapping that finds entries by ClaimMappingType.
 */
using System;

namespace SourceCode.Security.Claims
{
    [Serializable]
    public class ClaimTypeMap
    {
        #region Properties
        public int ID { get; set; }
        public ClaimTypeMapping ClaimTypeMapping { get; set; }
        public string ClaimMappingType { get; set; }
        public string OriginalIssuer { get; set; }
        public string ClaimType { get; set; }
        public string ClaimValue { get; set; }
        #endregion

        #region Constructors
        public ClaimTypeMap()
        { 
        }

        /// <summary>
        /// Chains with a null ClaimValue; no constructor sets ID or ClaimMappingType, so both keep
        /// 0 and null until assigned.
        /// </summary>
        public ClaimTypeMap(ClaimTypeMapping claimTypeMapping, string originalIssuer, string claimType)
            : this(claimTypeMapping, originalIssuer, claimType, null)
        {
        }
           
         public ClaimTypeMap(ClaimTypeMapping claimTypeMapping, string originalIssuer, string claimType, string claimValue)
        {
            this.ClaimTypeMapping = claimTypeMapping;
            this.OriginalIssuer = originalIssuer;
            this.ClaimType = claimType;
            this.ClaimValue = claimValue;
        }

        #endregion

    }
}
