/*
 * Holds the settings needed to reach Badger for one environment: the environment id, endpoint, API
 * version and APIM key. ConfigProvider fills it either from local configuration or from the
 * gateway reply. The properties are read-only from outside, and the JSON names come from the
 * attributes. BadgerUrl is serialized as "BadgerUri".
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Sync.Runtime.Cloud.Configuration
{
    /// <summary>
    /// API Response
    /// </summary>
    [JsonObject(ElementName)]
    internal sealed class ConfigurationResponse
    {
        /// <summary>
        /// Supplies the id passed to the JsonObject attribute on the class.
        /// </summary>
        private const string ElementName = "ConfigurationResponse";
        #region PropertyMembers
        /// <summary>
        /// EnvironmentId
        /// </summary>
        [JsonProperty("EnvironmentId", Order = 1)]
        internal Guid EnvironmentId { get; private set; }

        /// <summary>
        /// BadgerUri
        /// </summary>
        [JsonProperty("BadgerUri", Order = 1)]
        internal string BadgerUrl { get; private set; }

        /// <summary>
        /// BadgerApiVersion
        /// </summary>
        [JsonProperty("BadgerApiVersion", Order = 1)]
        internal string BadgerApiVersion { get; private set; }

        /// <summary>
        /// BadgerApimKey
        /// </summary>
        [JsonProperty("ApimKey", Order = 1)]
        internal string ApimKey { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless constructor that leaves every property at its default: an empty Guid and
        /// null strings.
        /// </summary>
        public ConfigurationResponse()
        {

        }

        /// <summary>
        /// Stores the arguments as given without validation, so null strings are kept.
        /// </summary>
        internal ConfigurationResponse(Guid environmentId, string badgerUrl, string badgerApiVersion, string apimKey)
        {
            EnvironmentId = environmentId;
            BadgerUrl = badgerUrl;
            BadgerApiVersion = badgerApiVersion;
            ApimKey = apimKey;
        }

        #endregion
    }
}
