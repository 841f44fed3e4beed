/*
 * Client configuration: the target SharePoint version, the custom fields, and paired include and
 * exclude lists of ConfigProperty for field, list template, site template and content type
 * properties.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    public interface IClientConfig
    {
        SharePointVersion SharePointVersion { get; }
        ICollection<CustomField> CustomFields { get; }
        List<ConfigProperty> IncludedFieldProperties { get; }
        List<ConfigProperty> ExcludedFieldProperties { get; }
        List<ConfigProperty> IncludedListTemplateProperties { get; }
        List<ConfigProperty> ExcludedListTemplateProperties { get; }
        List<ConfigProperty> IncludedSiteTemplateProperties { get; }
        List<ConfigProperty> ExcludedSiteTemplateProperties { get; }
        List<ConfigProperty> IncludedContentTypeProperties { get; }
        List<ConfigProperty> ExcludedContentTypeProperties { get; }
    }
}
