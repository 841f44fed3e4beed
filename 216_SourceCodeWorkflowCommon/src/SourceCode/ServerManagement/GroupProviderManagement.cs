using System;
using System.Xml.Linq;

namespace SourceCode.ServerManagement
{
    /// <summary>
    /// Reads the group providers of the host server's security labels.
    /// </summary>
    public class GroupProviderManagement : IDisposable
    {
        private SourceCode.Hosting.Client.SecurityManagementAPI _securityManagementAPI = new SourceCode.Hosting.Client.SecurityManagementAPI();
        private readonly string _connectionString;

        public GroupProviderManagement(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The first group provider of the label; the connection opens on the first call.
        /// </summary>
        public string GetGroupProviderName(string securityLabel)
        {
            EnsureConnection();
            return _securityManagementAPI.GetLabelGroupProviders(securityLabel)[0];
        }

        /// <summary>
        /// Registers the SharePoint group provider of the site under the label, or points the
        /// label's provider of that name at the site when it exists.
        /// </summary>
        public void AddOrUpdateLabelSecurityProvider(string siteUrl, string securityLabel, string providerName)
        {
            EnsureConnection();
            string initData = new XElement("init", new XElement("server", new XAttribute("name", siteUrl))).ToString();
            if (string.IsNullOrEmpty(_securityManagementAPI.GetGroupProviderInit(securityLabel, providerName)))
                _securityManagementAPI.AddLabelSecurityProvider(securityLabel, providerName, "SourceCode.Security.Providers.SharePoint.GroupProvider", initData);
            else
                _securityManagementAPI.UpdateLabelSecurityProvider(securityLabel, providerName, initData);
        }

        private void EnsureConnection()
        {
            if (_securityManagementAPI.Connection == null)
            {
                _securityManagementAPI.CreateConnection();
                _securityManagementAPI.Connection.Open(_connectionString);
            }
        }

        public void Dispose()
        {
            if (_securityManagementAPI != null && _securityManagementAPI.Connection != null)
            {
                _securityManagementAPI.Connection.Close();
                _securityManagementAPI.Connection.Dispose();
            }
            _securityManagementAPI = null;
        }
    }
}
