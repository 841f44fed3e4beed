namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Interface for the AppDomainService, which provides threaded service access.
    /// </summary>
    public interface IAppDomainService : IHostableService, IHostableType
    {
        #region Methods

        /// <summary>
        /// Create an AppDomain
        /// </summary>
        /// <param name="friendlyName">Friendly name of the domain</param>
        /// <param name="privateBinPath">Private path that the domain loads</param>
        /// <returns></returns>
        ISCAppDomainManager CreateAppDomain(string friendlyName, string privateBinPath);

        /// <summary>
        /// Clean up an AppDomain by name, stopping all threads and unloading the domain.
        /// </summary>
        /// <param name="friendlyName">Friendly name of the domain to unload.</param>
        void UnloadAppDomain(string friendlyName);
        #endregion
    }
}
