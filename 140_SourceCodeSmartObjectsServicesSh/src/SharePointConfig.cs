/*
 * Loads the include and exclude rules for SharePoint fields, lists, sites and content types from a
 * database provider and builds one client configuration per SharePoint version. Each version's
 * result is cached in its own static field. The Client14Config and Client15Config getters fill
 * that field on first read by calling InitializeConfig, which sets the provider before
 * ProcessClientConfiguration queries it. Callers such as GetCustomFieldValueByTypeName and
 * GetIncludedListTemplateIds read through those getters, so their first call can trigger the
 * database load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint.Providers;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;

namespace SourceCode.SmartObjects.Services.SharePoint
{
    /// <summary>
    /// Class for inclusion/exclusion of sharepoint objects
    /// </summary>
    public static class SharePointConfig
    {
        /// <summary>
        /// Assigned at the start of every InitializeConfig call; ProcessClientConfiguration is only
        /// called from there, so the provider is set by the time it is used.
        /// </summary>
        private static SharePointDbConfigProvider _sharePointDbConfigProvider;
        /// <summary>
        /// Null until the first read of Client14Config or an InitializeConfig call for Version14; a
        /// failed load leaves it null, so the next read tries again.
        /// </summary>
        private static IClientConfig _client14Config;
        private static IClientConfig _client15Config;

        /// <summary>
        /// Runs eight provider queries, one per object type for inclusions and for exclusions, and
        /// turns each result into a list of ConfigProperty.
        /// </summary>
        private static IClientConfig ProcessClientConfiguration(SharePointVersion version)
        {
            DataTable fieldIncludeTable = _sharePointDbConfigProvider.GetSharePointObjectInclusions(
                true, SharePointConfigObjectType.Field, version);
            DataTable listIncludeTable = _sharePointDbConfigProvider.GetSharePointObjectInclusions(
                true, SharePointConfigObjectType.List, version);
            DataTable siteIncludeTable = _sharePointDbConfigProvider.GetSharePointObjectInclusions(
                true, SharePointConfigObjectType.Site, version);
            DataTable contentypeIncludeTable = _sharePointDbConfigProvider.GetSharePointObjectInclusions(
                true, SharePointConfigObjectType.ContentType, version);

            // The same query method with false returns the exclusion rows instead of the inclusion
            // rows.
            DataTable fieldExcludeTable = _sharePointDbConfigProvider.GetSharePointObjectInclusions(
                false, SharePointConfigObjectType.Field, version);
            DataTable listExcludeTable = _sharePointDbConfigProvider.GetSharePointObjectInclusions(
                false, SharePointConfigObjectType.List, version);
            DataTable siteExcludeTable = _sharePointDbConfigProvider.GetSharePointObjectInclusions(
                false, SharePointConfigObjectType.Site, version);
            DataTable contentypeExcludeTable = _sharePointDbConfigProvider.GetSharePointObjectInclusions(
                false, SharePointConfigObjectType.ContentType, version);

            // The flag passed here matches the flag used in the query, so every property records
            // whether it came from an include or an exclude table; a null table throws and aborts
            // the whole load.
            var includedFields = GetConfigurationPropertiesFromResultTable(fieldIncludeTable, true);
            var includedListTemplates = GetConfigurationPropertiesFromResultTable(listIncludeTable, true);
            var includedSites = GetConfigurationPropertiesFromResultTable(siteIncludeTable, true);
            var includedContentTypes = GetConfigurationPropertiesFromResultTable(contentypeIncludeTable, true);

            var excludedFields = GetConfigurationPropertiesFromResultTable(fieldExcludeTable, false);
            var excludedListTemplates = GetConfigurationPropertiesFromResultTable(listExcludeTable, false);
            var excludedSites = GetConfigurationPropertiesFromResultTable(siteExcludeTable, false);
            var excludedContentTypes = GetConfigurationPropertiesFromResultTable(contentypeExcludeTable, false);

            // The custom field list handed to ClientConfig is always empty when built here.
            var customFields = new List<CustomField>();
            // Only Version14 gets a Version14 config; every other version value produces a
            // Version15 config.
            if (version == SharePointVersion.Version14)
            {
                return new ClientConfig(
                    customFields, includedFields, excludedFields,
                    includedListTemplates, excludedListTemplates,
                    includedSites, excludedSites,
                    includedContentTypes, excludedContentTypes,
                    SharePointVersion.Version14);
            }
            else
            {
                return new ClientConfig(
                    customFields, includedFields, excludedFields,
                    includedListTemplates, excludedListTemplates,
                    includedSites, excludedSites,
                    includedContentTypes, excludedContentTypes,
                    SharePointVersion.Version15);
            }
        }

        /// <summary>
        /// Reads the PropertyName, Value, Type and InclusionOperatorOverride columns of each row,
        /// so every table must contain all four. One row with an unknown Type fails the whole
        /// table.
        /// </summary>
        private static List<ConfigProperty> GetConfigurationPropertiesFromResultTable(DataTable resultTable, bool included)
        {
            if (resultTable == null)
            {
                throw new NullReferenceException();
            }

            List<ConfigProperty> configProperties = new List<ConfigProperty>();
            foreach (DataRow dataRow in resultTable.Rows)
            {
                string propertyName = dataRow[columnName: "PropertyName"].ToString();
                string propertyValue = dataRow[columnName: "Value"].ToString();
                string propertyType = dataRow[columnName: "Type"].ToString();
                // The as cast gives null both for a database null and for any value that is not a
                // boxed int, so either case falls back to the default operator.
                int? inclusionOperatorOverrideNullableInt = dataRow["InclusionOperatorOverride"] as int?;

                SharePointConfigObjectType sharePointConfigObjectType;

                // The match ignores case, so a Type of "list" parses to List. Enum.TryParse also
                // accepts numeric strings.
                if (Enum.TryParse(propertyType, ignoreCase: true, out sharePointConfigObjectType))
                {
                    // With no override, ConfigOperator is default(InclusionOperator), the enum
                    // member whose value is zero.
                    var configProperty = new ConfigProperty
                    {
                        Included = included,
                        Name = propertyName,
                        Value = propertyValue,
                        SharePointConfigObjectType = sharePointConfigObjectType,
                        ConfigOperator =
                            inclusionOperatorOverrideNullableInt != null
                                ? (InclusionOperator)inclusionOperatorOverrideNullableInt
                                : default(InclusionOperator)
                    };

                    // There is a hard coded rule that will override the inclusion operator to BeginsWith if
                    // the configProperty matches Type: List AND Name: Id regardless of whether the override or not.

                    if (configProperty.SharePointConfigObjectType == SharePointConfigObjectType.List &&
                        propertyName.Equals(value: "Id", comparisonType: StringComparison.OrdinalIgnoreCase))
                    {
                        // For example, a row with Type "LIST" and Name "ID" ends up with
                        // BeginsWith even if its override column holds another operator.
                        configProperty.ConfigOperator = InclusionOperator.BeginsWith;
                    }

                    configProperties.Add(configProperty);
                }
                else
                {
                    // Thrown for the first row whose Type names no SharePointConfigObjectType. It
                    // reaches InitializeConfig, where it is tagged and rethrown, and no config is
                    // cached.
                    throw new InvalidCastException();
                }
            }

            return configProperties;
        }

        /// <summary>
        /// Get's the client config based on SP14
        /// </summary>
        public static IClientConfig Client14Config
        {
            get
            {
                // Each getter keeps its own cached config, so the order of reads does not matter.
                if (_client14Config == null)
                {
                    InitializeConfig(SharePointVersion.Version14);
                }
                return _client14Config;
            }
        }

        /// <summary>
        /// Gets the client config based on SP15
        /// </summary>
        public static IClientConfig Client15Config
        {
            get
            {
                // Same lazy load as Client14Config, but it fills only the Version15 cache.
                if (_client15Config == null)
                {
                    InitializeConfig(SharePointVersion.Version15);
                }
                return _client15Config;
            }
        }

        /// <summary>
        /// Initializes the configuration for sharepoint objects
        /// </summary>
        /// <param name="sharePointVersion"></param>
        public static void InitializeConfig(SharePointVersion sharePointVersion)
        {
            try
            {
                // Reassigning the provider on each call means every load reads through
                // SharePointDbConfigProvider.Instance as it is at that moment.
                _sharePointDbConfigProvider = SharePointDbConfigProvider.Instance;
                // Replaces any cached config for the requested version unconditionally, so calling
                // this directly reloads the config seen by that version's getter.
                IClientConfig clientConfig = ProcessClientConfiguration(sharePointVersion);
                // Any version other than Version14 is stored in the Version15 slot, which matches
                // the config ProcessClientConfiguration builds for it.
                if (sharePointVersion == SharePointVersion.Version14)
                {
                    _client14Config = clientConfig;
                }
                else
                {
                    _client15Config = clientConfig;
                }
            }
            catch (Exception ex)
            {
                // Adds context to the exception's Data, and the bare throw keeps the original
                // stack trace. The cached field for the version is left as it was before the call.
                ex.Data.Add("SharePointInclusionConfig", "ctor: Reading values from Db.");
                throw;
            }
        }

        /// <summary>
        /// Gets the custom field configured for a SharePoint version by its type name
        /// </summary>
        /// <param name="typeName">Type name of the custom field</param>
        /// <param name="version">SharePoint version</param>
        internal static CustomField GetCustomFieldValueByTypeName(string typeName, SharePointVersion version)
        {
            // Reading the config property loads it on first use. The TypeName comparison is an
            // exact, case-sensitive string match, and the first matching field is returned or null
            // if none matches.
            switch (version)
            {
                case SharePointVersion.Version14:
                    return (from field in Client14Config.CustomFields where field.TypeName == typeName select field).FirstOrDefault();
                case SharePointVersion.Version15:
                    return (from field in Client15Config.CustomFields where field.TypeName == typeName select field).FirstOrDefault();
                // Versions other than 14 and 15 return null without loading any configuration.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Always reads through Client15Config, so the templates come from the Version15
        /// config. Each Value must parse as an Int32, otherwise Convert
        /// throws FormatException; a null Value gives 0.
        /// </summary>
        internal static List<int> GetIncludedListTemplateIds()
        {
            // The first call may load the Version15 configuration from the database before the
            // values are converted.
            return Client15Config.IncludedListTemplateProperties
                .Select(x => Convert.ToInt32(x.Value)).ToList();
        }
    }
}
