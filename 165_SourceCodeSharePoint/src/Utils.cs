/*
 * Static helpers that return this assembly's file version and build network credentials for a site
 * URL.
 */
using System;
using System.Reflection;
using SourceCode.SharePoint.Utilities;
using System.Net;
using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint
{
    public class Utils
    {
        /// <summary>
        /// Loads the assembly by its full strong name and returns the string from its
        /// AssemblyFileVersion attribute.
        /// </summary>
        public static string GetFileVersion()
        {
            return ((System.Reflection.AssemblyFileVersionAttribute)(System.Attribute.GetCustomAttribute(Assembly.Load("SourceCode.SharePoint, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"), typeof(AssemblyFileVersionAttribute)))).Version;
        }
        internal static CredentialCache GetDefaultCredentialCache(string siteUrl)
        {
            ADCredentials creds = new ADCredentials();
            return creds.GetCredentials(siteUrl);
        }

        /// <summary>
        /// Uses the Central Administration application pool account, rather than default
        /// credentials, as the identity for siteUrl.
        /// </summary>
        internal static CredentialCache GetSPAppPoolCredentialCache(string siteUrl)
        {
            ADCredentials creds = new ADCredentials();
            return creds.GetCredentials(siteUrl, SPAdministrationWebApplication.Local.ApplicationPool.Username, SPAdministrationWebApplication.Local.ApplicationPool.Password);
        }
    }
}
