/*
 * Builds designer data-source descriptions (Source objects) for two hard-coded field layouts: one
 * for list and content type metadata, one for the values used to produce list form URLs. Both
 * methods follow the same path. They reject null arguments, create a Source tied to the cached
 * SmartObject's name and id in a method context keyed by the associated control's Guid, and then
 * fill its Fields from a literal table of name and data type pairs. The class keeps no state, so
 * the methods can be called in any order, and each call constructs a new Source.
 */
#region Using directives

using System;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using DataType = SourceCode.Forms.Authoring.DataType;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Management
{
    /// <summary>
    /// Has no fields. Each method reads only its two arguments and the literal field tables written
    /// inside it.
    /// </summary>
    public static class SmartObjectSourceGeneration
    {
        /// <summary>
        /// Generates the content types by list ID source.
        /// </summary>
        /// <param name="serviceObjectCache">The service object cache.</param>
        /// <param name="associatedControl">The associated control.</param>
        /// <returns>Source.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// serviceObjectCache
        /// or
        /// associatedControl
        /// </exception>
        public static Source GenerateContentTypeByListIdSource(ServiceObjectCache serviceObjectCache, PersistableObject associatedControl)
        {
            // serviceObjectCache is checked before associatedControl, so when both are null the
            // ArgumentNullException names serviceObjectCache. Without these guards, the
            // constructor arguments below would dereference the null reference and throw a
            // NullReferenceException that does not say which argument was missing.
            if (serviceObjectCache == null)
            {
                throw new ArgumentNullException(nameof(serviceObjectCache));
            }
            if (associatedControl == null)
            {
                throw new ArgumentNullException(nameof(associatedControl));
            }

            // The five constructor arguments are, in order: the SmartObject name, the
            // ServiceObject source type, the SmartObject id, the Method context type, and the
            // control Guid's string form. The Fields block has no "new", so C# calls
            // Add(FieldType, name, DataType) on the collection the constructor already placed in
            // Fields, one call per entry in listed order. Names are plain strings, so the compiler
            // cannot catch a misspelling. Most entries are Text; Fields and Views are DataTable,
            // Description is Memo, and ItemCount is Numeric.
            var containingSource = new Source(
                serviceObjectCache.SmartObjectName,
                ViewSourceType.ServiceObject,
                serviceObjectCache.SmartObjectId,
                ViewSourceContextType.Method,
                associatedControl.Guid.ToString())
            {
                Fields =
                {
                    { FieldType.Property, "Id", DataType.Guid },
                    { FieldType.Property, "Title", DataType.Text },
                    { FieldType.Property, "Name", DataType.Text },
                    { FieldType.Property, "Description", DataType.Memo },
                    { FieldType.Property, "ListTemplate", DataType.Text },
                    { FieldType.Property, "ListTemplateId", DataType.Text },
                    { FieldType.Property, "BaseType", DataType.Text },
                    { FieldType.Property, "BaseTypeId", DataType.Text },
                    { FieldType.Property, "Folder", DataType.Text },
                    { FieldType.Property, "Url", DataType.Text },
                    { FieldType.Property, "RelativeUrl", DataType.Text },
                    { FieldType.Property, "K2_Int_SubSiteRelativeUrl", DataType.Text },
                    { FieldType.Property, "AllowContentTypes", DataType.Boolean },
                    { FieldType.Property, "ContentTypesEnabled", DataType.Boolean },
                    { FieldType.Property, "Created", DataType.DateTime },
                    { FieldType.Property, "DefaultContentApprovalWorkflowId", DataType.Guid },
                    { FieldType.Property, "DefaultDisplayFormUrl", DataType.Text },
                    { FieldType.Property, "DefaultEditFormUrl", DataType.Text },
                    { FieldType.Property, "DefaultNewFormUrl", DataType.Text },
                    { FieldType.Property, "DocumentTemplateUrl", DataType.Text },
                    { FieldType.Property, "DraftVersionVisibility", DataType.Text },
                    { FieldType.Property, "EnableAttachments", DataType.Boolean },
                    { FieldType.Property, "EnableFolderCreation", DataType.Boolean },
                    { FieldType.Property, "EnableMinorVersions", DataType.Boolean },
                    { FieldType.Property, "EnableModeration", DataType.Boolean },
                    { FieldType.Property, "EnableVersioning", DataType.Boolean },
                    { FieldType.Property, "EntityTypeName", DataType.Text },
                    { FieldType.Property, "Fields", DataType.DataTable },
                    { FieldType.Property, "ForceCheckout", DataType.Boolean },
                    { FieldType.Property, "HasExternalDataSource", DataType.Boolean },
                    { FieldType.Property, "Hidden", DataType.Boolean },
                    { FieldType.Property, "IsApplicationList", DataType.Boolean },
                    { FieldType.Property, "IsCatalog", DataType.Boolean },
                    { FieldType.Property, "ItemCount", DataType.Numeric },
                    { FieldType.Property, "LastItemDeletedDate", DataType.DateTime },
                    { FieldType.Property, "LastItemModifiedDate", DataType.DateTime },
                    { FieldType.Property, "MultipleDataList", DataType.Boolean },
                    { FieldType.Property, "NoCrawl", DataType.Boolean },
                    { FieldType.Property, "OnQuickLaunch", DataType.Boolean },
                    { FieldType.Property, "ParentWebUrl", DataType.Text },
                    { FieldType.Property, "ParentWebTitle", DataType.Text },
                    { FieldType.Property, "RootFolderName", DataType.Text },
                    { FieldType.Property, "SchemaXml", DataType.Text },
                    { FieldType.Property, "ServerRelativeUrl", DataType.Text },
                    { FieldType.Property, "TemplateFeatureId", DataType.Guid },
                    { FieldType.Property, "Views", DataType.DataTable },
                    { FieldType.Property, "WorkflowAssociationIds", DataType.Text },
                    { FieldType.Property, "ListRecycleBinGuid", DataType.Guid },
                    { FieldType.Property, "Group", DataType.Text },
                    { FieldType.Property, "Readonly", DataType.Boolean },
                    { FieldType.Property, "IsListSupported", DataType.Boolean },
                    { FieldType.Property, "IncludeFolderContentType", DataType.Boolean },
                    { FieldType.Property, "ContentTypeId", DataType.Text },
                    { FieldType.Property, "UseExistingList", DataType.Boolean },
                    { FieldType.Property, "IgnoreMissingList", DataType.Boolean },
                    { FieldType.Property, "FieldID", DataType.Guid },
                    { FieldType.Property, "FieldTypeAsString", DataType.Text },
                    { FieldType.Property, "FieldSmoType", DataType.Text },
                    { FieldType.Property, "FieldInternalName", DataType.Text },
                    { FieldType.Property, "FieldDefaultValue", DataType.Text },
                    { FieldType.Property, "EntityPropertyName", DataType.Text },
                    { FieldType.Property, "MetaDataXml", DataType.Text },
                    { FieldType.Property, "IncludeHiddenContentTypes", DataType.Boolean }
                }
            };

            // The Source is returned as built. This method adds only the property fields listed
            // above and sets nothing else on the object.
            return containingSource;
        }

        /// <summary>
        /// Generates the get list forms URL source.
        /// </summary>
        /// <param name="serviceObjectCache">The service object cache.</param>
        /// <param name="associatedControl">The associated control.</param>
        /// <returns>Source.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// serviceObjectCache
        /// or
        /// associatedControl
        /// </exception>
        public static Source GenerateGetListFormsUrl(ServiceObjectCache serviceObjectCache, PersistableObject associatedControl)
        {
            // Same guard order as the content type method: serviceObjectCache first, then
            // associatedControl. For example, passing a valid cache with a null control throws an
            // ArgumentNullException naming associatedControl before any Source is created.
            if (serviceObjectCache == null)
            {
                throw new ArgumentNullException(nameof(serviceObjectCache));
            }
            if (associatedControl == null)
            {
                throw new ArgumentNullException(nameof(associatedControl));
            }

            // Built with the same constructor arguments as the content type source, so the two
            // differ only in their field tables. Here the list key is ListId (Guid), whereas the
            // other table uses Id. Title, EntityTypeName, RelativeUrl and
            // K2_Int_SubSiteRelativeUrl appear in both tables with the same Text type.
            // ListEnableAttachments and ListIsDefaultContentType are the only Boolean entries, and
            // every other entry after ListId is Text. Any change to a name that appears in both
            // tables has to be made in both methods to keep them consistent.
            var containingSource = new Source(
                serviceObjectCache.SmartObjectName,
                ViewSourceType.ServiceObject,
                serviceObjectCache.SmartObjectId,
                ViewSourceContextType.Method,
                associatedControl.Guid.ToString())
            {
                Fields =
                {
                    { FieldType.Property, "ListId", DataType.Guid },
                    { FieldType.Property, "Title", DataType.Text },
                    { FieldType.Property, "NewFormSmOMethodSystemName", DataType.Text },
                    { FieldType.Property, "EditOrDisplayFormSmOMethodSystemName", DataType.Text },
                    { FieldType.Property, "LoadActionMethod", DataType.Text },
                    { FieldType.Property, "FormTitle", DataType.Text },
                    { FieldType.Property, "SmartForms_Runtime_URL", DataType.Text },
                    { FieldType.Property, "Solution_Designers", DataType.Text },
                    { FieldType.Property, "Solution_Participants", DataType.Text },
                    { FieldType.Property, "SmartForms_Runtime", DataType.Text },
                    { FieldType.Property, "SmartForms_Designer", DataType.Text },
                    { FieldType.Property, "Application_Full_Control", DataType.Text },
                    { FieldType.Property, "Forms_Base_URL", DataType.Text },
                    { FieldType.Property, "SPServerVersion", DataType.Text },
                    { FieldType.Property, "ListBaseType", DataType.Text },
                    { FieldType.Property, "ListDefaultContentType", DataType.Text },
                    { FieldType.Property, "K2_Int_FormsUrlXml", DataType.Text },
                    { FieldType.Property, "K2_Int_NewFormUrl", DataType.Text },
                    { FieldType.Property, "K2_Int_EditFormUrl", DataType.Text },
                    { FieldType.Property, "K2_Int_DisplayFormUrl", DataType.Text },
                    { FieldType.Property, "ListEnableAttachments", DataType.Boolean },
                    { FieldType.Property, "EntityTypeName", DataType.Text },
                    { FieldType.Property, "ListServerRelativeUrl", DataType.Text },
                    { FieldType.Property, "ListRelationshipType", DataType.Text },
                    { FieldType.Property, "ListContentTypeName", DataType.Text },
                    { FieldType.Property, "ListContentTypeId", DataType.Text },
                    { FieldType.Property, "ListIsDefaultContentType", DataType.Boolean },
                    { FieldType.Property, "UserIds", DataType.Text },
                    { FieldType.Property, "GroupIds", DataType.Text },
                    { FieldType.Property, "HostServerConnectionString", DataType.Text },
                    { FieldType.Property, "K2Label", DataType.Text },
                    { FieldType.Property, "K2FQN", DataType.Text },
                    { FieldType.Property, "K2Mail", DataType.Text },
                    { FieldType.Property, "RelativeUrl", DataType.Text },
                    { FieldType.Property, "SmartObjectSystemName", DataType.Text },
                    { FieldType.Property, "ServiceObjectXml", DataType.Text },
                    { FieldType.Property, "K2_Int_SubSiteRelativeUrl", DataType.Text }
                }
            };

            // Returned without further processing. Each call creates its own Source with new, so
            // callers receive a separate object from every invocation.
            return containingSource;
        }
    }
}
