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

        /// <summary>Whether hidden lists, libraries and content types are browsed too.</summary>
        public bool ShowHidden { get; set; }

        /// <summary>Whether the objects browsed come with their child objects (a list with its root folder and the like).</summary>
        public bool IncludeObjects { get; set; } = true;

        /// <summary>Whether the objects browsed come with their collections (a list with its folders and content types).</summary>
        public bool IncludeCollections { get; set; } = true;

        /// <summary>Whether what is slow to gather (item and sub folder counts) is gathered too.</summary>
        public bool IncludeLongOperations { get; set; }

        /// <summary>Whether the content types of a site include those of the root site of its collection.</summary>
        public bool IncludeRootWebContentTypes { get; set; }

        /// <summary>
        /// Whether the user would be asked for other credentials when the site refuses these; the
        /// library shows no prompt, so a refusal reaches the caller as the service's exception.
        /// </summary>
        public bool ShowCredentialPrompt { get; set; }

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
                return service.GetLists(ShowHidden, IncludeObjects, IncludeCollections, new[] { K2SPBaseType.Generic });
        }

        /// <summary>The discussion boards of the site, with their folders.</summary>
        public K2SPList[] GetDicussionBoards()
        {
            using (K2SPLists service = GetService<K2SPLists>())
                return service.GetLists(ShowHidden, IncludeObjects, IncludeCollections, new[] { K2SPBaseType.DiscussionBoard });
        }

        /// <summary>The document libraries of the site of the given templates (all when none are given), with their folders.</summary>
        public K2SPDocumentLibrary[] GetDocumentLibraries(K2SPListTemplateType[] templates)
        {
            using (K2SPDocumentLibraries service = GetService<K2SPDocumentLibraries>())
                return service.GetDocumentLibraries(ShowHidden, IncludeObjects, IncludeCollections, templates);
        }

        public K2SPContentType[] GetContentTypes()
        {
            using (K2SPContentTypes service = GetService<K2SPContentTypes>())
                return IncludeRootWebContentTypes
                    ? service.GetAllContentTypesForWeb(true, ShowHidden, IncludeObjects, IncludeCollections)
                    : service.GetContentTypes(ShowHidden);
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

        /// <summary>The content types of the given list.</summary>
        public K2SPContentType[] GetContentTypes(string listTitle)
        {
            using (K2SPLists service = GetService<K2SPLists>())
                return service.GetContentTypesForListName(listTitle, IncludeObjects, IncludeCollections);
        }

        /// <summary>The document set content types of the given library.</summary>
        public K2SPContentType[] GetDocumentSetContentTypes(string listTitle)
        {
            using (K2SPContentTypes service = GetService<K2SPContentTypes>())
                return service.GetDocumentSetContentTypesForList(listTitle, IncludeObjects, IncludeCollections);
        }

        /// <summary>Deletes the content type of the site.</summary>
        public void DeleteContentType(string contentTypeName)
        {
            using (K2SPContentTypes service = GetService<K2SPContentTypes>())
                service.DeleteContentType(contentTypeName);
        }

        /// <summary>Removes the content type from the given list.</summary>
        public void DeleteContentType(string listTitle, string contentTypeName)
        {
            using (K2SPLists service = GetService<K2SPLists>())
                service.DeleteContentTypeFromList(listTitle, contentTypeName);
        }

        public K2SPDocTemplate[] GetDocTemplates(bool includeHidden)
        {
            using (K2SPDocumentLibraries service = GetService<K2SPDocumentLibraries>())
                return service.GetDocTemplates(includeHidden);
        }

        public K2SPDocumentConverter[] GetDocumentConverters()
        {
            using (K2SPPublishingService service = GetService<K2SPPublishingService>())
                return service.GetDocumentConverters();
        }

        public K2SPPageLayout[] GetPageLayouts()
        {
            using (K2SPPublishingService service = GetService<K2SPPublishingService>())
                return service.GetPageLayouts();
        }

        /// <summary>The sub folders of the folder at the given URL (the root folder when empty) of the given list, document sets among them.</summary>
        public K2SPFolder[] GetSubFolders(string listTitle, string relativeFolderURL)
        {
            return GetSubFolders(listTitle, relativeFolderURL, true);
        }

        /// <summary>The sub folders of the folder at the given URL (the root folder when empty) of the given list.</summary>
        public K2SPFolder[] GetSubFolders(string listTitle, string relativeFolderURL, bool includeDocumentSets)
        {
            using (K2SPLists service = GetService<K2SPLists>())
                return service.GetListSubFolders(listTitle, relativeFolderURL, IncludeObjects, IncludeCollections, includeDocumentSets);
        }

        public void DeleteListFolder(string folderURL)
        {
            using (K2SPLists service = GetService<K2SPLists>())
                service.DeleteListFolder(folderURL);
        }

        /// <summary>The InfoPath form templates of the site's Forms Services.</summary>
        public K2SPFormTemplate[] GetFormTemplates()
        {
            using (K2SPFormsServices service = GetService<K2SPFormsServices>())
                return service.GetFormTemplates();
        }

        public void DeleteFormTemplate(string formTemplateName)
        {
            using (K2SPFormsServices service = GetService<K2SPFormsServices>())
                service.DeleteFormTemplate(formTemplateName);
        }

        /// <summary>The holds of the site's records center, with those pending release when asked.</summary>
        public K2SPListItem[] GetRecordHolds(bool includePendingReleaseHolds)
        {
            using (K2SPOfficialFiles service = GetService<K2SPOfficialFiles>())
                return service.GetRecordHolds(includePendingReleaseHolds);
        }

        /// <summary>The list the site's records center keeps its holds in.</summary>
        public K2SPList GetHoldsList()
        {
            using (K2SPOfficialFiles service = GetService<K2SPOfficialFiles>())
                return service.GetHoldsList();
        }

        /// <summary>All lists and libraries of the site.</summary>
        public K2SPList[] GetAllLists()
        {
            using (K2SPLists service = GetService<K2SPLists>())
                return service.GetAllLists(ShowHidden, IncludeObjects, IncludeCollections, IncludeLongOperations);
        }

        /// <summary>The lists of the site of the given base types and of the given templates (all when none are given).</summary>
        public K2SPList[] GetLists(K2SPBaseType[] baseTypes, K2SPListTemplateType[] templates)
        {
            using (K2SPLists service = GetService<K2SPLists>())
                return service.GetListsOfTypes(baseTypes, ShowHidden, IncludeObjects, IncludeCollections, templates ?? new K2SPListTemplateType[0]);
        }

        public void DeleteList(string listNameOrTitle)
        {
            using (K2SPLists service = GetService<K2SPLists>())
                service.DeleteList(listNameOrTitle);
        }

        /// <summary>The templates lists can be made from on the site.</summary>
        public K2SPListTemplate[] GetListtemplates(bool includeHidden)
        {
            using (K2SPLists service = GetService<K2SPLists>())
                return service.GetListTemplates(includeHidden);
        }

        /// <summary>The users of the given SharePoint group.</summary>
        public K2SPPrincipal[] GetPrincipals(string groupName)
        {
            return GetUsersOfGroup(groupName);
        }

        /// <summary>The SharePoint groups of the site collection.</summary>
        public K2SPPrincipal[] GetSPGroups()
        {
            using (K2SPUsersGroups service = GetService<K2SPUsersGroups>())
                return service.GetGroups(IncludeObjects, IncludeCollections);
        }

        /// <summary>The web parts of the site collection's web part gallery.</summary>
        public K2SPListItem[] GetWebParts()
        {
            using (K2SPWebs service = GetService<K2SPWebs>())
                return service.GetWebPartCatalog();
        }

        /// <summary>The templates sites can be made from.</summary>
        public K2SPWebTemplate[] GetWebTemplates()
        {
            using (K2SPWebs service = GetService<K2SPWebs>())
                return service.GetWebTemplates();
        }

        /// <summary>A proxy of the named service of the site, with the browser's credentials, or the caller's own when none are set.</summary>
        private T GetService<T>() where T : HttpWebClientProtocol, new()
        {
            return SharePointService.CreateService<T>(SiteURL, CredCache, null);
        }
    }
}
