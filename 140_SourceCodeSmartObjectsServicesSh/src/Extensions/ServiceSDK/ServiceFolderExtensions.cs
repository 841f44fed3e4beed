/*
 * Files a service object into a tree of service folders that mirrors the SharePoint site
 * hierarchy, and records the folder path in the object's service properties. AddToServiceFolder
 * builds a private helper. The helper first creates nested Sites and site-title folders for each
 * web below the root, then adds a content folder chosen by object type, then a folder named after
 * the object. The static _serviceFolderPath is shared by both classes: each call resets it, every
 * folder step extends it in that order, and it is read twice to store SiteServiceFolderPath and
 * ServiceFolderPath. AddServiceProperty separately adds one new property to a folder.
 */
using System;
using System.Globalization;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using Resources = SourceCode.SmartObjects.Services.SharePoint.Properties.Resources;

namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.ServiceSDK
{
    public static class ServiceFolderExtensions
    {
        /// <summary>
        /// Backslash-separated display path for the current AddToServiceFolder call. Because it is
        /// static, each call resets it and the nested helper appends to it directly instead of
        /// returning pieces.
        /// </summary>
        private static string _serviceFolderPath = string.Empty;

        public static void AddToServiceFolder(this ServiceObject serviceObject, ServiceInstance serviceInstance, IOperationContext operationContext, string folderName, string relativeSiteUrl, string rootWebUrl)
        {
            if (serviceObject == null)
                throw new ArgumentNullException("serviceObject");
            if (operationContext == null)
                throw new ArgumentNullException("operationContext");
            if (string.IsNullOrEmpty(folderName))
                throw new ArgumentNullException("folderName");

            // The reset must happen before the helper runs, because helper methods append here;
            // without it the previous call's path would prefix this one.
            _serviceFolderPath = string.Empty;
            var serviceFolderExtensionHelper = new ServiceFolderExtensionHelper(serviceInstance, operationContext, rootWebUrl, relativeSiteUrl);
            // Returns null when the relative site URL has no segments, and the content folder then
            // goes to the service instance root. For segments a and b whose webs are titled Alpha
            // and Beta, the path is now \Sites\Alpha\Sites\Beta.
            ServiceFolder parentFolder = serviceFolderExtensionHelper.CreateSiteHierarchyParentFolder();

            // This is captured before the content step appends its label, so it holds only the
            // site part of the path.
            serviceObject.MetaData.ServiceProperties.Add("SiteServiceFolderPath", _serviceFolderPath);

            // For an unmatched type with no BaseType property this is null, so the named folder is
            // created at the service instance root and nothing is added to the path.
            parentFolder = serviceFolderExtensionHelper.CreateContentParentFolder(parentFolder, serviceObject);
            folderName = folderName.Replace(@"\", string.Empty); // new folder checked for invalid characters so remove slash, which is used to denote parent folder
            ServiceFolder serviceFolder = serviceFolderExtensionHelper.CreateServiceFolder(parentFolder, folderName, folderName);
            serviceFolder.Add(serviceObject);
            _serviceFolderPath = _serviceFolderPath + "\\" + folderName;
            serviceObject.MetaData.ServiceProperties.Add("ServiceFolderPath", _serviceFolderPath);
        }

        public static ServiceFolder AddServiceProperty(this ServiceFolder serviceFolder, string servicePropertyName, string servicePropertyValue)
        {
            if (serviceFolder == null)
                throw new ArgumentNullException("serviceFolder");
            if (string.IsNullOrEmpty(servicePropertyName))
                throw new ArgumentNullException("servicePropertyName");
            if (string.IsNullOrEmpty(servicePropertyValue))
                throw new ArgumentNullException("servicePropertyValue");

            if (serviceFolder.MetaData.ServiceProperties.Contains(servicePropertyName))
                throw new ArgumentException(Resources.error_ServicePropertyExistsInFolder, servicePropertyName);
            serviceFolder.MetaData.ServiceProperties.Add(servicePropertyName, servicePropertyValue);

            return serviceFolder;
        }

        #region Class: ServiceFolderExtensionHelper

        private class ServiceFolderExtensionHelper
        {
            private readonly ServiceInstance _serviceInstance;
            private readonly IOperationContext _operationContext;
            private readonly string _rootWebUrl;
            private string _relativeUrl;

            public ServiceFolderExtensionHelper(ServiceInstance serviceInstance, IOperationContext operationContext, string rootWebUrl, string relativeUrl)
            {
                _serviceInstance = serviceInstance;
                _operationContext = operationContext;
                _rootWebUrl = rootWebUrl;
                SetRelativeUrl(relativeUrl);
            }

            private void SetRelativeUrl(string relativeUrl)
            {
                var siteServiceAbsoluteUrl = new Uri(_rootWebUrl.TrimEnd('/'), UriKind.Absolute);
                Uri absoluteWebUrl = siteServiceAbsoluteUrl.MergeUri(relativeUrl);
                _relativeUrl = absoluteWebUrl.ToString().Substring(_rootWebUrl.Length);
            }

            /// <summary>
            /// Walks the relative path one segment at a time, building each web URL from the
            /// previous one. For each level it reads the web's Title and nests a Sites folder and a
            /// title folder. It returns the deepest title folder.
            /// </summary>
            public ServiceFolder CreateSiteHierarchyParentFolder()
            {
                string[] relativeUrlParts = _relativeUrl.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                ServiceFolder currentFolder = null;
                string webUrl = _rootWebUrl;
                foreach (string relativeUrlPart in relativeUrlParts)
                {
                    webUrl = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", webUrl.Trim('/'), relativeUrlPart.Trim('/'));
                    var context = new Context(webUrl, _operationContext.Context);
                    // Only Title is requested, and ExecuteQuery must run before Web.Title is read,
                    // costing one server round trip per segment.
                    context.ClientContext.Load(context.ClientContext.Web, w => w.Title);
                    context.ClientContext.ExecuteQuery();
                    currentFolder = CreateSubsiteParentFolder(currentFolder, context.ClientContext.Web.Title);
                }
                return currentFolder;
            }

            /// <summary>
            /// Each level adds a Sites folder, whose name comes from ConfigHelper, then a web-title
            /// folder beneath it. The path always gets the literal \Sites, whatever the generated
            /// folder name is.
            /// </summary>
            private ServiceFolder CreateSubsiteParentFolder(ServiceFolder parentFolder, string folderName)
            {
                var SubsitesFolderName = ConfigHelper.GenerateFolderSystemName(_rootWebUrl, "Sites");
                parentFolder = CreateServiceFolder(parentFolder, SubsitesFolderName, Resources.label_SubsitesFolder);
                ServiceFolderExtensions._serviceFolderPath += "\\Sites";
                parentFolder = CreateServiceFolder(parentFolder, folderName, folderName);
                ServiceFolderExtensions._serviceFolderPath = ServiceFolderExtensions._serviceFolderPath + "\\" + folderName;

                // include this folder in the breadcrumb path
                if (!parentFolder.MetaData.ServiceProperties.Contains("IncludeForSmartWizardBreadCrumbControl"))
                    parentFolder.MetaData.ServiceProperties.Add("IncludeForSmartWizardBreadCrumbControl", bool.TrueString);

                return parentFolder;
            }

            /// <summary>
            /// List and Attachment go to Lists, Document to Libraries, and Document Set to
            /// DocumentSet. Other types fall back to the BaseType property: DocumentLibrary,
            /// matched case-insensitively, goes to Libraries and any other value to Lists. Each
            /// branch appends the folder's display label, not its name, to the path.
            /// </summary>
            public ServiceFolder CreateContentParentFolder(ServiceFolder parentFolder, ServiceObject serviceObject)
            {
                var serviceObjectType = serviceObject.Type;

                switch (serviceObjectType)
                {
                    case "List":
                    case "Attachment":
                        _serviceFolderPath = _serviceFolderPath + "\\" + Resources.label_ListsFolder;
                        return CreateServiceFolder(parentFolder, "Lists", Resources.label_ListsFolder);

                    case "Document":
                        _serviceFolderPath = _serviceFolderPath + "\\" + Resources.label_LibrariesFolder;
                        return CreateServiceFolder(parentFolder, "Libraries", Resources.label_LibrariesFolder);

                    case "Document Set":
                        _serviceFolderPath = _serviceFolderPath + "\\" + Resources.label_DocumentSetFolder;
                        return CreateServiceFolder(parentFolder, "DocumentSet", Resources.label_DocumentSetFolder);

                    default:
                        if (serviceObject.MetaData.ServiceProperties.Contains("BaseType"))
                        {
                            string baseType = serviceObject.MetaData.ServiceProperties["BaseType"].ToString();

                            if (StringComparer.OrdinalIgnoreCase.Equals(baseType, Microsoft.SharePoint.Client.BaseType.DocumentLibrary.ToString()))
                            {
                                _serviceFolderPath = _serviceFolderPath + "\\" + Resources.label_LibrariesFolder;
                                return CreateServiceFolder(parentFolder, "Libraries", Resources.label_LibrariesFolder);
                            }
                            _serviceFolderPath = _serviceFolderPath + "\\" + Resources.label_ListsFolder;
                            return CreateServiceFolder(parentFolder, "Lists", Resources.label_ListsFolder);
                        }
                        break;
                }

                return null;
            }

            /// <summary>
            /// Get-or-create by name among the parent's children, or among the instance's top-level
            /// folders when the parent is null. A folder that already exists is returned as is and
            /// keeps its first display name.
            /// </summary>
            public ServiceFolder CreateServiceFolder(ServiceFolder parentFolder, string name, string displayName)
            {
                ServiceFolders folders = parentFolder == null ? _serviceInstance.ServiceFolders : parentFolder.ServiceFolders;
                if (folders.Contains(name))
                    return folders[name];
                return folders.Create(new ServiceFolder(name, new MetaData(displayName, string.Empty)));
            }
        }
        #endregion
    }
}
