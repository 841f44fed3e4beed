/*
 * Describes the SharePoint list service object by filling a ServiceObject with its property set
 * and method set. The constructor passes the list service object definition to the
 * ServiceObjectBuilderBase constructor and creates the method builder. AddProperties puts a fixed
 * set of property definitions on the object, and AddMethods hands the method list over to it.
 * Neither override reads the operation context, settings or logger given to the constructor; those
 * are passed only to the base class.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders
{
	/// <summary>
	/// Supplies the list-specific half of a ServiceObjectBuilderBase: the two overrides fill in
	/// properties and methods for the definition that the constructor hands to the base.
	/// </summary>
	internal class ListServiceObjectBuilder : ServiceObjectBuilderBase
	{
		/// <summary>
		/// Set once in the constructor and not reassigned anywhere in this class, so one method
		/// builder serves every AddMethods call on this builder.
		/// </summary>
		private ListServiceObjectMethodBuilder _listServiceObjectMethodBuilder;

		/// <summary>
		/// All three arguments are forwarded unchanged to the base, along with
		/// ManagementServiceObjectDefinitions.ListServiceObject, which ties this builder to the
		/// list service object definition.
		/// </summary>
		internal ListServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings, ILogger logger)
			: base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.ListServiceObject)
		{
			// Takes no arguments, so method construction here depends on nothing from the context,
			// settings or logger.
			_listServiceObjectMethodBuilder = new ListServiceObjectMethodBuilder();
		}

		#region Overrides of ServiceObjectBuilderBase

		/// <summary>
		/// Adds every property unconditionally in the sequence written, so the resulting property
		/// set is the same on every call. Most entries are shared PropertyDefinitions instances;
		/// three are built inline further down.
		/// </summary>
		public override void AddProperties(ServiceObject serviceObject)
		{
			serviceObject.AddProperty(PropertyDefinitions.PermissionLevel);
			serviceObject.AddProperty(PropertyDefinitions.UsersAndGroups);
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
			serviceObject.AddProperty(PropertyDefinitions.RelativeUrl);
			serviceObject.AddProperty(PropertyDefinitions.SubSiteRelativeUrl);
			serviceObject.AddProperty(PropertyDefinitions.AllowContentTypes);
			serviceObject.AddProperty(PropertyDefinitions.ContentTypesEnabled);
			serviceObject.AddProperty(PropertyDefinitions.Created);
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
			serviceObject.AddProperty(PropertyDefinitions.EntityTypeName);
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
			serviceObject.AddProperty(PropertyDefinitions.ParentWebTitle);
			serviceObject.AddProperty(PropertyDefinitions.RootFolderName);
			serviceObject.AddProperty(PropertyDefinitions.SchemaXml);
			serviceObject.AddProperty(PropertyDefinitions.ServerRelativeUrl);
			serviceObject.AddProperty(PropertyDefinitions.TemplateFeatureId);
			serviceObject.AddProperty(PropertyDefinitions.Views);
			serviceObject.AddProperty(PropertyDefinitions.WorkflowAssociationIds);
			serviceObject.AddProperty(PropertyDefinitions.ListRecycleBinGuid);
			serviceObject.AddProperty(PropertyDefinitions.ContentTypeGroup);
			serviceObject.AddProperty(PropertyDefinitions.ReadOnly);
			serviceObject.AddProperty(PropertyDefinitions.IsListSupported);
			serviceObject.AddProperty(PropertyDefinitions.IncludeFolderContentType);
			serviceObject.AddProperty(PropertyDefinitions.ContentTypeId);
			serviceObject.AddProperty(PropertyDefinitions.UseExistingList);
			serviceObject.AddProperty(PropertyDefinitions.IgnoreMissingList);
			serviceObject.AddProperty(PropertyDefinitions.FieldId);
			serviceObject.AddProperty(PropertyDefinitions.FieldTypeAsString);
			serviceObject.AddProperty(PropertyDefinitions.FieldSmartObjectType);
			serviceObject.AddProperty(PropertyDefinitions.FieldInternalName);
			serviceObject.AddProperty(PropertyDefinitions.FieldDefaultValue);
			serviceObject.AddProperty(PropertyDefinitions.EntityPropertyName);
			serviceObject.AddProperty(PropertyDefinitions.MetaDataXml);
			serviceObject.AddProperty(PropertyDefinitions.IncludeHiddenContentTypes);
			serviceObject.AddProperty(PropertyDefinitions.DefaultContentTypeId);
			serviceObject.AddProperty(PropertyDefinitions.ListExists);
			serviceObject.AddProperty(PropertyDefinitions.ContentTypeName);
			serviceObject.AddProperty(PropertyDefinitions.IncludeInvalidRedirectContentTypes);
			serviceObject.AddProperty(PropertyDefinitions.IncludeUnsupportedContentTypes);
			// Only the Name of this definition is reused. The type string "System.String", the
			// zero value of SoType and the display metadata from Resources are set here. Changing
			// the definition's other members therefore has no effect on this object, but renaming
			// it does.
			serviceObject.AddProperty(
				new Property(
					PropertyDefinitions.SpecifiedPropertiesByIdOrTitle.Name,
					"System.String",
					default(SoType),
					new MetaData(Resources.label_SpecifiedInputPropertiesByIdOrTitle, Resources.label_SpecifiedInputPropertiesByIdOrTitleDescription)));
			// Built the same way as the entry above, reusing only the definition's Name with its
			// own labels. Keep the two label and description resource pairs matched to their names
			// so the input property is shown with the right text.
			serviceObject.AddProperty(
				new Property(
					PropertyDefinitions.SpecifiedProperties.Name,
					"System.String",
					default(SoType),
					new MetaData(Resources.label_SpecifiedInputProperties, Resources.label_SpecifiedInputPropertiesDescription)));
			// Unlike the two neighbouring "specified" entries, this one is added as the shared
			// definition itself, keeping whatever type and metadata that definition carries.
			serviceObject.AddProperty(PropertyDefinitions.SpecifiedReturnProperties);
			// Third inline property, paired by name with SpecifiedPropertiesByIdOrTitle above. It
			// uses the same fixed type and SoType but its own value-specific labels.
			serviceObject.AddProperty(
				new Property(
					PropertyDefinitions.SpecifiedPropertiesByIdOrTitleValue.Name,
					"System.String",
					default(SoType),
					new MetaData(Resources.label_SpecifiedInputPropertiesByIdOrTitleValue, Resources.label_SpecifiedInputPropertiesByIdOrTitleValueDescription)));
			// From here to the end, the remaining entries go back to being added as shared
			// definitions without any local overrides.
			serviceObject.AddProperty(PropertyDefinitions.RebuildListFieldCache);
			serviceObject.AddProperty(PropertyDefinitions.Value);
            serviceObject.AddProperty(PropertyDefinitions.ListItemIdWithoutInternalUse);
            serviceObject.AddProperty(PropertyDefinitions.FieldSourceId);
			serviceObject.AddProperty(PropertyDefinitions.ContentTypes);
		}

		/// <summary>
		/// Delegates all method construction to the method builder. It asks that builder on each
		/// call rather than keeping a stored list in this class.
		/// </summary>
		public override void AddMethods(ServiceObject serviceObject)
		{
			// Create is called with no input, so the method set it returns cannot vary with the
			// service object passed to this override.
			IList<Method> methods = _listServiceObjectMethodBuilder.Create();

			// Adds the whole returned list in one call through the AddMethods extension, rather
			// than adding the methods one at a time as the properties are added.
			serviceObject.AddMethods(methods);
		}

		#endregion
	}
}
