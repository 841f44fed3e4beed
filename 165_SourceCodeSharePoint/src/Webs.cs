using System;
using System.Web.Services.Protocols;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Xml;
using Microsoft.SharePoint.Administration;
using System.Threading;
using System.DirectoryServices.AccountManagement;
using System.Xml.XPath;
using SCSPProxies = SourceCode.SharePoint.Proxies;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint
{
    /// <summary>
    /// Web helpers
    /// </summary>
    /// <remarks>
    /// This class provides group, administrator and feature operations on a web.
    /// </remarks>
    public class Webs : IDisposable
    {
        /// <summary>
        /// The web every lookup and feature change runs against; Dispose closes and disposes it,
        /// including a web passed in by the caller, but not the current request's web.
        /// </summary>
        SPWeb _spWeb;
        bool _ownsWeb = true;
        /// <summary>
        /// Base webs class constructor
        /// Defaults to the context of the SharePoint environment within which the site collection is installed
        /// </summary>
        public Webs()
        {
            // Binds to the web of the current request, so this constructor only works inside a
            // portal request.
            _spWeb = SPContext.Current.Web;
            _ownsWeb = false;

            if (_spWeb == null)
                throw new NullReferenceException("No context was given, and SPContext.Current.Web is null. ");
        }

        /// <summary>
        /// Constructs the Webs object with a given web.
        /// </summary>
        /// <param name="web">The web to use as the root context.</param>
        public Webs(SPWeb web)
        {
            _spWeb = web;
        }

        /// <summary>
        /// Constructs the Webs object with a specified K2SPContext.
        /// </summary>
        /// <param name="context">The context to use.</param>
        public Webs(K2SPContext context)
        {
            _spWeb = context.Web;
        }

        /// <summary>
        /// Gets the SPGroup with the specified name.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>The SPGroup with the specified name.</returns>
        public SPGroup GetSPGroup(string groupName)
        {
            SPGroup group = null;

            // The three well-known names are matched without regard to case and resolve to the
            // web's associated groups. Any other name is looked up in the web's own group
            // collection as given.
            switch ( groupName.ToLower() )
            {
                case "members":
                    group = _spWeb.AssociatedMemberGroup;
                    break;
                case "visitors":
                    group = _spWeb.AssociatedVisitorGroup;
                    break;
                case "owners":
                    group = _spWeb.AssociatedOwnerGroup;
                    break;
                default:
                    group = _spWeb.Groups[groupName];
                    break;
            }

            // The associated groups can be unset on a web, so a missing group ends up here as an
            // exception instead of a null return.
            if (group == null)
                throw new Exception("The specified group name does not exist in the current web.");

            return group;
        }

        /// <summary>
        /// Determines if the user is part of the SiteCollection admins.
        /// </summary>
        /// <param name="username">Username of the site admin.</param>
        /// <returns><c>True</c> if user is part of the site admins, otherwise <c>False</c>.</returns>
        public bool IsUserPartOfSiteCollectionAdmins(string username)
        {
            // Login names are compared without regard to case, and the whole name must match,
            // domain prefix included.
            foreach (SPUser site in _spWeb.SiteAdministrators)
            {
                if (site.LoginName.Equals(username, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the user is part of a specified group name.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns><c>True</c> if user is part is part of the group, otherwise <c>False</c>.</returns>
        public bool IsUserPartOfGroup(string groupName)
        {
            // Membership is always checked for the user of the current request, not for a user
            // passed in.
            return GetSPGroup(groupName).ContainsCurrentUser;
        }

        /// <summary>
        /// Deactivates the workflow integration features.
        /// </summary>
        /// <param name="siteURL">The site URL.</param>
        public void DeactivateWorkflowIntegrationFeatures(string siteURL)
        {
            string[] URI = siteURL.Replace("http://", "").Replace("https://", "").Split('/');
            using (SPSite site = new SPSite(siteURL))
            using (SPWeb web = site.OpenWeb(siteURL.Replace("http://", "").Replace("https://", "").Replace(URI.GetValue(0).ToString(), "")))
            {
            XmlNode node = null;
            SPFeatureDefinition feature = null;
            List<Guid> featureIds = new List<Guid>();

            // Only features scoped to the site collection are checked. A feature is removed when
            // its definition XML has a "K2Feature" property whose Value is "WorkflowIntegration".
            foreach (SPFeature featureCheck in web.Site.Features)
            {
                feature = featureCheck.Definition;

                if (feature != null)
                {
                    node = XMLUtil.GetPropertyNode(feature.GetXmlDefinition(Thread.CurrentThread.CurrentCulture), "K2Feature");
                    if (node != null)
                    {
                        // A "K2Feature" property without a Value attribute would throw here.
                        if (node.Attributes["Value"].InnerText == "WorkflowIntegration")
                        {
                            featureIds.Add(feature.Id);
                        }
                    }
                }
            }

            foreach (Guid featureId in featureIds)
            {
                web.Site.Features.Remove(featureId);
            }
            }
        }

        /// <summary>
        /// Check if a given site exist
        /// </summary>
        /// <param name="webUrl">web URL for site location</param>
        /// <returns>True if site exist</returns>
        public static bool DoesWebExist(string webUrl)
        {
            SCSPProxies.Webs webService;
            ADCredentials adCredentials;

            webService = new SCSPProxies.Webs();
            adCredentials = new ADCredentials();

            try
            {
                //add the trailing slash if we did not receive it
                if (!webUrl.EndsWith("/"))
                    webUrl += "/";

                //setting the credentials
                webService.Credentials = adCredentials.GetCredentials(webUrl);

                //appending the webservice on the url and sending it to the website web service location
                webService.Url = webUrl + "_vti_bin/webs.asmx";

                return webUrl.Equals(webService.WebUrlFromPageUrl(webUrl) + "/", StringComparison.InvariantCultureIgnoreCase);
            }
            finally
            {
                // The proxy is released whether the call succeeds or throws; exceptions from the
                // service still reach the caller.
                webService.Dispose();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (!_ownsWeb)
                return;
            _spWeb.Close();
            _spWeb.Dispose();
        }

        #endregion
    }
}
