namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Enumeration that defines the available versions of ClaimsIdentity for KSPI
    /// </summary>
    public enum ClaimsVersion : ushort
    {
        /// <summary>
        /// V1 is 0, so an unset field reads as V1.
        /// </summary>
        V1 = 0,
        V2,
        /// <summary>
        /// Microsoft.IdentityModel claims (WIF); the same as V1.
        /// </summary>
        v22 = V1,
        /// <summary>
        /// System.Security.Claims claims (.NET 4.5); the same as V2.
        /// </summary>
        v43 = V2,
    }
}
