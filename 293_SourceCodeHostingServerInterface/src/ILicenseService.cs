namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// LicenseService interface.
    /// </summary>
    public interface ILicenseService : IHostableService, IHostableType
    {
        #region Methods
        /// <summary>
        /// Communicates licensed user table change
        /// </summary>
        /// <param name="eventCode">The event code.</param>
        /// <param name="userFqn">The user FQN.</param>
        void LicensedUsersTableChange(LicenseServiceEvents eventCode, string userFqn);
        #endregion
    }
}
