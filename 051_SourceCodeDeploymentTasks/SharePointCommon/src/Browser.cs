using System.Net;
using System.Web.Services.Protocols;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// A SharePoint site to browse, with the credentials it is browsed with: each call asks the
    /// site's K2SP* web service for what is browsed.
    /// </summary>
    public class Browser
    {
        public Browser(string siteURL)
        {
            SiteURL = siteURL;
        }

        public string SiteURL { get; private set; }

        public CredentialCache CredCache { get; set; }

        /// <summary>The site collection the site belongs to.</summary>
        public K2SPSite K2SPSite
        {
            get { return GetSiteContext(); }
        }

        /// <summary>Whether the site authenticates with claims; asked of the site once, then kept.</summary>
        public bool IsClaimsSite
        {
            get
            {
                if (_isClaimsSite == null)
                {
                    using (K2SPSites service = GetService<K2SPSites>())
                        _isClaimsSite = service.IsClaimsSite();
                }
                return _isClaimsSite.Value;
            }
        }

        private bool? _isClaimsSite;

        public K2SPSite GetSiteContext()
        {
            using (K2SPSites service = GetService<K2SPSites>())
                return service.GetSiteContext();
        }

        public K2SPWeb[] GetSubWebs()
        {
            using (K2SPWebs service = GetService<K2SPWebs>())
                return service.GetSubWebs(false, false);
        }

        /// <summary>The lists of the site (generic lists), with their folders.</summary>
        public K2SPList[] GetLists()
        {
            using (K2SPLists service = GetService<K2SPLists>())
                return service.GetLists(false, true, true, new[] { K2SPBaseType.Generic });
        }

        /// <summary>The discussion boards of the site, with their folders.</summary>
        public K2SPList[] GetDicussionBoards()
        {
            using (K2SPLists service = GetService<K2SPLists>())
                return service.GetLists(false, true, true, new[] { K2SPBaseType.DiscussionBoard });
        }

        /// <summary>The document libraries of the site of the given templates (all when none are given), with their folders.</summary>
        public K2SPDocumentLibrary[] GetDocumentLibraries(K2SPListTemplateType[] templates)
        {
            using (K2SPDocumentLibraries service = GetService<K2SPDocumentLibraries>())
                return service.GetDocumentLibraries(false, true, true, templates);
        }

        public K2SPContentType[] GetContentTypes()
        {
            using (K2SPContentTypes service = GetService<K2SPContentTypes>())
                return service.GetContentTypes(false);
        }

        /// <summary>The users and groups of the given type of the site collection.</summary>
        public K2SPPrincipal[] GetPrincipals(K2SPPrincipalType type)
        {
            using (K2SPUsersGroups service = GetService<K2SPUsersGroups>())
                return service.GetPrincipals(type, false, false);
        }

        /// <summary>The users and groups of the given type that have access to this site.</summary>
        public K2SPPrincipal[] GetPrincipalsForWeb(K2SPPrincipalType type)
        {
            using (K2SPUsersGroups service = GetService<K2SPUsersGroups>())
                return service.GetPrincipalsForWeb(type, false, false);
        }

        public K2SPUser[] GetUsersOfGroup(string groupName)
        {
            using (K2SPUsersGroups service = GetService<K2SPUsersGroups>())
                return service.GetUsersInGroup(groupName, false, false);
        }

        /// <summary>A proxy of the named service of the site, with the browser's credentials, or the caller's own when none are set.</summary>
        private T GetService<T>() where T : HttpWebClientProtocol, new()
        {
            return SharePointService.CreateService<T>(SiteURL, CredCache, null);
        }
    }
}
