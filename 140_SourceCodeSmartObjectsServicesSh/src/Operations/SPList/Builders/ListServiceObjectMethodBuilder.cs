/*
 * Describes the SharePoint list operations of a SmartObject service as ServiceSDK Method objects.
 * Each object carries a name, a MethodType, a display label from resources, input properties each
 * added with a true or false flag, and return properties. Create calls one private factory per
 * operation and collects the results in a fixed order. Most factories add the shared management
 * properties first, then their inputs, and then either explicit return properties or the shared
 * helper at the bottom, whose output depends on the MethodType already set on the object. Two
 * factories read SharePointService.Configuration.Dynamic while building, so those methods take
 * their shape from the configuration at the moment Create runs.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders
{
    /// <summary>
    /// Implements the builder contract with IList&lt;Method&gt; as its product. It keeps no fields,
    /// so the result of Create depends only on its factories and on the static configuration that
    /// two of them read.
    /// </summary>
    internal class ListServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        /// <summary>
        /// Builds 28 new Method objects on every call, one per factory, and returns them in a new
        /// list. Nothing is cached, so a second call yields a second set of objects. The order
        /// below is the order of the returned list, and a factory left out of this initializer is
        /// not part of the result.
        /// </summary>
        public IList<Method> Create()
        {
            return new List<Method>
            {
                CreateGetListsMethod(),
                CreateCreateListMethod(),
                CreateGetListMethod(),
                CreateGetListByNameMethod(),
                CreateGetListByIdMethod(),
                CreateGetListWithSpecifiedPropertiesMethod(),
                CreateGetListFieldsMethod(),
                CreateGetListFieldMethod(),
                CreateGetListFieldByInternalNameMethod(),
                CreateIsListSupportedMethod(),
                CreateUpdateListMethod(),
                CreateUpdateListByIdMethod(),
                CreateDeleteListMethod(),
                CreateDeleteListByIdMethod(),
                CreateRecycleListMethod(),
                CreateRecycleListByIdMethod(),
                CreateRestoreListMethod(),
                CreateGetContentTypesMethod(),
                CreateGetContentTypesByListIdMethod(),
                CreateCheckIfListExistsMethod(),
                CreateAddPermissionsMethod(),
                CreateRemovePermissionsMethod(),
                CreateStopInheritingPermissionsMethod(),
                CreateDeleteUniquePermissionsMethod(),
                CreateGetListsForPAndDMethod(),
                CreateGetListForPAndDMethod(),
                CreateGetListItemFieldValuesByIdMethod(),
                CreateAddContentTypesMethod()
            };
        }

        /// <summary>
        /// GetLists is the widest filter here: every input is passed with false. The helper then
        /// adds the full List-type return set, which comes to 40 names: 3 unconditional, 6 shared
        /// by List, Read, Create and Update, 4 more unconditional, and 27 for List and Read.
        /// </summary>
        private Method CreateGetListsMethod()
        {
            var method = new Method("GetLists")
            {
                Type = MethodType.List,
                MetaData = {DisplayName = Resources.label_GetLists}
            };
            // Called first here, as in every factory except GetListItemFieldValuesById and
            // AddContentTypes, so a change to AddManagementProperties touches nearly every
            // operation this builder produces.
            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.Name, false);
            method.AddInputProperty(PropertyDefinitions.Title, false);
            method.AddInputProperty(PropertyDefinitions.GuidId, false);
            method.AddInputProperty(PropertyDefinitions.Description, false);
            method.AddInputProperty(PropertyDefinitions.ListTemplate, false);
            method.AddInputProperty(PropertyDefinitions.AllowContentTypes, false);
            method.AddInputProperty(PropertyDefinitions.AttachmentsEnabled, false);
            method.AddInputProperty(PropertyDefinitions.ContentTypesEnabled, false);
            method.AddInputProperty(PropertyDefinitions.DraftVersionVisibility, false);
            method.AddInputProperty(PropertyDefinitions.FolderCreationEnabled, false);
            method.AddInputProperty(PropertyDefinitions.ModerationEnabled, false);
            method.AddInputProperty(PropertyDefinitions.VersioningEnabled, false);
            method.AddInputProperty(PropertyDefinitions.Hidden, false);
            method.AddInputProperty(PropertyDefinitions.OnQuickLaunch, false);
            // IsListSupported is an input here and is also among the List return names the helper
            // adds, so the same name serves both as a filter and as an output.
            method.AddInputProperty(PropertyDefinitions.IsListSupported, false);

            // The helper branches on method.Type, so Type must already be set in the initializer
            // before this call. For a List method it adds 40 names.
            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// CreateList is the only Create-typed method in the builder. Only Title and ListTemplate
        /// are passed with true. The helper adds the 13 names shared by Create and Update (3 base,
        /// 6 from the first block and 4 common), not the List and Read detail block.
        /// </summary>
        private Method CreateCreateListMethod()
        {
            var method = new Method("CreateList")
            {
                Type = MethodType.Create,
                MetaData = {DisplayName = Resources.label_CreateList}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.ListTemplate, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.GuidId, false);
            method.AddInputProperty(PropertyDefinitions.Description, false);
            method.AddInputProperty(PropertyDefinitions.ContentTypesEnabled, false);
            method.AddInputProperty(PropertyDefinitions.AttachmentsEnabled, false);
            method.AddInputProperty(PropertyDefinitions.FolderCreationEnabled, false);
            method.AddInputProperty(PropertyDefinitions.ModerationEnabled, false);
            method.AddInputProperty(PropertyDefinitions.VersioningEnabled, false);
            method.AddInputProperty(PropertyDefinitions.Hidden, false);
            method.AddInputProperty(PropertyDefinitions.OnQuickLaunch, false);
            // UseExistingList is offered only on this operation among all the factories here.
            method.AddInputProperty(PropertyDefinitions.UseExistingList, false);

            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// Produces the method named "GetListByTitle". The factory name and the constructor string
        /// differ, and the string is the name the object carries, so renaming one does not rename
        /// the other.
        /// </summary>
        private Method CreateGetListMethod()
        {
            var method = new Method("GetListByTitle")
            {
                Type = MethodType.Read,
                MetaData = {DisplayName = Resources.label_GetList}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            // IgnoreMissingList is added with false to the three single-list reads (by title, by
            // name and by id) and to GetListForPAndD.
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingList, false);

            // The Read type gets the largest helper set: the 40 List names plus Fields,
            // ParentWebTitle, SchemaXml, ServerRelativeUrl, Views and WorkflowAssociationIds, for
            // 46 in all.
            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// Mirrors GetListByTitle but keys on Name. Its other inputs and its 46 return names are
        /// the same.
        /// </summary>
        private Method CreateGetListByNameMethod()
        {
            var method = new Method("GetListByName")
            {
                Type = MethodType.Read,
                MetaData = {DisplayName = Resources.label_GetListByName}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.Name, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingList, false);

            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// Keys on GuidId, the identifier that most by-id operations in this builder use.
        /// </summary>
        private Method CreateGetListByIdMethod()
        {
            var method = new Method("GetListById")
            {
                Type = MethodType.Read,
                MetaData = {DisplayName = Resources.label_GetListById}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingList, false);

            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// Unlike the other reads, this one does not call the helper. It takes three inputs, all
        /// with true: SpecifiedPropertiesByIdOrTitle, its matching value and SpecifiedProperties.
        /// It returns a single SpecifiedReturnProperties property instead of a fixed set of
        /// columns.
        /// </summary>
        private Method CreateGetListWithSpecifiedPropertiesMethod()
        {
            var method = new Method("GetListWithSpecifiedProperties")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Resources.label_GetListWithSpecifiedProperties,
                    Description = Resources.label_GetListWithSpecifiedPropertiesDescription
                }
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.SpecifiedPropertiesByIdOrTitle, true);
            method.AddInputProperty(PropertyDefinitions.SpecifiedPropertiesByIdOrTitleValue, true);
            method.AddInputProperty(PropertyDefinitions.SpecifiedProperties, true);
            // AddReturnProperty takes the definition object, whereas the helper at the bottom adds
            // plain names to ReturnProperties.
            method.AddReturnProperty(PropertyDefinitions.SpecifiedReturnProperties);

            return method;
        }

        /// <summary>
        /// The three field factories share the same 11 return properties. They differ in type (List
        /// here, Read for the other two) and in which inputs carry true: GuidId alone here, GuidId
        /// with Title in GetListFieldById, and GuidId with FieldInternalName in
        /// GetListFieldByInternalName.
        /// </summary>
        private Method CreateGetListFieldsMethod()
        {
            var method = new Method("GetListFieldsById")
            {
                Type = MethodType.List,
                MetaData = {DisplayName = Resources.label_GetFields}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            // GuidId is the only input with true here; Title, FieldTypeAsString and ContentTypeId
            // are passed with false.
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.Title, false);
            method.AddInputProperty(PropertyDefinitions.FieldTypeAsString, false);
            // RebuildListFieldCache is offered with false on all three field methods.
            method.AddInputProperty(PropertyDefinitions.RebuildListFieldCache, false);
            method.AddInputProperty(PropertyDefinitions.ContentTypeId, false);
            method.AddReturnProperty(PropertyDefinitions.FieldId);
            // Title and FieldTypeAsString appear on both sides of this method, as inputs and as
            // return properties.
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.FieldTypeAsString);
            method.AddReturnProperty(PropertyDefinitions.FieldSmartObjectType);
            method.AddReturnProperty(PropertyDefinitions.FieldInternalName);
            method.AddReturnProperty(PropertyDefinitions.FieldDefaultValue);
            method.AddReturnProperty(PropertyDefinitions.EntityPropertyName);
            method.AddReturnProperty(PropertyDefinitions.MetaDataXml);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.ReadOnly);
            method.AddReturnProperty(PropertyDefinitions.FieldSourceId);

            return method;
        }

        /// <summary>
        /// Same inputs and returns as GetListFieldsById, but Read-typed and with Title passed as
        /// true.
        /// </summary>
        private Method CreateGetListFieldMethod()
        {
            var method = new Method("GetListFieldById")
            {
                Type = MethodType.Read,
                MetaData = {DisplayName = Resources.label_GetField}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.FieldTypeAsString, false);
            method.AddInputProperty(PropertyDefinitions.RebuildListFieldCache, false);
            method.AddInputProperty(PropertyDefinitions.ContentTypeId, false);
            method.AddReturnProperty(PropertyDefinitions.FieldId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.FieldTypeAsString);
            method.AddReturnProperty(PropertyDefinitions.FieldSmartObjectType);
            method.AddReturnProperty(PropertyDefinitions.FieldInternalName);
            method.AddReturnProperty(PropertyDefinitions.FieldDefaultValue);
            method.AddReturnProperty(PropertyDefinitions.EntityPropertyName);
            method.AddReturnProperty(PropertyDefinitions.MetaDataXml);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.ReadOnly);
            method.AddReturnProperty(PropertyDefinitions.FieldSourceId);

            return method;
        }

        /// <summary>
        /// Read-typed field lookup that replaces Title with FieldInternalName as the second input
        /// with true. FieldInternalName also stays among the return properties.
        /// </summary>
        private Method CreateGetListFieldByInternalNameMethod()
        {
            var method = new Method("GetListFieldByInternalName")
            {
                Type = MethodType.Read,
                MetaData = {DisplayName = Resources.label_GetFieldByInternalName}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.FieldInternalName, true);
            method.AddInputProperty(PropertyDefinitions.FieldTypeAsString, false);
            method.AddInputProperty(PropertyDefinitions.RebuildListFieldCache, false);
            method.AddInputProperty(PropertyDefinitions.ContentTypeId, false);
            method.AddReturnProperty(PropertyDefinitions.FieldId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.FieldTypeAsString);
            method.AddReturnProperty(PropertyDefinitions.FieldSmartObjectType);
            method.AddReturnProperty(PropertyDefinitions.FieldInternalName);
            method.AddReturnProperty(PropertyDefinitions.FieldDefaultValue);
            method.AddReturnProperty(PropertyDefinitions.EntityPropertyName);
            method.AddReturnProperty(PropertyDefinitions.MetaDataXml);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.ReadOnly);
            method.AddReturnProperty(PropertyDefinitions.FieldSourceId);

            return method;
        }

        /// <summary>
        /// Returns only the IsListSupported property and does not use the helper, even though it is
        /// Read-typed. GuidId is its one input with true.
        /// </summary>
        private Method CreateIsListSupportedMethod()
        {
            var method = new Method("IsListSupported")
            {
                Type = MethodType.Read,
                MetaData = {DisplayName = Resources.label_Is_Supported}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);

            method.AddReturnProperty(PropertyDefinitions.IsListSupported);

            return method;
        }

        /// <summary>
        /// Keyed on Title with true; the remaining eight inputs go with false. For an Update method
        /// the helper adds 13 names.
        /// </summary>
        private Method CreateUpdateListMethod()
        {
            var method = new Method("UpdateList")
            {
                Type = MethodType.Update,
                MetaData = {DisplayName = Resources.label_UpdateList}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.Description, false);
            method.AddInputProperty(PropertyDefinitions.AttachmentsEnabled, false);
            method.AddInputProperty(PropertyDefinitions.ContentTypesEnabled, false);
            method.AddInputProperty(PropertyDefinitions.FolderCreationEnabled, false);
            method.AddInputProperty(PropertyDefinitions.ModerationEnabled, false);
            method.AddInputProperty(PropertyDefinitions.VersioningEnabled, false);
            method.AddInputProperty(PropertyDefinitions.Hidden, false);
            method.AddInputProperty(PropertyDefinitions.OnQuickLaunch, false);

            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// Same inputs as UpdateList, with GuidId as the input passed with true and Title moved to
        /// false. The return set is the same 13 Update names.
        /// </summary>
        private Method CreateUpdateListByIdMethod()
        {
            var method = new Method("UpdateListById")
            {
                Type = MethodType.Update,
                MetaData = {DisplayName = Resources.label_UpdateListById}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.Title, false);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.Description, false);
            method.AddInputProperty(PropertyDefinitions.AttachmentsEnabled, false);
            method.AddInputProperty(PropertyDefinitions.ContentTypesEnabled, false);
            method.AddInputProperty(PropertyDefinitions.FolderCreationEnabled, false);
            method.AddInputProperty(PropertyDefinitions.ModerationEnabled, false);
            method.AddInputProperty(PropertyDefinitions.VersioningEnabled, false);
            method.AddInputProperty(PropertyDefinitions.Hidden, false);
            method.AddInputProperty(PropertyDefinitions.OnQuickLaunch, false);

            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// Delete-typed and given no return properties, because the helper is not called here. The
        /// object is named "DeleteListByTitle".
        /// </summary>
        private Method CreateDeleteListMethod()
        {
            var method = new Method("DeleteListByTitle")
            {
                Type = MethodType.Delete,
                MetaData = {DisplayName = Resources.label_DeleteList}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);

            return method;
        }

        /// <summary>
        /// Takes PropertyDefinitions.Id as its key, while RecycleListById, UpdateListById and the
        /// other by-id methods use GuidId. Inputs built for this method must therefore fill the Id
        /// property.
        /// </summary>
        private Method CreateDeleteListByIdMethod()
        {
            var method = new Method("DeleteListById")
            {
                Type = MethodType.Delete,
                MetaData = {DisplayName = Resources.label_DeleteListById}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.Id, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);

            return method;
        }

        /// <summary>
        /// Execute-typed. It returns ListRecycleBinGuid, the same property that RestoreList takes
        /// as its one input with true, so the recycle and restore methods share it.
        /// </summary>
        private Method CreateRecycleListMethod()
        {
            var method = new Method("RecycleListByTitle")
            {
                Type = MethodType.Execute,
                MetaData = {DisplayName = Resources.label_RecycleList}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddReturnProperty(PropertyDefinitions.ListRecycleBinGuid);

            return method;
        }

        /// <summary>
        /// Same as RecycleListByTitle but keyed on GuidId, and it returns the same
        /// ListRecycleBinGuid output.
        /// </summary>
        private Method CreateRecycleListByIdMethod()
        {
            var method = new Method("RecycleListById")
            {
                Type = MethodType.Execute,
                MetaData = {DisplayName = Resources.label_RecycleListById}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddReturnProperty(PropertyDefinitions.ListRecycleBinGuid);

            return method;
        }

        /// <summary>
        /// Takes the ListRecycleBinGuid that either recycle method returns. It adds no return
        /// properties.
        /// </summary>
        private Method CreateRestoreListMethod()
        {
            var method = new Method("RestoreList")
            {
                Type = MethodType.Execute,
                MetaData = {DisplayName = Resources.label_RestoreRecycleBinList}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.ListRecycleBinGuid, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);

            return method;
        }

        /// <summary>
        /// Content types looked up by list title. Its six return properties are the same six that
        /// GetContentTypesByListId returns.
        /// </summary>
        private Method CreateGetContentTypesMethod()
        {
            var method = new Method("GetContentTypesByListTitle")
            {
                Type = MethodType.List,
                MetaData = {DisplayName = Resources.label_GetContentTypes}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.IncludeFolderContentType, false);
            method.AddReturnProperty(PropertyDefinitions.ContentTypeName);
            method.AddReturnProperty(PropertyDefinitions.ContentTypeGroup);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.ReadOnly);
            method.AddReturnProperty(PropertyDefinitions.ContentTypeId);

            return method;
        }

        /// <summary>
        /// By-id variant with GuidId as the only input passed with true. Beyond
        /// IncludeFolderContentType it adds ContentTypeId, ContentTypeName and three more Include
        /// inputs, all with false.
        /// </summary>
        private Method CreateGetContentTypesByListIdMethod()
        {
            var method = new Method("GetContentTypesByListId")
            {
                Type = MethodType.List,
                MetaData = {DisplayName = Resources.label_GetContentTypesByListId}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.ContentTypeId, false);
            method.AddInputProperty(PropertyDefinitions.ContentTypeName, false);
            method.AddInputProperty(PropertyDefinitions.IncludeFolderContentType, false);
            method.AddInputProperty(PropertyDefinitions.IncludeHiddenContentTypes, false);
            method.AddInputProperty(PropertyDefinitions.IncludeInvalidRedirectContentTypes, false);
            method.AddInputProperty(PropertyDefinitions.IncludeUnsupportedContentTypes, false);
            // ContentTypeName is both a filter input and an output of this method.
            method.AddReturnProperty(PropertyDefinitions.ContentTypeName);
            method.AddReturnProperty(PropertyDefinitions.ContentTypeGroup);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.ReadOnly);
            method.AddReturnProperty(PropertyDefinitions.ContentTypeId);

            return method;
        }

        /// <summary>
        /// The name the object carries is "CheckIfListExistsByIdMethod", ending in "Method", unlike
        /// the other names here. It returns only ListExists.
        /// </summary>
        private Method CreateCheckIfListExistsMethod()
        {
            var method = new Method("CheckIfListExistsByIdMethod")
            {
                Type = MethodType.Read,
                MetaData = {DisplayName = Resources.label_CheckIfListExistsByIdMethod}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddReturnProperty(PropertyDefinitions.ListExists);

            return method;
        }

        /// <summary>
        /// Update-typed, so the helper adds 13 names. Three inputs carry true: GuidId,
        /// PermissionLevel and UsersAndGroups.
        /// </summary>
        private Method CreateAddPermissionsMethod()
        {
            var method = new Method("AddUserOrGroupPermissionToListById")
            {
                Type = MethodType.Update,
                MetaData = {DisplayName = Resources.label_AddUserOrGroupPermissionToListById}
            };
            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.PermissionLevel, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, true);

            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// Same shape as AddUserOrGroupPermissionToListById without PermissionLevel; GuidId and
        /// UsersAndGroups carry true.
        /// </summary>
        private Method CreateRemovePermissionsMethod()
        {
            var method = new Method("RemoveUserOrGroupPermissionFromListById")
            {
                Type = MethodType.Update,
                MetaData = {DisplayName = Resources.label_RemoveUserOrGroupPermissionFromListById}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, true);

            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// Takes only the list key and the relative URL as inputs. The Update type gives the 13
        /// helper names.
        /// </summary>
        private Method CreateStopInheritingPermissionsMethod()
        {
            var method = new Method("StopInheritingPermissionsOnListById")
            {
                Type = MethodType.Update,
                MetaData = {DisplayName = Resources.label_StopInheritingPermissionOnListById}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);

            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// Same inputs and outputs as StopInheritingPermissionsOnListById; only the name and the
        /// label differ.
        /// </summary>
        private Method CreateDeleteUniquePermissionsMethod()
        {
            var method = new Method("DeleteUniquePermissionsFromListById")
            {
                Type = MethodType.Update,
                MetaData = {DisplayName = Resources.label_DeleteUniquePermissionFromListById}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);

            AddReturnPropertyiesForMethod(method);

            return method;
        }

        /// <summary>
        /// List-typed, but it builds nine return properties explicitly instead of calling the
        /// helper. The result is a narrower set than GetLists, and RelativeUrl is accepted as an
        /// input and also returned.
        /// </summary>
        private Method CreateGetListsForPAndDMethod()
        {
            var method = new Method("GetListsForPAndD")
            {
                Type = MethodType.List,
                MetaData = {DisplayName = Resources.label_GetListsForPAndD}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.RelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.Name, false);
            method.AddInputProperty(PropertyDefinitions.Title, false);
            method.AddInputProperty(PropertyDefinitions.GuidId, false);
            method.AddInputProperty(PropertyDefinitions.ListTemplate, false);

            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.ListTemplate);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.EntityTypeName);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentTypeId);
            method.AddReturnProperty(PropertyDefinitions.ContentTypesEnabled);
            method.AddReturnProperty(PropertyDefinitions.ListTemplateId);

            return method;
        }

        /// <summary>
        /// Read counterpart of GetListsForPAndD with the same nine return properties. Like
        /// GetListWithSpecifiedProperties, it takes SpecifiedPropertiesByIdOrTitle and its value
        /// with true, plus IgnoreMissingList with false.
        /// </summary>
        private Method CreateGetListForPAndDMethod()
        {
            var method = new Method("GetListForPAndD")
            {
                Type = MethodType.Read,
                MetaData = {DisplayName = Resources.label_GetListForPAndD}
            };
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.SpecifiedPropertiesByIdOrTitle, true);
            method.AddInputProperty(PropertyDefinitions.SpecifiedPropertiesByIdOrTitleValue, true);
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingList, false);

            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.ListTemplate);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.EntityTypeName);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentTypeId);
            method.AddReturnProperty(PropertyDefinitions.ContentTypesEnabled);
            method.AddReturnProperty(PropertyDefinitions.ListTemplateId);

            return method;
        }

        /// <summary>
        /// Neither the management properties nor RelativeUrl are added here; site addressing comes
        /// from the Dynamic branch below.
        /// </summary>
        private Method CreateGetListItemFieldValuesByIdMethod()
        {
            var method = new Method("GetListItemFieldValuesById")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetListItemFieldValuesById }
            };

            // Configuration is read when the Method is built, not when it runs, so a Method built
            // before a change to Dynamic keeps the shape chosen at that time.
            if (SharePointService.Configuration.Dynamic)
            {
                // In dynamic mode the target site URL is an input property passed with true.
                method.AddInputProperty(ServiceObjectHelper.TargetSiteUrlProperty(), true);
            }
            else
            {
                // Otherwise a sub-site relative URL is offered, passed with false.
                method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl, false);
            }

            method.AddInputProperty(PropertyDefinitions.Id, true);
            // Both Id and ListItemIdWithoutInternalUse carry true. Name and Value, added below,
            // are the method's only two return properties.
            method.AddInputProperty(PropertyDefinitions.ListItemIdWithoutInternalUse, true);

            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Value);

            return method;
        }

        /// <summary>
        /// Declared internal static, so other code in the assembly can call it without a builder
        /// instance. It reads no instance state.
        /// </summary>
        internal static Method CreateAddContentTypesMethod()
        {
            var method = new Method("AddContentTypes")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Resources.label_AddContentTypes
                }
            };

            // In dynamic mode this method gets a method parameter through MethodParameters.Create,
            // not an input property as in GetListItemFieldValuesById, so the site URL reaches this
            // method as a parameter.
            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            else
            {
                // The non-dynamic branch matches the one in GetListItemFieldValuesById.
                method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl, false);
            }

            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            // No return properties are added to this method.
            method.AddInputProperty(PropertyDefinitions.ContentTypes, true);

            return method;
        }

        /// <summary>
        /// Adds return property names, not definition objects, in a fixed order chosen by
        /// method.Type. For Create or Update it adds Id, Title and Name, the six names of the first
        /// block, then EntityTypeName, RelativeUrl, Url and DefaultContentTypeId, which makes 13.
        /// List adds 27 more for 40, and Read adds six beyond that for 46. Delete or Execute would
        /// get only the seven unconditional names, but no factory of those types calls it.
        /// </summary>
        private void AddReturnPropertyiesForMethod(Method method)
        {
            method.ReturnProperties.Add(PropertyDefinitions.Id.Name);
            method.ReturnProperties.Add(PropertyDefinitions.Title.Name);
            method.ReturnProperties.Add(PropertyDefinitions.Name.Name);

            // This block covers all four types the calling factories pass in.
            if (method.Type == MethodType.List || method.Type == MethodType.Read
                || method.Type == MethodType.Create || method.Type == MethodType.Update)
            {
                method.ReturnProperties.Add(PropertyDefinitions.SubSiteRelativeUrl.Name);
                method.ReturnProperties.Add(PropertyDefinitions.Description.Name);
                method.ReturnProperties.Add(PropertyDefinitions.ListTemplate.Name);
                method.ReturnProperties.Add(PropertyDefinitions.ListTemplateId.Name);
                method.ReturnProperties.Add(PropertyDefinitions.BaseType.Name);
                method.ReturnProperties.Add(PropertyDefinitions.ListBaseTypeId.Name);
            }

            // Added for every type, so they follow the first block for Create, Update, List and
            // Read methods.
            method.ReturnProperties.Add(PropertyDefinitions.EntityTypeName.Name);
            method.ReturnProperties.Add(PropertyDefinitions.RelativeUrl.Name);
            method.ReturnProperties.Add(PropertyDefinitions.Url.Name);
            method.ReturnProperties.Add(PropertyDefinitions.DefaultContentTypeId.Name);

            // The 27 detail names are limited to List and Read; Create and Update methods stop at
            // 13.
            if (method.Type == MethodType.List || method.Type == MethodType.Read)
            {
                method.ReturnProperties.Add(PropertyDefinitions.AllowContentTypes.Name);
                method.ReturnProperties.Add(PropertyDefinitions.ContentTypesEnabled.Name);
                method.ReturnProperties.Add(PropertyDefinitions.Created.Name);
                method.ReturnProperties.Add(PropertyDefinitions.DefaultContentApprovalWorkflowId.Name);
                method.ReturnProperties.Add(PropertyDefinitions.DefaultDisplayFormUrl.Name);
                method.ReturnProperties.Add(PropertyDefinitions.DefaultEditFormUrl.Name);
                method.ReturnProperties.Add(PropertyDefinitions.DefaultNewFormUrl.Name);
                method.ReturnProperties.Add(PropertyDefinitions.DocumentTemplateUrl.Name);
                method.ReturnProperties.Add(PropertyDefinitions.DraftVersionVisibility.Name);
                method.ReturnProperties.Add(PropertyDefinitions.AttachmentsEnabled.Name);
                method.ReturnProperties.Add(PropertyDefinitions.FolderCreationEnabled.Name);
                method.ReturnProperties.Add(PropertyDefinitions.ModerationEnabled.Name);
                method.ReturnProperties.Add(PropertyDefinitions.VersioningEnabled.Name);
                method.ReturnProperties.Add(PropertyDefinitions.HasExternalDataSource.Name);
                method.ReturnProperties.Add(PropertyDefinitions.Hidden.Name);
                method.ReturnProperties.Add(PropertyDefinitions.IsApplicationList.Name);
                method.ReturnProperties.Add(PropertyDefinitions.IsCatalog.Name);
                method.ReturnProperties.Add(PropertyDefinitions.ItemCount.Name);
                method.ReturnProperties.Add(PropertyDefinitions.LastItemDeletedDate.Name);
                method.ReturnProperties.Add(PropertyDefinitions.LastItemModifiedDate.Name);
                method.ReturnProperties.Add(PropertyDefinitions.MultipleDataList.Name);
                method.ReturnProperties.Add(PropertyDefinitions.NoCrawlEnabled.Name);
                method.ReturnProperties.Add(PropertyDefinitions.OnQuickLaunch.Name);
                method.ReturnProperties.Add(PropertyDefinitions.ParentWebUrl.Name);
                method.ReturnProperties.Add(PropertyDefinitions.RootFolderName.Name);
                method.ReturnProperties.Add(PropertyDefinitions.TemplateFeatureId.Name);
                method.ReturnProperties.Add(PropertyDefinitions.IsListSupported.Name);
            }

            // List and Read return sets differ only by these six names.
            if (method.Type == MethodType.Read)
            {
                method.ReturnProperties.Add(PropertyDefinitions.Fields.Name);
                method.ReturnProperties.Add(PropertyDefinitions.ParentWebTitle.Name);
                method.ReturnProperties.Add(PropertyDefinitions.SchemaXml.Name);
                method.ReturnProperties.Add(PropertyDefinitions.ServerRelativeUrl.Name);
                method.ReturnProperties.Add(PropertyDefinitions.Views.Name);
                method.ReturnProperties.Add(PropertyDefinitions.WorkflowAssociationIds.Name);
            }
        }
    }
}
