/*
 * Carries the parsed option settings as one object: the SharePoint version, the custom fields, and
 * an include list and an exclude list of ConfigProperty rules for each of fields, list templates,
 * site templates and content types. The constructor stores every argument reference as given,
 * without copying or null checks, and the private setters keep later reassignment inside the
 * class. The lists themselves stay mutable. ExpressionBuilder.GetExpression removes entries from a
 * list that holds three or more rules, so it changes a list held here if that list is passed to it
 * directly.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    /// <summary>
    /// A class to house the records from the options textbox
    /// </summary>
    public class ClientConfig : IClientConfig
    {
        public SharePointVersion SharePointVersion { get; private set; }

        /// <summary>
        /// Typed as ICollection rather than List, so callers get no indexer on it.
        /// </summary>
        public ICollection<CustomField> CustomFields { get; private set; }

        /// <summary>
        /// List of properties with properties and values that dictate exact inclusion
        /// </summary>
        public List<ConfigProperty> IncludedFieldProperties { get; private set; }

        /// <summary>
        /// List of properties with properties and values that dictate exact exclusion
        /// </summary>
        public List<ConfigProperty> ExcludedFieldProperties { get; private set; }

        /// <summary>
        /// The list-template, site-template and content-type pairs below follow the same include
        /// and exclude split as the field rules above.
        /// </summary>
        public List<ConfigProperty> IncludedListTemplateProperties { get; private set; }

        public List<ConfigProperty> ExcludedListTemplateProperties { get; private set; }

        public List<ConfigProperty> IncludedSiteTemplateProperties { get; private set; }

        public List<ConfigProperty> ExcludedSiteTemplateProperties { get; private set; }

        public List<ConfigProperty> IncludedContentTypeProperties { get; private set; }

        public List<ConfigProperty> ExcludedContentTypeProperties { get; private set; }

        public ClientConfig(
            ICollection<CustomField> customFields,
            List<ConfigProperty> includedFieldProperties,
            List<ConfigProperty> excludedFieldProperties,
            List<ConfigProperty> includedListTemplateProperties,
            List<ConfigProperty> excludedListTemplateProperties,
            List<ConfigProperty> includedSiteTemplateProperties,
            List<ConfigProperty> excludedSiteTemplateProperties,
            List<ConfigProperty> includedContentTypeProperties,
            List<ConfigProperty> excludedContentTypeProperties,
            SharePointVersion sharePointVersion
            )
        {
            // Null is accepted for any argument, so any of these properties may be null
            // afterwards.
            CustomFields = customFields;
            IncludedFieldProperties = includedFieldProperties;
            ExcludedFieldProperties = excludedFieldProperties;
            IncludedListTemplateProperties = includedListTemplateProperties;
            ExcludedListTemplateProperties = excludedListTemplateProperties;
            IncludedSiteTemplateProperties = includedSiteTemplateProperties;
            ExcludedSiteTemplateProperties = excludedSiteTemplateProperties;
            IncludedContentTypeProperties = includedContentTypeProperties;
            ExcludedContentTypeProperties = excludedContentTypeProperties;
            SharePointVersion = sharePointVersion;
        }

    }
}
