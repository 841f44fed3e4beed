namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// IHostableServer interface.
    /// </summary>
    public interface IHostableServerBase : IHostableType
    {
        /// <summary>
        /// A RegisterRSAKeyPair is used to register a RSA XML keypair for the particular server.
        /// </summary>
        void RegisterRSAKeyPair(string xmlKeyPair, int keySize);

        /// <summary>
        /// A RegisterSession is used to cache a users credentials per user, or per server, per port.
        /// </summary>
        /// <param name="sessionCookie">The session cookie.</param>
        void RegisterSession(string sessionCookie);

        /// <summary>
        /// A RequiresAuthenticaton is used to determine if a connection needs to be authenticated or not.
        /// </summary>
        /// <returns> a boolean that says whether to authenticate or not. </returns>
        bool RequiresAuthenticaton();
    }
}
