using System;
using System.Net;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// The lists of a SharePoint site, through its K2SPLists service.
    /// </summary>
    public class Lists : SharePointService
    {
        public Lists(string siteURL)
            : base(siteURL)
        {
        }

        /// <summary>The list of the given name or title.</summary>
        public K2SPList GetList(string listNameOrTitle, bool includeObjects, bool includeCollections, bool includeLongOperations, CredentialCache credentials)
        {
            return GetService<K2SPLists>(credentials).GetList(listNameOrTitle, includeObjects, includeCollections, includeLongOperations);
        }

        /// <summary>The site's catalog (gallery) of the given type, such as its site or list templates.</summary>
        public K2SPList GetCatalog(K2SPListTemplateType catalogType, bool includeObjects, bool includeCollections, bool includeLongOperations, CredentialCache credentials)
        {
            return GetService<K2SPLists>(credentials).GetCatalog(catalogType, includeObjects, includeCollections, includeLongOperations);
        }

        /// <summary>The lists of the site of the given base types and templates.</summary>
        public K2SPList[] GetListsOfTypes(K2SPBaseType[] baseTypes, bool includeHidden, bool includeObjects, bool includeCollections, K2SPListTemplateType[] templateTypes, CredentialCache credentials)
        {
            return GetService<K2SPLists>(credentials).GetListsOfTypes(baseTypes, includeHidden, includeObjects, includeCollections, templateTypes);
        }

        /// <summary>Whether the site holds a list of the given name or title.</summary>
        public bool Exists(string listName, CredentialCache credentials)
        {
            return GetService<K2SPLists>(credentials).Exists(listName);
        }

        /// <summary>Whether the list holds the folder at the given URL, relative to the list.</summary>
        public bool FolderExists(string listNameOrTitle, string relativeFolderURL, CredentialCache credentials)
        {
            return GetService<K2SPLists>(credentials).ListAndFolderExist(listNameOrTitle, relativeFolderURL);
        }

        /// <summary>Creates a list of one of SharePoint's own templates; returns its id.</summary>
        public Guid CreateList(string title, string description, SPListTemplateType templateType, bool onQuickLaunch, bool isHidden, CredentialCache credentials)
        {
            return GetService<K2SPLists>(credentials).CreateStandardList(title, description, templateType, onQuickLaunch, isHidden);
        }

        /// <summary>Creates an external list on the given external content type ("entity name;entity namespace"); returns its id.</summary>
        public Guid CreateExternalList(string title, string description, string externalContentType, bool onQuickLaunch, bool isHidden, CredentialCache credentials)
        {
            return GetService<K2SPLists>(credentials).CreateExternalList(title, description, externalContentType, onQuickLaunch, isHidden);
        }

        /// <summary>Whether the site's business data connectivity knows the given external content type.</summary>
        public bool ExternalContentTypeExists(string externalContentType, CredentialCache credentials)
        {
            return GetService<K2SPLists>(credentials).ExternalContentTypeExists(externalContentType);
        }
    }
}
