#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

using SourceCode.Licensing;
using SourceCode.Hosting.Server.Interfaces;

#endregion

namespace SourceCode.Hosting.Server.Runtime
{
    internal partial class HostLicenseManager
    {
        #region Variables...

        /// <summary>
        /// Failed validations per licence key; a key that failed MaxFailedValidations times is not
        /// validated again until its count is reset.
        /// </summary>
        private readonly Dictionary<string, int> m_FailedValidations = new Dictionary<string, int>();
        private const int MaxFailedValidations = 3;

        #endregion Variables...

        #region Methods...

        /// <summary>
        /// Reads every licence key of the host server database and keeps the ones that validate
        /// for this server. A key stored with the machine code of the older server key format is
        /// validated with that code and its ID recorded, so Init rewrites it with the current one.
        /// </summary>
        public virtual void LoadLicenses()
        {
            Dictionary<string, K2License> licenses = new Dictionary<string, K2License>();
            List<string[]> rows = new List<string[]>();

            if (m_SQLCon == null)
                throw new Exception("HostServer DB not connected..");

            lock (m_SQLCon)
            {
                using (SqlCommand cmd = new SqlCommand("SELECT [LicenseID], [LicenseText], [LicenseData], [LicenseKey], [MachineCode] FROM [LicenseKeys]", m_SQLCon))
                {
                    cmd.CommandType = CommandType.Text;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            rows.Add(new string[] { reader["LicenseID"].ToString(), reader["LicenseText"].ToString(), reader["LicenseData"].ToString(),
                                reader["LicenseKey"].ToString(), reader["MachineCode"] == DBNull.Value ? "" : reader["MachineCode"].ToString() });
                        }
                    }
                }
            }

            string oldServerKey = GetServerKey(true);
            foreach (string[] row in rows)
            {
                try
                {
                    if (row[4] == oldServerKey && oldServerKey != GetServerKey())
                        m_LicenseIDsToUpdate.Add(row[0]);

                    K2License license = ValidateLicense(row[1], row[2], row[3], row[4], true, row[0], false);
                    if (license != null)
                        licenses[row[0]] = license;
                }
                catch (Exception ex)
                {
                    if (m_SCLogger != null)
                        m_SCLogger.LogErrorMessage(this.GetType().ToString() + ".LoadLicenses", "Licence " + row[0] + " is not valid: " + ex.Message);
                }
            }

            m_Licenses = licenses;
            if (m_SCLogger != null)
                m_SCLogger.LogInfoMessage(this.GetType().ToString() + ".LoadLicenses", licenses.Count + " valid licence(s) of " + rows.Count);
        }

        /// <summary>
        /// Validates a licence key against the licence text and data. When checkMachineCode is set
        /// the machine code must be this server's key, current or older format. An expired licence
        /// is returned only when returnExpired is set.
        /// </summary>
        private K2License ValidateLicense(string licenseText, string licenseData, string licenseKey, string machineCode, bool checkMachineCode, string licenseID, bool returnExpired)
        {
            int failed;
            lock (m_FailedValidations)
            {
                if (m_FailedValidations.TryGetValue(licenseKey, out failed) && failed >= MaxFailedValidations)
                    throw new Exception("The licence key failed validation too often; reset its validation count first.");
            }

            K2License license = null;
            if (!checkMachineCode || machineCode == GetServerKey() || machineCode == GetServerKey(true))
            {
                license = K2LicenseValidator.ValidateServerLicenseKey(licenseKey);
                if (license != null && license.Expires && license.ExpiryDate < DateTime.Now && !returnExpired)
                    license = null;
            }

            lock (m_FailedValidations)
            {
                if (license == null)
                    m_FailedValidations[licenseKey] = failed + 1;
                else
                    m_FailedValidations.Remove(licenseKey);
            }
            return license;
        }

        public virtual void ResetValidationCount(string licenseKey)
        {
            lock (m_FailedValidations)
            {
                m_FailedValidations.Remove(licenseKey);
            }
        }

        /// <summary>
        /// The licences of the products that the component belongs to.
        /// </summary>
        public virtual Dictionary<string, K2License> GetLicenses(string hostableTypeName)
        {
            Dictionary<string, K2License> licenses = new Dictionary<string, K2License>();
            foreach (XmlNode productNode in licensedComponentsXmlDoc.SelectNodes(String.Format("//Products/Product[Component/@name='{0}']", hostableTypeName)))
            {
                LicenseProduct product = (LicenseProduct)Enum.Parse(typeof(LicenseProduct), productNode.Attributes["name"].Value);
                foreach (KeyValuePair<string, K2License> license in m_Licenses)
                {
                    if (license.Value.LicensedProduct == product)
                        licenses[license.Key] = license.Value;
                }
            }
            return licenses;
        }

        public virtual List<K2License> GetLicensesForProduct(LicenseProduct product)
        {
            List<K2License> licenses = new List<K2License>();
            foreach (K2License license in m_Licenses.Values)
            {
                if (license.LicensedProduct == product)
                    licenses.Add(license);
            }
            return licenses;
        }

        public virtual bool IsProductLicensed(LicenseProduct product)
        {
            return GetLicensesForProduct(product).Count > 0;
        }

        /// <summary>
        /// Counts the named licensed users against the users the licences allow. Returns the number
        /// of users over the licensed count, or 0.
        /// </summary>
        public virtual int ValidateSecurityCredentialCache(bool reset, bool checkCurrentUserSet, bool getNewUserSet)
        {
            int licensedUsers = 0;
            foreach (K2License license in m_Licenses.Values)
                licensedUsers += license.LicensedUsers;

            return Math.Max(0, GetCountOfLicensedUsers(null, (int)LicensedUserType.Named) - licensedUsers);
        }

        #endregion Methods...
    }
}
