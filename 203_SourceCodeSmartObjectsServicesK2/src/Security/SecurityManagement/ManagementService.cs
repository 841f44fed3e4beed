/*
 * Exposes security label and cached credential operations as service methods, each running on a
 * connection from GetBaseAPIServer that a using block disposes. Labels are listed from
 * SecurityManager and get a user name and extra data only where the API reports a stored
 * credential. Credentials are removed by a label:user name. They are updated in one of two ways:
 * by authenticating on the current connection, or, for the instance default label, by reopening
 * the connection as a primary login with the new credentials and then reopening it with the
 * broker's session connection string.
 */
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Logging;
using SourceCode.SmartObjects.Services.K2Management.ServiceBrokers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Security.SecurityManagement
{
    public class ManagementService : K2ManagementServer<global::SourceCode.Hosting.Client.SecurityManagementAPI>
    {
        public ManagementService(BrokerBase brokerBase) : base(brokerBase)
        {
        }

        /// <summary>
        /// Gets all the SecurityLabels.
        /// </summary>
        /// <returns></returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public SecurityLabel[] GetSecurityLabelsWithDetails()
        {
            global::SourceCode.Hosting.Client.SecurityManagementAPI securityAPI = GetBaseAPIServer();

            using (securityAPI.Connection) {
                string defaultLabelName = SecurityManager.GetDefaultSecurityLabel();
                // Fetched once, so the per-label callback checks membership in memory instead of
                // calling the API for every label.
                List<string> credentialLabels = securityAPI.GetLabelsForCredential(); // Get a list of labels where there are credentials
                // CreateFromLabels is lazy and its callback uses securityAPI, so the ToArray below
                // must run inside the using. If the sequence were returned unmaterialized, the
                // lookups would run after the connection was disposed.
                IEnumerable<SecurityLabel> workspaceSecurityLabels = SecurityLabel.CreateFromLabels(
                    SecurityManager.ListAllAuthenticationProviderLabels(),
                    defaultLabelName,
                    (label) =>
                    {
                        // Only get username if the label is stored as a credential
                        if (credentialLabels.Contains(label.LabelName))
                        {
                            // Labels that are not in credentialLabels skip this block and keep a
                            // null UserName and ExtraData.
                            label.UserName = securityAPI.GetSecurityUserName(label.LabelName);
                            label.ExtraData = securityAPI.GetSecurityExtraData(label.LabelName);
                        }
                    });
                return workspaceSecurityLabels.ToArray();
            }
        }

        /// <summary>
        /// Removes a cached credential.
        /// </summary>
        /// <param name="SecurityLabel">The security label.</param>
        /// <param name="UserName">Name of the user.</param>
        /// <returns></returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public bool RemoveCachedCredential(string SecurityLabel, string UserName)
        {
            global::SourceCode.Hosting.Client.SecurityManagementAPI securityAPI = GetBaseAPIServer();
            using (securityAPI.Connection)
            {
                // The credential is addressed as the label and user joined by a colon, so label K2
                // and user alice give K2:alice. True means at least one credential was removed.
                return SecurityManager.RemoveCredentialByName($"{SecurityLabel}:{UserName}").Count > 0;
            }
        }

        /// <summary>
        /// Updates the cached credentials.  If the security label is the instance default, both host server and workspace session will be re-authenticated, and the cache will be updated.  Otherwise, just the cache will be updated.
        /// </summary>
        /// <param name="SecurityLabel">The security label.</param>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Password">The password.</param>
        /// <param name="ExtraData">Additional authentication data.</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public bool UpdateCachedCredentials(string SecurityLabel, string UserName, string Password, string ExtraData = null)
        {
            global::SourceCode.Hosting.Client.SecurityManagementAPI securityAPI = GetBaseAPIServer();
            using (securityAPI.Connection)
            {
                // Get the instance default security label
                string defaultLabelName = SecurityManager.GetDefaultSecurityLabel();

                // CachePassword asks for the supplied credentials to be cached. IsPrimaryLogin
                // starts false and is switched on only for the default label.
                SCConnectionStringBuilder connectionStringBuilder = new SCConnectionStringBuilder()
                {
                    Authenticate = true,
                    SecurityLabelName = SecurityLabel,
                    Integrated = false,
                    IsPrimaryLogin = false,
                    UserID = UserName,
                    Password = Password,
                    AuthData = ExtraData,
                    Host = securityAPI.Connection.Host,
                    Port = securityAPI.Connection.Port,
                    CachePassword = true
                };

                // If the security label is the instance default, re-authenticate the host server and workspace session to update the cache
                if (defaultLabelName.Equals(SecurityLabel, StringComparison.OrdinalIgnoreCase))
                {
                    // Reached when the label matches the default, ignoring case. The connection is
                    // opened once as a primary login with the new credentials, then closed and
                    // reopened with the broker's session connection string. The method therefore
                    // ends on the session connection and returns the result of that last Open.
                    securityAPI.Connection.Close();
                    securityAPI.CreateConnection();
                    connectionStringBuilder.IsPrimaryLogin = true;
                    securityAPI.Connection.Open(connectionStringBuilder.ToString());
                    securityAPI.Connection.Close();
                    securityAPI.CreateConnection();
                    return securityAPI.Connection.Open(this.BrokerBase.SessionConnectionString);
                }
                else // Otherwise just update the cache
                {
                    // The current connection is kept for any other label; only Authenticate is
                    // called with the new credentials, and its result is returned.
                    return securityAPI.Connection.Authenticate(connectionStringBuilder.ToString());
                }
            }
        }
    }
}
