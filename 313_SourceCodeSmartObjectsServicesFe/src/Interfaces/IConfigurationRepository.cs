/*
 * Contract for reading feature-service configuration: a table from service names to service-type
 * GUIDs, raw lookup of a value by key, and parsing of a service type's element setting.
 */
using SourceCode.SmartObjects.Services.FeatureSettings.Repository.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.SmartObjects.Services.FeatureSettings.Repository.Interfaces
{
    public interface IConfigurationRepository
    {
        /// <summary>
        /// Gets serviceType mapping.
        /// </summary>
        IReadOnlyDictionary<string, Guid> ServiceTypeMappings { get; }

        /// <summary>
        /// Gets configuration value.
        /// </summary>
        /// <param name="configurationKey">Configuration key</param>
        string GetConfigurationValue(string configurationKey);

        /// <summary>
        /// Throws when the GUID is empty, or when its setting is absent or not of the form
        /// 'elementId|proxyName'.
        /// </summary>
        ElementInformation GetElementConfiguration(Guid serviceTypeGuid);
    }
}
