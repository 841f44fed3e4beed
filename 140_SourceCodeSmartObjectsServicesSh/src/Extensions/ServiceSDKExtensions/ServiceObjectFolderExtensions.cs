/*
 * Places a service object into a folder tree under its service instance that mirrors the
 * SharePoint site hierarchy, using the object's RelativeSiteUrl and ListTitle service properties.
 * AddToServiceFolder validates the object and these properties and works out the web path below
 * the root URL. It then hands that path to a private helper, which creates nested Sites and
 * web-title folders, then a content-type folder, then a folder named by the list title that
 * receives the object. Existing folders are reused, and no folder path is recorded on the object.
 */
using System;
using System.Globalization;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using Resources = SourceCode.SmartObjects.Services.SharePoint.Properties.Resources;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;

namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.ServiceSDKExtensions
{
    public static class ServiceObjectFolderExtensions
    {
        public static void AddToServiceFolder(this ServiceObject serviceObject, Context context, string rootWebUrl)
        {
            if (serviceObject == null)
                throw new ArgumentNullException("serviceObject");
            // The grandparent must be the service instance whose folder collection receives the
            // top-level folders.
            if (serviceObject.Parent == null || serviceObject.Parent.Parent == null)
                throw new ArgumentException(Resources.error_ServiceObjectNotLinkedToServiceInstance);
            if (!serviceObject.MetaData.ServiceProperties.Contains("RelativeSiteUrl"))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources.error_ServicePropertyNotExistInServiceObject, "RelativeSiteUrl"));
            if (!serviceObject.MetaData.ServiceProperties.Contains("ListTitle"))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources.error_ServicePropertyNotExistInServiceObject, "ListTitle"));

            // generate site - folder url
            ServiceInstance serviceInstance = serviceObject.Parent.Parent;

            var siteServiceAbsoluteUrl = new Uri(rootWebUrl.TrimEnd('/'), UriKind.Absolute);
            var relativeWebUrl = new Uri(string.Format(CultureInfo.InvariantCulture, "/{0}", serviceObject.MetaData.ServiceProperties["RelativeSiteUrl"].ToString().Trim('/')), UriKind.Relative);
            Uri absoluteWebUrl = new Uri(siteServiceAbsoluteUrl, relativeWebUrl);
            // Assumes the absolute URL begins with the normalised root URL, since Substring
            // cuts by its length.
            string relativeUrl = absoluteWebUrl.ToString().Substring(siteServiceAbsoluteUrl.ToString().Length);

            var listName = serviceObject.MetaData.ServiceProperties["ListTitle"].ToString();
            // This is checked before any folder is created, so an empty title leaves the folder
            // tree unchanged.
            if (string.IsNullOrEmpty(listName))
                throw new ArgumentException(Resources.error_ListTitleNullOrEmpty);

            var serviceFolderExtensionHelper = new ServiceFolderExtensionHelper(serviceInstance, context, rootWebUrl, relativeUrl);

            // Null when relativeUrl has no segments; the content folder then goes to the instance
            // root.
            ServiceFolder parentFolder = serviceFolderExtensionHelper.CreateSiteHierarchyParentFolder();
            // Null for an unmatched type without BaseType, which puts the list-title folder at the
            // instance root.
            parentFolder = serviceFolderExtensionHelper.CreateContentParentFolder(parentFolder, serviceObject);

            listName = listName.Replace(@"\", string.Empty); // new folder checked for invalid characters so remove slash, which is used to denote parent folder
            ServiceFolder serviceFolder = serviceFolderExtensionHelper.CreateServiceFolder(parentFolder, listName, listName);
            serviceFolder.Add(serviceObject);
        }

        #region Class: ServiceFolderExtensionHelper

        private class ServiceFolderExtensionHelper
        {
            private ServiceInstance _serviceInstance;
            private Context _context;
            private string _rootWebUrl;
            private string _relativeUrl;

            public ServiceFolderExtensionHelper(ServiceInstance serviceInstance, Context context, string rootWebUrl, string relativeUrl)
            {
                _serviceInstance = serviceInstance;
                _context = context;
                _rootWebUrl = rootWebUrl;
                _relativeUrl = relativeUrl;
            }

            /// <summary>
            /// Builds each web URL from the previous one, one slash-separated segment at a time,
            /// and nests a Sites folder and a web-title folder per level. Returns the deepest title
            /// folder, or null when there are no segments.
            /// </summary>
            public ServiceFolder CreateSiteHierarchyParentFolder()
            {
                string[] relativeUrlParts = _relativeUrl.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                ServiceFolder currentFolder = null;
                string webUrl = _rootWebUrl;
                foreach (string relativeUrlPart in relativeUrlParts)
                {
                    webUrl = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", webUrl.Trim('/'), relativeUrlPart.Trim('/'));
                    // Each level opens a new Context for that web, derived from the caller's
                    // context, and uses the web's Title as the folder name.
                    var context = new Context(webUrl, _context);
                    currentFolder = CreateSubsiteParentFolder(currentFolder, context.ClientContext.Web.Title);
                }
                return currentFolder;
            }

            /// <summary>
            /// The Sites folder has the fixed name Sites, so webs at the same level share it; the
            /// breadcrumb property is added only once per folder.
            /// </summary>
            public ServiceFolder CreateSubsiteParentFolder(ServiceFolder parentFolder, string folderName)
            {
                parentFolder = CreateServiceFolder(parentFolder, "Sites", Resources.label_SitesFolder);
                parentFolder = CreateServiceFolder(parentFolder, folderName, folderName);

                // include this folder in the breadcrumb path
                if (!parentFolder.MetaData.ServiceProperties.Contains("IncludeForSmartWizardBreadCrumbControl"))
                    parentFolder.MetaData.ServiceProperties.Add("IncludeForSmartWizardBreadCrumbControl", bool.TrueString);

                return parentFolder;
            }

            /// <summary>
            /// List and Attachment map to Lists, Document to Libraries, and Document Set to
            /// DocumentSet. Other types use BaseType: DocumentLibrary, matched case-insensitively,
            /// maps to Libraries, any other value to Lists, and a missing BaseType gives null.
            /// </summary>
            public ServiceFolder CreateContentParentFolder(ServiceFolder parentFolder, ServiceObject serviceObject)
            {
                string serviceObjectType = serviceObject.Type;

                switch (serviceObjectType)
                {
                    case "List":
                    case "Attachment":
                        return CreateServiceFolder(parentFolder, "Lists", Resources.label_ListsFolder);

                    case "Document":
                        return CreateServiceFolder(parentFolder, "Libraries", Resources.label_LibrariesFolder);

                    case "Document Set":
                        return CreateServiceFolder(parentFolder, "DocumentSet", Resources.label_DocumentSetFolder);

                    default:
                        if (serviceObject.MetaData.ServiceProperties.Contains("BaseType"))
                        {
                            string baseType = serviceObject.MetaData.ServiceProperties["BaseType"].ToString();
                            if (StringComparer.OrdinalIgnoreCase.Equals(baseType, Microsoft.SharePoint.Client.BaseType.DocumentLibrary.ToString()))
                                return CreateServiceFolder(parentFolder, "Libraries", Resources.label_LibrariesFolder);
                            return CreateServiceFolder(parentFolder, "Lists", Resources.label_ListsFolder);
                        }
                        break;
                }
                return null;
            }

            /// <summary>
            /// Get-or-create by name among the parent's children, or among the instance's top-level
            /// folders when the parent is null. An existing folder keeps its display name.
            /// </summary>
            public ServiceFolder CreateServiceFolder(ServiceFolder parentFolder, string name, string displayName)
            {
                ServiceFolders folders = null;
                if (parentFolder == null)
                {
                    folders = _serviceInstance.ServiceFolders;
                }
                else
                {
                    folders = parentFolder.ServiceFolders;
                }

                if (folders.Contains(name))
                    return folders[name];
                return folders.Create(new ServiceFolder(name, new MetaData(displayName, string.Empty)));
            }
        }
        #endregion
    }
}
