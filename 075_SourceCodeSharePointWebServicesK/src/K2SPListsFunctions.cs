/*
 * Static helpers that create, read, change and delete SharePoint lists, list fields, content types
 * and folders on the web held by an SPObject, and wrap the results in K2SP* objects through their
 * CreateObject methods. No state lives in the class. The SPObject argument carries the web, site,
 * list, folder and content type between calls. GetListDetail, DeleteList,
 * GetListFoldersByNameOrTitle and DeleteListFolder write SPList or SPFolder into it. UpdateList,
 * DeleteContentTypeFromList, GetListFoldersByGuid, DeleteFolder and the external-list helpers read
 * SPList or SPFolder, so the caller must set them first. Most listing methods drop lists built on
 * the NoListTemplate, SolutionCatalog and NoCodePublic templates, and drop external lists whose
 * items the current user cannot read. The list creators find a template, add the list, strip its
 * event receivers, then set the quick launch and hidden flags and call Update.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.Office.DocumentManagement.DocumentSets;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    /// <summary>
    /// Has no fields. Most methods take their web, site and list from the SPObject argument. Some
    /// write SPList or SPFolder back into it so that a later call on the same SPObject acts on that
    /// list or folder.
    /// </summary>
    public static class K2SPListsFunctions
    {
        /// <summary>
        /// The resolved list is stored in spObject.SPList before it is wrapped. A later UpdateList
        /// or DeleteContentTypeFromList on the same SPObject therefore works on this list. The list
        /// is found by whatever name-or-title rules Shared.GetList applies.
        /// </summary>
        public static K2SPList GetListDetail(SPObject spObject, string listNameOrTitle, bool includeObjects, bool includeCollections)
        {
            spObject.SPList = Shared.GetList(spObject, listNameOrTitle);
            return K2SPList.CreateObject(spObject.SPList, includeObjects, includeCollections);
        }
        /// <summary>
        /// Same as the overload above, but also forwards includeLongOperations to the four-argument
        /// CreateObject.
        /// </summary>
        public static K2SPList GetListDetail(SPObject spObject, string listNameOrTitle, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            spObject.SPList = Shared.GetList(spObject, listNameOrTitle);
            return K2SPList.CreateObject(spObject.SPList, includeObjects, includeCollections, includeLongOperations);
        }
        public static List<K2SPList> GetAllListsForWeb(SPObject spObject)
        {
            // The defaults are: objects included, collections left out, long operations included.
            return GetAllListsForWeb(spObject, true, false, true);
        }
        public static List<K2SPList> GetAllListsForWeb(SPObject spObject, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            List<K2SPList> k2Lists = new List<K2SPList>();
            foreach (SPList list
                in spObject.SPWeb.Lists)
            {
                // Leaves out the three template types that the other listing methods also skip.
                // Hidden lists are kept here, unlike in GetAllLists, which filters them unless
                // includeHidden is set.
                if (list.BaseTemplate != SPListTemplateType.NoListTemplate && list.BaseTemplate != SPListTemplateType.SolutionCatalog && list.BaseTemplate != SPListTemplateType.NoCodePublic)
                {
                    k2Lists.Add(K2SPList.CreateObject(list, includeObjects, includeCollections, includeLongOperations));
                }
            }
            return k2Lists;
        }
        public static Guid CreateExternalList(SPObject spObject, String title, String description, String externalContentType, bool onQuickLaunch, bool isHidden)
        {
            // The string should contain the entity name and the entity namespace, separated by ';'.
            String[] contentType = externalContentType.Split(';');
            // For example, "Customer;Sales.Model" gives entityName "Customer" and nameSpaceStr
            // "Sales.Model". Text after a second ';' is ignored. A string with no ';' has no
            // element 1, so GetValue(1) throws IndexOutOfRangeException.
            String entityName = contentType.GetValue(0).ToString();
            String nameSpaceStr = contentType.GetValue(1).ToString();
            // The entity is resolved against spObject's site. ExternalContentTypeExists uses the
            // parameterless BusinessData constructor instead.
            SourceCode.SharePoint.Data.BusinessData bd = new SourceCode.SharePoint.Data.BusinessData(spObject.SPSite);
            Microsoft.BusinessData.MetadataModel.IEntity entity = bd.GetEntity(entityName, nameSpaceStr);

            // We need the SPListDataSource type
            Microsoft.SharePoint.SPListDataSource dataSource = new Microsoft.SharePoint.SPListDataSource();
            // The data source names the entity's LOB system instance, its namespace and its name.
            // Together with the finder view name set below, these four properties tie the new list
            // to the external entity.
            dataSource.SetProperty("LobSystemInstance", entity.GetLobSystem().Name);
            dataSource.SetProperty("EntityNamespace", nameSpaceStr);
            dataSource.SetProperty("Entity", entityName);

            // Get the Entity's default finder.
            dataSource.SetProperty("SpecificFinder", entity.GetDefaultSpecificFinderView().Name);
            // The title is used both as the display title and as the URL segment: title "Orders"
            // gives the URL "Lists/Orders".
            Guid id = spObject.SPWeb.Lists.Add(title, description, "Lists/" + title, dataSource);
            // The new list is read back by its id because this Lists.Add overload takes no quick
            // launch or hidden options. The two flags are set on the fetched list, and Update
            // saves them.
            SPList externalList = spObject.SPWeb.Lists[id];
            externalList.OnQuickLaunch = onQuickLaunch;
            externalList.Hidden = isHidden;
            externalList.Update();
            return id;
        }
        public static Guid CreateStandardList(SPObject spObject, String title, String description, SPListTemplateType templateType, bool onQuickLaunch, bool isHidden)
        {
            // The list is created from the built-in template enum. The returned id is used to
            // fetch the list so it can be configured.
            Guid id = spObject.SPWeb.Lists.Add(title, description, templateType);
            SPList list = spObject.SPWeb.Lists[id];

            // Receivers are cleared before the properties are set and saved. The list already
            // exists at this point, so the empty catch lets creation go on to the configuration
            // steps even if clearing fails.
            try
            {
                //clear out event receivers that submit into k2 as it causes double ups
                ClearListEventReceivers(list);
            }
            catch { }

            list.OnQuickLaunch = onQuickLaunch;
            list.Hidden = isHidden;
            // Saves OnQuickLaunch and Hidden. Without this call both assignments would stay on the
            // in-memory list object only.
            list.Update();
            return id;
        }
        public static Guid CreateStandardList(SPObject spObject, String title, String description, String templateInternalName, bool onQuickLaunch, bool isHidden)
        {
            Guid id = Guid.Empty;
            SPList list = null;
            try
            {
                SPListTemplate template = null;

                #region Find Template
                // Check customs first
                SPListTemplateCollection customTemplates = spObject.SPSite.GetCustomListTemplates(spObject.SPWeb);
                // Custom templates are searched before the web's own templates, so a custom
                // template with the same internal name wins. Matching is a case-sensitive ordinal
                // Equals, and the first match ends the search.
                foreach (SPListTemplate tmplt in customTemplates)
                {
                    if (tmplt.InternalName.Equals(templateInternalName))
                    {
                        template = tmplt;
                        break;
                    }
                }

                // Runs only when no custom template carried templateInternalName.
                if (template == null)
                {
                    // No passing so far, try the rest
                    SPListTemplateCollection regTemplates = spObject.SPWeb.ListTemplates;
                    foreach (SPListTemplate tmplt in regTemplates)
                    {
                        if (tmplt.InternalName.Equals(templateInternalName))
                        {
                            template = tmplt;
                            break;
                        }
                    }
                }
                #endregion
                // The template found above is passed to Lists.Add. The id is kept so the list can
                // be fetched and configured.
                id = spObject.SPWeb.Lists.Add(title, description, template);
                list = spObject.SPWeb.Lists[id];

                try
                {
                    //clear out event receivers that submit into k2 as it causes double ups
                    ClearListEventReceivers(list);
                }
                catch { }

                // As in the enum overload, the flags are applied after the receivers are cleared
                // and are saved by the Update below.
                list.OnQuickLaunch = onQuickLaunch;
                list.Hidden = isHidden;
                list.Update();

                return id;
            }
            finally
            {
                list = null;
            }
        }
        /// <summary>
        /// The template is matched by number, not by name. featureName goes through Convert.ToInt32
        /// and is compared with (int)Type_Client, so a K2SPListTemplateType value selects the
        /// template whose client type has the same integer. The web's templates are searched before
        /// the custom ones, which is the reverse of the string overload of CreateStandardList.
        /// </summary>
        public static Guid CreateListFromListTemplateType(SPObject spObject, string title, string description, K2SPListTemplateType featureName, bool onQuickLaunch, bool isHidden)
        {
            SPListTemplate template = null;
            Guid guid = Guid.Empty;

            foreach (SPListTemplate t in spObject.SPWeb.ListTemplates)
            {
                var convertedType = (int)t.Type_Client;

                if (convertedType.Equals(Convert.ToInt32(featureName)))
                {
                    template = t;
                    break;
                }
            }

            // Falls back to the site's custom templates for this web only when no web template had
            // the requested number.
            if (template == null)
            {
                foreach (SPListTemplate spTemplate in spObject.SPWeb.Site.GetCustomListTemplates(spObject.SPWeb))
                {
                    var convertedType = (int)spTemplate.Type_Client;
                    if (convertedType.Equals(Convert.ToInt32(featureName)))
                    {
                        template = spTemplate;
                        break;
                    }
                }
            }

            if (template != null)
            {
                // The description is trimmed before the list is created, so leading and trailing
                // spaces are not stored.
                guid = spObject.SPWeb.Lists.Add(title, description.Trim(), template);
            }
            else
            {
                // When neither collection matches, no list is created, and the exception text
                // names the requested K2SPListTemplateType value.
                throw new Exception("No SPListTemplate was found using the type K2SPListTemplateType.[" + featureName.ToString() + "]");
            }

            SPList list = spObject.SPWeb.Lists[guid];
            // Event receivers are cleared first, then the quick launch and hidden flags are set
            // and saved in a single Update.
            if (list != null)
            {
                //clear out event receivers that submit into k2 as it causes double ups
                try
                {
                    ClearListEventReceivers(list);
                }
                catch { }

                list.OnQuickLaunch = onQuickLaunch;
                list.Hidden = isHidden;
                list.Update();
            }

            return guid;
        }
        [Obsolete]
        public static Guid CreateAdvancedList(SPObject spObject, String title, String description, String listTemplateInternalname, bool onQuickLaunch, bool enableVersioning, string docTemplateName)
        {
            // Passes enableTemplateVersioning as false, so enableVersioning is always applied to
            // the new list.
            return CreateAdvancedSPList(spObject, title, description, listTemplateInternalname, onQuickLaunch, enableVersioning, false, docTemplateName);
        }
        /// <summary>
        /// The list template is found by internal name, searching the web's templates first and
        /// then the site's custom templates. The document template is found by exact Name in the
        /// web's DocTemplates. Unlike the Create* methods above, this method neither clears event
        /// receivers nor sets Hidden.
        /// </summary>
        public static Guid CreateAdvancedSPList(SPObject spObject, String title, String description, String listTemplateInternalname, bool onQuickLaunch, bool enableVersioning, bool enableTemplateVersioning, string docTemplateName)
        {
            SPListTemplate listTemplate = null;
            SPDocTemplate docTemplate = null;
            Guid guid = Guid.Empty;

            foreach (SPListTemplate t in spObject.SPWeb.ListTemplates)
            {
                if (t.InternalName.Equals(listTemplateInternalname))
                {
                    listTemplate = t;
                    break;
                }
            }

            if (listTemplate == null)
            {
                foreach (SPListTemplate customTemp in spObject.SPWeb.Site.GetCustomListTemplates(spObject.SPWeb))
                {
                    if (customTemp.InternalName.Equals(listTemplateInternalname))
                    {
                        listTemplate = customTemp;
                        break;
                    }
                }
            }

            // Find Template
            foreach (SPDocTemplate t in spObject.SPWeb.DocTemplates)
            {
                if (t.Name.Equals(docTemplateName))
                {
                    docTemplate = t;
                    break;
                }
            }

            // Worked cases. A doc template named docTemplateName exists and the list template is
            // not custom: the four-argument Add below uses that doc template. The name matches no
            // doc template, or the list template is custom: the three-argument Add runs with no
            // doc template.
            if (docTemplate == null || listTemplate.IsCustomTemplate) // Use Default
            {
                guid = spObject.SPWeb.Lists.Add(title, description.Trim(), listTemplate);
            }
            else
            {
                guid = spObject.SPWeb.Lists.Add(title, description.Trim(), listTemplate, docTemplate);
            }
            SPList list = spObject.SPWeb.Lists[guid];
            list.OnQuickLaunch = onQuickLaunch;
            // When enableTemplateVersioning is true, EnableVersioning is left as the template
            // produced it and enableVersioning has no effect.
            if (!enableTemplateVersioning)
            {
                list.EnableVersioning = enableVersioning;
            }
            list.Update();
            return guid;
        }
        [Obsolete]
        public static void UpdateList(SPObject spObject, String listTitle, String description, bool onQuickLaunchMenu, bool enableVersioning)
        {
            // Forwards enableTamplateVersioning as false, so enableVersioning is always written.
            UpdateList(spObject, listTitle, description, onQuickLaunchMenu, enableVersioning, false);
        }
        /// <summary>
        /// Changes spObject.SPList, which must already be set, for example by GetListDetail on the
        /// same SPObject. listTitle is the new title written to the list. It is not used to find
        /// the list.
        /// </summary>
        public static void UpdateList(SPObject spObject, string listTitle, String description, bool onQuickLaunchMenu, bool enableVersioning, bool enableTamplateVersioning)
        {
            if (spObject.SPWeb == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "UpdateList"));
            if (spObject.SPList == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPListNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "UpdateList"));

            spObject.SPList.Title = listTitle;
            // Only the empty string keeps the current description. A description of spaces
            // replaces it.
            if (!description.Equals(""))
            {
                spObject.SPList.Description = description;
            }
            spObject.SPList.OnQuickLaunch = onQuickLaunchMenu;
            // When enableTamplateVersioning is true, the list's versioning setting is left
            // untouched and enableVersioning is ignored.
            if (!enableTamplateVersioning)
            {
                spObject.SPList.EnableVersioning = enableVersioning;
            }
            spObject.SPList.Update();
        }
        public static void DeleteList(SPObject spObject, string listNameOrTitle)
        {
            if (spObject.SPWeb == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "DeleteList"));
            // Only the empty string is rejected at this point. Any other name goes on to
            // Shared.GetList.
            if (listNameOrTitle.Equals(""))
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorListNameOrTitleNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "DeleteList"));

            // The resolved list is stored in spObject.SPList before deletion, so after this method
            // returns that property still refers to the deleted list. The web is then updated
            // after the delete.
            spObject.SPList = Shared.GetList(spObject, listNameOrTitle);
            spObject.SPList.Delete();
            spObject.SPWeb.Update();
        }
        public static bool ListExist(SPObject spObject, string listTitle)
        {
            foreach (SPList list in spObject.SPWeb.Lists)
            {
                // Compares titles case-insensitively by upper-casing both sides, so "tasks"
                // matches a list titled "Tasks". Only Title is checked, and the scan stops at the
                // first match.
                if (list.Title.ToUpper().Equals(listTitle.ToUpper()))
                {
                    return true;
                }
            }
            return false;
        }
        public static bool ListExist(SPObject spObject, Guid listId)
        {
            foreach (SPList list in spObject.SPWeb.Lists)
            {
                // A linear scan over the web's lists that compares ids until one is equal.
                if (list.ID == listId)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Joins RootFolder.Url and relativeFolderURL with a "/" and checks that the folder exists.
        /// An unknown list throws from GetList instead of returning false.
        /// </summary>
        public static bool ListAndFolderExist(SPObject spObject, String listNameOrTitle, String relativeFolderURL)
        {
            var url = Shared.GetList(spObject, listNameOrTitle).RootFolder.Url;
            // A separator is added unless relativeFolderURL already starts with "/".
            if (!relativeFolderURL.StartsWith("/"))
            {
                url += "/";
            }
            // Worked example: a root folder Url of "Lists/Tasks" with "A/B" gives
            // "Lists/Tasks/A/B". With "/A/B", the added "/" is skipped and the result is the same.
            url += relativeFolderURL;
            // GetFolder returns a folder object even for a path that does not exist, so existence
            // is read from Exists rather than from a null check.
            return spObject.SPWeb.GetFolder(url).Exists;
        }
        public static bool Exists(SPObject spObject, string listName)
        {
            // Every exception from the lookup is turned into false, so a list that cannot be read
            // for another reason also reports as not existing.
            try
            {
                Shared.GetList(spObject, listName);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static List<K2SPContentType> GetListContentTypes(SPObject spObject, Guid ListId, bool includeObjects, bool includeCollections)
        {
            // Looks the list up by id, then hands both the SPObject and the list to
            // K2SPContentTypesFunctions, which builds the wrappers.
            SPList list = spObject.SPWeb.Lists[ListId];
            return K2SPContentTypesFunctions.GetContentTypesForList(spObject, list, includeObjects, includeCollections);
        }
        public static void DeleteContentTypeFromList(SPObject spObject)
        {
            // Both spObject.SPList and spObject.SPContentType must already be set. The content
            // type is removed from the list by its Id, and the list is saved afterwards.
            spObject.SPList.ContentTypes.Delete(spObject.SPContentType.Id);
            spObject.SPList.Update();
        }
        public static List<K2SPContentType> GetContentTypesForListName(SPObject spObject, string ListName, bool includeObjects, bool includeCollections)
        {
            // The string indexer of the web's list collection takes the list title.
            SPList list = spObject.SPWeb.Lists[ListName];
            return K2SPContentTypesFunctions.GetContentTypesForList(spObject, list, includeObjects, includeCollections);
        }
        public static List<K2SPField> GetListContentTypeFields(SPObject spObject, Guid ListID, string contentTypeID)
        {
            SPList list = spObject.SPWeb.Lists[ListID];
            // The id string is parsed into an SPContentTypeId and used to pick the content type
            // from the list's own content types.
            SPContentType contentType = list.ContentTypes[new SPContentTypeId(contentTypeID)];
            return K2SPContentTypesFunctions.GetListContentTypeFields(list, contentType);
        }
        public static List<K2SPField> GetContentTypeFieldsForListName(SPObject spObject, string ListName, string contentTypeName)
        {
            SPWeb web = spObject.SPWeb;

            // We need to get the Root list, as if its scopes its id won't match.
            if (ListName.Contains("/"))
            {
                // Worked example: "Documents/Folder1" becomes "Documents", and that root list is
                // then looked up by title.
                ListName = ListName.Split('/')[0];
            }

            SPList list = web.Lists[ListName];
            // The content type is picked from the list by name, and its fields are built with the
            // list as context.
            SPContentType contentType = list.ContentTypes[contentTypeName];
            return K2SPContentTypesFunctions.GetListContentTypeFields(list, contentType);
        }
        public static K2SPList GetCatalog(SPObject spObject, K2SPListTemplateType catalogType)
        {
            // The defaults are: no objects, no collections, long operations included.
            return GetCatalog(spObject, catalogType, false, false, true);
        }
        public static K2SPList GetCatalog(SPObject spObject, K2SPListTemplateType catalogType, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            // Only a null spObject is rejected here.
            if (spObject == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "GetCatalog"));

            // The mapping goes by enum member name: catalogType.ToString() must name a member of
            // SPListTemplateType, or Enum.Parse throws ArgumentException. Numeric values play no
            // part here, unlike in CreateListFromListTemplateType.
            SPListTemplateType newCatalogType = (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), catalogType.ToString());
            return K2SPList.CreateObject(spObject.SPSite.GetCatalog(newCatalogType), includeObjects, includeCollections, includeLongOperations);
        }
        /// <summary>
        /// Runs two passes. First come the web's templates, minus the three skipped types and,
        /// unless includeHidden is set, the hidden ones. Then come the site's custom templates for
        /// this web, filtered on Hidden only. The array keeps that order.
        /// </summary>
        public static K2SPListTemplate[] GetListTemplates(SPObject spObject, bool includeHidden)
        {
            List<K2SPListTemplate> templates = new List<K2SPListTemplate>();

            foreach (SPListTemplate template in spObject.SPWeb.ListTemplates)
            {
                if (template.Type != SPListTemplateType.NoListTemplate && template.Type != SPListTemplateType.SolutionCatalog && template.Type != SPListTemplateType.NoCodePublic)
                {
                    if (includeHidden)
                    {
                        templates.Add(K2SPListTemplate.CreateObject(template));
                    }
                    else
                    {
                        if (!template.Hidden)
                        {
                            templates.Add(K2SPListTemplate.CreateObject(template));
                        }
                    }
                }
            }

            // Custom templates are not checked against the three excluded template types. They go
            // through the same hidden rule only.
            foreach (SPListTemplate template in spObject.SPSite.GetCustomListTemplates(spObject.SPWeb))
            {
                if (includeHidden)
                {
                    templates.Add(K2SPListTemplate.CreateObject(template));
                }
                else
                {
                    if (!template.Hidden)
                    {
                        templates.Add(K2SPListTemplate.CreateObject(template));
                    }
                }
            }
            return templates.ToArray();
        }
        /// <summary>
        /// Builds an XML string such as &lt;Lists&gt;&lt;List BaseTemplate="GenericList"
        /// ParentWeb="..."&gt;Tasks&lt;/List&gt;&lt;/Lists&gt;. It holds one List element for each
        /// list whose base type is GenericList or Issue and whose hidden state matches.
        /// </summary>
        public static String GetSiteLists(SPObject spObject, bool Hidden, bool ReadOnly)
        {
            SPListCollection Lists = spObject.SPWeb.Lists;
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<Lists></Lists>");
            foreach (SPList list in Lists)
            {
                if (list.BaseType == SPBaseType.GenericList || list.BaseType == SPBaseType.Issue)
                {
                    // This is an exact match, not an include flag. Hidden true returns only hidden
                    // lists, and Hidden false returns only visible ones.
                    if (list.Hidden == Hidden)
                    {
                        System.Xml.XmlNode node = doc.CreateNode(XmlNodeType.Element, "List", "");
                        XmlAttribute typeAttribute = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "BaseTemplate", "");
                        // The enum's ToString gives the member name, or the bare number when the
                        // value has no named member.
                        typeAttribute.Value = list.BaseTemplate.ToString();
                        XmlAttribute parentWebAttribute = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "ParentWeb", "");
                        parentWebAttribute.Value = list.ParentWeb.ToString();

                        node.Attributes.Append(typeAttribute);
                        node.Attributes.Append(parentWebAttribute);
                        // Setting InnerText escapes any markup characters in the title, so the
                        // text stays element content.
                        node.InnerText = list.Title;
                        doc.DocumentElement.AppendChild(node);
                    }
                }
            }
            return doc.OuterXml;
        }
        public static void SetListProperties(SPObject spObject, string ListName, bool EnableAttachments, bool EnableModeration, bool Hidden, bool OnQuickLaunch)
        {
            // The list is looked up by title, and the four flags are assigned on the list instance
            // returned by the indexer.
            SPList list = spObject.SPWeb.Lists[ListName];
            list.EnableAttachments = EnableAttachments;
            list.EnableModeration = EnableModeration;
            list.Hidden = Hidden;
            list.OnQuickLaunch = OnQuickLaunch;
        }
        /// <summary>
        /// Returns the fields of one content type on a list. External lists are handled by merging
        /// the list fields with the entity's default finder view. Other lists take the content
        /// type's fields and refresh those that come from the base type.
        /// </summary>
        public static K2SPField[] GetListFieldsByContentType(SPObject spObject, string listName, string contentTypeName, bool IncludeReadOnly)
        {
            SPList spList = Shared.GetList(spObject, listName);
            SPContentType spContentType = spList.ContentTypes[contentTypeName];
            SPFieldCollection fields = spList.Fields;
            //Get list content types fields
            List<K2SPField> contentTypeFields = K2SPContentTypesFunctions.GetListContentTypeFields(spList, spContentType, IncludeReadOnly);
            List<K2SPField> collection = new List<K2SPField>();
            K2SPField item = null;

            //if the list is an external list set the external idenfifier as readonly
            if (spList.BaseTemplate == SPListTemplateType.ExternalList)
            {
                var extList = new SourceCode.SharePoint.Data.ExternalList(spList);
                var entity = extList.Entity;
                var identifierName = extList.IdentifierName;
                var idenfitierInView = extList.IsIdentifierPartOfCreatorView();
                //Get default view entity
                var defaultView = entity.GetDefaultSpecificFinderView();
                foreach (SPField splistfield in fields)
                {
                    //combine sharepoint fields with entity fields and if not found remove the field (example 'Modified')
                    if (splistfield.InternalName.ToLower().Equals("bdcidentity"))
                    {
                        item = K2SPField.CreateObject(splistfield);
                        item.ReadOnlyField = true;
                        item.Hidden = false;
                        item.AllowDeletion = false;
                        collection.Add(item);
                    }
                    else
                    {
                        // The identifier test does not depend on ent, so when the identifier is
                        // missing from the creator view, the identifier field is added on the
                        // first pass and the loop breaks. In that case idenfitierInView is false,
                        // so Required becomes false and ReadOnlyField becomes true. If the view
                        // has no fields, nothing is added for this list field.
                        foreach (var ent in defaultView.Fields)
                        {
                            //if it is the identidy field set it to read only and mandatory so you can view it
                            if (splistfield.InternalName.Equals(identifierName) && !idenfitierInView)
                            {
                                item = K2SPField.CreateObject(splistfield);
                                item.Required = idenfitierInView;
                                item.ReadOnlyField = !idenfitierInView;
                                item.Hidden = false; //set to false so it shows in K2 drops
                                item.AllowDeletion = false;
                                collection.Add(item);
                                break;
                            }

                            // A case-sensitive match between the entity view field name and the
                            // list field's internal name. List fields that match no view field are
                            // left out of the result.
                            if (ent.Name.Equals(splistfield.InternalName))
                            {
                                item = K2SPField.CreateObject(splistfield);
                                item.ReadOnlyField = false;
                                item.Hidden = false; //set to false so it shows in K2 drops
                                item.AllowDeletion = false;
                                collection.Add(item);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (K2SPField f in contentTypeFields)
                {
                    // For fields that come from the base type, the list's own copy is looked up by
                    // ID. If the list copy is hidden, the content type's wrapper is kept.
                    // Otherwise a fresh wrapper is built from the list field.
                    if (f.FromBaseType)
                    {
                        SPField baseTypeField = fields[f.ID];
                        if (baseTypeField.Hidden)
                        {
                            item = f;
                        }
                        else
                        {
                            item = K2SPField.CreateObject(baseTypeField);
                        }
                    }
                    else
                    {
                        item = f;
                    }

                    // The read-only test uses the content type wrapper f, even when item was
                    // rebuilt from the list field.
                    if (f.ReadOnlyField)
                    {
                        if (IncludeReadOnly)
                        {
                            collection.Add(item);
                        }
                    }
                    else
                    {
                        collection.Add(item);
                    }
                }
            }

            return collection.ToArray();
        }
        /// <summary>
        /// Returns the list's fields. Content type fields are gathered first and used as a lookup.
        /// External lists get the same entity merge as GetListFieldsByContentType. Other lists are
        /// walked in the order of spList.Fields.
        /// </summary>
        public static K2SPField[] GetListFields(SPObject spObject, string Listname, bool IncludeReadOnly)
        {
            SPList spList = Shared.GetList(spObject, Listname);
            SPFieldCollection listFields = spList.Fields;
            var collection = new List<K2SPField>();

            //Get list content types fields first
            if (spList.ContentTypes.Count > 0)
            {
                foreach (SPContentType spContentType in spList.ContentTypes)
                {
                    // Fields are removed as duplicates by ID, so when several content types share
                    // a field, the first content type that has it supplies the wrapper.
                    foreach (K2SPField innerField in K2SPContentTypesFunctions.GetListContentTypeFields(spList, spContentType, IncludeReadOnly))
                    {
                        //add the fields into the collection if its not already included
                        if (collection.Find(p => p.ID == innerField.ID) == null)
                        {
                            collection.Add(innerField);
                        }
                    }
                }
            }

            // newCollection is the result. collection above serves only as a lookup in the
            // non-external branch.
            var newCollection = new List<K2SPField>();
            K2SPField item = null;

            //if the list is an external list set the external idenfifier as readonly
            if (spList.BaseTemplate == SPListTemplateType.ExternalList)
            {
                var extList = new SourceCode.SharePoint.Data.ExternalList(spList);
                var entity = extList.Entity;
                var identifierName = extList.IdentifierName;
                var idenfitierInView = extList.IsIdentifierPartOfCreatorView();
                //Get default view entity
                var defaultView = entity.GetDefaultSpecificFinderView();
                foreach (SPField splistfield in listFields)
                {
                    //combine sharepoint fields with entity fields and if not found remove the field (example 'Modified')
                    if (splistfield.InternalName.ToLower().Equals("bdcidentity"))
                    {
                        // The identity field of an external list is always included, read-only and
                        // visible.
                        item = K2SPField.CreateObject(splistfield);
                        item.ReadOnlyField = true;
                        item.Hidden = false;
                        item.AllowDeletion = false;
                        newCollection.Add(item);
                    }
                    else
                    {
                        // The same rules as in GetListFieldsByContentType apply. When the
                        // identifier is missing from the creator view, it is added first as
                        // read-only and not required. Other fields are kept only when a view field
                        // has the same internal name.
                        foreach (var ent in defaultView.Fields)
                        {
                            //if it is the identidy field set it to read only and mandatory so you can view it
                            if (splistfield.InternalName.Equals(identifierName) && !idenfitierInView)
                            {
                                item = K2SPField.CreateObject(splistfield);
                                item.Required = idenfitierInView;
                                item.ReadOnlyField = !idenfitierInView;
                                item.Hidden = false; //set to false so it shows in K2 drops
                                item.AllowDeletion = false;
                                newCollection.Add(item);
                                break;
                            }

                            if (ent.Name.Equals(splistfield.InternalName))
                            {
                                item = K2SPField.CreateObject(splistfield);
                                item.ReadOnlyField = false;
                                item.Hidden = false; //set to false so it shows in K2 drops
                                item.AllowDeletion = false;
                                newCollection.Add(item);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (SPField field in listFields)
                {
                    // Keeps the ContentType field, matched by internal name ignoring case, plus
                    // any field whose type string Shared.IsValidFieldType accepts. All other list
                    // fields are skipped.
                    if (field.InternalName.Equals("ContentType", StringComparison.InvariantCultureIgnoreCase) || Shared.IsValidFieldType(field.TypeAsString))
                    {
                        item = null;
                        // Worked cases: the content type wrapper is used only when the field is
                        // found in collection, comes from the base type and is hidden. In every
                        // other case, including an empty collection, a fresh wrapper is built from
                        // the list field.
                        if (collection.Count > 0)
                        {
                            item = collection.Find(p => p.ID == field.Id);
                            if (item == null)
                            {
                                item = K2SPField.CreateObject(field);
                            }
                            else if (field.FromBaseType)
                            {
                                if (!field.Hidden)
                                {
                                    item = K2SPField.CreateObject(field);
                                }
                            }
                            else
                            {
                                item = K2SPField.CreateObject(field);
                            }
                        }
                        else
                        {
                            item = K2SPField.CreateObject(field);
                        }

                        // Unlike GetListFieldsByContentType, the read-only test here uses the list
                        // field's own ReadOnlyField flag.
                        if (field.ReadOnlyField)
                        {
                            if (IncludeReadOnly)
                            {
                                newCollection.Add(item);
                            }
                        }
                        else if (!field.ReadOnlyField)
                        {
                            newCollection.Add(item);
                        }
                    }
                }
            }

            return newCollection.ToArray();
        }
        public static void CreateListField(SPObject spObject, string ListName, string FieldName, SPFieldType FieldType, bool Required)
        {
            SPList list = spObject.SPWeb.Lists[ListName];
            // Adds the field to the list, then appends FieldName to the default view's fields. The
            // view's Update saves the changed field set.
            list.Fields.Add(FieldName, FieldType, Required);
            SPView defaultView = list.DefaultView;
            defaultView.ViewFields.Add(FieldName);
            defaultView.Update();

        }
        public static void CreateListField(SPObject spObject, string ListName, string FieldAsXml)
        {
            // The list is found by title. AllowUnsafeUpdates is set on the web before the field
            // collection is changed.
            SPWeb spWeb = spObject.SPWeb;
            SPList spList = spWeb.Lists[ListName];
            SPField spField = null;
            SPFieldCollection fields = spList.Fields;
            spWeb.AllowUnsafeUpdates = true;

            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities that the field
            // XML refers to.
            doc.XmlResolver = null;
            doc.LoadXml(FieldAsXml);
            try
            {
                // SelectSingleNode("Field") from the document node matches only a root element
                // named Field. A different root, a missing Name attribute or an unknown field name
                // each end in the catch, which leaves spField null so that nothing is deleted.
                spField = fields[doc.SelectSingleNode("Field").Attributes["Name"].Value];
            }
            catch
            { }
            // An existing field with the same Name is deleted before the XML is added, so the
            // column is rebuilt from FieldAsXml and the values it held are dropped with it.
            if (spField != null)
                fields.Delete(doc.SelectSingleNode("Field").Attributes["Name"].Value);

            //KSPR-10007 Added so that in a SP farm, there's enough time to create fields from File button "saving a document"
            System.Threading.Thread.Sleep(100);

            fields.AddFieldAsXml(FieldAsXml);
        }

        public static void RenameListField(SPObject spObject, string ListName, string FieldName, string NewFieldName)
        {
            SPWeb spWeb = spObject.SPWeb;
            SPList spList = spWeb.Lists[ListName];
            // GetField looks up by title or internal name. The field is looked up once and the
            // same instance is renamed and saved.
            SPField field = spList.Fields.GetField(FieldName);
            // Only the display title changes. SharePoint does not change a field's internal name,
            // so anything that refers to the internal name still finds the field.
            field.Title = NewFieldName;
            // Unsafe updates are allowed on the web before the field is saved.
            spWeb.AllowUnsafeUpdates = true;
            field.Update();
        }
        public static K2SPList GetList(SPObject spObject, string listNameOrTitle, bool includeObjects, bool includeCollections)
        {
            // Looks the list up by name or title through Shared.GetList and wraps it with the
            // three-argument CreateObject.
            return K2SPList.CreateObject(Shared.GetList(spObject, listNameOrTitle), includeObjects, includeCollections);
        }
        public static K2SPList GetList(SPObject spObject, Guid listId, bool includeObjects, bool includeCollections)
        {
            // Long operations are included by default.
            return GetList(spObject, listId, includeObjects, includeCollections, true);
        }
        public static K2SPList GetList(SPObject spObject, Guid listId, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            if (spObject == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "GetList"));
            // Looks the list up directly by id in the web's list collection, then wraps it.
            return K2SPList.CreateObject(spObject.SPWeb.Lists[listId], includeObjects, includeCollections, includeLongOperations);
        }
        public static K2SPList[] GetLists(SPObject spObject, bool includeHidden, bool includeObjects, bool includeCollections, K2SPBaseType[] baseTypes)
        {
            // With a null or empty baseTypes array, only generic lists are returned, and
            // GetGenericLists wraps them with includeObjects and includeCollections both false,
            // whatever the caller passed.
            if (baseTypes != null && baseTypes.Length > 0)
            {
                return GetListsOfBaseTypes(spObject, baseTypes, includeHidden, includeObjects, includeCollections);
            }
            else
            {
                return GetGenericLists(spObject, includeHidden);
            }
        }
        public static List<K2SPList> GetAllLists(SPObject spObject, bool includeHidden, bool includeObjects, bool includeCollections)
        {
            return GetAllLists(spObject, includeHidden, includeObjects, includeCollections, true);
        }
        /// <summary>
        /// Like GetAllListsForWeb, but it also leaves out ThemeCatalog lists and honours
        /// includeHidden.
        /// </summary>
        public static List<K2SPList> GetAllLists(SPObject spObject, bool includeHidden, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            if (spObject == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "GetAllLists"));
            List<K2SPList> list = new List<K2SPList>();
            foreach (SPList internalList in spObject.SPWeb.Lists)
            {
                if (internalList.BaseTemplate != SPListTemplateType.NoListTemplate 
                    && internalList.BaseTemplate != SPListTemplateType.SolutionCatalog 
                    && internalList.BaseTemplate != SPListTemplateType.NoCodePublic
                    && internalList.BaseTemplate != SPListTemplateType.ThemeCatalog
                    )
                {
                    // A visible list is always kept. A hidden list is kept only when includeHidden
                    // is true.
                    if (!internalList.Hidden || includeHidden)
                    {
                        list.Add(K2SPList.CreateObject(internalList, includeObjects, includeCollections, includeLongOperations));
                    }
                }
            }
            return list;
        }
        public static K2SPList[] GetListsOfTypes(SPObject spObject, K2SPBaseType[] baseTypes, bool includeHidden, bool includeObjects, bool includeCollections, params K2SPListTemplateType[] templateTypes)
        {
            // Long operations are included by default.
            return GetListsOfTypes(spObject, baseTypes, includeHidden, includeObjects, includeCollections, true, templateTypes);
        }
        public static K2SPList[] GetListsOfTypes(SPObject spObject, K2SPBaseType[] baseTypes, bool includeHidden, bool includeObjects, bool includeCollections, bool includeLongOperations, params K2SPListTemplateType[] templateTypes)
        {
            List<K2SPList> collection = new List<K2SPList>();
            K2SPList[] listsOfType = GetListsOfBaseTypes(spObject, baseTypes, includeHidden, includeObjects, includeCollections, includeLongOperations);
            // Because templateTypes is a params array, a call with no template arguments passes an
            // empty array, not null. The inner loop then never runs and the result is empty. Only
            // an explicit null returns every list of the base types.
            if (templateTypes == null)
            {
                foreach (K2SPList internalList in listsOfType)
                {
                    collection.Add(internalList);
                }
            }
            else
            {
                foreach (K2SPList list in listsOfType)
                {
                    foreach (K2SPListTemplateType internalType in templateTypes)
                    {
                        // The first matching template type decides. The break after Add keeps each
                        // wrapped list in the result at most once.
                        if (internalType == list.BaseTemplate)
                        {
                            if (list.Hidden && !includeHidden)
                            {
                                break;
                            }
                            collection.Add(list);
                            break;
                        }
                    }
                }
            }
            return collection.ToArray();
        }
        public static List<K2SPList> GetListsExcludeTemplateTypes(SPObject spObject, bool includeHidden, bool includeFolders, bool includeObjects, K2SPListTemplateType[] templateTypes)
        {
            // Long operations are included by default.
            return GetListsExcludeTemplateTypes(spObject, includeHidden, includeFolders, includeObjects, true, templateTypes);
        }
        public static List<K2SPList> GetListsExcludeTemplateTypes(SPObject spObject, bool IncludeHidden, bool IncludeFolders, bool includeObjects, bool includeLongOperations, K2SPListTemplateType[] templateTypes)
        {
            if (spObject == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "GetListsExcludeTemplateTypes"));
            if (templateTypes == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPListsFunctionsResources.errorTemplateTypesNull.Replace("{0}", "GetListsExcludeTemplateTypes"));

            // The base types are fixed to these four, so lists of any other base type, such as
            // document libraries, are never returned.
            List<K2SPBaseType> baseTypes = new List<K2SPBaseType>();
            baseTypes.Add(K2SPBaseType.DiscussionBoard);
            baseTypes.Add(K2SPBaseType.GenericList);
            baseTypes.Add(K2SPBaseType.Issue);
            baseTypes.Add(K2SPBaseType.Survey);

            K2SPList[] listsOfType = GetListsOfBaseTypes(spObject, baseTypes.ToArray(), IncludeHidden, IncludeFolders, includeObjects, includeLongOperations);
            List<K2SPList> collection = new List<K2SPList>();
            foreach (K2SPList list in listsOfType)
            {
                bool flag = false;
                // Any list whose template appears in templateTypes is left out, hidden or not.
                // Hidden lists were already filtered by GetListsOfBaseTypes according to
                // IncludeHidden.
                foreach (K2SPListTemplateType type in templateTypes)
                {
                    if (type == list.BaseTemplate)
                    {
                        if (list.Hidden)
                        {
                            flag = true;
                            break;
                        }
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    collection.Add(list);
                }
            }
            return collection;
        }
        /// <summary>
        /// Returns the lists whose template is not in TemplateTypes. Hidden lists are left out
        /// unless includeHidden is set.
        /// </summary>
        public static List<K2SPList> GetAllListsExcludeTemplateTypes(SPObject spObject, bool includeHidden, bool includeObjects, bool includeCollections, K2SPListTemplateType[] TemplateTypes)
        {
            SPListCollection lists = spObject.SPWeb.Lists;
            List<K2SPList> newLists = new List<K2SPList>();
            bool isValidToAdd = false;
            foreach (SPList list in lists)
            {
                // isValidToAdd set to true means the list is left out.
                isValidToAdd = list.Hidden && !includeHidden;
                foreach (K2SPListTemplateType type in TemplateTypes)
                {
                    // Template types are compared by integer value. For example, a
                    // K2SPListTemplateType whose value equals (int)list.BaseTemplate leaves that
                    // list out. Unlike most listing methods, this one does not skip
                    // NoListTemplate, SolutionCatalog or NoCodePublic lists.
                    if (Convert.ToInt32(type) == Convert.ToInt32(list.BaseTemplate))
                    {
                        isValidToAdd = true;
                        break;
                    }
                }
                if (!isValidToAdd)
                {
                    // Lists that pass are wrapped with the three-argument CreateObject.
                    newLists.Add(K2SPList.CreateObject(list, includeObjects, includeCollections));
                }

            }
            return newLists;
        }
        public static K2SPFolder[] GetListFoldersByGuid(SPObject spObject)
        {
            if (spObject == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "GetAllListsExcludeTemplateTypes"));
            // spObject.SPList must already be set. This method does not look a list up.
            if (spObject.SPList == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "GetAllListsExcludeTemplateTypes"));

            // The capacity is set from the folder count, and each folder item in SPList.Folders is
            // wrapped with objects and collections switched off.
            List<K2SPFolder> Folders = new List<K2SPFolder>(spObject.SPList.Folders.Count);
            foreach (SPListItem folderItem in spObject.SPList.Folders)
            {
                Folders.Add(K2SPFolder.CreateObject(folderItem.Folder, false, false));
            }
            return Folders.ToArray();
        }
        public static K2SPFolder[] GetListFoldersByNameOrTitle(SPObject spObject, string listNameOrTitle)
        {
            if (spObject == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "GetListFoldersByNameOrTitle"));
            // Only the empty string is rejected before the lookup.
            if (listNameOrTitle == string.Empty)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorListNameOrTitleNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "GetListFoldersByNameOrTitle"));

            // The resolved list is stored in spObject.SPList, which stays set after the call.
            spObject.SPList = Shared.GetList(spObject, listNameOrTitle);
            List<K2SPFolder> Folders = new List<K2SPFolder>(spObject.SPList.Folders.Count);
            foreach (SPListItem folderItem in spObject.SPList.Folders)
            {
                Folders.Add(K2SPFolder.CreateObject(folderItem.Folder, false, false));
            }
            return Folders.ToArray();
        }
        public static K2SPFolder[] GetListSubFolders(SPObject spObject, string listNameOrTitle, string folderUrl, bool includeObjects, bool includeCollections)
        {
            // Both document sets and long operations are included by default.
            return GetListSubFolders(spObject, listNameOrTitle, folderUrl, includeObjects, includeCollections, true, true);
        }
        public static K2SPFolder[] GetListSubFolders(SPObject spObject, string listNameOrTitle, string folderUrl, bool includeObjects, bool includeCollections, bool includeDocumentSets)
        {
            // Long operations are included by default.
            return GetListSubFolders(spObject, listNameOrTitle, folderUrl, includeObjects, includeCollections, includeDocumentSets, true);
        }
        public static K2SPFolder[] GetListSubFolders(SPObject spObject, string listNameOrTitle, string folderUrl, bool includeObjects, bool includeCollections, bool includeDocumentSets, bool includeLongOperations)
        {
            if (spObject == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "GetListSubFolders"));
            if (folderUrl == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorFolderURLNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "GetListSubFolders"));

            List<K2SPFolder> Folders = new List<K2SPFolder>();
            // Exactly one leading slash is removed: "/A/B" becomes "A/B". The slash is added back
            // when the path is joined to the root folder URL below.
            if (folderUrl.StartsWith("/", StringComparison.Ordinal))
                folderUrl = folderUrl.Substring(1, folderUrl.Length - 1);


            // The SortedList is keyed by folder name and keeps its entries ascending under the
            // default comparer. Add throws if two folders share a name.
            SortedList orderedFolders = new SortedList(); // use for ordering folders into correct order
            SPList list = Shared.GetList(spObject, listNameOrTitle);
            // Worked example: a root folder at "/sites/x/Lists/Tasks" and a folderUrl of "A/B"
            // give "/sites/x/Lists/Tasks/A/B". An empty folderUrl gives the root URL with a
            // trailing "/".
            SPFolder parentFolder = spObject.SPWeb.GetFolder(list.RootFolder.ServerRelativeUrl + "/" + folderUrl);
            SPQuery q = new SPQuery();
            // The CAML filter FSObjType = 1 selects folder items. Setting q.Folder without a
            // recursive scope limits the query to the direct children of parentFolder.
            q.Query = @"<Where><Eq><FieldRef Name='FSObjType' /><Value Type='int'>1</Value></Eq></Where>";
            q.Folder = parentFolder;

            SPListItemCollection items = list.GetItems(q);

            if (includeDocumentSets)
            {
                // include all folder / document sets
                foreach (SPListItem item in items)
                {
                    SPFolder folder = item.Folder;
                    if (folder != null)
                        orderedFolders.Add(folder.Name, folder);
                }
            }
            else
            {
                //exclude document sets from the list of folders
                SPContentTypeId documentSetContentTypeID = new SPContentTypeId("0x0120D520");


                DocumentSet documentSet = null;

                foreach (SPListItem item in items)
                {
                    SPFolder folder = item.Folder;
                    if (folder != null)
                    {

                        // GetDocumentSet returns null for a folder that is not a document set.
                        // Such plain folders are added as they are.
                        documentSet = DocumentSet.GetDocumentSet(folder);

                        //folder might not be a document set
                        if (documentSet != null)
                        {
                            bool validDocumentSet = false;
                            SPContentType documentSetContentType = null;
                            // If reading the content type throws NullReferenceException,
                            // validDocumentSet stays false and the folder is skipped: it is
                            // neither added as a folder nor treated as a document set.
                            try
                            {
                                documentSetContentType = documentSet.ContentType;
                                validDocumentSet = true;
                            }
                            catch (NullReferenceException)
                            {
                                //not a valid document set
                            }

                            if (validDocumentSet)
                            {
                                //if its document set dont add it to the list of folders.
                                if (!documentSetContentType.Id.IsChildOf(documentSetContentTypeID))
                                {
                                    orderedFolders.Add(folder.Name, folder);
                                }
                            }
                        }
                        else
                        {
                            orderedFolders.Add(folder.Name, folder);
                        }
                    }
                }
            }

            SPFolder f = null;
            // GetByIndex walks the entries in key order, so folders named "Beta" and "Alpha" are
            // returned as Alpha, then Beta.
            for (int i = 0; i < orderedFolders.Count; i++)
            {
                f = (SPFolder)orderedFolders.GetByIndex(i);
                Folders.Add(K2SPFolder.CreateObject(f, includeObjects, includeCollections, includeLongOperations));
            }
            return Folders.ToArray();
        }
        public static K2SPFolder[] GetSubFolders(SPObject spObject, string folderUrl, bool includeObjects, bool includeCollections)
        {
            try
            {
                List<K2SPFolder> Folders = new List<K2SPFolder>();

                SortedList orderedFolders = new SortedList(); //use for ordering folders into correct order
                // folderUrl goes to GetFolder as given. Unlike GetListSubFolders, there is no list
                // lookup and no slash handling.
                foreach (SPFolder folder in spObject.SPWeb.GetFolder(folderUrl).SubFolders)
                {
                    // Subfolders that are not backed by a list item are skipped.
                    if (folder.Item != null)
                        orderedFolders.Add(folder.Name, folder);
                }

                SPFolder f = null;
                for (int i = 0; i < orderedFolders.Count; i++)
                {
                    f = (SPFolder)orderedFolders.GetByIndex(i);
                    Folders.Add(K2SPFolder.CreateObject(f, includeObjects, includeCollections));
                }

                return Folders.ToArray();
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message. The
                // original exception type and stack trace are not kept.
                throw new Exception(ex.Message);
            }
        }
        public static List<K2SPFolder> GetAllFolders(SPObject spObject, string listNameOrTitle)
        {
            List<K2SPFolder> list = new List<K2SPFolder>();
            foreach (SPListItem item in Shared.GetList(spObject, listNameOrTitle).Folders)
            {
                // These names are compared exactly, case included. Folder items with any of these
                // names are skipped.
                if ((item.Name != "Lists")
                    && (item.Name != "images")
                    && (item.Name != "_catalogs")
                    && (item.Name != "Forms")
                    && (item.Name != "_private")
                    && (item.Name != "_themes")
                    )
                {
                    // Only Name and Url are filled in. The wrapper is not built through
                    // CreateObject.
                    K2SPFolder folder = new K2SPFolder();
                    folder.Name = item.Name;
                    folder.Url = item.Url;
                    list.Add(folder);
                }
            }
            return list;
        }
        public static void DeleteListFolder(SPObject spObject, string folderURL)
        {
            if (spObject.SPWeb == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "DeleteListFolder"));
            if (spObject.SPList == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPListNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "DeleteListFolder"));
            if (folderURL == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPListsFunctionsResources.errorFolderURLNull.Replace("{0}", "DeleteListFolder"));

            // The folder is resolved from spObject.SPList's title and folderURL, stored in
            // spObject.SPFolder and then deleted. After return, SPFolder still refers to the
            // deleted folder.
            spObject.SPFolder = Shared.GetListFolder(spObject, spObject.SPList.Title, folderURL);
            spObject.SPFolder.Delete();
            // The web is updated after the folder is deleted, in the same order as in DeleteList.
            spObject.SPWeb.Update();
        }
        /// <summary>
        /// Delete a Folder under a List or Document Library
        /// </summary>
        /// <param name="spObject">SPObject to connect to the folder through</param>
        public static void DeleteFolder(SPObject spObject)
        {
            if (spObject.SPWeb == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "DeleteFolder"));
            // This method does not look the folder up, so the caller must set spObject.SPFolder
            // first.
            if (spObject.SPFolder == null)
                throw new ArgumentNullException(K2SPFunctions.Resources.K2SPSharedResources.errorSPFolderNull.Replace("{0}", "K2SPListsFunctions").Replace("{1}", "DeleteFolder"));

            spObject.SPFolder.Delete();
            spObject.SPWeb.Update();
        }

        public static String GetExternalListIdentifier(SPObject spObject)
        {
            // spObject.SPList must already hold an external list. The identifier name comes from
            // the ExternalList wrapper.
            SourceCode.SharePoint.Data.ExternalList externalList = new SourceCode.SharePoint.Data.ExternalList(spObject.SPList);
            return externalList.IdentifierName;
        }
        public static Boolean ExternalContentTypeExists(String externalContentType)
        {
            if (externalContentType.Contains(";"))
            {
                // Expects "EntityName;Namespace", as CreateExternalList does. For example,
                // "Customer;Sales.Model" looks up entity "Customer" in namespace "Sales.Model".
                String[] contentType = externalContentType.Split(';');
                String entityName = contentType.GetValue(0).ToString();
                String nameSpaceStr = contentType.GetValue(1).ToString();

                // Built without a site argument, unlike the site-bound BusinessData in
                // CreateExternalList. A null entity means the content type is not found.
                SourceCode.SharePoint.Data.BusinessData bd = new SourceCode.SharePoint.Data.BusinessData();
                var entity = bd.GetEntity(entityName, nameSpaceStr);
                if (entity == null)
                {
                    return false;
                }
            }
            else
            {
                // A string without ';' returns false without any lookup.
                return false;
            }
            return true;
        }
        public static Boolean ExternalListSupportsMethod(SPObject spObject, String type)
        {
            SourceCode.SharePoint.Data.ExternalList externalList = new SourceCode.SharePoint.Data.ExternalList(spObject.SPList);
            // Comparison is exact and case-sensitive. Only "Creator" and "Updater" are recognised,
            // and any other value returns false.
            if (type == "Creator")
                return externalList.SupportsCreate();
            if (type == "Updater")
                return externalList.SupportsUpdate();
            return false;
        }
        public static K2SPList[] GetListsOfBaseTypes(SPObject spObject, K2SPBaseType[] types, bool includeHidden, bool includeObjects, bool includeCollections)
        {
            return GetListsOfBaseTypes(spObject, types, includeHidden, includeObjects, includeCollections, true);
        }
        public static K2SPList[] GetListsOfBaseTypes(SPObject spObject, K2SPBaseType[] types, bool includeHidden, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            List<K2SPList> collection = new List<K2SPList>();
            foreach (K2SPBaseType type in types)
            {
                // Each K2SPBaseType is mapped to SPBaseType by member name, so the name must exist
                // in both enums. Results are grouped in the order of types, and a base type
                // repeated in the array returns its lists twice.
                SPBaseType newType = (SPBaseType)Enum.Parse(typeof(SPBaseType), type.ToString());
                foreach (SPList list in spObject.SPWeb.GetListsOfType(newType))
                {
                    if (list.BaseTemplate != SPListTemplateType.NoListTemplate && list.BaseTemplate != SPListTemplateType.SolutionCatalog && list.BaseTemplate != SPListTemplateType.NoCodePublic)
                    {
                        // The template filter runs first, so the item query in
                        // HasAccessToExternalContentType is made only for external lists. The
                        // hidden check comes last.
                        if (list.BaseTemplate == SPListTemplateType.ExternalList && !HasAccessToExternalContentType(list))
                        {
                            //Users that has no access to the business data will not be able to get items using spQuery.
                            continue;
                        }

                        if (!list.Hidden || includeHidden)
                            collection.Add(K2SPList.CreateObject(list, includeObjects, includeCollections, includeLongOperations));
                    }
                }
            }
            return collection.ToArray();
        }
        private static K2SPList[] GetGenericLists(SPObject spObject, bool IncludeHidden)
        {
            List<K2SPList> collection = new List<K2SPList>();
            // Filters on Hidden only. There is no template exclusion and no external access check,
            // and lists are wrapped without objects or collections.
            foreach (SPList list in spObject.SPWeb.GetListsOfType(SPBaseType.GenericList))
            {
                if (list.Hidden && !IncludeHidden)
                {
                    continue;
                }
                collection.Add(K2SPList.CreateObject(list, false, false));
            }
            return collection.ToArray();
        }

        static void ClearListEventReceivers(SPList spList)
        {
            try
            {
                // The receivers are copied first, so deleting one does not break the loop.
                foreach (SPEventReceiverDefinition receivedDef in spList.EventReceivers.Cast<SPEventReceiverDefinition>().ToList())
                {
                    // Every event receiver definition on the list is deleted, not only some of
                    // them. Because errors are swallowed, a failure partway through leaves the
                    // remaining receivers in place.
                    receivedDef.Delete();
                }
            }
            catch
            { }
        }

        private static List<K2SPList> GetListsOfBaseType(SPObject spObject, K2SPBaseType Type, bool IncludeHidden, bool IncludeFolders)
        {
            List<K2SPList> collection = new List<K2SPList>();
            // This is the single-type form of GetListsOfBaseTypes. It applies the same template,
            // external access and hidden filters and wraps lists with objects and collections
            // switched off.
            SPBaseType newType = (SPBaseType)Enum.Parse(typeof(SPBaseType), Type.ToString());
            foreach (SPList list in spObject.SPWeb.GetListsOfType(newType))
            {
                if (list.BaseTemplate != SPListTemplateType.NoListTemplate && list.BaseTemplate != SPListTemplateType.SolutionCatalog && list.BaseTemplate != SPListTemplateType.NoCodePublic)
                {
                    if (list.BaseTemplate == SPListTemplateType.ExternalList && !HasAccessToExternalContentType(list))
                    {
                        //Users that has no access to the business data will not be able to get items using spQuery.
                        continue;
                    }

                    if (!list.Hidden || IncludeHidden)
                        collection.Add(K2SPList.CreateObject(list, false, false));
                }
            }
            return collection;
        }
        private static List<K2SPList> GetListsOfTemplateType(SPObject spObject, K2SPListTemplateType Type, bool IncludeHidden, bool IncludeFolders)
        {
            List<K2SPList> collection = new List<K2SPList>();
            // Only lists with the GenericList base type are scanned. A template type whose lists
            // have another base type therefore matches nothing.
            foreach (SPList list in spObject.SPWeb.GetListsOfType(SPBaseType.GenericList))
            {
                if (list.BaseTemplate != SPListTemplateType.NoListTemplate && list.BaseTemplate != SPListTemplateType.SolutionCatalog && list.BaseTemplate != SPListTemplateType.NoCodePublic)
                {
                    if (list.BaseTemplate == SPListTemplateType.ExternalList && !HasAccessToExternalContentType(list))
                    {
                        //Users that has no access to the business data will not be able to get items using spQuery.
                        continue;
                    }

                    // Matches by integer value of the template type, and hidden lists are kept
                    // only when IncludeHidden is set.
                    if (Convert.ToInt32(Type) == Convert.ToInt32(list.BaseTemplate))
                    {
                        if (!list.Hidden || IncludeHidden)
                        {
                            collection.Add(K2SPList.CreateObject(list, false, false));
                        }
                    }
                }
            }
            return collection;
        }
        private static List<K2SPList> GetListsOfTemplateTypes(SPObject spObject, K2SPListTemplateType[] Types, bool IncludeHidden, bool IncludeFolders)
        {
            List<K2SPList> collection = new List<K2SPList>();
            foreach (SPList list in spObject.SPWeb.GetListsOfType(SPBaseType.GenericList))
            {
                if (list.BaseTemplate != SPListTemplateType.NoListTemplate && list.BaseTemplate != SPListTemplateType.SolutionCatalog && list.BaseTemplate != SPListTemplateType.NoCodePublic)
                {
                    if (list.BaseTemplate == SPListTemplateType.ExternalList && !HasAccessToExternalContentType(list))
                    {
                        //Users that has no access to the business data will not be able to get items using spQuery.
                        continue;
                    }

                    // The first matching type decides, so each list is added at most once. A
                    // matching hidden list is skipped unless IncludeHidden is set.
                    foreach (K2SPListTemplateType typeType in Types)
                    {
                        if (Convert.ToInt32(typeType) == Convert.ToInt32(list.BaseTemplate))
                        {
                            if (list.Hidden && !IncludeHidden)
                            {
                                break;
                            }
                            collection.Add(K2SPList.CreateObject(list, false, false));
                            break;
                        }
                    }
                }
            }
            return collection;
        }
        private static List<K2SPList> GetListsExcludeBaseTypes(SPObject spObject, K2SPBaseType[] BaseTypes, bool IncludeHidden, bool IncludeFolders)
        {
            List<K2SPList> collection = new List<K2SPList>();
            bool flag = false;
            foreach (SPList list in spObject.SPWeb.Lists)
            {
                if (list.BaseTemplate != SPListTemplateType.NoListTemplate && list.BaseTemplate != SPListTemplateType.SolutionCatalog && list.BaseTemplate != SPListTemplateType.NoCodePublic)
                {
                    if (list.BaseTemplate == SPListTemplateType.ExternalList && !HasAccessToExternalContentType(list))
                    {
                        //Users that has no access to the business data will not be able to get items using spQuery.
                        continue;
                    }

                    foreach (K2SPBaseType type in BaseTypes)
                    {
                        // Base types are compared by integer value, K2SPBaseType against the
                        // list's SPBaseType.
                        if (Convert.ToInt32(type) == Convert.ToInt32(list.BaseType))
                        {
                            if (list.Hidden)
                            {
                                flag = true;
                                break;
                            }
                            flag = true;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        collection.Add(K2SPList.CreateObject(list, false, false));
                    }
                }
            }
            return collection;
        }
        private static List<K2SPList> GetListsOfBaseTypeTemplateTypes(SPObject spObject, K2SPBaseType BaseType, K2SPListTemplateType[] TemplateTypes, bool IncludeHidden, bool IncludeFolders)
        {
            List<K2SPList> collection = new List<K2SPList>();
            // The base type is mapped by member name, while the template types below are matched
            // by integer value.
            SPBaseType newBaseType = (SPBaseType)Enum.Parse(typeof(SPBaseType), BaseType.ToString());
            foreach (SPList list in spObject.SPWeb.GetListsOfType(newBaseType))
            {
                if (list.BaseTemplate != SPListTemplateType.NoListTemplate && list.BaseTemplate != SPListTemplateType.SolutionCatalog && list.BaseTemplate != SPListTemplateType.NoCodePublic)
                {
                    if (list.BaseTemplate == SPListTemplateType.ExternalList && !HasAccessToExternalContentType(list))
                    {
                        //Users that has no access to the business data will not be able to get items using spQuery.
                        continue;
                    }

                    foreach (K2SPListTemplateType Type in TemplateTypes)
                    {
                        if (Convert.ToInt32(Type) == Convert.ToInt32(list.BaseTemplate))
                        {
                            if (list.Hidden && !IncludeHidden)
                            {
                                break;
                            }
                            collection.Add(K2SPList.CreateObject(list, false, false));
                            break;
                        }
                    }
                }
            }
            return collection;
        }

        private static bool HasAccessToExternalContentType(SPList spList)
        {
            try
            {
                // Reading Count makes SharePoint run the list's item query. For an external list,
                // that query reaches the external data with the current user's rights. Any
                // exception from it returns false, and the count itself is not used.
                int listcount = spList.Items.Count;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
