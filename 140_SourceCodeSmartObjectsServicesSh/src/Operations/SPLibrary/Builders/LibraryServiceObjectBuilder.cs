/*
 * Describes the library service object for the service SDK. The constructor hands the base builder
 * the library definition from ManagementServiceObjectDefinitions and creates a method builder.
 * AddProperties registers the library's fields on a ServiceObject, and AddMethods copies onto that
 * same object the method list the method builder produces. Both overrides receive the
 * ServiceObject to fill, so properties and methods end up on one shared instance. Most properties
 * come from shared PropertyDefinitions entries; two yes/no flags are built inline so their names
 * and display labels can be set here.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using Property = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Builders
{
    /// <summary>
    /// Supplies only the library-specific parts, namely the property list and the method list.
    /// Context, settings, logger and the object definition are passed to ServiceObjectBuilderBase.
    /// </summary>
    internal class LibraryServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// Created once in the constructor and not reassigned in this class, so each call to
        /// AddMethods asks the same method builder for its list.
        /// </summary>
        private LibraryServiceObjectMethodBuilder _libraryServiceObjectMethodBuilder;

        /// <summary>
        /// Passes ManagementServiceObjectDefinitions.LibraryServiceObject to the base, which ties
        /// this builder to the library definition rather than taking it as an argument. The method
        /// builder needs none of the constructor's arguments.
        /// </summary>
        internal LibraryServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings, ILogger logger)
            : base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.LibraryServiceObject)
        {
            _libraryServiceObjectMethodBuilder = new LibraryServiceObjectMethodBuilder();
        }
        /// <summary>
        /// Adds each property through the AddProperty extension in the order written, so the
        /// resulting ServiceObject lists them in this sequence. Entries from PropertyDefinitions
        /// are shared definitions, so changing one here affects every object that uses it.
        /// </summary>
        public override void AddProperties(ServiceObject serviceObject)
        {
            // The permission-related properties, meaning users and groups, permission level, and
            // their display variants, come first. The same four calls appear again near the end of
            // the method.
            serviceObject.AddProperty(PropertyDefinitions.UsersAndGroups);
            serviceObject.AddProperty(PropertyDefinitions.PermissionLevel);
            serviceObject.AddProperty(PropertyDefinitions.UsersAndGroupsDisplay);
            serviceObject.AddProperty(PropertyDefinitions.PermissionLevelDisplay);
            serviceObject.AddProperty(PropertyDefinitions.GuidId);
            serviceObject.AddProperty(PropertyDefinitions.Title);
            serviceObject.AddProperty(PropertyDefinitions.Name);
            serviceObject.AddProperty(PropertyDefinitions.Description);
            serviceObject.AddProperty(PropertyDefinitions.ListTemplate);
            serviceObject.AddProperty(PropertyDefinitions.ListTemplateId);
            serviceObject.AddProperty(PropertyDefinitions.BaseType);
            serviceObject.AddProperty(PropertyDefinitions.ListBaseTypeId);
            serviceObject.AddProperty(PropertyDefinitions.Folder);
            serviceObject.AddProperty(PropertyDefinitions.Url);
            serviceObject.AddProperty(PropertyDefinitions.SubSiteRelativeUrl);
            serviceObject.AddProperty(PropertyDefinitions.RelativeUrl);
            serviceObject.AddProperty(PropertyDefinitions.AllowContentTypes);
            serviceObject.AddProperty(PropertyDefinitions.ContentTypesEnabled);
            serviceObject.AddProperty(PropertyDefinitions.Created);
            serviceObject.AddProperty(PropertyDefinitions.ContentTypeId);
            serviceObject.AddProperty(PropertyDefinitions.DefaultContentApprovalWorkflowId);
            serviceObject.AddProperty(PropertyDefinitions.DefaultDisplayFormUrl);
            serviceObject.AddProperty(PropertyDefinitions.DefaultEditFormUrl);
            serviceObject.AddProperty(PropertyDefinitions.DefaultNewFormUrl);
            serviceObject.AddProperty(PropertyDefinitions.DocumentTemplateUrl);
            serviceObject.AddProperty(PropertyDefinitions.DraftVersionVisibility);
            serviceObject.AddProperty(PropertyDefinitions.AttachmentsEnabled);
            serviceObject.AddProperty(PropertyDefinitions.FolderCreationEnabled);
            serviceObject.AddProperty(PropertyDefinitions.MinorVersionsEnabled);
            serviceObject.AddProperty(PropertyDefinitions.ModerationEnabled);
            serviceObject.AddProperty(PropertyDefinitions.VersioningEnabled);
            serviceObject.AddProperty(PropertyDefinitions.Fields);
            serviceObject.AddProperty(PropertyDefinitions.ForceCheckout);
            serviceObject.AddProperty(PropertyDefinitions.HasExternalDataSource);
            serviceObject.AddProperty(PropertyDefinitions.Hidden);
            serviceObject.AddProperty(PropertyDefinitions.IsApplicationList);
            serviceObject.AddProperty(PropertyDefinitions.IsCatalog);
            serviceObject.AddProperty(PropertyDefinitions.ItemCount);
            serviceObject.AddProperty(PropertyDefinitions.LastItemDeletedDate);
            serviceObject.AddProperty(PropertyDefinitions.LastItemModifiedDate);
            serviceObject.AddProperty(PropertyDefinitions.MultipleDataList);
            serviceObject.AddProperty(PropertyDefinitions.NoCrawlEnabled);
            serviceObject.AddProperty(PropertyDefinitions.OnQuickLaunch);
            serviceObject.AddProperty(PropertyDefinitions.ParentWebUrl);
            serviceObject.AddProperty(PropertyDefinitions.RootFolderName);
            serviceObject.AddProperty(PropertyDefinitions.SchemaXml);
            serviceObject.AddProperty(PropertyDefinitions.EntityTypeName);
            serviceObject.AddProperty(PropertyDefinitions.TemplateFeatureId);
            serviceObject.AddProperty(PropertyDefinitions.Views);
            serviceObject.AddProperty(PropertyDefinitions.WorkflowAssociationIds);
            serviceObject.AddProperty(PropertyDefinitions.LibraryRecycleBinGuid);
            serviceObject.AddProperty(PropertyDefinitions.ContentTypeGroup);
            serviceObject.AddProperty(PropertyDefinitions.ReadOnly);
            serviceObject.AddProperty(PropertyDefinitions.IncludeFolderContentType);
            serviceObject.AddProperty(PropertyDefinitions.IsListSupported);
            // Built inline rather than taken whole from a definition. The system name comes from
            // UseExistingLibrary, while the display name is borrowed from UseExistingList. It is
            // typed as a "System.Boolean" with SoType.YesNo and has an empty description.
            serviceObject.AddProperty(new Property(PropertyDefinitions.UseExistingLibrary.Name, "System.Boolean", SoType.YesNo, new MetaData(PropertyDefinitions.UseExistingList.DisplayName, string.Empty)));
            // Also built inline. It uses the IgnoreMissingLibrary name with a fixed label,
            // "Continue If List Not Found", and the same boolean/YesNo typing and empty
            // description as the line above.
            serviceObject.AddProperty(new Property(PropertyDefinitions.IgnoreMissingLibrary.Name, "System.Boolean", SoType.YesNo, new MetaData("Continue If List Not Found", string.Empty)));
            serviceObject.AddProperty(PropertyDefinitions.IncludeHiddenContentTypes);
            serviceObject.AddProperty(PropertyDefinitions.DefaultContentTypeId);
            serviceObject.AddProperty(PropertyDefinitions.LibraryExists);
            serviceObject.AddProperty(PropertyDefinitions.ContentTypeName);
            serviceObject.AddProperty(PropertyDefinitions.IncludeInvalidRedirectContentTypes);
            serviceObject.AddProperty(PropertyDefinitions.UsersAndGroups);
            serviceObject.AddProperty(PropertyDefinitions.PermissionLevel);
            serviceObject.AddProperty(PropertyDefinitions.UsersAndGroupsDisplay);
            serviceObject.AddProperty(PropertyDefinitions.PermissionLevelDisplay);
            serviceObject.AddProperty(PropertyDefinitions.DataSource);
            serviceObject.AddProperty(PropertyDefinitions.IsSiteAssetsLibrary);
            serviceObject.AddProperty(PropertyDefinitions.ContentTypes);
        }

        /// <summary>
        /// Method definitions are not written here. The whole list comes from
        /// LibraryServiceObjectMethodBuilder, so adding or changing library methods happens in that
        /// builder.
        /// </summary>
        public override void AddMethods(ServiceObject serviceObject)
        {
            // Create returns a list of Method objects, and the AddMethods extension attaches the
            // entire list to the service object in one call.
            IList<Method> methods = _libraryServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(methods);
        }
    }
}
