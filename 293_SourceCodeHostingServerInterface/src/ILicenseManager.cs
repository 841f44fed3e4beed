using System.Collections.Generic;
using System.Xml;
using SourceCode.Licensing;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Defines the interface for a License Manager, is a singleton Configuration object hosted by the server.
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// Gets the XML resource.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns></returns>
        XmlDocument GetXmlResource(string identifier);

        /// <summary>
        /// Obtains the server licensing key, takes a string as a path to a file that contains an unencrypted server key on disk.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <returns></returns>
        string GetServerKey(string filepath);

        /// <summary>
        /// Obtains the server licensing key, looks for key in current working directory.
        /// </summary>
        /// <returns></returns>
        string GetServerKey();

        /// <summary>
        /// The same signature appears on IConfigurationManager.
        /// </summary>
        string GetFixedKey(string inData);

        /// <summary>
        /// Checks a licensing key against a siebel license file to see
        /// if it is valid or not and returns the license for this system.
        /// </summary>
        /// <param name="licenseText">A string containing the text file contents of this systems
        /// license sent from siebel.</param>
        /// <param name="licenseData">Data sent with the original license request for 
        /// this licensing key from the installation program</param>
        /// <param name="licenseKey">The serial number of the installation (this may not
        /// be needed, depending on what information we can dig out of siebel for this implementation.</param>
        /// <param name="machineCode">The machine registration info for this particular machine.  Used
        /// to crosscheck that the request and response are correct for this machine.</param>
        /// <param name="returnExpired">if set to <c>true</c> [return expired].</param>
        /// <returns>A License object that defines the permissions of this system.</returns>
        K2License ValidateLicense(string licenseText, string licenseData, string licenseKey, string machineCode,
                                  bool returnExpired);

        /// <summary>
        /// Checks a licensing key against a siebel license file to see if it is valid or not and returns the license for this system.
        /// </summary>
        /// <param name="licenseText">A string containing the text file contents of this systems license sent from siebel.</param>
        /// <param name="licenseData">Data sent with the original license request for this licensing key from the installation program.</param>
        /// <param name="licenseKey">The serial number of the installation (this may not be needed, depending on what information we can dig out of siebel for this implementation.</param>
        /// <param name="machineCode">The machine registration info for this particular machine.  Used to crosscheck that the request and response are correct for this machine.</param>
        /// <returns>A License object that defines the permissions of this system.</returns>
        K2License ValidateLicense(string licenseText, string licenseData, string licenseKey, string machineCode);

        /// <summary>
        /// Gets the licenses for a given hostable type and all its child hostable types.
        /// </summary>
        /// <param name="hostableTypeName"></param>
        /// <returns>A Dictionary(of string licenseKey, License) containing all the child licenses for this object.</returns>
        Dictionary<string, K2License> GetLicenses(string hostableTypeName);

        /// <summary>
        /// Gets the licenses for a Managed Owner.
        /// </summary>
        /// <returns>The licenses for a given Managed owner, may be null.</returns>
        Dictionary<string, K2License> GetLicenses();

        /// <summary>
        /// Reloads the licenses from the host server database, after a license key was added,
        /// changed or removed.
        /// </summary>
        void LoadLicenses();

        /// <summary>
        /// The three flags control reset, checking the current user set and fetching a new one. The
        /// result is an int.
        /// </summary>
        int ValidateSecurityCredentialCache(bool reset, bool checkCurrentUserSet, bool getNewUserSet);

        /// <summary>
        /// Resets the invalid license count for validations for a specific license key.
        /// </summary>
        /// <param name="licenseKey">License key to reset the failed validation count for.</param>
        void ResetValidationCount(string licenseKey);

        /// <summary>
        /// licenseID and userFqn are strings here and in the licensed-user members that follow.
        /// </summary>
        string MergeLicensedUser(string licenseID, string userFqn);

        /// <summary>
        /// licensedUserType is a plain int. The same values must be used in GetLicensesForUser,
        /// GetCountOfLicensedUsers and GetLicensedUsers.
        /// </summary>
        string AddLicensedUser(string licenseID, string userFqn, int licensedUserType);

        /// <summary>
        /// Takes only the user, with no license id.
        /// </summary>
        bool RemoveLicensedUser(string userFqn);

        List<string> GetLicensesForUser(string userFqn, int licensedUserType);

        int GetCountOfLicensedUsers(string licenseID, int licensedUserType);

        List<string> GetLicensedUsers(string licenseID, int licensedUserType);

        string GetLicenseForSecurityLabel(string securityLabelID);

        /// <summary>
        /// The enum and string overloads check the same thing, with the product given either way.
        /// </summary>
        bool IsProductLicensed(LicenseProduct product);
        bool IsProductLicensed(string product);

        /// <summary>
        /// Returns every license for the product as a list.
        /// </summary>
        List<K2License> GetLicensesForProduct(LicenseProduct product);
    }
}
