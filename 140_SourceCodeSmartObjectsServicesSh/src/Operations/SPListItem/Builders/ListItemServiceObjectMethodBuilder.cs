/*
 * Builds the SmartObject method definitions for one SharePoint list: single-item reads, list
 * queries, create, update and delete, recycle and restore, copy and move, time zone, item
 * permissions, and approval when moderation is on. The constructor captures the list's field
 * properties, the list and its base template number. Every instance builder draws its inputs and
 * returns from those fields. GetIdentifierField picks the key field and GetMethodDisplayName picks
 * a list or calendar label, both by method name and template. The public static helpers take the
 * field list as an argument, so they work without an instance; CreateCreateListItemMethod and
 * CreateUpdateListItemMethod reuse the input-property helpers with a null content type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Parameters;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using ListTemplateType = Microsoft.SharePoint.Client.ListTemplateType;
using p = SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders
{
    /// <summary>
    /// Stateless after construction apart from the three fields, so each Create call returns
    /// freshly built Method objects and can be repeated.
    /// </summary>
    internal class ListItemServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        /// <summary>
        /// Per-field properties of the list; every input and return property comes from here, and
        /// name lookups such as "ID", "Title", "Folder" and "LinkToItem" search this list, so
        /// GetIdentifierField throws when its key field is absent or appears twice.
        /// </summary>
        private IList<Property> _fieldServiceProperties;
        private IK2List _k2List;
        /// <summary>
        /// List base template number; compared with ListTemplateType.Events to choose calendar
        /// labels and the "GetListItemmByTitle" name, and with ListTemplateType.ExternalList to
        /// switch the key field to BdcIdentity.
        /// </summary>
        private int _baseTemplate;

        internal ListItemServiceObjectMethodBuilder(IList<Property> fieldServiceProperties, IK2List k2List)
        {
            _fieldServiceProperties = fieldServiceProperties;
            _k2List = k2List;
            // Read once here so later builders do not query the list again; k2List is dereferenced
            // immediately, so a null list throws at construction.
            _baseTemplate = k2List.GetProperty<int>(SharePointList.BaseTemplate);
        }

        /// <summary>
        /// The order of the returned list is the order of additions below; only the two Title reads
        /// and ApproveContent depend on the list, and every other method is added for every list.
        /// </summary>
        public IList<Method> Create()
        {
            // The four reads differ only in the key field GetIdentifierField derives from the name
            // and in whether "_Value" fields are returned.
            var methodsList = new List<Method>
            {
                CreateGetListItemMethod("GetListItem", true),
                CreateGetListItemMethod("GetListItemByName", true),
                CreateGetListItemMethod("GetListItemByIdWithoutLookupValues", false),
                CreateGetListItemMethod("GetListItemByNameWithoutLookupValues", false),
            };

            // SingleOrDefault yields null when no Title field exists, which skips both title
            // reads, and throws InvalidOperationException when two fields match "Title" ignoring
            // case.
            Property titleProperty = _fieldServiceProperties.SingleOrDefault(prop => prop.Name.Equals("Title", StringComparison.OrdinalIgnoreCase));
            if (titleProperty != null)
            {
                // Calendar lists get the name "GetListItemmByTitle"; the switches in
                // GetMethodDisplayName and GetIdentifierField list both names, so renaming either
                // means updating those case labels too.
                if (_baseTemplate == (int)ListTemplateType.Events)
                {
                    methodsList.Add(CreateGetListItemMethod("GetListItemmByTitle", true));
                }
                else
                {
                    methodsList.Add(CreateGetListItemMethod("GetListItemByTitle", true));
                }

                // The without-lookup-values title read keeps one name for every template.
                methodsList.Add(CreateGetListItemMethod("GetListItemByTitleWithoutLookupValues", false));
            }

            // From here on methods are appended unconditionally, in this fixed order.
            methodsList.Add(CreateGetListItemsMethod());
            methodsList.Add(CreateGetListItemsWithMethodOptionsMethod());
            methodsList.Add(CreateGetListItemsForLookupMethod());
            methodsList.Add(CreateGetListItemsWithoutLookupValuesMethod());
            methodsList.Add(CreateGetPermissionOnListItemByIdMethod());
            methodsList.Add(CreateCreateListItemMethod());
            methodsList.Add(CreateUpdateListItemMethod());
            methodsList.Add(CreateDeleteListItemMethod());
            methodsList.Add(CreateRecycleListItemMethod());
            methodsList.Add(CreateRestoreListItemMethod());
            methodsList.Add(CreateCopyListItemMethod());
            methodsList.Add(CreateCopyListItemFromMethod());
            methodsList.Add(CreateMoveListItemMethod());
            methodsList.Add(CreateMoveListItemFromMethod());
            methodsList.Add(CreateGetSharePointTimeZoneMethod());
            methodsList.Add(CreateAddGroupOrUserPermissionToListItemByIdMethod());
            methodsList.Add(CreateRemoveGroupOrUserPermissionFromListItemByIdMethod());
            methodsList.Add(CreateStopInheritingPermissionOnListItemByIdMethod());
            methodsList.Add(CreateDeleteUniquePermissionFromListItemByIdMethod());
            methodsList.Add(CreateGetListItemsByViewMethod());
            methodsList.Add(CreateRenderListFormDataForLookupsMethod());

            // ApproveContent is added only when the list's EnableModeration property reads true.
            if (_k2List.GetProperty<bool>(SharePointList.EnableModeration))
            {
                methodsList.Add(CreateApproveContentMethod());
            }

            return methodsList;
        }

        /// <summary>
        /// Builds a Read method keyed by the field chosen from methodName, with IgnoreMissingItem,
        /// an optional Folder input, the field return set and the SharePoint time zone.
        /// </summary>
        private Method CreateGetListItemMethod(string methodName, bool includeLookupValues)
        {
            var method = new Method(methodName)
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName(methodName)
                }
            };

            method.AddDynamicParameters();
            // Example: "GetListItemByName" resolves to the LinkFilename field, "GetListItem" to
            // ID; on an external list every name resolves to BdcIdentity.
            method.AddInputProperty(GetIdentifierField(methodName));
            // Added with false as the second argument, the same flag used for secondary inputs
            // such as Folder throughout this class.
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingItem, false);

            // Only the name and title variants take a Folder input; the two ID-based reads never
            // do. The name comparison is ordinal and case-sensitive, and nothing is added when the
            // list has no Folder field.
            if (!methodName.Equals("GetListItem") && !methodName.Equals("GetListItemByIdWithoutLookupValues") &&
                _fieldServiceProperties.GetPropertyByName("Folder") != null)
            {
                method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("Folder"), false);
            }

            // With includeLookupValues false the "_Value" companion fields are left out;
            // FileLeafRef is left out either way.
            method.AddReturnProperties(GetReturnProperties(includeLookupValues));
            method.AddReturnProperty(PropertyDefinitions.SharePointTimeZone);

            return method;
        }

        /// <summary>
        /// List method with RowLimit and Recursive inputs, the filtered field inputs from
        /// GetListMethodInputFields, and all returns including lookup values.
        /// </summary>
        private Method CreateGetListItemsMethod()
        {
            var method = new Method("GetListItems")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("GetListItems")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.RowLimit, false);
            method.AddInputProperty(PropertyDefinitions.Recursive, false);
            method.AddInputProperties(GetListMethodInputFields());
            method.AddReturnProperties(GetReturnProperties(true));

            return method;
        }

        /// <summary>
        /// Same inputs and returns as GetListItems; only the method name and its label differ.
        /// </summary>
        private Method CreateGetListItemsWithMethodOptionsMethod()
        {
            var method = new Method("GetListItemsWithMethodOptions")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("GetListItemsWithMethodOptions")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.RowLimit, false);
            method.AddInputProperty(PropertyDefinitions.Recursive, false);
            method.AddInputProperties(GetListMethodInputFields());
            method.AddReturnProperties(GetReturnProperties(true));

            return method;
        }

        /// <summary>
        /// Unlike GetListItems, no RowLimit or Recursive input is added, and the returns drop
        /// "_Value" fields.
        /// </summary>
        private Method CreateGetListItemsWithoutLookupValuesMethod()
        {
            var method = new Method("GetListItemsWithoutLookupValues")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("GetListItemsWithoutLookupValues")
                }
            };

            method.AddDynamicParameters();
            // ContentType is added here with the other filter fields and removed right after, so
            // the removal must stay after this call.
            method.AddInputProperties(GetListMethodInputFields());

            //Cannot query by Content Type
            method.InputProperties.Remove("ContentType");

            method.AddReturnProperties(GetReturnProperties(false));

            return method;
        }

        /// <summary>
        /// Returns just the key field and the looked-up display value for the column named in
        /// LookupDisplayColumn.
        /// </summary>
        private Method CreateGetListItemsForLookupMethod()
        {
            var method = new Method("GetListItemsForLookup")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("GetListItemsForLookup")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.LookupDisplayColumn);
            // An empty name falls to the default case of GetIdentifierField, giving ID, or
            // BdcIdentity on an external list.
            method.AddReturnProperty(GetIdentifierField(string.Empty));
            method.AddReturnProperty(PropertyDefinitions.LookupDisplayColumnValue);

            return method;
        }

        /// <summary>
        /// Takes a view title as its only fixed input and returns every field with lookup values.
        /// </summary>
        private Method CreateGetListItemsByViewMethod()
        {
            var method = new Method("GetListItemsByView")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("GetListItemsByView")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.ViewTitle);
            method.AddReturnProperties(GetReturnProperties(true));

            return method;
        }

        /// <summary>
        /// Internal rather than private, so other code in the assembly can build this method on its
        /// own as well as through Create.
        /// </summary>
        internal Method CreateRenderListFormDataForLookupsMethod()
        {
            var method = new Method("RenderListFormDataForLookups")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("RenderListFormDataForLookups")
                }
            };

            method.AddDynamicParameters();
            // "GetListItem" also hits the default identifier case, so this input is the same ID or
            // BdcIdentity field as the return below.
            method.AddInputProperty(GetIdentifierField("GetListItem"));
            // These three are added as method parameters, not input properties.
            method.AddParameter(ParameterDefinitions.FieldInternalName);
            method.AddParameter(ParameterDefinitions.FormType);
            method.AddParameter(ParameterDefinitions.FormId);
            method.AddReturnProperty(GetIdentifierField(string.Empty));
            method.AddReturnProperty(PropertyDefinitions.LookupDisplayColumnValue);

            return method;
        }

        /// <summary>
        /// Create method whose inputs come from the static GetInputProperties with no content type,
        /// and whose required set is drawn from those inputs.
        /// </summary>
        private Method CreateCreateListItemMethod()
        {
            var method = new Method("CreateListItem")
            {
                Type = MethodType.Create,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("CreateListItem")
                }
            };

            // ContentTypeName is attached as a service property of the method, not as an input.
            method.AddServiceProperty(ServicePropertyDefinitions.ContentTypeName);

            // Materialized once so the same list serves as the inputs and as the source for the
            // required set.
            IList<Property> properties = GetInputProperties(_fieldServiceProperties, _k2List, null).ToList();
            method.AddInputProperties(properties);
            method.AddDynamicParameters();
            // Required properties are filtered from the inputs, so a required field removed by
            // GetInputProperties (read-only, hidden or service-defined) is never required here.
            // GetRequiredProperties casts metadata entries directly, so each input needs non-null
            // "required", "readonly" and "hidden" booleans.
            method.AddRequiredProperties(GetRequiredProperties(properties));
            // "CreateListItem" is not a case in GetIdentifierField, so it resolves to ID, or
            // BdcIdentity on an external list.
            method.AddReturnProperty(GetIdentifierField("CreateListItem"));
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("LinkToItem"));

            return method;
        }

        /// <summary>
        /// Update method keyed by the identifier, with updatable fields as inputs and no required
        /// set, unlike create.
        /// </summary>
        private Method CreateUpdateListItemMethod()
        {
            var method = new Method("UpdateListItem")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("UpdateListItem")
                }
            };

            method.AddServiceProperty(ServicePropertyDefinitions.ContentTypeName);
            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField("CreateListItem"));
            // With a null content type GetInputPropertiesForUpdates drops every service-defined
            // field including Folder, whereas create keeps Folder when folder creation is enabled.
            method.AddInputProperties(GetInputPropertiesForUpdates(_fieldServiceProperties, _k2List, null));
            method.AddReturnProperty(GetIdentifierField("CreateListItem"));
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("LinkToItem"));

            return method;
        }

        /// <summary>
        /// Delete takes only the key and IgnoreMissingItem and declares no return properties.
        /// </summary>
        private Method CreateDeleteListItemMethod()
        {
            var method = new Method("DeleteListItem")
            {
                Type = MethodType.Delete,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("DeleteListItem")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField(string.Empty));
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingItem, false);

            return method;
        }

        /// <summary>
        /// Recycle returns RecycleBinItemId, which RestoreListItem takes as its only fixed input.
        /// </summary>
        private Method CreateRecycleListItemMethod()
        {
            var method = new Method("RecycleListItem")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("RecycleListItem")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField(string.Empty));
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingItem, false);
            method.AddReturnProperty(PropertyDefinitions.RecycleBinItemId);

            return method;
        }

        private Method CreateRestoreListItemMethod()
        {
            var method = new Method("RestoreListItem")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("RestoreListItem")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.RecycleBinItemId);

            return method;
        }

        /// <summary>
        /// Approval method built by scanning the fields for ID and the two moderation fields; it
        /// returns the key and LinkToItem.
        /// </summary>
        private Method CreateApproveContentMethod()
        {
            var method = new Method("ApproveContent")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = p.Resources.label_ApproveContent
                }
            };

            foreach (Property property in _fieldServiceProperties)
            {
                // The outer test ignores case, but the inner test is ordinal, so only exactly "ID"
                // and "_ModerationStatus" take the first branch; "_ModerationComments", or any
                // other casing that passed the outer test, is added with the false flag.
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_ModerationComments", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_ModerationStatus", StringComparison.OrdinalIgnoreCase))
                {
                    if (property.Name.Equals("ID") || property.Name.Equals("_ModerationStatus"))
                    {
                        method.AddInputProperty(property);
                    }
                    else
                    {
                        method.AddInputProperty(property, false);
                    }
                }
            }

            // The returned key goes through GetIdentifierField, so on an external list it is
            // BdcIdentity even though the input above is the ID field.
            method.AddReturnProperty(GetIdentifierField(string.Empty));
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("LinkToItem"));

            return method;
        }

        /// <summary>
        /// Copy takes the source key, destination site URL and list title, plus a destination
        /// folder path flagged false, and returns the key and LinkToItem.
        /// </summary>
        private Method CreateCopyListItemMethod()
        {
            var method = new Method("CopyListItem")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("CopyListItem")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField(string.Empty));
            method.AddInputProperty(PropertyDefinitions.DestinationSiteUrl);
            method.AddInputProperty(PropertyDefinitions.DestinationListTitle);
            method.AddInputProperty(PropertyDefinitions.DestinationFolderPath, false);
            method.AddReturnProperty(GetIdentifierField(string.Empty));
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("LinkToItem"));

            return method;
        }

        /// <summary>
        /// Mirror of CopyListItem for the opposite direction: source site and list title instead of
        /// destination ones, with this list's own Folder field as the folder input.
        /// </summary>
        private Method CreateCopyListItemFromMethod()
        {
            var method = new Method("CopyListItemFrom")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("CopyListItemFrom")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField(string.Empty));
            method.AddInputProperty(PropertyDefinitions.SourceSiteUrl);
            method.AddInputProperty(PropertyDefinitions.SourceListTitle);
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("Folder"), false);
            method.AddReturnProperty(GetIdentifierField(string.Empty));
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("LinkToItem"));

            return method;
        }

        /// <summary>
        /// Same inputs and returns as CopyListItem; only the name and label differ.
        /// </summary>
        private Method CreateMoveListItemMethod()
        {
            var method = new Method("MoveListItem")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("MoveListItem")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField(string.Empty));
            method.AddInputProperty(PropertyDefinitions.DestinationSiteUrl);
            method.AddInputProperty(PropertyDefinitions.DestinationListTitle);
            method.AddInputProperty(PropertyDefinitions.DestinationFolderPath, false);
            method.AddReturnProperty(GetIdentifierField(string.Empty));
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("LinkToItem"));

            return method;
        }

        /// <summary>
        /// Same inputs and returns as CopyListItemFrom; only the name and label differ.
        /// </summary>
        private Method CreateMoveListItemFromMethod()
        {
            var method = new Method("MoveListItemFrom")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = GetMethodDisplayName("MoveListItemFrom")
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField(string.Empty));
            method.AddInputProperty(PropertyDefinitions.SourceSiteUrl);
            method.AddInputProperty(PropertyDefinitions.SourceListTitle);
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("Folder"), false);
            method.AddReturnProperty(GetIdentifierField(string.Empty));
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("LinkToItem"));

            return method;
        }

        /// <summary>
        /// The label is read straight from resources, not through GetMethodDisplayName, so
        /// calendars get no separate label; the only return is the time zone.
        /// </summary>
        private Method CreateGetSharePointTimeZoneMethod()
        {
            var method = new Method("GetSharePointTimeZone")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = p.Resources.label_GetSharePointTimeZone
                }
            };

            method.AddDynamicParameters();
            method.AddReturnProperty(PropertyDefinitions.SharePointTimeZone);

            return method;
        }

        /// <summary>
        /// Grants a permission level to users or groups on the item picked by the key; the label
        /// comes straight from resources.
        /// </summary>
        private Method CreateAddGroupOrUserPermissionToListItemByIdMethod()
        {
            var method = new Method("AddGroupOrUserPermissionToListItemById")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = p.Resources.label_AddUserOrGroupPermissionToListItemtById
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField(string.Empty));
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups);
            method.AddInputProperty(PropertyDefinitions.PermissionLevel);
            return method;
        }

        /// <summary>
        /// Only the key and a UsersAndGroups input flagged false are taken; no permission level is
        /// involved.
        /// </summary>
        private Method CreateRemoveGroupOrUserPermissionFromListItemByIdMethod()
        {
            var method = new Method("RemoveGroupOrUserPermissionFromListItemById")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = p.Resources.label_RemoveGroupOrUserPermissionFromListItemById
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField(string.Empty));
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, false);
            return method;
        }

        /// <summary>
        /// Takes only the item key.
        /// </summary>
        private Method CreateStopInheritingPermissionOnListItemByIdMethod()
        {
            var method = new Method("StopInheritingPermissionOnListItemById")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = p.Resources.label_StopInheritingPermissionOnListItemById
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField(string.Empty));
            return method;
        }

        /// <summary>
        /// Takes only the item key, like StopInheritingPermissionOnListItemById.
        /// </summary>
        private Method CreateDeleteUniquePermissionFromListItemByIdMethod()
        {
            var method = new Method("DeleteUniquePermissionFromListItemById")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = p.Resources.label_DeleteUniquePermissionFromListItemById
                }
            };

            method.AddDynamicParameters();
            method.AddInputProperty(GetIdentifierField(string.Empty));
            return method;
        }

        /// <summary>
        /// The registered name is "GetPermissionsOnListItemById"; it returns one row per user or
        /// group with its permission level.
        /// </summary>
        private Method CreateGetPermissionOnListItemByIdMethod()
        {
            var method = new Method("GetPermissionsOnListItemById")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = p.Resources.label_GetPermissionsOnListItemById
                }
            };

            method.AddDynamicParameters();
            // Looks up "ID" by name directly instead of using GetIdentifierField, so external
            // lists also get ID here.
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("ID"));
            method.AddReturnProperty(PropertyDefinitions.UsersAndGroupsDisplay);
            method.AddReturnProperty(PropertyDefinitions.PermissionLevelDisplay);
            return method;
        }


        /// <summary>
        /// Filter inputs for the list queries, narrowed in three passes: content-type fields,
        /// excluded names and service-defined lookup, user and taxonomy fields, then
        /// service-defined "_Value" fields.
        /// </summary>
        private IEnumerable<Property> GetListMethodInputFields()
        {
            IEnumerable<Property> propertiesToInclude;

            // ContentType and ContentTypeId are dropped (ignoring case) only when content types
            // are enabled and the list has at least one; otherwise all fields go on to the next
            // pass.
            if (_k2List.GetProperty<bool>(SharePointList.ContentTypesEnabled) && _k2List.ContentTypes.Count > 0)
            {
                propertiesToInclude = _fieldServiceProperties.Where(fps => !StringComparer.OrdinalIgnoreCase.Equals(fps.Name, "ContentType") && !StringComparer.OrdinalIgnoreCase.Equals(fps.Name, "ContentTypeId"));
            }
            else
            {
                propertiesToInclude = _fieldServiceProperties;
            }

            // The (bool) cast needs every field to carry a non-null boolean "servicedefined"
            // entry, as unboxing null throws; a null "typeasstring" becomes empty so the Equals
            // calls cannot fail. Example: a service-defined field of type "User" is dropped, while
            // a "User" field not flagged service-defined stays.
            propertiesToInclude = propertiesToInclude.Select(property => new
            { property, serviceDefined = (bool)property.MetaData.ServiceProperties["servicedefined"] })
                .Select(t => new { t, typeAsString = t.property.MetaData.ServiceProperties["typeasstring"]?.ToString() ?? string.Empty })
                .Where(t => !(t.t.property.Name.Equals("LinkToItem")
                        || t.t.property.Name.Equals("FileLeafRef")
                        || t.t.property.Name.Equals("LinkToItem")
                        || (t.typeAsString.Equals("Lookup") && t.t.serviceDefined)
                        || (t.typeAsString.Equals("User") && t.t.serviceDefined)
                        || (t.typeAsString.Equals("TaxonomyFieldType") && t.t.serviceDefined)
                   ))
                .Select(t => t.t.property)
                .ToList();

            // Example: service-defined "Author_Value" is dropped (suffix checked ignoring case),
            // but "Price_Value" without the flag stays.
            propertiesToInclude = propertiesToInclude.Select(property => new { property, serviceDefined = (bool)property.MetaData.ServiceProperties["servicedefined"] })
                .Where(f => !(f.property.Name.EndsWith("_Value", StringComparison.OrdinalIgnoreCase) && f.serviceDefined))
                .Select(f => f.property)
                .ToList();
            // Both passes end in ToList, so the result is a materialized list and is not
            // re-filtered when enumerated again.
            return propertiesToInclude;
        }

        /// <summary>
        /// Returns a lazy filter over the field list, evaluated when AddReturnProperties enumerates
        /// it.
        /// </summary>
        private IEnumerable<Property> GetReturnProperties(bool includeLookupValues)
        {
            if (includeLookupValues)
            {
                // FileLeafRef is compared ignoring case and is the only field left out in this
                // case.
                return _fieldServiceProperties.Where(fsp => !StringComparer.OrdinalIgnoreCase.Equals(fsp.Name, "FileLeafRef"));
            }

            // Here every name ending "_Value" is also dropped, case-sensitive and whether or not
            // it is service-defined, unlike the service-defined-only rule in
            // GetListMethodInputFields.
            return _fieldServiceProperties
                .Where(fsp => !StringComparer.OrdinalIgnoreCase.Equals(fsp.Name, "FileLeafRef")
                           && !fsp.Name.EndsWith("_Value"));
        }

        /// <summary>
        /// Maps a method name to its resource label, choosing the calendar variant when the base
        /// template equals ListTemplateType.Events.
        /// </summary>
        private string GetMethodDisplayName(string methodName)
        {
            // Computed on every call from the field, so every label in one Create call uses the
            // same template.
            bool isCalendar = _baseTemplate.Equals((int)ListTemplateType.Events);

            switch (methodName)
            {
                case "GetListItem":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItemById;
                    }

                    return p.Resources.label_GetListItemById;
                case "GetListItemByIdWithoutLookupValues":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItemByIdWithoutLookupValues;
                    }

                    return p.Resources.label_GetListItemByIdWithoutValues;
                case "GetListItemsByView":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItemsByView;
                    }

                    return p.Resources.label_GetListItemsByView;
                case "GetListItemByNameWithoutLookupValues":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItemByNameWithoutLookupValues;
                    }

                    return p.Resources.label_GetListItemByNameWithoutValues;
                case "GetListItemByTitleWithoutLookupValues":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItemByTitleWithoutLookupValues;
                    }

                    return p.Resources.label_GetListItemByTitleWithoutValues;
                case "GetListItemsWithoutLookupValues":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItemsWithoutLookupValues;
                    }

                    return p.Resources.label_GetListItemsWithoutLookupValues;
                // Both title-read names share one label pair, so the calendar-only name still gets
                // the calendar title label.
                case "GetListItemmByTitle":
                case "GetListItemByTitle":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItemByTitle;
                    }

                    return p.Resources.label_GetListItemByTitle;
                case "GetListItemByName":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItemByName;
                    }

                    return p.Resources.label_GetListItemByName;
                case "GetListItemsWithMethodOptions":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItemsWithMethodOptions;
                    }

                    return p.Resources.label_GetListItemsWithMethodOptions;
                case "GetListItems":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItems;
                    }

                    return p.Resources.label_GetListItems;
                // This label is built by joining two resource strings, so its wording depends on
                // both.
                case "GetListItemsForLookup":
                    if (isCalendar)
                    {
                        return p.Resources.label_GetCalendarItems + p.Resources.label_ForLookups;
                    }

                    return p.Resources.label_GetListItems + p.Resources.label_ForLookups;
                case "CreateListItem":
                    if (isCalendar)
                    {
                        return p.Resources.label_CreateCalendarItem;
                    }

                    return p.Resources.label_CreateListItem;
                case "UpdateListItem":
                    if (isCalendar)
                    {
                        return p.Resources.label_UpdateCalendarItem;
                    }

                    return p.Resources.label_UpdateListItem;
                case "DeleteListItem":
                    if (isCalendar)
                    {
                        return p.Resources.label_DeleteCalendarItem;
                    }

                    return p.Resources.label_DeleteListItem;
                case "RecycleListItem":
                    if (isCalendar)
                    {
                        return p.Resources.label_RecycleCalendarItem;
                    }

                    return p.Resources.label_RecycleListItem;
                case "RestoreListItem":
                    if (isCalendar)
                    {
                        return p.Resources.label_RestoreRecycleBinCalendarItem;
                    }

                    return p.Resources.label_RestoreRecycleBinListItem;
                case "CopyListItem":
                    if (isCalendar)
                    {
                        return p.Resources.label_CopyCalendarItem;
                    }

                    return p.Resources.label_CopyListItem;
                case "CopyListItemFrom":
                    if (isCalendar)
                    {
                        return p.Resources.label_CopyCalendarItemFrom;
                    }

                    return p.Resources.label_CopyListItemFrom;
                case "MoveListItem":
                    if (isCalendar)
                    {
                        return p.Resources.label_MoveCalendarItem;
                    }

                    return p.Resources.label_MoveListItem;
                case "MoveListItemFrom":
                    if (isCalendar)
                    {
                        return p.Resources.label_MoveCalendarItemFrom;
                    }

                    return p.Resources.label_MoveListItemFrom;
                case "RenderListFormDataForLookups":
                    if (isCalendar)
                    {
                        return p.Resources.label_RenderCalendarFormDataForLookups;
                    }

                    return p.Resources.label_RenderListFormDataForLookups;
                // Any name without a case, including the time zone, permission and approval
                // methods, gets an empty string; those builders set their labels from resources
                // themselves.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Picks the key field: BdcIdentity for external lists, else Title or LinkFilename by
        /// method name, else ID.
        /// </summary>
        private Property GetIdentifierField(string methodName)
        {
            if (_baseTemplate.Equals((int)ListTemplateType.ExternalList))
            {
                // The name match here is case-sensitive, and Single throws when BdcIdentity is
                // absent or appears twice.
                return _fieldServiceProperties.Single(prop => prop.Name.Equals("BdcIdentity"));
            }

            string identifierFieldInternalName;
            switch (methodName)
            {
                // The three title-based names, including the calendar-only spelling, share the
                // Title key.
                case "GetListItemmByTitle":
                case "GetListItemByTitle":
                case "GetListItemByTitleWithoutLookupValues":
                    identifierFieldInternalName = "Title";
                    break;
                // Both name-based reads key on LinkFilename.
                case "GetListItemByName":
                case "GetListItemByNameWithoutLookupValues":
                    identifierFieldInternalName = "LinkFilename";
                    break;
                // Empty names and any other name, such as "GetListItem" or "CreateListItem", fall
                // here and use ID.
                default:
                    identifierFieldInternalName = "ID";
                    break;
            }

            // Unlike the external-list branch, this match ignores case; Single still throws
            // InvalidOperationException if no field or several fields match.
            return _fieldServiceProperties.Single(prop => prop.Name.Equals(identifierFieldInternalName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Creates the delete all versions method.
        /// </summary>
        /// <param name="fieldServiceProperties">The list of available service properties</param>
        /// <returns></returns>
        public static Method CreateDeleteAllVersionsMethod(IList<Property> fieldServiceProperties)
        {
            var method = new Method("DeleteAllVersions")
            {
                Type = MethodType.Delete,
                MetaData =
                {
                    DisplayName = p.Resources.label_DeleteAllVersions
                }
            };

            // LinkFilename becomes a plain input and Folder an input flagged false; a list with
            // neither field yields a method with no inputs.
            foreach (Property property in fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }

            return method;
        }

        /// <summary>
        /// Creates the restore item version method.
        /// </summary>
        /// <param name="fieldServiceProperties">The available list service properties.</param>
        /// <returns></returns>
        public static Method CreateRestoreVersionMethod(IList<Property> fieldServiceProperties)
        {
            // The type and label are assigned one after another instead of in an initializer,
            // which has the same result.
            var method = new Method("RestoreVersion");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = p.Resources.label_RestoreVersion;

            // LinkFilename and _UIVersionString are plain inputs and Folder is flagged false, the
            // same selection DeleteVersion and UnpublishVersion use.
            foreach (Property property in fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }

            return method;
        }

        /// <summary>
        /// Creates the delete verison method.
        /// </summary>
        /// <param name="fieldServiceProperties">The service fields available.</param>
        /// <returns></returns>
        public static Method CreateDeleteVersionMethod(IList<Property> fieldServiceProperties)
        {
            var method = new Method("DeleteVersion")
            {
                Type = MethodType.Delete,
                MetaData =
                {
                    DisplayName = p.Resources.label_DeleteVersion
                }
            };

            // Same selection as RestoreVersion: both LinkFilename and _UIVersionString are plain
            // inputs, with Folder flagged false.
            foreach (Property property in fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }

            return method;
        }

        /// <summary>
        /// Creates the get version method.
        /// </summary>
        /// <param name="fieldServiceProperties">The service fields available.</param>
        /// <returns></returns>
        public static Method CreateGetVersionMethod(IList<Property> fieldServiceProperties)
        {
            Method method = new Method("GetVersion");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = p.Resources.label_GetVersion;

            // Two separate if statements rather than else-if, so ID and _UIVersionString each land
            // in both the inputs and the returns.
            foreach (Property property in fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property);
                }

                // Six names form the return set, matched ignoring case; any the list lacks are
                // simply not added.
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase) ||
                property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase) ||
                property.Name.Equals("Modified", StringComparison.OrdinalIgnoreCase) ||
                property.Name.Equals("Editor", StringComparison.OrdinalIgnoreCase) ||
                property.Name.Equals("Editor_Value", StringComparison.OrdinalIgnoreCase) ||
                property.Name.Equals("_CheckinComment", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }

            return method;
        }

        /// <summary>
        /// Creates the get all versions method.
        /// </summary>
        /// <param name="fieldServiceProperties">The list of available service properties.</param>
        /// <returns></returns>
        public static Method CreateGetVersionsMethod(IList<Property> fieldServiceProperties)
        {
            var method = new Method("GetVersions")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = p.Resources.label_GetVersions
                }
            };

            // Only ID is an input here; the return set is the same six names used by GetVersion.
            foreach (Property property in fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property);
                }

                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("Modified", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("Editor", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("Editor_Value", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_CheckinComment", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }

            return method;
        }

        /// <summary>
        /// Creates the delete minor versions method.
        /// </summary>
        /// <param name="fieldServiceProperties">The available list service properties.</param>
        /// <returns></returns>
        public static Method CreateDeleteMinorVersionsMethod(IList<Property> fieldServiceProperties)
        {
            var method = new Method("DeleteMinorVersions")
            {
                Type = MethodType.Delete,
                MetaData =
                {
                    DisplayName = p.Resources.label_DeleteMinorVersions
                }
            };

            // Same selection as DeleteAllVersions: LinkFilename plain, Folder flagged false.
            foreach (Property property in fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }

            return method;
        }

        /// <summary>
        /// Creates the unpublish version method.
        /// </summary>
        /// <param name="fieldServiceProperties">The available list service properties.</param>
        /// <returns></returns>
        public static Method CreateUnpublishVersionMethod(IList<Property> fieldServiceProperties)
        {
            var method = new Method("UnpublishVersion")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = p.Resources.label_UnpublishVersion
                }
            };

            // Same selection as RestoreVersion and DeleteVersion.
            foreach (Property property in fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }

            return method;
        }

        /// <summary>
        /// Gets the input properties.
        /// </summary>
        /// <param name="fieldServiceProperties">The field service properties.</param>
        /// <param name="k2List">The k2 list.</param>
        /// <param name="k2ContentType">Type of the k2 content.</param>
        /// <returns></returns>
        public static IEnumerable<Property> GetInputProperties(IEnumerable<Property> fieldServiceProperties, IK2List k2List, IK2ContentType k2ContentType)
        {
            // Drops read-only fields, the fixed names ID, LinkToItem, FileLeafRef, Attachments and
            // ContentTypeId (matched case-sensitively), and hidden fields except RecurrenceData;
            // missing "readonly" or "hidden" entries fall back to false. Example: a hidden
            // RecurrenceData stays, a hidden "Notes" field goes.
            IList<Property> propertiesToInclude = fieldServiceProperties.Select(property => new { property, readOnly = property.MetaData.ServiceProperties.GetServicePropertyValue("readonly", false) })
                                    .Select(f => new { f, hidden = f.property.MetaData.ServiceProperties.GetServicePropertyValue("hidden", false) })
                                    .Where(f => !f.f.readOnly
                                                && !f.f.property.Name.Equals("ID")
                                                && !f.f.property.Name.Equals("LinkToItem")
                                                && !f.f.property.Name.Equals("FileLeafRef")
                                                && !f.f.property.Name.Equals("Attachments")
                                                && !f.f.property.Name.Equals("ContentTypeId")
                                                && (!f.hidden || f.f.property.Name.Equals("RecurrenceData")))
                                    .Select(f => f.f.property)
                                    .ToList();
            // With a content type, the list is narrowed further by the extension filter for that
            // content type.
            if (k2ContentType != null)
            {
                propertiesToInclude = propertiesToInclude.FilterNonContentTypeSpecificProperties(k2ContentType);
            }
            // Folder creation counts as enabled when the list flag is set, or when the root folder
            // has more subfolder names than the list has content types. Example: flag false, three
            // subfolders and two content types gives true.
            bool enableFolderCreation = k2List.GetProperty<bool>(SharePointList.EnableFolderCreation);

            if (!enableFolderCreation && k2List.RootFolder.SubFolderNames.Count > k2List.ContentTypes.Count)
            {
                enableFolderCreation = true;
            }

            // This block runs whenever no content type is given, as from CreateListItem, and
            // otherwise unless the content type's string id starts with the given prefix, ignoring
            // case.
            if (k2ContentType == null || !k2ContentType.GetProperty<string>(SharePointContentType.StringId).StartsWith("0x012004", StringComparison.OrdinalIgnoreCase))
            {
                if (enableFolderCreation)
                {
                    // Keeps only non-service-defined fields plus Folder.
                    propertiesToInclude =
                        propertiesToInclude.Select(property => new { property, serviceDefined = property.MetaData.ServiceProperties.GetServicePropertyValue("servicedefined", false) })
                            .Where(f => (!f.serviceDefined) || f.property.Name.Equals("Folder"))
                            .Select(f => f.property).ToList();
                    // If Folder was removed by the first filter, for example as read-only or
                    // hidden, it is added back from the unfiltered input list, bypassing those
                    // checks.
                    if (!propertiesToInclude.PropertyExists("Folder"))
                    {
                        propertiesToInclude.Add(fieldServiceProperties.GetPropertyByName("Folder"));
                    }
                }
                else
                {
                    // Without folder creation every service-defined field, Folder included, is
                    // removed.
                    propertiesToInclude =
                        propertiesToInclude.Select(property => new { property, serviceDefined = property.MetaData.ServiceProperties.GetServicePropertyValue("servicedefined", false) })
                            .Where(f => !f.serviceDefined)
                            .Select(f => f.property).ToList();
                }
            }

            var contentTypesEnabled = k2List.GetProperty<bool>(SharePointList.ContentTypesEnabled);

            // ContentType survives only when no content type is given and the list has content
            // types enabled; the name check is case-sensitive.
            if (k2ContentType != null || !contentTypesEnabled)
            {
                propertiesToInclude =
                    propertiesToInclude.Where(property => !property.Name.Equals("ContentType"))
                        .ToList();
            }

            return propertiesToInclude;
        }
        /// <summary>
        /// Gets the properties that are critical to the update action.
        /// </summary>
        /// <param name="fieldServiceProperties">The field service properties.</param>
        /// <param name="k2List">The k2 list.</param>
        /// <param name="k2ContentType">Type of the k2 content.</param>
        /// <returns></returns>
        public static IEnumerable<Property> GetInputPropertiesForUpdates(IList<Property> fieldServiceProperties, IK2List k2List, IK2ContentType k2ContentType)
        {
            // Same first-pass filter as GetInputProperties: read-only, the fixed names and hidden
            // fields other than RecurrenceData are dropped.
            IList<Property> propertiesToInclude = fieldServiceProperties.Select(property => new { property, readOnly = property.MetaData.ServiceProperties.GetServicePropertyValue("readonly", false) })
                                    .Select(f => new { f, hidden = f.property.MetaData.ServiceProperties.GetServicePropertyValue("hidden", false) })
                                    .Where(f => !f.f.readOnly
                                                && !f.f.property.Name.Equals("ID")
                                                && !f.f.property.Name.Equals("LinkToItem")
                                                && !f.f.property.Name.Equals("FileLeafRef")
                                                && !f.f.property.Name.Equals("Attachments")
                                                && !f.f.property.Name.Equals("ContentTypeId")
                                                && (!f.hidden || f.f.property.Name.Equals("RecurrenceData")))
                                    .Select(f => f.f.property)
                                    .ToList();

            if (k2ContentType != null)
            {
                propertiesToInclude = propertiesToInclude.FilterNonContentTypeSpecificProperties(k2ContentType);
            }

            // Unlike GetInputProperties there is no folder-creation rule: every service-defined
            // field, Folder included, is removed whenever this block runs.
            if (k2ContentType == null || !k2ContentType.GetProperty<string>(SharePointContentType.StringId).StartsWith("0x012004", StringComparison.OrdinalIgnoreCase))
            {
                propertiesToInclude =
                    propertiesToInclude.Select(property => new { property, serviceDefined = property.MetaData.ServiceProperties.GetServicePropertyValue("servicedefined", false) })
                        .Where(f => !f.serviceDefined)
                        .Select(f => f.property).ToList();
            }

            var contentTypesEnabled = k2List.GetProperty<bool>(SharePointList.ContentTypesEnabled);

            // Same ContentType rule as in GetInputProperties: kept only for list-level inputs on
            // lists with content types enabled.
            if (k2ContentType != null || !contentTypesEnabled)
            {
                propertiesToInclude =
                    propertiesToInclude.Where(property => !property.Name.Equals("ContentType"))
                        .ToList();
            }
            return propertiesToInclude;
        }

        /// <summary>
        /// Gets the required properties.
        /// </summary>
        /// <param name="fieldServiceProperties">The field service properties.</param>
        /// <returns></returns>
        public static IEnumerable<Property> GetRequiredProperties(IEnumerable<Property> fieldServiceProperties)
        {
            // The direct (bool) casts need non-null "required", "readonly" and "hidden" entries on
            // every property, unlike the fallback reads above. A property is kept when required,
            // writable and visible, and not FileLeafRef, "_value"-suffixed or
            // "(value)"-containing, all ignoring case. Example: required "Title" is kept, required
            // "Customer_Value" is dropped.
            return fieldServiceProperties.Select(property => new { property, required = (bool)property.MetaData.ServiceProperties["required"] })
                .Select(f => new { f, readOnly = (bool)f.property.MetaData.ServiceProperties["readonly"] })
                .Select(f => new { f, hidden = (bool)f.f.property.MetaData.ServiceProperties["hidden"] })
                .Where(f => f.f.f.required
                            && !f.f.readOnly
                            && !f.hidden
                            && !f.f.f.property.Name.Equals("FileLeafRef", StringComparison.OrdinalIgnoreCase)
                            && !f.f.f.property.Name.ToLowerInvariant().EndsWith("_value") && !f.f.f.property.Name.ToLowerInvariant().Contains("(value)"))
                .Select(f => f.f.f.property)
                .ToList();
        }
    }
}
