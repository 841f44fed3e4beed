using System;
using System.DirectoryServices;
using System.Xml;
using Microsoft.SharePoint;
using System.Collections.Generic;
using SourceCode.SharePoint.Utilities;
namespace SourceCode.SharePoint
{
    public class Webs : IDisposable
    {
        /// <summary>
        /// Dispose closes and disposes this web unless it is the current context's web.
        /// </summary>
        private SPWeb _spWeb = null;
        private bool _ownsWeb = true;

        #region Webs
        #region Webs()
        /// <summary>
        /// Constructor. Sets the instance SPWeb to the current context.
        /// </summary>
        public Webs()
        {
            _spWeb = Microsoft.SharePoint.SPContext.Current.Web;
            _ownsWeb = false;
            if (_spWeb == null)
            {
                throw new NullReferenceException("No context was given, and SPContext.Current.Web is null. ");
            }
        }
        #endregion

        #region Webs(SPWeb web)
        /// <summary>
        /// Constructor. Sets the instance SPWeb to the given SPWeb argument.
        /// </summary>
        /// <param name="web"></param>
        public Webs(SPWeb web)
        {
            _spWeb = web;
        }
        #endregion

        #region Webs(K2SPContext context)
        /// <summary>
        /// /// Constructor. Sets the instance SPWeb to the SPWeb defined by the given K2SPContext.
        /// </summary>
        /// <param name="context"></param>
        public Webs(K2SPContext context)
        {
            _spWeb = context.Web;
        }
        #endregion

        #region GetSPGroup(String groupName)
        /// <summary>
        /// Gets the SPGroup associated with the specified web by name provided.
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public SPGroup GetSPGroup(string groupName)
        {
            SPGroup spGroup = null;

            // The three standard names are matched case-insensitively and mapped to the web's
            // associated groups. Any other name is looked up in Groups as given.
            switch (groupName.ToLower())
            {
                case "members":
                    spGroup = _spWeb.AssociatedMemberGroup;
                    break;
                case "visitors":
                    spGroup = _spWeb.AssociatedVisitorGroup;
                    break;
                case "owners":
                    spGroup = _spWeb.AssociatedOwnerGroup;
                    break;
                default:
                    spGroup = _spWeb.Groups[groupName];
                    break;
            }

            // A missing group always ends in an exception, never a null return. Callers such as
            // IsUserPartOfGroup therefore get an exception, not false.
            if (spGroup == null)
                throw new Exception("The specified group name does not exist in the current web.");

            return spGroup;
        }
        #endregion

        #region IsUserPartOfSiteCollectionAdmins(String username)
        /// <summary>
        /// Checks of the specified user (by username), is an administrator of the current site collection.
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public bool IsUserPartOfSiteCollectionAdmins(string username)
        {
            foreach (SPUser user in _spWeb.SiteAdministrators)
            {
                // Login names are compared case-insensitively. Claims-encoded names must match the
                // stored form exactly apart from case.
                if (user.LoginName.Equals(username, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        #endregion

        #region IsUserPartOfGroup(String groupName)
        /// <summary>
        /// Checks if the current user is a member of the specified group (by group name).
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public bool IsUserPartOfGroup(string groupName)
        {
            var group = GetSPGroup(groupName);
            // Checks the user the current request runs as, not a named user.
            return group.ContainsCurrentUser;
        }
        #endregion
        #region DeactivateWorkflowIntegrationFeatures(string siteURL)
        /// <summary>
        /// Deactivates all K2 workflow integration features in the site collection of the specified site URL.
        /// </summary>
        /// <param name="siteURL"></param>
        public void DeactivateWorkflowIntegrationFeatures(string siteURL)
        {
            string[] urlParts = siteURL.Replace("http://", "").Replace("https://", "").Split('/');
            using (SPSite site = new SPSite(siteURL))
            using (SPWeb web = site.OpenWeb(siteURL.Replace("http://", "").Replace("https://", "").Replace(urlParts.GetValue(0).ToString(), "")))
            {

            XmlNode workflowIntegrationNode = null;
            List<Guid> featureIds = new List<Guid>();

            foreach (SPFeature spFeature in web.Site.Features)
            {
                Microsoft.SharePoint.Administration.SPFeatureDefinition featureDefinition = spFeature.Definition;
                if (featureDefinition == null)
                    continue;

                XmlNode defNode = featureDefinition.GetXmlDefinition(System.Threading.Thread.CurrentThread.CurrentCulture);
                workflowIntegrationNode = Utilities.XMLUtil.GetPropertyNode(defNode, "K2Feature");

                if (workflowIntegrationNode != null)
                {
                    if (workflowIntegrationNode.Attributes["Value"].InnerText == "WorkflowIntegration")
                    {
                        // The feature is queued for removal from the site collection, not from the
                        // web that was opened.
                        featureIds.Add(featureDefinition.Id);
                    }
                }
            }
            foreach (Guid featureId in featureIds)
                web.Site.Features.Remove(featureId);
            }
        }
        #endregion

        #region DoesWebExist(string webUrl)
        /// <summary>
        /// Checks the if a web exists on the server.
        /// </summary>
        /// <param name="webUrl">The URL of the web to check for</param>
        /// <returns>True if the web exists, else false</returns>
        public static bool DoesWebExist(string webUrl)
        {
            using (Proxies.Webs webService = new Proxies.Webs())
            {
                ADCredentials credentials = new ADCredentials();
                if (!webUrl.EndsWith("/"))
                {
                    webUrl += "/";
                }
                // The request runs under the credentials returned for this URL.
                webService.Credentials = credentials.GetCredentials(webUrl);
                webService.Url = webUrl + "_vti_bin/webs.asmx";
                // The service reports the web that owns the given URL. It only matches when that
                // URL is itself a web. For a missing subsite the service returns a parent web, so
                // the strings differ and the result is false.
                return webUrl.Equals(webService.WebUrlFromPageUrl(webUrl) + "/", StringComparison.InvariantCultureIgnoreCase);
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Call to dispose this object
        /// </summary>
        public void Dispose()
        {
            // Close is called before Dispose. Both act on the web held in the field.
            if (!_ownsWeb) return;
            _spWeb.Close();
            _spWeb.Dispose();
        }
        #endregion

        #endregion
    }
}
