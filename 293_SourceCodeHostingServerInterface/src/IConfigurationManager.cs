using System.Collections.Generic;
using SourceCode.Licensing;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Interface for <see cref="ConfigurationManager"/> class.
    /// </summary>
    /// <remarks>This is implemented so that extra functions can be removed from the Configuration Manager class and validation of a license is possible.</remarks>
    public interface IConfigurationManager
    {
        /// <summary>
        /// Gets the assembly execution path.
        /// </summary>
        string AssemblyExecutionPath { get; }

        /// <summary>
        /// Gets the name of the host server config file that contains the server database setup information.
        /// </summary>
        string HostServerConfigFileName { get; }

        /// <summary>
        /// Gets the name of the connection that can be used to connect to the Host Server database.
        /// </summary>
        string HostServerDBConnectionName { get; }

        /// <summary>
        /// Gets the Port number that the framework is currently running on.
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Gets a value indicating whether to use Fips.
        /// </summary>
        bool UseFips { get; }

        /// <summary>
        /// Checks the launch arguments of the Framework to see if the user is
        /// running it as a windows service or if they are running it as a standard EXE.
        /// </summary>
        /// <returns><see langword="true"/> if the Framework is running as a service.</returns>
        bool IsRunningAsService();

        /// <summary>
        /// Gets a user count for the specified security label.
        /// </summary>
        /// <param name="securityLabel">The security label to query.</param>
        /// <param name="primaryOnly">Determines whether to included the parent but not credentialed users.</param>
        /// <returns>A number of users credentialed for the given security label.</returns>
        int GetUserCount(string securityLabel, bool primaryOnly);

        /// <summary>
        /// Gets the number of users the server has credentials for, for all security labels.
        /// </summary>
        /// <param name="primaryOnly">Determines whether to included the parent but not credentialed users.</param>
        /// <returns>A number of users.</returns>
        int GetUserCount(bool primaryOnly);

        /// <summary>
        /// Gets the number of user connections.
        /// </summary>
        /// <returns>The number of connections to CALRELIO blackpoints.</returns>
        int GetUserCount();

        /// <summary>
        /// Gets the session count.
        /// </summary>
        /// <returns>The number of sessions open on the system.</returns>
        int GetActiveSessionCount();

        /// <summary>
        /// Gets the licenses for a given hostable type and all its child hostable types.
        /// </summary>
        /// <param name="hostableTypeName">The name of the type to find licenses for.</param>
        /// <returns>A <see cref="Dictionary{TKey,TValue}"/> containing all the licenses for the hostable type name and its child hostable types.</returns>
        Dictionary<string, K2License> GetLicenses(string hostableTypeName);

        /// <summary>
        /// Gets the server assigned persisted license. This key is used for all the licenses, and is always the same string.
        /// </summary>
        /// <returns>String</returns>
        /// <remarks>It is used as an encrypt/decrypt string. It is also used as a string to encrypt the server key returned by ValidateLicense and then encrypt the .CACHE file for storage.</remarks>
        string GetServerKey();

        /// <summary>
        /// Takes input data and returns a key string. ILicenseManager declares the same signature.
        /// </summary>
        string GetFixedKey(string inData);

        /// <summary>
        /// Checks a licensing key against a siebel license file to see if it's valid or not and returns the license for this system.<br/>
        /// </summary>
        /// <param name="licenseText">a string containing the text file contents of this systems license sent from siebel.</param>
        /// <param name="licenseData">data sent with the original license request for this licensing key from the installation program</param>
        /// <param name="licenseKey">the serial number of the installation (this may not be needed, depending on what information we can dig out of siebel for this implementation.)</param>
        /// <param name="machineCode">The machine registration info for this particular machine.  Used to crosscheck that the request and response are correct for this machine.</param>
        /// <returns>A License object that defines the permissions of this system.</returns>
        K2License ValidateLicense(string licenseText, string licenseData, string licenseKey, string machineCode);

        /// <summary>
        /// Resets the invalid license count for validations for a specific license key.
        /// </summary>
        /// <param name="licenseKey">License key to reset the failed validation count for.</param>
        void ResetValidationCount(string licenseKey);

        /// <summary>
        /// Takes no arguments and returns nothing, so failure can reach the caller only as an
        /// exception. IFramework declares the same member.
        /// </summary>
        void ReconnectDB();

        /// <summary>
        /// Whether the named feature is switched on.
        /// </summary>
        bool GetFeatureStatus(string featureName);

        /// <summary>
        /// Switches the named feature on or off.
        /// </summary>
        void SetFeatureStatus(string featureName, bool isActive);
    }
}
