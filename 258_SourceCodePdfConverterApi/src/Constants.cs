namespace SourceCode.PdfConverter.Api
{
    /// <summary>
    /// A static type for storing API constants.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The name of the configuration section indicating where authentication related instructions are stored.
        /// </summary>
        public const string CertificateAuthenticationOptionsConfigSection = "CertAuthOptions";

        /// <summary>
        /// The policy name for the "EnvironmentOwner" role.
        /// </summary>
        public const string EnvironmentOwnerPolicy = "EnvironmentOwnerPolicy";

        /// <summary>
        /// The "EnvironmentOwner" role name.
        /// </summary>
        public const string EnvironmentOwnerRole = "EnvironmentOwner";
    }
}
