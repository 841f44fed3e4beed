/*
 * Builds the SmartObject method definitions for document libraries. Create gathers a list of
 * Method objects, each from a private factory that sets the method's name, MethodType and a
 * resource-backed display name, adds the shared management properties, then declares input and
 * return properties taken from PropertyDefinitions. The factories share no state and each call
 * builds new Method instances, so repeated Create calls never hand back the same objects. Most
 * operations come in pairs, one passing Title with true and the other passing GuidId with true,
 * and every factory here also takes RelativeUrl as an input without true. The recycle methods
 * return LibraryRecycleBinGuid, which RestoreLibrary takes back as its input passed with true.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Builders
{
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.SharePoint.Extensions.ServiceSDK.ObjectsExtensions;
    using SourceCode.SmartObjects.Services.SharePoint.Factories;
    using SourceCode.SmartObjects.Services.SharePoint.Helpers.Constants.Definitions.Properties;
    using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
    using System;
    using System.Collections.Generic;
    using Properties = Properties.Resources;

    /// <summary>
    /// Implements IServiceObjectMethodBuilder with IList&lt;Method&gt; as its product, so a caller
    /// gets every library method from one Create call and never calls the private factories itself.
    /// </summary>
    internal class LibraryServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        #region Public Methods

        /// <summary>
        /// The collection initializer calls the factories left to right, so the returned list keeps
        /// this exact order of 21 definitions. A new library method is exposed only once its
        /// factory is written below and its call is added here; a factory that is not listed is
        /// never reached.
        /// </summary>
        public IList<Method> Create()
        {
            // The last element comes from a static factory on ListServiceObjectMethodBuilder, not
            // from this class. Any change to that list-side add-content-types definition therefore
            // also changes what libraries expose.
            return new List<Method>()
            {
                CreateGetLibrariesMethod(),
                CreateCreateLibraryMethod(),
                CreateGetLibraryMethod(),
                CreateGetLibraryByIdMethod(),
                CreateIsLibrarySupportedMethod(),
                CreateUpdateLibraryMethod(),
                CreateUpdateLibraryByIdMethod(),
                CreateDeleteLibraryMethod(),
                CreateDeleteLibraryByIdMethod(),
                CreateRecycleLibraryMethod(),
                CreateRecycleLibraryByIdMethod(),
                CreateRestoreLibraryMethod(),
                CreateGetContentTypesMethod(),
                CreateGetContentTypesByIdMethod(),
                CreateCheckIfLibraryExistsMethod(),
                CreateAddPermissionsMethod(),
                CreateRemovePermissionsMethod(),
                CreateStopInheritingPermissionsMethod(),
                CreateDeleteUniquePermissions(),
                CreateGetLibrariesForPAndDMethod(),
                ListServiceObjectMethodBuilder.CreateAddContentTypesMethod()
            };
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Defines the List-type GetLibraries method. None of its inputs is passed with true, and
        /// every input it declares, from RelativeUrl through IsListSupported, also appears among
        /// its returns. Its return set is the same, in the same order, as the single-library reads,
        /// except that it omits Fields, SchemaXml, Views and WorkflowAssociationIds.
        /// </summary>
        private Method CreateGetLibrariesMethod()
        {
            // The string passed to the constructor is the method's name. DisplayName is read
            // separately from the resource class through the Properties alias, so the label text
            // can change without the name changing, and the reverse.
            Method method = new Method("GetLibraries")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.label_GetLibraries
                }
            };

            // Every factory in this class makes this same call before declaring its own
            // properties. A change to the management properties therefore reaches all of these
            // methods at once.
            method.AddManagementProperties();
            // Inputs cover naming and identity (RelativeUrl, Name, Title, GuidId), the template,
            // and the content-type, versioning, moderation, check-out and visibility flags. None
            // is passed with true.
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.Name);
            method.AddInputProperty(PropertyDefinitions.Title);
            method.AddInputProperty(PropertyDefinitions.GuidId);
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.ListTemplate);
            method.AddInputProperty(PropertyDefinitions.AllowContentTypes);
            method.AddInputProperty(PropertyDefinitions.ContentTypesEnabled);
            method.AddInputProperty(PropertyDefinitions.DraftVersionVisibility);
            method.AddInputProperty(PropertyDefinitions.FolderCreationEnabled);
            method.AddInputProperty(PropertyDefinitions.MinorVersionsEnabled);
            method.AddInputProperty(PropertyDefinitions.ModerationEnabled);
            method.AddInputProperty(PropertyDefinitions.VersioningEnabled);
            method.AddInputProperty(PropertyDefinitions.ForceCheckout);
            method.AddInputProperty(PropertyDefinitions.Hidden);
            method.AddInputProperty(PropertyDefinitions.OnQuickLaunch);
            method.AddInputProperty(PropertyDefinitions.IsListSupported);
            // The first thirteen returns, GuidId through ListBaseTypeId, are the same set in the
            // same order as the returns of CreateLibrary and both update methods. The entries
            // after ListBaseTypeId extend it into the broad read set.
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentTypeId);
            method.AddReturnProperty(PropertyDefinitions.EntityTypeName);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.ListTemplate);
            method.AddReturnProperty(PropertyDefinitions.ListTemplateId);
            method.AddReturnProperty(PropertyDefinitions.BaseType);
            method.AddReturnProperty(PropertyDefinitions.ListBaseTypeId);
            method.AddReturnProperty(PropertyDefinitions.AllowContentTypes);
            method.AddReturnProperty(PropertyDefinitions.ContentTypesEnabled);
            method.AddReturnProperty(PropertyDefinitions.Created);
            method.AddReturnProperty(PropertyDefinitions.DataSource);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentApprovalWorkflowId);
            method.AddReturnProperty(PropertyDefinitions.DefaultDisplayFormUrl);
            method.AddReturnProperty(PropertyDefinitions.DefaultEditFormUrl);
            method.AddReturnProperty(PropertyDefinitions.DefaultNewFormUrl);
            method.AddReturnProperty(PropertyDefinitions.DocumentTemplateUrl);
            method.AddReturnProperty(PropertyDefinitions.DraftVersionVisibility);
            method.AddReturnProperty(PropertyDefinitions.FolderCreationEnabled);
            method.AddReturnProperty(PropertyDefinitions.MinorVersionsEnabled);
            method.AddReturnProperty(PropertyDefinitions.ModerationEnabled);
            method.AddReturnProperty(PropertyDefinitions.VersioningEnabled);
            method.AddReturnProperty(PropertyDefinitions.ForceCheckout);
            method.AddReturnProperty(PropertyDefinitions.HasExternalDataSource);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.IsApplicationList);
            method.AddReturnProperty(PropertyDefinitions.IsCatalog);
            method.AddReturnProperty(PropertyDefinitions.IsSiteAssetsLibrary);
            method.AddReturnProperty(PropertyDefinitions.ItemCount);
            method.AddReturnProperty(PropertyDefinitions.LastItemDeletedDate);
            method.AddReturnProperty(PropertyDefinitions.LastItemModifiedDate);
            method.AddReturnProperty(PropertyDefinitions.MultipleDataList);
            method.AddReturnProperty(PropertyDefinitions.NoCrawlEnabled);
            method.AddReturnProperty(PropertyDefinitions.OnQuickLaunch);
            method.AddReturnProperty(PropertyDefinitions.ParentWebUrl);
            method.AddReturnProperty(PropertyDefinitions.RootFolderName);
            method.AddReturnProperty(PropertyDefinitions.TemplateFeatureId);
            // IsListSupported is declared both as an input and as a return of this list method.
            // IsLibrarySupported returns this same property on its own for a single library.
            method.AddReturnProperty(PropertyDefinitions.IsListSupported);

            return method;
        }

        /// <summary>
        /// Defines CreateLibrary with MethodType.Create. Only Title and ListTemplate are passed
        /// with true. The rest are the descriptive and behaviour flags that the update methods also
        /// take, plus GuidId, RelativeUrl and UseExistingLibrary.
        /// </summary>
        private Method CreateCreateLibraryMethod()
        {
            Method method = new Method("CreateLibrary")
            {
                Type = MethodType.Create,
                MetaData =
                {
                    DisplayName = Properties.label_CreateLibrary
                }
            };

            method.AddManagementProperties();
            // Title and ListTemplate are the only inputs passed with true here. Every other input
            // on this method omits that argument.
            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.ListTemplate, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            // GuidId is accepted as an input here but is not passed with true, unlike the by-id
            // factories, which pass it with true.
            method.AddInputProperty(PropertyDefinitions.GuidId);
            method.AddInputProperty(PropertyDefinitions.Description);
            // Unlike GetLibraries, creation takes neither AllowContentTypes nor
            // DraftVersionVisibility as inputs. Both remain readable through the return sets of
            // the read methods.
            method.AddInputProperty(PropertyDefinitions.ContentTypesEnabled);
            method.AddInputProperty(PropertyDefinitions.FolderCreationEnabled);
            method.AddInputProperty(PropertyDefinitions.MinorVersionsEnabled);
            method.AddInputProperty(PropertyDefinitions.ModerationEnabled);
            method.AddInputProperty(PropertyDefinitions.VersioningEnabled);
            method.AddInputProperty(PropertyDefinitions.ForceCheckout);
            method.AddInputProperty(PropertyDefinitions.Hidden);
            method.AddInputProperty(PropertyDefinitions.OnQuickLaunch);
            // UseExistingLibrary is an input of this method only; no other factory in this class
            // declares it.
            method.AddInputProperty(PropertyDefinitions.UseExistingLibrary);
            // Returns the core thirteen-property set, GuidId through ListBaseTypeId. UpdateLibrary
            // and UpdateLibraryById declare the same set in the same order, so all three stay in
            // step only if they are edited together.
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentTypeId);
            method.AddReturnProperty(PropertyDefinitions.EntityTypeName);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.ListTemplate);
            method.AddReturnProperty(PropertyDefinitions.ListTemplateId);
            method.AddReturnProperty(PropertyDefinitions.BaseType);
            method.AddReturnProperty(PropertyDefinitions.ListBaseTypeId);

            return method;
        }

        /// <summary>
        /// Defines the Read method named GetLibraryByTitle; that string, not the C# method name, is
        /// what the method is known by. Title is passed with true. RelativeUrl and
        /// IgnoreMissingLibrary are accepted without true. It returns the widest property set of
        /// any method built here.
        /// </summary>
        private Method CreateGetLibraryMethod()
        {
            Method method = new Method("GetLibraryByTitle")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.label_GetLibrary
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            // IgnoreMissingLibrary is declared on the two single-library reads and on no other
            // method in this class.
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingLibrary);
            // The returns repeat the GetLibraries set property for property and in the same order
            // up to TemplateFeatureId. The detail properties follow before IsListSupported.
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentTypeId);
            method.AddReturnProperty(PropertyDefinitions.EntityTypeName);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.ListTemplate);
            method.AddReturnProperty(PropertyDefinitions.ListTemplateId);
            method.AddReturnProperty(PropertyDefinitions.BaseType);
            method.AddReturnProperty(PropertyDefinitions.ListBaseTypeId);
            method.AddReturnProperty(PropertyDefinitions.AllowContentTypes);
            method.AddReturnProperty(PropertyDefinitions.ContentTypesEnabled);
            method.AddReturnProperty(PropertyDefinitions.Created);
            method.AddReturnProperty(PropertyDefinitions.DataSource);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentApprovalWorkflowId);
            method.AddReturnProperty(PropertyDefinitions.DefaultDisplayFormUrl);
            method.AddReturnProperty(PropertyDefinitions.DefaultEditFormUrl);
            method.AddReturnProperty(PropertyDefinitions.DefaultNewFormUrl);
            method.AddReturnProperty(PropertyDefinitions.DocumentTemplateUrl);
            method.AddReturnProperty(PropertyDefinitions.DraftVersionVisibility);
            method.AddReturnProperty(PropertyDefinitions.FolderCreationEnabled);
            method.AddReturnProperty(PropertyDefinitions.MinorVersionsEnabled);
            method.AddReturnProperty(PropertyDefinitions.ModerationEnabled);
            method.AddReturnProperty(PropertyDefinitions.VersioningEnabled);
            method.AddReturnProperty(PropertyDefinitions.ForceCheckout);
            method.AddReturnProperty(PropertyDefinitions.HasExternalDataSource);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.IsApplicationList);
            method.AddReturnProperty(PropertyDefinitions.IsCatalog);
            method.AddReturnProperty(PropertyDefinitions.IsSiteAssetsLibrary);
            method.AddReturnProperty(PropertyDefinitions.ItemCount);
            method.AddReturnProperty(PropertyDefinitions.LastItemDeletedDate);
            method.AddReturnProperty(PropertyDefinitions.LastItemModifiedDate);
            method.AddReturnProperty(PropertyDefinitions.MultipleDataList);
            method.AddReturnProperty(PropertyDefinitions.NoCrawlEnabled);
            method.AddReturnProperty(PropertyDefinitions.OnQuickLaunch);
            method.AddReturnProperty(PropertyDefinitions.ParentWebUrl);
            method.AddReturnProperty(PropertyDefinitions.RootFolderName);
            method.AddReturnProperty(PropertyDefinitions.TemplateFeatureId);
            // Fields, SchemaXml, Views and WorkflowAssociationIds are returned only by the two
            // single-library reads. GetLibraries, the other list method, does not declare them.
            method.AddReturnProperty(PropertyDefinitions.Fields);
            method.AddReturnProperty(PropertyDefinitions.SchemaXml);
            method.AddReturnProperty(PropertyDefinitions.Views);
            method.AddReturnProperty(PropertyDefinitions.WorkflowAssociationIds);
            // IsListSupported closes the return list here, as it does in GetLibraries, so the
            // support flag keeps the same place across the read methods.
            method.AddReturnProperty(PropertyDefinitions.IsListSupported);

            return method;
        }

        /// <summary>
        /// Defines GetLibraryById, the by-id twin of GetLibraryByTitle. It passes GuidId with true
        /// where the title version passes Title, and accepts RelativeUrl and IgnoreMissingLibrary
        /// without true.
        /// </summary>
        private Method CreateGetLibraryByIdMethod()
        {
            Method method = new Method("GetLibraryById")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.label_GetLibraryById
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingLibrary);
            // This return list matches GetLibraryByTitle's exactly, entry for entry. A property
            // added to one read should be added to the other, or the two lookups will return
            // different shapes.
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentTypeId);
            method.AddReturnProperty(PropertyDefinitions.EntityTypeName);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.ListTemplate);
            method.AddReturnProperty(PropertyDefinitions.ListTemplateId);
            method.AddReturnProperty(PropertyDefinitions.BaseType);
            method.AddReturnProperty(PropertyDefinitions.ListBaseTypeId);
            method.AddReturnProperty(PropertyDefinitions.AllowContentTypes);
            method.AddReturnProperty(PropertyDefinitions.ContentTypesEnabled);
            method.AddReturnProperty(PropertyDefinitions.Created);
            method.AddReturnProperty(PropertyDefinitions.DataSource);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentApprovalWorkflowId);
            method.AddReturnProperty(PropertyDefinitions.DefaultDisplayFormUrl);
            method.AddReturnProperty(PropertyDefinitions.DefaultEditFormUrl);
            method.AddReturnProperty(PropertyDefinitions.DefaultNewFormUrl);
            method.AddReturnProperty(PropertyDefinitions.DocumentTemplateUrl);
            method.AddReturnProperty(PropertyDefinitions.DraftVersionVisibility);
            method.AddReturnProperty(PropertyDefinitions.FolderCreationEnabled);
            method.AddReturnProperty(PropertyDefinitions.MinorVersionsEnabled);
            method.AddReturnProperty(PropertyDefinitions.ModerationEnabled);
            method.AddReturnProperty(PropertyDefinitions.VersioningEnabled);
            method.AddReturnProperty(PropertyDefinitions.ForceCheckout);
            method.AddReturnProperty(PropertyDefinitions.HasExternalDataSource);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.IsApplicationList);
            method.AddReturnProperty(PropertyDefinitions.IsCatalog);
            method.AddReturnProperty(PropertyDefinitions.IsSiteAssetsLibrary);
            method.AddReturnProperty(PropertyDefinitions.ItemCount);
            method.AddReturnProperty(PropertyDefinitions.LastItemDeletedDate);
            method.AddReturnProperty(PropertyDefinitions.LastItemModifiedDate);
            method.AddReturnProperty(PropertyDefinitions.MultipleDataList);
            method.AddReturnProperty(PropertyDefinitions.NoCrawlEnabled);
            method.AddReturnProperty(PropertyDefinitions.OnQuickLaunch);
            method.AddReturnProperty(PropertyDefinitions.ParentWebUrl);
            method.AddReturnProperty(PropertyDefinitions.RootFolderName);
            method.AddReturnProperty(PropertyDefinitions.TemplateFeatureId);
            method.AddReturnProperty(PropertyDefinitions.Fields);
            method.AddReturnProperty(PropertyDefinitions.SchemaXml);
            method.AddReturnProperty(PropertyDefinitions.Views);
            method.AddReturnProperty(PropertyDefinitions.WorkflowAssociationIds);
            method.AddReturnProperty(PropertyDefinitions.IsListSupported);

            return method;
        }

        /// <summary>
        /// Defines IsLibrarySupported as a Read method keyed by GuidId passed with true. Its only
        /// return is IsListSupported, which makes it a narrower call than GetLibraryById for the
        /// same flag.
        /// </summary>
        private Method CreateIsLibrarySupportedMethod()
        {
            Method method = new Method("IsLibrarySupported")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.label_Is_Supported
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.IsListSupported);

            return method;
        }

        /// <summary>
        /// Defines UpdateLibrary with MethodType.Update. Title is passed with true and no GuidId
        /// input is declared, so this variant takes only a title, never an id. The other inputs are
        /// the description and the behaviour flags shared with CreateLibrary.
        /// </summary>
        private Method CreateUpdateLibraryMethod()
        {
            Method method = new Method("UpdateLibrary")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Properties.label_UpdateLibrary
                }
            };

            method.AddManagementProperties();
            // Compared with CreateLibrary, this method has no ListTemplate, GuidId or
            // UseExistingLibrary inputs, and Title is its only input passed with true.
            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.ContentTypesEnabled);
            method.AddInputProperty(PropertyDefinitions.FolderCreationEnabled);
            method.AddInputProperty(PropertyDefinitions.MinorVersionsEnabled);
            method.AddInputProperty(PropertyDefinitions.ModerationEnabled);
            method.AddInputProperty(PropertyDefinitions.VersioningEnabled);
            method.AddInputProperty(PropertyDefinitions.ForceCheckout);
            method.AddInputProperty(PropertyDefinitions.Hidden);
            method.AddInputProperty(PropertyDefinitions.OnQuickLaunch);
            // The return set is the same thirteen core properties that CreateLibrary declares, in
            // the same order.
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentTypeId);
            method.AddReturnProperty(PropertyDefinitions.EntityTypeName);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.ListTemplate);
            method.AddReturnProperty(PropertyDefinitions.ListTemplateId);
            method.AddReturnProperty(PropertyDefinitions.BaseType);
            method.AddReturnProperty(PropertyDefinitions.ListBaseTypeId);

            return method;
        }

        /// <summary>
        /// Defines UpdateLibraryById. GuidId is passed with true and Title becomes an input without
        /// true. Apart from that, the inputs and returns are the same as UpdateLibrary's, in the
        /// same order.
        /// </summary>
        private Method CreateUpdateLibraryByIdMethod()
        {
            Method method = new Method("UpdateLibraryById")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Properties.label_UpdateLibraryById
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            // Title appears here without true, unlike UpdateLibrary, where it is passed with true.
            method.AddInputProperty(PropertyDefinitions.Title);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.ContentTypesEnabled);
            method.AddInputProperty(PropertyDefinitions.FolderCreationEnabled);
            method.AddInputProperty(PropertyDefinitions.MinorVersionsEnabled);
            method.AddInputProperty(PropertyDefinitions.ModerationEnabled);
            method.AddInputProperty(PropertyDefinitions.VersioningEnabled);
            method.AddInputProperty(PropertyDefinitions.ForceCheckout);
            method.AddInputProperty(PropertyDefinitions.Hidden);
            method.AddInputProperty(PropertyDefinitions.OnQuickLaunch);
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.DefaultContentTypeId);
            method.AddReturnProperty(PropertyDefinitions.EntityTypeName);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.ListTemplate);
            method.AddReturnProperty(PropertyDefinitions.ListTemplateId);
            method.AddReturnProperty(PropertyDefinitions.BaseType);
            method.AddReturnProperty(PropertyDefinitions.ListBaseTypeId);

            return method;
        }

        /// <summary>
        /// Defines the Delete method named DeleteLibraryByTitle. Title is passed with true,
        /// RelativeUrl is accepted, and no return properties are declared.
        /// </summary>
        private Method CreateDeleteLibraryMethod()
        {
            Method method = new Method("DeleteLibraryByTitle")
            {
                Type = MethodType.Delete,
                MetaData =
                {
                    DisplayName = Properties.label_DeleteLibrary
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);

            return method;
        }

        /// <summary>
        /// Defines DeleteLibraryById, the by-id twin of DeleteLibraryByTitle. GuidId is passed with
        /// true, RelativeUrl is accepted, and it too declares no returns.
        /// </summary>
        private Method CreateDeleteLibraryByIdMethod()
        {
            Method method = new Method("DeleteLibraryById")
            {
                Type = MethodType.Delete,
                MetaData =
                {
                    DisplayName = Properties.label_DeleteLibraryById
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);

            return method;
        }

        /// <summary>
        /// Defines RecycleLibraryByTitle as MethodType.Execute rather than Delete. Title is passed
        /// with true. Its single return, LibraryRecycleBinGuid, is the value RestoreLibrary later
        /// takes as input.
        /// </summary>
        private Method CreateRecycleLibraryMethod()
        {
            Method method = new Method("RecycleLibraryByTitle")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.label_RecycleLibrary
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            // LibraryRecycleBinGuid links the recycle methods to RestoreLibrary. Renaming or
            // removing this return breaks that recycle-then-restore round trip.
            method.AddReturnProperty(PropertyDefinitions.LibraryRecycleBinGuid);

            return method;
        }

        /// <summary>
        /// Defines RecycleLibraryById, an Execute method that passes GuidId with true. Like the
        /// title version, it returns LibraryRecycleBinGuid for use with RestoreLibrary.
        /// </summary>
        private Method CreateRecycleLibraryByIdMethod()
        {
            Method method = new Method("RecycleLibraryById")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.label_RecycleLibraryById
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.LibraryRecycleBinGuid);

            return method;
        }

        /// <summary>
        /// Defines RestoreLibrary as an Execute method. It passes LibraryRecycleBinGuid with true
        /// and accepts RelativeUrl. It declares no returns, so the restored library has to be read
        /// again with one of the Get methods.
        /// </summary>
        private Method CreateRestoreLibraryMethod()
        {
            Method method = new Method("RestoreLibrary")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.label_RestoreRecycleBinLibrary
                }
            };

            method.AddManagementProperties();
            // LibraryRecycleBinGuid is the input passed with true here, and it is the same
            // definition that both recycle methods return.
            method.AddInputProperty(PropertyDefinitions.LibraryRecycleBinGuid, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);

            return method;
        }

        /// <summary>
        /// Defines the List method named GetContentTypesByLibraryTitle. Title is passed with true,
        /// and RelativeUrl and IncludeFolderContentType are accepted. Its six content-type returns
        /// match those of the by-id variant.
        /// </summary>
        private Method CreateGetContentTypesMethod()
        {
            Method method = new Method("GetContentTypesByLibraryTitle")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.label_GetContentTypes
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            // The title version declares only IncludeFolderContentType. The by-id version adds
            // ContentTypeName, IncludeHiddenContentTypes and IncludeInvalidRedirectContentTypes as
            // inputs.
            method.AddInputProperty(PropertyDefinitions.IncludeFolderContentType);
            method.AddReturnProperty(PropertyDefinitions.ContentTypeName);
            method.AddReturnProperty(PropertyDefinitions.ContentTypeGroup);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.ReadOnly);
            method.AddReturnProperty(PropertyDefinitions.ContentTypeId);

            return method;
        }
        /// <summary>
        /// Defines GetContentTypesByLibraryId as a List method. GuidId is passed with true, and it
        /// declares more optional inputs than the title version.
        /// </summary>
        private Method CreateGetContentTypesByIdMethod()
        {
            Method method = new Method("GetContentTypesByLibraryId")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.label_GetContentTypesByLibraryId
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            // ContentTypeName is declared both as an input and as a return of this method. The
            // title version declares it only as a return.
            method.AddInputProperty(PropertyDefinitions.ContentTypeName);
            method.AddInputProperty(PropertyDefinitions.IncludeFolderContentType);
            method.AddInputProperty(PropertyDefinitions.IncludeHiddenContentTypes);
            method.AddInputProperty(PropertyDefinitions.IncludeInvalidRedirectContentTypes);
            // These six returns match the title version's in set and order, so both content-type
            // lookups return the same shape.
            method.AddReturnProperty(PropertyDefinitions.ContentTypeName);
            method.AddReturnProperty(PropertyDefinitions.ContentTypeGroup);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.ReadOnly);
            method.AddReturnProperty(PropertyDefinitions.ContentTypeId);

            return method;
        }

        /// <summary>
        /// Defines a Read method named CheckIfLibraryExistsByIdMethod, with the Method suffix
        /// inside the name string as written. GuidId is passed with true. The only return is
        /// ListExists, the same definition name used on the list side.
        /// </summary>
        private Method CreateCheckIfLibraryExistsMethod()
        {
            Method method = new Method("CheckIfLibraryExistsByIdMethod")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Properties.label_CheckIfLibraryExistsByIdMethod
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.ListExists);

            return method;
        }

        /// <summary>
        /// Defines AddGroupOrUserPermissionToLibraryById with MethodType.Update. GuidId,
        /// PermissionLevel and UsersAndGroups are all passed with true, RelativeUrl is accepted,
        /// and no return properties are declared.
        /// </summary>
        private Method CreateAddPermissionsMethod()
        {
            Method method = new Method("AddGroupOrUserPermissionToLibraryById")
            {
               Type = MethodType.Update,
               MetaData =
               {
                    DisplayName = Properties.label_AddUserOrGroupPermissionToLibraryById
               }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            // PermissionLevel belongs to the add-permission method only; the remove method
            // declares UsersAndGroups but no permission level.
            method.AddInputProperty(PropertyDefinitions.PermissionLevel, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, true);

            return method;
        }

        /// <summary>
        /// Defines RemoveGroupOrUserPermissionFromLibraryById as an Update method. It passes GuidId
        /// and UsersAndGroups with true, has no PermissionLevel input and declares no returns.
        /// </summary>
        private Method CreateRemovePermissionsMethod()
        {
            Method method = new Method("RemoveGroupOrUserPermissionFromLibraryById")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Properties.label_RemoveGroupOrUserPermissionFromLibraryById
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, true);

            return method;
        }

        /// <summary>
        /// Defines StopInheritingPermissionOnLibraryById as an Update method. Its only inputs are
        /// GuidId, passed with true, and RelativeUrl, and it declares no returns.
        /// </summary>
        private Method CreateStopInheritingPermissionsMethod()
        {
            Method method = new Method("StopInheritingPermissionOnLibraryById")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Properties.label_StopInheritingPermissionOnLibraryById
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);

            return method;
        }

        /// <summary>
        /// Defines DeleteUniquePermissionFromLibraryById. Its property shape matches the
        /// stop-inheriting method: GuidId with true, RelativeUrl, no returns. The two differ only
        /// in name and display label.
        /// </summary>
        private Method CreateDeleteUniquePermissions()
        {
            Method method = new Method("DeleteUniquePermissionFromLibraryById")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Properties.label_DeleteUniquePermissionFromLibraryById
                }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId, true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);

            return method;
        }

        /// <summary>
        /// Defines the List method named GetLibrariesForPAndD. It takes five inputs, none passed
        /// with true, and returns nine properties, far fewer than GetLibraries.
        /// </summary>
        private Method CreateGetLibrariesForPAndDMethod()
        {
            Method method = new Method("GetLibrariesForPAndD")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.label_GetLibrariesForPAndD
                }
            };

            method.AddManagementProperties();
            // These inputs are the first five inputs of GetLibraries minus Description, and in the
            // same relative order.
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.Name);
            method.AddInputProperty(PropertyDefinitions.Title);
            method.AddInputProperty(PropertyDefinitions.GuidId);
            method.AddInputProperty(PropertyDefinitions.ListTemplate);
            // The return order differs from the other sets: ListTemplate comes before RelativeUrl,
            // and ContentTypesEnabled and ListTemplateId close the list. Code that depends on
            // position cannot treat this set as a prefix of the GetLibraries returns.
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

        #endregion Private Methods
    }
}
