namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// IHostableSecurityProvider interface.
    /// </summary>
    public interface IHostableSecurityProvider : IHostableType, IAuthenticationProvider, IRoleProvider
    {
        /// <summary>
        /// Method used to signal that the server needs to authenticate the credentials or not.
        /// </summary>
        /// <returns></returns>
        bool RequiresAuthentication();
    }
}
