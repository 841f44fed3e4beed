/*
 * Reads the file version of the SourceCode.SharePoint assembly and builds credential caches for a
 * site URL. Both credential helpers create an ADCredentials object and call its GetCredentials
 * overloads. One passes only the site URL. The other also passes the username and password of the
 * local central administration application pool.
 */
namespace SourceCode.SharePoint
{
    using System;
    using System.Net;
    using Microsoft.SharePoint.Administration;
    using System.Reflection;
    using SourceCode.SharePoint.Utilities;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.Workflow;
    using Microsoft.SharePoint;

    public class Utils
    {
        public static string GetFileVersion()
        {
            var assembly = Assembly.Load("SourceCode.SharePoint, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d");
            // GetCustomAttribute returns null if the assembly has no file version attribute, and
            // in that case reading Version on the next line throws.
            var FileVersionAttribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute));
            return FileVersionAttribute.Version;
        }

        internal static CredentialCache GetDefaultCredentialCache(string siteUrl)
        {
            SourceCode.SharePoint.Utilities.ADCredentials cred = new SourceCode.SharePoint.Utilities.ADCredentials();
            return cred.GetCredentials(siteUrl);
        }

        internal static CredentialCache GetSPAppPoolCredentialCache(string siteUrl)
        {
            SourceCode.SharePoint.Utilities.ADCredentials adCred = new SourceCode.SharePoint.Utilities.ADCredentials();
            // Casts the application pool of the local central administration web application to
            // SPProcessIdentity so its account name and password can be passed along with the site
            // URL.
            return adCred.GetCredentials(siteUrl, ((SPProcessIdentity)SPAdministrationWebApplication.Local.ApplicationPool).Username, ((SPProcessIdentity)SPAdministrationWebApplication.Local.ApplicationPool).Password);
        }
    }
}
