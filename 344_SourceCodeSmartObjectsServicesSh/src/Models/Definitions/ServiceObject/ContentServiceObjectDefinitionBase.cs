/*
 * Builds SharePoint-backed service object definitions for a list, or for one content type of a
 * list, and supplies the pieces that derived classes assemble into a definition. The constructor
 * captures the list, the optional content type and the field set; the content type's fields are
 * used when one is given, otherwise the list's fields, and they are ordered visible first. The
 * static name helpers and the type helpers read list and content type properties.
 * AddContentServiceObjectServiceProperties then turns those reads into one set of named service
 * properties. The constructor leaves Name, DisplayName, Type and ServiceProperties unset for a
 * derived class to fill in.
 */
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject
{
    /// <summary>
    /// Provides an instance of a service object definition.
    /// </summary>
    public abstract class ContentServiceObjectDefinitionBase : IServiceObjectDefinition
    {
        /// <summary>
        /// Gets the service object name to use in the CALRELIO server (i.e. TasksToDOList).
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets the friendly name of the service object (i.e. Tasks - To DO List).
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; protected set; }

        /// <summary>
        /// Gets the service object type.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; protected set; }

        /// <summary>
        /// Gets or sets the service properties.
        /// </summary>
        /// <value>The service properties.</value>
        public ISet<IServicePropertyDefinition> ServiceProperties { get; set; }

        /// <summary>
        /// Gets the CALRELIO list.
        /// </summary>
        /// <value>The CALRELIO list.</value>
        protected IK2List K2List { get; }

        /// <summary>
        /// Gets the CALRELIO fields.
        /// </summary>
        /// <value>The CALRELIO fields.</value>
        protected IList<IK2Field> K2Fields { get; }

        /// <summary>
        /// Gets the CALRELIO content type.
        /// </summary>
        /// <value>The CALRELIO content type.</value>
        protected IK2ContentType K2ContentType { get; }

        /// <summary>
        /// Gets the site URL.
        /// </summary>
        /// <value>The site URL.</value>
        protected string SiteUrl { get; private set; }

        /// <summary>
        /// Gets the server relative URL.
        /// </summary>
        /// <value>The server relative URL.</value>
        protected string ServerRelativeUrl { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentServiceObjectDefinitionBase"/> class.
        /// </summary>
        /// <param name="k2List">The CALRELIO list.</param>
        /// <param name="k2ContentType">The CALRELIO content type.</param>
        /// <param name="siteUrl">The site URL.</param>
        protected ContentServiceObjectDefinitionBase(
            IK2List k2List,
            IK2ContentType k2ContentType,
            string siteUrl)
        {
            K2List = k2List;
            SiteUrl = siteUrl;
            K2ContentType = k2ContentType;
            // The parent web's URL is read once here and later becomes the RelativeSiteUrl service
            // property.
            ServerRelativeUrl = k2List.GetProperty<string>(SharePointList.ParentWebUrl);
            // A content type narrows the field set to that content type's fields. Either way,
            // SortFields puts visible fields ahead of hidden ones, so later first-match searches
            // over K2Fields prefer a visible field.
            K2Fields = k2ContentType != null
                            ? SortFields(k2ContentType.Fields)
                            : SortFields(k2List.Fields);
        }

        /// <summary>
        /// Gets the name of the service object.
        /// </summary>
        /// <param name="k2List">The CALRELIO list.</param>
        /// <param name="k2ContenType">The CALRELIO content type.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <returns></returns>
        protected static string GetName(IK2List k2List, IK2ContentType k2ContenType, string siteUrl)
        {
            var title = k2List.GetProperty<string>(SharePointList.Title);
            var rootFolderUrl = k2List.RootFolder.GetProperty<string>(SharePointRootFolder.ServerRelativeUrl);
            var entityTypeName = k2List.GetProperty<string>(SharePointList.EntityTypeName);

            // Without a content type, the name rests on the list alone.
            if (k2ContenType == null)
            {
                return ConfigHelper.GenerateServiceObjectSystemName(
                    siteUrl,
                    title,
                    rootFolderUrl,
                    entityTypeName);
            }

            // With a content type, its name is appended after a space to both the root folder URL
            // and the entity type name. For example, "/sites/a/Lists/Tasks" and "Task" give
            // "/sites/a/Lists/Tasks Task", so each content type of one list feeds different inputs
            // to the generator.
            var contentTypeName = k2ContenType.GetProperty<string>(SharePointContentType.Name);

            return ConfigHelper.GenerateServiceObjectSystemName(
                siteUrl,
                title,
                rootFolderUrl + " " + contentTypeName,
                entityTypeName + " " + contentTypeName);
        }

        /// <summary>
        /// Gets the display name of the service object.
        /// </summary>
        /// <param name="k2List">The CALRELIO list.</param>
        /// <param name="k2ContentType">Type of the CALRELIO content.</param>
        /// <returns></returns>
        protected static string GetDisplayName(IK2List k2List, IK2ContentType k2ContentType)
        {
            var title = k2List.GetProperty<string>(SharePointList.Title);

            // With no content type, the display name is just the list title.
            if (k2ContentType == null)
            {
                return title;
            }

            var name = k2ContentType.GetProperty<string>(SharePointContentType.Name);

            // For example, title "Tasks" and content type "To Do" give "Tasks - To Do".
            return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", title, name);
        }

        /// <summary>
        /// Gets the type of the service object.
        /// </summary>
        /// <returns></returns>
        protected string GetServiceObjectType()
        {
            // Only document libraries can yield a document type. Every other base type falls
            // through to "List".
            if (K2List.GetProperty<int>(SharePointList.BaseType) == (int)Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
            {
                // A library taken without a content type is treated as plain documents.
                if (K2ContentType == null)
                {
                    return "Document";
                }

                // A content type whose Id begins with the document set base Id, compared
                // case-insensitively, is a document set. Any other content type in a library falls
                // through to "List".
                if (K2ContentType.GetProperty<string>(SharePointContentType.Id).StartsWith(ConfigHelper.BaseDocumentSetId, StringComparison.OrdinalIgnoreCase))
                {
                    return "Document Set";
                }
            }

            // This value is also the key used by the switch in
            // AddContentServiceObjectServiceProperties, where "List" lands in the default branch.
            return "List";
        }

        /// <summary>
        /// Gets the type service property.
        /// </summary>
        /// <returns></returns>
        protected string GetTypeServiceProperty()
        {
            // This repeats the decision in GetServiceObjectType but returns the spellings stored
            // in the Type service property ("DocumentSet" and "ListItem" instead of "Document Set"
            // and "List"). Both methods must change together.
            if (K2List.GetProperty<int>(SharePointList.BaseType) == (int)Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
            {
                if (K2ContentType == null)
                {
                    return "Document";
                }

                if (K2ContentType.GetProperty<string>(SharePointContentType.Id).StartsWith(ConfigHelper.BaseDocumentSetId, StringComparison.OrdinalIgnoreCase))
                {
                    return "DocumentSet";
                }
            }

            return "ListItem";
        }

        /// <summary>
        /// Creates the service object service properties.
        /// </summary>
        /// <param name="serviceObjectType">Type of the service object.</param>
        /// <returns></returns>
        protected ISet<IServicePropertyDefinition> AddContentServiceObjectServiceProperties(string serviceObjectType)
        {
            // The argument selects only the AssociationType value. The case labels are matched
            // exactly and case-sensitively, so any unlisted value, such as "List", takes the
            // default branch and gets "ListItem", as "Attachment" does.
            switch (serviceObjectType)
            {
                case "Attachment":
                    return AddListSmartObjServiceProperties(serviceObjectType, "ListItem");

                case "Choice":
                    return AddListSmartObjServiceProperties(serviceObjectType, "Choice");

                case "Lookup":
                    return AddListSmartObjServiceProperties(serviceObjectType, "Lookup");

                case "Document":
                    return AddListSmartObjServiceProperties(serviceObjectType, "Document");

                // The spaced label maps to the unspaced association value.
                case "Document Set":
                    return AddListSmartObjServiceProperties(serviceObjectType, "DocumentSet");

                case "TaxonomyField":
                    return AddListSmartObjServiceProperties(serviceObjectType, "TaxonomyField");

                case "UserGroupField":
                    return AddListSmartObjServiceProperties(serviceObjectType, "UserGroupField");

                default:
                    return AddListSmartObjServiceProperties(
                        serviceObjectType,
                        "ListItem");
            }
        }

        private ISet<IServicePropertyDefinition> AddListSmartObjServiceProperties(string serviceObjectType,
            string associationTypeValue)
        {
            // The Type property comes from the list and content type, not from serviceObjectType.
            // A "Lookup" object on a document library therefore still gets Type "Document".
            var infoServiceProperty = ServicePropertyDefinition.GetInstance(
                        "Type",
                        GetTypeServiceProperty());
            var listIdServiceProperty = ServicePropertyDefinition.GetInstance(
                "ListId",
                K2List.GetProperty<string>(SharePointList.Id));
            var listTitleServiceProperty = ServicePropertyDefinition.GetInstance(
                "ListTitle",
                K2List.GetProperty<string>(SharePointList.Title));
            var listNameServiceProperty = ServicePropertyDefinition.GetInstance(
                "ListName",
                K2List.RootFolder.GetProperty<string>(SharePointRootFolder.Name));
            var listHashServiceProperty = ServicePropertyDefinition.GetInstance(
                "ListHash",
                ServiceObjectHelper.GetSchemaHashCode(K2List.GetProperty<string>(SharePointList.SchemaXml)));
            // No content type yields an empty ContentTypeId rather than null.
            var contentTypIdServiceProperty = ServicePropertyDefinition.GetInstance(
                "ContentTypeId",
                K2ContentType == null ? string.Empty : K2ContentType.GetProperty<string>(SharePointContentType.Id));
            // The type is fully qualified because the protected property K2List hides the type
            // name inside this class.
            var defaultContentType = Models.K2List.GetDefaultContentType(K2List);
            var defaultContentTypeIdServiceProperty = ServicePropertyDefinition.GetInstance(
                "DefaultContentTypeId",
                defaultContentType.GetProperty<string>(SharePointContentType.Id));
            // Booleans are stored as bool.ToString() text, i.e. "True" or "False".
            var contentTypesEnabledServiceProperty = ServicePropertyDefinition.GetInstance(
                "ContentTypesEnabled",
                K2List.GetProperty<bool>(SharePointList.ContentTypesEnabled).ToString());
            // The base type integer is cast to the client enum and stored by name, for example
            // "DocumentLibrary".
            var baseTypeServiceProperty = ServicePropertyDefinition.GetInstance(
                "BaseType",
                ((Microsoft.SharePoint.Client.BaseType)K2List.GetProperty<int>(SharePointList.BaseType)).ToString());
            var baseTemplateServiceProperty = ServicePropertyDefinition.GetInstance(
                "BaseTemplate",
                K2List.GetProperty<string>(SharePointList.BaseTemplate));
            var enableAttachmentsServiceProperty = ServicePropertyDefinition.GetInstance(
                "AttachmentsEnabled",
                K2List.GetProperty<bool>(SharePointList.EnableAttachments).ToString());
            var associationTypeServiceProperty = ServicePropertyDefinition.GetInstance(
                "AssociationType",
                associationTypeValue);
            // Relationships is a semicolon-terminated list of lookup target lists built by
            // GetRelationships.
            var relationshipsServiceProperty = ServicePropertyDefinition.GetInstance(
                "Relationships",
                GetRelationships(serviceObjectType));
            var imageUrlServiceProperty = ServicePropertyDefinition.GetInstance(
                "ImageUrl",
                K2List.GetProperty<string>(SharePointList.ImageUrl));

            IServicePropertyDefinition readOnlyContentTypesServiceProperty;

            // Only the default content type is checked. Its Id is recorded when it is read-only,
            // otherwise the property is an empty string.
            if (defaultContentType.GetProperty<bool>(SharePointContentType.ReadOnly))
            {
                var defaultContentTypeId = defaultContentType.GetProperty<string>(SharePointContentType.Id);
                readOnlyContentTypesServiceProperty = ServicePropertyDefinition.GetInstance(
                    "ReadOnlyContentTypes",
                    defaultContentTypeId);
            }
            else
            {
                readOnlyContentTypesServiceProperty = ServicePropertyDefinition.GetInstance(
                    "ReadOnlyContentTypes",
                    string.Empty);
            }

            IServicePropertyDefinition relativeSiteUrlServiceProperty = ServicePropertyDefinition.GetInstance("RelativeSiteUrl", ServerRelativeUrl);

            // The set holds sixteen properties.
            return new HashSet<IServicePropertyDefinition>
            {
                infoServiceProperty,
                listIdServiceProperty,
                listTitleServiceProperty,
                listNameServiceProperty,
                listHashServiceProperty,
                contentTypIdServiceProperty,
                defaultContentTypeIdServiceProperty,
                contentTypesEnabledServiceProperty,
                readOnlyContentTypesServiceProperty,
                baseTypeServiceProperty,
                baseTemplateServiceProperty,
                enableAttachmentsServiceProperty,
                associationTypeServiceProperty,
                relationshipsServiceProperty,
                relativeSiteUrlServiceProperty,
                imageUrlServiceProperty
            };
        }

        private string GetRelationships(string serviceObjectType)
        {
            // Document sets get no relationships. The test is an exact, case-sensitive match on
            // the spaced form "Document Set".
            if (serviceObjectType.Equals("Document Set"))
            {
                return string.Empty;
            }

            var relationships = string.Empty;

            // K2Fields is already restricted to the content type's fields when one was given, so
            // relationships come only from those fields.
            foreach (var field in K2Fields)
            {
                if (!field.GetProperty<bool>("hidden"))
                {
                    var fieldType = field.GetProperty<string>(SharePointField.TypeAsString);

                    // Both single-value and multi-value lookups count, compared
                    // case-insensitively.
                    if (fieldType.Equals(
                        "Lookup",
                        StringComparison.OrdinalIgnoreCase) ||
                        fieldType.Equals(
                        "LookupMulti",
                        StringComparison.OrdinalIgnoreCase))
                    {
                        // A lookup list is appended only once, since it is skipped when the
                        // accumulated string already contains it. For example, fields pointing to
                        // lists X, X and Y give "X;Y;".
                        if (
                            field.GetProperty<bool>(SharePointField.IsRelationship) &&
                            !relationships.Contains(field.GetProperty<string>(SharePointField.LookupList)))
                        {
                            relationships +=
                                $"{field.GetProperty<string>(SharePointField.LookupList)};";
                        }
                    }
                }
            }

            // An empty string means no visible relationship lookups were found.
            return relationships;
        }

        /// <summary>
        /// Sorts the fields.
        /// </summary>
        /// <param name="fields">The fields.</param>
        /// <returns></returns>
        protected static IList<IK2Field> SortFields(IEnumerable<IK2Field> fields)
        {
            var visibleFields = new List<IK2Field>();
            var hiddenFields = new List<IK2Field>();
            // The loop keeps the original order within each group.
            foreach (var field in fields)
            {
                if (!field.GetProperty<bool>(SharePointField.Hidden))
                {
                    visibleFields.Add(field);
                }
                else
                {
                    hiddenFields.Add(field);
                }
            }
            // Union concatenates visible then hidden and drops repeats under the field type's
            // equality. For example, [A hidden, B, C hidden, D] becomes [B, D, A, C]. Empty input
            // gives an empty list.
            return visibleFields.Union(hiddenFields).ToList();
        }
    }
}
