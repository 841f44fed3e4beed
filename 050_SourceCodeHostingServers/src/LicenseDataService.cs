/*
 * Stores and reads license key records through stored procedures on the host server database
 * connection, using either an injected data access provider or the SQL default. Each public method
 * opens its own Dac in a using block, so calls share no connection state beyond the provider.
 * AddLicenseKeyWithAuth first looks up the user on a separate workflow server connection and only
 * delegates to AddLicenseKey when that user's Admin flag is true. The item getter and setter
 * address one column of a license record by name, keyed by the license ID that AddLicenseKey
 * returns.
 */
using System;
using System.Data;
using System.Text;
using SourceCode.Data;
using SourceCode.Data.Sql;
using System.Reflection;
using System.Resources;

namespace SourceCode.Hosting.Servers
{
    internal class LicenseDataService : IK2DataService
    {
        #region Variables

        /// <summary>
        /// Set only by the constructors and passed to every Dac this class creates.
        /// </summary>
        private IDataAccessProvider m_Provider;

        /// <summary>
        /// Connection name used by every public method except the admin lookup in
        /// AddLicenseKeyWithAuth.
        /// </summary>
        private const string m_ConnectionName = "HostServerDB";

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Lets callers supply the provider; the parameterless constructor falls back to the SQL
        /// default.
        /// </summary>
        public LicenseDataService(IDataAccessProvider provider)
        {
            m_Provider = provider;
        }

        public LicenseDataService()
        {
            m_Provider = SqlDataAccessProvider.Default;
        }

        #endregion Constructors

        #region IDataService Members

        public virtual string AddLicenseKey(string licenseText, string licenseData, string licenseKey, string hostName, int hostPort, string machineCode, string securityLabelName)
        {
            string licenseGuid;

            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                // The ID is generated here rather than by the database, so it can be returned to
                // the caller for later calls that take a licenseID.
                licenseGuid = Guid.NewGuid().ToString();

                dac.ExecuteNonQuery("[HostServer].[AddLicenseKey]",
                    "LicenseID", licenseGuid,
                    "LicenseText", licenseText,
                    "LicenseData", licenseData,
                    "LicenseKey", licenseKey,
                    "HostName", hostName,
                    "HostPort", hostPort,
                    "MachineCode", machineCode,
                    "LabelName", securityLabelName);
            }

            return licenseGuid;
        }

        public virtual string AddLicenseKeyWithAuth(string licenseText, string licenseData, string licenseKey, string hostName, int hostPort, string machineCode, string securityLabelName, string userName)
        {
            IDataReader userReader = null;
            bool isUserAdminRights = false;

            // The user lookup runs on the workflow server connection, not the host server one used
            // for storing keys.
            using (Dac dac = new Dac(m_Provider, "WorkflowServerDB"))
            {
                try
                {
                    userReader = dac.ExecuteReader("[Server].[kServerUsers]",
                                             "User", userName);

                    // When no row matches the user name, the flag stays false and the call ends in
                    // UnauthorizedAccessException below.
                    if (userReader.Read())
                    {
                        isUserAdminRights = (Boolean)userReader["Admin"];
                    }
                }
                finally
                {
                    // Closing in finally releases the reader even when Read or the Admin cast
                    // throws, and does so before the Dac is disposed.
                    if (userReader != null && !userReader.IsClosed)
                        userReader.Close();
                }
            }

            if (!isUserAdminRights)
            {
                // The exception text comes from the AdminRightsRequired entry in the
                // LicenseManagement.Resources resource set of this assembly.
                ResourceManager resman = new ResourceManager("LicenseManagement.Resources", Assembly.GetExecutingAssembly());
                String errorMessage = resman.GetString("AdminRightsRequired");
                throw new System.UnauthorizedAccessException(errorMessage);
            }

            // Only reached for admin users; the new license ID comes from AddLicenseKey.
            return AddLicenseKey(licenseText, licenseData, licenseKey, hostName, hostPort, machineCode, securityLabelName);
        }

        /// <summary>
        /// Reads the first row returned for the license ID and picks the named column from it;
        /// returns null when no row is found.
        /// </summary>
        public virtual object GetLicenseKeyItem(string licenseID, string itemName)
        {
            IDataReader reader = null;
            object value = null;

            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                try
                {
                    reader = dac.ExecuteReader("[HostServer].[GetLicenseKeys]",
                        "LicenseID", licenseID);

                    if (reader.Read())
                    {
                        // A database null arrives as DBNull.Value, not null, so callers can tell a
                        // missing row from an empty column.
                        value = reader[itemName];
                    }
                }
                finally
                {
                    if (reader != null && !reader.IsClosed)
                        reader.Close();
                }
            }

            return value;
        }

        public virtual void SetLicenseKeyItem(string licenseID, string itemName, object itemValue)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                // The column name goes into the SQL text inside brackets, so each ] is doubled to
                // keep it one identifier; for example, a]b becomes [a]]b].
                string columnName = itemName == null ? null : itemName.Replace("]", "]]");
                string sql = String.Format("UPDATE [HostServer].[LicenseKey] SET [{0}] = @ItemValue WHERE [LicenseID] = @LicenseID", columnName);

                // The value and license ID are passed as parameters; only the column name is built
                // into the command text.
                dac.ExecuteNonQuery(System.Data.CommandType.Text, sql,
                    "ItemValue", itemValue,
                    "LicenseID", licenseID);
            }
        }

        public virtual void RemoveLicenseKey(string licenseID)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[RemoveLicenseKey]",
                    "LicenseID", licenseID);
            }
        }

        public virtual bool CheckIfLicenseExists(string licenseKey)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                // The procedure's scalar result is cast to int, and any count above zero counts as
                // existing.
                return (int)dac.ExecuteScalar("[HostServer].[CheckIfLicenseKeyExists]",
                    "LicenseKey", licenseKey) > 0;
            }
        }

        public virtual DataTable GetLicenseKeys(string licenseID)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataTable("[HostServer].[GetLicenseKeys]",
                    "LicenseID", licenseID);
            }
        }

        public virtual int GetLicensedUserCount()
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                // An empty argument array means the procedure is called without parameters.
                int count = (int)dac.ExecuteScalar("[HostServer].[GetLicensedUsers]", new object[0]);
                return count;
            }
        }

        #endregion IDataService Members

        #region Dac Helpers

        /// <summary>
        /// Initializes the Dac with the specified connection string.
        /// </summary>
        /// <param name="connectionStringName">Name of the connection string.</param>
        /// <returns>Initialized <see cref="SourceCode.Data.Dac"/>.</returns>
        private Dac CreateDac(string connectionStringName)
        {
            // Builds a Dac with the same provider as the public methods but with any connection
            // name.
            return new Dac(m_Provider, connectionStringName);
        }

        /// <summary>
        /// Initializes the Dac with the host server connection string.
        /// </summary>
        /// <returns>Initialized <see cref="SourceCode.Data.Dac"/>.</returns>
        private Dac CreateDac()
        {
            // Same connection name as m_ConnectionName.
            const string connectionStringName = "HostServerDB";
            return CreateDac(connectionStringName);
        }

        #endregion Dac Helpers
    }
}
