namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Defines a methods that allow the Configuration Manager to delegate to complete the AuthenticationProvider interface.
    /// </summary>
    public interface IAuthenticationProvider
    {
        /// <summary>
        /// Creates the connection to the security provider aspect of the SecurityServices.
        /// </summary>
        /// <param name="label">The securifyLabel of the SecurityLabel calling this method.</param>
        /// <param name="authInit">The authInit connectionstring of the SecurityLabel calling this method.</param>
        void Init(string label, string authInit);

        /// <summary>
        /// Does a logon to the Security Provider
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>Session cookie</returns>
        string Login(string connectionString);

        /// <summary>
        /// Calls the configuration manager to check it's security cache and verify a username and password exists (those fields are primary keys), and that password is correct.
        /// If the username and password don't exist, does an Ldap Search of the AD directory provided at setup time to ensure the user actually exists.<br/>
        /// If the user exists in the AD directory, add's the user to it's cache, with a default set of roles (these are defined in the configuration aspects of the Security API), and finishes.<br/>
        /// If it doesn't exist in the AD directory, throws a ConnectionFailedException.
        /// </summary>
        /// <param name="userName">username</param>
        /// <param name="password">password</param>
        /// <param name="extraData">Extra data used by the provider</param>
        /// <returns><b>true</b> if were able to authenticate the user with this provider; otherwise, <b>false</b>.</returns>
        bool AuthenticateUser(string userName, string password, string extraData);
    }
}
