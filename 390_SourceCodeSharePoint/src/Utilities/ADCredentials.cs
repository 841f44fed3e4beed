using System;
using System.Net;

namespace SourceCode.SharePoint.Utilities
{
    public class ADCredentials
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ADCredentials"/> class.
        /// </summary>
        public ADCredentials()
        {
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="ADCredentials"/> class.
        /// </summary>
        ~ADCredentials()
        {
        }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <param name="serverUrl">The server URL.</param>
        /// <returns></returns>
        public System.Net.CredentialCache GetCredentials(string serverUrl)
        {
            return AddCredentials(null, null, serverUrl);
        }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <param name="currentCredentials">The current credentials.</param>
        /// <param name="serverUrl">The server URL.</param>
        /// <returns></returns>
        public System.Net.CredentialCache GetCredentials(System.Net.CredentialCache currentCredentials, string serverUrl)
        {
            return AddCredentials(currentCredentials, null, serverUrl);
        }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <param name="serverUrl">The server URL.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public System.Net.CredentialCache GetCredentials(string serverUrl, string username, string password)
        {
            return GetCredentials(null, serverUrl, username, password);
        }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <param name="currentCache">The current cache.</param>
        /// <param name="serverUrl">The server URL.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public System.Net.CredentialCache GetCredentials(System.Net.CredentialCache currentCache, string serverUrl, string username, string password)
        {
            string domain = string.Empty;
            // Both strings must be exactly empty to use the process's default credentials; a null
            // username fails at the IndexOf below.
            if (username == string.Empty && password == string.Empty)
            {
                return AddCredentials(currentCache, null, serverUrl);
            }
            else
            {
                if (username.IndexOf('\\') > -1)
                {
                    string[] userparts = username.Split('\\');
                    domain = userparts.GetValue(0).ToString();
                    username = userparts.GetValue(1).ToString();
                }

                System.Net.NetworkCredential accessCredential = null;
                if (domain == string.Empty)
                {
                    accessCredential = new System.Net.NetworkCredential(username, password);
                }
                else
                {
                    accessCredential = new System.Net.NetworkCredential(username, password, domain);
                }

                return AddCredentials(currentCache, accessCredential, serverUrl);
            }
        }

        /// <summary>
        /// Adds the credentials.
        /// </summary>
        /// <param name="currentCache">The current cache.</param>
        /// <param name="newCredentials">The new credentials.</param>
        /// <param name="serverUrl">The server URL.</param>
        /// <returns></returns>
        private CredentialCache AddCredentials(CredentialCache currentCache, NetworkCredential newCredentials, string serverUrl)
        {
            if (currentCache == null)
            {
                currentCache = new CredentialCache();
            }

            if (newCredentials == null)
            {
                // DefaultCredentials means the process identity and carries no user name or
                // password of its own.
                newCredentials = CredentialCache.DefaultCredentials as NetworkCredential;
            }

            Uri workflowServiceUri = new Uri(serverUrl);
            // Existing entries are removed first because CredentialCache.Add throws when the same
            // URI and scheme are already present.
            currentCache.Remove(workflowServiceUri, "Negotiate");
            currentCache.Remove(workflowServiceUri, "Kerberos");
            currentCache.Remove(workflowServiceUri, "NTLM");

            // The same credential is stored under all three Windows schemes, so the server can
            // choose any of them.
            currentCache.Add(workflowServiceUri, "Negotiate", newCredentials.GetCredential(workflowServiceUri, "Negotiate"));
            currentCache.Add(workflowServiceUri, "Kerberos", newCredentials.GetCredential(workflowServiceUri, "Kerberos"));
            currentCache.Add(workflowServiceUri, "NTLM", newCredentials.GetCredential(workflowServiceUri, "NTLM"));

            return currentCache;
        }
    }
}
