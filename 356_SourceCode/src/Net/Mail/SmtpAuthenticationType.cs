namespace SourceCode.Net.Mail
{
    /// <summary>
    /// Contains all possible authentication methods.
    /// </summary>
    public enum SmtpAuthenticationType
    {
        /// <summary>
        /// Default value, no authentication.
        /// </summary>
        Anonymous,

        /// <summary>
        /// RFC 2554.
        /// </summary>
        Plain,

        /// <summary>
        /// Authentication based on user's windows login information and permission.
        /// </summary>
        Windows
    }
}
