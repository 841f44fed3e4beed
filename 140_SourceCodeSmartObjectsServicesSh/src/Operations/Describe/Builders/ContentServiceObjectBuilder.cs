/*
 * Describes a SharePoint list or library as a set of SmartObject service objects. The constructor
 * stores the list and its fields and builds the field-based properties once, so every later step
 * shares that same set. CreateServiceObjects collects the list-item object from the base builder,
 * an optional attachment object, one object per eligible field and any document set objects.
 * Non-document-set content types add their methods onto the list-item object in place. Each
 * collected object is then placed in the service folder. AddProperties and AddMethods override
 * base builder hooks, adding the fixed and list-dependent properties and the folder methods.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders
{
    using SharePointService = SourceCode.SmartObjects.Services.SharePoint.SharePointService;
    using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Microsoft.SharePoint.Client;

    using SourceCode.Logging;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Extensions.K2Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Extensions.ServiceSDK;
    using SourceCode.SmartObjects.Services.SharePoint.Factories;
    using SourceCode.SmartObjects.Services.SharePoint.Locators;
    using SourceCode.SmartObjects.Services.SharePoint.Operations.SPContentTypes.Builders;
    using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Builders;
    using SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Builders;
    using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
    using SourceCode.SmartObjects.Services.SharePoint15.Common;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.K2Objects;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

    internal class ContentServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// Source for the field properties and for the per-field service objects. Derived classes
        /// can replace it, but FieldServiceProperties is built only in the constructor and is not
        /// rebuilt when this changes.
        /// </summary>
        public IList<IK2Field> K2Fields { get; protected set; }

        /// <summary>
        /// Supplies the list flags read here: title, base type, versioning, folder creation and
        /// content type support, plus the content type collection.
        /// </summary>
        protected IK2List K2List { get; }

        /// <summary>
        /// Built once from K2Fields by the constructor and shared with the method builders and the
        /// document set builder.
        /// </summary>
        protected IEnumerable<Property> FieldServiceProperties { get; private set; }

        internal ContentServiceObjectBuilder(IOperationContext operationContext, Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition, IK2List k2List, IList<IK2Field> k2Fields)
            : base(operationContext, serviceSettings, logger, serviceObjectDefinition)
        {
            this.K2Fields = k2Fields;
            this.K2List = k2List;

            // Must run after K2Fields is assigned, because the factory reads this.K2Fields; the
            // base constructor has already set the operation context and settings that it also
            // uses.
            this.BuildFieldServiceProperties();
        }

        public override IList<ServiceObject> CreateServiceObjects()
        {
            var serviceObjects = new List<ServiceObject>();

            // Only the first object from the base builder is kept; content type methods are
            // attached to this same instance further down.
            var listItemServiceObject = base.CreateServiceObjects().FirstOrDefault();
            serviceObjects.Add(listItemServiceObject);

            // Returns null here unless a derived class overrides it, so by default no attachment
            // object is added.
            var attachmentServiceObject = this.BuildAttachmentServiceObject();
            if (attachmentServiceObject != null)
            {
                serviceObjects.Add(attachmentServiceObject);
            }

            var fieldSpecificServiceObjects = this.BuildFieldSpecificServiceObjects();
            serviceObjects.AddRange(fieldSpecificServiceObjects);

            // The out list is null when content types are disabled or the list has at most one
            // content type, hence the null check before adding.
            this.CreateContentTypeServiceObjects(listItemServiceObject, this.K2List.GetProperty<BaseType>(SharePointList.BaseType), out var contentTypeServiceObjects);
            if (contentTypeServiceObjects != null && contentTypeServiceObjects.Any())
            {
                serviceObjects.AddRange(contentTypeServiceObjects);
            }

            var listTitle = this.K2List.GetProperty<string>(SharePointList.Title);
            // The site URL comes from the service instance configuration, looked up by the
            // resource label used as the key, and is shared by every object in the loop.
            var siteUrl = this.DescribeOperationContext.ServiceAssemblyBase.Service.ServiceConfiguration[Properties.Resources.label_SiteUrl].ToString();

            // Add service objects to the service folder.
            foreach (var serviceObject in serviceObjects)
            {
                // The relative site URL is read from each object's own metadata and defaults to an
                // empty string when the object does not carry that property.
                serviceObject.AddToServiceFolder(this.DescribeOperationContext.ServiceAssemblyBase.Service, this.DescribeOperationContext, listTitle, serviceObject.MetaData.ServiceProperties.GetServicePropertyValue("RelativeSiteUrl", string.Empty), siteUrl);
            }

            return serviceObjects;
        }

        public override void AddProperties(ServiceObject serviceObject)
        {
            // Field-derived properties come first, sorted by name; the fixed definitions below
            // follow in the order written.
            serviceObject.AddProperties(this.FieldServiceProperties.OrderBy(x => x.Name));
            serviceObject.AddProperty(PropertyDefinitions.CheckOutDocument);
            serviceObject.AddProperty(PropertyDefinitions.DestinationFolderPath);
            serviceObject.AddProperty(PropertyDefinitions.DestinationListTitle);
            serviceObject.AddProperty(PropertyDefinitions.DestinationLibraryTitle);
            serviceObject.AddProperty(PropertyDefinitions.DestinationSiteUrl);
            serviceObject.AddProperty(PropertyDefinitions.SourceFolderPath);
            serviceObject.AddProperty(PropertyDefinitions.SourceListTitle);
            serviceObject.AddProperty(PropertyDefinitions.SourceLibraryTitle);
            serviceObject.AddProperty(PropertyDefinitions.SourceSiteUrl);
            serviceObject.AddProperty(PropertyDefinitions.FileLocation);
            serviceObject.AddProperty(PropertyDefinitions.IgnoreIfExist);
            serviceObject.AddProperty(PropertyDefinitions.NewName);
            serviceObject.AddProperty(PropertyDefinitions.Overwrite);
            serviceObject.AddProperty(PropertyDefinitions.OverwriteMinorVersion);
            serviceObject.AddProperty(PropertyDefinitions.CheckInMinorVersion);
            serviceObject.AddProperty(PropertyDefinitions.IgnoreConflicts);
            serviceObject.AddProperty(PropertyDefinitions.Recursive);
            serviceObject.AddProperty(PropertyDefinitions.RetainCheckout);
            serviceObject.AddProperty(PropertyDefinitions.RowLimit);
            serviceObject.AddProperty(PropertyDefinitions.RecycleBinItemId);
            serviceObject.AddProperty(PropertyDefinitions.IgnoreMissingDocument);
            serviceObject.AddProperty(PropertyDefinitions.IgnoreEmptyPayload);
            serviceObject.AddProperty(PropertyDefinitions.ContinueIfCheckedOut);
            serviceObject.AddProperty(PropertyDefinitions.DeleteCheckedOutDocument);
            serviceObject.AddProperty(PropertyDefinitions.UseCheckedInVersion);
            serviceObject.AddProperty(PropertyDefinitions.UseCheckedOutVersion);
            serviceObject.AddProperty(PropertyDefinitions.IgnoreMissingItem);
            serviceObject.AddProperty(PropertyDefinitions.SharePointTimeZone);
            serviceObject.AddProperty(PropertyDefinitions.ListItemId);

            serviceObject.AddProperty(PropertyDefinitions.UsersAndGroups);
            serviceObject.AddProperty(PropertyDefinitions.PermissionLevel);
            serviceObject.AddProperty(PropertyDefinitions.UsersAndGroupsDisplay);
            serviceObject.AddProperty(PropertyDefinitions.PermissionLevelDisplay);

            serviceObject.AddProperty(PropertyDefinitions.LookupDisplayColumn);
            serviceObject.AddProperty(PropertyDefinitions.LookupDisplayColumnValue);

            serviceObject.AddProperty(PropertyDefinitions.ViewTitle);

            // Versioned lists get properties to create a new version and add comments; unversioned
            // lists get the overwrite property instead, never both.
            if (this.K2List.GetProperty<bool>(SharePointList.EnableVersioning))
            {
                serviceObject.AddProperty(PropertyDefinitions.CreateNewVersion);
                serviceObject.AddProperty(PropertyDefinitions.VersionComments);
            }
            else
            {
                serviceObject.AddProperty(PropertyDefinitions.OverwriteExistingDocument);
            }
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            // Folder methods are added only when the list allows folder creation; otherwise this
            // hook adds nothing.
            if (this.K2List.GetProperty<bool>(SharePointList.EnableFolderCreation))
            {
                var serviceObjectMethodBuilder = new FolderServiceObjectMethodBuilder(this.FieldServiceProperties);
                var methods = serviceObjectMethodBuilder.Create();
                serviceObject.AddMethods(methods);
            }
        }

        // Content type IDs starting with 0x0120 are folders, except document sets and the other listed derived types.
        private bool CheckIfContentTypeIsFolder(string contentTypeId)
        {
            var isFolder = false;

            // Example: "0x01200100" matches 0x0120 and none of the exclusions below, so it is
            // treated as a folder; "0x0120D52000..." first sets true, then the 0x0120D520 check
            // resets it to false.
            if (contentTypeId.StartsWith("0x0120"))
            {
                isFolder = true;

                // Each exclusion can only clear the flag set above, so the order of these checks
                // does not change the result.
                if (contentTypeId.StartsWith("0x0120D520"))
                {
                    isFolder = false;
                }

                if (contentTypeId.StartsWith("0x012002"))
                {
                    isFolder = false;
                }

                if (contentTypeId.StartsWith("0x012004"))
                {
                    isFolder = false;
                }

                if (contentTypeId.StartsWith("0x0120D520A8"))
                {
                    isFolder = false;
                }

                if (contentTypeId.StartsWith("0x0120D520A808"))
                {
                    isFolder = false;
                }
            }

            return isFolder;
        }

        private void CreateContentTypeServiceObjects(ServiceObject contentItemServiceObject, BaseType baseType, out IList<ServiceObject> documentSetServiceObjects)
        {
            // Content type objects and methods are produced only when content types are enabled
            // and the list has more than one; otherwise the out value is null.
            if (this.K2List.GetProperty<bool>(SharePointList.ContentTypesEnabled) && this.K2List.ContentTypes.Count > 1)
            {
                // Narrows the list's content types to those allowed by the configured properties
                // for the SharePoint 15 version.
                var contentTypes = this.K2List.ContentTypes.AsEnumerable().FilterContentTypesByConfiguredProperties(SharePointVersion.Version15);
                var serviceObjects = new List<ServiceObject>();
                foreach (IK2ContentType keyValuePair in contentTypes)
                {
                    var k2ContentType = keyValuePair;

                    // Retrieve the property name and ID from the content type.
                    var name = k2ContentType.GetProperty<string>(SharePointContentType.Name);
                    var id = k2ContentType.GetProperty<string>(SharePointContentType.Id);

                    // Folder content types produce neither methods nor service objects.
                    if (this.CheckIfContentTypeIsFolder(id))
                    {
                        continue;
                    }

                    // A library specific content type is only valid for a document library.
                    if (baseType != BaseType.DocumentLibrary && K2ContentType.IsLibrarySpecificContentType(k2ContentType))
                    {
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_ContentTypeInvalidForList, name));
                    }

                    var methods = default(IList<Method>);

                    // Check if content type IsDocumentSetContentType. If yes, add a document set service object.
                    if (K2ContentType.IsDocumentSetContentType(k2ContentType))
                    {
                        // The definition takes the site URL from the static service configuration,
                        // not from the per-call service configuration read in
                        // CreateServiceObjects.
                        var contentServiceObjectDefinition = new ContentServiceObjectDefinition(this.K2List, k2ContentType, SharePointService.Configuration.SiteUrl);
                        var documentSetServiceObject = new DocumentSetServiceObjectBuilder(this.DescribeOperationContext, this.ServiceSettings, this.Logger, contentServiceObjectDefinition, this.K2Fields, this.FieldServiceProperties, k2ContentType)
                            .CreateServiceObjects()
                            .FirstOrDefault();

                        // Only document set objects are returned through the out list; they reuse
                        // the shared field properties and fields of this list.
                        serviceObjects.Add(documentSetServiceObject);
                        continue;
                    }

                    // For each content type, create a set of content type methods in the object service.
                    var serviceObjectMethodBuilder = new ContentTypeServiceObjectMethodBuilder(contentItemServiceObject, this.FieldServiceProperties, this.K2List, k2ContentType);
                    methods = serviceObjectMethodBuilder.Create();
                    contentItemServiceObject.AddMethods(methods);
                }

                documentSetServiceObjects = serviceObjects;
                return;
            }

            documentSetServiceObjects = null;
        }

        protected void BuildFieldServiceProperties()
        {
            var servicePropertyFactory = new FieldServicePropertyFactory(this.DescribeOperationContext, this.K2Fields, this.ServiceSettings);
            // Turns the list fields into SmartObject properties through the field property
            // factory.
            this.FieldServiceProperties = servicePropertyFactory.Create();
        }

        private IEnumerable<ServiceObject> BuildFieldSpecificServiceObjects()
        {
            var fieldServiceObjects = new List<ServiceObject>();
            foreach (var field in this.K2Fields)
            {
                // Ignore hidden and read-only fields.
                if (field.GetProperty<bool>(SharePointField.Hidden) || field.GetProperty<bool>(SharePointField.ReadOnlyField))
                {
                    continue;
                }

                var fieldServiceObjectLocator = new FieldServiceObjectBuilderLocator(field, this.Logger, this.K2List, this.DescribeOperationContext, this.ServiceSettings);
                var fieldTypeAsString = field.GetProperty<string>(SharePointField.TypeAsString);

                // Ignore fields of type Choice that have an InternalName equal to "ListType".
                if (fieldTypeAsString.Equals("Choice", StringComparison.OrdinalIgnoreCase) && field.GetProperty<string>(SharePointField.InternalName).Equals("ListType", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The locator picks a builder by the field's type string; a null result means that
                // field type has no dedicated object and the field is skipped.
                var fieldServiceObject = fieldServiceObjectLocator.Locate<IServiceObjectBuilder>(fieldTypeAsString);
                if (fieldServiceObject != null)
                {
                    // Only the first object produced by each field builder is kept.
                    var serviceObject = fieldServiceObject.CreateServiceObjects().FirstOrDefault();
                    fieldServiceObjects.Add(serviceObject);
                }
            }

            return fieldServiceObjects;
        }

        public virtual ServiceObject BuildAttachmentServiceObject()
        {
            // Hook for derived builders; returning null tells CreateServiceObjects to add no
            // attachment object.
            return null;
        }
    }
}
