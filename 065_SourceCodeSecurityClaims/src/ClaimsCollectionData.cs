using System;
using System.Collections.Generic;

namespace SourceCode.Security.Claims
{
    /// <summary>
    /// One identity of a token and its claims, as ClaimsException carries them for logging.
    /// </summary>
    [Serializable]
    public class ClaimsCollectionData
    {
        public string AuthenticationType { get; set; }
        public bool IsAuthenticated { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string NameClaimType { get; set; }
        public string RoleClaimType { get; set; }
        public List<ClaimData> ClaimsData { get; set; }

        public ClaimsCollectionData()
        {
            ClaimsData = new List<ClaimData>();
        }
    }
}
