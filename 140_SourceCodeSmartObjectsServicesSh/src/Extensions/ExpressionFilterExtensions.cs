/*
 * Narrows collections of content type, list and field filter objects to what the SharePoint
 * configuration includes or excludes. Each method gathers ConfigProperty entries from the
 * version's client configuration (Client14Config for SharePoint 2010, Client15Config for any other
 * value). Some methods also add entries parsed from override XML in
 * SharePointService.Configuration. ExpressionBuilder turns the entries into a predicate that is
 * compiled and applied. Include methods return the matching items, while exclude methods return
 * everything except the matches, compared by an identity key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Extensions
{
    internal static class ExpressionFilterExtensions
    {
        /// <summary>
        /// Returns the content types selected by the version's included content type properties.
        /// When none are configured it returns null rather than an empty list, so null means no
        /// include filter applies, not an empty result.
        /// </summary>
        internal static List<ContentTypeExpressionFilter> FilterContentTypesByIncludeConfiguration(this IEnumerable<ContentTypeExpressionFilter> contentTypeExpressionFilters, SharePointVersion sharePointVersion)
        {
            var combinedContentTypeConfigProperties = new List<ConfigProperty>();

            if (sharePointVersion == SharePointVersion.SharePoint2010)
                combinedContentTypeConfigProperties.AddRange(SharePointConfig.Client14Config.IncludedContentTypeProperties.ToList());
            else
                combinedContentTypeConfigProperties.AddRange(SharePointConfig.Client15Config.IncludedContentTypeProperties.ToList());

            if (combinedContentTypeConfigProperties == null)
                throw new ArgumentNullException(nameof(contentTypeExpressionFilters));

            if (combinedContentTypeConfigProperties.Count <= 0)
                return null;

            // ExpressionBuilder turns the collected properties into an expression tree, which is
            // compiled once per call into a delegate and then used for every element in Where.
            var contentTypeExpressionFilter = ExpressionBuilder.GetExpression<ContentTypeExpressionFilter>(combinedContentTypeConfigProperties).Compile();
            var filteredContentTypes = contentTypeExpressionFilters.Where(contentTypeExpressionFilter).ToList();
            return filteredContentTypes;
        }

        /// <summary>
        /// Builds a predicate from the version's excluded content type properties and returns the
        /// input minus every content type it matches. It returns null when no exclusion properties
        /// exist.
        /// </summary>
        internal static IEnumerable<ContentTypeExpressionFilter> FilterContentTypesByExcludeConfiguration(this List<ContentTypeExpressionFilter> contentTypeExpressionFilters, SharePointVersion sharePointVersion)
        {
            var combinedContentTypeConfigProperties = new List<ConfigProperty>();

            if (sharePointVersion == SharePointVersion.SharePoint2010)
                combinedContentTypeConfigProperties.AddRange(SharePointConfig.Client14Config.ExcludedContentTypeProperties.ToList());
            else
                combinedContentTypeConfigProperties.AddRange(SharePointConfig.Client15Config.ExcludedContentTypeProperties.ToList());

            if (combinedContentTypeConfigProperties == null)
                throw new ArgumentNullException(nameof(contentTypeExpressionFilters));

            if (combinedContentTypeConfigProperties.Count <= 0)
                return null;

            var contentTypeExpressionFilter = ExpressionBuilder.GetExpression<ContentTypeExpressionFilter>(combinedContentTypeConfigProperties).Compile();
            var contentTypesToExclude = contentTypeExpressionFilters.Where(contentTypeExpressionFilter).ToList();
            // Removal compares Id, so an element is also dropped when it shares an Id with a
            // matched one. For example, with Ids 1, 2, 3 and a predicate matching only 2, the
            // result is [1, 3].
            return contentTypeExpressionFilters.Where(fct => contentTypesToExclude.All(cte => cte.Id != fct.Id)).ToList();
        }

        /// <summary>
        /// Entries from the IncludedLists override XML are added before the version's included list
        /// template properties, and both sets feed a single predicate. The method returns null only
        /// when both are empty.
        /// </summary>
        internal static List<ListExpressionFilter> FilterListsByIncludeConfiguration(this IEnumerable<ListExpressionFilter> listExpressionFilters, SharePointVersion sharePointVersion)
        {
            var config = SharePointService.Configuration;
            var combinedListConfigProperties = new List<ConfigProperty>();

            if (!string.IsNullOrEmpty(config.IncludedLists))
            {
                var includedListsProperties = ParseOverrideXmlConfig(config.IncludedLists, SharePointConfigObjectType.List);
                combinedListConfigProperties.AddRange(includedListsProperties);
            }

            if (sharePointVersion == SharePointVersion.SharePoint2010)
                combinedListConfigProperties.AddRange(SharePointConfig.Client14Config.IncludedListTemplateProperties.ToList());
            else
                combinedListConfigProperties.AddRange(SharePointConfig.Client15Config.IncludedListTemplateProperties.ToList());

            if (combinedListConfigProperties == null)
                throw new ArgumentNullException(nameof(listExpressionFilters));

            if (combinedListConfigProperties.Count <= 0)
                return null;

            var listExpressionFilter = ExpressionBuilder.GetExpression<ListExpressionFilter>(combinedListConfigProperties).Compile();
            return listExpressionFilters.Where(listExpressionFilter).ToList();
        }

        /// <summary>
        /// The exclusion set is the version's excluded field properties plus the ExcludedFields
        /// override. Entries parsed from the IncludedFields override are then removed from that
        /// set, so an explicit include can cancel a matching exclusion.
        /// </summary>
        internal static IEnumerable<FieldExpressionFilter> FilterFieldsByExcludeConfiguration(this IList<FieldExpressionFilter> fieldExpressionFilters, SharePointVersion sharePointVersion)
        {
            var config = SharePointService.Configuration;
            var combinedConfigProperties = new List<ConfigProperty>();

            if (sharePointVersion == SharePointVersion.SharePoint2010)
                combinedConfigProperties.AddRange(SharePointConfig.Client14Config.ExcludedFieldProperties.ToList());
            else
                combinedConfigProperties.AddRange(SharePointConfig.Client15Config.ExcludedFieldProperties.ToList());

            if (!string.IsNullOrEmpty(config.ExcludedFields))
            {
                var excludedFieldsProperties = ParseOverrideXmlConfig(config.ExcludedFields, SharePointConfigObjectType.Field);
                combinedConfigProperties.AddRange(excludedFieldsProperties);
            }

            if (!string.IsNullOrEmpty(config.IncludedFields))
            {
                var includedFieldsProperties = ParseOverrideXmlConfig(config.IncludedFields, SharePointConfigObjectType.Field);
                // For example, an exclusion set of [Title=A, Hidden=True] with the include
                // override [Title=A] leaves [Hidden=True], provided ConfigProperty.Equals treats
                // the two Title entries as equal.
                combinedConfigProperties = RemoveItemsFromConfigCollection(combinedConfigProperties, includedFieldsProperties);
            }

            if (combinedConfigProperties == null)
                throw new ArgumentNullException(nameof(fieldExpressionFilters));

            if (combinedConfigProperties.Count <= 0)
                return null;

            var fieldExpressionFilter = ExpressionBuilder.GetExpression<FieldExpressionFilter>(combinedConfigProperties).Compile();
            var fieldsToExclude = fieldExpressionFilters.Where(fieldExpressionFilter).ToList();
            // Fields are compared by InternalName, so every input field whose InternalName matches
            // an excluded field is dropped.
            return fieldExpressionFilters.Where(ff => fieldsToExclude.All(fte => fte.InternalName != ff.InternalName)).ToList();
        }

        /// <summary>
        /// Returns the fields selected by the IncludedFields override, the version's included field
        /// properties and a fixed ServiceDefined entry, all combined into one predicate.
        /// </summary>
        internal static List<FieldExpressionFilter> FilterFieldsByIncludeConfiguration(this IEnumerable<FieldExpressionFilter> fieldExpressionFilters, SharePointVersion sharePointVersion)
        {
            var config = SharePointService.Configuration;
            var combinedFieldConfigProperties = new List<ConfigProperty>();

            if (!string.IsNullOrEmpty(config.IncludedFields))
            {
                var includedFieldsProperties = ParseOverrideXmlConfig(config.IncludedFields, SharePointConfigObjectType.Field);
                combinedFieldConfigProperties.AddRange(includedFieldsProperties);
            }

            if (sharePointVersion == SharePointVersion.SharePoint2010)
                combinedFieldConfigProperties.AddRange(SharePointConfig.Client14Config.IncludedFieldProperties.ToList());
            else
                combinedFieldConfigProperties.AddRange(SharePointConfig.Client15Config.IncludedFieldProperties.ToList());

            // This entry for ServiceDefined with value "True" is appended after the configured
            // ones, so it is part of the predicate on every call whatever the configuration holds.
            var serviceDefinedConfigProperty = new ConfigProperty
            {
                ConfigOperator = InclusionOperator.Equals,
                Included = true,
                Name = "ServiceDefined",
                SharePointConfigObjectType = SharePointConfigObjectType.Field,
                Value = "True"
            };
            combinedFieldConfigProperties.Add(serviceDefinedConfigProperty);

            if (combinedFieldConfigProperties == null)
                throw new ArgumentNullException(nameof(fieldExpressionFilters));

            if (combinedFieldConfigProperties.Count <= 0)
                return null;

            var fieldExpressionFilter = ExpressionBuilder.GetExpression<FieldExpressionFilter>(combinedFieldConfigProperties).Compile();
            return fieldExpressionFilters.Where(fieldExpressionFilter).ToList();
        }

        /// <summary>
        /// Works like field exclusion. The exclusion set is the version's excluded list template
        /// properties plus the ExcludedLists override, minus entries equal to those in the
        /// IncludedLists override. Lists are then removed by RootFolderServerRelativeUrl.
        /// </summary>
        internal static IEnumerable<ListExpressionFilter> FilterListsByExcludeConfiguration(this IList<ListExpressionFilter> listExpressionFilters, SharePointVersion sharePointVersion)
        {
            var config = SharePointService.Configuration;
            var combinedListConfigProperties = new List<ConfigProperty>();

            if (sharePointVersion == SharePointVersion.SharePoint2010)
                combinedListConfigProperties.AddRange(SharePointConfig.Client14Config.ExcludedListTemplateProperties.ToList());
            else
                combinedListConfigProperties.AddRange(SharePointConfig.Client15Config.ExcludedListTemplateProperties.ToList());

            if (!string.IsNullOrEmpty(config.ExcludedLists))
            {
                var excludedListsProperties = ParseOverrideXmlConfig(config.ExcludedLists, SharePointConfigObjectType.List);
                combinedListConfigProperties.AddRange(excludedListsProperties);
            }

            if (!string.IsNullOrEmpty(config.IncludedLists))
            {
                var includedListsProperties = ParseOverrideXmlConfig(config.IncludedLists, SharePointConfigObjectType.List);
                combinedListConfigProperties = RemoveItemsFromConfigCollection(combinedListConfigProperties, includedListsProperties);
            }

            if (combinedListConfigProperties == null)
                throw new ArgumentNullException(nameof(listExpressionFilters));

            if (combinedListConfigProperties.Count <= 0)
                return null;

            var listExpressionFilter = ExpressionBuilder.GetExpression<ListExpressionFilter>(combinedListConfigProperties).Compile();
            var listsToExclude = listExpressionFilters.Where(listExpressionFilter).ToList();
            return listExpressionFilters.Where(ff => listsToExclude.All(lte => lte.RootFolderServerRelativeUrl != ff.RootFolderServerRelativeUrl)).ToList();
        }

        /// <summary>
        /// Turns override XML into Equals-operator ConfigProperty entries of the given object type.
        /// For example, a root holding an element with name="Title" and value="Tasks" yields one
        /// entry with Name Title and Value Tasks.
        /// </summary>
        private static IList<ConfigProperty> ParseOverrideXmlConfig(string xml, SharePointConfigObjectType sharePointConfigObjectType)
        {
            try
            {
                var configProperties = new List<ConfigProperty>();
                // XElement.Parse throws on malformed XML. Only the root's direct child elements
                // are read, and the root's own name is not checked.
                var root = XElement.Parse(xml, LoadOptions.None);
                var xmlProperties = root.Elements();
                foreach (var property in xmlProperties)
                {
                    // Attribute returns null when the attribute is missing, so a child without
                    // name or value throws a NullReferenceException here, which the catch below
                    // handles.
                    var name = property.Attribute("name").Value;
                    var value = property.Attribute("value").Value;

                    var configProperty = new ConfigProperty
                    {
                        Name = name,
                        Value = value,
                        SharePointConfigObjectType = sharePointConfigObjectType,
                        ConfigOperator = InclusionOperator.Equals
                    };

                    configProperties.Add(configProperty);
                }
                return configProperties;
            }
            catch (Exception e)
            {
                // Attaches the resource message under the "SharePointConfig" key of the
                // exception's Data. The bare throw rethrows the same exception and keeps its
                // original stack trace.
                e.Data.Add("SharePointConfig", Resources.error_XmlConfigParse);
                throw;
            }
        }

        /// <summary>
        /// Returns a new list holding the first collection minus, for each item to be removed, the
        /// first element that Equals reports equal to it.
        /// </summary>
        private static List<ConfigProperty> RemoveItemsFromConfigCollection(IList<ConfigProperty> collectionToRemoveFrom, IEnumerable<ConfigProperty> itemsToBeRemoved)
        {
            // Working on a copy leaves the caller's collection unchanged.
            var removeFromCollection = collectionToRemoveFrom.ToList();
            foreach (var itemToBeRemoved in itemsToBeRemoved)
            {
                for (var i = 0; i < removeFromCollection.Count; i++)
                {
                    var collectionToRemoveFromItem = removeFromCollection.ElementAt(i);
                    if (itemToBeRemoved.Equals(collectionToRemoveFromItem))
                    {
                        // The break removes at most one element per item to be removed. For
                        // example, [A, B, A] minus [A] gives [B, A], while minus [A, A] gives [B].
                        removeFromCollection.RemoveAt(i);
                        break;
                    }
                }
            }
            return removeFromCollection;
        }
    }
}
