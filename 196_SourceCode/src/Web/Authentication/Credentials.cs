using SourceCode.Web.Utilities;
using System;
using System.Net;

namespace SourceCode.Web.Authentication
{
    public class Credentials
    {
        public Credentials() { }
        ~Credentials() { }

        /// <summary>
        /// Gets a common credentials object.
        /// </summary>
        /// <param name="serverUrl">The server URL.</param>
        /// <returns>A CredentialCache object with the credentials</returns>
        public CredentialCache GetCredentials(string serverUrl)
        {
            return this.AddCredentials(null, null, serverUrl);
        }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <param name="currentCredentials">The current credentials.</param>
        /// <param name="serverUrl">The server URL.</param>
        /// <returns></returns>
        public CredentialCache GetCredentials(CredentialCache currentCredentials, string serverUrl)
        {
            return this.AddCredentials(currentCredentials, null, serverUrl);
        }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <param name="serverUrl">       The server URL.</param>
        /// <param name="username">       The username.</param>
        /// <param name="password">       The password.</param>
        /// <returns></returns>
        public CredentialCache GetCredentials(string serverUrl, string username, string password)
        {
            return this.GetCredentials((CredentialCache)null, serverUrl, username, password);
        }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <param name="currentCache">The current cache.</param>
        /// <param name="serverUrl">       The server DNS.</param>
        /// <param name="username">       The username.</param>
        /// <param name="password">       The password.</param>
        /// <returns></returns>
        public CredentialCache GetCredentials(CredentialCache currentCache, string serverUrl, string username, string password)
        {
            string domain = string.Empty;

            // First, check if the password and username are set
            if (username == string.Empty && password == string.Empty)
            {
                // If the username and password are not set, just return credentials to come from the current logged on user
                return this.AddCredentials(currentCache, null, serverUrl);
            }

            // First, check to see if the username contains the domain name
            // This is in DOMAIN\USERNAME format
            // If it does contain the domain name, split it into the domain And the username
            if (username.IndexOf('\\') > -1)
            {
                // Only the first two parts are kept, so "A\B\C" gives domain "A" and user "B".
                string[] usernameSplit = username.Split('\\');
                domain = usernameSplit.GetValue(0).ToString();
                username = usernameSplit.GetValue(1).ToString();
            }

            NetworkCredential networkCredentials = null;

            if (domain == string.Empty)
            {
                networkCredentials = new NetworkCredential(username, password);
            }
            else
            {
                networkCredentials = new NetworkCredential(username, password, domain);
            }

            // Explicit credentials go into the cache the caller passed in.
            return this.AddCredentials(currentCache, networkCredentials, serverUrl);
        }

        /// <summary>
        /// Adds the credentials to the current CredentialCache.
        /// </summary>
        /// <param name="currentCache">The current credentials.</param>
        /// <param name="newCredentials">The new credentials.</param>
        /// <param name="serverUrl">       The server URL.</param>
        /// <returns></returns>
        private CredentialCache AddCredentials(CredentialCache currentCache, NetworkCredential newCredentials, string serverUrl)
        {
            // Check to see if there are any current credentials
            // If there aren't just create a new CredentialCache
            if (currentCache == null)
                currentCache = new CredentialCache();

            // Check to see if new credentials are to be used
            // If not, just use the Current User = DefaultNetworkCredentials
            if (newCredentials == null)
                newCredentials = CredentialCache.DefaultNetworkCredentials;


            // Remove previous value
            // because it may have changed with the RemoteServer
            currentCache.Remove(new Uri(serverUrl), "Negotiate");
            // CredentialCache.Add throws when the same URI and scheme are already present, so the
            // old entries are removed first; Remove ignores entries that do not exist.
            currentCache.Remove(new Uri(serverUrl), "Kerberos");
            currentCache.Remove(new Uri(serverUrl), "NTLM");

            // serverUrl must be an absolute URI, or the Uri constructor throws.
            currentCache.Add(new Uri(serverUrl), "Negotiate", newCredentials.GetCredential(new Uri(serverUrl), "Negotiate"));
            currentCache.Add(new Uri(serverUrl), "Kerberos", newCredentials.GetCredential(new Uri(serverUrl), "Kerberos"));
            currentCache.Add(new Uri(serverUrl), "NTLM", newCredentials.GetCredential(new Uri(serverUrl), "NTLM"));
            return currentCache;
        }

    }
}
