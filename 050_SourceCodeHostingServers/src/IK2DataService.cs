using System.Data;

namespace SourceCode.Hosting.Servers
{
    /// <summary>
    /// The interface for CALRELIO data access.
    /// </summary>
    public interface IK2DataService
    {
        #region License Management

        /// <summary>
        /// Adds a license key.
        /// </summary>
        /// <param name="licenseText">The license text.</param>
        string AddLicenseKey(string licenseText, string licenseData, string licenseKey, string hostName, int hostPort, string machineCode, string securityLabelName);

        /// <summary>
        /// Adds a license key with authentication.
        /// </summary>
        /// <param name="licenseText">The license text.</param>
        /// <param name="licenseData">The license data.</param>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="hostName">The licensed server.</param>
        /// <param name="hostPort">The licensed server port.</param>
        /// <param name="machineCode">The machine code.</param>
        /// <param name="securityLabelName">Name of the security label.</param>
        /// <param name="userName">Name of the user.</param>
        string AddLicenseKeyWithAuth(string licenseText, string licenseData, string licenseKey, string hostName, int hostPort, string machineCode, string securityLabelName, string userName);

        /// <summary>
        /// Gets an item from a license key.
        /// </summary>
        object GetLicenseKeyItem(string licenseID, string itemName);

        /// <summary>
        /// Sets an item of a license key.
        /// </summary>
        void SetLicenseKeyItem(string licenseID, string itemName, object itemValue);

        /// <summary>
        /// Removes a license key.
        /// </summary>
        void RemoveLicenseKey(string licenseID);

        /// <summary>
        /// Checks whether a license key exists.
        /// </summary>
        bool CheckIfLicenseExists(string licenseKey);

        /// <summary>
        /// Gets a table of license keys.
        /// </summary>
        DataTable GetLicenseKeys(string licenseID);

        /// <summary>
        /// Get the number of licensed users
        /// </summary>
        int GetLicensedUserCount();

        #endregion License Management
    }
}
