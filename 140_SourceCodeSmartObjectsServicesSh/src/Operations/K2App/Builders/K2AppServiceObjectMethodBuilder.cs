/*
 * Builds the fixed set of service-object method definitions for the app operations. Each one is a
 * ServiceSDK Method with a name, a MethodType, a display name taken from resources, and its input
 * and return properties. Create calls one private factory per method and gathers the results in a
 * new list, so each call yields fresh Method objects. Properties come from the shared
 * PropertyDefinitions catalogue through the AddInputProperty, AddReturnProperty and
 * AddManagementProperties extensions, so one definition such as ListId can serve many methods and
 * both directions. Two factories read SharePointService.Configuration.Dynamic while building, so
 * those methods take their shape from that setting at the moment Create runs.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using Method = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Builders
{
    /// <summary>
    /// Keeps no fields or state. Each factory builds its Method independently and reads nothing but
    /// resources, PropertyDefinitions and static configuration, so factories can be added or
    /// reordered without affecting one another. A new method needs both a factory here and an entry
    /// in the list returned by Create; a factory missing from that list is never exposed by this
    /// builder.
    /// </summary>
    internal class K2AppServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        /// <summary>
        /// Returns a new List with one Method from each of the 39 private factories, and calls
        /// every factory exactly once per call. Nothing here checks the name strings for
        /// duplicates, so each factory must pass a name that no other factory uses.
        /// </summary>
        public IList<Method> Create()
        {
            // The returned order is the order of this initializer, not the order of the factory
            // definitions below. For example, CreateOrUpdateK2TrackingSetting comes before
            // RemoveK2TrackingSetting here but after it further down.
            return new List<Method>
            {
                CreateRemoveAppMethod(),
                CreateGetSmartFormsDetailsMethod(),
                CreateManageVelvaDexettingsMethod(),
                CreateGetVelvaDexettingsMethod(),
                CreateSetListFormsUrlMethod(),
                CreateSetListFormsUrlFromXmlMethod(),
                CreateResetListFormsUrlMethod(),
                CreateGetK2FqnForSharePointUsersMethod(),
                CreateGetK2FqnForSharePointGroupsMethod(),
                CreateGetK2EmailsForSharePointUsersMethod(),
                CreateGetK2EmailsForSharePointGroupMembersMethod(),
                CreateGetListFormsUrlMethod(),
                CreateGetListRelationshipsForRefreshMethod(),
                CreateGetSPListServiceObjectXmlMethod(),
                CreateGetSPListSchemaHashMethod(),
                CreateManageK2ApplicationFormsMethod(),
                CreateGetUnsupportedContentTypesByListIdMethod(),
                CreateGetListUnsupportedFieldsMethod(),
                CreateGetContentTypesWithInvalidInputsMethod(),
                CreateIsFormsGenerationSupportedMethod(),
                CreateGetK2SettingsListByIdMethod(),
                CreateGetK2ForSharePointFormDetailsMethod(),
                CreateGetFormNamesForCurrentListMethod(),
                CreateGetSmartObjectNameMethod(),
                CreateGetSmartObjetMethodsDefinitionMethod(),
                CreateAddSiteCollRibbonUserCustomActionsMethod(),
                CreateGetK2TrackingSettingsMethod(),
                CreateGetK2TrackingSettingsForK2ServerMethod(),
                CreateGetK2ServerTrackingSettingsMethod(),
                CreateDeactivateSiteCollectionMethod(),
                CreateDeactivateSiteMethod(),
                CreateUploadK2WebPartsMethod(),
                CreateCreateOrUpdateK2TrackingSettingMethod(),
                CreateRemoveK2TrackingSettingMethod(),
                CreateCreateOrUpdateK2ServerTrackingSettingMethod(),
                CreateRemoveK2ServerTrackingSettingMethod(),
                CreateAddWebRibbonUserCustomActionsMethod(),
                CreateGetK2TrackingSettingMethod(),
                CreateGetK2ServerTrackingSettingMethod()                
            };
        }

        /// <summary>
        /// An Execute method whose only input of its own is AppProductId, given the true flag,
        /// added after the management properties. It declares no return properties.
        /// </summary>
        private Method CreateRemoveAppMethod()
        {
            // The string passed to the constructor is the method's exposed name, while the display
            // name is looked up separately from resources. Renaming one leaves the other
            // unchanged.
            var method = new Method("RemoveApp")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_RemoveApp
                }
            };

            // Called first in this factory and in every factory up to GetFormNamesForCurrentList.
            // The factories from GetSmartObjectName onward never call it.
            method.AddManagementProperties();
            // The second argument true marks the key input of most methods, such as ListId below.
            // What that flag enforces is decided inside AddInputProperty.
            method.AddInputProperty(PropertyDefinitions.AppProductId, true);

            return method;
        }

        /// <summary>
        /// A Read method keyed by the flagged ListId that returns one set of list facts.
        /// </summary>
        private Method CreateGetSmartFormsDetailsMethod()
        {
            var method = new Method("GetSmartFormsDetails")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetSmartFormsDetails
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);

            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.SharePointServerVersion);
            method.AddReturnProperty(PropertyDefinitions.ListBaseType);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentTypeName);
            // ListContentTypeId is a return property here, but SetListFormsUrl takes it as an
            // input, so the same definition works in both directions.
            method.AddReturnProperty(PropertyDefinitions.ListContentTypeId);
            method.AddReturnProperty(PropertyDefinitions.ListContentTypesEnabled);
            method.AddReturnProperty(PropertyDefinitions.ListAttachmentsEnabled);
            method.AddReturnProperty(PropertyDefinitions.ListEntityTypeName);
            method.AddReturnProperty(PropertyDefinitions.ListServerRelativeUrl);

            return method;
        }

        /// <summary>
        /// An Execute method that adds every settings input without the true flag and declares no
        /// return properties. GetVelvaDexettings reads the same settings back.
        /// </summary>
        private Method CreateManageVelvaDexettingsMethod()
        {
            var method = new Method("ManageVelvaDexettings")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_ManageVelvaDexettings
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.SmartFormsRuntimeUrl);
            method.AddInputProperty(PropertyDefinitions.SolutionDesigners);
            method.AddInputProperty(PropertyDefinitions.SolutionParticipants);
            method.AddInputProperty(PropertyDefinitions.SmartFormsRuntimeFieldName);
            method.AddInputProperty(PropertyDefinitions.SmartFormsDesignerFieldName);
            method.AddInputProperty(PropertyDefinitions.ApplicationFullControl);
            method.AddInputProperty(PropertyDefinitions.FormsBaseUrl);
            method.AddInputProperty(PropertyDefinitions.ApplicationVersion);
            method.AddInputProperty(PropertyDefinitions.SiteCollectionAutoActivate);

            return method;
        }

        /// <summary>
        /// A setting added to ManageVelvaDexettings but not here can be written through these two
        /// methods and never read back.
        /// </summary>
        private Method CreateGetVelvaDexettingsMethod()
        {
            var method = new Method("GetVelvaDexettings")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetVelvaDexettings
                }
            };

            method.AddManagementProperties();
            // SettingsListExists is an input here, while the settings come back as return
            // properties. The return set matches the inputs of ManageVelvaDexettings, apart
            // from order.
            method.AddInputProperty(PropertyDefinitions.SettingsListExists);
            method.AddReturnProperty(PropertyDefinitions.SmartFormsRuntimeUrl);
            method.AddReturnProperty(PropertyDefinitions.SolutionDesigners);
            method.AddReturnProperty(PropertyDefinitions.SolutionParticipants);
            method.AddReturnProperty(PropertyDefinitions.SmartFormsDesignerFieldName);
            method.AddReturnProperty(PropertyDefinitions.SmartFormsRuntimeFieldName);
            method.AddReturnProperty(PropertyDefinitions.ApplicationFullControl);
            method.AddReturnProperty(PropertyDefinitions.FormsBaseUrl);
            method.AddReturnProperty(PropertyDefinitions.ApplicationVersion);
            method.AddReturnProperty(PropertyDefinitions.SiteCollectionAutoActivate);

            return method;
        }

        /// <summary>
        /// An Execute method that takes the new, edit and display form URLs and an unflagged
        /// ListContentTypeId beside the flagged ListId. GetListFormsUrl returns the same three URL
        /// properties.
        /// </summary>
        private Method CreateSetListFormsUrlMethod()
        {
            var method = new Method("SetListFormsUrl")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_SetListFormsUrl
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);
            method.AddInputProperty(PropertyDefinitions.NewFormUrl);
            method.AddInputProperty(PropertyDefinitions.EditFormUrl);
            method.AddInputProperty(PropertyDefinitions.DisplayFormUrl);
            method.AddInputProperty(PropertyDefinitions.ListContentTypeId);

            return method;
        }

        /// <summary>
        /// Uses the same flagged ListId key as SetListFormsUrl, but the URLs arrive in a single
        /// FormsUrlXml input instead of three separate properties.
        /// </summary>
        private Method CreateSetListFormsUrlFromXmlMethod()
        {
            var method = new Method("SetListFormsUrlFromXml")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_SetListFormsUrlFromXml
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);
            method.AddInputProperty(PropertyDefinitions.FormsUrlXml);

            return method;
        }

        /// <summary>
        /// Takes only the flagged ListId and declares no return properties.
        /// </summary>
        private Method CreateResetListFormsUrlMethod()
        {
            var method = new Method("ResetListFormsUrl")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_ResetListFormsUrl
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);

            return method;
        }

        /// <summary>
        /// A List method that takes UserIds and HostServerConnectionString unflagged and K2Label
        /// flagged, and returns one K2FQN per row. The registered name writes FQN in capitals,
        /// unlike the factory name, and the display label comes from
        /// label_GetK2FQNForSharePointUser.
        /// </summary>
        private Method CreateGetK2FqnForSharePointUsersMethod()
        {
            var method = new Method("GetK2FQNForSharePointUsers")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetK2FQNForSharePointUser
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.UserIds);
            method.AddInputProperty(PropertyDefinitions.K2Label, true);
            method.AddInputProperty(PropertyDefinitions.HostServerConnectionString);
            method.AddReturnProperty(PropertyDefinitions.K2FQN);

            return method;
        }

        /// <summary>
        /// Matches GetK2FQNForSharePointUsers input for input, except that GroupIds replaces
        /// UserIds.
        /// </summary>
        private Method CreateGetK2FqnForSharePointGroupsMethod()
        {
            var method = new Method("GetK2FQNForSharePointGroups")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetK2FQNForSharePointGroup
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GroupIds);
            method.AddInputProperty(PropertyDefinitions.K2Label, true);
            method.AddInputProperty(PropertyDefinitions.HostServerConnectionString);
            method.AddReturnProperty(PropertyDefinitions.K2FQN);

            return method;
        }

        /// <summary>
        /// Mirrors the inputs of GetK2FQNForSharePointUsers; only the return changes, to K2Mail.
        /// The one-line MetaData initializer sets the display name the same way as the multi-line
        /// form elsewhere.
        /// </summary>
        private Method CreateGetK2EmailsForSharePointUsersMethod()
        {
            var method = new Method("GetK2EmailsForSharePointUsers")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Properties.Resources.label_GetK2EmailsForSharePointUsers }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.UserIds);
            method.AddInputProperty(PropertyDefinitions.K2Label, true);
            method.AddInputProperty(PropertyDefinitions.HostServerConnectionString);
            method.AddReturnProperty(PropertyDefinitions.K2Mail);

            return method;
        }

        /// <summary>
        /// Pairs GroupIds with the K2Mail return, combining the inputs of the FQN group method with
        /// the return of the user email method.
        /// </summary>
        private Method CreateGetK2EmailsForSharePointGroupMembersMethod()
        {
            var method = new Method("GetK2EmailsForSharePointGroupMembers")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Properties.Resources.label_GetK2EmailsForSharePointGroupMembers }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GroupIds);
            method.AddInputProperty(PropertyDefinitions.K2Label, true);
            method.AddInputProperty(PropertyDefinitions.HostServerConnectionString);
            method.AddReturnProperty(PropertyDefinitions.K2Mail);

            return method;
        }

        /// <summary>
        /// Typed MethodType.Execute even though it returns properties, unlike the Read getters
        /// keyed by ListId. The content type can be given by id or by name; both inputs are
        /// unflagged.
        /// </summary>
        private Method CreateGetListFormsUrlMethod()
        {
            var method = new Method("GetListFormsUrl")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetListFormsUrl
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);
            method.AddInputProperty(PropertyDefinitions.ListContentTypeId);
            method.AddInputProperty(PropertyDefinitions.ListContentTypeName);

            // These three URL returns match the inputs of SetListFormsUrl.
            // ListIsDefaultContentType is returned in addition.
            method.AddReturnProperty(PropertyDefinitions.NewFormUrl);
            method.AddReturnProperty(PropertyDefinitions.EditFormUrl);
            method.AddReturnProperty(PropertyDefinitions.DisplayFormUrl);
            method.AddReturnProperty(PropertyDefinitions.ListIsDefaultContentType);

            return method;
        }

        /// <summary>
        /// A List method keyed by the flagged ListId.
        /// </summary>
        private Method CreateGetListRelationshipsForRefreshMethod()
        {
            var method = new Method("GetListRelationshipsForRefresh")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetListRelationshipsForRefresh
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);

            method.AddReturnProperty(PropertyDefinitions.ListRelationshipType);
            // ListId is both the input and a per-row return here, so each row can carry a list id
            // of its own beside its ListRelationshipType and FieldInternalName.
            method.AddReturnProperty(PropertyDefinitions.ListId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.ListEntityTypeName);
            method.AddReturnProperty(PropertyDefinitions.ListServerRelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.ListParentWebUrl);
            method.AddReturnProperty(PropertyDefinitions.ListAttachmentsEnabled);
            method.AddReturnProperty(PropertyDefinitions.ListContentTypeName);
            method.AddReturnProperty(PropertyDefinitions.ListIsDefaultContentType);
            method.AddReturnProperty(PropertyDefinitions.FieldInternalName);

            return method;
        }

        /// <summary>
        /// A Read method keyed by ListId with a single ServiceObjectXml return. Its display label
        /// comes from label_GetServiceObjectXml, whose name lacks the SP of the method name.
        /// </summary>
        private Method CreateGetSPListServiceObjectXmlMethod()
        {
            var method = new Method("GetSPListServiceObjectXml")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetServiceObjectXml
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);
            method.AddReturnProperty(PropertyDefinitions.ServiceObjectXml);

            return method;
        }

        /// <summary>
        /// A Read method with the same ListId key as GetSPListServiceObjectXml, returning only
        /// ListSchemaHash.
        /// </summary>
        private Method CreateGetSPListSchemaHashMethod()
        {
            var method = new Method("GetSPListSchemaHash")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetSPListSchemaHash
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);
            method.AddReturnProperty(PropertyDefinitions.ListSchemaHash);

            return method;
        }

        /// <summary>
        /// An Execute method with an unflagged K2AppSiteUrl input. It returns
        /// ApplicationFullControl and FormsBaseUrl, two of the properties that
        /// ManageVelvaDexettings takes and GetVelvaDexettings returns.
        /// </summary>
        private Method CreateManageK2ApplicationFormsMethod()
        {
            var method = new Method("ManageK2ApplicationForms")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_ManageK2ApplicationForms
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.K2AppSiteUrl);
            method.AddReturnProperty(PropertyDefinitions.ApplicationFullControl);
            method.AddReturnProperty(PropertyDefinitions.FormsBaseUrl);

            return method;
        }

        /// <summary>
        /// A List method with the flagged ListId in and one ListContentTypeName per row out.
        /// </summary>
        private Method CreateGetUnsupportedContentTypesByListIdMethod()
        {
            var method = new Method("GetUnsupportedContentTypesByListId")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetUnsupportedContentTypesByListId
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);
            method.AddReturnProperty(PropertyDefinitions.ListContentTypeName);

            return method;
        }

        /// <summary>
        /// The method is registered as GetUnsupportedFieldsByListId, not under the factory's name,
        /// and callers see only that string. Each row returns a Title.
        /// </summary>
        private Method CreateGetListUnsupportedFieldsMethod()
        {
            var method = new Method("GetUnsupportedFieldsByListId")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetUnsupportedFields
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);
            method.AddReturnProperty(PropertyDefinitions.Title);

            return method;
        }

        /// <summary>
        /// Has the same shape as GetUnsupportedContentTypesByListId, with the flagged ListId in and
        /// ListContentTypeName rows out. Only the name and label tell the two apart.
        /// </summary>
        private Method CreateGetContentTypesWithInvalidInputsMethod()
        {
            var method = new Method("GetContentTypesWithInvalidInputs")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetContentTypesWithInvalidInputs
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);

            method.AddReturnProperty(PropertyDefinitions.ListContentTypeName);

            return method;
        }

        /// <summary>
        /// A Read method that returns UnsupportedContentTypes and IsFormsGenerationSupported
        /// together in one result for the given ListId.
        /// </summary>
        private Method CreateIsFormsGenerationSupportedMethod()
        {
            var method = new Method("IsFormsGenerationSupported")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_IsFormsGenerationSupported
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);
            method.AddReturnProperty(PropertyDefinitions.UnsupportedContentTypes);
            method.AddReturnProperty(PropertyDefinitions.IsFormsGenerationSupported);

            return method;
        }

        /// <summary>
        /// Keyed by a flagged GuidId rather than ListId, with RelativeUrl and IgnoreMissingList as
        /// unflagged inputs.
        /// </summary>
        private Method CreateGetK2SettingsListByIdMethod()
        {
            var method = new Method("GetK2SettingsListById")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetK2SettingsListById
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingList);

            // GuidId is both the input key and the first return property, so each result carries
            // the id it was read with.
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.ParentWebTitle);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.RootFolderName);
            method.AddReturnProperty(PropertyDefinitions.ListBaseType);

            return method;
        }

        /// <summary>
        /// A Read method keyed by ListId that returns a single JsonResult.
        /// GetFormNamesForCurrentList has exactly the same shape.
        /// </summary>
        private Method CreateGetK2ForSharePointFormDetailsMethod()
        {
            var method = new Method("GetK2ForSharePointFormDetails")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetK2ForSharePointFormDetails
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);
            method.AddReturnProperty(PropertyDefinitions.JsonResult);

            return method;
        }

        /// <summary>
        /// Has the same inputs and return as GetK2ForSharePointFormDetails; only the name and
        /// display label differ.
        /// </summary>
        private Method CreateGetFormNamesForCurrentListMethod()
        {
            var method = new Method("GetFormNamesForCurrentList")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetFormNamesForCurrentList
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.ListId, true);
            method.AddReturnProperty(PropertyDefinitions.JsonResult);

            return method;
        }

        /// <summary>
        /// The first factory without management properties. All three inputs carry the true flag,
        /// and SmartObjectSystemName is the only return.
        /// </summary>
        private Method CreateGetSmartObjectNameMethod()
        {
            var method = new Method("GetSmartObjectName")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetSmartObjectName
                }
            };

            method.AddInputProperty(PropertyDefinitions.RelativeUrl, true);
            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.ListEntityTypeName, true);
            method.AddReturnProperty(PropertyDefinitions.SmartObjectSystemName);

            return method;
        }

        /// <summary>
        /// Takes a flagged ListTemplate input and returns MethodDefinitionXml, with no management
        /// properties. The registered name is the same string as the factory name.
        /// </summary>
        private Method CreateGetSmartObjetMethodsDefinitionMethod()
        {
            var method = new Method("GetSmartObjetMethodsDefinition")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetSmartObjetMethodsDefinition
                }
            };

            method.AddInputProperty(PropertyDefinitions.ListTemplate, true);
            method.AddReturnProperty(PropertyDefinitions.MethodDefinitionXml);

            return method;
        }

        /// <summary>
        /// Typed List, so its result is rows of RootSiteUrl and ServerRelativeUrl.
        /// AddWebRibbonUserCustomActions, by contrast, is Execute and returns a single Result.
        /// </summary>
        private Method CreateAddSiteCollRibbonUserCustomActionsMethod()
        {
            var method = new Method("AddSiteCollRibbonUserCustomActions")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_AddSiteCollRibbonUserCustomActions
                }
            };

            method.AddInputProperty(PropertyDefinitions.K2AppSiteUrl, true);
            method.AddReturnProperty(PropertyDefinitions.RootSiteUrl);
            method.AddReturnProperty(PropertyDefinitions.ServerRelativeUrl);

            return method;
        }

        /// <summary>
        /// GetK2TrackingSetting further down is the single-entry Read form of this method, keyed by
        /// SiteCollectionUrl.
        /// </summary>
        private Method CreateGetK2TrackingSettingsMethod()
        {
            var method = new Method("GetK2TrackingSettings")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetK2TrackingSettings
                }
            };

            // This has no inputs. Every tracking setting is returned as a site collection URL and
            // CALRELIO URL pair.
            method.AddReturnProperty(PropertyDefinitions.SiteCollectionUrl);
            method.AddReturnProperty(PropertyDefinitions.K2Url);

            return method;
        }

        /// <summary>
        /// K2Url is also the key of the server tracking methods, where it is flagged the same way.
        /// </summary>
        private Method CreateGetK2TrackingSettingsForK2ServerMethod()
        {
            var method = new Method("GetK2TrackingSettingsForK2Server")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetK2TrackingSettingsForK2Server
                }
            };

            // This filters the tracking settings by CALRELIO URL and returns only the matching site
            // collection URLs.
            method.AddInputProperty(PropertyDefinitions.K2Url, true);
            method.AddReturnProperty(PropertyDefinitions.SiteCollectionUrl);

            return method;
        }

        /// <summary>
        /// A List method with no inputs that returns K2Url, DefaultServer and SmartFormsRuntimeUrl
        /// per row. These are the three properties CreateOrUpdateK2ServerTrackingSetting takes as
        /// inputs.
        /// </summary>
        private Method CreateGetK2ServerTrackingSettingsMethod()
        {
            var method = new Method("GetK2ServerTrackingSettings")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetK2ServerTrackingSettings
                }
            };

            method.AddReturnProperty(PropertyDefinitions.K2Url);
            method.AddReturnProperty(PropertyDefinitions.DefaultServer);
            method.AddReturnProperty(PropertyDefinitions.SmartFormsRuntimeUrl);

            return method;
        }

        /// <summary>
        /// Declares no inputs and no management properties; a single Result is its only return.
        /// </summary>
        private Method CreateDeactivateSiteCollectionMethod()
        {
            var method = new Method("DeactivateSiteCollection")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_DeactivateSiteCollection
                }
            };

            method.AddReturnProperty(PropertyDefinitions.Result);

            return method;
        }

        /// <summary>
        /// The property that names the site depends on configuration; the Result return is added
        /// either way.
        /// </summary>
        private Method CreateDeactivateSiteMethod()
        {
            var method = new Method("DeactivateSite")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_DeactivateSite
                }
            };

            // Dynamic is read when the factory runs, not when the method executes. When Dynamic is
            // true, a SiteUrlParameter is added to MethodParameters and no site input property
            // exists. When it is false, a SubSiteRelativeUrlProp input is added and no parameter
            // exists. Exactly one of the two is ever present.
            if (SharePointService.Configuration.Dynamic)
            {
                // Goes into MethodParameters rather than the input properties, so the site URL is
                // supplied as a method parameter in dynamic mode.
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            else
            {
                // Built by ServiceObjectHelper with the label_SiteRelativeUrl resource as its
                // label, and added without the true flag.
                method.AddInputProperty(ServiceObjectHelper.SubSiteRelativeUrlProp(Properties.Resources.label_SiteRelativeUrl));
            }

            method.AddReturnProperty(PropertyDefinitions.Result);

            return method;
        }

        /// <summary>
        /// An Execute method with a flagged K2AppSiteUrl input and a Result return.
        /// </summary>
        private Method CreateUploadK2WebPartsMethod()
        {
            var method = new Method("UploadK2WebParts")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_UploadK2WebParts
                }
            };

            method.AddInputProperty(PropertyDefinitions.K2AppSiteUrl, true);
            method.AddReturnProperty(PropertyDefinitions.Result);

            return method;
        }


        /// <summary>
        /// SiteCollectionUrl is the flagged key; K2Url is an unflagged extra input.
        /// </summary>
        private Method CreateRemoveK2TrackingSettingMethod()
        {
            var method = new Method("RemoveK2TrackingSetting")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_RemoveK2TrackingSetting
                }
            };

            method.AddInputProperty(PropertyDefinitions.SiteCollectionUrl, true);
            method.AddInputProperty(PropertyDefinitions.K2Url);
            method.AddReturnProperty(PropertyDefinitions.Result);

            return method;
        }


        /// <summary>
        /// SiteCollectionUrl and K2Url are both flagged here. CheckK2Url is the only unflagged
        /// input.
        /// </summary>
        private Method CreateCreateOrUpdateK2TrackingSettingMethod()
        {
            var method = new Method("CreateOrUpdateK2TrackingSetting")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_CreateOrUpdateK2TrackingSetting
                }
            };

            method.AddInputProperty(PropertyDefinitions.SiteCollectionUrl, true);
            method.AddInputProperty(PropertyDefinitions.K2Url, true);
            method.AddInputProperty(PropertyDefinitions.CheckK2Url);
            method.AddReturnProperty(PropertyDefinitions.Result);

            return method;
        }

        /// <summary>
        /// K2Url and SmartFormsRuntimeUrl are flagged, while DefaultServer is left unflagged.
        /// </summary>
        private Method CreateCreateOrUpdateK2ServerTrackingSettingMethod()
        {
            var method = new Method("CreateOrUpdateK2ServerTrackingSetting")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_CreateOrUpdateK2ServerTrackingSetting
                }
            };

            method.AddInputProperty(PropertyDefinitions.K2Url, true);
            method.AddInputProperty(PropertyDefinitions.DefaultServer);
            method.AddInputProperty(PropertyDefinitions.SmartFormsRuntimeUrl, true);
            method.AddReturnProperty(PropertyDefinitions.Result);

            return method;
        }

        /// <summary>
        /// Only the flagged K2Url key is needed, matching the key of the other server tracking
        /// methods.
        /// </summary>
        private Method CreateRemoveK2ServerTrackingSettingMethod()
        {
            var method = new Method("RemoveK2ServerTrackingSetting")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_RemoveK2ServerTrackingSetting
                }
            };

            method.AddInputProperty(PropertyDefinitions.K2Url, true);
            method.AddReturnProperty(PropertyDefinitions.Result);

            return method;
        }

        /// <summary>
        /// Uses the same Dynamic branch as DeactivateSite. Editing the site input in one of the two
        /// factories without the other leaves them out of step.
        /// </summary>
        private Method CreateAddWebRibbonUserCustomActionsMethod()
        {
            var method = new Method("AddWebRibbonUserCustomActions")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_AddWebRibbonUserCustomActions
                }
            };

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            else
            {
                method.AddInputProperty(ServiceObjectHelper.SubSiteRelativeUrlProp(Properties.Resources.label_SiteRelativeUrl));
            }

            // Added after the site input in either branch, so both configurations also take the
            // flagged K2AppSiteUrl.
            method.AddInputProperty(PropertyDefinitions.K2AppSiteUrl, true);
            method.AddReturnProperty(PropertyDefinitions.Result);

            return method;
        }

        /// <summary>
        /// A Read method where SiteCollectionUrl is both the flagged input and a return, alongside
        /// K2Url and Result.
        /// </summary>
        private Method CreateGetK2TrackingSettingMethod()
        {
            var method = new Method("GetK2TrackingSetting")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetK2TrackingSetting
                }
            };

            method.AddInputProperty(PropertyDefinitions.SiteCollectionUrl, true);
            method.AddReturnProperty(PropertyDefinitions.SiteCollectionUrl);
            method.AddReturnProperty(PropertyDefinitions.K2Url);
            method.AddReturnProperty(PropertyDefinitions.Result);

            return method;
        }

        /// <summary>
        /// The server counterpart of GetK2TrackingSetting. K2Url is both the flagged input and a
        /// return, and the other returns match those of GetK2ServerTrackingSettings plus Result.
        /// </summary>
        private Method CreateGetK2ServerTrackingSettingMethod()
        {
            var method = new Method("GetK2ServerTrackingSetting")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetK2ServerTrackingSetting
                }
            };

            method.AddInputProperty(PropertyDefinitions.K2Url, true);
            method.AddReturnProperty(PropertyDefinitions.K2Url);
            method.AddReturnProperty(PropertyDefinitions.DefaultServer);
            method.AddReturnProperty(PropertyDefinitions.SmartFormsRuntimeUrl);
            method.AddReturnProperty(PropertyDefinitions.Result);

            return method;
        }
    }
}
