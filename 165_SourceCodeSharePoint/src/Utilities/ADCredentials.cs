/*
 * Builds a System.Net.CredentialCache that holds one credential for a server URL under the
 * Negotiate, Kerberos and NTLM schemes. The public overloads either parse an explicit user name
 * and password or fall back to the process's default credentials. All of them route into
 * AddCredentials, which reuses the supplied cache or creates one, then replaces any entries it
 * already holds for those three schemes at that URL.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SourceCode.SharePoint.Utilities {
    public class ADCredentials {
        public ADCredentials() {
        }

        ~ADCredentials() {
        }

        /// <summary>
        /// Uses the process's default credentials in a new cache.
        /// </summary>
        public CredentialCache GetCredentials(string serverUrl) {
            return AddCredentials(null, null, serverUrl);
        }

        /// <summary>
        /// Uses the default credentials, adding them to the given cache or to a new one if it is
        /// null.
        /// </summary>
        public CredentialCache GetCredentials(CredentialCache currentCredentials, string serverUrl) {
            return AddCredentials(currentCredentials, null, serverUrl);
        }

        public CredentialCache GetCredentials(string serverUrl,
                                      string username,
                                      string password) {
            return (GetCredentials(null, serverUrl, username, password));
        }


        /// <summary>
        /// The cache may be null, in which case a new one is made.
        /// </summary>
        public CredentialCache GetCredentials(CredentialCache currentCache,
                                      string serverUrl,
                                      string username,
                                      string password) {
            string domainName = string.Empty;

            //User wants to use the default credentials
            if (username == string.Empty && password == string.Empty) {
                return (this.AddCredentials(currentCache, null, serverUrl));
            }

            //User passed in credentials with the username
            if (username.IndexOf('\\') > -1) {
                //Parse the username to get the domain and username values
                string[] credentials = username.Split('\\');
                domainName = credentials.GetValue(0).ToString();
                username = credentials.GetValue(1).ToString();
            }

            NetworkCredential credentialsToAdd = null;

            if (domainName == string.Empty) {
                credentialsToAdd = new NetworkCredential(username, password);
            } else {
                credentialsToAdd = new NetworkCredential(username, password, domainName);
            }

            return (this.AddCredentials(currentCache, credentialsToAdd, serverUrl));

        }

        /// <summary>
        /// Precondition: serverUrl must be an absolute URI, or the Uri constructor throws. The same
        /// credential is stored under all three schemes.
        /// </summary>
        private CredentialCache AddCredentials(CredentialCache currentCache,
                                       NetworkCredential newCredentials,
                                       string serverUrl) {

            //Creates a credentials collection if one does not exist.
            if (currentCache == null) {
                currentCache = new CredentialCache();
            }

            //Use the default Credentials
            if (newCredentials == null) {
                newCredentials = CredentialCache.DefaultCredentials as NetworkCredential;
            }

            Uri uri = new Uri(serverUrl);
            // CredentialCache.Add throws ArgumentException if the URI and scheme pair is already
            // present, so existing entries are removed first. Removing an absent entry does
            // nothing.
            currentCache.Remove(uri, "Negotiate");
            currentCache.Remove(uri, "Kerberos");
            currentCache.Remove(uri, "NTLM");

            currentCache.Add(uri, "Negotiate", newCredentials.GetCredential(uri, "Negotiate"));
            currentCache.Add(uri, "Kerberos", newCredentials.GetCredential(uri, "Kerberos"));
            currentCache.Add(uri, "NTLM", newCredentials.GetCredential(uri, "NTLM"));

            return (currentCache);
        }
    }
}
