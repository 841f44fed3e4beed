using System;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// One claim type mapping: the claim type, what it maps to, and the original issuer and
    /// security label it belongs to.
    /// </summary>
    [Serializable]
    public sealed class ClaimTypeInfo
    {
        public string ClaimType { get; set; }

        public ClaimMappingType ClaimTypeMap { get; set; }

        public string OriginalIssuer { get; set; }

        public string SecurityLabel { get; set; }

        public ClaimTypeInfo() { }
    }
}
