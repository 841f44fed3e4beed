namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Special Enumeration containing various Authentication states.<br/>
    /// These are set in the <see cref="ICredential.AuthState" /> property.<br/>
    /// </summary>
    public enum AuthResult : short
    {
        /// <summary>
        /// A authentication request has been initiated.
        /// </summary>
        Begin = 1,
        /// <summary>
        /// The system is busy.
        /// </summary>
        Busy,
        /// <summary>
        /// Authentication was successful!
        /// </summary>
        Authenticated = 4,
        /// <summary>
        /// Authenication was unsuccessful or the user is not authorized.
        /// </summary>
        AccessDenied = 8,
        /// <summary>
        /// The requested authentication type is not valid.
        /// </summary>
        InvalidAuthRequested = 16
    }
}
