/*
 * Data contract for one catalog app as it travels in JSON: Newtonsoft.Json binds each property to
 * the key named in its JsonProperty attribute. The same type is the result of IDataService's app
 * list, app detail and additional-content detail calls.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Apps.Catalog
{
    [JsonObject(Id = "app")]
    public sealed class App
    {
        /// <summary>
        /// These properties are Guid value types, so a missing key leaves Guid.Empty and a JSON
        /// null makes deserialization fail.
        /// </summary>
        [JsonProperty("id")]
        public Guid ID { get; set; }

        [JsonProperty("appId")]
        public Guid AppID { get; set; }

        [JsonProperty("systemName")]
        public string SystemName { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("iconURL")]
        public string IconURL { get; set; }

        [JsonProperty("registeredAppId")]
        public Guid RegisteredAppID { get; set; }

        [JsonProperty("sortBy")]
        public int SortBy { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("additionalContent")]
        public string AdditionalContent { get; set; }

        [JsonProperty("additionalContentNotes")]
        public string AdditionalContentNotes { get; set; }

        [JsonProperty("additionalContentFileName")]
        public string AdditionalContentFileName { get; set; }

        [JsonProperty("metaTags")]
        public string MetaTags { get; set; }

        [JsonProperty("referenceLink")]
        public string ReferenceLink { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        /// <summary>
        /// A missing createdOn key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("createdOn")]
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// This is null when appImages is absent, and each element binds through AppImage's own
        /// JsonProperty keys.
        /// </summary>
        [JsonProperty("appImages")]
        public AppImage[] Images { get; set; }
    }
}
