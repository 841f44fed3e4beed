/*
 * Holds one template from the template list's JSON. Each property is bound through JsonProperty to
 * its camel-case name. Permission is read from its enum name by StringEnumConverter, and Owner as
 * a nested object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// A template as the template list gives it.
    /// </summary>
    public class Template
    {
        [JsonProperty("templateID")]
        public string TemplateID { get; set; }
        [JsonProperty("originalID")]
        public string OriginalID { get; set; }
        [JsonProperty("accountID")]
        public string AccountID { get; set; }
        [JsonProperty("accountName")]
        public string AccountName { get; set; }
        [JsonProperty("userAccountID")]
        public string UserAccountID { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("tag")]
        public string Tag { get; set; }
        /// <summary>
        /// Flags missing from the JSON stay false.
        /// </summary>
        [JsonProperty("isLocked")]
        public bool IsLocked { get; set; }
        [JsonProperty("isPartial")]
        public bool IsPartial { get; set; }
        [JsonProperty("isArchived")]
        public bool IsArchived { get; set; }
        [JsonProperty("permission")]
        [JsonConverter(typeof(StringEnumConverter))]
        public TemplatePermission Permission { get; set; }
        [JsonProperty("owner")]
        public TemplateOwner Owner { get; set; }
    }
}
