using System;
using System.Net;

namespace SourceCode.Workflow.Common.Authentication
{
    /// <summary>
    /// Active Directory credentials for the forms generation client event deployment.
    /// </summary>
    public class ADCredentials
    {
        /// <summary>
        /// The process's own Windows credentials for the site, under Negotiate and NTLM.
        /// </summary>
        public CredentialCache GetCredentials(string siteUrl)
        {
            return GetCredentials(siteUrl, CredentialCache.DefaultNetworkCredentials);
        }

        /// <summary>
        /// Adds the process's own Windows credentials for the site to the given cache (a new cache
        /// when none is given).
        /// </summary>
        public CredentialCache GetCredentials(CredentialCache currentCredentials, string siteUrl)
        {
            return AddCredentials(currentCredentials ?? new CredentialCache(), siteUrl, CredentialCache.DefaultNetworkCredentials);
        }

        /// <summary>
        /// The given account's credentials for the site; a DOMAIN\user name is split at the
        /// backslash.
        /// </summary>
        public CredentialCache GetCredentials(string siteUrl, string userName, string password)
        {
            string[] parts = userName.Split('\\');
            return GetCredentials(siteUrl, parts.Length == 2 ? new NetworkCredential(parts[1], password, parts[0]) : new NetworkCredential(userName, password));
        }

        private static CredentialCache GetCredentials(string siteUrl, NetworkCredential credential)
        {
            return AddCredentials(new CredentialCache(), siteUrl, credential);
        }

        private static CredentialCache AddCredentials(CredentialCache cache, string siteUrl, NetworkCredential credential)
        {
            var uri = new Uri(siteUrl);
            if (cache.GetCredential(uri, "Negotiate") != null)
            {
                return cache;
            }
            // Mono has no Windows integrated sign-in: its cache refuses the process's own
            // credentials, so the request goes without them.
            if (ReferenceEquals(credential, CredentialCache.DefaultNetworkCredentials) && Type.GetType("Mono.Runtime") != null)
            {
                return cache;
            }
            cache.Add(uri, "Negotiate", credential);
            cache.Add(uri, "NTLM", credential);
            return cache;
        }
    }
}
