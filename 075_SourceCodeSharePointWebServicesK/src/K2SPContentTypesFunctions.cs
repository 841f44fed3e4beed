using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.SharePoint;
using Microsoft.Office.InfoPath.Server;

using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPObjects;

using ResourceLocal = SourceCode.SharePoint.WebServices.K2SPFunctions.Resources;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    /// <summary>Provides a list of functions for content types</summary>
	public static class K2SPContentTypesFunctions
    {
        private static readonly string _defaultFormTemplatesLibrary = ResourceLocal.K2SPContentTypesFunctionsResources.labelDefaultFormTemplateLibrary;
        internal static readonly string DocSetContentTypeID = "0x0120D520";

        #region InfoPathFunctions
        /// <summary>Gets the path of the infopath template for the infopath form</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="fileName">Name of the infopath template</param>
        public static string GetInfoPathFormTemplatePath(SPObject spObject, string fileName)
        {
            if (spObject == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPObjectNull
                                            .Replace("{0}", "K2SPContentTypesFunctions")
                                            .Replace("{1}", "GetInfoPathFormTemplatePath"));
            if (spObject.SPWeb == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPWebNull
                                            .Replace("{0}", "K2SPContentTypesFunctions")
                                            .Replace("{1}", "GetInfoPathFormTemplatePath"));
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(ResourceLocal.K2SPContentTypesFunctionsResources.errorFilenameNull.Replace("{0}", "GetInfoPathFormTemplatePath"));

            Guid returnId = new Guid();
            SPWeb web = spObject.SPWeb.Site.RootWeb;
            // The form templates library lives in the site collection's root web, whatever web is
            // passed in. It is matched by exact, culture-aware title against a localised resource
            // label.
            foreach (SPList list in web.Lists)
            {
                if (list.Title.CompareTo(_defaultFormTemplatesLibrary) == 0)
                {
                    returnId = list.ID;
                    break;
                }
            }

            // An empty Guid means no list with that title was found, so the library is created.
            // web.Update() then saves the change to the root web.
            if (returnId == Guid.Empty)
            {
                returnId = web.Lists.Add(_defaultFormTemplatesLibrary, ResourceLocal.Resource.formTemplateLibraryDescription, SPListTemplateType.DocumentLibrary);
                web.Update();
            }

            // Builds the template's server-relative path from the library root folder. The file
            // itself is not checked for existence.
            return Shared.CombineWebPaths(web.Lists[returnId].RootFolder.ServerRelativeUrl, fileName);
        }
        
        /// <summary>Adds a new InfoPath form template content type</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="fileName">Name of the infopath template</param>
        /// <param name="formTemplateName">Content type name</param>
        /// <param name="fileContent">Content of the infopath template</param>
        public static string AddInfoPathFormTemplate(SPObject spObject, string fileName, string formTemplateName, byte[] fileContent)
        {
            if (spObject == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPObjectNull
                                            .Replace("{0}", "K2SPContentTypesFunctions")
                                            .Replace("{1}", "AddInfoPathFormTemplate"));
            if (spObject.SPWeb == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPWebNull
                                            .Replace("{0}", "K2SPContentTypesFunctions")
                                            .Replace("{1}", "AddInfoPathFormTemplate"));
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(ResourceLocal.K2SPContentTypesFunctionsResources.errorFilenameNull.Replace("{0}", "AddInfoPathFormTemplate"));
            if (string.IsNullOrEmpty(formTemplateName))
                throw new ArgumentNullException(ResourceLocal.K2SPContentTypesFunctionsResources.errorFormTemplateNameNull.Replace("{0}", "AddInfoPathFormTemplate"));
            if (!(fileContent != null && fileContent.Length > 0))
                throw new ArgumentNullException(ResourceLocal.K2SPContentTypesFunctionsResources.errorFileContentNull.Replace("{0}", "AddInfoPathFormTemplate"));
            
            Guid returnId = new Guid();
            SPWeb web = spObject.SPWeb.Site.RootWeb;
            // The same lookup and creation step as in GetInfoPathFormTemplatePath. The template
            // must be in that library before it can be browser-enabled below.
            foreach(SPList list in web.Lists)
            {
                if(list.Title.CompareTo(_defaultFormTemplatesLibrary) == 0)
                {
                    returnId = list.ID;
                    break;
                }
            }

            if (returnId == Guid.Empty)
            {
                returnId = web.Lists.Add(_defaultFormTemplatesLibrary, ResourceLocal.Resource.formTemplateLibraryDescription, SPListTemplateType.DocumentLibrary);
                web.Update();
            }

            SPList libraryList = web.Lists[returnId];
            // The final true overwrites a file of the same name that is already in the library.
            SPFile template = libraryList.RootFolder.Files.Add(fileName, fileContent, true);
            libraryList.Update();

            FormsServicesWebService fsWebService = new FormsServicesWebService();
            // Forms Services needs the template's absolute URL, so the site builds it from the
            // file's server-relative URL.
            fsWebService.BrowserEnableUserFormTemplate(web.Site.MakeFullUrl(template.ServerRelativeUrl));
            libraryList.Update();

            // Looks up the type by name in the root web. An existing type of that name is reused
            // and pointed at the new template instead of being duplicated.
            SPContentType contentType = web.ContentTypes[formTemplateName];
            if(contentType == null)
            {
                // The new type derives from the root web's built-in "Form" content type. If that
                // type is missing, the lookup gives null.
                contentType = new SPContentType(web.ContentTypes[@"Form"], web.ContentTypes, formTemplateName);
                web.ContentTypes.Add(contentType);
                web.Update();
            }

            // These settings run for new and existing types alike, so re-publishing always resets
            // the document template, the group and the new-document control.
            contentType.RequireClientRenderingOnNew = false;
            contentType.NewDocumentControl = "SharePoint.OpenXmlDocuments.2";
            contentType.DocumentTemplate = web.Site.MakeFullUrl(template.ServerRelativeUrl);
            contentType.Group = "InfoPath Content Types";
            contentType.Update();

            return contentType.Name;
        }
        #endregion
        
        #region Content Type Management Methods
        /// <summary>Adds a content type that points to the specified infopath document template</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="path">The path to the infopath template</param>
        /// <param name="contentTypeName">The name of the new content type</param>
        public static string AddIPContentType(SPObject spObject, string path, string contentTypeName)
        {
            if (spObject == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPContentTypesFunctions").Replace("{1}", "AddIPContentType"));
            if (spObject.SPWeb == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPWebNull.Replace("{0}", "K2SPContentTypesFunctions").Replace("{1}", "AddIPContentType"));
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(ResourceLocal.K2SPContentTypesFunctionsResources.errorDocumentTemplatePathNull.Replace("{0}", "AddIPContentType"));
            if (string.IsNullOrEmpty(contentTypeName))
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorContentTypeNameNull.Replace("{0}", "K2SPContentTypesFunctions").Replace("{1}", "AddIPContentType"));
            
            SPWeb web = spObject.SPWeb.Site.RootWeb;
            // Same create-or-reuse step as AddInfoPathFormTemplate. The path is stored as given
            // and is not checked against any file.
            SPContentType contentType = web.ContentTypes[contentTypeName];
            if(contentType == null)
            {
                contentType = new SPContentType(web.ContentTypes[@"Form"], web.ContentTypes, contentTypeName);
                web.ContentTypes.Add(contentType);
                web.Update();
            }

            contentType.RequireClientRenderingOnNew = false;
            contentType.NewDocumentControl = "SharePoint.OpenXmlDocuments.2";
            contentType.DocumentTemplate = path;
            contentType.Group = "InfoPath Content Types";
            contentType.Update();

            return contentType.Name;
        }
        #endregion

        #region WorkflowTask content types

        /// <summary>
        /// Creates or updates a workflow task content type named after the task file.
        /// </summary>
        public static string AddOrUpdateWorkflowTaskContentType(SPObject spObject, string TaskFileName, string ContentTypeGroup)
        {
            try
            {
                Shared.WriteInfo("AddOrUpdateWorkflowTaskContentType", "AddOrUpdateWorkflowTaskContentType: Start adding task Aspx file and assembly");
                string taskFileName = "";
                string contentTypeLabelName = "";
                SPWeb web = null;
                // A top-level web has no parent and uses itself. A sub site writes the type to its
                // parent web, not to the web that was passed in.
                if (spObject.SPWeb.ParentWeb == null)
                {
                    web = spObject.SPWeb;
                }
                else
                {
                    web = spObject.SPWeb.ParentWeb;
                }
                // An .ascx control is first wrapped in a generated task page, and that page's file
                // name becomes the edit form. Any other file type is used as is.
                if (Shared.GetFileType(TaskFileName).Equals("ascx"))
                {
                    taskFileName = K2SPFeaturesFunctions.GenerateWorkflowTaskPage(TaskFileName);
                }
                else
                    taskFileName = TaskFileName;
            
                // The content type name is the text before the first dot of the given file name,
                // not of the generated page name. For example "Approve.Task.ascx" gives "Approve".
                contentTypeLabelName = TaskFileName.Split('.')[0];
            
                //Get Existing - Available ContentType 
                string contentTypeId = "";
                // Matching ignores case, so "approve" and "Approve" are treated as the same type.
                // Only the web's own content types are searched, not those it inherits.
                foreach (SPContentType webContentType in web.ContentTypes)
                {
                    if (webContentType.Name.ToLower().Equals(contentTypeLabelName.ToLower()))
                    {
                        contentTypeId = webContentType.Id.ToString();
                        Shared.WriteInfo("AddOrUpdateWorkflowTaskContentType", "AddOrUpdateWorkflowTaskContentType: Found an existing content type");
                        break;
                    }
                }
                //Subclass of Workflow task content type 0x010801
                SPContentTypeId parentContentTypeId = new SPContentTypeId(@"0x010801");
                // The new object is always built, even when an existing type was found above. It
                // is only added to the collection in the new-type branch; otherwise it is replaced
                // by the existing type and never stored.
                SPContentType taskContentType = new SPContentType(web.AvailableContentTypes[parentContentTypeId], web.ContentTypes, contentTypeLabelName);
                taskContentType.EditFormUrl = @"_layouts/K2BelbeRaPages/" + taskFileName;
                taskContentType.Group = ContentTypeGroup;

                if (contentTypeId == string.Empty)
                    web.ContentTypes.Add(taskContentType);
                else
                {
                    SPContentTypeId tempID = new SPContentTypeId(contentTypeId);
                    taskContentType = web.ContentTypes[tempID];
                    taskContentType.EditFormUrl = @"_layouts/K2BelbeRaPages/" + taskFileName;
                    taskContentType.Group = ContentTypeGroup;
                    // Update(true) pushes the new edit form URL and group down to the list and
                    // child content types derived from this type.
                    taskContentType.Update(true);
                }

                // Reads the type back from the collection, so the returned ID is the one the web
                // assigned after the add or update.
                taskContentType = web.ContentTypes[taskContentType.Id];
                return taskContentType.Id.ToString();
            }
            catch (Exception ex)
            {
                Shared.WriteWarning("AddOrUpdateWorkflowTaskContentType", "AddOrUpdateWorkflowTaskContentType: " + ex.ToString());
                return "";
            }
        }

        #endregion

        #region Get Content Type Function Methods

        /// <summary>Gets the content type with the specified name from the selected web</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="contentTypeName">The content type name as a <see cref="String"/> value</param>
        /// <param name="includeObjects">Specify True to include the objects</param>
        /// <param name="includeCollections">Specify True to include the Collections Data</param>
        /// <param name="includeLongOperations">Specify True to include the Long Operations</param>
        /// <returns>Returns a <see cref="K2SPContentType"/> object</returns>
        public static K2SPContentType GetContentType(SPObject spObject, string contentTypeName, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            if (spObject == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPContentTypesFunctions").Replace("{1}", "GetContentType"));

            // Looks first in the web's own types, then in the types it inherits. The result is
            // stored on spObject, and may be null if neither collection has the name.
            spObject.SPContentType = spObject.SPWeb.ContentTypes[contentTypeName];

            if (spObject.SPContentType == null)
                spObject.SPContentType = spObject.SPWeb.AvailableContentTypes[contentTypeName];

            return K2SPContentType.CreateObject(spObject.SPContentType, includeObjects, includeCollections, includeLongOperations);
        }

        /// <summary>This will return a list of all the content types associated with the selected list</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="includeObjects">Specify True to include the objects</param>
        /// <param name="includeCollections">Specify True to include the Collections Data</param>
        /// <returns>Returns a list of <see cref="K2SPContentType"/> object</returns>
        public static List<K2SPContentType> GetContentTypesForList(SPObject spObject, bool includeObjects, bool includeCollections)
        {
            // Defaults includeLongOperations to true.
            return GetContentTypesForList(spObject, includeObjects, includeCollections, true);
        }

        /// <summary>This will return a list of all the content types associated with the selected list</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="includeObjects">Specify True to include the objects</param>
        /// <param name="includeCollections">Specify True to include the Collections Data</param>
        /// <param name="includeLongOperations">Specify True to include the Long Operations</param>
        /// <returns>Returns a list of <see cref="K2SPContentType"/> object</returns>
        public static List<K2SPContentType> GetContentTypesForList(SPObject spObject, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            if (spObject == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPContentTypesFunctions").Replace("{1}", "GetContentTypesForList"));
            if (spObject.SPList == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPListNull.Replace("{0}", "K2SPContentTypesFunctions").Replace("{1}", "GetContentTypesForList"));

            SPContentTypeCollection spContentTypes = spObject.SPList.ContentTypes;
            List<K2SPContentType> contentTypes = new List<K2SPContentType>();

            foreach (SPContentType spContentType in spContentTypes)
                if (!spContentType.Id.ToString().StartsWith("0x012000", StringComparison.OrdinalIgnoreCase))
                    contentTypes.Add(K2SPContentType.CreateObject(spContentType, includeObjects, includeCollections, includeLongOperations));

            return contentTypes;
        }

        public static List<K2SPContentType> GetContentTypesForList(SPObject spObject, SPList spList, bool includeObjects, bool includeCollections)
        {
            if (spObject == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPContentTypesFunctions").Replace("{1}", "GetContentTypesForList"));

            SPContentTypeCollection spContentTypes = spList.ContentTypes;

            List<K2SPContentType> contentTypes = new List<K2SPContentType>();

            foreach (SPContentType spContentType in spContentTypes)
                if (!spContentType.Id.ToString().StartsWith("0x012000"))
                    contentTypes.Add(K2SPContentType.CreateObject(spContentType, includeObjects, includeCollections));

            return contentTypes;
        }

        public static List<K2SPContentType> GetDocumentSetContentTypesForList(SPObject spObject, bool includeObjects, bool includeCollections)
        {
            if (spObject == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPContentTypesFunctions").Replace("{1}", "GetDocumentSetContentTypesForList"));
            if (spObject.SPList == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPListNull.Replace("{0}", "K2SPContentTypesFunctions").Replace("{1}", "GetDocumentSetContentTypesForList"));

            SPContentTypeCollection spContentTypes = spObject.SPList.ContentTypes;
            List<K2SPContentType> contentTypes = new List<K2SPContentType>();
            SPContentTypeId parentContentTypeId = new SPContentTypeId(DocSetContentTypeID);

            foreach (SPContentType spContentType in spContentTypes)
                if (spContentType.Id.IsChildOf(parentContentTypeId))
                    contentTypes.Add(K2SPContentType.CreateObject(spContentType, includeObjects, includeCollections));

            return contentTypes;
        }

        /// <summary>This will return a list of all the content types associated with the selected web</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="includeRootWebContentTypes">Specify True to include the root web content types</param>
        /// <param name="includeHidden">Specify True to include the hidden content types</param>
        /// <param name="includeObjects">Specify True to include the objects</param>
        /// <param name="includeCollections">Specify True to include the Collections Data</param>
        /// <returns>Returns a list of <see cref="K2SPContentType"/> object</returns>
        public static K2SPContentType[] GetAllContentTypesForWeb(SPObject spObject, bool includeRootWebContentTypes, bool includeHidden, bool includeObjects, bool includeCollections)
        {
            // Defaults includeLongOperations to true.
            return GetAllContentTypesForWeb(spObject, includeRootWebContentTypes, includeHidden, includeObjects, includeCollections, true);
        }

        /// <summary>This will return a list of all the content types associated with the selected web</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="includeRootWebContentTypes">Specify True to include the root web content types</param>
        /// <param name="includeHidden">Specify True to include the hidden content types</param>
        /// <param name="includeObjects">Specify True to include the objects</param>
        /// <param name="includeCollections">Specify True to include the Collections Data</param>
        /// <param name="includeLongOperations">Specify True to include the Long Operations</param>
        /// <returns>Returns a list of <see cref="K2SPContentType"/> object</returns>
        public static K2SPContentType[] GetAllContentTypesForWeb(SPObject spObject, bool includeRootWebContentTypes, bool includeHidden, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            if (spObject == null)
                throw new ArgumentNullException(ResourceLocal.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPContentTypesFunctions").Replace("{1}", "GetAllContentTypesForWeb"));

            List<K2SPContentType> contentTypes = GetContentTypesForWeb(spObject.SPWeb, includeHidden, includeObjects, includeCollections, includeLongOperations);

            // Climbs one parent per pass and stops when the current web's URL equals the site
            // collection root URL. Each pass adds the parent's types, so a web three levels deep
            // also gets its parent, its grandparent and the root. When includeRootWebContentTypes
            // is false the loop never runs. A type inherited by several levels can appear more
            // than once, because no duplicates are removed.
            for (SPWeb web = spObject.SPWeb; (web.Url != spObject.SPSite.RootWeb.Url) && includeRootWebContentTypes; web = web.ParentWeb)
                contentTypes.AddRange(GetContentTypesForWeb(web.ParentWeb, includeHidden, includeObjects, includeCollections, includeLongOperations));

            return contentTypes.ToArray();
        }

        public static List<K2SPContentType> GetAllContentTypesForSiteCollection(SPObject spObject, bool includeObjects, bool includeCollections)
        {
            // Lists only the root web's own content types. Types defined in sub sites are not
            // included.
            SPWeb spWeb = spObject.SPSite.RootWeb;
            List<K2SPContentType> contentTypes = new List<K2SPContentType>();

            foreach (SPContentType spContentType in spWeb.ContentTypes)
                contentTypes.Add(K2SPContentType.CreateObject(spContentType, includeObjects, includeCollections));

            return contentTypes;
        }
        #endregion

        #region Content Type Bool Methods

        /// <summary>Gets a list of Fields for the selected Content Type</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="includeObjects">Specify True to include the objects</param>
        /// <param name="includeCollections">Specify True to include the Collections Data</param>
        /// <returns>Returns a list of <see cref="K2SPField"/> object</returns>
        public static K2SPField[] GetContentTypeFields(SPObject spObject, bool includeObjects, bool includeCollections)
        {
            List<K2SPField> result = new List<K2SPField>();
            SPFieldLinkCollection fieldLinks = spObject.SPContentType.FieldLinks;

            foreach (SPField field in spObject.SPContentType.Fields)
                if (fieldLinks[field.Id] != null) //filter out sealed links
                    result.Add(K2SPField.CreateObject(field));

            return result.ToArray();
        }

        /// <summary>Gets a list of Fields for the selected Content Type</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="listName">The name of the list</param>
        /// <param name="contentTypeName">The name of the content type.</param>
        /// <returns>Returns a list of <see cref="K2SPField"/> object</returns>
        public static List<K2SPField> GetListContentTypeFields(SPObject spObject, string listName, string contentTypeName)
        {
            SPList list = Shared.GetList(spObject, listName);
            // Null when the list has no type of that name, and the overload below does not accept
            // null.
            SPContentType contentType = list.ContentTypes[contentTypeName];

            return GetListContentTypeFields(list, contentType);
        }

        /// <summary>Gets a list of Fields for the selected Content Type</summary>
        /// <param name="list">Reference to an existing <see cref="SPList"/> object</param>
        /// <param name="contentType">Reference to an existing <see cref="SPContentType"/> object</param>
        /// <returns>Returns a list of <see cref="K2SPField"/> object</returns>
        public static List<K2SPField> GetListContentTypeFields(SPList list, SPContentType contentType)
        {
            List<K2SPField> result = new List<K2SPField>();
            SPFieldLinkCollection fieldLinks = contentType.FieldLinks;

            foreach (SPField field in contentType.Fields)
            {
                //"ContentType" field is a valid field of some kind, but is designated as an 'Invalid Custom Field Type'
                if (field.InternalName.Equals("ContentType", StringComparison.InvariantCultureIgnoreCase) || (Shared.IsValidFieldType(field.TypeAsString) && Shared.IsValidField(field)))
                    if (fieldLinks[field.Id] != null) //filter out sealed links
                        result.Add(K2SPField.CreateObject(field));
            }

            return result;
        }

        /// <summary>Gets a list of Fields for the selected Content Type of a given SPList</summary>
        /// <param name="list">Reference to an existing <see cref="SPList"/> object</param>
        /// <param name="contentType">Reference to an existing <see cref="SPContentType"/> object</param>
        /// <param name="includeReadOnly">Specify True to include the readonly fields</param>
        /// <returns>Returns a list of <see cref="K2SPField"/> object</returns>
        public static List<K2SPField> GetListContentTypeFields(SPList list, SPContentType contentType, bool includeReadOnly)
        {
            List<K2SPField> result = new List<K2SPField>();
            SPFieldLinkCollection fieldLinks = contentType.FieldLinks;

            foreach (SPField field in contentType.Fields)
            {
                //"ContentType" field is a valid field of some kind, but is designated as an 'Invalid Custom Field Type'
                if (field.InternalName.Equals("ContentType", StringComparison.InvariantCultureIgnoreCase) || (Shared.IsValidField(field) && Shared.IsValidFieldType(field.TypeAsString)))
                    if (fieldLinks[field.Id] != null) //filter out sealed links
                    {
                        if (includeReadOnly)
                        {
                            result.Add(K2SPField.CreateObject(field));
                        }
                        else
                        {
                            if (!field.ReadOnlyField)
                            {
                                result.Add(K2SPField.CreateObject(field));
                            }
                        }
                    }
                    
            }

            return result;
        }

        /// <summary>Checks to see if the selected Content Type already exists</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="contentTypeName">The name of the content type.</param>
        /// <returns>Returns a <see cref="bool"/> value</returns>
        public static bool ContentTypeExist(SPObject spObject, string contentTypeName)
        {
            //Check to see if is part of a site based content type
            if (spObject.SPWeb.ContentTypes[contentTypeName] == null)
            {
                //Check to see if it is a sub site
                if (spObject.SPWeb.ParentWeb == null)
                    return false;
                //Check to site collection based content type
                else if (spObject.SPSite.RootWeb.ContentTypes[contentTypeName] == null)
                    return false;
            }

            return true;
        }

        /// <summary>Checks to see if the selected Content Type already exists in a given SPList</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="listName">The name of the list</param>
        /// <param name="contentTypeName">The name of the content type.</param>
        /// <returns>Returns a <see cref="bool"/> value</returns>
        public static bool ContentTypeExistsInList(SPObject spObject, string listName, string contentTypeName)
        {
            SPList list = Shared.GetList(spObject, listName);

            if (list.ContentTypes[contentTypeName] == null)
                return false;

            return true;
        }

        /// <summary>Checks to see if the selected Content Type already exists</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        /// <param name="contentTypeName">The name of the content type.</param>
        /// <param name="fieldName">The name of the filed</param>
        /// <param name="listName">The name of the list</param>
        /// <returns>Returns a <see cref="bool"/> value</returns>
        public static bool ContentTypeFieldExist(SPObject spObject, string contentTypeName, string fieldName, string listName)
        {
            SPList list = Shared.GetList(spObject, listName);
            SPContentType contentType = list.ContentTypes[contentTypeName];

            if (contentType != null)
                foreach (K2SPField field in GetListContentTypeFields(list, contentType))
                    if (field.Title.ToUpper().Equals(fieldName.ToUpper()))
                        return true;

            return false;
        }

        #endregion

        #region Delete Content Type Methods
        /// <summary>Deletes the current selected Content Type</summary>
        /// <param name="spObject">Reference to an existing <see cref="SPObject"/> object</param>
        public static void DeleteContentType(SPObject spObject)
        {
            // Deletes the content type set on spObject. The web is saved afterwards.
            spObject.SPContentType.Delete();
            spObject.SPWeb.Update();
        }

        #endregion

        #region Private Helper Methods
        private static List<K2SPContentType> GetContentTypesForWeb(SPWeb spWeb, bool includeHidden, bool includeObjects, bool includeCollections, bool includeLongoperations)
        {
            List<K2SPContentType> contentTypes = new List<K2SPContentType>();

            foreach (SPContentType spContentType in spWeb.ContentTypes)
            {
                //Filter out direct children of the Workflow Task content type
                if (spContentType.Parent.Id == new SPContentTypeId("0x010801"))
                    continue;

                // The group name match depends on case. Types in any other group are always
                // listed.
                if (spContentType.Group == "_Hidden")
                {
                    if (includeHidden)
                        contentTypes.Add(K2SPContentType.CreateObject(spContentType, includeObjects, includeCollections, includeLongoperations));
                }
                else
                    contentTypes.Add(K2SPContentType.CreateObject(spContentType, includeObjects, includeCollections, includeLongoperations));
            }

            return contentTypes;
        }

        #endregion
    }
}
