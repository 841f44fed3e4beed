using System;
using System.Collections.Generic;
using SourceCode.EnvironmentSettings.Client;

namespace SourceCode.WebDesigner.ServerProvider
{
    /// <summary>
    /// Reads environment settings and their fields, with a default environment for lookups that
    /// name none.
    /// </summary>
    public interface IEnvironmentSettingsManager : IDisposable
    {
        bool Disposed { get; set; }

        IEnumerable<EnvironmentField> GetEnvironmentFields(string environmentName);

        EnvironmentSettingsHelper.ConnectionState ConnectionState { get; }

        bool HasEnvironment(string environmentName);

        /// <summary>
        /// Looks up a field by name among an environment's defaults.
        /// </summary>
        EnvironmentField GetDefaultEnvironmentFieldObjectByName(string environmentFieldName, string environmentName);

        EnvironmentField GetDefaultEnvironmentFieldObjectByType(Type environmentFieldType, string environmentName);

        /// <summary>
        /// Get a environment field type from the EnvironmentFieldTypeId
        /// </summary>
        /// <param name="fieldTypeId">The ID of the field type</param>
        /// <returns>The environment field type object</returns>
        EnvironmentFieldType GetItemById(string fieldTypeId);

        /// <summary>
        /// Reloads settings so later lookups see server changes.
        /// </summary>
        void Refresh();

        string DefaultEnvironment { get; }
    }
}
