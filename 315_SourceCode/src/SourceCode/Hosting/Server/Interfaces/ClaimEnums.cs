namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Specifies which information of a claim is used.
    /// </summary>
    public enum ClaimInfo
    {
        /// <summary>
        /// Uses the claim's security label.
        /// </summary>
        SecurityLabel = 0,
        /// <summary>
        /// Uses the claim's original issuer.
        /// </summary>
        OriginalIssuer = 1,
        /// <summary>
        /// Uses both: the value is a security label or an original issuer.
        /// </summary>
        All = 2
    }

    /// <summary>
    /// Specifies what a claim is mapped to.
    /// </summary>
    public enum ClaimMappingType
    {
        /// <summary>
        /// The claim maps to an identity.
        /// </summary>
        IdentityClaim = 0,
        /// <summary>
        /// The claim maps to a role.
        /// </summary>
        RoleClaim = 1,
        /// <summary>
        /// The claim maps both ways.
        /// </summary>
        Both = 2,
        /// <summary>
        /// The claim maps back, from the claim to the identity.
        /// </summary>
        Reverse = 3
    }
}
